/*
 * Carries a snapshot of the service's state, status type, message, description, resolution actions
 * and operation progress as data members, so it can travel over a data contract. It also persists
 * itself as XML in the file named by ServiceConst.STATUS_FILE_NAME. The constructors make every
 * list and MountStatus non-null before any value is set. Save overwrites the file with the current
 * object, and the static Load reads it back through XmlSerializer, which works with the public
 * read/write properties. Both methods catch their exceptions and only log them, and Load signals a
 * failure by returning null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service 
{
    /// <summary>
    /// Class describing the state of the service 
    /// </summary>
    [DataContract]
    public class CdpServiceStatus 
    {
        private string m_statusMessage = string.Empty;        
        private string m_stausDescription = string.Empty;

        private CdpServiceState m_cdpServiceState;
        private CdpServiceStatusType m_cdpServiceStatusType;
        /// <summary>
        /// Holds the resolution actions; it starts as an empty list from the parameterless
        /// constructor, but the setter stores whatever it is given, null included.
        /// </summary>
        private List<CdpResolutionActionType> m_resolutionActions;

        private List<OperationStatus> m_restoreStatusList;
        private List<OperationStatus> m_incrementStatusList;

        [DataMember]
        public List<CdpResolutionActionType> ResolutionActions
        {
            get { return m_resolutionActions; }
            set { m_resolutionActions = value; }
        }

        [DataMember]
        public string StausDescription
        {
            get { return m_stausDescription; }
            set { m_stausDescription = value; }
        }

        [DataMember]
        public CdpServiceStatusType CdpServiceStatusType 
        {
            get { return m_cdpServiceStatusType; }
            set { m_cdpServiceStatusType = value; }
        }

        [DataMember]
        public string StatusMessage
        {
            get { return m_statusMessage; }
            set { m_statusMessage = value; }
        }

        [DataMember]
        public CdpServiceState CdpServiceState
        {
            get { return m_cdpServiceState; }
            set { m_cdpServiceState = value; }
        }

        [DataMember]
        public bool ImageExists { get; set; }
        [DataMember]
        public CdpImageConfiguration ImageConfig { get; set; }
        [DataMember]
        public List<OperationStatus> RestoreStatusList
        {
            get { return m_restoreStatusList; }
            set { m_restoreStatusList = value; }
        }
        [DataMember]
        public OperationStatus MountStatus { get; set; }
        [DataMember]
        public List<OperationStatus> IncrmentGenerationStatusList
        {
            get { return m_incrementStatusList; }
            set { m_incrementStatusList = value; }
        }
        
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, and the other constructor
        /// chains to it, so every instance begins with empty lists, a new MountStatus and
        /// ImageExists false.
        /// </summary>
        public CdpServiceStatus()
        {
            m_resolutionActions = new List<CdpResolutionActionType>();
            ImageExists = false;
            m_incrementStatusList = new List<OperationStatus>();
            MountStatus = new OperationStatus();
            m_restoreStatusList = new List<OperationStatus>();
        }

        public CdpServiceStatus(CdpServiceState state, CdpServiceStatusType statusType, string message, string description)
            : this()
        {
            m_cdpServiceState = state;
            m_cdpServiceStatusType = statusType;
            m_statusMessage = message;
            m_stausDescription = description;            
        }
        /// <summary>
        /// Returns null both when the file is missing and when opening or deserializing fails; each
        /// case is logged, so callers must test the result for null.
        /// </summary>
        public static CdpServiceStatus Load()
        {
            CdpServiceStatus configObj = null;

            try
            {
                if (File.Exists(ServiceConst.STATUS_FILE_NAME))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(CdpServiceStatus));
                    // FileShare.Read lets other readers open the file at the same time but refuses
                    // writers, and a Save holding the file with FileShare.None makes this open
                    // fail, so Load returns null.
                    using (FileStream reader = new FileStream(ServiceConst.STATUS_FILE_NAME, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        configObj = serializer.Deserialize(reader) as CdpServiceStatus;
                        reader.Close();
                    }
                }
                else
                {
                    LoggerHelper.LogMessage(string.Format("{0} does not exist", ServiceConst.STATUS_FILE_NAME));
                }
            }
            catch (System.Exception ex)
            {
                TalviVel.Cdp.Service.LoggerHelper.LogMessage("Error deserializing CdpServiceStatus.\n" + ex.Message);
            }

            return configObj;
        }

        public void Save()
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(CdpServiceStatus));
                // FileMode.Create truncates an existing file, and FileShare.None keeps any other
                // open, Load included, out until the using block closes the stream.
                using (FileStream writer = new FileStream(ServiceConst.STATUS_FILE_NAME, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    serializer.Serialize(writer, this);
                    writer.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Only the message is logged; the caller gets no sign that the file was not
                // written.
                TalviVel.Cdp.Service.LoggerHelper.LogMessage("Error serializing CdpServiceStatus.\n" +ex.Message);
            }
        }
    }
}
