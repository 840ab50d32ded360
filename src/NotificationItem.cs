using System;
using System.Runtime.Serialization;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// Represent one tipe of notification 
    /// </summary>
    [DataContract()]
    public class NotificationItem
    {
        /// <summary>
        /// Gets or sets the condition of notification.
        /// </summary>
        /// <value>The condition.</value>
        [DataMember]
        public CdpCondition Condition { get; set; }

        /// <summary>
        /// Gets or sets the notification message.
        /// </summary>
        /// <value>The notification message.</value>
        [DataMember]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the notification description.
        /// </summary>
        /// <value>The notification description.</value>
        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the type of the notification.
        /// </summary>
        /// <value>The type of the notification.</value>
        [DataMember]
        public CdpConditionType ConditionType { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [send email notification].
        /// </summary>
        /// <value><c>true</c> if [send email notification]; otherwise, <c>false</c>.</value>
        [DataMember]
        public Boolean SendEmail { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether notification is enabled
        /// </summary>
        [DataMember]
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the interval in minutes between notifications
        /// </summary>
        public int Interval { get; set; }
        
        /// <summary>
        /// Gets or sets the date of last notifications
        /// </summary>
        public DateTime LastNotification { get; set; }
    }
}
