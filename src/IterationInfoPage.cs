/*
 * Carries one page of InterationInfo records plus the paging numbers needed to show it; a new page
 * starts at page 1 with 3 items per page, an empty array and a total of 0.
 */
namespace TalviVel.Cdp.Service
{
    using System;
    using System.Runtime.Serialization;

    [Serializable, DataContract]
    public class IterationInfoPage
    {
        #region Constructors

        public IterationInfoPage()
        {
            this.ItemsPerPage = 3;
            this.Page = 1;
            this.IterationInfo = new InterationInfo[0];
            this.TotalNumberItems = 0;
        }

        #endregion

        #region Properties

        [DataMember]
        public int ItemsPerPage { get; set; }
        [DataMember]
        public int Page { get; set; }
        [DataMember]
        public InterationInfo[] IterationInfo { get; set; }
        [DataMember]
        public int TotalNumberItems { get; set; }

        /// <summary>
        /// Rounds up: 7 items at 3 per page give 3 pages, and 0 items give 0.
        /// </summary>
        public int NumberPages
        {
            get
            {
                return (int)Math.Ceiling((double)this.TotalNumberItems / this.ItemsPerPage);
            }
        }

        #endregion
    }
}
