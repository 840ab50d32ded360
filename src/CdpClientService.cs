/*
 * Runs as a single-instance WCF service that starts, stops, suspends and resumes CDP backup work,
 * and serves its configuration, status and increment lists to clients. The constructor checks that
 * the SBSImageManager Windows service exists and is running, registers the application with it,
 * creates the coordinator, loads the saved image configuration and, when it is configured, starts
 * the timers and reports a condition matching the state recorded before startup. Background work
 * such as backup, rebaseline and restore goes through ServiceCoordinator2. Shared state is read
 * from the StatusManager and BackupImageSets singletons, and status lists are copied under a lock
 * on StatusManager.Instance. Many public methods log exceptions and return a failure value or an
 * empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.ServiceModel;
using TalviVel.Cdp.Service;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// With a single instance context, the constructor runs once for the host and the fields below
    /// keep their values across every client call.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class CdpClientService : ICdpClientService
    {
        /// <summary>
        /// Cache of the image configuration, set in the constructor and replaced by each
        /// GetCurrentImageConfiguration call.
        /// </summary>
        private CdpImageConfiguration m_imageConfig;
        /// <summary>
        /// Created in the constructor only after SBSImageManager is found, running and the
        /// registration succeeds; on any earlier failure it stays null.
        /// </summary>
        private ServiceCoordinator2 m_serviceCoordinator;

        /// <summary>
        /// Created before the SBSImageManager checks, so it exists even when startup fails; used
        /// for registration and by GetDriveSize.
        /// </summary>
        private IImageManagerApi m_imageManagerApi;

        /// <summary>
        /// Cache used by GetDefaultNotificationConfiguration, which creates and saves defaults only
        /// while this is null.
        /// </summary>
        private NotificationConfiguration m_notificationConfiguration;
        /// <summary>
        /// Cache used by GetDefaultPerformanceConfiguration, which creates and saves defaults only
        /// while this is null.
        /// </summary>
        private PerformanceConfiguration m_performanceConfiguration;

        // Initialize the container for various manager
        private IGenerateIncrement m_IncrementManager;
        /// <summary>
        /// This field and its neighbours are assigned only in InitServiceCoordinator, each built
        /// around m_imageManagerApi.
        /// </summary>
        private IRebaseline m_RebaselineManager;
        private IPerformSanityChecks m_SanityCheckManager;

        public CdpClientService()
        {

            // Every failure below is logged by the catch instead of thrown, so the host still gets
            // an instance; the condition reported just before each throw is what tells clients why
            // startup stopped.
            try
            {
                // Create an .. folder for application data: "%COMMONAPPLICATIONDATA%\\TalviVel\\CDP";
                CreateApplicationDataFolder();

                // Read before any condition is reported here, so the branch further down acts on
                // the state the service held before this start.
                CdpServiceState preStatus = StatusManager.Instance.Status.CdpServiceState;
                Helpers.ReportCdpCondition(CdpCondition.Initializing, string.Empty);

                this.m_imageManagerApi = new ImageManagerApiInterop();

                // bail out if SBSImageManager is not even installed
                ServiceController sbsImageMgr = FindSBSImageManager();

                // Null means no installed service matched the name, compared without regard to
                // case.
                if (null == sbsImageMgr)
                {
                    Helpers.ReportCdpCondition(CdpCondition.SbsImageManagerNotRunning,
                                "It appears that SbsImageManager was not installed properly. Please contract support.");

                    throw new Exception("SBSImageManager not installed");
                }

                // Only the Running status counts; stopped, paused and every pending status go to
                // the else branch and abort startup.
                if (true == IsSBSImageManagerRunning(sbsImageMgr))
                {
                    // bail out if we can't register the app.
                    ApiOperationResult result = this.m_imageManagerApi.EnsureAppIsRegistered("CDP_SCHEMA_1-V1.1");
                    // A failed registration throws before the coordinator is created, so it stays
                    // null.
                    if (result.IsSuccess == false)
                    {
                        Helpers.ReportCdpCondition(CdpCondition.ApplicationNotRegistered,
                                    "It appears that the CDP application is not properly registered with SbsImageManager. Please contract support.");

                        throw new Exception("Error.... " + result.StatusMessage);
                    }

                    Helpers.ReportCdpCondition(CdpCondition.ApplicationRegistered, string.Empty);
                }
                else
                {
                    string message = "SBSImageManager service is not running";

                    LoggerHelper.WriteError("CdpClientService", message);

                    Helpers.ReportCdpCondition(CdpCondition.SbsImageManagerNotRunning,
                                "It appears that SbsImageManager is not running. Please start SbsImageManager via Service Control Management Console.");

                    throw new Exception(message);
                }

                // Reached only when SBSImageManager is running and the application is registered.
                this.m_serviceCoordinator = new ServiceCoordinator2();

                LoggerHelper.WriteString("CdpClientService", LoggerSpace.LogDest.File, LoggerSpace.LogLevel.Info, Resources.CdpClientService_Initialized);

                this.m_imageConfig = CdpImageConfiguration.Load();
                // Load returns null when no saved configuration is available; the service then
                // reports CdpNotConfigured and starts no timers.
                if (null == this.m_imageConfig)
                {
                    Helpers.ReportCdpCondition(CdpCondition.CdpNotConfigured, "Please configure and start CDP");
                }
                else
                {
                    if (this.m_imageConfig.IsConfigured == true)
                    {
                        // Published to the BackupImageSets singleton before the timers start, and
                        // the validity check below reads the same singleton.
                        BackupImageSets.Instance.ImageConfig = m_imageConfig;

                        this.m_serviceCoordinator.InitializeTimers();

                        Helpers.ReportCdpCondition(CdpCondition.CdpConfigured, "A CDP configuration is found and loaded");

                        // When the coordinator finds the image sets invalid, no condition beyond
                        // CdpConfigured is reported.
                        if (m_serviceCoordinator.IsInValidState(BackupImageSets.Instance))
                        {
                            // Reports the condition matching the state recorded before this start,
                            // so a restart keeps Running, Pending, Stopped or Suspended as it was.
                            if (preStatus == CdpServiceState.Running)
                            {
                                //Check if one of the imagesets is null.
                                if (BackupImageSets.Instance.CurrentImageSet != null)
                                {
                                    if (BackupImageSets.Instance.CurrentImageSet.Enabled)
                                    {
                                        Helpers.ReportCdpCondition(CdpCondition.RunningNormally, string.Empty);

                                        DateTime nextBaselineTime = BackupImageSets.Instance.ImageConfig.NextBaselineTime;

                                        // MinValue means no baseline is scheduled; a scheduled
                                        // time already past at startup queues a rebaseline now,
                                        // e.g. a baseline due at 02:00 with the service starting
                                        // at 03:00.
                                        if (nextBaselineTime != DateTime.MinValue && nextBaselineTime <= DateTime.Now)
                                        {
                                            m_serviceCoordinator.PerformBackgroundOperation(OperationType.Rebaseline, null);
                                        }
                                    }
                                    else
                                    {
                                        Helpers.ReportCdpCondition(CdpCondition.CdpStopped, string.Empty);
                                    }
                                }
                            }
                            else if (preStatus == CdpServiceState.Pending)
                            {
                                Helpers.ReportCdpCondition(CdpCondition.CdpPending, string.Empty);
                            }
                            else if (preStatus == CdpServiceState.Stopped)
                            {
                                Helpers.ReportCdpCondition(CdpCondition.CdpStopped, string.Empty);
                            }
                            else if (preStatus == CdpServiceState.Suspended)
                            {
                                Helpers.ReportCdpCondition(CdpCondition.IncrementSuspended, string.Empty);
                            }
                        }
                    }
                    else
                    {
                        Helpers.ReportCdpCondition(CdpCondition.MissingConfiguration, "CDP Configuration could not be found. Please re-configure CDP");
                    }
                }

            }
            catch (Exception e)
            {
                // Swallowed after logging, so the constructor always completes even when startup
                // aborted.
                LoggerHelper.LogException(e);
            }
        }

        public string CdpVersion()
        {
            // The same schema name the constructor passes to EnsureAppIsRegistered.
            return "CDP_SCHEMA_1-V1.1";
        }

        /// <summary>
        /// Method to GetStatus
        /// </summary>
        /// <returns>CdpServiceStatus</returns>
        public CdpServiceStatus GetStatus()
        {
            return StatusManager.Instance.Status;
        }

        /// <summary>
        /// Method to GetCurrentImageConfiguration
        /// </summary>
        /// <returns>CdpImageConfiguration</returns>
        public CdpImageConfiguration GetCurrentImageConfiguration()
        {
            // Reloads from disk on every call and replaces the cached field; BackupImageSets keeps
            // its own configuration.
            this.m_imageConfig = CdpImageConfiguration.Load();

            return this.m_imageConfig;
        }

        /// <summary>
        /// Returns the configuration that the last CreateCdpConfiguationImage replaced, or null when
        /// there is none.
        /// </summary>
        public CdpImageConfiguration GetPreviousImageConfiguration()
        {
            // Reads the copy that CreateCdpConfiguationImage makes of the configuration file
            // before saving a new one.
            return CdpImageConfiguration.Load(ServiceConst.PREVIOUS_CONFIG_FILE_NAME);
        }

        public OperationStatus CreateCdpConfiguationImage(CdpImageConfiguration configuration)
        {
            // Starts as InProgress and is set to Success or Failed below; steps already done
            // before a failure are not undone.
            OperationStatus operationStatus = new OperationStatus();
            operationStatus.OperationResult = OperationResult.InProgress;
            operationStatus.OperationType = OperationType.CreateConfiguration;
            try
            {
                LoggerHelper.LogMessage("CreateCdpConfiguationImage - Begin");

                Helpers.ReportCdpCondition(CdpCondition.CdpStopped, "CDP is stopped due to a new CDP Configuration");

                // The new configuration is handed to the singleton and prepared before anything is
                // written to disk, so a failing Prepare leaves the saved files unchanged.
                BackupImageSets.Instance.ImageConfig = configuration;

                BackupImageSets.Instance.Prepare();

                // The configuration being replaced is kept as the previous one.
                if (File.Exists(ServiceConst.CONFIG_FILE_NAME))
                {
                    // Must run before Save overwrites the configuration file; overwrite is true,
                    // so only the latest replaced configuration is kept.
                    File.Copy(ServiceConst.CONFIG_FILE_NAME, ServiceConst.PREVIOUS_CONFIG_FILE_NAME, true);
                }

                configuration.Save();

                // Timers are set again so they follow the schedule of the new configuration.
                this.m_serviceCoordinator.InitializeTimers();
                operationStatus.OperationResult = OperationResult.Success;
                operationStatus.Message = "CDP Configuration created successfully";

                Helpers.ReportCdpCondition(CdpCondition.CdpConfigured, "CDP is now configured and a baseline has been created");

                LoggerHelper.LogMessage("CreateCdpConfiguationImage - End");
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException("CdpClientService", ex);
                operationStatus.OperationResult = OperationResult.Failed;
                operationStatus.Message = string.Format("Failed to create CDP configuration: {0}", ex.Message);
            }

            return operationStatus;
        }

        public OperationStatus SaveCdpConfiguationImage(CdpImageConfiguration configuration)
        {
            // Reports OperationType.CreateConfiguration as well, since save and create share the
            // same type value.
            OperationStatus operationStatus = new OperationStatus();
            operationStatus.OperationResult = OperationResult.InProgress;
            operationStatus.OperationType = OperationType.CreateConfiguration;

            try
            {
                LoggerHelper.LogMessage("SaveCdpConfiguationImage - Begin");

                // Comes from the singleton, not from disk; if it is null, as after
                // DeleteCurrentCdpConfigurationImage, reading its drives throws and the catch
                // returns Failed.
                CdpImageConfiguration currentImageConfiguration = BackupImageSets.Instance.ImageConfig;

                // Save CdpImageConfiguratio. only if the Configuration is valid
                if (ProtectedDrivesListIdentical(currentImageConfiguration.ProtectedDrives, configuration.ProtectedDrives)
                    && currentImageConfiguration.BackupDrive == configuration.BackupDrive)
                {
                    // Reached only when the protected drives and backup drive are unchanged, so a
                    // save can alter settings such as schedules but never which drives are
                    // protected or where they go.
                    BackupImageSets.Instance.ImageConfig = configuration;

                    configuration.Save();

                    m_serviceCoordinator.InitializeTimers();

                    operationStatus.OperationResult = OperationResult.Success;
                    operationStatus.Message = "CDP Configuration saved successfully";
                }
                else
                {
                    operationStatus.OperationResult = OperationResult.Failed;
                    operationStatus.Message = "Invalid Configuration to save.";
                }
                LoggerHelper.LogMessage("CreateCdpConfiguationImage - End");
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException("CdpClientService", ex);
                operationStatus.OperationResult = OperationResult.Failed;
                operationStatus.Message = string.Format("Failed to save CDP configuration: {0}", ex.Message);
            }

            return operationStatus;
        }

        public OperationStatus DeleteCurrentCdpConfigurationImage() {
            // Starts as Unknown and ends as Success or Failed; the type stays Unknown.
            OperationStatus operationStatus = new OperationStatus();
            operationStatus.OperationResult = OperationResult.Unknown;
            operationStatus.OperationType   = OperationType.Unknown;
            try {
                // Deletion is allowed only while Stopped; any other state throws, and the catch
                // turns that into Failed with the message.
                if (StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Stopped) {
                    CdpImageConfiguration.Delete();
                    // Cleared so later reads of the singleton see no configuration.
                    BackupImageSets.Instance.ImageConfig = null;
                } else {
                    throw new InvalidOperationException("Cannot delete current CdpImageConfiguration unless CDP is stopped");
                }
     
                operationStatus.OperationResult = OperationResult.Success;
                operationStatus.Message = string.Empty;
            } catch (Exception ex)  {
                LoggerHelper.LogException("CdpClientService", ex);
                operationStatus.OperationResult = OperationResult.Failed;
                operationStatus.Message         = string.Format("Failed to delete CDP configuration: {0}", ex.Message);
            }

            return operationStatus;
        }

        /// <summary>
        /// Compares position by position, so order matters: C: then D: against D: then C: gives
        /// false even with equal settings. A null list throws and the caller's catch returns
        /// Failed.
        /// </summary>
        private bool ProtectedDrivesListIdentical(List<ImageDrive> list, List<ImageDrive> otherList)
        {
            bool identical = true;

            // Different lengths can never match, so the element loop runs only when counts are
            // equal.
            if (list.Count == otherList.Count)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    // Drive letter, pool location and pool size must all match; the first
                    // difference ends the loop.
                    if (  list[i].Drive != otherList[i].Drive
                       || list[i].PoolLocation != otherList[i].PoolLocation 
                       || list[i].PoolSize != otherList[i].PoolSize)
                    {
                        identical = false;
                        break;
                    }
                }
            }
            else
            {
                identical = false;
            }

            return identical;
        }

        /// <summary>
        /// Method to CreateIncrement
        /// </summary>
        /// <returns>boolean</returns>
        public OperationResult CreateIncrement()
        {
            // Stays Unknown when the coordinator throws; the failure is then reported as
            // ManualIncrementFailed.
            OperationResult opResult = OperationResult.Unknown;
            try
            {
                opResult = this.m_serviceCoordinator.PerformBackgroundOperation(OperationType.Backup, null);
            }
            catch (Exception e)
            {
                LoggerHelper.LogException("CdpClientService", e);
                Helpers.ReportCdpCondition(CdpCondition.ManualIncrementFailed, string.Format("Failed to generate increment: {0}", e.Message));
            }

            return opResult;
        }

        /// <summary>
        /// Method to ListIncrements
        /// </summary>
        /// <returns>List<InterationInfo></returns>
        public List<InterationInfo> ListIncrements()
        {
            // Returns null on failure; ListMountedDrives and the paging methods depend on this
            // value.
            List<InterationInfo> retVal = null;
            try
            {
                retVal = BackupImageSets.Instance.IncrementList;
            }
            catch (Exception e)
            {
                LoggerHelper.LogException("CdpClientService", e);
            }

            return retVal;
        }

        public List<ImageSet> ListImageSets() 
        {
            List<ImageSet> retVal = null;
            try
            {
                // Null is returned if reading the singleton throws.
                retVal = BackupImageSets.Instance.ImageSetList;
            }
            catch (Exception e)
            {
                LoggerHelper.LogException("CdpClientService", e);
            }

            return retVal;
        }

        /// <summary>
        /// This method has to be called whenever we there is a need to make sure that the 
        /// LastIncrement property in the CDPStatus is uptodate. 
        /// </summary>
        /// <returns></returns>
        public InterationInfo GetLastIncrement()
        {
            InterationInfo retVal = null;
            try
            {
                // Reading LastIncrement from the singleton is what refreshes the value; a failure
                // yields null.
                retVal = BackupImageSets.Instance.LastIncrement;
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("GetLastIncrement failed", e));
            }
            return retVal;
            
        }

        /// <summary>
        /// Method to MountDrive
        /// </summary>
        /// <returns>boolean</returns>
        public OperationResult MountDrive(string imageSetName, int imageNumber, string source, string target)
        {
            // Unknown is returned if the coordinator throws; otherwise its own result is passed
            // through.
            OperationResult opResult = OperationResult.Unknown;
            try
            {
                opResult = this.m_serviceCoordinator.MountImage(imageSetName, imageNumber, source, target);
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("MountDrive failed", e));
            }

            return opResult;
        }

        /// <summary>
        /// Method to UnMountDrive
        /// </summary>
        /// <returns>boolean</returns>
        public OperationResult UnMountDrive(string imageSetName, int imageNumber)
        {
            // Unknown is returned if the coordinator throws.
            OperationResult opResult = OperationResult.Unknown;
            try
            {
                opResult = this.m_serviceCoordinator.UnMountImage(imageSetName, imageNumber);
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("UnMountDrive failed", e));
            }



            return opResult;
        }

        /// <summary>
        /// Method to ListMountedDrives
        /// </summary>
        /// <returns>List<InterationInfo></returns>
        public List<InterationInfo> ListMountedDrives()
        {
            // ListIncrements may return null; the result here is then an empty list, never null.
            List<InterationInfo> lst = this.ListIncrements();
            List<InterationInfo> retLst = new List<InterationInfo>();
            if (null != lst)
            {
                foreach (InterationInfo info in lst)
                {
                    // An increment counts as mounted when its MountedDrives text is not null or
                    // empty.
                    if (false == string.IsNullOrEmpty(info.MountedDrives))
                    {
                        retLst.Add(info);
                    }
                }
            }

            return retLst;
        }

        /// <summary>
        /// Method to RestoreDrive
        /// </summary>
        /// <param name="key">string</param>
        /// <param name="value">string</param>
        /// <returns>boolean</returns>
        public OperationResult RestoreDrive(string imageSetName, int imageNumber, string key, string value)
        {
            OperationResult opResult = OperationResult.Unknown;
            try
            {
                // Wraps the single key and value as a one-element list so the shared multi-drive
                // path is used.
                KeyValuePair<string, string>[] pairs = new KeyValuePair<string, string>[] { new KeyValuePair<string, string>(key, value) };
                opResult = this.RestoreDrives(imageSetName, imageNumber, pairs);
            }
            catch (Exception)
            {
            }

            return opResult;
        }

        /// <summary>
        /// Method to RestoreDrives
        /// </summary>
        /// <param name="driveList">KeyValuePair<string, string>[]</param>
        /// <returns>boolean</returns>
        public OperationResult RestoreDrives(string imageSetName, int imageNumber, KeyValuePair<string, string>[] driveList)
        {
            OperationResult opResult = OperationResult.Unknown;
            try
            {
                // Cleared before the new restore is queued, so GetRestoreStatus shows only entries
                // for this restore. The lock is the one GetRestoreStatus copies the list under.
                lock (StatusManager.Instance)
                {
                    StatusManager.Instance.Status.RestoreStatusList.Clear();
                }
                // The image set name, image number and drive list go into the Restore request in
                // this order.
                List<Object> parameterList = new List<Object>();
                parameterList.Add(imageSetName);
                parameterList.Add(imageNumber);
                parameterList.Add(driveList);
                // Queued as a background operation; the result reports the queuing, and progress
                // is read through GetRestoreStatus.
                opResult = this.m_serviceCoordinator.PerformBackgroundOperation(OperationType.Restore, parameterList);
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("RestoreDrives failed", e));
                // Any failure, including the coordinator throwing, gives Failed and a
                // RestoreFailed condition naming the image number.
                opResult = OperationResult.Failed;
                Helpers.ReportCdpCondition(CdpCondition.RestoreFailed, string.Format("Failed to restore {0}: {1}", imageNumber, e.Message));
            }

            return opResult;
        }

        /// <summary>
        /// Method to InitServiceCoordinator
        /// </summary>
        /// <returns>boolean</returns>
        private bool InitServiceCoordinator()
        {
            LoggerHelper.LogMessage("Init Service Cordinator...");

            bool bRetVal = false;
            try
            {
                // The managers are built only while the coordinator is null, and true is returned
                // only in that case.
                if (this.m_serviceCoordinator == null)
                {
                    this.m_IncrementManager = new IncrementManager(this.m_imageManagerApi);
                    this.m_RebaselineManager = new RebaselineManager(this.m_imageManagerApi);
                    this.m_SanityCheckManager = new SanityCheckManager(this.m_imageManagerApi);
                    bRetVal = true;
                }
            }
            catch (Exception e)
            {
                bRetVal = false;
                LoggerHelper.LogException(e);
            }

            return bRetVal;
        }

        /// <summary>
        /// Method to StartIncrementGeneration
        /// </summary>
        /// <param name="delayedStart">boolean</param>
        /// <returns>boolean</returns>
        public OperationResult StartIncrementGeneration(bool delayedStart)
        {
            // Starts as Success, so a delayed start that passes every check returns Success
            // without queuing work.
            OperationResult opResult = OperationResult.Success;
            try
            {
                // Starting is allowed only from Stopped; every other state throws and the catch
                // returns Failed.
                if (StatusManager.Instance.Status.CdpServiceState != CdpServiceState.Stopped)
                {
                    throw new InvalidOperationException("The CDP service must be in a stopped state.");
                }

                // Loaded from disk rather than taken from the cache, so a deleted configuration
                // file blocks the start.
                CdpImageConfiguration imageConfig = CdpImageConfiguration.Load();
                if (null == imageConfig)
                {
                    throw new InvalidOperationException("CdpImageConfiguration does not exist.");
                }

                // Null when the constructor aborted before creating the coordinator.
                if (m_serviceCoordinator == null)
                {
                    throw new InvalidOperationException("The Service Coordinator is not initialized");
                }

                // StopIncrementGeneration disposes the timers, so a start sets them again.
                this.m_serviceCoordinator.InitializeTimers();

                // A delayed start only reports CdpPending and relies on the timers; an immediate
                // start queues a rebaseline and returns its result.
                if (true == delayedStart)
                {
                    Helpers.ReportCdpCondition(CdpCondition.CdpPending, string.Empty);

                    LoggerHelper.WriteInfo("CdpClientService", LoggerSpace.LogDest.File, LoggerSpace.LogLevel.Info, Resources.CdpClientService_Pending);
                }
                else
                {
                    opResult = this.m_serviceCoordinator.PerformBackgroundOperation(OperationType.Rebaseline, null);

                    LoggerHelper.WriteInfo("CdpClientService", LoggerSpace.LogDest.File, LoggerSpace.LogLevel.Info, Resources.CdpClientService_Started);
                }
            }
            catch (Exception e)
            {
                opResult = OperationResult.Failed;
                LoggerHelper.LogException(e);
            }

            return opResult;
        }

        /// <summary>
        /// Method to StopIncrementGeneration
        /// </summary>
        /// <returns>boolean</returns>
        public bool StopIncrementGeneration()
        {
            bool bRetVal = false;
            try
            {
                // Stopping is refused from Stopped and NotConfigured; every other state, including
                // Suspended and Pending, may stop.
                if (StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Stopped
                    || StatusManager.Instance.Status.CdpServiceState == CdpServiceState.NotConfigured)
                {
                    throw new InvalidOperationException("The CDP Service must be in Started or Suspended state");
                }

                // The stop runs on a background thread, so this method returns true as soon as the
                // work is started, before the stop has finished.
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork +=
                    (object sender, DoWorkEventArgs e) =>
                    {
                        // The coordinator is disposed before CancelOperation is called on it, so its
                        // timers start no new operation while the running one is canceled.
                        this.m_serviceCoordinator.Dispose();
                        this.m_serviceCoordinator.CancelOperation();

                        // The image sets are disabled only after the coordinator is disposed and
                        // its operation canceled.
                        BackupImageSets.Instance.Disable();
                    };

                // RunWorkerCompleted fires even when DoWork throws, so CdpStopped is reported in
                // either case.
                worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
                {
                    Helpers.ReportCdpCondition(CdpCondition.CdpStopped, "CDP is stopped as requested.");
                    LoggerHelper.WriteString("CdpClientService", LoggerSpace.LogDest.File, LoggerSpace.LogLevel.Info, Resources.CdpClientService_Stopped);
                };

                worker.RunWorkerAsync();

                bRetVal = true;
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(e);
                bRetVal = false;
            }
            return bRetVal;
        }

        /// <summary>
        /// Method to SuspendIncrementGeneration
        /// </summary>
        /// <returns>boolean</returns>
        public bool SuspendIncrementGeneration()
        {
            bool bRetVal = false;
            // Only Running can be suspended; suspending here just reports IncrementSuspended and
            // makes no coordinator call.
            if (StatusManager.Instance.Status.CdpServiceState != CdpServiceState.Running)
            {
                LoggerHelper.WriteError("CdpClientService", "Service is not currently started. Cannot suspend...");
                bRetVal = false;
            }
            else
            {
                bRetVal = true;
                Helpers.ReportCdpCondition(CdpCondition.IncrementSuspended, "CDP is suspended as requested");
                LoggerHelper.WriteString("CdpClientService", LoggerSpace.LogDest.File, LoggerSpace.LogLevel.Info, Resources.CdpClientService_Suspended);
            }

            return bRetVal;
        }

        /// <summary>
        /// Method to ResumeIncrementGeneration
        /// </summary>
        /// <returns>boolean</returns>
        public bool ResumeIncrementGeneration()
        {
            bool bRetVal = false;

            // Only Suspended can be resumed; resuming here reports RunningNormally and makes no
            // coordinator call.
            if (StatusManager.Instance.Status.CdpServiceState != CdpServiceState.Suspended)
            {
                LoggerHelper.WriteError("CdpClientService", "Service is not currently suspended. Cannot resume...");
                bRetVal = false;
            }
            else
            {
                bRetVal = true;
                    Helpers.ReportCdpCondition(CdpCondition.RunningNormally, "CDP is resumed as requested");
                    LoggerHelper.WriteInfo("CdpClientService", LoggerSpace.LogDest.File, LoggerSpace.LogLevel.Info, Resources.CdpClientService_Resumed);
            }

            return bRetVal;
        }

        public void CancelOperation(OperationType opType)
        {
            try
            {
                // The cancel condition is reported only after this call returns; for other
                // operation types nothing is reported.
                this.m_serviceCoordinator.CancelOperation(opType);

                // Report cancel condition
                if (opType == OperationType.Backup)
                {
                    Helpers.ReportCdpCondition(CdpCondition.IncrementCanceled, ": Requested by user");
                }
                else if (opType == OperationType.Baseline || opType == OperationType.Rebaseline)
                {
                    Helpers.ReportCdpCondition(CdpCondition.BaselineCanceled, ": Requested by user");
                }
                else if (opType == OperationType.Restore)
                {
                    Helpers.ReportCdpCondition(CdpCondition.RestoreCanceled, ": Requested by user");
                }
            }
            catch (Exception e)
            {
                // Unlike most methods here, the exception is logged and then rethrown to the
                // caller.
                LoggerHelper.LogException(e);
                throw e;
            }
        }

        /// <summary>
        /// Method to FindSBSImageManager
        /// </summary>
        /// <returns>ServiceController</returns>
        private ServiceController FindSBSImageManager()
        {
            // Find SBSImageManager
            ServiceController[] services = ServiceController.GetServices();

            // The loop does not stop at the first match, so the last service matching the name is
            // returned; null if none does.
            ServiceController retValue = null;
            foreach (var service in services)
            {
                if (String.Compare(service.ServiceName, "SBSImageManager", true) == 0)
                {
                    retValue = service;
                }
            }

            return retValue;
        }

        /// <summary>
        /// Method to IsSBSImageManagerRunning
        /// </summary>
        /// <param name="sbsService">ServiceController</param>
        /// <returns>boolean</returns>
        private bool IsSBSImageManagerRunning(ServiceController sbsService)
        {
            // Starts false, so a status not listed in the switch also counts as not running.
            bool bRetVal = false;
            switch (sbsService.Status)
            {
                case ServiceControllerStatus.Stopped:
                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.StopPending:
                case ServiceControllerStatus.ContinuePending:
                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.Paused:
                    bRetVal = false;
                    break;

                case ServiceControllerStatus.Running:
                    bRetVal = true;
                    break;
            }

            return bRetVal;
        }

        // returns true if the service is in suspended state, else returns false;
        private bool IsServiceStateSuspended()
        {
            return StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Suspended;
        }

        /// <summary>
        /// Method to Rebaseline
        /// </summary>
        /// <returns></returns>
        public OperationResult Rebaseline()
        {
            OperationResult opResult = OperationResult.Unknown;
            try
            {
                // On failure the result stays Unknown rather than Failed, and the exception is
                // logged.
                opResult = this.m_serviceCoordinator.PerformBackgroundOperation(OperationType.Rebaseline, null);
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("Rebaseline failed", e));
                opResult = OperationResult.Unknown;
            }
            return opResult;
        }

        /// <summary>
        /// Method to GetCurrentNotificationConfiguration
        /// </summary>
        /// <returns>NotificationConfiguration</returns>
        public NotificationConfiguration GetCurrentNotificationConfiguration()
        {
            // Reloaded from disk on each call, replacing the cached value used by
            // GetDefaultNotificationConfiguration.
            this.m_notificationConfiguration = NotificationConfiguration.Load();

            return this.m_notificationConfiguration;
        }

        /// <summary>
        /// Method to GetDefaultNotificationConfiguration
        /// </summary>
        /// <returns>NotificationConfiguration</returns>
        public NotificationConfiguration GetDefaultNotificationConfiguration()
        {
            // With nothing cached, defaults are created and saved; otherwise only the dictionary
            // is replaced by the default one in memory, without saving, while the rest of the
            // cached settings stay.
            if(this.m_notificationConfiguration == null)
            {
                this.m_notificationConfiguration = NotificationConfiguration.DefaultSetting();

                this.m_notificationConfiguration.Save();
            }
            else
            {
                // getting new condition to setting if any exist 
                this.m_notificationConfiguration.NotificationDictionary = NotificationConfiguration.DefaultSetting().NotificationDictionary;
            }

            return this.m_notificationConfiguration;
        }

        /// <summary>
        /// Method to CreateNotificationConfiguration
        /// </summary>
        /// <param name="notificationConfiguration">NotificationConfiguration</param>
        public void CreateNotificationConfiguration(NotificationConfiguration notificationConfiguration)
        {
            // Caches the given object as is and saves it; later GetDefault calls work on this same
            // instance.
            this.m_notificationConfiguration = notificationConfiguration;

            this.m_notificationConfiguration.Save();
        }

        /// <summary>
        /// Method to GetCurrentPerformanceConfiguration
        /// </summary>
        /// <returns>PerformanceConfiguration</returns>
        public PerformanceConfiguration GetCurrentPerformanceConfiguration()
        {
            // Reloaded from disk on each call, replacing the cached value used by
            // GetDefaultPerformanceConfiguration.
            this.m_performanceConfiguration = PerformanceConfiguration.Load();

            return this.m_performanceConfiguration;
        }

        /// <summary>
        /// Method to GetDefaultPerformanceConfiguration
        /// </summary>
        /// <returns>PerformanceConfiguration</returns>
        public PerformanceConfiguration GetDefaultPerformanceConfiguration()
        {
            // Unlike the notification version, a cached configuration is returned unchanged,
            // without merging defaults.
            if(this.m_performanceConfiguration == null)
            {
                this.m_performanceConfiguration = PerformanceConfiguration.DefaultSetting();

                this.m_performanceConfiguration.Save();
            }

            return this.m_performanceConfiguration;
        }

        /// <summary>
        /// Method to CreatePerformanceConfiguration
        /// </summary>
        /// <param name="performanceConfiguration">PerformanceConfiguration</param>
        public void CreatePerformanceConfiguration(PerformanceConfiguration performanceConfiguration)
        {
            // Caches the given object and saves it.
            this.m_performanceConfiguration = performanceConfiguration;

            this.m_performanceConfiguration.Save();
        }

        /// <summary>
        /// This method returns the latest status information with
        /// regards to the performing CDP operations. 
        /// </summary>
        /// <returns></returns>
        public List<OperationStatus> GetIncrementGenerationStatus()
        {
            List<OperationStatus> retVal = new List<OperationStatus>();
            try
            {
                // The list is copied while the lock is held, so callers get a snapshot that later
                // updates do not change.
                lock (StatusManager.Instance)
                {
                    retVal = new List<OperationStatus>(StatusManager.Instance.Status.IncrmentGenerationStatusList);
                }
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("GetIncrementGenerationStatus() failed", e));
            }
            return retVal;
        }

        /// <summary>
        /// This method returns the latest status information with regards to the performing
        /// CDP restore operations.
        /// </summary>
        /// <returns></returns>
        public List<OperationStatus> GetRestoreStatus()
        {
            List<OperationStatus> retVal = new List<OperationStatus>();
            try
            {
                lock (StatusManager.Instance)
                {
                    // Copied under the same lock that RestoreDrives holds while clearing the list.
                    retVal = new List<OperationStatus>(StatusManager.Instance.Status.RestoreStatusList);
                }
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("GetRestoreStatus() failed", e));
            }
            return retVal;
        }

        /// <summary>
        /// This wcf method provides a paging semantic to walk through the latest incremental list,
        /// ordered from the newest to the oldest increment.
        /// </summary>
        public IterationInfoPage ListIncrementsByPage(int itemsPerPage, int page)
        {
            IterationInfoPage retVal = new IterationInfoPage();
 
            try
            {
                List<InterationInfo> allItems = this.ListIncrements();

                // sort them in descending order.
                SortedList orderedIterationInfos = new SortedList();

                // Keys are MaxValue ticks minus creation ticks, so newer increments get smaller
                // keys and SortedList yields newest first: ticks 200 and 100 give keys Max-200 and
                // Max-100, placing 200 first. Two increments with the same creation time make Add
                // throw and the catch returns an empty page.
                foreach (InterationInfo info in allItems)
                    orderedIterationInfos.Add(DateTime.MaxValue.Ticks - info.CreatedDateTime.Ticks, info);
                
                ArrayList iterationInfoList = new ArrayList();
                ArrayList totalIterationInfoList = new ArrayList();

                totalIterationInfoList.AddRange(orderedIterationInfos.Values);
                // Pages are 1-based: with 10 per page, page 3 takes indices 20 to 29, cut off at
                // the list end. A page below 1 gives a negative index, the indexer throws and an
                // empty page is returned.
                for (int i = (page - 1) * itemsPerPage; i < page * itemsPerPage && i < totalIterationInfoList.Count; i++)
                {
                    iterationInfoList.Add(totalIterationInfoList[i]);
                }

                retVal.ItemsPerPage = itemsPerPage;
                retVal.IterationInfo = (InterationInfo[])iterationInfoList.ToArray(typeof(InterationInfo));
                retVal.Page = page;
                // Holds the full count, not the page size, so callers can work out how many pages
                // exist.
                retVal.TotalNumberItems = allItems.Count;
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and an empty page object is returned.
                LoggerHelper.LogException(new Exception("ListIncrementsByPage failed", ex));
            }

            return retVal;
        }

        /// <summary>
        /// This wcf method provides a paging semantic to 
        /// 1. Get specific IterationInfo setting in the middle of List
        /// 2. Get the page information that including the target IterationInfo
        /// 3. If the IterationInfo does not exist the page after the last page
        ///    will be returned
        /// </summary>
        public IterationInfoPage ListIncrementsByPageAndInterationInfo(int itemsPerPage, InterationInfo info)
        {
            IterationInfoPage retVal = new IterationInfoPage();
 
            try
            {
                List<InterationInfo> allItems = this.ListIncrements();

                // sort them in descending order.
                SortedList orderedIterationInfos = new SortedList();

                foreach (InterationInfo t_info in allItems)
                    orderedIterationInfos.Add(DateTime.MaxValue.Ticks - t_info.CreatedDateTime.Ticks, t_info);

                ArrayList iterationInfoList = new ArrayList();
                ArrayList totalIterationInfoList = new ArrayList();

                totalIterationInfoList.AddRange(orderedIterationInfos.Values);

                // Starting at 0 means the first pass of the loop below examines page 1.
                int page = 0;
                bool bExistIterationInfo = false;

                // Walks pages in order until the one holding the target is found: 25 items, 10 per
                // page, target at index 14 stops at page 2. When absent, it runs on to page 4,
                // which is empty, since (4-1)*10 is not below 25.
                do
                {
                    // Cleared on each pass so only the current page's items are returned.
                    iterationInfoList.Clear();

                    page++;

                    InterationInfo t_info;
                    for (int i = (page - 1) * itemsPerPage; i < page * itemsPerPage && i < totalIterationInfoList.Count; i++)
                    {
                        t_info = totalIterationInfoList[i] as InterationInfo;

                        iterationInfoList.Add(t_info);

                        // Matches on image number and image set name, not object identity, so a
                        // copy sent by a client still matches.
                        if (t_info.ImageNumber == info.ImageNumber && t_info.ImageSetName == info.ImageSetName)
                            bExistIterationInfo = true;
                    }

                } while ((bExistIterationInfo == false) && ((page - 1) * itemsPerPage < totalIterationInfoList.Count));

                retVal.ItemsPerPage     = itemsPerPage;
                retVal.IterationInfo    = (InterationInfo[])iterationInfoList.ToArray(typeof(InterationInfo));
                retVal.Page             = page;
                retVal.TotalNumberItems = allItems.Count;
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("ListIncrementsByPageAndInterationInfo failed", ex));
            }

            return retVal;
        }
        /// <summary>
        ////  Get Cdp Seriveice status together with the requested page of increments.
        /// </summary>
        /// <returns> 
        /// StatusUpdateData consisting of the service status, the last increment, the mounted drives,
        /// the requested page of increments and the current image configuration
        /// </returns>
        public StatusUpdateData GetCdpSeriviceStatusSummary(int itemsPerPage, int page)
        {
            // Fields filled before a failure stay set, so the returned object may be partly
            // populated.
            StatusUpdateData statusUpdateData = new StatusUpdateData();
            try
            {
                CdpServiceStatus cdpStatus = this.GetStatus();
                InterationInfo lastIncrement = this.GetLastIncrement();

                // A null status is replaced by an Unknown placeholder so the client always gets a
                // status object.
                if (cdpStatus == null)
                    cdpStatus = new CdpServiceStatus(CdpServiceState.Unknown, CdpServiceStatusType.Unknown, "Unknown", "Unknown");

                // Reloads the configuration from disk and also refreshes the cached field.
                CdpImageConfiguration config =  this.GetCurrentImageConfiguration();
                List<InterationInfo> lstMounted = this.ListMountedDrives();
                IterationInfoPage iterationInfos = this.ListIncrementsByPage(itemsPerPage, page);

                statusUpdateData.Status = cdpStatus;
                statusUpdateData.LastIncrement = lastIncrement;
                // ListMountedDrives never returns null, so ToArray here is safe from a null list.
                statusUpdateData.MountedDrives = lstMounted.ToArray();
                statusUpdateData.IncrementList = iterationInfos;
                statusUpdateData.ImageConfiguration = config;
            }
            catch (Exception e)
            {
                LoggerHelper.LogException(new Exception("GetCdpSeriviceStatusSummary() failed", e));
            }
            return statusUpdateData;
        }

        /// <summary>
        /// Gets the size of the drive requested, returns 0 if for some reason the sbs image management fails.
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public long GetDriveSize(string drive)
        {
            // Stays 0 when the API call throws; the API fills it through the ref argument.
            long retVal = 0;
            try
            {
                this.m_imageManagerApi.GetDriveSize(drive, ref retVal);
            }
            catch (Exception exc)
            {
                LoggerHelper.LogException(new Exception("GetDriveSize() failed", exc));
            }
            return retVal;
        }

        #region Private Method
        private void CreateApplicationDataFolder()
        {
            try
            {
                // Builds the folder under the machine-wide application data directory, such as
                // ProgramData, as TalviVel\CDP.
                string path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TalviVel\\CDP");
                // CreateDirectory would also succeed on an existing folder, so this check only
                // skips a needless call.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(ex);
                // Rethrown so the constructor aborts before contacting SBSImageManager, where its
                // catch logs the failure again.
                throw ex;
            }
        }

        #endregion
    }
}
