using System;


namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Runs sanity checks and raises the pass or fail event for each check.
	/// </summary>
	interface IPerformSanityChecks
	{
        /// <summary>
        /// Indicates a failed sanity check.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> SanityCheckFailed;
        /// <summary>
        /// Indicates a passed sanity check.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> SanityCheckPassed;  

        /// <summary>
        /// Performs the sanity checks and indicates the results.
        /// </summary>
        /// <returns>true if passed all sanity checks</returns>
        bool PassedSanityCheck();
	}
}
