/*
 * Holds the protection settings: drives to protect, a backup drive, an interval and a weekly
 * rebaseline schedule, saved to and loaded from an XML file at a fixed path with XmlSerializer.
 * Drive availability is checked by comparing only the first character of each configured drive
 * with the system's logical drive names. SetNextBaselineTime turns the weekly schedule into the
 * nearest coming date and stores it in NextBaselineTime. Save, ToXml, Load and Delete log failures
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.IO;

namespace TalviVel.Cdp.Service
{
    [DataContract]
    public class CdpImageConfiguration
    {
        public CdpImageConfiguration()
        {
            // Both lists start empty, so IsConfigured and ProtectedDrivesAvailable can read Count
            // on a new instance.
            RebaselineTimes = new List<CdpRebaseline>();
            ProtectedDrives = new List<ImageDrive>();
        }

        [DataMember]
        public String ImageSetName
        {
            get;
            set;
        }

        [DataMember]
        public List<ImageDrive> ProtectedDrives
        {
            get;
            set;
        }

        [DataMember]
        public String BackupDrive
        {
            get;
            set;
        }

        [DataMember]
        public Int32 Interval
        {
            get;
            set;
        }

        [DataMember]
        public List<CdpRebaseline> RebaselineTimes
        {
            get;
            set;
        }

        [DataMember]
        public DateTime NextBaselineTime
        {
            get;
            set;
        }

        public Boolean IsConfigured
        {
            get
            {
                // All four are required: at least one protected drive, a non-empty backup drive, a
                // positive interval and at least one rebaseline time.
                if (ProtectedDrives.Count > 0 && !string.IsNullOrEmpty(BackupDrive) && Interval > 0 && RebaselineTimes.Count > 0)
                    return true;
                else
                    return false;
            }
        }

        public Boolean ProtectedDrivesAvailable
        {
            get
            {
                // Each protected drive needs its first letter, compared case-insensitively, among
                // the logical drives; an empty list yields true, and each Drive string must hold
                // at least one character.
                String[] drives = Directory.GetLogicalDrives();
                Boolean available = true;

                foreach (ImageDrive d in ProtectedDrives)
                {
                    Boolean found = false;
                    for (Int32 n = 0; n < drives.Length; n++)
                    {
                        if (String.Compare(d.Drive.Substring(0, 1), drives[n].Substring(0, 1), true) == 0)
                        {
                            found = true;
                            break;
                        }
                    }
                    available &= found;
                }

                return available;
            }
        }

        public Boolean BackupDriveAvailable
        {
            get
            {
                // BackupDrive must be non-empty, and only its first character is matched against
                // the logical drives.
                String[] drives = Directory.GetLogicalDrives();
                Boolean found = false;

                for (Int32 n = 0; n < drives.Length; n++)
                {
                    if (String.Compare(BackupDrive.Substring(0, 1), drives[n].Substring(0, 1), true) == 0)
                    {
                        found = true;
                        break;
                    }
                }

                return found;
            }
        }
        
        public void SetNextBaselineTime()
        {
            // Stays MaxValue when RebaselineTimes is empty.
            DateTime result = DateTime.MaxValue;

            foreach (CdpRebaseline rebaseline in RebaselineTimes)
            {
                Int32 diffDays = 0;

                // Same weekday: today if the scheduled time is still ahead, otherwise seven days
                // on. On a Wednesday at 14:00, a Wednesday 09:00 slot gives next Wednesday and a
                // Wednesday 15:00 slot gives today.
                if (rebaseline.DayOfWeek == DateTime.Now.DayOfWeek)
                {
                    DateTime timeOfDay = rebaseline.TimeOfDay;
                    if (timeOfDay.TimeOfDay <= DateTime.Now.TimeOfDay)
                        diffDays = 7;
                }
                else
                {
                    // Other weekdays use the forward distance wrapped into a week: from Wednesday
                    // (3) to Monday (1) is -2, plus 7, so five days.
                    diffDays = (Int32)rebaseline.DayOfWeek - (Int32)DateTime.Now.DayOfWeek;
                    if (diffDays < 0)
                        diffDays += 7;
                }

                // Only the time-of-day part of TimeOfDay is used, to whole seconds; its date is
                // ignored.
                DateTime baseline = new DateTime(DateTime.Now.AddDays(diffDays).Year, DateTime.Now.AddDays(diffDays).Month, DateTime.Now.AddDays(diffDays).Day, rebaseline.TimeOfDay.TimeOfDay.Hours, rebaseline.TimeOfDay.TimeOfDay.Minutes, rebaseline.TimeOfDay.TimeOfDay.Seconds);

                // Keeps the earliest candidate across all entries.
                if (baseline <= result)
                    result = baseline;
            }

            NextBaselineTime = result;
        }

        public void Save()
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(CdpImageConfiguration));
                // FileMode.Create overwrites any existing file.
                using (FileStream fs = new FileStream(ServiceConst.CONFIG_FILE_NAME, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    xs.Serialize(fs, this);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so callers cannot tell whether the file was written.
                LoggerHelper.LogMessage("Error serializing CdpImageConfigurations.\n" + ex.Message);
            }
        }

        public String ToXml()
        {
            StringBuilder xml = new StringBuilder();
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(CdpImageConfiguration));
                xs.Serialize(new StringWriter(xml), this);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogMessage("Error serializing CdpImageConfiguration.\n" + ex.Message);
            }
            // Returns an empty or partial string if serialization fails.
            return xml.ToString();
        }

        public static CdpImageConfiguration Load()
        {
            return Load(ServiceConst.CONFIG_FILE_NAME);
        }

        public static CdpImageConfiguration Load(String imageConfigFileName)
        {
            CdpImageConfiguration iconfig = null;
            try
            {
                // Returns null when the file is missing or cannot be deserialized, so callers must
                // handle null.
                if (File.Exists(imageConfigFileName))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(CdpImageConfiguration));
                    using (FileStream fs = new FileStream(imageConfigFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        iconfig = xs.Deserialize(fs) as CdpImageConfiguration;
                        fs.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("Failed to deserialize CdpImageConfiguration", ex));
            }
            return iconfig;
        }

        public static void Delete()
        {
            try
            {
                if (File.Exists(ServiceConst.CONFIG_FILE_NAME))
                    File.Delete(ServiceConst.CONFIG_FILE_NAME);
            }
            catch (Exception ex)
            {
                LoggerHelper.LogException(new Exception("Failed to delete CdpImageConfiguration", ex));
            }
        }
    }
}
