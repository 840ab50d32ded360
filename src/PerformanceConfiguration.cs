/*
 * Holds the disk access priority and write inactivity retry settings and stores them as
 * DataContractSerializer XML in the file named by ServiceConst.PERFORMANCE_FILE_NAME. Load gives
 * defaults of High and 5 when the file is missing or unreadable, so readers get an object back,
 * while Save logs write errors and rethrows them. ToXml returns the same serialized form as a
 * string.
 */
namespace TalviVel.Cdp.Service
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [DataContract]
    [ServiceKnownType(typeof(DiskAccessPriorityLevel))]
    public class PerformanceConfiguration
    {
        [DataMember]
        public DiskAccessPriorityLevel DiskAccessPriority { get; set; }
        [DataMember]
        public int WriteInactivityRetry { get; set; }

        /// <summary>
        /// Errors are logged and rethrown, so the caller learns that the file was not written.
        /// FileMode.Create truncates any existing file.
        /// </summary>
        public void Save()
        {
            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(PerformanceConfiguration), new System.Type[] { typeof(DiskAccessPriorityLevel) });
                using (FileStream writer = new FileStream(ServiceConst.PERFORMANCE_FILE_NAME, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    serializer.WriteObject(writer, this);
                    writer.Close();
                }
            }
            catch (System.Exception ex)
            {
                TalviVel.Cdp.Service.LoggerHelper.LogMessage("Error serializing PerformanceConfiguration.\n" + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// A missing file returns DefaultSetting() straight away and logs nothing; otherwise the
        /// private overload reads the file.
        /// </summary>
        public static PerformanceConfiguration Load()
        {
            if (!File.Exists(ServiceConst.PERFORMANCE_FILE_NAME))
            {
                return DefaultSetting();
            }

            return PerformanceConfiguration.Load(ServiceConst.PERFORMANCE_FILE_NAME);
        }

        /// <summary>
        /// Builds a new object on each call, so callers may change the result freely.
        /// </summary>
        public static PerformanceConfiguration DefaultSetting()
        {
            PerformanceConfiguration configObj = new PerformanceConfiguration();

            configObj.DiskAccessPriority = DiskAccessPriorityLevel.High;
            configObj.WriteInactivityRetry = 5;

            return configObj;
        }

        /// <summary>
        /// Any exception while opening or deserializing is logged and replaced by DefaultSetting().
        /// If the file is gone by the time of its own check, the plain new object created first is
        /// returned, with default property values rather than DefaultSetting().
        /// </summary>
        private static PerformanceConfiguration Load(string fileName)
        {
            PerformanceConfiguration configObj = new PerformanceConfiguration();

            try
            {
                if (File.Exists(fileName))
                {
                    DataContractSerializer deserializer = new DataContractSerializer(typeof(PerformanceConfiguration));
                    using (FileStream reader = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        configObj = deserializer.ReadObject(reader) as PerformanceConfiguration;
                        reader.Close();
                    }
                }
                else
                {
                    LoggerHelper.LogMessage(string.Format("{0} does not exist", ServiceConst.PERFORMANCE_FILE_NAME));
                }
            }
            catch (System.Exception ex)
            {
                TalviVel.Cdp.Service.LoggerHelper.LogMessage("Error deserializing PerformanceConfiguration.\n" + ex.Message);
                // If the file is unreadable, the defaults are used, as for a missing file.
                configObj = DefaultSetting();
            }

            return configObj;
        }


        /// <summary>
        /// Returns the serialized XML, or an empty string if serialization fails; the error is only
        /// logged.
        /// </summary>
        public string ToXml()
        {
            string xml = string.Empty;

            try
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(PerformanceConfiguration));
                MemoryStream mem = new MemoryStream();
                serializer.WriteObject(mem, this);
                // WriteObject leaves the position at the end of the stream, so without rewinding
                // ReadToEnd would return an empty string.
                mem.Position = 0;
                StreamReader reader = new StreamReader(mem);
                xml = reader.ReadToEnd();
            }
            catch (System.Exception ex)
            {
                TalviVel.Cdp.Service.LoggerHelper.LogMessage("Error serializing PerformanceConfiguration.\n" + ex.Message);
            }

            return xml.ToString();
        }
    }
}
