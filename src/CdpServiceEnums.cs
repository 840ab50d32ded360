using System;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Actions offered to resolve a condition.
    /// </summary>
    [Serializable]
    public enum CdpResolutionActionType
    {
        /// <summary>
        /// Values are stored or sent as integers, so keep the existing numbers fixed and add new
        /// actions at the end.
        /// </summary>
        Unknown = 0,
        StartCdp = 1,
        StopCdp = 2,
        SuspendCdp = 3,
        ResumeCdp = 4,
        ConfigureCdp = 5,
        DisableNotifications = 6,
        UnmountDrive = 7,
        ViewHelp = 8,
        ContactSupport = 9,
        Website = 10,
        MountDrive = 11,
        RestoreDrive = 12,
        OpenServiceConsole = 13,
        Rebaseline = 14,
        GenerateIncrement = 15,
        CancelIncrement = 16,
        ViewRecoveryPoints = 17,
        RecoveryCenter = 18,
        ViewLog = 19,
        CancelBaseline = 20,
        CancelRebaseline = 21,
        CancelRestore = 22
    }

    /// <summary>
    /// State of the CDP service.
    /// </summary>
    [Serializable]
    public enum CdpServiceState
    {
        /// <summary>
        /// Unknown is 0 so that a default or uninitialised value never reads as a real state.
        /// </summary>
        Unknown = 0,
        Stopped = 1,
        Pending = 2,
        Running = 3,
        Suspended = 4,
        NotConfigured = 5
    }

    /// <summary>
    /// Overall status of the CDP service.
    /// </summary>
    [Serializable]
    public enum CdpServiceStatusType
    {
        /// <summary>
        /// Unknown is 0 so that an unset status is never reported as Good.
        /// </summary>
        Unknown = 0,
        Good = 1,
        Warning = 2,
        Error = 3
    }

    /// <summary>
    /// How increment generation was started.
    /// </summary>
    public enum IncrementGenerationMode
    {
        /// <summary>
        /// Auto is 0, so a default value means automatic generation.
        /// </summary>
        Auto = 0,
        Manual = 1
    }
}
