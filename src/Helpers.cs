using System;
using System.IO;
using System.Xml.Serialization;
using System.Reflection;


namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Class containing methods to help with Service
    /// operations.
    /// </summary>
    internal static class Helpers
    {
        private const string LOGNAME = "Application";

        /// <summary>
        /// Strips every colon and backslash. For example, "C:\" becomes "C".
        /// </summary>
        public static string CleanDriveLetter(string drive)
        {
            return drive.Replace(":", string.Empty).Replace("\\", string.Empty);
        }

        /// <summary>
        /// Get an embedded resource from the saved file
        /// </summary>
        /// <param name="resourceName">Resource name.
        /// (Do not add "Resources." to the name, it is added automatically)</param>
        /// <returns>Returns a stream of the resource.</returns>
        internal static Stream GetEmbeddedResource(string resourceName)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            // The full resource name is prefixed with "TalviVel.Cdp.Service.Resources.". The
            // result is null if no such resource exists.
            return assembly.GetManifestResourceStream("TalviVel.Cdp.Service." + "Resources." + resourceName);
        }       
       
        internal static void ReportCdpCondition(CdpCondition condition, string errorMessage)
        {
            ReportCdpCondition(condition, errorMessage, true);
        }

        internal static void ReportCdpCondition(CdpCondition condition, string errorMessage, bool sendNotification)
        {
            ConditionEntry entry = new ConditionEntry(condition);
            entry.Description = errorMessage;
            // Locks on the singleton itself, so other code that adds entries must take the same
            // lock to be serialized with this.
            lock (StatusManager.Instance)
            {
                StatusManager.Instance.Add(entry, sendNotification);
            }
        }
    }
}
