using System;

using LoggerSpace;
using System.Diagnostics;

namespace TalviVel.Cdp.Service 
{
    /// <summary>
    /// Static-only facade over one shared LoggerSpace.Logger; the private constructor keeps callers
    /// from creating instances.
    /// </summary>
    public sealed class LoggerHelper
    {
        #region Members
        static LoggerSpace.Logger m_logger = null;

        // Object used for synchronization of singleton logger.
        private static readonly object padlock = new object();
        #endregion

        #region Constructors
        private LoggerHelper() { }
        #endregion

        #region Singleton Interface Methods
       
        /// <summary>
        /// This is a singleton logger interface.
        /// </summary>
        private static LoggerSpace.Logger Instance
        {
            get
            {
                // The lock makes the null check and creation atomic, so threads logging at the
                // same time share a single Logger instead of each creating one.
                lock (padlock)
                {
                    if (m_logger == null)
                    {
                        // Create instance if it doesn't already exist.
                        int nid = 0;
                        // The out id is discarded; only the Logger object is kept and reused for
                        // the life of the process.
                        m_logger = new LoggerSpace.Logger("CdpClientService", // Calling Module
                                                    LogDest.LogDestTo_File | LogDest.LogInSbsDir, // Log si File and SbsDir
                                                    LogDest.LogDestTo_File | LogDest.LogInSbsDir, // Default destination log in File
                                                    out nid); // Return object ID
                    }

                    return m_logger;
                }
            }
        }
        #endregion

        #region Public Methods
        #region LogMessage methods
        /// <summary>
        /// Use to log a string.
        /// </summary>
        /// <param name="subMod">Calling sub module (source) - Visible in log file but not trace view.</param>
        /// <param name="dest">Log destination - File(s), Debug Viewer or both</param>
        /// <param name="level">Log level - Fatal, Error, Information, etc</param>
        /// <param name="strToLog">String to log</param>
        public static void WriteString(string subMod, LogDest dest, LogLevel level, string strToLog)
        {
            Instance.WriteString(subMod, dest, level, strToLog);
        }

        public static void WriteError(string subMod, string strToLog)
        {
            // Errors always go to the SbsDir log and the debug viewer, whatever the caller wanted.
            Instance.WriteString(subMod, LogDest.LogInSbsDir | LogDest.LogDestTo_DebugView, LogLevel.LogLevelError, strToLog);
        }

        public static void WriteInfo(string subMod, LogDest dest, LogLevel level, string strToLog)
        {
            // The dest and level arguments are ignored; every call is written to the SbsDir log at
            // debug-info level.
            Instance.WriteString(subMod, LogDest.LogInSbsDir, LogLevel.LogLevelDebugInfo, strToLog);
        }

        public static void WriteException(string source, Exception ex)
        {
            // Exceptions that were never thrown have no stack trace, so only the message is
            // written for them.
            if (string.IsNullOrEmpty(ex.StackTrace))
                WriteError(source, string.Format("{0}", ex.Message));
            else
                WriteError(source, string.Format("{0}\n{1}", ex.Message, ex.StackTrace));
        }

        /// <summary>
        /// Logs the exception using the service name as the source
        /// </summary>
        /// <param name="ex">Exception to Log</param>
        public static void LogException(string source, Exception ex)
        {
            // The source argument is ignored and only the given exception is written; its inner
            // exceptions are not.
            WriteException("CdpClientService", ex);
        }

        public static void LogException(Exception ex)
        {
            // Recursion writes the innermost exception first and the outermost last, so a chain of
            // three produces three entries.
            if (ex.InnerException != null)
                LogException(ex.InnerException);
            WriteException("CdpClientService", ex);
        }

        public static void LogMessage(string message)
        {
            LogMessage(message, "CdpClientService");
        }

        public static void LogMessage(string message, string source)
        {
            // Plain messages are written at debug-info level to the log file and the SbsDir log.
            LogLevel level = LogLevel.LogLevelDebugInfo;
            LogDest dest = LogDest.LogInSbsDir | LogDest.LogDestTo_File;

            WriteString(source, dest, level, message);
        }
        #endregion
        #endregion
    }
}
