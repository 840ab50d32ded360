/*
 * Data-contract record for one iteration of an image set. It holds the image number and set name,
 * a disabled flag, drive text, per-drive sizes and remaining pool sizes keyed by string, start and
 * end times, total size and mounted drives. IncrementManager reads CreatedDateTime and EndDateTime
 * to measure run time and to schedule the next increment.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service
{
    [DataContract]
    public class InterationInfo
    {
        /// <summary>
        /// Both dictionaries start empty, so code using a newly constructed instance can add
        /// entries without a null check.
        /// </summary>
        public InterationInfo()
        {
            DriveSizeList = new Dictionary<string, long>();
            RemainingPoolSizeList = new Dictionary<string, long>();
        }

        /// <summary>
        /// Image set associated with this iteration
        /// </summary>
        [DataMember]
        public int ImageNumber { get;set; }

        /// <summary>
        /// Image Set Name
        /// </summary>
        [DataMember]
        public string ImageSetName { get; set; }

        [DataMember]
        public bool Disabled { get; set; }

        [DataMember]
        public string DriveList { get; set; }

        [DataMember]
        public Dictionary<string,Int64> DriveSizeList { get; set; }

        [DataMember]
        public DateTime CreatedDateTime { get; set; }

        [DataMember]
        public DateTime EndDateTime { get; set; }

        [DataMember]
        public Int64 Size { get; set; }

        [DataMember]
        public string MountedDrives { get; set; }

        [DataMember]
        public Dictionary<string, Int64> RemainingPoolSizeList { get; set; }
    }
}
