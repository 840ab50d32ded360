using System.Diagnostics;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Usage:
    ///  LogEvent() to write to the event log, registering the event source if needed
    /// </summary>
    internal static class EventLogHelper
    {
        const string EventLogSource = "CdpClientService";

        internal static void LogEvent(string message, CdpConditionType conditionType)
        {
            try
            {
                // SourceExists and CreateEventSource need administrative rights; any failure is
                // swallowed, so a missing source silently drops the entry.
                if (EventLog.SourceExists(EventLogSource) == false)
                {
                    EventLog.CreateEventSource(EventLogSource, "CDPEventLog");
                }

                // Condition type names must match EventLogEntryType names exactly, such as Error
                // or Warning; a name that does not match throws and the entry is dropped.
                EventLog.WriteEntry(EventLogSource, message, (EventLogEntryType)EventLogEntryType.Parse(typeof(EventLogEntryType), conditionType.ToString()));
            }
            catch
            {
                //No need to log exception to log, as we are encountering an exception while logging to windows event
            }
        }
    }
}
