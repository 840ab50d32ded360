/*
 * Holds one reported CDP condition with its creation time, an initially empty list of resolution
 * actions, and settable message, description and progress fields.
 */
using System;
using System.Collections.Generic;

namespace TalviVel.Cdp.Service
{
    public class ConditionEntry
    {
        public ConditionEntry(CdpCondition condition)
        {
            // Local time at construction; the private setter keeps it from changing afterwards.
            this.TimeStamp = DateTime.Now;
            this.ResolutionActions = new List<CdpResolutionActionType>();
            this.Condition = condition;
        }

        public ConditionType ConditionType
        {
            get;
            private set;
        }

        public CdpCondition Condition
        {
            get;
            private set;
        }

        public DateTime TimeStamp
        {
            get;
            private set;
        }

        public List<CdpResolutionActionType> ResolutionActions
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Settable by any caller; no range is enforced here.
        /// </summary>
        public int PercentDone
        {
            get;
            set;
        }
    }
}
