/*
 * Bundles the service status, latest increment, image configuration, mounted iterations and one
 * page of increments into one data contract object; every member is null until set.
 */
namespace TalviVel.Cdp.Service
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;

    [Serializable, DataContract]
    public class StatusUpdateData
    {
        [DataMember]
        public CdpServiceStatus Status { get; set; }
        [DataMember]
        public InterationInfo LastIncrement { get; set; }
        [DataMember]
        public CdpImageConfiguration ImageConfiguration { get; set; }
        [DataMember]
        public InterationInfo[] MountedDrives { get; set; }
        [DataMember]
        public IterationInfoPage IncrementList { get; set; }
    }
}
