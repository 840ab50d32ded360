/*
 * Decides when a baseline or rebaseline is due from the configured weekly rebaseline times, and
 * runs either one against the shared BackupImageSets instance while reporting its progress as CDP
 * conditions. IsTimeToBaseline tests the current clock, while IsTimeToRebaseline tests whether a
 * configured time falls in the window from the last increment to the moment the next one is due.
 * Both reload the configuration on every call, so edited rebaseline times and intervals take
 * effect without a new instance. Baseline and Rebaseline each report in-progress and then
 * completed, canceled or failed, and rethrow on failure so the caller sees it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace TalviVel.Cdp.Service
{
	internal class RebaselineManager : IRebaseline
	{
		#region Private member variables
		private IImageManagerApi m_ImageManagerApi;
		private CdpImageConfiguration m_imageConfig;
		#endregion
		

		#region Constructor
		internal RebaselineManager(IImageManagerApi imageManagerApi)
		{
			m_ImageManagerApi = imageManagerApi;
			m_imageConfig = CdpImageConfiguration.Load();
		}

		#endregion
		
		
		#region Public methods


		#region IRebaseline Members
		public event EventHandler<CdpConditionEventArgs> RebaselineFailed;

		/// <summary>
		/// True as soon as any entry has today's weekday and a time of day that has already passed;
		/// only the time part of the entry's DateTime is compared. Example: entry Monday 02:00, now
		/// Monday 03:15 gives true; now Sunday gives false at any hour.
		/// </summary>
		public bool IsTimeToBaseline()
		{
			bool isTimeToBaseline = false;

			m_imageConfig = CdpImageConfiguration.Load();
			foreach ( CdpRebaseline rebaseline in m_imageConfig.RebaselineTimes )
			{
				if ( rebaseline.DayOfWeek == DateTime.Now.DayOfWeek )
				{
					if ( rebaseline.TimeOfDay.TimeOfDay <= DateTime.Now.TimeOfDay )
					{
						isTimeToBaseline = true;
						break;
					} // if ()
				} // if ()
			} // foreach ()
			
			return isTimeToBaseline;
		} // IsTimeToBaseline()


		/// <summary>
		/// Returns false when no image sets exist, true when there is no last increment at all, and
		/// false when the last increment carries DateTime.MinValue as its creation time.
		/// </summary>
		public bool IsTimeToRebaseline()
		{
			bool isTimeToRebaseline = false;

			if ( BackupImageSets.Instance == null )
			{
				return isTimeToRebaseline;
			}

			InterationInfo lastIncrement = BackupImageSets.Instance.LastIncrement;
			if ( lastIncrement == null )
			{
				isTimeToRebaseline = true;
			}
			else if ( lastIncrement.CreatedDateTime == DateTime.MinValue )
			{
				isTimeToRebaseline = false;
			}
			else
			{
				m_imageConfig = CdpImageConfiguration.Load();

				DateTime nextIncrementDateTime;
				// Interval is read as seconds. Example: last increment Monday 01:50 with Interval
				// 900 gives 02:05, so a Monday 02:00 entry lies inside the window and matches.
				// Both ends of the window must share the entry's weekday.
				nextIncrementDateTime = lastIncrement.CreatedDateTime.AddSeconds( m_imageConfig.Interval );

				foreach ( CdpRebaseline rebaseline in m_imageConfig.RebaselineTimes )
				{
					//
					// Making sure the first increment is not considered as matching the
					// rebaseline criteria. This is because the rebaseline may fire too close
					// to the first increment. This is an issue only when the first increment
					// is baselined.
					//
					if ( lastIncrement.ImageNumber != 0 )
					{
						if ( rebaseline.DayOfWeek == lastIncrement.CreatedDateTime.DayOfWeek )
						{
							if ( rebaseline.TimeOfDay.TimeOfDay >= lastIncrement.CreatedDateTime.TimeOfDay )
							{
								if ( rebaseline.DayOfWeek == nextIncrementDateTime.DayOfWeek )
								{
									if ( rebaseline.TimeOfDay.TimeOfDay <= nextIncrementDateTime.TimeOfDay )
									{
										isTimeToRebaseline = true;
										break;
									}	// if ()
								}
							} // if ()
						} // if ()
					} // if ()
				} // if ()
			} // else

			return isTimeToRebaseline;
		} // IsTimeToRebaseline ()


		public void Baseline()
		{
			try
			{
				LoggerHelper.LogMessage( "BackgroundWorker begin baselining" );
				Helpers.ReportCdpCondition( CdpCondition.BaselineInProgress, string.Empty );

				// Calls the same image-set Rebaseline as Rebaseline below, but without the
				// mounted-drive check or the follow-up increment.
				BackupImageSets.Instance.Rebaseline();

				Helpers.ReportCdpCondition( CdpCondition.BaselineCompleted, string.Empty );
			}
			catch ( Exception ex )
			{
				Exception exception = new Exception( "RebaselineManager failed to baseline", ex );
				LoggerHelper.LogException( exception );
				Helpers.ReportCdpCondition( CdpCondition.BaselineFailed, ex.Message );
				// The wrapped exception is only logged; the original exception goes back to the
				// caller.
				throw ex;
			}
		} // Baseline()


		public void Rebaseline( bool onDemand )
		{
			try
			{
				List<InterationInfo> mountedDrives = BackupImageSets.Instance.MountedDrives;
				// Any mounted image cancels the run before the image set is touched; the message
				// names only the first entry's drives.
				if ( mountedDrives.Count > 0 )
				{
					Helpers.ReportCdpCondition( CdpCondition.RebaselineCanceled,
						string.Format( "Baseline was canceled due to an image mounted on {0} drive. Please un-mount and retry.",
							mountedDrives[0].MountedDrives ) );
					return;
				}

				Helpers.ReportCdpCondition( CdpCondition.RebaselineInProgress, string.Empty );

				//
				// Perform rebaseline
				//
				BackupImageSets.Instance.Rebaseline();

				//
				// Immediately create the increment
				//
				OperationResult result = BackupImageSets.Instance.GenerateIncrement();
				// The increment runs right after the rebaseline, so a Canceled result here reports
				// the rebaseline as canceled even though the rebaseline step itself has finished.
				if ( result == OperationResult.Canceled )
				{
					Helpers.ReportCdpCondition( CdpCondition.RebaselineCanceled, string.Empty );
				}
				else
				{
					Helpers.ReportCdpCondition( CdpCondition.RebaselineCompleted, string.Empty );
				}
			}
			catch ( Exception ex )
			{
				Exception exception = new Exception( "RebaselineManager failed to rebaseline", ex );
				LoggerHelper.LogException( exception );
				Helpers.ReportCdpCondition( CdpCondition.RebaselineFailed, ex.Message );
				throw ex;
			}
		} // Rebaseline ()
		#endregion

		#endregion
	} // class RebaselineManager
} // TalviVelCdp.Service
