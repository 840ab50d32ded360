using System;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Decides when a baseline or rebaseline is due, and runs it.
	/// </summary>
	interface IRebaseline
	{
        /// <summary>
        /// Indicates that a rebaseline task has failed. 
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> RebaselineFailed;

        /// <summary>
        /// Determines if it is time to rebaseline.
        /// </summary>
        /// <returns></returns>
        bool IsTimeToRebaseline();

        /// <summary>
        /// Determines if it is time to baseline.
        /// </summary>
        /// <returns></returns>
        bool IsTimeToBaseline();

        /// <summary>
        /// Performs the rebaseline.
        /// </summary>
        void Rebaseline(bool onDemand);

        /// <summary>
        /// Performs baseline after an increment generation has failed.
        /// </summary>
        void Baseline();
	}
}
