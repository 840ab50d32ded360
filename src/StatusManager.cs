/*
 * Keeps one process-wide service status and moves it between states as condition entries arrive. A
 * caller passes each entry to Add on the shared Instance. Add records the entry as the latest one
 * and calls ProcessLastEntry. ProcessLastEntry looks up the configured notification item to fill
 * the status message and description, optionally e-mails and event-logs it, then dispatches on the
 * condition to one handler. Each handler rewrites parts of the shared CdpServiceStatus: its state,
 * its status type, the ordered list of offered resolution actions, and the increment, restore or
 * mount operation records. The status is loaded once when the singleton is built, and Add writes
 * it back only when the service state value changed.
 */
using System;
using System.Collections.Generic;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Singleton: the private constructor and the static readonly field make Instance the only
    /// object, so every caller shares one _serviceStatus and one entry history.
    /// </summary>
    public class StatusManager
    {
        /// <summary>
        /// Set by the static field initializer, so the status load in the constructor runs once per
        /// process, before the field is first read.
        /// </summary>
        static readonly StatusManager instance = new StatusManager();

        /// <summary>
        /// The entry being processed. Add sets it before ProcessLastEntry runs, so the notification
        /// lookup, the switch and the handlers that copy its Description all read the same entry.
        /// Between calls it keeps the previous entry.
        /// </summary>
        ConditionEntry _lastEntry;
        /// <summary>
        /// Holds every entry passed to Add, in arrival order and with duplicates included; no shown
        /// code removes entries from it.
        /// </summary>
        List<ConditionEntry> _conditionList;
        List<CdpResolutionActionType> _resolutionActions;
        /// <summary>
        /// The single status object that every handler changes and that Status returns.
        /// </summary>
        CdpServiceStatus _serviceStatus;
        
        private StatusManager()
        {
            _conditionList = new List<ConditionEntry>();
            _resolutionActions = new List<CdpResolutionActionType>();
            // Load can yield null, which the check below handles. A fresh default status then
            // takes its place, so _serviceStatus is non-null after construction and no shown code
            // reassigns it.
            _serviceStatus = CdpServiceStatus.Load();
            if (_serviceStatus == null)
            {
                _serviceStatus = new CdpServiceStatus();
            }
        }

        public static StatusManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Returns the live object, not a copy, so a reference obtained earlier sees every later
        /// change made through Add.
        /// </summary>
        public CdpServiceStatus Status
        {
            get 
            {
                return this._serviceStatus;
            }
        }

        /// <summary>
        /// Records the entry and updates the shared status for its condition. sendNotification
        /// gates only the e-mail, the event log and the missing-item log. The status changes happen
        /// either way.
        /// </summary>
        public void Add(ConditionEntry entry, bool sendNotification)
        {
            // Set before ProcessLastEntry, because that method and the handlers read this field
            // rather than taking the entry as a parameter.
            this._lastEntry = entry;
            this._conditionList.Add(entry);
            // Captured before processing because the handlers change the same status object in
            // place; comparing the value afterwards is how Add decides whether to persist.
            CdpServiceState oldCdpServiceState = Status.CdpServiceState;
            this.ProcessLastEntry(sendNotification);
            // Only a change of CdpServiceState triggers Save. A condition that changes only the
            // status type, message, actions or operation lists, such as IncrementCanceled while
            // Running, leaves the saved status as it was until a later state change. If
            // ProcessLastEntry throws, this line is not reached and nothing is saved.
            if (oldCdpServiceState != Status.CdpServiceState)
                _serviceStatus.Save();
        }
        /// <summary>
        /// Works in a fixed order: fill the message and description from the configured item,
        /// notify, log the condition name, then run the handler for the condition. Handlers that
        /// copy StatusMessage or StausDescription into operation records rely on the first step
        /// having run.
        /// </summary>
        private void ProcessLastEntry(bool sendNotification)
        {
            // The configuration is loaded again on every entry rather than cached, so a change to
            // it takes effect with the next condition.
            NotificationConfiguration notifyConfig = NotificationConfiguration.Load();
            NotificationItem notifyItem = notifyConfig.GetNotificationItem(_lastEntry.Condition);
            // When no item is configured for the condition, the message and description keep their
            // previous values, so the handler below copies whatever the last matched condition
            // left there.
            if (notifyItem != null)
            {
                _serviceStatus.StatusMessage = notifyItem.Message;
                // The item's Description is a format pattern whose {0} receives the entry's own
                // description. For example, the pattern "Failed: {0}" with the entry description
                // "disk full" yields "Failed: disk full". A pattern that uses {1} or higher makes
                // String.Format throw FormatException.
                _serviceStatus.StausDescription = String.Format(notifyItem.Description,_lastEntry.Description);
            }

            // Notification and event logging run before the handler, so they report the message
            // set above, not anything the handler changes afterwards.
            if (sendNotification)
            {
                if (notifyItem != null)
                {
                    this.NotifyCdpCondition(notifyConfig, notifyItem);
                    // Only Error items reach the event log; Warning and success items are at most
                    // e-mailed.
                    if (notifyItem.ConditionType == CdpConditionType.Error)
                    {
                        EventLogHelper.LogEvent(_serviceStatus.StatusMessage, notifyItem.ConditionType);
                    }
                }
                else
                {
                    // The exception is only logged, never thrown, so processing continues and the
                    // handler below still runs.
                    LoggerHelper.LogException(new ArgumentOutOfRangeException("NotificationItem could not be located"));
                }
            }

            // Logs the enum name for every entry, whether or not a notification item was found.
            LoggerHelper.LogMessage(_lastEntry.Condition.ToString());
            // Each case calls exactly one handler. An unlisted value reaches the default and
            // throws after the message and description were already updated, so the status is left
            // partly changed and Add skips Save.
            switch (_lastEntry.Condition)
            {
                case CdpCondition.ApplicationNotRegistered:
                    this.OnApplicationNotRegistered();
                    break;
                case CdpCondition.ApplicationRegistered:
                    this.OnApplicationRegistered();
                    break;
                case CdpCondition.BaselineCanceled:
                    this.OnBaselineCanceled();
                    break;
                case CdpCondition.BaselineCompleted:
                    this.OnBaselineCompleted();
                    break;
                case CdpCondition.BaselineFailed:
                    this.OnBaselineFailed();
                    break;
                case CdpCondition.BaselineInProgress:
                    // Clears the description formatted above before the handler runs. The e-mail
                    // was already sent by this point, and NotifyCdpCondition formats its own body,
                    // so the mail still carries the text.
                    this._serviceStatus.StausDescription = String.Empty;
                    this.OnBaselineInProgress();
                    break;
                case CdpCondition.CdpConfigured:
                    this.OnCdpConfigured();
                    break;
                case CdpCondition.CdpNotConfigured:
                    this.OnCdpNotConfigured();
                    break;
                case CdpCondition.CdpStopped:
                    this.OnCdpStopped();
                    break;
                case CdpCondition.CdpPending:
                    this.OnCdpPending();
                    break;
                case CdpCondition.IncrementInProgress:
                    // Same clearing as for BaselineInProgress, for the same reason.
                    this._serviceStatus.StausDescription = String.Empty;
                    this.OnIncrementInProgress();
                    break;
                case CdpCondition.IncrementCanceled:
                    this.OnIncrementCanceled();
                    break;
                case CdpCondition.IncrementCompleted:
                    this.OnIncrementCompleted();
                    break;
                case CdpCondition.AutoIncrementFailed:
                    this.OnAutoIncrementFailed();
                    break;
                case CdpCondition.ManualIncrementFailed:
                    this.OnManualIncrementFailed();
                    break;
                case CdpCondition.IncrementRanTooLong:
                    this.OnIncrementRanTooLong();
                    break;
                case CdpCondition.IncrementSuspended:
                    this.OnIncrementSuspended();
                    break;
                case CdpCondition.Initializing:
                    this.OnInitializing();
                    break;
                case CdpCondition.InvalidConfiguration:
                    this.OnInvalidConfiguration();
                    break;
                case CdpCondition.MissingConfiguration:
                    this.OnMissingConfiguration();
                    break;
                case CdpCondition.MountCanceled:
                    this.OnMountCanceled();
                    break;
                case CdpCondition.UnMountCanceled:
                    this.OnUnMountCanceled();
                    break;
                case CdpCondition.MountInProgress:
                    this.OnMountInProgress();
                    break;
                case CdpCondition.UnMountInProgress:
                    this.OnUnMountInProgress();
                    break;
                case CdpCondition.MountCompleted:
                    this.OnMountCompleted();
                    break;
                case CdpCondition.MountFailed:
                    this.OnMountFailed();
                    break;
                case CdpCondition.RebaselineCanceled:
                    this.OnRebaselineCanceled();
                    break;
                case CdpCondition.RebaselineCompleted:
                    this.OnRebaselineCompleted();
                    break;
                case CdpCondition.RebaselineFailed:
                    this.OnRebaselineFailed();
                    break;
                case CdpCondition.RebaselineInProgress:
                    // Same clearing as for BaselineInProgress; OnRebaselineInProgress copies no
                    // description into its records.
                    this._serviceStatus.StausDescription = String.Empty;
                    this.OnRebaselineInProgress();
                    break;
                case CdpCondition.RestoreCanceled:
                    this.OnRestoreCanceled();
                    break;
                case CdpCondition.RestoreInProgress:
                    // Same clearing as for BaselineInProgress before the restore progress is
                    // fetched.
                    this._serviceStatus.StausDescription = String.Empty;
                    this.OnRestoreInProgress();
                    break;
                case CdpCondition.RestoreCompleted:
                    this.OnRestoreCompleted();
                    break;
                case CdpCondition.RestoreFailed:
                    this.OnRestoreFailed();
                    break;
                case CdpCondition.RunningNormally:
                    this.OnRunningNormally();
                    break;
                case CdpCondition.SbsImageManagerNotRunning:
                    this.OnSbsImageManagerNotRunning();
                    break;
                case CdpCondition.SbsImageManagerRunning:
                    this.OnSbsImageManagerRunning();
                    break;
                case CdpCondition.UnMountFailed:
                    this.OnUnMountFailed();
                    break;
                case CdpCondition.UnMountCompleted:
                    this.OnUnMountCompleted();
                    break;
                case CdpCondition.WIPFailureDuringIncrement:
                    this.OnWIPFailureDuringIncrement();
                    break;
                case CdpCondition.WIPFailureDuringBaseline:
                    this.OnWIPFailureDuringBaseline();
                    break;
                case CdpCondition.IncrementPostponed:
                    this.OnIncrementPostponed();
                    break;
                case CdpCondition.WaitingForOFM:
                    this.OnWaitingForOFM();
                    break;
                case CdpCondition.WaitingForWIP:
                    this.OnWaitingForWIP();
                    break;
                case CdpCondition.UnsupportedOFMVersion:
                    this.OnUnsupportedOFMVersion();
                    break;
                case CdpCondition.MissedMountDetected:
                    this.OnMissedMountDetected();
                    break;
                case CdpCondition.CurrentSetIsReduced:
                    this.OnCurrentSetIsReduced();
                    break;
                case CdpCondition.CurrentSetIsRestoreOnly:
                    this.OnCurrentSetIsRestoreOnly();
                    break;
                case CdpCondition.CurrentSetIsUnusable:
                    this.OnCurrentSetIsUnusable();
                    break;
                case CdpCondition.CurrentSetIsNotFound:
                    this.OnCurrentSetIsNotFound();
                    break;
                case CdpCondition.CurrentSetAndAppNotFound:
                    this.OnCurrentSetAndAppNotFound();
                    break;
                case CdpCondition.CurrentSetIsUnavailable:
                    this.OnCurrentSetIsUnavailable();
                    break;
                case CdpCondition.NotEnoughSpaceInPool:
                    this.OnNotEnoughSpaceInPool();
                    break;
                case CdpCondition.IncrementMounted:
                    this.OnIncrementMounted();
                    break;
                default:
                    // Propagates out of Add to its caller. The entry is already in _conditionList
                    // and stays in _lastEntry.
                    throw new ArgumentOutOfRangeException("_lastEntry.Condition", "Unknown value");
            }
        }

        /// <summary>
        /// Sends an e-mail when the item allows it and one of the category switches, or the
        /// successful baseline or restore switch, matches. Both Error switches, NotifyFailure and
        /// NotifyError, select the same Error items.
        /// </summary>
        private void NotifyCdpCondition(NotificationConfiguration notifyConfig, NotificationItem notifyItem)
        {
            // SendEmail must be set on the item, and then any one matching switch is enough. The
            // baseline and restore switches test the entry's condition directly. A
            // BaselineCompleted entry is therefore mailed when NotifySuccessfulBaseline is on,
            // whatever its item's ConditionType.
            if ((notifyItem != null) &&
                (notifyItem.SendEmail) &&
                ((notifyConfig.NotifySuccessfulCompletion && notifyItem.ConditionType == CdpConditionType.SuccessfulCompletion) ||
                (notifyConfig.NotifyFailure && notifyItem.ConditionType == CdpConditionType.Error) ||
                (notifyConfig.NotifyWarning && notifyItem.ConditionType == CdpConditionType.Warning) ||
                (notifyConfig.NotifyError && notifyItem.ConditionType == CdpConditionType.Error) || 
                (notifyConfig.NotifySuccessfulBaseline && (_lastEntry.Condition == CdpCondition.BaselineCompleted || _lastEntry.Condition == CdpCondition.RebaselineCompleted)) || 
                (notifyConfig.NotifySuccessfulRestore && (_lastEntry.Condition == CdpCondition.RestoreCompleted)))
                )
            {
                string recipientList = notifyConfig.RecipientAddresses;
                string subject = notifyItem.Message;
                // Formatted again from the item with the same pattern and argument as
                // StausDescription, so the body matches the description ProcessLastEntry built.
                string body = String.Format(notifyItem.Description, _lastEntry.Description);
                try
                {
                    EMailHelper.Send(recipientList, subject, body, notifyConfig);
                }
                catch (Exception ex)
                {
                    // Send failures are wrapped and logged, so a mail problem does not stop the
                    // event log, the condition log or the handler that follows.
                    LoggerHelper.LogException(new Exception("Failed to send notification", ex));
                }
            }
        }
        /// <summary>
        /// Initializing, SbsImageManagerRunning and ApplicationRegistered give the same result:
        /// Stopped, Good, and ViewHelp as the only action.
        /// </summary>
        private void OnInitializing()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            // Clearing before adding makes the action list reflect only this condition. Handlers
            // that skip the Clear, such as OnApplicationNotRegistered, leave the previous
            // condition's actions in place.
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Same result as OnInitializing.
        /// </summary>
        private void OnSbsImageManagerRunning()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Same result as OnInitializing.
        /// </summary>
        private void OnApplicationRegistered()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Differs from the three handlers above only by offering StartCdp ahead of ViewHelp.
        /// </summary>
        private void OnCdpConfigured()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// The only handler here that sets Running. OnIncrementCompleted and OnRebaselineCompleted
        /// also reach it when the service is not Suspended. Reached through Add from any other
        /// state, the move to Running triggers a Save.
        /// </summary>
        private void OnRunningNormally()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Running;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.SuspendCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewRecoveryPoints);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.RecoveryCenter);
        }
        /// <summary>
        /// The Pending and Stopped handlers empty the increment operation list, so no earlier
        /// baseline or increment result stays in the status.
        /// </summary>
        private void OnCdpPending()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Pending;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StopCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Offers the same actions as OnCdpNotConfigured, but also clears the increment operation
        /// list.
        /// </summary>
        private void OnCdpStopped()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Suspended is the state that OnIncrementCompleted and OnRebaselineCompleted test before
        /// deciding whether to return to Running.
        /// </summary>
        private void OnIncrementSuspended()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Suspended;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ResumeCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.GenerateIncrement);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Leaves CdpServiceState as it was, so through Add this completion alone does not cause a
        /// Save. The single Baseline record copies the message and description that
        /// ProcessLastEntry just set.
        /// </summary>
        private void OnBaselineCompleted()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            // The success record replaces any progress records left from the in-progress phase,
            // with PercentDone fixed at 100.
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    {
                        Message = _serviceStatus.StatusMessage,
                        Description = _serviceStatus.StausDescription,
                        PercentDone = 100, 
                        OperationResult = OperationResult.Success, 
                        OperationType= OperationType.Baseline
                    });

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.SuspendCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.GenerateIncrement);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Records a Rebaseline success. Then it either reports IncrementSuspended through Helpers
        /// or switches to Running through OnRunningNormally. The status type and actions are set
        /// only on the second path.
        /// </summary>
        private void OnRebaselineCompleted()
        {
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    {
                        Message = _serviceStatus.StatusMessage,
                        Description = _serviceStatus.StausDescription,
                        PercentDone = 100, 
                        OperationResult = OperationResult.Success, 
                        OperationType= OperationType.Rebaseline
                    });

            // A Suspended service stays Suspended on this path; the state is not touched here.
            if (this._serviceStatus.CdpServiceState == CdpServiceState.Suspended)
            {
                //Need to send Increment suspended condition, so the warning icon can be displayed.
                Helpers.ReportCdpCondition(CdpCondition.IncrementSuspended, String.Empty);
            }
            else
            {
                this.OnRunningNormally();
            }
        }
        /// <summary>
        /// Same shape as OnRebaselineCompleted, but it records a Backup success. When the service
        /// is not Suspended, it applies the Running actions, which replace those of the in-progress
        /// increment.
        /// </summary>
        private void OnIncrementCompleted()
        {
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus()
                {
                    Message = _serviceStatus.StatusMessage,
                    Description = _serviceStatus.StausDescription,
                    PercentDone = 100, 
                    OperationResult = OperationResult.Success, 
                    OperationType =  OperationType.Backup
                });

            if (this._serviceStatus.CdpServiceState == CdpServiceState.Suspended)
            {
                //Need to send Increment suspended condition, so the warning icon can be displayed.
                Helpers.ReportCdpCondition(CdpCondition.IncrementSuspended, String.Empty);
            }
            else
            {
                this.OnRunningNormally();
            }
        }
        /// <summary>
        /// Mount results live in the single MountStatus field rather than a list, so each mount
        /// condition overwrites the previous record. Neither the state nor the status type changes
        /// here.
        /// </summary>
        private void OnMountCompleted()
        {
            _serviceStatus.MountStatus = new OperationStatus()
            {
                Message = _serviceStatus.StatusMessage,
                Description = _serviceStatus.StausDescription,
                PercentDone = 100, 
                OperationResult = OperationResult.Success, 
                OperationType = OperationType.Mount
            };

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.UnmountDrive);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// The Clear empties the list held before the assignment, and that list is then replaced by
        /// the Restore list from BackupImageSets. Unlike the baseline and increment handlers, this
        /// one adds no placeholder when that list is empty.
        /// </summary>
        private void OnRestoreInProgress()
        {
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.CancelRestore);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
            _serviceStatus.RestoreStatusList.Clear();
            _serviceStatus.RestoreStatusList = BackupImageSets.Instance.GetOperationStatus(OperationType.Restore); 
        }

        /// <summary>
        /// Replaces the restore records with one Success record at 100 percent; the state and
        /// status type are left as they were.
        /// </summary>
        private void OnRestoreCompleted()
        {
            _serviceStatus.RestoreStatusList.Clear();
            _serviceStatus.RestoreStatusList.Add(
                new OperationStatus()
                    {
                        Message = _serviceStatus.StatusMessage,
                        Description = _serviceStatus.StausDescription,
                        PercentDone = 100, 
                        OperationResult = OperationResult.Success, 
                        OperationType= OperationType.Restore
                    });

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Sets Error and offers OpenServiceConsole and ContactSupport after ViewHelp.
        /// </summary>
        private void OnSbsImageManagerNotRunning()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.OpenServiceConsole);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ContactSupport);
        }
        /// <summary>
        /// Sets only the state and the type. The resolution actions and operation lists from the
        /// previous condition remain.
        /// </summary>
        private void OnApplicationNotRegistered()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
        }
        private void OnCdpNotConfigured()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// An invalid configuration suspends the service. MissingConfiguration below instead stops
        /// it with an Error type.
        /// </summary>
        private void OnInvalidConfiguration()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Suspended;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.Rebaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        private void OnMissingConfiguration()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Takes the live Baseline progress from BackupImageSets. When none is returned, a single
        /// in-progress Backup record at 0 percent takes its place, so after this handler the list
        /// is neither null nor empty.
        /// </summary>
        private void OnBaselineInProgress()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.IncrmentGenerationStatusList = BackupImageSets.Instance.GetOperationStatus(OperationType.Baseline);

            // The null test covers BackupImageSets returning no list, and the count test covers an
            // empty one. Both lead to a fresh list, so the Clear calls in later handlers have an
            // object to act on.
            if (_serviceStatus.IncrmentGenerationStatusList == null || _serviceStatus.IncrmentGenerationStatusList.Count == 0)
            {
                _serviceStatus.IncrmentGenerationStatusList = new List<OperationStatus>();
                _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    { 
                        OperationType=OperationType.Backup, 
                        OperationResult=OperationResult.InProgress, 
                        PercentDone=0
                    });
            }

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.CancelBaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Cancelling or failing a baseline stops the service with a Warning and offers the same
        /// actions. The two handlers differ in the record's result and in where its Message comes
        /// from.
        /// </summary>
        private void OnBaselineCanceled()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    { 
                        Description = _serviceStatus.StausDescription,
                        Message = _serviceStatus.StatusMessage,  
                        OperationResult=OperationResult.Canceled, 
                        OperationType=OperationType.Baseline
                    });

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        private void OnBaselineFailed()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            // The Failed record takes its Message from the entry's raw Description rather than
            // StatusMessage, while its Description keeps the formatted text. The rebaseline,
            // mount, restore and increment failure handlers use the same split.
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() { Description = _serviceStatus.StausDescription, Message = this._lastEntry.Description, OperationResult=OperationResult.Failed, OperationType=OperationType.Baseline});
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Offers ViewLog where a canceled baseline offers ConfigureCdp.
        /// </summary>
        private void OnRebaselineCanceled()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    { 
                        Description = _serviceStatus.StausDescription, 
                        Message = _serviceStatus.StatusMessage,  
                        OperationResult=OperationResult.Canceled, 
                        OperationType=OperationType.Rebaseline
                    });
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// A rebaseline failure is an Error, while a baseline failure is a Warning; Rebaseline is
        /// the first action offered.
        /// </summary>
        private void OnRebaselineFailed()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    { 
                        Description = _serviceStatus.StausDescription, 
                        Message = this._lastEntry.Description, 
                        OperationResult=OperationResult.Failed, 
                        OperationType=OperationType.Rebaseline
                    });
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.Rebaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Leaves the state and the increment list unchanged; only the type and the actions change.
        /// </summary>
        private void OnIncrementCanceled()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.GenerateIncrement);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Does no work, so for this condition only the message and description set in
        /// ProcessLastEntry change.
        /// </summary>
        private void OnIncrementPostponed()
        {
        }
        /// <summary>
        /// IncrementRanTooLong and WIPFailureDuringIncrement give identical results: Warning, with
        /// ViewLog, ConfigureCdp and ViewHelp.
        /// </summary>
        private void OnIncrementRanTooLong()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Same result as OnIncrementRanTooLong; the increment list is not touched.
        /// </summary>
        private void OnWIPFailureDuringIncrement()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Assigns a new list instead of clearing the current one, so any other holder of the
        /// previous list keeps its contents. The single record is typed Backup with a WIPFailure
        /// result.
        /// </summary>
        private void OnWIPFailureDuringBaseline()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList = new List<OperationStatus>();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus()
                {
                    Description = _serviceStatus.StausDescription,
                    Message = _serviceStatus.StatusMessage, 
                    OperationType = OperationType.Backup, 
                    OperationResult = OperationResult.WIPFailure, 
                    PercentDone = 0
                });

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Sets Error and replaces MountStatus with a Failed record whose Message is the entry's
        /// raw description. CdpServiceState is left as it was.
        /// </summary>
        private void OnMountFailed()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.MountDrive);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ContactSupport);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);

            _serviceStatus.MountStatus = 
                new OperationStatus
                {
                    Description = _serviceStatus.StausDescription,
                    Message = this._lastEntry.Description,
                    OperationType = OperationType.Mount,
                    OperationResult = OperationResult.Failed
                };
        }
        /// <summary>
        /// Unlike OnMountFailed, this writes no MountStatus, so whatever MountStatus held before
        /// remains.
        /// </summary>
        private void OnUnMountFailed()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.UnmountDrive);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ContactSupport);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// A canceled restore leaves the type and state alone, while OnRestoreFailed also sets
        /// Error. Both replace the restore list with a single record.
        /// </summary>
        private void OnRestoreCanceled()
        {
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.RestoreDrive);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
            _serviceStatus.RestoreStatusList.Clear();
            _serviceStatus.RestoreStatusList.Add(
                new OperationStatus() 
                    { 
                        Description = _serviceStatus.StausDescription, 
                        Message = _serviceStatus.StatusMessage,  
                        OperationResult = OperationResult.Canceled, 
                        OperationType = OperationType.Restore
                    });
        }
        private void OnRestoreFailed()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.RestoreDrive);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ContactSupport);
            _serviceStatus.RestoreStatusList.Clear();
            _serviceStatus.RestoreStatusList.Add(
                new OperationStatus() 
                    { 
                        Description = _serviceStatus.StausDescription, 
                        Message = this._lastEntry.Description, 
                        OperationResult = OperationResult.Failed, 
                        OperationType=OperationType.Restore
                    });
        }
        /// <summary>
        /// Fills the increment list from BackupImageSets with an OperationType.Baseline query, the
        /// same one OnBaselineInProgress uses, and adds the same placeholder when that yields
        /// nothing. Unlike the baseline handler, it leaves the status type as it was.
        /// </summary>
        private void OnIncrementInProgress()
        {
            _serviceStatus.IncrmentGenerationStatusList = BackupImageSets.Instance.GetOperationStatus(OperationType.Baseline);

            if (_serviceStatus.IncrmentGenerationStatusList == null || _serviceStatus.IncrmentGenerationStatusList.Count == 0)
            {
                _serviceStatus.IncrmentGenerationStatusList = new List<OperationStatus>();
                _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus()
                    {
                        OperationType = OperationType.Backup,
                        OperationResult = OperationResult.InProgress,
                        PercentDone = 0
                    });
            }

            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.CancelIncrement);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// An automatic increment failure is an Error and offers SuspendCdp.
        /// OnManualIncrementFailed below is a Warning and offers GenerateIncrement instead.
        /// </summary>
        private void OnAutoIncrementFailed()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus()
                {
                     Description = _serviceStatus.StausDescription,Message = this._lastEntry.Description, OperationResult = OperationResult.Failed, OperationType = OperationType.Backup
                });
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.SuspendCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        private void OnManualIncrementFailed()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus()
                {
                     Description = _serviceStatus.StausDescription,
                     Message = this._lastEntry.Description, 
                     OperationResult = OperationResult.Failed, 
                     OperationType= OperationType.Backup
                });
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.GenerateIncrement);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Same progress lookup and placeholder as OnBaselineInProgress, but it offers
        /// ViewRecoveryPoints where the baseline handler offers ViewLog.
        /// </summary>
        private void OnRebaselineInProgress()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Good;
            _serviceStatus.IncrmentGenerationStatusList = BackupImageSets.Instance.GetOperationStatus(OperationType.Baseline);
            if (_serviceStatus.IncrmentGenerationStatusList == null || _serviceStatus.IncrmentGenerationStatusList.Count == 0)
            {
                _serviceStatus.IncrmentGenerationStatusList = new List<OperationStatus>();
                _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    { 
                        OperationType = OperationType.Backup, 
                        OperationResult = OperationResult.InProgress,
                        PercentDone = 0
                    });
            }
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.CancelBaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewRecoveryPoints);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// The in-progress record sets no PercentDone, Message or Description, and the actions stay
        /// as they were.
        /// </summary>
        private void OnMountInProgress()
        {
            _serviceStatus.MountStatus = 
                new OperationStatus
                    {
                        OperationType = OperationType.Mount,
                        OperationResult = OperationResult.InProgress
                    };
        }
        /// <summary>
        /// Mirrors OnMountInProgress with the UnMount operation type.
        /// </summary>
        private void OnUnMountInProgress()
        {
            _serviceStatus.MountStatus = 
                new OperationStatus
                    {
                        OperationType = OperationType.UnMount,
                        OperationResult = OperationResult.InProgress
                    };
        }
        /// <summary>
        /// A canceled mount or unmount only overwrites MountStatus; the actions, state and type
        /// stay as they were.
        /// </summary>
        private void OnUnMountCanceled()
        {
            _serviceStatus.MountStatus = new OperationStatus { OperationType = OperationType.UnMount, OperationResult = OperationResult.Canceled };
        }
        private void OnMountCanceled()
        {
            _serviceStatus.MountStatus = new OperationStatus { OperationType = OperationType.Mount, OperationResult = OperationResult.Canceled };
        }
        /// <summary>
        /// After this, Status.MountStatus reads null, so code that reads it must handle null. The
        /// actions return to ViewRecoveryPoints and RecoveryCenter, as for a running service but
        /// without SuspendCdp.
        /// </summary>
        private void OnUnMountCompleted()
        {
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewRecoveryPoints);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.RecoveryCenter);
            _serviceStatus.MountStatus = null;
        }
        /// <summary>
        /// Offers CancelIncrement, matching OnIncrementInProgress, while OnWaitingForWIP offers no
        /// cancel action.
        /// </summary>
        private void OnWaitingForOFM()
        {
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.CancelIncrement);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        private void OnWaitingForWIP()
        {
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Stops with Error and records a Backup result of UnsupportedOFMVersion at 0 percent;
        /// ViewHelp is the only action.
        /// </summary>
        private void OnUnsupportedOFMVersion()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                    { 
                        OperationType = OperationType.Backup, 
                        OperationResult = OperationResult.UnsupportedOFMVersion, 
                        Description = _serviceStatus.StausDescription, 
                        Message = _serviceStatus.StatusMessage, 
                        PercentDone = 0
                    });
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Stops with a Warning, empties the increment list and offers Rebaseline.
        /// </summary>
        private void OnMissedMountDetected()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.Rebaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Only the type changes; the state, actions and lists stay as they were.
        /// </summary>
        private void OnCurrentSetIsReduced()
        {
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
        }
        /// <summary>
        /// RestoreOnly and Unusable give identical results. NotFound differs from them only by its
        /// Error type.
        /// </summary>
        private void OnCurrentSetIsRestoreOnly()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.Rebaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        private void OnCurrentSetIsUnusable()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.Rebaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        private void OnCurrentSetIsNotFound()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.Rebaseline);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Suspends instead of stopping and offers ResumeCdp.
        /// </summary>
        private void OnCurrentSetIsUnavailable()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Suspended;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Warning;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ResumeCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);

        }
        /// <summary>
        /// Stops with Error and offers ViewLog and ViewHelp, but no configuration or rebaseline
        /// action.
        /// </summary>
        private void OnCurrentSetAndAppNotFound()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewLog);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Same record shape as OnUnsupportedOFMVersion, with NotEnoughSpaceInPool as the result;
        /// offers ConfigureCdp, then StartCdp.
        /// </summary>
        private void OnNotEnoughSpaceInPool()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.IncrmentGenerationStatusList.Clear();
            _serviceStatus.IncrmentGenerationStatusList.Add(
                new OperationStatus() 
                { 
                    OperationType = OperationType.Backup, 
                    OperationResult = OperationResult.NotEnoughSpaceInPool, 
                    Description = _serviceStatus.StausDescription, 
                    Message = _serviceStatus.StatusMessage, 
                    PercentDone = 0
                });
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ConfigureCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Stops the service with Error; UnmountDrive is the first action offered.
        /// </summary>
        private void OnIncrementMounted()
        {
            _serviceStatus.CdpServiceState = CdpServiceState.Stopped;
            _serviceStatus.CdpServiceStatusType = CdpServiceStatusType.Error;
            _serviceStatus.ResolutionActions.Clear();
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.UnmountDrive);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.StartCdp);
            _serviceStatus.ResolutionActions.Add(CdpResolutionActionType.ViewHelp);
        }
        /// <summary>
        /// Averages PercentDone over the operations BackupImageSets reports for the type, using
        /// integer division that truncates. For example, 50, 75 and 100 give 225 / 3 = 75, and 33
        /// and 34 give 67 / 2 = 33. An empty list gives 0. A null list would make the foreach throw
        /// NullReferenceException.
        /// </summary>
        private int GetOperationPercentDone(OperationType opType)
        {
            List<OperationStatus> opList = BackupImageSets.Instance.GetOperationStatus(opType);
            int totalPercentDone = 0;
            int count=0;
            foreach (OperationStatus opStatus in opList)
            {
                totalPercentDone += opStatus.PercentDone;
                count++;
            }
            // The count check guards the division; an empty list would otherwise throw
            // DivideByZeroException.
            if (count > 0)
                return totalPercentDone / count;
            return 0;
        }
        /// <summary>
        /// Passes on whatever BackupImageSets returns, with no substitute for a null or empty list.
        /// </summary>
        private List<OperationStatus> GetOperationStatusList(OperationType opType)
        {
            return BackupImageSets.Instance.GetOperationStatus(opType);
        }
    }
}
