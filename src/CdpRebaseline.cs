/*
 * Holds one weekly rebaseline slot: a weekday plus a DateTime whose time of day, not its date,
 * sets when the rebaseline falls.
 */
using System;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service
{
    [Serializable()]
    [DataContract]
    public class CdpRebaseline
    {
        private DayOfWeek m_dayOfWeek;
        private DateTime m_timeOfDay;

        [DataMember]
        public DateTime TimeOfDay
        {
            get { return m_timeOfDay; }
            set { m_timeOfDay = value; }
        }

        [DataMember]
        public DayOfWeek DayOfWeek
        {
            get { return m_dayOfWeek; }
            set { m_dayOfWeek = value; }
        }

        /// <summary>
        /// The parameterless constructor lets serializers create an instance before setting its
        /// properties.
        /// </summary>
        public CdpRebaseline()
        {
        }

        public CdpRebaseline(DayOfWeek dayOfWeek, DateTime timeOfDay)
        {
            m_dayOfWeek = dayOfWeek;
            m_timeOfDay = timeOfDay;
        }
    }
}
