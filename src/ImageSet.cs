/*
 * Wraps one image set handled by the image manager API, named by a GUID that Create assigns, and
 * keeps a local enabled flag and a list of InterationInfo records in step with it. A caller either
 * sets ImageConfiguration and calls Create, or sets Name and calls Load, which checks that the set
 * exists, reads its disabled state and keeps only the iterations belonging to it.
 * GenerateIncrement then appends each new iteration, while Mount, UnMount and Restore work on an
 * image number. Every API call passes the same schema literal, most also pass Name, and most
 * methods log a failure and rethrow it.
 */
using System;
using System.IO;

namespace TalviVel.Cdp.Service
{
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using TalviVel.Cdp.Service;
    using System.Reflection;

    [DataContract]
    public class ImageSet
    {
        #region Fields

        /// <summary>
        /// _condition and _event hold the last values read by GetSetCondition; they start at 0 and
        /// keep their previous values when the API call fails.
        /// </summary>
        private int _condition;
        private int _event;
        /// <summary>
        /// Local enabled flag, true until Load or the Enabled accessors change it;
        /// GenerateIncrement reads this field directly instead of asking the API.
        /// </summary>
        private bool _enabled = true;
        /// <summary>
        /// Records of the iterations known for this set; Create replaces it with an empty list,
        /// Load with the filtered API list, and GenerateIncrement appends to it.
        /// </summary>
        private List<InterationInfo> _iterationList = new List<InterationInfo>();
        /// <summary>
        /// Instance-level interop used by most methods; CancelOperation, SetOperationPriority and
        /// GetOperationStatus create their own instead.
        /// </summary>
        private IImageManagerApi _imageManagerApi = new ImageManagerApiInterop();
        
        #endregion

        #region Properties
        /// <summary>
        /// Settable from outside but readable only inside the class, and skipped by XML
        /// serialization; Create reads it, so it must be set before Create is called, while other
        /// members load the configuration from disk instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public CdpImageConfiguration ImageConfiguration { private get; set; }

        [DataMember]
        public string Name { get; set; }

        /// <summary>
        /// Each read calls GetSetCondition, so the value reflects the API at that moment, or the
        /// last successful read if the call fails.
        /// </summary>
        public int Condition
        {
            get
            {
                GetSetCondition();
                return _condition;
            }
        }

        public int Event
        {
            get
            {
                GetSetCondition();
                return _event;
            }
        }

        /// <summary>
        /// Writes both cached values only when CheckSetCondition succeeds; on failure nothing
        /// changes and no error is raised.
        /// </summary>
        private void GetSetCondition()
        {
            UInt32 cond;
            UInt32 evt;

            if (_imageManagerApi.CheckSetCondition("CDP_SCHEMA_1-V1.1", this.Name, out cond, out evt).IsSuccess)
            {
                _condition = (int)cond;
                _event = (int)evt;
            }
        }

        /// <summary>
        /// Each read asks the API whether the set is disabled and stores the inverse in _enabled;
        /// failures are caught and logged rather than thrown to the caller.
        /// </summary>
        public bool Enabled
        {
            get
            {
                bool state = false;

                try
                {
                    ApiOperationResult result = _imageManagerApi.IsImageDisabled("CDP_SCHEMA_1-V1.1", this.Name, ref state);
                    if (result.IsSuccess)
                    {
                        _enabled = !state;
                    }
                    else
                    {
                        throw new Exception("IsImageDisabled() failed: " + result.StatusMessage);
                    }
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogException(ex);
                    _enabled = state;
                }

                return _enabled;
            }
            // Setting false disables the set through DisableImageSet before the flag changes;
            // setting true only changes the local flag and makes no API call.
            set
            {
                if (!value)
                {
                    try
                    {
                        this.DisableImageSet();
                    }
                    catch (Exception ex)
                    {
                        LoggerHelper.LogException(ex);
                        // The set was not disabled, so the local flag stays as it was.
                        return;
                    }
                }

                _enabled = value;
            }
        }

        /// <summary>
        /// Both properties query on every read: Exists through the API, PoolExists by checking pool
        /// files on disk.
        /// </summary>
        public bool Exists { get { return ImageSetExist(); } }

        public bool PoolExists { get { return DoesPoolExist(); } }

        /// <summary>
        /// Checks to make sure that the drives specified in the backup
        /// configuration are on the system
        /// </summary>
        public bool ProtectedDrivesAvailable
        {
            // True only when every configured protected drive's first letter, compared without
            // case, is the first letter of some logical drive; for example a configured "d:"
            // matches "D:\". An empty ProtectedDrives list yields true. The configuration is
            // loaded from disk, not taken from the ImageConfiguration property.
            get
            {
                CdpImageConfiguration configuration = CdpImageConfiguration.Load();
                string[] drives = Directory.GetLogicalDrives();
                bool isAvailable = true;
                bool found;
                int i;

                foreach (ImageDrive cfgDrive in configuration.ProtectedDrives)
                {
                    found = false;

                    for (i = 0; i < drives.Length; i++)
                    {
                        if (string.Compare(cfgDrive.Drive.Substring(0, 1), drives[i].Substring(0, 1), true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }

                    // Once any drive is missing, isAvailable stays false for the rest of the loop.
                    isAvailable = (isAvailable) ? found : false;
                }

                return isAvailable;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public List<InterationInfo> IterationList { get { return _iterationList; } }

        [System.Xml.Serialization.XmlIgnore]
        public InterationInfo LastIncrement
        {
            get
            {
                InterationInfo lastIncr = null;

                if (_iterationList != null && _iterationList.Count > 0)
                {
                    // sort the array
                    IterationComparer comparer = new IterationComparer();
                    this.IterationList.Sort(comparer);

                    // return the last one
                    lastIncr = this.IterationList[this.IterationList.Count - 1];
                }

                return lastIncr;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Call to create a new image set
        /// </summary>
        public void Create()
        {
            try
            {
                // Every call assigns a fresh GUID, so calling Create again points this object at a
                // new set instead of the earlier one.
                this.Name = Guid.NewGuid().ToString();
                ApiOperationResult result;
                // The four arrays are parallel: index i of each describes
                // ImageConfiguration.ProtectedDrives[i].
                int noProtectedDrvs = ImageConfiguration.ProtectedDrives.Count;
                string[] protectedDriveLetters = new string[noProtectedDrvs];
                string[] clusterSizes = new string[noProtectedDrvs];
                string[] locations = new string[noProtectedDrvs];
                string[] sizes = new string[noProtectedDrvs];

                // Build the per-drive arguments
                int i;
                for (i = 0; i < this.ImageConfiguration.ProtectedDrives.Count; i++)
                {
                    ImageDrive drive = this.ImageConfiguration.ProtectedDrives[i];
                    protectedDriveLetters[i] = drive.Drive;
                    clusterSizes[i] = drive.ClusterSize.ToString();
                    // A backslash is added only before PoolLocation, so BackupDrive "E:\", Name g
                    // and PoolLocation p give "E:\g\p".
                    locations[i] = string.Format("{0}{1}\\{2}",
                        this.ImageConfiguration.BackupDrive, this.Name, drive.PoolLocation);
                    sizes[i] = drive.PoolSize.ToString();
                }

                result = _imageManagerApi.CreateImageSet("CDP_SCHEMA_1-V1.1",
                                                         this.Name,
                                                         this.ImageConfiguration.BackupDrive,
                                                         protectedDriveLetters,
                                                         clusterSizes,
                                                         locations,
                                                         sizes);

                if (!result.IsSuccess)
                {
                    // Thrown to the outer catch, which logs it and rethrows it to the caller; by
                    // this point Name already holds the new GUID.
                    throw new Exception("ImageManagerApi.CreateImageSet failed: " + result.StatusMessage);
                }

                // After this point the image has been created
                // Reset the iteration list
                _iterationList = new List<InterationInfo>();

                // write the version number
                try
                {
                    // Failures writing the version file are only logged, so the set still counts
                    // as created; the path is appended directly to BackupDrive with no separator
                    // added.
                    string versionFile = string.Format("{0}Continuum.CDP\\Version.txt", this.ImageConfiguration.BackupDrive);
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    File.WriteAllText(versionFile, myAssembly.GetName().Version.ToString());
                }
                catch (Exception ex)
                {
                    LoggerHelper.LogException(ex);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("Failed to Create()", ex));
                throw ex;
            }
        }

        /// <summary>
        /// Failures, including an unsuccessful API result, are logged but not rethrown, so the
        /// caller cannot tell whether the set was deleted.
        /// </summary>
        public void Delete()
        {
            try
            {
                ApiOperationResult result = _imageManagerApi.DeleteImageSet("CDP_SCHEMA_1-V1.1", this.Name);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.DeleteImageSet failed: " + result.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(ex);
            }
        }

        public bool SanityCheck()
        {
            return false;
        }

        /// <summary>
        /// Maps the API outcome to an OperationResult: success appends the newest iteration and
        /// gives Success, a cancellation gives Canceled, three specific status messages give their
        /// own results, and any other failure throws. A disabled set throws before the API is
        /// called.
        /// </summary>
        public OperationResult GenerateIncrement()
        {
            OperationResult result = OperationResult.Unknown;

            try
            {
                // Reads the cached field, not the Enabled property, so no API query is made here.
                if (!_enabled)
                {
                    throw new Exception("Cannot generate increment on a disabled ImageSet");
                }

                ApiOperationResult apiResult = _imageManagerApi.GenerateIncremental("CDP_SCHEMA_1-V1.1", this.Name);

                if (apiResult.IsSuccess)
                {
                    if (_iterationList == null)
                    {
                        _iterationList = new List<InterationInfo>();
                    }

                    // GetLastIterationInfo asks for the last iteration under the schema without
                    // passing Name; if it fails, the exception escapes after the increment was
                    // generated, and nothing is appended.
                    _iterationList.Add(this.GetLastIterationInfo());
                    result = OperationResult.Success;
                }
                else if (apiResult.WasCancelled)
                {
                    result = OperationResult.Canceled;
                }
                else if (string.Compare(apiResult.StatusMessage, "The device is not ready", true) == 0)
                {
                    result = OperationResult.WIPFailure;
                }
                else if (string.Compare(apiResult.StatusMessage, "Unsupported OFM Version", true) == 0)
                {
                    result = OperationResult.UnsupportedOFMVersion;
                }
                else if (string.Compare(apiResult.StatusMessage, "Not enough space in pool", true) == 0)
                {
                    result = OperationResult.NotEnoughSpaceInPool;
                }
                else
                {
                    throw new Exception(apiResult.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("GenerateIncrement failed", ex));
                // Every exception, the disabled-set one included, is logged in wrapped form and
                // then rethrown as it was.
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Requires Name to be set: an empty or unknown Name throws. When the set exists, its
        /// disabled state is read, and a failure there also throws; then the given list is filtered
        /// down to this set's records.
        /// </summary>
        public void Load(List<InterationInfo> iterationList)
        {
            try
            {
                if (this.ImageSetExist())
                {
                    _enabled = !IsImageSetDisabled();
                    _iterationList = FilterIterationList(iterationList);
                }
                else
                {
                    throw new Exception(string.Format("ImageSet {0} does not exist", this.Name));
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("LoadImageSet failed", ex));
                throw ex;
            }
        }

        /// <summary>
        /// Loads every iteration the API lists for the schema and lets the overload above keep the
        /// ones for this set.
        /// </summary>
        public void Load()
        {
            Load(this.LoadIterationList());
        }

        /// <summary>
        /// On success the matching iteration record, if any, has MountedDrives set to target; with
        /// no record for imageNumber the result is still Success. Any API failure throws.
        /// </summary>
        public OperationResult Mount(int imageNumber, string source, string target)
        {
            OperationResult result = OperationResult.Unknown;
            try
            {
                ApiOperationResult apiResult = _imageManagerApi.MountObject(
                    "CDP_SCHEMA_1-V1.1",
                    this.Name,
                    imageNumber,
                    source,
                    target);

                if (apiResult.IsSuccess)
                {
                    result = OperationResult.Success;

                    InterationInfo item = this.FindIteration(imageNumber);
                    if (item != null)
                    {
                        item.MountedDrives = target;
                    }
                }
                else
                {
                    throw new Exception(apiResult.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("MountImage failed", ex));
                throw ex;
            }

            return result;
        }

        public OperationResult UnMount(int imageNumber)
        {
            OperationResult result = OperationResult.Unknown;

            try
            {
                ApiOperationResult apiResult = _imageManagerApi.UnmountObject(
                    "CDP_SCHEMA_1-V1.1",
                    this.Name,
                    imageNumber);

                if (apiResult.IsSuccess)
                {
                    result = OperationResult.Success;

                    InterationInfo item = this.FindIteration(imageNumber);
                    if (item != null)
                    {
                        // Clears the value that Mount stored for this image number.
                        item.MountedDrives = string.Empty;
                    }
                }
                else
                {
                    throw new Exception(apiResult.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("UnMount failed", ex));
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Restores each drive pair in order, passing Key and then Value to the API. The first
        /// cancellation stops the loop with Canceled, and the first other failure throws; drives
        /// handled earlier stay restored. An empty driveList returns Unknown.
        /// </summary>
        public OperationResult Restore(int imageNumber, KeyValuePair<string, string>[] driveList)
        {
            OperationResult result = OperationResult.Unknown;

            try
            {
                ApiOperationResult apiResult;
                foreach (KeyValuePair<string, string> drive in driveList)
                {
                    apiResult = _imageManagerApi.RestoreImage(
                        "CDP_SCHEMA_1-V1.1",
                        this.Name,
                        imageNumber,
                        drive.Key,
                        drive.Value);

                    if (apiResult.IsSuccess)
                    {
                        result = OperationResult.Success;
                    }
                    else
                    {
                        if (apiResult.WasCancelled)
                        {
                            result = OperationResult.Canceled;
                            break;
                        }
                        else
                        {
                            throw new Exception(apiResult.StatusMessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("Restore failed", ex));
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Returns true when at least one matching unfinished operation was cancelled and false
        /// when none matched; any failed API call is logged and rethrown in wrapped form.
        /// </summary>
        public bool CancelOperation(OperationType opType)
        {
            bool success = false;
            IImageManagerApi imageManagerApi = new ImageManagerApiInterop();
            ApiOperationResult result;
            List<SbsImageSvc_op> operationList = new List<SbsImageSvc_op>();

            try
            {
                result = imageManagerApi.GetOperations("CDP_SCHEMA_1-V1.1", this.Name, out operationList);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.GetOperations failed: " + result.StatusMessage);
                }

                foreach (SbsImageSvc_op opStatus in operationList)
                {
                    // Only unfinished operations are candidates. Backup, Baseline and Rebaseline
                    // all match SbsImageSvc_CreateImage and Restore matches SbsImageSvc_Restore, so
                    // asking for one backup kind cancels every running backup-type operation.
                    if ((opStatus.percentDone) < 100)
                    {
                        if (((opType == OperationType.Backup && opStatus.opType == SbsImageSvc_opData.SbsImageSvc_CreateImage)
                            || ((opType == OperationType.Baseline) && opStatus.opType == SbsImageSvc_opData.SbsImageSvc_CreateImage)
                            || ((opType == OperationType.Rebaseline) && opStatus.opType == SbsImageSvc_opData.SbsImageSvc_CreateImage)
                            || ((opType == OperationType.Restore) && opStatus.opType == SbsImageSvc_opData.SbsImageSvc_Restore)))
                        {
                            // A failed cancel throws and ends the loop, so matching operations
                            // later in the list are not cancelled.
                            result = imageManagerApi.CancelOperation("CDP_SCHEMA_1-V1.1", this.Name, Convert.ToInt32(opStatus.opId));
                            if (!result.IsSuccess)
                            {
                                throw new Exception("ImageManagerApi.CancelOperation failed: " + result.StatusMessage);
                            }
                            success = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exception exception = new Exception("Failed in CancelOperation()", ex);
                LoggerHelper.LogException(exception);
                throw exception;
            }

            return success;
        }

        /// <summary>
        /// Applies opPriority to every listed operation regardless of its type or progress. Returns
        /// false for an empty list and true once all calls succeed; the first failure throws.
        /// </summary>
        public bool SetOperationPriority(int opPriority)
        {
            bool success = false;
            IImageManagerApi imageManagerApi = new ImageManagerApiInterop();
            ApiOperationResult result;
            List<SbsImageSvc_op> operationList = new List<SbsImageSvc_op>();

            try
            {
                result = imageManagerApi.GetOperations("CDP_SCHEMA_1-V1.1", this.Name, out operationList);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.GetOperations failed: " + result.StatusMessage);
                }

                if (operationList.Count > 0)
                {
                    foreach (SbsImageSvc_op opStatus in operationList)
                    {
                        // Convert.ToInt16 throws OverflowException for an opId above 32767, which
                        // the catch wraps and rethrows.
                        result = imageManagerApi.PrioritizeOperation("CDP_SCHEMA_1-V1.1", this.Name, Convert.ToInt16(opStatus.opId), opPriority);
                        if (!result.IsSuccess)
                        {
                            throw new Exception("ImageManagerApi.PrioritizeOperation failed: " + result.StatusMessage);
                        }
                    }
                    success = true;
                }
            }
            catch (Exception ex)
            {
                Exception exception = new Exception("Failed in SetOperationPriority()", ex);
                LoggerHelper.LogException(exception);
                throw exception;
            }

            return success;
        }

        /// <summary>
        /// Builds one OperationStatus per operation the API lists, with Status always Good and the
        /// result chosen by precedence: a cancel flag of 1 wins, then PercentDone of 100, else
        /// InProgress. For example, an operation at 100 percent with cancel 1 reports Canceled.
        /// </summary>
        public List<OperationStatus> GetOperationStatus()
        {
            IImageManagerApi imageManagerApi = new ImageManagerApiInterop();
            ApiOperationResult result;
            List<OperationStatus> statusList = new List<OperationStatus>();
            List<SbsImageSvc_op> operationList;
            OperationStatus status;

            try
            {
                result = imageManagerApi.GetOperations("CDP_SCHEMA_1-V1.1", this.Name, out operationList);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.GetOperations failed: " + result.StatusMessage);
                }

                foreach (SbsImageSvc_op opStatus in operationList)
                {
                    status = new OperationStatus();
                    status.Status = CdpServiceStatusType.Good;
                    status.PercentDone = Convert.ToInt32(opStatus.percentDone);
                    status.DevicePath = opStatus.devicePath;
                    status.Stage = (int)opStatus.stage;

                    // Any opType other than SbsImageSvc_CreateImage is reported as Restore.
                    if (opStatus.opType == SbsImageSvc_opData.SbsImageSvc_CreateImage)
                    {
                        status.OperationType = OperationType.Backup;
                    }
                    else
                    {
                        status.OperationType = OperationType.Restore;
                    }

                    if (opStatus.cancel == 1)
                    {
                        status.OperationResult = OperationResult.Canceled;
                        status.Description = "Operation canceled";
                        status.Message = "Operation canceled";
                    }
                    else if (status.PercentDone == 100)
                    {
                        status.OperationResult = OperationResult.Success;
                        status.Description = "Operation completed successfully";
                        status.Message = "Operation completed successfully";
                    }
                    else
                    {
                        status.OperationResult = OperationResult.InProgress;
                        status.Description = "Operation in progress";
                        status.Message = "Operation in progress";
                    }

                    statusList.Add(status);
                }
            }
            catch (Exception ex)
            {
                Exception exception = new Exception("Failed in ImageSet:GetOperationStatus()", ex);
                LoggerHelper.LogException(exception);
                throw exception;
            }

            return statusList;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The out argument replaces the preallocated object; a failed call throws, so the method
        /// returns only after a successful result.
        /// </summary>
        private InterationInfo GetLastIterationInfo()
        {
            InterationInfo iteration = new InterationInfo();

            try
            {
                ApiOperationResult result = _imageManagerApi.GetLastIteration("CDP_SCHEMA_1-V1.1", out iteration);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.GetLastIteration failed: " + result.StatusMessage);
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("GetLastIterationInfo failed", ex));
                throw ex;
            }

            return iteration;
        }

        /// <summary>
        /// Keeps records with an ImageNumber of 0 or more whose ImageSetName starts with Name,
        /// ignoring case; with Name "ab", "AB-1" at image 2 stays, while any record at image -1 is
        /// dropped. A null or empty input gives an empty list, never null.
        /// </summary>
        private List<InterationInfo> FilterIterationList(List<InterationInfo> iterationList)
        {
            List<InterationInfo> filteredIterationList = new List<InterationInfo>();

            if (iterationList != null && iterationList.Count > 0)
            {
                foreach (InterationInfo iterInfo in iterationList)
                {
                    // ignore the bogus iterations
                    if (iterInfo.ImageNumber > -1 &&
                        iterInfo.ImageSetName.StartsWith(this.Name, StringComparison.CurrentCultureIgnoreCase))
                    {
                        filteredIterationList.Add(iterInfo);
                    }
                }
            }

            return filteredIterationList;
        }

        /// <summary>
        /// The ApiOperationResult of ListIterations is not checked; whatever the out argument holds
        /// is returned, and only thrown exceptions are logged and rethrown.
        /// </summary>
        private List<InterationInfo> LoadIterationList()
        {
            List<InterationInfo> iterations = new List<InterationInfo>();

            try
            {
                _imageManagerApi.ListIterations("CDP_SCHEMA_1-V1.1", out iterations);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("IterationList failed", ex));
                throw ex;
            }

            return iterations;
        }

        /// <summary>
        /// A null or empty Name returns false without calling the API; otherwise the out value
        /// decides, and the call's result is not checked.
        /// </summary>
        private bool ImageSetExist()
        {
            bool state = false;

            if (!string.IsNullOrEmpty(this.Name))
            {
                _imageManagerApi.ImageSetExist("CDP_SCHEMA_1-V1.1", this.Name, out state);
            }

            return state;
        }

        /// <summary>
        /// Integer percentage of free pool space per configured drive, in configuration order and
        /// truncated; free space of 250 in a pool of 1000 gives 25. A failed query throws.
        /// </summary>
        private List<int> PoolFreeSpacePercents()
        {
            List<int> freeSpacePercents = new List<int>();
            long freeSpace;
            CdpImageConfiguration configuration = CdpImageConfiguration.Load();

            foreach (ImageDrive drive in configuration.ProtectedDrives)
            {
                freeSpace = 0;

                ApiOperationResult result = _imageManagerApi.GetPoolFreeSpace("CDP_SCHEMA_1-V1.1", this.Name, drive.Drive, ref freeSpace);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.GetPoolFreeSpace failed: " + result.StatusMessage);
                }

                int percent = (int)(freeSpace * 100 / drive.PoolSize);
                freeSpacePercents.Add(percent);
            }

            return freeSpacePercents;
        }

        /// <summary>
        /// Unlike the Enabled getter, this throws when the API call fails.
        /// </summary>
        private bool IsImageSetDisabled()
        {
            bool state = false;

            ApiOperationResult result = _imageManagerApi.IsImageDisabled("CDP_SCHEMA_1-V1.1", this.Name, ref state);
            if (!result.IsSuccess)
            {
                throw new Exception("ImageManagerApi.IsImageDisabled failed: " + result.StatusMessage);
            }

            return state;
        }

        /// <summary>
        /// Does nothing when the set is already disabled; otherwise it disables the set and marks
        /// every local iteration record Disabled. _enabled is left for the caller to set.
        /// </summary>
        private void DisableImageSet()
        {
            if (!this.IsImageSetDisabled())
            {
                ApiOperationResult result = _imageManagerApi.DisableImageSet("CDP_SCHEMA_1-V1.1", this.Name);
                if (!result.IsSuccess)
                {
                    throw new Exception("ImageManagerApi.DisableImageSet failed: " + result.StatusMessage);
                }

                // Update the info objects to state that the image set is disabled
                if (_iterationList != null)
                {
                    foreach (InterationInfo info in _iterationList)
                    {
                        info.Disabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The loop does not stop at the first hit, so with duplicate image numbers the last
        /// matching record is returned; null when none match.
        /// </summary>
        private InterationInfo FindIteration(int imageNumber)
        {
            InterationInfo found = null;

            foreach (InterationInfo info in _iterationList)
            {
                if (info.ImageNumber == imageNumber)
                {
                    found = info;
                }
            }

            return found;
        }

        /// <summary>
        /// True only when a pool file exists for every configured drive, built from BackupDrive,
        /// Name, "\VOL_", the drive's first letter and ".pool"; with BackupDrive "E:\", Name g and
        /// drive "C:" that is "E:\g\VOL_C.pool". The loop stops and logs at the first missing file,
        /// and an empty drive list gives false.
        /// </summary>
        private bool DoesPoolExist()
        {
            bool poolExists = false;
            CdpImageConfiguration config = CdpImageConfiguration.Load();

            foreach (ImageDrive drive in config.ProtectedDrives)
            {
                string pool = string.Format("{0}{1}\\VOL_{2}.pool", config.BackupDrive, this.Name, drive.Drive.Substring(0, 1));
                if (File.Exists(pool))
                {
                    poolExists = true;
                }
                else
                {
                    poolExists = false;
                    LoggerHelper.LogMessage(string.Format("Pool does not exists at {0} for ImageSet {1}", pool, this.Name));
                    break;
                }
            }

            return poolExists;
        }

        #endregion
    }
}
