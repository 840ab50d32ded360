using System;


namespace TalviVel.Cdp.Service
{

	/// <remarks>This seems to be different thatn the CdpConditionType</remarks>
	public enum ConditionType
	{
		/// <summary>
		/// Same numbers as CdpConditionType, but the two enums are separate types and need an
		/// explicit cast between them.
		/// </summary>
		Information = 0,
		Warning = 1,
		Error = 2,
	}

    /// <summary>
    /// Status condition types
    /// </summary>
    /// <remarks>This seems to be different than the ConditionType</remarks>
    [Serializable]
    public enum CdpConditionType
    {
        /// <summary>
        /// Keep these values in step with ConditionType, which uses the same numbers.
        /// </summary>
        Information = 0,
        Warning = 1,
        Error = 2,
        SuccessfulCompletion = 3
    }

    /// <summary>
    /// Conditions of the CDP and Image Manager services
    /// </summary>
    public enum CdpCondition
    {
        /// <summary>
        /// The service is initializing
        /// </summary>
        Initializing = 0,

        /// <summary>
        /// The image manager service is running
        /// </summary>
        SbsImageManagerRunning,

        /// <summary>
        /// The CDP app has been registered.
        /// </summary>
        ApplicationRegistered,

        /// <summary>
        /// The CDP service is configured
        /// </summary>
        CdpConfigured,

        /// <summary>
        /// The CDP service is running
        /// </summary>
        RunningNormally,

        /// <summary>
        /// The CDP service is starting or stopping
        /// </summary>
        CdpPending,

        /// <summary>
        /// The CDP service is stopped
        /// </summary>
        CdpStopped,

        /// <summary>
        /// The CDP service is suspended
        /// </summary>
        IncrementSuspended,

        /// <summary>
        /// A full baseline operation is completed
        /// </summary>
        BaselineCompleted,

        /// <summary>
        /// A rebaseline operation has completed
        /// </summary>
        RebaselineCompleted,

        /// <summary>
        /// An incremental operation has completed
        /// </summary>
        IncrementCompleted,

        /// <summary>
        /// a mount operation has completed
        /// </summary>
        MountCompleted,

        /// <summary>
        /// a restore operation has completed
        /// </summary>
        RestoreCompleted,

        /// <summary>
        /// an unmount operaration has completed
        /// </summary>
        UnMountCompleted,

        /// <summary>
        /// the image manager is not running
        /// </summary>
        SbsImageManagerNotRunning,

        /// <summary>
        /// The CDP application is not registered
        /// </summary>
        ApplicationNotRegistered,

        /// <summary>
        /// The CDP service is not configured
        /// </summary>
        CdpNotConfigured,

        /// <summary>
        /// An invalid configration was detected
        /// </summary>
        InvalidConfiguration,

        /// <summary>
        /// The configuration is missing
        /// </summary>
        MissingConfiguration,

        /// <summary>
        /// A baseline operation is in progress
        /// </summary>
        BaselineInProgress,

        /// <summary>
        /// A baseline operation has been canceled
        /// </summary>
        BaselineCanceled,

        /// <summary>
        /// A baseline operatation has failed
        /// </summary>
        BaselineFailed,

        /// <summary>
        /// A rebaseline operation is in progress
        /// </summary>
        RebaselineInProgress,

        /// <summary>
        /// A rebaseline operation was canceled
        /// </summary>
        RebaselineCanceled,

        /// <summary>
        /// A rebaseline operation has failed
        /// </summary>
        RebaselineFailed,

        /// <summary>
        /// An increment operation is in progress
        /// </summary>
        IncrementInProgress,

        /// <summary>
        /// An incremental operation was canceled.
        /// </summary>
        IncrementCanceled,

        /// <summary>
        /// An increment operation is taking longer than expected
        /// </summary>
        IncrementRanTooLong,

        /// <summary>
        /// An Automatic increment operation has failed.
        /// </summary>
        AutoIncrementFailed,

        /// <summary>
        /// A manual increment operation has failed
        /// </summary>
        ManualIncrementFailed,

        /// <summary>
        /// An increment operation has been postponed
        /// </summary>
        /// <remarks>Deferred</remarks>
        IncrementPostponed,

        /// <summary>
        /// a mount operation is in progress
        /// </summary>
        MountInProgress,

        /// <summary>
        /// an unmount operation is in progress
        /// </summary>
        UnMountInProgress,

        /// <summary>
        /// a mount operation has failed
        /// </summary>
        MountFailed,

        /// <summary>
        /// an unmount operation has failed
        /// </summary>
        UnMountFailed,

        /// <summary>
        /// A mount operation has been canceled
        /// </summary>
        MountCanceled,

        /// <summary>
        /// An unmount operation has been canceled
        /// </summary>
        UnMountCanceled,

        /// <summary>
        /// A restore operation is in progress
        /// </summary>
        RestoreInProgress,

        /// <summary>
        /// A restore operation was canceled
        /// </summary>
        RestoreCanceled,

        /// <summary>
        /// A restore operation has failed
        /// </summary>
        RestoreFailed,

        /// <summary>
        /// An increment operation reported failure from WIP
        /// </summary>
        WIPFailureDuringIncrement,

        /// <summary>
        /// A baseline operation reported failure from WIP
        /// </summary>
        WIPFailureDuringBaseline,

        /// <summary>
        /// Waiting on the OFM driver to contact us.
        /// </summary>
        WaitingForOFM,

        /// <summary>
        /// Waiting on the WIP driver to contact us.
        /// </summary>
        WaitingForWIP,

        /// <summary>
        /// The OFM that DPA installed isn't valid or supported and needs to be reinstalled.
        /// </summary>
        UnsupportedOFMVersion,

        /// <summary>
        /// The service shut down on us, which could have happened if shutdown was done
        /// while a mount was in effect. This is either a user error (they said shutdown
        /// instead of cancel), or it could be an OS or product problem.
        /// </summary>
        MissedMountDetected,

        /// <summary>
        /// The current backup set is in reduced condition (see SbsImageSvc_Status.cs).
        /// We may need to rebaseline soon, and it's best to call IsTimeToRebaseline
        /// to see if we're past the suggested timeframe.
        /// </summary>
        CurrentSetIsReduced = ImageSetCondition.SetIsReduced,

        /// <summary>
        /// The current backup set is unavailable for normal backups. This is
        /// due to user action, and shouldn't happen normally.
        /// </summary>
        CurrentSetIsUnavailable = ImageSetCondition.SetIsUnavailable,

        /// <summary>
        /// The current backup set is restore-only: backups can not be added to this
        /// set (for example because of a hardware failure).
        /// </summary>
        CurrentSetIsRestoreOnly = ImageSetCondition.SetIsRestoreOnly,

        /// <summary>
        /// The current backup set is totally unusable: backups can not be added,
        /// and restores may not be possible.
        /// </summary>
        CurrentSetIsUnusable = ImageSetCondition.SetIsUnusable,

        /// <summary>
        /// The current backup set could not be found, but we were able to
        /// locate the target application by its FQ name.
        /// </summary>
        CurrentSetIsNotFound = ImageSetCondition.SetIsNotFound,

        /// <summary>
        /// The current backup set could not be found, and we could not locate the
        /// target application by its FQ name either.
        /// </summary>
        CurrentSetAndAppNotFound = ImageSetCondition.SetAndAppAreNotFound,

        /// <summary>
        /// There is not enough space in the smallest pool mounted for the configured disks.
        /// </summary>
        NotEnoughSpaceInPool,

        /// <summary>
        /// The image set was being shut down with a mount in effect.  On agent startup,
        /// the operator is notified of this condition, and given options on how to clean
        /// up (mostly "we could not reconstruct the iteration the mount was based on, but
        /// if you want to destroy the mount and revert the disk(s) back to their normal
        /// state, please ..."
        /// </summary>
        IncrementMounted,

        /// <summary>
        /// The image set holds no backup yet.
        /// </summary>
        NotBackedup,

        // The members below carry the image manager's ImageSetEvent codes, which
        // ServiceCoordinator2.IsInValidState compares with ImageSet.Event.

        /// <summary>
        /// One or more protected volumes are no longer available.
        /// </summary>
        DestinationDriveNotAvailable = ImageSetEvent.EventLostVolume,

        /// <summary>
        /// The backup location is no longer available.
        /// </summary>
        BackupDriveNotAvailable = ImageSetEvent.EventDBDismounted,

        /// <summary>
        /// A missed mount was detected.
        /// </summary>
        MissedMount = ImageSetEvent.EventMissedMount,

        /// <summary>
        /// A missed restore was detected.
        /// </summary>
        MissedRestore = ImageSetEvent.EventMissedRestore,

        /// <summary>
        /// The image directory UID is missing.
        /// </summary>
        ImageDirectoryMissing = ImageSetEvent.EventImageUIDMissing
    }

    /// <summary>
    /// These numbers are set explicitly and differ from the CdpCondition ordinals with similar
    /// names, so never cast between the two enums.
    /// </summary>
    [Serializable]
    public enum CdpConditionsTypes
    {
        /// <summary>
        /// Only these explicit numbers are serialized, so new members must take unused values.
        /// </summary>
        Initializing = 0,
        ApplicationRegistered = 1,
        CdpConfigured = 2,
        MissingConfiguration = 3,
        IncrementRanTooLong = 4,
        IncrementFailed = 5,
        ApplicationNotRegistered = 6,
        HardwareFailure = 7,
        EOFMDriverFailed = 8,
        JournalTooLarge = 9,
        ImageDriveFailure = 10,
        InvalidImageConfiguration = 11,
        SbsImageManagerNotRunning = 12,
        RunningNormally = 13,
        CdpStopped = 14,
        IncrementSuspended = 15,
        IncrementCanceled = 16,
        RestoreCanceled = 17,
        RebaselineFailed = 18,
        PoolLowInSpace = 19
    }
}
