using System;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;
using System.Timers;
using TalviVel.Cdp.Service;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Drives the timer loop and dispatches baseline, rebaseline, increment, restore, mount and
	/// unmount, allowing only one at a time through m_syncPoint (0 free, 1 busy).
	/// </summary>
	internal class ServiceCoordinator
	{
		#region Member variables

		private System.Timers.Timer m_timer;
		
		private int m_syncPoint = 0;
		
		private BackgroundWorker m_backgroundWorker;
		
		private OperationType m_backgroundOperation = OperationType.Unknown;

		private Thread m_statusUpdateThread;

		private bool m_delayedBaseline;

		#endregion
		#region Constructor(s)

		/// <summary>
		/// The interval is in seconds; the timer takes milliseconds, so 60 becomes 60000.
		/// </summary>
		internal ServiceCoordinator( int interval )
		{
			// 
			// When the service starts it puts Incremental generation in a suspended state WITHOUT having the user to suspend
			// That not particular to whether the drives are mounted at the time of the service start
			//
			this.SuspendIncrementGeneration = true;

			// 
			// Set up timer interval
			//
			this.m_timer = new System.Timers.Timer( interval * 1000 );
			
			// 
			// Service Started for first run
			//
			DoServiceWork ( this, null);

			//
			// Add subscribers to the timer interval
			//
			this.m_timer.Elapsed += new ElapsedEventHandler ( DoServiceWork );

			//
			// Enable interval event
			//
			this.m_timer.Enabled = true;
		} // ServiceCoordinator ()

		#endregion


		#region Properties

		internal IGenerateIncrement IncrementManager
		{
			set;
			get;
		} // IncrementManager

		internal IRebaseline RebaselineManager
		{
			set;
			get;
		} // RebaselineManager

		internal IPerformSanityChecks SanityChecker
		{
			set;
			get;
		} // SanityChecker


		internal bool SuspendIncrementGeneration
		{
			set;
			get;
		} // SuspendIncrementGeneration

		internal bool DelayedBaseline
		{
			get
			{
				return ( this.m_delayedBaseline );
			} // get

			set
			{
				this.m_delayedBaseline = value;
			} // set
		} // DelayedBaseline

		#endregion


		#region Private methods


		/// <summary>
		/// Called when the service can do work
		/// </summary>
		private void DoServiceWork ( object sender, ElapsedEventArgs e )
		{
			// CompareExchange sets the flag to 1 only when it was 0; a tick that loses the race
			// skips the work but still updates status.
			int originalOne = Interlocked.CompareExchange( ref this.m_syncPoint, 1, 0 );
			if ( originalOne == 0 )
			{
				try
				{
					// Already 1 from CompareExchange; this assignment changes nothing.
					this.m_syncPoint = 1;
					CdpServiceStatus status = StatusManager.Instance.Status;
					bool baselined = false;
					bool baselineTimeArrived = false;
					bool incrementTimeArrived = false;
					// While the service is stopped only a baseline that was put off runs, and only
					// if configuration is valid and the schedule says it is due.
					if ( status.CdpServiceState == CdpServiceState.Stopped )
					{
						//
						// Do the baselining that got delayed due to the service was stopped at that time.
						// This logic can be eliminated once we start queueing these actions
						if ( this.m_delayedBaseline )
						{
							if ( BackupImageSets.Instance.ImageConfig != null &&
								 BackupImageSets.Instance.ImageConfig.IsConfigured &&
								 this.RebaselineManager != null &&
								 this.RebaselineManager.IsTimeToBaseline() == true )
							{
								// Runs the worker method on this thread, not through
								// BackgroundWorker, so it finishes before the increment below.
								this.worker_Rebaseline( this, null );
								this.m_delayedBaseline = false;
								baselined = true;
							} // if ()
						} // if ()
					} // if (status.CdpServiceState == CdpServiceState.Stopped)
					else if ( ( status.CdpServiceState == CdpServiceState.Running ) ||
					(status.CdpServiceState == CdpServiceState.Suspended ) )
					{
						// Generate either Increment or Rebaseline
						if ( this.SuspendIncrementGeneration == false )
						{
							// Check if the time to do rebaseline has arrived
							if ( this.RebaselineManager != null &&
								this.RebaselineManager.IsTimeToRebaseline() == true  )
							{
								baselineTimeArrived = true;
								//
								// Perform Rebaseline
								//
								this.worker_Rebaseline( this, null );
							} // if ()

							// Check if the time to do increment has arrived
							if ( this.IncrementManager != null &&
								this.IncrementManager.IsTimeToGenerateIncrement() == true )
							{
								incrementTimeArrived = true;
							} // if ()
						} // if ()
					} // else if ( status.CdpServiceState == CdpServiceState.Running || status.CdpServiceState == CdpServiceState.Suspended)


					//
					// Do Increment only after Rebaselining is done - Ordering is taken care of at the top
					//
					if( baselined == true || baselineTimeArrived == true || incrementTimeArrived == true )
					{
						if( this.IncrementManager != null && this.SanityChecker != null && this.SanityChecker.PassedSanityCheck() == true )
						{
							//
							// Perform Increment
							//
							this.worker_GenerateIncrement( this, null );
							// Resumes increments after the first one that passes the sanity check.
							this.SuspendIncrementGeneration = false;
						} // if()
					} //if( baselined == true || baselineTimeArrived == true || incrementTimeArrived == true )
				} // try
				catch ( Exception ex )
				{
					LoggerHelper.LogException( ex );
				} // catch ()
				finally
				{
					// 
					// Release the sync point
					//
					this.m_syncPoint = 0;
				} // finally
			} // if ( originalOne == 0 )

			//
			// Update status always
			//

			if ( this.m_backgroundWorker != null && this.m_backgroundWorker.IsBusy )
			{
				this.UpdateOperationStatus();
			} // if ()
		} // DoServiceWork ()


		#endregion


		#region Public methods


			/// <summary>
			/// Returns a new list holding only the restore entries; the input list is not changed.
			/// </summary>
			internal List<OperationStatus> GetRestoreStatus( List<OperationStatus> opStatusList )
			{
				List<OperationStatus> filteredList = new List<OperationStatus>();
				foreach ( OperationStatus opStatus in opStatusList )
				{
					if ( opStatus.OperationType == OperationType.Restore )
					{
						filteredList.Add( opStatus );
					} // if ()
				} // foreach ()

				return filteredList;
			} // GetRestoreStatus ( List<OperationStatus> opStatusList ) 
	
			internal List<OperationStatus> GetIncrementGenerationStatus( List<OperationStatus> opStatusList )
			{
				List<OperationStatus> filteredList = new List<OperationStatus>();
				foreach ( OperationStatus opStatus in opStatusList )
				{
					if ( opStatus.OperationType == OperationType.Backup )
					{
						filteredList.Add( opStatus );
					}
				}
			
				return filteredList;
			} // GetIncrementGenerationStatus ( List<OperationStatus> opStatusList )

			/// <summary>
			/// Returns InProgress once dispatched, or FailedDueToOperationInProgress while another
			/// operation holds the sync point.
			/// </summary>
			internal OperationResult GenerateIncrement()
			{
				OperationResult result = OperationResult.Unknown;

				try
				{
					result = this.PerformBackgroundOperation( OperationType.Backup, null );
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Failed during GenerateIncrement()", ex );
					LoggerHelper.LogException( exception );
					throw exception;
				} // catch ()
				
				return result;
			} // GenerateIncrement ()


			/// <returns>
			/// Result of the operation. OperationResult.InProgress if the operation has been dispatched successfully.
			/// </returns>
			internal OperationResult GenerateBaseline()
			{
				OperationResult result = OperationResult.Unknown;

				try
				{
					result = this.PerformBackgroundOperation( OperationType.Baseline, null );
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Failed during Baseline()", ex );
					LoggerHelper.LogException( exception );
					throw exception;
				} // catch ()

				return result;
			} // GenerateBaseline ()


			internal OperationResult Rebaseline()
			{
				OperationResult result = OperationResult.Unknown;

				try
				{
					result = this.PerformBackgroundOperation( OperationType.Rebaseline, null );
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Failed during Rebaseline()", ex );
					LoggerHelper.LogException( exception );
					throw exception;
				} // catch ()

				return result;  
			} // Rebaseline ()


			/// <summary>
			/// Arguments travel as a list in the order name, number, drives; worker_RestoreImage
			/// reads them back by those positions.
			/// </summary>
			internal OperationResult RestoreImage (string imageSetName, int imageNumber, KeyValuePair<string, string>[] driveList )
			{
				OperationResult result = OperationResult.Unknown;

				try
				{
					//
					// List parameters passed to the WorkerEngine
					//
					List<object> argument = new List<object>();
					argument.Add( imageSetName );
					argument.Add( imageNumber );
					argument.Add( driveList );

					result = this.PerformBackgroundOperation( OperationType.Restore, argument );
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Failed during rebaseline", ex );
					LoggerHelper.LogException( exception );
					throw exception;
				} // catch ()

				return result;
			} // RestoreImage ()


			/// <summary>
			/// Perform Mount operation.
			/// </summary>
			internal OperationResult MountImage (string imageSetName, int imageNumber, string source, string target )
			{
				OperationResult result = OperationResult.Unknown;
	
				// 
				// See if the operation can be performed
				//
				int originalOne = Interlocked.CompareExchange( ref this.m_syncPoint, 1, 0 );
				if ( originalOne == 0 )
				{
					try
					{
						//
						// Make sure operation is not blocked by a non-returning background operation
						//
						this.m_syncPoint = 1;
						BackupImageSets.Instance.MountImage( imageSetName, imageNumber, source, target );
						Helpers.ReportCdpCondition( CdpCondition.MountCompleted, string.Empty );
						result = OperationResult.Success;
					} // try
					catch ( Exception ex )
					{
						LoggerHelper.LogException( ex );
						Helpers.ReportCdpCondition( CdpCondition.MountFailed, string.Format( "Mount failed due to {0}", ex.Message ) );
						result = OperationResult.Failed;
					} // catch ()
					finally
					{
						// 
						// Release the sync point
						//
						this.m_syncPoint = 0;
					} // finally
				} // if ( originalOne == 0 )

				else
				{
					// 
					// Unable to continue with the new operation as the background engine seems be 
					// busy. 
					//
					result = OperationResult.FailedDueToOperationInProgress;
				}
		 
				// 
				// Return result of the operation
				//
				return result;
			} // MountImage ()


			internal OperationResult UnMountImage ( string imageSetName, int imageNumber )
			{
				OperationResult result = OperationResult.Unknown;

				//
				// See if the operation can be performed
				//
				int originalOne = Interlocked.CompareExchange( ref this.m_syncPoint, 1, 0 );
				if ( originalOne == 0 )
				{
					try
					{
						//
						// Make sure operation is not blocked by a non-returning background operation
						//
						this.m_syncPoint = 1;
						BackupImageSets.Instance.UnMountImage( imageSetName, imageNumber );
						Helpers.ReportCdpCondition( CdpCondition.UnMountCompleted, string.Empty );
						result = OperationResult.Success;
					} // try
					catch ( Exception ex )
					{
						LoggerHelper.LogException( ex );
						// A failed unmount is reported with the MountFailed condition.
						Helpers.ReportCdpCondition( CdpCondition.MountFailed, string.Format( "UnMount failed due to {0}", ex.Message ) );
						result = OperationResult.Failed;
					} // catch ()
					finally
					{
						// 
						// Release the sync point
						//
						this.m_syncPoint = 0;
					} // finally
				} // if ( originalOne == 0 )

				else
				{
					//
					// Unable to continue with the new operation as the background engine seems
					// be busy.
					//
					result = OperationResult.FailedDueToOperationInProgress;
				}

				//
				// Return result of the operation
				//
				return result;
			} // UnMountImage ()

		#endregion


		#region Private methods

			/// <summary>
			/// Reports the in-progress condition for the current operation. The averaged
			/// percentage, for example (40 + 80) / 2 = 60, is not passed on.
			/// </summary>
			public void UpdateOperationStatus()
			{
				LoggerHelper.LogMessage( "Updating OperationStatus" );
				List<OperationStatus> opStatusList = BackupImageSets.Instance.GetOperationStatus( this.m_backgroundOperation );
				// The Count check keeps the average below from dividing by zero.
				if ( opStatusList.Count > 0)
				{
					int totalItems = 0;
					int totalPercentDone = 0;
					foreach ( OperationStatus opStatus in opStatusList )
					{
						totalItems++;
						totalPercentDone += opStatus.PercentDone;
					} // foreach ()

					int percentComplete = ( totalPercentDone / totalItems );
					
					if ( m_backgroundOperation == OperationType.Restore )
					{
						Helpers.ReportCdpCondition( CdpCondition.RestoreInProgress, string.Empty );
					}					
					else if(m_backgroundOperation == OperationType.Backup)
					{
						Helpers.ReportCdpCondition( CdpCondition.IncrementInProgress, string.Empty );
					}
					else if(m_backgroundOperation == OperationType.Baseline)
					{
						Helpers.ReportCdpCondition( CdpCondition.BaselineInProgress, string.Empty );
					}
					else if(m_backgroundOperation == OperationType.Rebaseline)
					{
						Helpers.ReportCdpCondition( CdpCondition.RebaselineInProgress, string.Empty );
					}
				} // if ( opStatusList.Count > 0 )
			} // UpdateOperationStatus ()


			/// <summary>
			/// After successful kick-off of the background operation the service should immediately
			/// the caller that the operation is in-progress. Once the client learns that the
			/// operation is in progress it can query for the status at periodic intervals.
			/// </summary>
			private OperationResult PerformBackgroundOperation( OperationType opType, object argument )
			{
				OperationResult result = OperationResult.Unknown;
				
				try
				{
					// 
					// Attempt to protect the code against entering into more than one thread of execution.
					// Only when the code can be protected increment generation operation will be undertaken.
					//
					int originalOne = Interlocked.CompareExchange( ref this.m_syncPoint, 1, 0 );
					if ( originalOne == 0 )
					{
						LoggerHelper.LogMessage( "SyncPoint obtained" );

						this.m_syncPoint = 1;

						// World of multi-threaded programming - this setting indicates to the status update thread 
						// which status to update. It is set only here, so a refused call leaves the running
						// operation's type as it is.
						this.m_backgroundOperation = opType;
						 
						// 
						// All systems are go. Do the Increment generation on a different thread
						//
						this.m_backgroundWorker = new BackgroundWorker();

						switch ( opType )
						{
							case OperationType.Baseline:
							{
								this.m_backgroundWorker.DoWork += new DoWorkEventHandler( worker_Baseline );
								break;
							}

							case OperationType.Rebaseline:
							{
								this.m_backgroundWorker.DoWork += new DoWorkEventHandler( worker_Rebaseline );
								break;
							}

							case OperationType.Backup:
							{
								this.m_backgroundWorker.DoWork += new DoWorkEventHandler( worker_GenerateIncrement );
								break;
							}

							case OperationType.Restore:
							{
								this.m_backgroundWorker.DoWork += new DoWorkEventHandler( worker_RestoreImage );
								break;
							}

							default:
							{
								// Thrown after the sync point was taken and never released, so no
								// later operation or tick can take it again.
								throw new ArgumentException( "Invalid OperationType: " + opType, "opType" );
							} // default
						} // switch ()

						this.m_backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler( worker_Completed );
						this.m_backgroundWorker.RunWorkerAsync( argument );

						//
						// Indicate that the opertion is in progress
						//
						result = OperationResult.InProgress;
					} // if ( originalOne == 0 )
					else
					{
						//
						// Unable to continue with the new operation as the background engine seems
						// be busy.
						//
						result = OperationResult.FailedDueToOperationInProgress;
					
						//
						// Update Status
						//
						if ( opType == OperationType.Backup )
						{
							Helpers.ReportCdpCondition( CdpCondition.IncrementCanceled, "Cannot proceeed with generating increment due to another operation in progress. Please try again in a few minutes." );
						}
						else if ( opType == OperationType.Baseline )
						{
							Helpers.ReportCdpCondition( CdpCondition.BaselineCanceled, "Cannot proceed with generating baseline due to another operation in progress. Please try again in a few minutes." );
						}
						else if ( opType == OperationType.Rebaseline )
						{
							Helpers.ReportCdpCondition( CdpCondition.RebaselineCanceled, "Cannot proceed with baselining due to another operation in progress. Please try again in a few minutes." );
						}
						else if ( opType == OperationType.Restore )
						{
							Helpers.ReportCdpCondition( CdpCondition.RestoreCanceled, "Cannot proceed with restoring due to another operation in progress. Please try again in a few minutes." );
						}
						else
						{
							throw new ArgumentException( "Invalid OperationType: " + opType, "opType" );
						}
					}
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Failed during PerformBackgroundOperation()", ex );
					LoggerHelper.LogException( exception );
					throw exception;
				} // catch ()

				return result;
			} // PerformBackgroundOperation ()


			/// <summary>
			/// Runs whether the work succeeded or not, and always releases the sync point and
			/// clears the operation type.
			/// </summary>
			private void worker_Completed ( object sender, RunWorkerCompletedEventArgs e)
			{
				try
				{
					// A failed baseline or rebaseline shows up in e.Error; the increment and restore
					// workers catch their own exceptions.
					if ( e.Error != null )
					{
						Exception exception = new Exception( "BackgroundWorker failed with an exception", e.Error );
						LoggerHelper.LogException( exception );
					} // if ( e.Error != null )
					else if ( e.Cancelled )
					{
						LoggerHelper.LogMessage( "Operation was canceled" );
					} // else if (e.Cancelled )
					else
					{
						LoggerHelper.LogMessage( "BackgroundWorkder completed" );
						// If the Incremental was generated once Rebaselining task was completed     
						// then enable Increment generation.
						//
						this.SuspendIncrementGeneration = false;
					} // else
				} // try
				finally
				{
					LoggerHelper.LogMessage( "SyncPoint being released" );
					this.m_backgroundOperation = OperationType.Unknown;
					this.m_syncPoint = 0;
				}// finally
			} // worker_Completed ()


			private void worker_GenerateIncrement ( object sender, DoWorkEventArgs e)
			{
				try
				{
					if ( this.IncrementManager == null )
					{
						throw new InvalidOperationException( "IncrementManager is not initialized" );
					} // if ()

					LoggerHelper.LogMessage( "BackgroundWorker begin generating increments" );

					// False is passed through as given; its meaning lies in IncrementManager.
					IncrementManager.GenerateIncrement( false );
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Increment generation failed in BackgroundWorker", ex );
					LoggerHelper.LogException( exception );
				} // catch ()
			} // worker_GenerateIncrement ()


			private void worker_Rebaseline ( object sender, DoWorkEventArgs e )
			{
				try
				{
					if ( this.RebaselineManager == null )
					{
						throw new InvalidOperationException( "RebaselineManager is not initialized" );
					} // if ()

					LoggerHelper.LogMessage( "BackgroundWorker begin rebaselining" );
					this.RebaselineManager.Rebaseline( true );
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Rebaseline failed in BackgroundWorker thread", ex );
					LoggerHelper.LogException( exception );
					// Rethrown, so that neither the completion handler nor the timer path goes on
					// with increments after a failed rebaseline.
					throw exception;
				} // catch ()
			} // worker_Rebaseline ()


			private void worker_Baseline ( object sender, DoWorkEventArgs e )
			{
				try
				{
					if ( this.RebaselineManager == null )
					{
						throw new InvalidOperationException( "RebaselineManager is not initialized" );
					} // if ()

					this.RebaselineManager.Baseline();
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Baseline failed in BackgroundWorker thread", ex );
					LoggerHelper.LogException( exception );
					// Rethrown, so that the completion handler does not enable increments.
					throw exception;
				} // catch ()
			} // worker_Baseline ()


			private void worker_RestoreImage ( object sender, DoWorkEventArgs e)
			{
				LoggerHelper.LogMessage( "BackgroundWorker begin restoring image" );

				try
				{	
					Helpers.ReportCdpCondition( CdpCondition.RestoreInProgress, string.Empty );

					// Expects the argument list built by RestoreImage; any other shape fails here
					// and is reported as RestoreFailed.
					List<object> opParams = e.Argument as List<object>;
					string imageSetName = Convert.ToString( opParams[0] );
					int imageNumber = Convert.ToInt32(opParams[1] );
					KeyValuePair<string, string>[] driveList = opParams[2] as KeyValuePair<string, string>[];

					OperationResult result = BackupImageSets.Instance.RestoreImage( imageSetName, imageNumber, driveList );

					if ( result == OperationResult.Canceled )
					{
						Helpers.ReportCdpCondition( CdpCondition.RestoreCanceled, string.Empty );
					} // if ()
					else if ( result == OperationResult.Success )
					{
						Helpers.ReportCdpCondition( CdpCondition.RestoreCompleted, string.Empty );
					} // if ()
					else
					{
						// Results other than Success or Canceled become exceptions, so they are
						// reported as RestoreFailed.
						throw new InvalidOperationException( "Invalid OperationResult: " + result.ToString() );
					} // else
				} // try
				catch ( Exception ex )
				{
					Exception exception = new Exception( "Restore failed in BackgroundWorker thread", ex );
					LoggerHelper.LogException( exception );
					Helpers.ReportCdpCondition( CdpCondition.RestoreFailed, ex.Message );
				} // catch ()
			} // worker_RestoreImage ()

			private void StartStatusUpdateThread()
			{
				this.m_statusUpdateThread = new Thread( UpdateOperationStatus );
				this.m_statusUpdateThread.Start();
			} // StartStatusUpdateThread ()


			private void StopStatusUpdateThread()
			{
				if ( m_statusUpdateThread != null )
				{
					//
					// Check if the background thread is running. Abort it if so.
					//
					if ( m_statusUpdateThread.IsAlive == true )
					{
						// Thread.Abort raises ThreadAbortException inside the thread wherever it
						// is running.
						m_statusUpdateThread.Abort();
					} // if ()
				} // if ()

				this.m_statusUpdateThread = null;
			} // StopStatusUpdateThread
		#endregion
	} // class ServiceCoordinator
} // TalviVel.Cdp.Service
