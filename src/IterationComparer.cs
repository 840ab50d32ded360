/*
 * Orders InterationInfo records by CreatedDateTime ascending, placing null entries before non-null
 * ones and treating two nulls as equal, so sorting with it leaves the newest record last, which
 * ImageSet.LastIncrement relies on.
 */
namespace TalviVel.Cdp.Service
{
    using System;
    using System.Collections.Generic;

    public class IterationComparer : IComparer<InterationInfo>
    {
        #region IComparer<InterationInfo> Members

        public int Compare(InterationInfo x, InterationInfo y)
        {
            if (x == null)
            {
                if (y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                if (y == null)
                {
                    return 1;
                }
                else
                {
                    return x.CreatedDateTime.CompareTo(y.CreatedDateTime);
                }
            }
        }

        #endregion
    }
}
