using System;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Managed wrapper over the image manager library. Most calls return an ApiOperationResult,
    /// while a few return the raw uint status code unchanged.
    /// </summary>
    public interface IImageManagerApi
    {
        /// <summary>
        /// The other calls take the same application name, so registration comes before them.
        /// </summary>
        ApiOperationResult RegisterApplication(string applicationName);

        /// <summary>
        /// Returns the raw status code instead of an ApiOperationResult.
        /// </summary>
        uint UnregisterApplication(string applicationName);

        /// <summary>
        /// Unlike RegisterApplication, this is meant to be called repeatedly, for example at
        /// startup.
        /// </summary>
        ApiOperationResult EnsureAppIsRegistered(string applicationName);

        /// <summary>
        /// The drive, block size, pool path and pool size arrays are matched by position. The
        /// native call takes each list as a single string.
        /// </summary>
        ApiOperationResult CreateImageSet(string applicationName, string imageSet, string rootPath, string[] driveLetters, string[] blockSizeList, string[] poolPaths, string[] poolSizes);

        /// <summary>
        /// The image set is renamed in place, so later calls must use the new name.
        /// </summary>
        ApiOperationResult RenameImageSet(string applicationName, string imageSet, string newImageSetName);

        /// <summary>
        /// IsImageDisabled reports the state that this call sets.
        /// </summary>
        ApiOperationResult DisableImageSet(string applicationName, string imageSet);

        /// <summary>
        /// The native flag is a uint, and it comes back here converted to a bool.
        /// </summary>
        ApiOperationResult IsImageDisabled(string applicationName, string imageSet, ref bool isDisabled);

        /// <summary>
        /// Deletes the whole set, including the increments listed for it.
        /// </summary>
        ApiOperationResult DeleteImageSet(string applicationName, string imageSet);

        /// <summary>
        /// Limits how many archived images the set keeps.
        /// </summary>
        ApiOperationResult SetImageMaximumArchivedCount(string applicationName, string imageSet, int count);

        /// <summary>
        /// The native value is an int, but here it is returned as a long.
        /// </summary>
        ApiOperationResult GetImageMaximumArchivedCount(string applicationName, string imageSet, out long count);

        /// <summary>
        /// The limit is given in seconds.
        /// </summary>
        ApiOperationResult SetImageMaximumArchivedTime(string applicationName, string imageSet, int seconds);

        /// <summary>
        /// Returned in seconds, widened to a long.
        /// </summary>
        ApiOperationResult GetImageMaximumArchivedTime(string applicationName, string imageSet, out long seconds);

        /// <summary>
        /// Perform a restore of the image for the given image set.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        /// <param name="imageSet">Image set name</param>
        /// <param name="imageNumber">If set to 0 for last, could be an integer starting at 0.</param>
        /// <param name="source">Source drive letter.</param>
        /// <param name="target">Restore drive letter.</param>
        ApiOperationResult RestoreImage(string applicationName, string imageSet, int imageNumber, string source, string target);

        /// <summary>
        /// Frequency, Start and Stop return raw uint status codes without wrapping them.
        /// </summary>
        uint SetFrequency(string applicationName, string imageSet, int freq);
        /// <summary>
        /// The frequency comes back through a ref parameter that the caller must supply.
        /// </summary>
        uint GetFrequency(string applicationName, string imageSet, ref int frequency);
        /// <summary>
        /// Starts automatic imaging for the set. Stop ends it.
        /// </summary>
        uint Start(string applicationName, string imageSet);
        /// <summary>
        /// Stops automatic imaging for the set.
        /// </summary>
        uint Stop(string applicationName, string imageSet);

        /// <summary>
        /// Triggers one increment immediately, outside the scheduled frequency.
        /// </summary>
        ApiOperationResult GenerateIncremental(string applicationName, string imageSet);

        /// <summary>
        /// All enabled drive letters come back in a single string.
        /// </summary>
        ApiOperationResult GetEnabledDrives(string applicationName, string imageSet, out string driveLetters);

        /// <summary>
        /// The native call returns its results through size, buffer and time parameters; the drive
        /// names, mount paths and the image's creation time reach the caller as out parameters.
        /// </summary>
        ApiOperationResult GetDriveInfo(string applicationName, string imageSet, long imageNumber, string driveName,
            out string driveNames, out string mountPaths, out DateTime time);

        /// <summary>
        /// The size is returned in bytes through a ref parameter. The native value is unsigned, so
        /// it is narrowed to a long here.
        /// </summary>
        ApiOperationResult GetDriveSize(string driveStr, ref long driveSizeBytes);

        /// <summary>
        /// Returns the raw status code.
        /// </summary>
        uint CreateIncrementalImage(string applicationName, string imageSet, DateTime startTime,
            string callbackFunc);

        /// <summary>
        /// Lists the iterations for every set of the application. It is not filtered by image set.
        /// </summary>
        ApiOperationResult ListIterations(string applicationName, out System.Collections.Generic.List<InterationInfo> list);

        /// <summary>
        /// Returns only the most recent iteration.
        /// </summary>
        ApiOperationResult GetLastIteration(string applicationName, out InterationInfo info);

        /// <summary>
        /// Returns only the set names.
        /// </summary>
        ApiOperationResult ListImageSets(string applicationName, out System.Collections.Generic.List<string> list);
        
        /// <summary>
        /// Determine if the given imageSet exists in list of image sets
        /// </summary>
        ApiOperationResult ImageSetExist(string applicationName, string imageSetName, out bool foundImageSet);

        /// <summary>
        /// Returns the backups and restores that are in progress or pending, with their progress
        /// details.
        /// </summary>
        ApiOperationResult GetOperations(string applicationName, string imageSetName,
            out System.Collections.Generic.List<SbsImageSvc_op> operations);

        /// <summary>
        /// operationId is the opId taken from GetOperations.
        /// </summary>
        ApiOperationResult CancelOperation(string applicationName, string imageSetName, int operationId);

        /// <summary>
        /// Changes the priority of an operation listed by GetOperations.
        /// </summary>
        ApiOperationResult PrioritizeOperation(string applicationName, string imageSetName, int operationId, int priority);

        /// <summary>
        /// Source and target use the same formats as ICdpClientService.MountDrive.
        /// </summary>
        ApiOperationResult MountObject(string applicationName, string imageSet,
            int imageNumber, string source, string target);

        /// <summary>
        /// imageNumber must be the same one that was used for the mount.
        /// </summary>
        ApiOperationResult UnmountObject(string applicationName, string imageSet, int imageNumber);

        /// <summary>
        /// returnStatus is a raw pointer that the native code writes through, so the caller owns
        /// that memory.
        /// </summary>
        uint ImageContains(string applicationName, string imageSet, int imageNumber, string fileName, IntPtr returnStatus);

        /// <summary>
        /// The result is in bytes. The native value is an unsigned 64-bit number, narrowed to a
        /// long here.
        /// </summary>
        ApiOperationResult GetPoolFreeSpace(string applicationName, string imageSet, string devPath, ref long poolFreeSpaceBytes);

        /// <summary>
        /// Figure out the condition of the current set, and why it's what it is.
        /// </summary>
        ApiOperationResult CheckSetCondition(string applicationName, string imageSet, out uint condition, out uint cause);
    }
}
