// Stand-in for the outside logging library LoggerSpace, which these machines lack. It holds only the
// members the service calls: each WriteString appends one line (time, level, sub-module, text) to
// <module>.log in the system's temporary folder for the file destinations, and writes the line to
// System.Diagnostics.Trace for the DebugView destination.
using System;
using System.Diagnostics;
using System.IO;

namespace LoggerSpace
{
    [Flags]
    public enum LogDest
    {
        File = 0x1,
        LogDestTo_File = 0x2,
        LogInSbsDir = 0x4,
        LogDestTo_DebugView = 0x8
    }

    public enum LogLevel
    {
        LogLevelError,
        Info,
        LogLevelDebugInfo
    }

    public class Logger
    {
        private static int s_lastId;
        private readonly string m_path;
        private readonly object m_padlock = new object();

        public Logger(string module, LogDest allowedDest, LogDest defaultDest, out int id)
        {
            m_path = Path.Combine(Path.GetTempPath(), module + ".log");
            id = System.Threading.Interlocked.Increment(ref s_lastId);
        }

        public void WriteString(string subModule, LogDest dest, LogLevel level, string text)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, level, subModule, text);

            if ((dest & (LogDest.File | LogDest.LogDestTo_File | LogDest.LogInSbsDir)) != 0)
            {
                lock (m_padlock)
                {
                    File.AppendAllText(m_path, line + Environment.NewLine);
                }
            }

            if ((dest & LogDest.LogDestTo_DebugView) != 0)
            {
                Trace.WriteLine(line);
            }
        }
    }
}
