namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Controls the scheduled task that performs increment generation.
	/// </summary>
	interface IServiceCoordinator
	{

        /// <summary>
        /// Starts the coordinator.
        /// </summary>
        /// <param name="cdpImageConfig">The image config which has the image configuration.</param>
        void StartCoordinator(CdpImageConfiguration cdpImageConfig);

        /// <summary>
        /// Stops the coordinator, in contrast to SuspendCoordinator, which only pauses its next
        /// task.
        /// </summary>
        void StopCoordinator();

        /// <summary>
        /// Pauses the next the Service Coordinator task.
        /// </summary>
        void SuspendCoordinator();

        /// <summary>
        /// Resumes the Service Coordinator task.
        /// </summary>
        void ResumeCoordinator();
	}
}
