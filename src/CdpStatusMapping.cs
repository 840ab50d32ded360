/*
 * Maps condition types to service status objects read from an embedded XML resource with
 * DataContractSerializer, and defines the event arguments that carry a condition type and a
 * description. A lookup of an unlisted condition is logged and answered with an Unknown status.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Xml;

namespace TalviVel.Cdp.Service
{
    internal class CdpConditionEventArgs : EventArgs
    {
        public CdpConditionsTypes CdpErrorConditionType { get; set; }
        public String Description { get; set; }
    }

    [Serializable]
    public class ConditionStatusMapping
    {
        Dictionary<CdpConditionsTypes, CdpServiceStatus> _mapList;

        public ConditionStatusMapping()
        {
            // The dictionary is read once in the constructor, so each lookup afterwards is only an
            // in-memory dictionary check.
            using (System.IO.Stream s = Helpers.GetEmbeddedResource("CdpConditionStatusMapping.xml"))
            using (XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(s, new XmlDictionaryReaderQuotas()))
            {
                DataContractSerializer ser = new DataContractSerializer(typeof(Dictionary<CdpConditionsTypes, CdpServiceStatus>));
                _mapList = (Dictionary<CdpConditionsTypes, CdpServiceStatus>)ser.ReadObject(reader, true);
            }
        }

        public CdpServiceStatus GetServiceStatus(CdpConditionsTypes conditionType)
        {
            CdpServiceStatus cdpServiceStatus = null;

            if (_mapList.ContainsKey(conditionType))
            {
                // The stored object itself is returned, so changes a caller makes to it affect
                // later lookups of the same condition.
                cdpServiceStatus = _mapList[conditionType];
            }
            else
            {
                LoggerHelper.WriteError("CdpClientService", "Unknown CdpConditionTypes value: " + conditionType.ToString());
                // A new Unknown status is built on each miss and is not added to the dictionary.
                cdpServiceStatus = new CdpServiceStatus
                {
                    CdpServiceState = CdpServiceState.Unknown,
                    CdpServiceStatusType = CdpServiceStatusType.Unknown,
                    StatusMessage = "Unknown Status",
                    StausDescription = "Unknown Status"
                };
                return cdpServiceStatus;
            }

            return cdpServiceStatus;
        }
    }
}
