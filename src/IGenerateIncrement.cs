using System;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Carries the increment events and the scheduling check used to drive increment generation.
	/// </summary>
	interface IGenerateIncrement
	{
        /// <summary>
        /// Indicates that an increment has started.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> IncrementStarted;

        /// <summary>
        /// Indicates that an increment has successfully finished.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> IncrementCompleted;

        /// <summary>
        /// Indicates that an increment has failed.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> IncrementFailed;

        /// <summary>
        /// Indicates that an increment has been running for too long.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> IncrementRanTooLong;

        /// <summary>
        /// Indicates that an increment has been canceled.
        /// </summary>
        event System.EventHandler<CdpConditionEventArgs> IncrementCanceled;

        /// <summary>
        /// Determines whether or not it's okay to generate another increment.
        /// </summary>
        bool IsTimeToGenerateIncrement();

        /// <summary>
        /// Performs the increment generation.
        /// </summary>
        void GenerateIncrement(bool scheduled);
	}
}
