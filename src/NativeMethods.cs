using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// P/Invoke declarations for ImageManagerAPI.dll. Every string is marshalled as UTF-16
    /// (CharSet.Unicode), and each call returns a uint status code. Text that the native side
    /// writes comes back through a StringBuilder, whose capacity is the buffer size in chars.
    /// </summary>
    internal static class NativeMethods
    {
        #region ImageManagerAPI.dll functions

        #region Application Manager
        /// <summary>
        /// Import from ImageManagerAPI.dll. Registers the app.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageRegisterApp(string appName);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Unregisters the app.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageUnregisterApp(string appName);
        #endregion

        #region Image Set Manager
        /// <summary>
        /// Import from ImageManagerAPI.dll. Opens the manager.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <param name="appHandle">The app handle.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageOpenManager(string appName, ref IntPtr appHandle);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Closes the manager.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageCloseManager(IntPtr appHandle);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Creates the specified app handle.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="startTime">The start time.</param>
        /// <param name="callbackFunc">The callback func.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageCreate(IntPtr appHandle, string imageSetName, SYSTEMTIME startTime, IntPtr callbackFunc);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Creates the image set.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="rootPath">The root path.</param>
        /// <param name="driveList">The drive list.</param>
        /// <param name="blockSizeList">The block size list.</param>
        /// <param name="poolPathList">The pool path list.</param>
        /// <param name="poolSizeList">The pool size list.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageCreateImageSet(IntPtr appHandle, string imageSetName, string rootPath, string driveList, string blockSizeList, string poolPathList, string poolSizeList);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Renames the specified image set name.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="newName">The new name.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageRename(IntPtr appHandle, string imageSetName, string newName);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Disables the set.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageDisableSet(IntPtr appHandle, string imageSetName);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Determines if image is disabled, True or Fales are next to the return number i.e return 0, isDisabled = 1 (SbsImage.SbsImageStatus.Ok, true)
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="isDisabled">Status out variable, needs to be cast in C# like: System.Boolean isDisabled = Convert.ToBoolean(staus).</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageIsDisabled(IntPtr appHandle, string imageSetName, ref uint isDisabled);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Determines if an image set exists
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="isExisted">Status out variable, Boolean</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageIsSetExisted(IntPtr appHandle, string imageSetName, ref uint isExisted);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Restores the specified app handle.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageRestore(IntPtr appHandle, string imageSetName, int imageNumber, string source, string target);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Deletes the image set.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageDeleteImageSet(IntPtr appHandle, string imageSetName);

        /// <summary>
        /// Initializes image set iteration
        /// </summary>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageBeginIteration(IntPtr appHandle,
            [MarshalAs(UnmanagedType.Bool)]
            bool direction,  // that's never really used!  
            ref int imageSetNameSize,             // IntPtr, in/out, number of chars
            StringBuilder imageSetName,
            ref Int32 imageNumber,
            ref IntPtr token);  //token is said to point at what was just returned...

        /// <summary>
        /// Perform next iteraiton
        /// </summary>
        /// <param name="appHandle"></param>
        /// <param name="direction"></param>
        /// <param name="token"></param>
        /// <param name="nextImageSetNameSize">Value in chars</param>
        /// <param name="nextImageSetName"></param>
        /// <param name="nextImageNumber"></param>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageNextIteration(IntPtr appHandle, [MarshalAs(UnmanagedType.Bool)]bool direction,
            ref IntPtr token, ref int nextImageSetNameSize,             // IntPtr, in/out, number of chars
            StringBuilder nextImageSetName,
            ref Int32 nextImageNumber);

        /// <summary>
        /// Call at the end of an iteration - might not do anything natively but does to .Net wrapper
        /// </summary>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageEndIteration(IntPtr appHandle, ref IntPtr token);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Mounts the image.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageMountObject(IntPtr appHandle, string imageSetName, int imageNumber, string source, string target);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Unmounts the image.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageUnmount(IntPtr appHandle, string imageSetName, int imageNumber);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Images the contains.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="returnstatus">The returnstatus.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageContains(IntPtr appHandle, string imageSetName, int imageNumber, string fileName, IntPtr returnstatus);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Starts the auto imaging.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageStartAutoImaging(IntPtr appHandle, string imageSetName);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Stops the auto imaging.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageStopAutoImaging(IntPtr appHandle, string imageSetName);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Sets the maximum archived count.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="count">The count.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageSetMaximumArchivedCount(IntPtr appHandle, string imageSetName, int count);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the maximum archived count.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="count">The count.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetMaximumArchivedCount(IntPtr appHandle, string imageSetName, ref int count);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Sets the maximum archived time.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="seconds">The seconds.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageSetMaximumArchivedTime(IntPtr appHandle, string imageSetName, int seconds);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the maximum archived time.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="seconds">The seconds.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetMaximumArchivedTime(IntPtr appHandle, string imageSetName, ref int seconds);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Use to get the current set of operations (backups and restores) either in progress or
        /// pending, and the current state, percentage complete, amount done in bytes, and so on.
        /// Input opsBufSizeInBytes will be a byte count, so this means the buffer address is passed around as void* type.
        /// Example: SbsImageGetOps(hImager, NULL, NULL, &amp;cBytesNeeded); ref int opsBufSizeInBytes
        /// </summary>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetOps2(string appName, string imageSetName, IntPtr opsInProgress, ref int opsBufSizeInBytes);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Cancels the op.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="opId">The op id.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageCancelOp(string appName, string imageSetName, int opId);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the pool free space.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="devPath">The dev path.</param>
        /// <param name="poolFreeSpaceBytes">The pool free space bytes.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetPoolFreeSpace(IntPtr appHandle, string imageSetName, string devPath, ref UInt64 poolFreeSpaceBytes);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the size of the device in set.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="devPath">The dev path.</param>
        /// <param name="devSize">Size of the dev.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetSizeOfDeviceInSet(IntPtr appHandle, string imageSetName, string devPath, ref UInt64 devSize);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Sets the frequency.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="frequency">The frequency.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageSetFrequency(IntPtr appHandle, string imageSetName, uint frequency);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the frequency.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="frequency">The frequency.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetFrequency(IntPtr appHandle, string imageSetName, ref int frequency);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the enabled drives.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="driveLettersSize">Size of the drive letters.</param>
        /// <param name="driveLetters">The drive letters.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetEnabledDrives(IntPtr appHandle, string imageSetName, ref int driveLettersSize, StringBuilder driveLetters);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the drive info.
        /// see IterationInfo for notes on the time.
        /// </summary>
        /// <param name="appHandle">The app handle.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="imageNumber">The image number.</param>
        /// <param name="driveName">Name of the drive.</param>
        /// <param name="driveNameSize">Size of the drive name.</param>
        /// <param name="driveNames">The drive names.</param>
        /// <param name="mountPathsSize">Size of the mount paths.</param>
        /// <param name="mountPaths">The mount paths.</param>
        /// <param name="time">The time.</param>
        /// <param name="endtime">The endtime.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetDriveInfo(IntPtr appHandle, string imageSetName, Int32 imageNumber,
            string driveName, ref int driveNameSize, StringBuilder driveNames, ref int mountPathsSize, StringBuilder mountPaths,
                ref SYSTEMTIME time, ref SYSTEMTIME endtime);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Gets the size of the device.
        /// </summary>
        /// <param name="driveStr">The drive STR.</param>
        /// <param name="driveSize">Size of the drive.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetDriveSize(string driveStr, ref UInt64 driveSize);

        /// <summary>
        /// Returns the set's condition and cause through out parameters. Compare them against the
        /// ImageSetCondition and ImageSetEvent constants.
        /// </summary>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageCheckSetCondition(IntPtr appHandle, string imageSetName, out uint condition, out uint cause);

        /// <summary>
        /// Gets the ops. This version sounds better to me!
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="opsInProgress">The ops in progress.</param>
        /// <param name="opsBufSizeInBytes">Size of the ops buffer in bytes.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImageGetOps(string appName, string imageSetName,
            [MarshalAs(UnmanagedType.SysInt)]
            IntPtr opsInProgress,
            ref int opsBufSizeInBytes);

        /// <summary>
        /// Import from ImageManagerAPI.dll. Prioritizes the op.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        /// <param name="imageSetName">Name of the image set.</param>
        /// <param name="opId">The op id.</param>
        /// <param name="priority">The priority.</param>
        /// <returns>SSC status</returns>
        [DllImport("ImageManagerAPI.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint SbsImagePrioritizeOp(string appName, string imageSetName, Int32 opId, uint priority);
        #endregion

        #endregion
    }
}
