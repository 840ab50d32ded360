/*
 * Serializable data-contract record for one drive's image settings: the drive, its cluster size,
 * and a pool location and size.
 */
using System;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service
{
    [Serializable]
    [DataContract]
    public class ImageDrive
    {
        #region Fields

        [DataMember]
        public string Drive { get; set; }
        [DataMember]
        public int ClusterSize { get; set; }
        [DataMember]
        public string PoolLocation { get; set; }
        [DataMember]
        public Int64 PoolSize { get; set; }

        #endregion
    }
}
