/*
 * Result and operation-kind codes, plus a managed copy of the image manager's per-operation
 * record. IImageManagerApi.GetOperations returns these records as a list of SbsImageSvc_op, and
 * OperationStatusStage gives meaning to their stage field.
 */
using System;
using System.Runtime.InteropServices;

namespace TalviVel.Cdp.Service
{

    #region enum OperationResult

    /// <summary>
    /// Result of an operation.
    /// </summary>
    [Serializable]
    public enum OperationResult
    {
        Success         = 0,
        InProgress      = 1,
        FailedDueToOperationInProgress = 2,
        Failed          = 3,
        Canceled        = 4,
        Unknown         = 5,
        WIPFailure      = 6,
        UnsupportedOFMVersion = 7,
        MissedMountDetected   = 8,
        NotEnoughSpaceInPool = 9,
        /// <summary>
        /// Completed shares the value 0 with Success, so the two compare equal, and a switch cannot
        /// use both as case labels.
        /// </summary>
        Completed       = Success
    }
    #endregion

    #region enum OperationType

    /// <summary>
    /// Describe an operation
    /// </summary>
    [Serializable]
    public enum OperationType
    {
        Unknown                 = 0,
        Rebaseline              = 1,
        Baseline                = 2,
        Backup                  = 3,
        Restore	                = 4,
        Mount	                = 5,
        CreateConfiguration	    = 6,
        UnMount                 = 7
    }
    #endregion

    public static class SbsImageSvc_opData
    {
        public const Int32 SbsImageSvc_Restore = 0;
        public const Int32 SbsImageSvc_CreateImage = 1;
    }

    /// <summary>
    /// Values for the stage field of SbsImageSvc_op; 0 is an operation at work.
    /// </summary>
    public enum OperationStatusStage
    {
        OFMWait = 1,
        WIPWait = 2
    }

    /// <summary>
    /// This is SbsImageSvc_op refactored to be managed version of those structures.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SbsImageSvc_op
    {
        /// <summary>
        /// With sequential layout and Pack = 1, the field order and sizes must match the native
        /// record byte for byte. Eight 4-byte fields take 32 bytes, devicePath takes 512 and the
        /// two counters take 16, for 560 bytes in all.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint opId; 
        [MarshalAs(UnmanagedType.U4)]
        public uint percentDone;
        [MarshalAs(UnmanagedType.U4)]
        public uint result;
        [MarshalAs(UnmanagedType.U4)]
        public uint cancel;
        [MarshalAs(UnmanagedType.U4)]
        public uint finished; 
        [MarshalAs(UnmanagedType.U4)]
        public uint opType;
        /// <summary>
        /// Per OperationStatusStage, 0 means the operation is working, 1 means waiting for OFM and
        /// 2 means waiting for WIP.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint stage;
        [MarshalAs(UnmanagedType.U4)]
        public uint priority;
        /// <summary>
        /// ByValTStr stores a fixed inline buffer of 256 UTF-16 chars rather than a pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string devicePath;
        [MarshalAs(UnmanagedType.U8)]
        public UInt64 totalBytes;  
        [MarshalAs(UnmanagedType.U8)]
        public UInt64 completedBytes; 
    }
}
