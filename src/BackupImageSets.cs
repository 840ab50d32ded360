/*
 * Keeps one process-wide record of backup image sets, split into a current set that receives new
 * increments and a list of older sets. The static instance loads existing sets from the image
 * manager when the type is initialized. It picks the current set by its enabled flag or, failing
 * that, by the most recently created first iteration. ImageConfig must be assigned before Prepare
 * or Rebaseline, which create sets and move the current one into the older list. Queries,
 * cancellation, priority changes, restore and mount calls look at the current set first and then
 * at the older sets in list order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace TalviVel.Cdp.Service
{
    public class BackupImageSets
    {
        /// <summary>
        /// Runs once through the static field. After loading, if no set was enabled, it promotes
        /// the older set whose first iteration has the latest CreatedDateTime and removes that set
        /// from the older list. Sets without iterations are skipped, so current stays null when
        /// none has any. Because the comparison is &gt;=, ties go to the later index: first
        /// iterations created at 10:00 in positions 0 and 2 select position 2.
        /// </summary>
        private BackupImageSets()
        {
            LoadImageSets();
            if (_currImageSet == null && _prevImageSetList.Count > 0)
            {
                DateTime lastCreated = DateTime.MinValue;
                int pos = -1;
                for (int n = 0; n < _prevImageSetList.Count; n++)
                {
                    if (_prevImageSetList[n].IterationList.Count > 0 && _prevImageSetList[n].IterationList[0].CreatedDateTime >= lastCreated)
                    {
                        pos = n;
                        lastCreated = _prevImageSetList[n].IterationList[0].CreatedDateTime;
                    }
                }
                if (pos != -1)
                {
                    _currImageSet = _prevImageSetList[pos];
                    _prevImageSetList.RemoveAt(pos);
                }
            }
        }

        /// <summary>
        /// Built by the static initializer, so loading from the image manager happens once when the
        /// type is initialized, not on each access to Instance.
        /// </summary>
        private static readonly BackupImageSets instance = new BackupImageSets();

        public static BackupImageSets Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Must be assigned before Prepare or Rebaseline, both of which throw ArgumentNullException
        /// while it is null; every set they create gets this object as its configuration.
        /// </summary>
        public CdpImageConfiguration ImageConfig
        {
            get { return _imageConfig; }
            set { _imageConfig = value; }
        }

        public Boolean Exist
        {
            // True only when a current set exists and it reports itself existing, its pool
            // present, its protected drives available and itself enabled; a null current set or
            // any false flag gives false.
            get { return _currImageSet != null && (_currImageSet.Exists && _currImageSet.PoolExists && _currImageSet.ProtectedDrivesAvailable && _currImageSet.Enabled); }
        }

        public List<InterationInfo> MountedDrives
        {
            get
            {
                // Filters the combined increment list, so mounted increments of older sets are
                // included; an increment counts as mounted when its MountedDrives string is
                // non-empty.
                List<InterationInfo> incrementList = IncrementList;
                List<InterationInfo> mountList = new List<InterationInfo>();

                if (incrementList != null)
                {
                    foreach (InterationInfo increment in incrementList)
                    {
                        if (!string.IsNullOrEmpty(increment.MountedDrives))
                        {
                            mountList.Add(increment);
                        }
                    }
                }

                return mountList;
            }
        }

        public List<InterationInfo> IncrementList
        {
            get
            {
                // Builds a new list on each call, with the current set's iterations first and then
                // each older set's in list order; adding to or removing from the returned list
                // does not change any set's own list.
                List<InterationInfo> intInfoList = new List<InterationInfo>();
                if (_currImageSet != null)
                    intInfoList.AddRange(_currImageSet.IterationList);

                foreach (ImageSet i in _prevImageSetList)
                {
                    intInfoList.AddRange(i.IterationList);
                }
                return intInfoList;
            }
        }

        public List<ImageSet> ImageSetList
        {
            get
            {
                // The current set comes first when there is one, then the older sets; a fresh list
                // is built on each call.
                List<ImageSet> imageSetList = new List<ImageSet>();
                if (_currImageSet != null)
                    imageSetList.Add(_currImageSet);

                imageSetList.AddRange(_prevImageSetList);
                return imageSetList;
            }
        }

        public InterationInfo LastIncrement
        {
            get
            {
                if (_currImageSet == null)
                    return null;

                // Only the current set is consulted, so an increment of an older set is never
                // returned here.
                return _currImageSet.LastIncrement;
            }
        }

        public ImageSet CurrentImageSet
        {
            get
            {
                if (_currImageSet == null)
                    return null;
                return _currImageSet;
            }
        }

        public void Prepare()
        {
            if (_imageConfig == null)
                throw new ArgumentNullException("ImageConfig", "ImageConfig property must be set");

            try
            {
                // create image set if not exists
                if (_currImageSet == null && _prevImageSetList.Count == 0)
                {
                    // Runs only when loading found nothing. Two sets are created with Enabled
                    // false: the first goes to the older list and the second becomes current. If
                    // the second Create throws, the first set is already in the older list while
                    // current stays null.
                    ImageSet imgSet = new ImageSet { ImageConfiguration = _imageConfig };
                    imgSet.Create();
                    imgSet.Enabled = false;
                    _prevImageSetList.Add(imgSet);
                    imgSet = new ImageSet { ImageConfiguration = _imageConfig };
                    imgSet.Create();
                    imgSet.Enabled = false;
                    _currImageSet = imgSet;
                }
            }
            catch (Exception exc)
            {
                // The inner exception is logged, then a wrapper holding it as InnerException is
                // thrown, so callers see the generic message and must read the inner one for the
                // cause.
                Exception exception = new Exception("Failed to baseline", exc);
                LoggerHelper.LogException(exc);
                throw exception;
            }
        }

        public void Rebaseline()
        {
            if (_imageConfig == null)
                throw new ArgumentNullException("ImageConfig", "ImageConfig property must be set");

            try
            {                              
                // A current set with no iterations is simply replaced: it is disabled and deleted
                // when it exists, and the older sets are left untouched.
                if (_currImageSet != null && _currImageSet.IterationList.Count == 0)
                {
                    if (_currImageSet.Exists)
                    {
                        _currImageSet.Enabled = false;
                        _currImageSet.Delete();
                    }
                    // Current is cleared before the replacement is created, so if Create throws,
                    // current stays null and the wrapped exception reaches the caller.
                    _currImageSet = null;

                    ImageSet imgSet = new ImageSet { ImageConfiguration = _imageConfig };
                    imgSet.Create();
                    _currImageSet = imgSet;
                }
                else
                {
                    // Otherwise every older set is deleted, the current set becomes the only older
                    // set (disabled) if it exists, and a new current set is created. Example:
                    // current A with three iterations and older [B] ends as older [A] plus a new
                    // current set, and B is deleted.
                    foreach (ImageSet imgSet in _prevImageSetList)
                    {
                        imgSet.Delete();
                    }
                    _prevImageSetList.Clear();

                    if (_currImageSet != null)
                    {
                        // A current set that no longer exists is dropped rather than kept in the
                        // older list.
                        if (_currImageSet.Exists)
                        {
                            _currImageSet.Enabled = false;
                            _prevImageSetList.Add(_currImageSet);
                        }
                        _currImageSet = null;
                    }

                    // Unlike in Prepare, the new set's Enabled flag is not set here.
                    ImageSet newImageSet = new ImageSet { ImageConfiguration = _imageConfig };
                    newImageSet.Create();
                    _currImageSet = newImageSet;
                }
            }
            catch (Exception exc)
            {
                Exception exception = new Exception("Failed to baseline", exc);
                LoggerHelper.LogException(exc);
                throw exception;
            }
        }

        public OperationResult GenerateIncrement()
        {
            // Increments always go to the current set; with none, a plain Exception is thrown
            // rather than a result returned.
            if (_currImageSet == null)
                throw new Exception("Current ImageSet is not initialized");

            LoggerHelper.LogMessage(string.Format("Generating increment for ImageSet {0}", _currImageSet.Name));
            return _currImageSet.GenerateIncrement();
        }

        public Boolean ReadyToGenerateIncrements
        {
            get
            {
                // Looks only at the current set, the one GenerateIncrement writes to.
                return _currImageSet != null && _currImageSet.Enabled;
            }
        }

        public void Enable()
        {
        }

        public void Disable()
        {
            // Only the current set is disabled; older sets keep their flags.
            if (_currImageSet != null)
                _currImageSet.Enabled = false;
        }

        public bool CancelOperation(OperationType opType)
        {
            Boolean result = false;

            // Backup, Rebaseline and Baseline go to the current set only. Every other type tries
            // the current set and then each older set until one reports success, and false means
            // none did.
            if (opType == OperationType.Backup || opType == OperationType.Rebaseline || opType == OperationType.Baseline)
            {
                result = _currImageSet.CancelOperation(opType);
            }
            else
            {
                result = _currImageSet.CancelOperation(opType);
                if (!result && _prevImageSetList.Count > 0)
                {
                    foreach (ImageSet imageSet in _prevImageSetList)
                    {
                        result = imageSet.CancelOperation(opType);
                        if (result)
                            break;
                    }
                }
            }

            return result;
        }

        public Boolean SetOperationPriority(Int32 operationPriority)
        {
            Boolean result = false;

            // Same fallback as CancelOperation: the current set first, then the older sets in
            // order, stopping at the first that accepts the priority.
            result = _currImageSet.SetOperationPriority(operationPriority);
            if (!result && _prevImageSetList.Count > 0)
            {
                foreach (ImageSet imageSet in _prevImageSetList)
                {
                    result = imageSet.SetOperationPriority(operationPriority);
                    if (result)
                        break;
                }
            }

            return result;
        }

        public List<OperationStatus> GetOperationStatus(OperationType opType)
        {
            List<OperationStatus> result = new List<OperationStatus>();

            try
            {
                List<OperationStatus> operations = GetOperationStatus();

                // Rebaseline and Baseline requests are folded into Backup before filtering, so
                // statuses come back as Backup entries; other types must match exactly.
                if (opType == OperationType.Backup ||
                    opType == OperationType.Rebaseline ||
                    opType == OperationType.Baseline)
                    opType = OperationType.Backup;

                foreach (OperationStatus op in operations)
                {
                    if (op.OperationType == opType)
                        result.Add(op);
                }
            }
            catch (Exception exc)
            {
                // Errors are logged and swallowed here, so callers get an empty or partial list
                // instead of an exception, unlike the overload without arguments.
                LoggerHelper.LogException(exc);
            }

            return result;
        }

        public List<OperationStatus> GetOperationStatus()
        {
            List<OperationStatus> result = new List<OperationStatus>();

            try
            {
                // The current set's statuses come first, then each older set's in list order.
                if (_currImageSet != null)
                {
                    List<OperationStatus> operationStatusList = _currImageSet.GetOperationStatus();
                    if (operationStatusList.Count > 0)
                    {
                        result.AddRange(operationStatusList);
                    }
                }

                if (_prevImageSetList != null)
                {
                    foreach (ImageSet imageSet in _prevImageSetList)
                    {
                        List<OperationStatus> prevOperationStatusList = imageSet.GetOperationStatus();
                        if (prevOperationStatusList.Count > 0)
                        {
                            result.AddRange(prevOperationStatusList);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The inner message is appended right after the text with no separator; the
                // wrapper is logged and then rethrown.
                Exception exception = new Exception("Failed in BackupImageSets:GetOperationStatus()" + exc.Message, exc);
                LoggerHelper.LogException(exception);
                throw exception;
            }

            return result;
        }

        public OperationResult RestoreImage(String imageName, Int32 imageNumber, KeyValuePair<String, String>[] driveList)
        {
            // Unlike MountImage and UnMountImage, an unknown name throws here instead of returning
            // Failed; FindImageSet has already logged it.
            ImageSet imgSet = FindImageSet(imageName);
            if (imgSet == null)
                throw new Exception(string.Format("Failed to restore due to unknown ImageSet name: {0}", imageName));

            return imgSet.Restore(imageNumber, driveList);
        }

        public OperationResult MountImage(String imageName, Int32 imageNumber, String source, String target)
        {
            OperationResult result = OperationResult.Unknown;
            try
            {
                // Every failure, an unknown name included, is logged and turned into Failed, so an
                // unknown name is logged twice, here and in FindImageSet. Unknown is only the
                // starting value and is never returned.
                ImageSet imgSet = FindImageSet(imageName);
                if (imgSet == null)
                    throw new Exception(string.Format("Failed to mount due to unknown ImageSet name: {0}", imageName));

                imgSet.Mount(imageNumber, source, target);
                result = OperationResult.Success;
            }
            catch (Exception exc)
            {
                LoggerHelper.LogException(exc);
                result = OperationResult.Failed;
            }
            return result;
        }

        public OperationResult UnMountImage(String imageName, Int32 imageNumber)
        {
            OperationResult result = OperationResult.Unknown;
            try
            {
                // Same handling as MountImage: any exception is logged and becomes Failed.
                ImageSet imgSet = FindImageSet(imageName);
                if (imgSet == null)
                    throw new Exception(string.Format("Failed to UnMount due to unknown ImageSet name: {0}", imageName));

                imgSet.UnMount(imageNumber);
                result = OperationResult.Success;
            }
            catch (Exception exc)
            {
                LoggerHelper.LogException(exc);
                result = OperationResult.Failed;
            }
            return result;
        }

        #region Helper Methods
        /// <summary>
        /// Names are compared case-insensitively, and the current set is checked before the older
        /// ones, so a name shared with an older set resolves to the current set. When nothing
        /// matches, an ArgumentException is logged but not thrown, and null is returned.
        /// </summary>
        public ImageSet FindImageSet(String imageSetName)
        {
            ImageSet imageSet = null;

            if (_currImageSet != null && String.Compare(imageSetName, _currImageSet.Name, true) == 0)
            {
                imageSet = _currImageSet;
            }
            else if (_prevImageSetList != null)
            {
                foreach (ImageSet imgSet in _prevImageSetList)
                {
                    if (String.Compare(imageSetName, imgSet.Name, true) == 0)
                    {
                        imageSet = imgSet;
                        break;
                    }
                }
            }

            if (imageSet == null)
            {
                LoggerHelper.LogException(new ArgumentException("Unknown ImageSet Name", "imageSetName"));
            }

            return imageSet;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Groups iterations by image set name; an enabled set becomes current, and if several are
        /// enabled the last one enumerated wins and the others are kept as older sets.
        /// </summary>
        private void LoadImageSets()
        {
            // Iterate all image sets
            IImageManagerApi imgMgr = new ImageManagerApiInterop();
            List<InterationInfo> imgList = new List<InterationInfo>();
            imgMgr.ListIterations("CDP_SCHEMA_1-V1.1", out imgList);
            Dictionary<String, ImageSet> imgSets = new Dictionary<String, ImageSet>();

            foreach (InterationInfo info in imgList)
            {
                String imgSetName = info.ImageSetName;
                ImageSet imgSet;
                // A set's Enabled flag comes from the first iteration seen with that name; the
                // Disabled values of later iterations are ignored.
                if (!imgSets.ContainsKey(imgSetName))
                {
                    imgSet = new ImageSet();
                    imgSet.Name = imgSetName;
                    imgSet.Enabled = !info.Disabled;
                    imgSets.Add(imgSetName, imgSet);
                }
                else 
                    imgSet = imgSets[imgSetName];

                // Iterations numbered below zero still create their set but are not added to it,
                // so a set can end up with an empty IterationList, which the constructor skips
                // when choosing a current set.
                if(info.ImageNumber > -1)
                    imgSet.IterationList.Add(info);
            }

            foreach (KeyValuePair<String, ImageSet> pair in imgSets)
            {
                if (pair.Value.Enabled)
                {
                    if (_currImageSet != null)
                        _prevImageSetList.Add(_currImageSet);
                    _currImageSet = pair.Value;
                }
                else
                {
                    _prevImageSetList.Add(pair.Value);
                }
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// The set that receives new increments; null until loading, the constructor, Prepare or
        /// Rebaseline assigns one.
        /// </summary>
        private ImageSet _currImageSet;
        /// <summary>
        /// Never reassigned, so it is never null; order matters because lookups and fallbacks walk
        /// it from front to back.
        /// </summary>
        private List<ImageSet> _prevImageSetList = new List<ImageSet>();
        private CdpImageConfiguration _imageConfig;
        #endregion
    }
}
