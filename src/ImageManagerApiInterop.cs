/*
 * Wraps a native image-management library behind IImageManagerApi, turning its uint status codes
 * into ApiOperationResult values or raw codes. Most methods run the same sequence: open a manager
 * handle for the application name, make one native call only if the open succeeded, build the
 * result message with GetStatusMessage, and close the handle in a finally block. Exceptions become
 * STATUS_UNSUCCESSFUL with the exception text. The registration methods are the exception: they
 * rethrow DllNotFoundException. Another group returns raw uint codes and uses uint.MaxValue for
 * exceptions. GetLastIteration and ListIterations walk images with begin/next/end iteration calls
 * and fill one InterationInfo per image through BuildIncrementInfo, which makes several more
 * native queries on the same open handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Has no instance fields, only constants. Every method that needs a manager handle opens and
    /// closes its own, so calls share no native state through this object.
    /// </summary>
    public class ImageManagerApiInterop : IImageManagerApi
    {
        /// <summary>
        /// Event source name that LogMessage passes to LoggerHelper. The exception logging further
        /// down uses "CdpClientService" instead, and the operation dump in GetOperations uses
        /// LoggerHelper's default.
        /// </summary>
        private const string EVENT_SOURCE = "CdpClientService_API";
        /// <summary>
        /// Message every result starts with. It reaches the caller only on a path that never
        /// overwrites it, such as GetPoolFreeSpace when the manager fails to open.
        /// </summary>
        private const string DEFAULT_ERROR = "Unknown Error";

        /// <summary>
        /// Written into results as the success code, for example by RegisterApplication when it
        /// absorbs the "already" codes. Success tests elsewhere go through OperationSuccessful, not
        /// through equality with this value.
        /// </summary>
        private const uint STATUS_SUCCESS = 0x00770000;
        /// <summary>
        /// Status stored whenever an exception is caught in a method that returns
        /// ApiOperationResult, and also the initial status of every such result.
        /// </summary>
        private const uint STATUS_UNSUCCESSFUL = 0xC077FFFF;
        /// <summary>
        /// RegisterApplication treats this code and STATUS_ALREADY_UNREGISTERED as success.
        /// </summary>
        private const uint STATUS_ALREADY_REGISTERED = 0xC0770010;
        private const uint STATUS_ALREADY_UNREGISTERED = 0xC0770002;
        /// <summary>
        /// The only code for which GetStatusMessage consults the Win32 last error instead of the
        /// code's own display name.
        /// </summary>
        private const uint STATUS_INVALID_NODE_HANDLE = 0xC0770013;

        #region ImageManagerApiWrapper Members
        /// <summary>
        /// Checks the registry first and returns success without calling the native library when a
        /// node for the name exists. Otherwise it delegates to RegisterApplication and returns that
        /// result. DllNotFoundException is rethrown so a missing library surfaces to the caller
        /// rather than as a status. Any other exception keeps the result object but overwrites its
        /// status and message.
        /// </summary>
        public ApiOperationResult EnsureAppIsRegistered(string applicationName)
        {
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                // determine if application is already registered
                if (IsApplicationRegistered(applicationName))
                {
                    // Success returned straight from the registry check, so no native call is made
                    // and no status lookup is done.
                    resultValue = new ApiOperationResult(STATUS_SUCCESS, "Application Registered");
                    return resultValue;
                }

                resultValue = RegisterApplication(applicationName);
            }
            catch (DllNotFoundException)
            {
                // Rethrown unchanged. RegisterApplication rethrows the same type, so the exception
                // can come from there too.
                throw;
            }
            catch (Exception ex)
            {
                // Reached when the registry check throws or RegisterApplication lets something
                // other than DllNotFoundException escape. RegisterApplication catches all other
                // exceptions itself, so in practice this path comes from the registry check.
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            return resultValue;
        }

        /// <summary>
        /// Registers the name directly with the native library, with no handle needed. Both
        /// "already" codes are turned into STATUS_SUCCESS, so callers cannot tell a new
        /// registration from an existing one. Any other status is returned as the native library
        /// gave it.
        /// </summary>
        public ApiOperationResult RegisterApplication(string applicationName)
        {
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            uint result = 0;
            try
            {
                result = NativeMethods.SbsImageRegisterApp(applicationName);
                // Since several services share the API for the same appName we need to ignore when an app is alreay registered
                if (result == STATUS_ALREADY_REGISTERED || result == STATUS_ALREADY_UNREGISTERED)
                {
                    // After this mapping the message comes from the display name of
                    // STATUS_SUCCESS, not from the "already" code.
                    result = STATUS_SUCCESS;
                }
                // The status is stored whether or not it signals success, so callers must check
                // StatusValue themselves.
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (DllNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }

            return resultValue; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// Returns the raw native status. Any exception, including DllNotFoundException, is
        /// swallowed and reported as STATUS_UNSUCCESSFUL. There is no handle, no message lookup and
        /// no logging here.
        /// </summary>
        public uint UnregisterApplication(string applicationName)
        {
            uint result = STATUS_UNSUCCESSFUL;
            try
            {
                result = NativeMethods.SbsImageUnregisterApp(applicationName);
            }
            catch
            { }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// Each array is flattened into one comma-joined string before the native call; for
        /// example, driveLetters {"D","E"} becomes "D,E". The block sizes, pool paths and pool
        /// sizes are joined the same way, so matching entries stay at the same positions. A null
        /// array makes string.Join throw, which is caught and reported as STATUS_UNSUCCESSFUL.
        /// </summary>
        public ApiOperationResult CreateImageSet(string applicationName, string imageSet, string rootPath, string[] driveLetters,
                                                 string[] blockSizeList, string[] poolPaths, string[] poolSizes)
        {
            // Starts at IntPtr.Zero, so the close in finally receives Zero whenever the open fails
            // before writing a handle or throws.
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                // If this status does not pass OperationSuccessful, it becomes the method's result
                // and the create call is skipped.
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    // The parameters are logged before the native call, so a log entry does not by
                    // itself mean the set was created.
                    LogMessage(
                        string.Format(
                            "CreateImageSet: \nimageSet:{0}\nrootPath:{1}\ndriveLetters:{2}\nblockSizeList:{3}\npoolPath:{4}\npoolSize:{5}",
                            imageSet, rootPath, string.Join(",", driveLetters), string.Join(",", blockSizeList),
                            string.Join(",", poolPaths), string.Join(",", poolSizes)));
                    result = NativeMethods.SbsImageCreateImageSet(appHandle, imageSet, rootPath, string.Join(",", driveLetters), string.Join(",", blockSizeList),
                                                                                                            string.Join(",", poolPaths), string.Join(",", poolSizes));
                }
                // Holds either the failed open status or the create status. The message lookup
                // happens here, before the handle is closed.
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                // Runs on every path, including after a failed open or an exception.
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Follows the same open, call, close sequence as CreateImageSet. The status comes from the
        /// open call if that fails, otherwise from the rename call.
        /// </summary>
        public ApiOperationResult RenameImageSet(string applicationName, string imageSet, string newImageSetName)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageRename(appHandle, imageSet, newImageSetName);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Follows the same open, call, close sequence. The set is identified only by name on the
        /// handle opened for applicationName.
        /// </summary>
        public ApiOperationResult DisableImageSet(string applicationName, string imageSet)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageDisableSet(appHandle, imageSet);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// isDisabled is set only when the manager opens. It is then set even if the disabled query
        /// fails, and in that case it reads the value still held in isDisabledValue (0 unless the
        /// native call wrote to it), so false. Check the returned status before trusting the flag.
        /// </summary>
        public ApiOperationResult IsImageDisabled(string applicationName, string imageSet, ref bool isDisabled)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            uint isDisabledValue = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageIsDisabled(appHandle, imageSet, ref isDisabledValue);
                    // Only exactly 1 counts as disabled. Any other value, including other nonzero
                    // values, gives false.
                    isDisabled = (isDisabledValue == 1);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Follows the same open, call, close sequence. Deletion is a single native call and the
        /// method does nothing afterwards.
        /// </summary>
        public ApiOperationResult DeleteImageSet(string applicationName, string imageSet)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageDeleteImageSet(appHandle, imageSet);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// driveLetters stays empty unless both the open and the query succeed. The returned status
        /// is the query's status, or the open's status when the open fails.
        /// </summary>
        public ApiOperationResult GetEnabledDrives(string applicationName, string imageSet, out string driveLetters)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            driveLetters = string.Empty;

            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    // A 100-character buffer is passed together with its capacity; the text returned
                    // is what the native call wrote, up to its NUL.
                    StringBuilder driveCharList = new StringBuilder(100);
                    // Passed by reference so the native call can report a length. The value is not
                    // read back afterwards, and the text is taken from the buffer alone.
                    int driveCharListSize = driveCharList.Capacity;

                    result = NativeMethods.SbsImageGetEnabledDrives(appHandle, imageSet, ref driveCharListSize, driveCharList);
                    if (OperationSuccessful(result))
                    {
                        // The text is returned as the buffer holds it, with no trimming or NUL
                        // splitting, unlike BuildIncrementInfo.
                        driveLetters = driveCharList.ToString();
                    }
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Queries one drive of one image. Only the start time is returned: the end time the native
        /// call fills is ignored. The outputs keep empty strings and DateTime.MinValue unless both
        /// the open and the query succeed.
        /// </summary>
        public ApiOperationResult GetDriveInfo(string applicationName, string imageSet, Int64 imageNumber,
                                               string driveName, out string driveNames, out string mountPaths, out DateTime time)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            driveNames = string.Empty;
            mountPaths = string.Empty;
            time = DateTime.MinValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    StringBuilder driveNameList = new StringBuilder(100);
                    int driveNameListSize = driveNameList.Capacity;
                    StringBuilder mountPathList = new StringBuilder(100);
                    int mountPathListSize = mountPathList.Capacity;
                    SYSTEMTIME startTime = new SYSTEMTIME();
                    SYSTEMTIME endTime = new SYSTEMTIME();

                    // imageNumber arrives as Int64 and is narrowed to Int32 for the native
                    // signature.
                    result = NativeMethods.SbsImageGetDriveInfo(appHandle, imageSet, (Int32)imageNumber, driveName, ref driveNameListSize, driveNameList,
                                                                ref mountPathListSize, mountPathList, ref startTime, ref endTime);
                    if (OperationSuccessful(result))
                    {
                        driveNames = driveNameList.ToString();
                        mountPaths = mountPathList.ToString();
                        // An all-empty SYSTEMTIME maps to DateTime.MinValue instead of being
                        // converted, so "no time" and a real time stay distinguishable.
                        time = startTime.IsEmpty() ? DateTime.MinValue : SYSTEMTIME.ToDateTime(startTime);
                    }
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Passes the count to the native library unchanged, with no range check on this side.
        /// </summary>
        public ApiOperationResult SetImageMaximumArchivedCount(string applicationName, string imageSet, int count)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageSetMaximumArchivedCount(appHandle, imageSet, count);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// count stays long.MinValue unless both the open and the query succeed, so that value
        /// marks "not read". The Int32 the native call returns is widened to long.
        /// </summary>
        public ApiOperationResult GetImageMaximumArchivedCount(string applicationName, string imageSet, out long count)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            count = long.MinValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    // This sentinel is overwritten only by the native call. It is copied out only
                    // after a success status.
                    Int32 countValue = Int32.MinValue;
                    result = NativeMethods.SbsImageGetMaximumArchivedCount(appHandle, imageSet, ref countValue);
                    if (OperationSuccessful(result))
                    {
                        count = countValue;
                    }
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Passes seconds unchanged. Like the count setter, it does no validation here.
        /// </summary>
        public ApiOperationResult SetImageMaximumArchivedTime(string applicationName, string imageSet, int seconds)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageSetMaximumArchivedTime(appHandle, imageSet, seconds);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Mirrors GetImageMaximumArchivedCount: seconds stays long.MinValue unless both calls
        /// succeed.
        /// </summary>
        public ApiOperationResult GetImageMaximumArchivedTime(string applicationName, string imageSet, out long seconds)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            seconds = long.MinValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    Int32 secondsValue = Int32.MinValue;
                    result = NativeMethods.SbsImageGetMaximumArchivedTime(appHandle, imageSet, ref secondsValue);
                    if (OperationSuccessful(result))
                    {
                        seconds = secondsValue;
                    }
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Returns information for the first image the iteration yields (started with the flag
        /// true). If that image is disabled, it walks on until it builds an enabled one. Example:
        /// entries 1 and 2 disabled and 3 enabled; the loop builds 2, then 3, and stops with 3. If
        /// no enabled entry turns up before the next call fails, the first entry is returned. The
        /// final status is the EndIteration status, or the open or begin status when one of those
        /// fails, and then info stays a new InterationInfo.
        /// </summary>
        public ApiOperationResult GetLastIteration(string applicationName, out InterationInfo info)
        {
            info = new InterationInfo();
            InterationInfo lastActiveInfo =
                new InterationInfo(); // Used to hold on to the last active set if the last set is a base and current is disabled.
            // One handle serves the begin, next and end calls and every query in
            // BuildIncrementInfo. It is closed only in finally.
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    // The same 100-character buffer and size variable are reused by each next
                    // call, so each ToString reads the name the latest call wrote.
                    StringBuilder imageSetName = new StringBuilder(100);
                    int imageSetNameSize = imageSetName.Capacity;
                    Int32 imageNumber = Int32.MinValue;
                    IntPtr iteratorHandle = IntPtr.Zero;
                    result = NativeMethods.SbsImageBeginIteration(appHandle, true, ref imageSetNameSize, imageSetName, ref imageNumber,
                                                                  ref iteratorHandle);

                    if (OperationSuccessful(result))
                    {
                        // Built from the position BeginIteration returned, before any next call.
                        info = BuildIncrementInfo(appHandle, imageSetName.ToString(), imageNumber);
                        if (info.Disabled)
                        {
                            // Used to hold on to the last active set if the last set is a base and current is disabled.
                            lastActiveInfo = info;

                            // The last incremental image may be disabled
                            // If the current info has been disabled then iterater throught the remaining incrmental images
                            // until the last active set is found
                            result = NativeMethods.SbsImageNextIteration(appHandle, true, ref iteratorHandle, ref imageSetNameSize,
                                                                         imageSetName, ref imageNumber);
                            // The loop stops as soon as an enabled info is built or the next call
                            // fails, so info always holds the last entry built.
                            while (info.Disabled && OperationSuccessful(result))
                            {
                                // Builds the entry the preceding next call moved to. The following
                                // next call then advances, so the loop condition checks this new
                                // info.
                                info = BuildIncrementInfo(appHandle, imageSetName.ToString(), imageNumber);

                                result = NativeMethods.SbsImageNextIteration(appHandle, true, ref iteratorHandle, ref imageSetNameSize,
                                                                             imageSetName, ref imageNumber);
                            }

                            // Since last set needs to be active we won't set the last iteration
                            // to a disables set. Use the last active set
                            if (info.Disabled)
                            {
                                // lastActiveInfo holds the first entry, which was itself disabled
                                // when stored.
                                info = lastActiveInfo;
                            }
                        }
                        // Reached only when BeginIteration succeeded, so the iterator is ended
                        // exactly once. Its status replaces the failed status that ended the loop.
                        result = NativeMethods.SbsImageEndIteration(appHandle, ref iteratorHandle);
                    }
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Collects one InterationInfo for every entry of an iteration started with the flag false,
        /// in the order the native calls return them. The list is empty if the open or begin call
        /// fails. The status reported after a full walk is the EndIteration status, not the
        /// next-call failure that ended the loop.
        /// </summary>
        public ApiOperationResult ListIterations(string applicationName, out List<InterationInfo> list)
        {
            list = new List<InterationInfo>();
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    StringBuilder imageSetName = new StringBuilder(100);
                    int imageSetNameSize = imageSetName.Capacity;
                    Int32 imageNumber = Int32.MinValue;
                    IntPtr iteratorHandle = IntPtr.Zero;
                    // Unlike GetLastIteration, this passes false as the iteration flag. The loop
                    // below adds every entry, enabled or not.
                    result = NativeMethods.SbsImageBeginIteration(appHandle, false, ref imageSetNameSize, imageSetName, ref imageNumber,
                                                                  ref iteratorHandle);

                    if (OperationSuccessful(result))
                    {
                        // The first entry comes from BeginIteration, so it is added before the
                        // first next call.
                        list.Add(BuildIncrementInfo(appHandle, imageSetName.ToString(), imageNumber));

                        result = NativeMethods.SbsImageNextIteration(appHandle, false, ref iteratorHandle, ref imageSetNameSize, imageSetName, ref imageNumber);
                        // Any non-success next status ends the walk. That status is not reported,
                        // because EndIteration overwrites it.
                        while (OperationSuccessful(result))
                        {
                            list.Add(BuildIncrementInfo(appHandle, imageSetName.ToString(), imageNumber));
                            result = NativeMethods.SbsImageNextIteration(appHandle, false, ref iteratorHandle, ref imageSetNameSize, imageSetName, ref imageNumber);
                        }
                        // Called once whenever BeginIteration succeeded, after the loop has
                        // stopped.
                        result = NativeMethods.SbsImageEndIteration(appHandle, ref iteratorHandle);
                    }
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Reads status records for the set's operations into an unmanaged buffer sized for 10
        /// records, with no manager handle. The size variable goes in as the buffer size in bytes
        /// and is read back as a byte count. The record count is that count divided by the record
        /// size: for example, a returned size of three record sizes yields three records. Records
        /// are read whenever the size is positive, even when the status is not a success.
        /// </summary>
        public ApiOperationResult GetOperations(string applicationName, string imageSetName, out List<SbsImageSvc_op> opsStatus)
        {
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            opsStatus = new List<SbsImageSvc_op>();
            IntPtr mem = IntPtr.Zero;
            try
            {
                // This sentinel is replaced below by the buffer size before the native call sees
                // it.
                var opStatusSize = Int32.MinValue;
                uint result = 0;
                SbsImageSvc_op item = new SbsImageSvc_op();
                // Buffer large enough for 10 operations
                int count = 10;
                // Marshal.SizeOf gives the unmanaged size of the struct, which is the stride used
                // both for allocation and for reading records back.
                opStatusSize = Marshal.SizeOf(item) * count;
                // If this allocation throws, mem is still IntPtr.Zero, which FreeHGlobal accepts
                // without effect in the finally block.
                mem = System.Runtime.InteropServices.Marshal.AllocHGlobal(opStatusSize);

                result = NativeMethods.SbsImageGetOps(applicationName, imageSetName, mem, ref opStatusSize);
                if (opStatusSize > 0)
                {
                    var sizeOfOp_Status = Marshal.SizeOf(item);
                    // Integer division drops any partial trailing record.
                    var nCount = opStatusSize / sizeOfOp_Status;
                    for (int i = 0; i < nCount; i++)
                    {
                        // Record i starts i strides past the buffer start. ToInt64 keeps the
                        // address arithmetic in 64 bits.
                        item = (SbsImageSvc_op)Marshal.PtrToStructure(new IntPtr(mem.ToInt64() + (sizeOfOp_Status * i)), typeof(SbsImageSvc_op));
                        opsStatus.Add(item);
                        // Every record is logged in full as it is read, with LoggerHelper's
                        // default source.
                        LoggerHelper.LogMessage(string.Format("Cancel: {0}, CompletedBytes: {1}, Device Path: {2}, Finished: {3}, Opid: {4}"
                            + ", OpType: {5}, Percent Done: {6}, Result: {7}, Total Bytes: {8}, Stage: {9}, Priority: {10}",
                             item.cancel, item.completedBytes, item.devicePath, item.finished, item.opId, item.opType, item.percentDone,
                             item.result, item.totalBytes, item.stage, item.priority));
                    }

                }
                // The native status is reported as is, even when records were read under a
                // non-success status.
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                // The unmanaged block is released only after every record has been copied into
                // managed structures, also when the native call or a read throws.
                Marshal.FreeHGlobal(mem);
            }
            return resultValue;
        }

        /// <summary>
        /// Cancels by application name, set name and operation id, with no manager handle. The id
        /// is presumably one of the opId values GetOperations returns.
        /// </summary>
        public ApiOperationResult CancelOperation(string applicationName, string imageSetName, int operationId)
        {
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageCancelOp(applicationName, imageSetName, operationId);
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            return resultValue;
        }

        /// <summary>
        /// The priority is cast from int to UInt32 for the native call. In an unchecked build a
        /// negative value such as -1 becomes 4294967295.
        /// </summary>
        public ApiOperationResult PrioritizeOperation(string applicationName, string imageSetName, int operationId, int priority)
        {
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImagePrioritizeOp(applicationName, imageSetName, operationId, (UInt32)priority);
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            return resultValue;
        }

        /// <summary>
        /// The status and message are written only when the manager opens. A failed open therefore
        /// returns STATUS_UNSUCCESSFUL with DEFAULT_ERROR rather than the open status. The output
        /// is assigned after the finally block, so it is 0 unless the native call wrote a value.
        /// </summary>
        public ApiOperationResult GetPoolFreeSpace(string applicationName, string imageSet, string devPath, ref long poolFreeSpaceBytes)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            UInt64 poolFreeSpaceValue = 0;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageGetPoolFreeSpace(appHandle, imageSet, devPath, ref poolFreeSpaceValue);
                    resultValue.StatusValue = result;
                    resultValue.StatusMessage = GetStatusMessage(result);
                }
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            // Convert.ToInt64 throws OverflowException for values above long.MaxValue. This line
            // is outside the try block, so such an exception reaches the caller.
            poolFreeSpaceBytes = Convert.ToInt64(poolFreeSpaceValue);
            return resultValue;
        }

        /// <summary>
        /// Queries a drive by its string directly, with no manager handle. As in GetPoolFreeSpace,
        /// the size is converted after the try block, so it is 0 when the call fails and an
        /// overflow would escape.
        /// </summary>
        public ApiOperationResult GetDriveSize(string driveStr, ref long driveSizeBytes)
        {
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            UInt64 driveSizeValue = 0;
            try
            {
                result = NativeMethods.SbsImageGetDriveSize(driveStr, ref driveSizeValue);
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            driveSizeBytes = Convert.ToInt64(driveSizeValue);
            return resultValue;
        }

        // Lists the distinct image set names
        public ApiOperationResult ListImageSets(string applicationName, out List<string> list)
        {
            list = new List<string>();
            List<InterationInfo> iterations;
            // The status comes straight from ListIterations, so a failed listing still returns
            // whatever names were collected before it failed.
            ApiOperationResult result = ListIterations(applicationName, out iterations);
            if (iterations != null)
                foreach (InterationInfo item in iterations)
                {
                    // Trims whitespace and keeps the text before the first NUL; for example
                    // "Set1\0junk" becomes "Set1".
                    string itemStr = item.ImageSetName.Trim().Split(new char[] { '\0' })[0];
                    // List.Contains is a linear scan. Names keep first-seen order, and later
                    // duplicates of a set name are dropped.
                    if (!list.Contains(itemStr))
                    {
                        list.Add(itemStr);
                    }
                }
            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// foundImageSet is false unless the open succeeds and the native call reports exactly 1.
        /// It is set even when the existence query fails, so check the status first.
        /// </summary>
        public ApiOperationResult ImageSetExist(string applicationName, string imageSetNameToSearch, out bool foundImageSet)
        {
            foundImageSet = false;
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            uint imageSetExist = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageIsSetExisted(appHandle, imageSetNameToSearch, ref imageSetExist);
                    // Any value other than 1 counts as not found.
                    foundImageSet = (imageSetExist == 1);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Assembles one image's details through several native calls on an already open handle.
        /// The disabled flag, drive list, dates and mount list are filled from whatever the buffers
        /// hold, whatever status those calls return. Only the per-drive size and free-space entries
        /// are guarded by a success check. The handle is neither opened nor closed here; the caller
        /// owns it.
        /// </summary>
        private static InterationInfo BuildIncrementInfo(IntPtr appHandle, string imageSetName, Int32 imageNumber)
        {
            // The stored name is cut at the first NUL; the name as given is what gets passed to
            // the native calls below.
            InterationInfo info = new InterationInfo() { ImageNumber = imageNumber, ImageSetName = imageSetName.Trim().Split(new char[] { '\0' })[0] };

            uint isDisabled = 0;
            uint result = 0;
            result = NativeMethods.SbsImageIsDisabled(appHandle, imageSetName, ref isDisabled);
            // Only exactly 1 marks the image disabled.
            info.Disabled = isDisabled == 1;

            StringBuilder driveCharList = new StringBuilder(100);
            int driveCharListSize = driveCharList.Capacity;
            result = NativeMethods.SbsImageGetEnabledDrives(appHandle, imageSetName, ref driveCharListSize, driveCharList);
            // Separators are normalized to spaces; for example a buffer holding "C\0D" yields "C
            // D", which the loop below splits into drives.
            info.DriveList = driveCharList.ToString().Replace('\0', ' ').Trim();

            StringBuilder driveNameList = new StringBuilder(100);
            int driveNameListSize = driveNameList.Capacity;
            StringBuilder mountPointList = new StringBuilder(100);
            int mountPointListSize = mountPointList.Capacity;
            
            SYSTEMTIME createdDateTime = new SYSTEMTIME();
            SYSTEMTIME endDateTime = new SYSTEMTIME();

            // A null drive name is passed, unlike GetDriveInfo, so this asks about the image as a
            // whole. Both the start and end times are kept.
            result = NativeMethods.SbsImageGetDriveInfo(appHandle, imageSetName, imageNumber, null, ref driveNameListSize, driveNameList,
                                                        ref mountPointListSize, mountPointList, ref createdDateTime, ref endDateTime);
            // Empty SYSTEMTIME values become DateTime.MinValue for both dates rather than being
            // converted.
            info.CreatedDateTime = createdDateTime.IsEmpty() ? DateTime.MinValue : SYSTEMTIME.ToDateTime(createdDateTime);
            info.EndDateTime = endDateTime.IsEmpty() ? DateTime.MinValue : SYSTEMTIME.ToDateTime(endDateTime);
            // Mount points get the same NUL-to-space normalization as the drive list.
            info.MountedDrives = mountPointList.ToString().Replace('\0', ' ').Trim();

            // Figure out how big the backup drives are
            var driveArray = info.DriveList.Split(new char[] { ' ' });
            // An empty DriveList splits into a single empty string, so the two per-drive queries
            // still run once, with "" as the drive.
            for (int i = 0; i < driveArray.Length; i++)
            {
                ulong driveSize = 0;
                result = NativeMethods.SbsImageGetSizeOfDeviceInSet(appHandle, imageSetName, driveArray[i], ref driveSize);
                if (OperationSuccessful(result))
                {
                    // Drives whose size query fails are left out of DriveSizeList, so its entries
                    // can differ from DriveList.
                    info.DriveSizeList.Add(driveArray[i], (long)driveSize);
                }
                ulong poolFreeSpace = 0;
                result = NativeMethods.SbsImageGetPoolFreeSpace(appHandle, imageSetName, driveArray[i], ref poolFreeSpace);
                if (OperationSuccessful(result))
                {
                    // Free space is recorded per drive independently of the size query, so a drive
                    // can appear in one list and not the other.
                    info.RemainingPoolSizeList.Add(driveArray[i], (long)poolFreeSpace);
                }
            }
            return info;
        }

        /// <summary>
        /// Sets the auto-imaging frequency of an image set.
        /// </summary>
        public uint SetFrequency(string applicationName, string imageSet, int freq)
        {
            IntPtr applicationHandle = IntPtr.Zero;
            uint result = uint.MaxValue;
            uint frequency = (uint)freq;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref applicationHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageSetFrequency(applicationHandle, imageSet, frequency);
                    // This call's result is not used. The method returns the status from the
                    // frequency call as is.
                    OperationSuccessful(result);
                }

            }
            catch
            {
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(applicationHandle);
            }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// frequency is a ref parameter and is changed only when both the open and the query
        /// succeed, so otherwise it keeps the caller's value. Exceptions give uint.MaxValue.
        /// </summary>
        public uint GetFrequency(string applicationName, string imageSet, ref int frequency)
        {
            IntPtr appHandle = IntPtr.Zero;
            int freq = Int32.MinValue;
            uint result = int.MaxValue;
            try
            {

                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageGetFrequency(appHandle, imageSet, ref freq);
                    if (OperationSuccessful(result))
                    {
                        frequency = freq;
                    }
                }
            }
            catch
            {
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// Starts auto-imaging for the set and returns the raw status: the open failure, the start
        /// call's status, or uint.MaxValue on an exception.
        /// </summary>
        public uint Start(string applicationName, string imageSet)
        {
            IntPtr applicationHandle = IntPtr.Zero;
            uint result = uint.MaxValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref applicationHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageStartAutoImaging(applicationHandle, imageSet);
                    OperationSuccessful(result);
                }
            }
            catch
            {
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(applicationHandle);
            }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// Counterpart of Start with the same status rules. It stops auto-imaging for the set.
        /// </summary>
        public uint Stop(string applicationName, string imageSet)
        {
            IntPtr applicationHandle = IntPtr.Zero;
            uint result = uint.MaxValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref applicationHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageStopAutoImaging(applicationHandle, imageSet);
                    OperationSuccessful(result);
                }

            }
            catch
            {
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(applicationHandle);
            }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// Converts startTime into a SYSTEMTIME and asks the native library to create an image at
        /// that time. The callback argument sent is IntPtr.Zero. Returns the raw status, or
        /// uint.MaxValue on an exception.
        /// </summary>
        public uint CreateIncrementalImage(string applicationName, string imageSet, DateTime startTime, string callbackFunc)
        {
            IntPtr applicationHandle = IntPtr.Zero;
            uint result = uint.MaxValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref applicationHandle);
                if (OperationSuccessful(result))
                {
                    SYSTEMTIME start = new SYSTEMTIME();
                    // The conversion fills the struct in place before it is passed to the native
                    // create call.
                    start.FromDateTime(startTime);
                    result = NativeMethods.SbsImageCreate(applicationHandle, imageSet, start, IntPtr.Zero);
                }
            }
            catch
            {
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(applicationHandle);
            }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// returnStatus is passed through untouched. The caller owns that memory and reads the
        /// answer from it after checking the returned status.
        /// </summary>
        public uint ImageContains(string applicationName, string imageSet, int imageNumber, string fileName, IntPtr returnStatus)
        {
            IntPtr applicationHandle = IntPtr.Zero;
            uint result = uint.MaxValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref applicationHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageContains(applicationHandle, imageSet, imageNumber, fileName, returnStatus);
                }
            }
            catch
            {
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(applicationHandle);
            }

            return result; // result is a valid SBS error check sbsimagesvc_err.h
        }

        /// <summary>
        /// Same native create call as CreateIncrementalImage, but timed at the local DateTime.Now
        /// and wrapped in an ApiOperationResult.
        /// </summary>
        public ApiOperationResult GenerateIncremental(string applicationName, string imageSet)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    SYSTEMTIME startTime = new SYSTEMTIME();
                    startTime.FromDateTime(DateTime.Now);
                    result = NativeMethods.SbsImageCreate(appHandle, imageSet, startTime, IntPtr.Zero);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Both outputs start at 0 and keep that value if the open fails. The native call writes
        /// them directly when it runs.
        /// </summary>
        public ApiOperationResult CheckSetCondition(string applicationName, string imageSet, out uint condition, out uint cause)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            condition = 0;
            cause = 0;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageCheckSetCondition(appHandle, imageSet, out condition, out cause);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Opens and immediately closes a manager handle, returning only the open status widened to
        /// long. This checks whether the application can be opened at all. Exceptions are logged
        /// and reported as uint.MaxValue.
        /// </summary>
        public static long OpenManager(string applicationName)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = uint.MaxValue;
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException("CdpClientService", ex);
                result = uint.MaxValue;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return result;
        }

        private static bool OperationSuccessful(uint result)
        {
            // Every success test in this class goes through this check rather than comparing with
            // STATUS_SUCCESS.
            return SbsApiStatusSeverity.IsSuccessful(result);
        }

        /// <summary>
        /// Returns the display message for an API status code
        /// </summary>
        private static string GetStatusMessage(uint result)
        {
            // For an invalid node handle, the last Win32 error is translated instead. Callers
            // build the message right after the native call, before the handle is closed in
            // finally.
            if (result == STATUS_INVALID_NODE_HANDLE)
            {
                int errVal = Marshal.GetLastWin32Error();
                // The Win32 code is first looked up among the same display names used for API
                // statuses.
                string winErr = SbsApiStatus.GetDisplayName((uint)errVal);
                if (string.IsNullOrEmpty(winErr))
                {
                    // When there is no display name, the system message for the Win32 code is
                    // used.
                    return new Win32Exception(errVal).Message;
                }
                else
                {
                    return winErr;
                }
            }
            return SbsApiStatus.GetDisplayName(result);
        }

        #endregion

        #region IImageManagerApi Members


        /// <summary>
        /// Logs the full request before opening the manager, so the log shows an attempt even when
        /// the open fails. Exceptions are logged with their stack trace through EVENT_SOURCE before
        /// being turned into STATUS_UNSUCCESSFUL.
        /// </summary>
        public ApiOperationResult RestoreImage(string applicationName, string imageSet, Int32 imageNumber,
                                               string source, string target)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                LogMessage(
                    string.Format(
                        "Begin Restore Image.\n applicationName: '{0}'\nimageSet: '{1}'\nimageNumber: '{2}'\nsource: '{3}'\ntarget: '{4}'",
                        applicationName, imageSet, imageNumber, source, target));
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    result = NativeMethods.SbsImageRestore(appHandle, imageSet, imageNumber, source, target);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                LogMessage(
                    string.Format("Error restoring image. \nMessage: {0}\nStackTrace:{1}", ex.Message,
                                  ex.StackTrace));
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Mounts one image of the set from source to target. It logs only after a successful open,
        /// and exceptions are logged with their stack trace.
        /// </summary>
        public ApiOperationResult MountObject(string applicationName, string imageSet, Int32 imageNumber, string source, string target)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    LogMessage(
                        string.Format(
                            "MountObject: \napplicationName: {0}\nimageSet: {1}\n imageNumber:{2}\nsource: {3}\ntarget{4}",
                            applicationName, imageSet, imageNumber, source, target));
                    result = NativeMethods.SbsImageMountObject(appHandle, imageSet, imageNumber, source, target);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                LogMessage(
                    string.Format("Error mounting image. \nMessage: {0}\nStackTrace:{1}", ex.Message,
                                  ex.StackTrace));
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        /// <summary>
        /// Unmounts the given image of the set. Unlike the restore and mount methods, it logs
        /// exceptions through LoggerHelper.LogException with the "CdpClientService" source.
        /// </summary>
        public ApiOperationResult UnmountObject(string applicationName, string imageSet, Int32 imageNumber)
        {
            IntPtr appHandle = IntPtr.Zero;
            uint result = 0;
            ApiOperationResult resultValue = new ApiOperationResult(STATUS_UNSUCCESSFUL, DEFAULT_ERROR);
            try
            {
                result = NativeMethods.SbsImageOpenManager(applicationName, ref appHandle);
                if (OperationSuccessful(result))
                {
                    LogMessage(
                        string.Format("UnmountObject: \napplicationName: {0}\nimageSet: {1}\n imageNumber:{2}",
                                      applicationName, imageSet, imageNumber));
                    result = NativeMethods.SbsImageUnmount(appHandle, imageSet, imageNumber);
                }
                resultValue.StatusValue = result;
                resultValue.StatusMessage = GetStatusMessage(result);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException("CdpClientService", ex);
                resultValue.StatusValue = STATUS_UNSUCCESSFUL;
                resultValue.StatusMessage = ex.Message;
            }
            finally
            {
                NativeMethods.SbsImageCloseManager(appHandle);
            }
            return resultValue;
        }

        #endregion

        /// <summary>
        /// Every call from this class goes out under EVENT_SOURCE.
        /// </summary>
        private void LogMessage(string message)
        {
            LoggerHelper.LogMessage(message, EVENT_SOURCE);
        }

        /// <summary>
        /// Registration is judged only by whether a registry node named after the application
        /// exists. The native library is not asked.
        /// </summary>
        private bool IsApplicationRegistered(string applicationName)
        {
            return RegistryHelper.DoesNodeExist(applicationName);
        }
    }
}
