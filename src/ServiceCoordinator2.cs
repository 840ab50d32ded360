/*
 * Coordinates a continuous backup service's work: scheduled incremental backups, weekly
 * rebaselines, baselines, restores, mounts and unmounts, each run against the BackupImageSets
 * singleton. A repeating timer drives increments and one weekly timer per configured rebaseline
 * time drives rebaselines, and both hand work to a BackgroundWorker and block until it reports
 * back. Every operation first claims the shared m_syncPoint flag with an atomic compare-exchange,
 * so only one runs at a time, and it records its kind in m_currentOperation. While a backup-style
 * operation runs, a polling thread publishes progress to StatusManager and a second thread waits
 * on a named system event that cancels the operation. When an operation ends, it stops both
 * threads before it clears the operation kind and releases the flag.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Timers;
using System.Threading;

namespace TalviVel.Cdp.Service
{
	/// <summary>
	/// Owns the timers, the background worker and the helper threads, and serialises every
	/// operation through m_syncPoint.
	/// </summary>
	public class ServiceCoordinator2 : IDisposable
	{
		/// <summary>
		/// Weekly period for the rebaseline timers: 7 × 24 × 3600 × 1000 = 604,800,000 ms, which
		/// still fits in an int before widening to long.
		/// </summary>
		private const long WEEKINMILLISECOND = 7 * 24 * 3600 * 1000;
		private const int WIPFAILUREMAXRETRIES = 1;

		#region Fields

		/// <summary>
		/// Fires every configured Interval seconds and raises OnIncrementTimerElapsedRaise;
		/// recreated by each InitializeTimers call.
		/// </summary>
		private System.Timers.Timer m_incrementTimer = null;
		/// <summary>
		/// Kind of operation now holding m_syncPoint, or Unknown when idle; read by the status and
		/// monitoring threads, by CancelOperation and by the busy messages.
		/// </summary>
		private OperationType m_currentOperation = OperationType.Unknown;
		/// <summary>
		/// 0 when idle, 1 while an operation runs; shared by Baseline, Rebaseline,
		/// GenerateIncrement, RestoreImage, MountImage and UnMountImage.
		/// </summary>
		private int m_syncPoint = 0;
		/// <summary>
		/// One timer per configured rebaseline entry, each first due at that entry's next
		/// occurrence and then every week.
		/// </summary>
		private List<System.Threading.Timer> m_baselineTimerList = new List<System.Threading.Timer>();
		/// <summary>
		/// Thread running UpdateOperationStatus for the current operation.
		/// </summary>
		private Thread m_statusUpdateThread = null;

		/// <summary>
		/// Thread running MonitorOFMBkupPendingEvent for the current backup, baseline or
		/// rebaseline.
		/// </summary>
		private Thread m_OFMBkupPendingMonitoringThread = null;

		/// <summary>
		/// Most recent worker; its IsBusy flag is how PerformBackgroundOperation and
		/// CancelOperation tell whether work is running.
		/// </summary>
		private BackgroundWorker m_BackgroundWorker = null;
		private bool disposed;
		/// <summary>
		/// Set after a reduced-set condition has been reported with notification, so repeats are
		/// reported quietly until another condition clears it.
		/// </summary>
		private bool notifiedSetIsReduced = false;
		/// <summary>
		/// Signalled to end the monitoring thread's wait without cancelling anything.
		/// </summary>
		private AutoResetEvent waitHandleStopOFMBkupMonitoring = null;
		/// <summary>
		/// Handle to the system-wide event named "OFMBkupPending"; opened once and kept for later
		/// operations.
		/// </summary>
		private EventWaitHandle waitHandlerOFMBkupPending = null;

		#endregion

		#region Timer methods

		/// <summary>
		/// Rebuilds all timers from a freshly loaded configuration, so it can be called again after
		/// the schedule changes.
		/// </summary>
		public void InitializeTimers()
		{
			// Releases the previous timers first so repeated calls do not leave several timers
			// firing for the same schedule.
			DisposeTimers();

			CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();

			// Interval is in seconds; for example 900 gives a 900,000 ms period.
			m_incrementTimer = new System.Timers.Timer(cdpImageConfiguration.Interval * 1000);
			m_incrementTimer.Elapsed += OnIncrementTimerElapsedRaise;
			m_incrementTimer.Start();


			TimerCallback tcb = OnBaselineTimerElapsedRaised;

			foreach (CdpRebaseline cr in cdpImageConfiguration.RebaselineTimes)
			{
				long initialDueTimeMiliSeconds = CalculateDueTime(cr);

				// No state object is passed; the callback looks up the service status itself when
				// it fires.
				System.Threading.Timer baselineTimer = new System.Threading.Timer(tcb, null, initialDueTimeMiliSeconds, WEEKINMILLISECOND);
				m_baselineTimerList.Add(baselineTimer);
			}

			// The timers are live again, so the next Dispose releases them.
			disposed = false;
		}

		/// <summary>
		/// Stops and releases the increment timer and every baseline timer, leaving the list empty.
		/// </summary>
		private void DisposeTimers()
		{
			// The increment timer is released only while it is enabled; a stopped timer keeps its
			// reference until the next replacement.
			if (m_incrementTimer != null && m_incrementTimer.Enabled)
			{
				m_incrementTimer.Stop();
				m_incrementTimer.Dispose();
				m_incrementTimer = null;
			}

			foreach (System.Threading.Timer timer in m_baselineTimerList)
			{
				timer.Dispose();
			}

			// Clearing the list keeps the next InitializeTimers from disposing the same timers
			// again.
			m_baselineTimerList.Clear();
		}

		/// <summary>
		/// Returns milliseconds from now until the next weekday and time of the given entry. For
		/// example, at Monday 10:00 with an entry for Wednesday 02:00, numberOfDays is 3 − 1 = 2
		/// and the time span is −8 h, giving 172,800 − 28,800 = 144,000 s, or 40 hours. An entry
		/// for Monday 09:00 gives 7 days − 1 h = 167 hours.
		/// </summary>
		private long CalculateDueTime(CdpRebaseline rebaselineTime)
		{
			int numberOfDays = 0;

			if (rebaselineTime.DayOfWeek == DateTime.Now.DayOfWeek)
			{
				if (rebaselineTime.TimeOfDay.TimeOfDay <= DateTime.Now.TimeOfDay)
				{
					// if the day of week matches to today but the time has already passed
					// then schedule it for the next week (7 days)
					numberOfDays = 7;
				}
			}
			else
			{
				// If not today, then start with the next occurance
				numberOfDays = (int)rebaselineTime.DayOfWeek - (int)DateTime.Now.DayOfWeek;
				
				// Wraps backward weekdays into the next week: at Friday (5), an entry for Monday
				// (1) gives 1 − 5 = −4, plus 7 = 3 days.
				if (numberOfDays < 0)
				{
					numberOfDays += 7;
				}
			}

			// This span is negative when the entry's time of day is earlier than now; the day
			// count above already allows for that, so the sum lands on the right instant.
			TimeSpan dayTimeSpan = rebaselineTime.TimeOfDay.TimeOfDay - DateTime.Now.TimeOfDay;
			// Fractional seconds are cut by the cast before the value is scaled to milliseconds.
			return (long)(numberOfDays * 24 * 60 * 60 + dayTimeSpan.TotalSeconds) * 1000;
		}

		#endregion

		#region Timer event handlers

		/// <summary>
		/// Runs on a thread-pool thread each week per entry and keeps trying a rebaseline while the
		/// service is Pending or Running. The inner loop repeats on WIPFailure until the service
		/// stops, and the outer loop repeats, one second apart, while another operation holds the
		/// worker or the sync flag. Any other result, including InProgress from a rebaseline
		/// already under way, ends the handler.
		/// </summary>
		private void OnBaselineTimerElapsedRaised(object stateInfo)
		{
			CdpServiceStatus cdpServiceStatus = StatusManager.Instance.Status;

			//Check if CDP can do baseline. 
			//When CDP is in Pending or Running state, CDP is already running and can do other operation (baseline, increment, mount, restore).

			//Only perform baseline if it is in in these states
			if (cdpServiceStatus.CdpServiceState == CdpServiceState.Pending ||
				cdpServiceStatus.CdpServiceState == CdpServiceState.Running)
			{
				// Starting at this value makes the outer loop run at least once.
				OperationResult opResult = OperationResult.FailedDueToOperationInProgress;

				while (opResult == OperationResult.FailedDueToOperationInProgress)
				{
					opResult = OperationResult.WIPFailure;
					int retries = 0; 
					// Loaded again on each outer pass, so a changed retry threshold applies to the
					// next pass.
					PerformanceConfiguration performanceConfiguration = PerformanceConfiguration.Load();

					while (opResult == OperationResult.WIPFailure)
					{
						// Passing a wait handle makes PerformBackgroundOperation block until the
						// rebaseline finishes and return its real result instead of InProgress.
						using (AutoResetEvent waitHandle = new AutoResetEvent(false))
						{
							opResult = PerformBackgroundOperation(OperationType.Rebaseline, null, waitHandle);
						}

						//If retry fails due to WIP Failure, we report the condition
						if (opResult == OperationResult.WIPFailure)
						{
							retries++;
							// Equality rather than "at least" means the condition is reported once
							// per pass, when the retry count first reaches the configured
							// threshold.
							if (retries == performanceConfiguration.WriteInactivityRetry)
							{
								String message =
									"CDP Agent will continue to retry the shadow copy acquisition and generate a Recovery Point. If your system was not busy when this problem occurred or if the problem persists, please contact Technical Support for further assistance.";
								Helpers.ReportCdpCondition(CdpCondition.WIPFailureDuringBaseline, message);
							}
							LoggerHelper.LogMessage(string.Format("Retry #{0} due to WIP Failure", retries));
							//If throttling is on, throttling may not be effective if the bkppending event is issued 
							//during the increment.
							//For example,  when the first error occurs as increment starts
							//we may be stuck with the lock unless we actively check the state.
							//We have to forcibly interrupt the retry loop by checking the status.
							if (StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Stopped)
								break;
						}
					}

					//Loop again until we successfully perform the increment
					//It means that there was a current increment in progress
					//so we have to wait again.
					Thread.Sleep(1000);

				}
			}
		}

		/// <summary>
		/// Runs on each increment timer tick and only while the service is Running. An overlapping
		/// tick finds the worker busy and gets FailedDueToOperationInProgress, which ends its retry
		/// loop at once.
		/// </summary>
		private void OnIncrementTimerElapsedRaise(object sender, ElapsedEventArgs e)
		{
			OperationResult opResult = OperationResult.Unknown;

			CdpServiceStatus cdpServiceStatus = StatusManager.Instance.Status;

			//Only perform increment if it is in Running state
			if (cdpServiceStatus.CdpServiceState == CdpServiceState.Running)
			{
				// Retries WIP failures until a different result comes back or the service leaves
				// Running.
				opResult = GenerateIncrementWithWIPRetries(IncrementGenerationMode.Auto);

				//check if last increment ran longer than the interval
				if (opResult == OperationResult.Completed)
				{
					CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();
					InterationInfo lastIncrement = BackupImageSets.Instance.LastIncrement;

					// Compares how long the last increment took with the interval: with a 900 s
					// interval, an increment created at 10:00:00 and ended at 10:16:00 took 960 s,
					// so a catch-up increment is generated.
					if ((lastIncrement.EndDateTime - lastIncrement.CreatedDateTime).TotalSeconds > cdpImageConfiguration.Interval)
					{
						// This catch-up runs on the timer thread directly, not through the
						// background worker, and takes no WIP retries.
						opResult = GenerateIncrement(IncrementGenerationMode.Auto);

						// A canceled or failed emergency increment keeps its own report.
						if (opResult == OperationResult.Completed)
							Helpers.ReportCdpCondition(CdpCondition.IncrementRanTooLong, "An emergency increment was generated due to a missed schedule increment. Please re-configure CDP to prevent further issues.");
					}
				}
			}
		}

		/// <summary>
		/// Runs automatic or manual increments through the background worker and blocks for each
		/// result. It returns the first result other than WIPFailure, or WIPFailure if the service
		/// leaves Running between attempts. If the service is not Running on entry, it makes no
		/// attempt and returns WIPFailure.
		/// </summary>
		private OperationResult GenerateIncrementWithWIPRetries(IncrementGenerationMode mode)
		{
			OperationResult opResult = OperationResult.WIPFailure;

			int retries = 0;

			PerformanceConfiguration performanceConfiguration = PerformanceConfiguration.Load();

			while (opResult == OperationResult.WIPFailure && StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Running)
			{
				using (AutoResetEvent waitHandle = new AutoResetEvent(false))
				{
					// The mode is boxed as the worker argument and unboxed by
					// backgroundWorker_DoGenerateIncrement.
					opResult = PerformBackgroundOperation(OperationType.Backup, mode, waitHandle);
				}

				//If retry fails due to WIP Failure, we report the condition
				if (opResult == OperationResult.WIPFailure)
				{
					retries++;
					if (retries == performanceConfiguration.WriteInactivityRetry)
					{
						String message =
							"CDP Agent will continue to retry the shadow copy acquisition and generate a Recovery Point. If your system was not busy when this problem occurred or if the problem persists, please contact Technical Support for further assistance.";
						Helpers.ReportCdpCondition(CdpCondition.WIPFailureDuringIncrement, message);
					}
					LoggerHelper.LogMessage(string.Format("Retry #{0} due to WIP Failure", retries));
				}
			}

			return opResult;
		}

		/// <summary>
		/// Schedule check based on the last increment's time instead of separate timers: when
		/// Pending, rebaselines once a rebaseline time has passed today; when Running, rebaselines
		/// if a rebaseline time falls between the last and the next increment, or else generates an
		/// increment once it is due. All work runs synchronously on the calling thread.
		/// </summary>
		private void OnTimerElapsedRaised(object sender, ElapsedEventArgs e)
		{
			OperationResult opResult = OperationResult.Unknown;

			CdpServiceStatus cdpServiceStatus = StatusManager.Instance.Status;

			if (cdpServiceStatus.CdpServiceState == CdpServiceState.Pending)
			{
				//check if it is time to do baseline and time to backup
				if (IsTimeToBaseline())
				{
					// A Pending service with no baseline yet also goes through Rebaseline, which
					// creates the new set.
					opResult = Rebaseline();
				}
			}
			else if (cdpServiceStatus.CdpServiceState == CdpServiceState.Running)
			{
				//check if it is time to do rebaseline and time to backup
				if (IsTimeToRebaseline())
				{
					//Perform Rebaseline
					opResult = Rebaseline();
				}
				else if (IsTimeToGenerateIncrement())
				{
					//Perform Increment Now
					opResult = GenerateIncrement(IncrementGenerationMode.Auto);

					//check the result
					if (opResult == OperationResult.Completed)
					{
						//check if last increment ran longer than the interval
						CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();
						InterationInfo lastIncrement = BackupImageSets.Instance.LastIncrement;

						if ((lastIncrement.EndDateTime - lastIncrement.CreatedDateTime).TotalSeconds > cdpImageConfiguration.Interval)
						{
							//generate an increment now
							opResult = GenerateIncrement(IncrementGenerationMode.Auto);

							if (opResult == OperationResult.Completed)
								Helpers.ReportCdpCondition(CdpCondition.IncrementRanTooLong, "An emergency increment was generated due to a missed schedule increment. Please re-configure CDP to prevent further issues.");
						}
					}
				}
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Runs one operation on a new BackgroundWorker. It refuses with
		/// FailedDueToOperationInProgress while the previous worker is busy. With a wait handle it
		/// blocks until the completion handler stores the outcome in the captured opResult and
		/// signals; without one it returns InProgress at once, and the outcome is only logged.
		/// </summary>
		public OperationResult PerformBackgroundOperation(OperationType opType, object argument, AutoResetEvent waitHandle)
		{
			OperationResult opResult = OperationResult.Unknown;

			// Only the worker's busy state is checked here; the operation methods still contend
			// for m_syncPoint once they run.
			if (m_BackgroundWorker != null && m_BackgroundWorker.IsBusy)
			{
				return OperationResult.FailedDueToOperationInProgress;
			}

			// A fresh worker per call avoids stacking DoWork handlers from earlier operations on
			// one instance.
			m_BackgroundWorker = new BackgroundWorker();

			switch (opType)
			{
				case OperationType.Baseline:
					m_BackgroundWorker.DoWork += backgroundWorker_DoBaseline;
					break;

				case OperationType.Rebaseline:
					m_BackgroundWorker.DoWork += backgroundWorker_DoRebaseline;
					break;

				case OperationType.Backup:
					m_BackgroundWorker.DoWork += backgroundWorker_DoGenerateIncrement;
					break;

				case OperationType.Restore:
					m_BackgroundWorker.DoWork += backgroundWorker_DoRestoreImage;
					break;
				case OperationType.Mount:
					m_BackgroundWorker.DoWork += backgroundWorker_DoMountImage;
					break;
				// UnMount and Unknown have no case here and throw; UnMountImage is called directly
				// instead.
				default:
					throw new ArgumentOutOfRangeException("opType", "Unknown OperationType value");
			}

			// Maps the worker outcome to a result: an exception becomes Failed, a cancellation
			// becomes Canceled, and otherwise the operation's own OperationResult is used.
			m_BackgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
			{
				if (e.Error != null)
				{
					LoggerHelper.LogException(new Exception("BackgroundWorker failed with an exception", e.Error));
					opResult = OperationResult.Failed;
				}
				else if (e.Cancelled)
				{
					LoggerHelper.LogMessage("Operation was canceled");
					opResult = OperationResult.Canceled;
				}
				else
				{
					LoggerHelper.LogMessage("BackgroundWorkder completed: " + ((OperationResult)e.Result).ToString());
					opResult = (OperationResult)e.Result;
				}

				if (waitHandle != null)
				{
					waitHandle.Set();
				}
			};

			m_BackgroundWorker.RunWorkerAsync(argument);

			if (waitHandle != null)
			{
				// opResult is safe to read after WaitOne because the completion handler assigns it
				// before it sets the handle.
				waitHandle.WaitOne();
				return opResult;
			}

			return OperationResult.InProgress;
		}

		/// <summary>
		/// Fire-and-forget form: always returns InProgress or FailedDueToOperationInProgress, never
		/// the operation's outcome.
		/// </summary>
		public OperationResult PerformBackgroundOperation(OperationType opType, object argument)
		{
			return PerformBackgroundOperation(opType, argument, null);
		}

		/// <summary>
		/// Does nothing when no operation is running.
		/// </summary>
		public void CancelOperation()
		{
			if (m_currentOperation != OperationType.Unknown)
			{
				CancelOperation(m_currentOperation);
			}
		}

		/// <summary>
		/// Asks BackupImageSets to cancel, then polls the worker once a second until it finishes.
		/// Any exception ends the method silently, including the one raised when no worker has been
		/// created yet.
		/// </summary>
		public void CancelOperation(OperationType opType)
		{
			try
			{
				BackupImageSets.Instance.CancelOperation(opType);

				while (m_BackgroundWorker.IsBusy)
				{
					Thread.Sleep(1000);
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion

		#region BackgroundWorker methods

		/// <summary>
		/// Expects a list of set name, image number, source and target, in that order, each
		/// converted from object.
		/// </summary>
		private void backgroundWorker_DoMountImage(object sender, DoWorkEventArgs e)
		{
			List<object> argument = (List<object>)e.Argument;

			string imageSetName = Convert.ToString(argument[0]);
			int imageNumber = Convert.ToInt32(argument[1]);
			string source = Convert.ToString(argument[2]);
			string target = Convert.ToString(argument[3]);

			e.Result = MountImage(imageSetName, imageNumber, source, target);
		}

		/// <summary>
		/// Expects a list of set name, image number and an array of drive pairs, in that order.
		/// </summary>
		private void backgroundWorker_DoRestoreImage(object sender, DoWorkEventArgs e)
		{
			List<object> argument = (List<object>)e.Argument;

			string imageSetName = Convert.ToString(argument[0]);
			int imageNumber = Convert.ToInt32(argument[1]);
			KeyValuePair<string, string>[] driveList = (KeyValuePair<string, string>[])argument[2];

			e.Result = RestoreImage(imageSetName, imageNumber, driveList);
		}

		/// <summary>
		/// No argument means a manual request; the timer path always passes a mode.
		/// </summary>
		private void backgroundWorker_DoGenerateIncrement(object sender, DoWorkEventArgs e)
		{
			if (e.Argument != null)
			{
				e.Result = GenerateIncrement((IncrementGenerationMode)e.Argument);
			}
			else
			{
				e.Result = GenerateIncrement(IncrementGenerationMode.Manual);
			}
		}

		/// <summary>
		/// The result travels through e.Result to the completion handler in
		/// PerformBackgroundOperation.
		/// </summary>
		private void backgroundWorker_DoRebaseline(object sender, DoWorkEventArgs e)
		{
			e.Result = Rebaseline();
		}

		private void backgroundWorker_DoBaseline(object sender, DoWorkEventArgs e)
		{
			e.Result = Baseline();
		}
		#endregion

		#region Status Update thread

		/// <summary>
		/// A new thread is created for each operation; it exits by itself once m_currentOperation
		/// returns to Unknown.
		/// </summary>
		private void StartStatusUpdateThread()
		{
			m_statusUpdateThread = new Thread(UpdateOperationStatus);
			m_statusUpdateThread.Start();
		}

		/// <summary>
		/// Aborts the thread if it is still polling; it is not joined.
		/// </summary>
		private void StopStatusUpdateThread()
		{
			if (m_statusUpdateThread != null && m_statusUpdateThread.IsAlive)
			{
				m_statusUpdateThread.Abort();
			}
			m_statusUpdateThread = null;
		}

		/// <summary>
		/// Polls BackupImageSets every 2 seconds for the current operation's status and publishes
		/// it through StatusManager. It also applies the configured disk-access priority once the
		/// operation reports any status. Stage checks look only at the first entry, while a restore
		/// merges every entry by device path.
		/// </summary>
		private void UpdateOperationStatus()
		{
			bool newPriorityApplied = false;
			PerformanceConfiguration performanceConfiguration = PerformanceConfiguration.Load();

			// Checked once per pass, so after the operation ends the thread may publish one more
			// status before it exits.
			while (m_currentOperation != OperationType.Unknown)
			{
				List<OperationStatus> statusList = BackupImageSets.Instance.GetOperationStatus(this.m_currentOperation);

				if (statusList.Count > 0)
				{
					// Tried on every pass until SetOperationPriority returns true; a thrown error
					// is logged and retried on the next pass.
					if (!newPriorityApplied)
					{
						try
						{
							newPriorityApplied = BackupImageSets.Instance.SetOperationPriority(Convert.ToInt32(performanceConfiguration.DiskAccessPriority));
						}
						catch (Exception e)
						{
							LoggerHelper.LogException(e);
							//Supress any errors. If we cannot set the priority, then just continue the operation.
						}
					}

					bool found;
					int i;
					switch (m_currentOperation)
					{
						case OperationType.Backup:
							StatusManager.Instance.Status.IncrmentGenerationStatusList = statusList;
							if (statusList[0].Stage == (int)OperationStatusStage.OFMWait)
							{
								Helpers.ReportCdpCondition(CdpCondition.WaitingForOFM, string.Empty);
							}
							else if (statusList[0].Stage == (int)OperationStatusStage.WIPWait)
							{
								// Waiting cancels differently per operation: an increment is
								// cancelled by pausing, a baseline or rebaseline by stopping the
								// service.
								Helpers.ReportCdpCondition(CdpCondition.WaitingForWIP, "To cancel the waiting process, you must Pause CDP.");
							}
							else
							{
								Helpers.ReportCdpCondition(CdpCondition.IncrementInProgress, string.Empty);
							}
							break;

						case OperationType.Baseline:
							StatusManager.Instance.Status.IncrmentGenerationStatusList = statusList;

							if (statusList[0].Stage == (int)OperationStatusStage.OFMWait)
							{
								Helpers.ReportCdpCondition(CdpCondition.WaitingForOFM, string.Empty);
							}
							else if (statusList[0].Stage == (int)OperationStatusStage.WIPWait)
							{
								Helpers.ReportCdpCondition(CdpCondition.WaitingForWIP, "To cancel the waiting process, you must Stop CDP.");
							}
							else
							{
								Helpers.ReportCdpCondition(CdpCondition.BaselineInProgress, string.Empty);
							}
							break;

						case OperationType.Rebaseline:
							StatusManager.Instance.Status.IncrmentGenerationStatusList = statusList;
							if (statusList[0].Stage == (int)OperationStatusStage.OFMWait)
							{
								Helpers.ReportCdpCondition(CdpCondition.WaitingForOFM, string.Empty);
							}
							else if (statusList[0].Stage == (int)OperationStatusStage.WIPWait)
							{
								Helpers.ReportCdpCondition(CdpCondition.WaitingForWIP, "To cancel the waiting process, you must Stop CDP.");
							}
							else
							{
								Helpers.ReportCdpCondition(CdpCondition.RebaselineInProgress, string.Empty);
							}

							break;

						case OperationType.Restore:
							// Matches device paths without regard to case: an entry for "d:"
							// replaces a listed "D:" entry in place, and a new device is appended,
							// so the list keeps one entry per device.
							foreach (OperationStatus os in statusList)
							{
								found = false;
								i = 0;
								for (i = 0; i < StatusManager.Instance.Status.RestoreStatusList.Count; i++)
								{
									if (string.Compare(StatusManager.Instance.Status.RestoreStatusList[i].DevicePath, os.DevicePath, true) == 0)
									{
										found = true;
										break;
									}
								}

								if (found)
								{
									StatusManager.Instance.Status.RestoreStatusList[i] = os;
								}
								else
								{
									StatusManager.Instance.Status.RestoreStatusList.Add(os);
								}
							}

							break;
						case OperationType.Mount:
							// Only the first status entry is kept for a mount.
							StatusManager.Instance.Status.MountStatus = statusList[0];
							break;
					}
				}

				Thread.Sleep(2000);
			}
		}

		#endregion

		#region Monitoring OFMBkupPending Event thread

		/// <summary>
		/// Starts a monitoring thread for the current operation; m_currentOperation must be set
		/// before this call because the thread reads it once at start.
		/// </summary>
		private void StartMonitoringOFMBkupPending()
		{
			m_OFMBkupPendingMonitoringThread = new Thread(MonitorOFMBkupPendingEvent);
			LoggerHelper.LogMessage("Start monitoring OFMBkupPendingEvent");
			if (waitHandleStopOFMBkupMonitoring == null)
				waitHandleStopOFMBkupMonitoring = new AutoResetEvent(false);
			// Clears any signal left from the previous stop, so the new wait does not end at once.
			waitHandleStopOFMBkupMonitoring.Reset();
			m_OFMBkupPendingMonitoringThread.Start();
		}

		/// <summary>
		/// Signals the thread to stop waiting only if it is still alive, and does not wait for it
		/// to exit.
		/// </summary>
		private void StopMonitoringOFMBkupPending()
		{
			if ((m_OFMBkupPendingMonitoringThread != null) && (m_OFMBkupPendingMonitoringThread.IsAlive))
			{
				waitHandleStopOFMBkupMonitoring.Set();
				LoggerHelper.LogMessage("Stop monitoring OFMBkupPendingEvent");
			}
			m_OFMBkupPendingMonitoringThread = null;
		}

		/// <summary>
		/// For backups, baselines and rebaselines only, waits until either the named system event
		/// or the stop handle is signalled. The system event cancels the operation that was current
		/// when the thread started and reports the cancellation; the stop handle just ends the
		/// wait.
		/// </summary>
		private void MonitorOFMBkupPendingEvent()
		{
			// Read once: the operation may finish and reset the field while this thread waits.
			OperationType currentOperation = m_currentOperation;
			if (currentOperation == OperationType.Backup
				|| currentOperation == OperationType.Baseline
				|| currentOperation == OperationType.Rebaseline)
			{
				// Opening by name lets another process signal the same event; the handle is kept
				// for later operations.
				if (waitHandlerOFMBkupPending == null)
					waitHandlerOFMBkupPending =
						new EventWaitHandle(false, EventResetMode.AutoReset, "OFMBkupPending");

				WaitHandle[] waitHandles = new WaitHandle[] { waitHandlerOFMBkupPending, waitHandleStopOFMBkupMonitoring };
				// WaitAny returns the index of the signalled handle: 0 for the system event, 1 for
				// the stop handle.
				if (WaitHandle.WaitAny(waitHandles) == 0)
				{
					LoggerHelper.LogMessage("OFMBkupPending event raised. Canceling the current operation");
					BackupImageSets.Instance.CancelOperation(currentOperation);
					// Baselines and rebaselines are both reported as a cancelled rebaseline.
					if (currentOperation == OperationType.Backup)
						Helpers.ReportCdpCondition(CdpCondition.IncrementCanceled, "OFM Backup is in progress");
					else
						Helpers.ReportCdpCondition(CdpCondition.RebaselineCanceled, "OFM Backup is in progress");
				}
				else
					LoggerHelper.LogMessage("Stopping monitoring OFMBkupPending");
			}
		}

		#endregion

		#region Operations
		/// <summary>
		/// Creates the first backup of the current set: it checks that the protected drives are
		/// available, prepares the sets and generates the first increment. Canceled results are not
		/// reported here; the monitoring thread reports them.
		/// </summary>
		public OperationResult Baseline()
		{
			OperationResult opResult = OperationResult.Unknown;
			// The compare-exchange claims the flag atomically; a non-zero old value means another
			// operation already holds it.
			int oldValue = Interlocked.CompareExchange(ref m_syncPoint, 1, 0);

			//Only one process can do Baseline or Rebaseline at one time
			if (oldValue == 0)
			{
				m_syncPoint = 1;
				try
				{
					// Set before the helper threads start, since both read it to decide what to
					// poll or watch.
					m_currentOperation = OperationType.Baseline;

					StartStatusUpdateThread();

					StartMonitoringOFMBkupPending();

					CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();
					if (!cdpImageConfiguration.ProtectedDrivesAvailable)
					{
						Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration,
							"One or more protected drives are not available");
						// Returning inside the try still runs the finally block, which stops the
						// threads and releases the flag.
						return OperationResult.Failed;
					}

					BackupImageSets.Instance.Prepare();

					opResult = BackupImageSets.Instance.GenerateIncrement();

					if (opResult != OperationResult.Canceled)
					{
						if (opResult == OperationResult.Completed)
						{
							Helpers.ReportCdpCondition(CdpCondition.BaselineCompleted, string.Empty);
							BackupImageSets.Instance.ImageConfig.SetNextBaselineTime();
							BackupImageSets.Instance.ImageConfig.Save();
						}
						else
							if (opResult == OperationResult.UnsupportedOFMVersion)
							{
								Helpers.ReportCdpCondition(CdpCondition.UnsupportedOFMVersion, string.Empty);
							}
							else
								if (opResult == OperationResult.NotEnoughSpaceInPool)
								{
									Helpers.ReportCdpCondition(CdpCondition.NotEnoughSpaceInPool, string.Empty);
								}
								else
								{
									// Any other result, including WIPFailure, is logged as
									// unexpected and not reported.
									LoggerHelper.LogException(new Exception("Invalid OperationResult: " + opResult.ToString()));
								}
					}
				}
				catch (Exception e)
				{
					opResult = OperationResult.Failed;
					Helpers.ReportCdpCondition(CdpCondition.BaselineFailed, e.Message);
					if (BackupImageSets.Instance.CurrentImageSet != null)
					{
						if (!BackupImageSets.Instance.CurrentImageSet.Enabled)
						{
							Helpers.ReportCdpCondition(CdpCondition.CdpStopped, "Current ImageSet is disabled due to an error.");
						}
					}
					// Re-evaluates the set after the failure so conditions such as an unavailable
					// or unusable set are also reported.
					IsInValidState(BackupImageSets.Instance);
				}
				finally
				{
					// The flag is released last, after the threads are stopped and the operation
					// kind is cleared, so no new operation starts while they are still being
					// stopped.
					StopStatusUpdateThread();
					StopMonitoringOFMBkupPending();
					m_currentOperation = OperationType.Unknown;
					m_syncPoint = 0;
				}
			}
			else
			{
				//report an error that the current process is doing something
				opResult = OperationResult.FailedDueToOperationInProgress;
				// The message names the running operation, for example "Backup in progress".
				Helpers.ReportCdpCondition(CdpCondition.BaselineCanceled, string.Format("{0} in progress", m_currentOperation));
			}

			return opResult;
		}

		/// <summary>
		/// Starts a new image set and generates its first increment, after checking the protected
		/// drives and the backup drive and making sure no image is mounted. While another
		/// rebaseline runs it returns InProgress without a report; the weekly handler then stops
		/// retrying.
		/// </summary>
		public OperationResult Rebaseline()
		{
			OperationResult opResult = OperationResult.Unknown;

			int oldValue = Interlocked.CompareExchange(ref m_syncPoint, 1, 0);

			//Only one process can do Increment or Rebaseline at a time
			if (oldValue == 0)
			{
				m_syncPoint = 1;
				try
				{
					m_currentOperation = OperationType.Rebaseline;

					StartStatusUpdateThread();

					StartMonitoringOFMBkupPending();


					CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();
					if (!cdpImageConfiguration.ProtectedDrivesAvailable)
					{
						Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration,
							"One or more protected drives are not available");
						return OperationResult.Failed;
					}
					if (!cdpImageConfiguration.BackupDriveAvailable)
					{
						Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration,
							"Backup drive is not available");
						return OperationResult.Failed;

					}
					// Any mounted image blocks a rebaseline.
					if (BackupImageSets.Instance.MountedDrives.Count > 0)
					{
						Helpers.ReportCdpCondition(CdpCondition.IncrementMounted, string.Empty);
						return OperationResult.Failed;
					}

					BackupImageSets.Instance.Rebaseline();

					opResult = BackupImageSets.Instance.GenerateIncrement();

					if (opResult != OperationResult.Canceled)
					{
						if (opResult == OperationResult.Completed)
						{
							Helpers.ReportCdpCondition(CdpCondition.RebaselineCompleted, string.Empty);
							BackupImageSets.Instance.ImageConfig.SetNextBaselineTime();
							BackupImageSets.Instance.ImageConfig.Save();
						}
						else
							if (opResult == OperationResult.WIPFailure)
							{
								// Unlike Baseline, a WIP failure here is reported, even without a
								// message.
								Helpers.ReportCdpCondition(CdpCondition.WIPFailureDuringBaseline, string.Empty);
							}
							else
								if (opResult == OperationResult.UnsupportedOFMVersion)
								{
									Helpers.ReportCdpCondition(CdpCondition.UnsupportedOFMVersion, string.Empty);
								}
								else
									if (opResult == OperationResult.NotEnoughSpaceInPool)
									{
										Helpers.ReportCdpCondition(CdpCondition.NotEnoughSpaceInPool, string.Empty);
									}
									else
									{
										LoggerHelper.LogException(new Exception("Invalid OperationResult: " + opResult.ToString()));
									}
					}
				}
				catch (Exception e)
				{
					opResult = OperationResult.Failed;
					Helpers.ReportCdpCondition(CdpCondition.RebaselineFailed, e.Message);
					if (BackupImageSets.Instance.CurrentImageSet != null)
					{
						if (!BackupImageSets.Instance.CurrentImageSet.Enabled)
						{
							Helpers.ReportCdpCondition(CdpCondition.CdpStopped, "Current ImageSet is disabled due to an error.");
						}
						// In this method the set is re-evaluated only when a current set exists.
						IsInValidState(BackupImageSets.Instance);
					}
				}
				finally
				{
					StopStatusUpdateThread();
					StopMonitoringOFMBkupPending();
					m_currentOperation = OperationType.Unknown;
					m_syncPoint = 0;
				}
			}
			else if (m_currentOperation == OperationType.Rebaseline)
			{
				//If this already in Rebaseline, then it returns InProgress right away.
				opResult = OperationResult.InProgress;
			}
			else
			{
				//report an error that the current process is doing something
				opResult = OperationResult.FailedDueToOperationInProgress;
				Helpers.ReportCdpCondition(CdpCondition.RebaselineCanceled, string.Format("{0} in progress", m_currentOperation));
			}

			return opResult;
		}

		/// <summary>
		/// Generates one increment if IsInValidState accepts the current set; otherwise it returns
		/// Unknown without generating anything. WIP failures are reported only for manual requests,
		/// since automatic requests are retried by the caller. While another increment runs it
		/// returns InProgress, and it postpones when any other operation holds the flag.
		/// </summary>
		public OperationResult GenerateIncrement(IncrementGenerationMode mode)
		{
			OperationResult opResult = OperationResult.Unknown;

			int oldValue = Interlocked.CompareExchange(ref m_syncPoint, 1, 0);

			//Only one process can do Increment or Rebaseline at a time
			if (oldValue == 0)
			{
				m_syncPoint = 1;
				try
				{
					m_currentOperation = OperationType.Backup;

					StartStatusUpdateThread();

					StartMonitoringOFMBkupPending();

					if (IsInValidState(BackupImageSets.Instance))
					{
						opResult = BackupImageSets.Instance.GenerateIncrement();

						if (opResult != OperationResult.Canceled)
						{
							if (opResult == OperationResult.Completed)
							{
								Helpers.ReportCdpCondition(CdpCondition.IncrementCompleted, string.Empty);
							}
							else if (opResult == OperationResult.WIPFailure)
							{
								//Automatic generation should not report any error to the application, automatically do retries
								if (mode == IncrementGenerationMode.Manual)
								{
									string message =
										"Please try again when the system is less busy. If the problem persists, please contact Technical Support for further assistance.";
									Helpers.ReportCdpCondition(CdpCondition.WIPFailureDuringIncrement, message);
								}
							}
							else if (opResult == OperationResult.UnsupportedOFMVersion)
							{
								Helpers.ReportCdpCondition(CdpCondition.UnsupportedOFMVersion, string.Empty);
							}
							else if (opResult == OperationResult.NotEnoughSpaceInPool)
							{
								Helpers.ReportCdpCondition(CdpCondition.NotEnoughSpaceInPool, string.Empty);
							}
							else
							{
								LoggerHelper.LogException(new Exception("Invalid OperationResult: " + opResult.ToString()));
							}
						}
					}
				}
				catch (Exception e)
				{
					// An exception from the increment call leaves opResult at Unknown, and the
					// failure is reported by mode.
					if (mode == IncrementGenerationMode.Auto)
					{
						Helpers.ReportCdpCondition(CdpCondition.AutoIncrementFailed, e.Message);
					}
					else
					{
						Helpers.ReportCdpCondition(CdpCondition.ManualIncrementFailed, e.Message);
					}
				}
				finally
				{
					StopStatusUpdateThread();
					StopMonitoringOFMBkupPending();
					m_currentOperation = OperationType.Unknown;
					m_syncPoint = 0;
					// Runs after the flag is released, so set conditions are re-reported after
					// every attempt, including failed ones.
					IsInValidState(BackupImageSets.Instance);
				}
			}
			else if (m_currentOperation == OperationType.Backup)
			{
				opResult = OperationResult.InProgress;
			}
			else
			{
				//report an error that the current process is doing something
				opResult = OperationResult.FailedDueToOperationInProgress;
				Helpers.ReportCdpCondition(CdpCondition.IncrementPostponed, string.Format("{0} in progress", m_currentOperation));
			}


			return opResult;
		}

		/// <summary>
		/// Restores drives from one image of the named set. A restore gets a status thread but no
		/// monitoring thread, so the system event does not cancel it. An exception leaves the
		/// result at Unknown.
		/// </summary>
		public OperationResult RestoreImage(string imageSetName, int imageNumber, KeyValuePair<string, string>[] driveList)
		{
			OperationResult opResult = OperationResult.Unknown;
			int oldValue = Interlocked.CompareExchange(ref m_syncPoint, 1, 0);

			//Only one process can do Increment or Rebaseline at a time
			if (oldValue == 0)
			{
				m_syncPoint = 1;
				try
				{
					m_currentOperation = OperationType.Restore;

					// Cleared before the status thread starts, so the merge in
					// UpdateOperationStatus begins from an empty list.
					lock (StatusManager.Instance)
					{
						StatusManager.Instance.Status.RestoreStatusList.Clear();
					}

					Helpers.ReportCdpCondition(CdpCondition.RestoreInProgress, string.Empty);

					StartStatusUpdateThread();

					opResult = BackupImageSets.Instance.RestoreImage(imageSetName, imageNumber, driveList);

					if (opResult == OperationResult.Canceled)
					{
						Helpers.ReportCdpCondition(CdpCondition.RestoreCanceled, string.Empty);
					}
					else if (opResult == OperationResult.Completed)
					{
						Helpers.ReportCdpCondition(CdpCondition.RestoreCompleted, string.Empty);
					}
					else
					{
						// Results other than Canceled and Completed are only logged.
						LoggerHelper.LogException(new Exception("Invalid OperationResult: " + opResult.ToString()));
					}
				}
				catch (Exception e)
				{
					Helpers.ReportCdpCondition(CdpCondition.RestoreFailed, e.Message);
				}
				finally
				{
					StopStatusUpdateThread();
					m_currentOperation = OperationType.Unknown;
					m_syncPoint = 0;
				}
			}
			else
			{
				//report an error that the current process is doing something
				opResult = OperationResult.FailedDueToOperationInProgress;
				Helpers.ReportCdpCondition(CdpCondition.RestoreCanceled, string.Format("{0} in progress. Please try again in a few minutes.", m_currentOperation));
			}

			return opResult;
		}

		/// <summary>
		/// Mounts one image synchronously with no status or monitoring thread; every result other
		/// than Completed is reported as a failed mount.
		/// </summary>
		public OperationResult MountImage(string imageSetName, int imageNumber, string source, string target)
		{
			OperationResult opResult = OperationResult.Unknown;
			int oldValue = Interlocked.CompareExchange(ref m_syncPoint, 1, 0);

			//Only one process can do mount at a time
			if (oldValue == 0)
			{
				m_syncPoint = 1;
				try
				{
					m_currentOperation = OperationType.Mount;

					Helpers.ReportCdpCondition(CdpCondition.MountInProgress, string.Empty);

					opResult = BackupImageSets.Instance.MountImage(imageSetName, imageNumber, source, target);

					if (opResult == OperationResult.Completed)
					{
						Helpers.ReportCdpCondition(CdpCondition.MountCompleted, string.Empty);
					}
					else
					{
						Helpers.ReportCdpCondition(CdpCondition.MountFailed, string.Empty);
					}
				}
				catch (Exception e)
				{
					Helpers.ReportCdpCondition(CdpCondition.MountFailed, e.Message);
				}
				finally
				{
					m_currentOperation = OperationType.Unknown;
					m_syncPoint = 0;
				}
			}
			else
			{
				//report an error that the current process is doing something
				opResult = OperationResult.FailedDueToOperationInProgress;
				Helpers.ReportCdpCondition(CdpCondition.MountCanceled, string.Format("{0} in progress", m_currentOperation));
			}

			return opResult;
		}

		/// <summary>
		/// Same flow as MountImage for unmounting; it is reached only by a direct call, since
		/// PerformBackgroundOperation has no UnMount case.
		/// </summary>
		public OperationResult UnMountImage(string imageSetName, int imageNumber)
		{
			OperationResult opResult = OperationResult.Unknown;
			int oldValue = Interlocked.CompareExchange(ref m_syncPoint, 1, 0);

			//Only one process can do mount/unmount at a time
			if (oldValue == 0)
			{
				m_syncPoint = 1;
				try
				{
					m_currentOperation = OperationType.UnMount;

					Helpers.ReportCdpCondition(CdpCondition.UnMountInProgress, string.Empty);

					opResult = BackupImageSets.Instance.UnMountImage(imageSetName, imageNumber);

					if (opResult == OperationResult.Completed)
					{
						Helpers.ReportCdpCondition(CdpCondition.UnMountCompleted, string.Empty);
					}
					else
					{
						Helpers.ReportCdpCondition(CdpCondition.UnMountFailed, string.Empty);
					}
				}
				catch (Exception e)
				{
					Helpers.ReportCdpCondition(CdpCondition.UnMountFailed, e.Message);
				}
				finally
				{
					m_currentOperation = OperationType.Unknown;
					m_syncPoint = 0;
				}
			}
			else
			{
				//report an error that the current process is doing something
				opResult = OperationResult.FailedDueToOperationInProgress;
				Helpers.ReportCdpCondition(CdpCondition.UnMountCanceled, string.Format("{0} in progress", m_currentOperation));
			}

			return opResult;
		}
		#endregion

		#region Helper Method

		/// <summary>
		/// Returns false for a disabled set while CDP runs or is suspended, and for unavailable,
		/// restore-only, unusable, not-found or set-and-app-not-found conditions. A reduced set is
		/// still reported, and stays valid unless it is disabled. Every other condition is valid and
		/// unreported.
		/// </summary>
		public bool IsInValidState(BackupImageSets instance)
		{
			bool isValid = true;

			int condition = 0;
			int evnt = 0;
			// This starting value is always replaced before any report is made, because reports
			// are made only when the set is invalid or reduced, and every such path assigns its
			// own condition.
			CdpCondition statusOverrideIf = CdpCondition.ApplicationNotRegistered;
			string statusOverrideWithMessage = string.Empty;

			//This is to prevent NullReferenceException since this method is called numerous times.
			if (BackupImageSets.Instance.CurrentImageSet == null)
			{
				// Without a current set, the defaults of a new ImageSet supply the condition and
				// event.
				ImageSet tempImageSet = new ImageSet();
				tempImageSet.Name = "NULL";
				condition = tempImageSet.Condition;
				evnt = tempImageSet.Event;
			}
			else
			{
				condition = BackupImageSets.Instance.CurrentImageSet.Condition;
				evnt = BackupImageSets.Instance.CurrentImageSet.Event;

				// The Enabled test uses the parameter, while Condition and Event come from the
				// singleton.
				if (!instance.CurrentImageSet.Enabled)
				{
					if ((StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Running) ||
						(StatusManager.Instance.Status.CdpServiceState == CdpServiceState.Suspended))
					{
						isValid = false;
						statusOverrideIf = CdpCondition.MissingConfiguration;
						statusOverrideWithMessage = "Set is disabled";
					}
					else if (condition == (int)CdpCondition.NotBackedup)
					{
						// A disabled, never backed-up set outside Running and Suspended counts as
						// valid and is not reported.
						return isValid;
					}
				}
			}

			// These checks run after the disabled check, so a matching condition replaces the
			// disabled report while the set stays invalid.
			if (condition == (int)CdpCondition.CurrentSetIsReduced)
			{
				statusOverrideIf = CdpCondition.CurrentSetIsReduced;
			}
			else if (condition == (int)(CdpCondition.CurrentSetIsUnavailable))
			{
				isValid = false;
				statusOverrideIf = CdpCondition.CurrentSetIsUnavailable;
			}
			else if (condition == (int)CdpCondition.CurrentSetIsRestoreOnly)
			{
				isValid = false;
				statusOverrideIf = CdpCondition.CurrentSetIsRestoreOnly;
			}
			else if (condition == (int)CdpCondition.CurrentSetIsUnusable)
			{
				isValid = false;
				statusOverrideIf = CdpCondition.CurrentSetIsUnusable;
			}
			else if (condition == (int)CdpCondition.CurrentSetIsNotFound)
			{
				isValid = false;
				statusOverrideIf = CdpCondition.CurrentSetIsNotFound;
			}
			else if (condition == (int)CdpCondition.CurrentSetAndAppNotFound)
			{
				isValid = false;
				statusOverrideIf = CdpCondition.CurrentSetAndAppNotFound;
			}
			else
			{
				// Any condition outside this list clears the flag: reduced, reduced, normal,
				// reduced yields a notified report, a quiet one, nothing, then a notified one.
				notifiedSetIsReduced = false;
			}

			if ((isValid == false) || (condition == (int)CdpCondition.CurrentSetIsReduced))
			{
				// A disabled-set report keeps its own message; the others get a message chosen
				// from the set's last event.
				if (statusOverrideIf != CdpCondition.MissingConfiguration)
				{
					if (evnt == (int)(CdpCondition.DestinationDriveNotAvailable))
					{
						statusOverrideWithMessage = "CDP Agent detected that one or more of the protected volumes is no longer available";
					}
					else if (evnt == (int)(CdpCondition.MissedMount))
					{
						statusOverrideWithMessage = "A missed mount was detected";
					}
					else if (evnt == (int)(CdpCondition.MissedRestore))
					{
						statusOverrideWithMessage = "A missed restore was detected";
					}
					else if (evnt == (int)(CdpCondition.ImageDirectoryMissing))
					{
						statusOverrideWithMessage = "Image dir UID is missing";
					}
					else if (evnt == (int)(CdpCondition.BackupDriveNotAvailable))
					{
						statusOverrideWithMessage = "CDP Agent detected that the backup location is no longer available";
					}
					else
					{
						statusOverrideWithMessage = "Unknown reason";
					}
				}

				bool skipEmail = false;
				// A reduced set is notified on its first report after the condition last cleared;
				// later repeats skip the e-mail and the event log.
				if (condition == (int)(CdpCondition.CurrentSetIsReduced))
				{
					skipEmail = notifiedSetIsReduced;
					notifiedSetIsReduced = true;
				}
				
				// The last argument is false for a repeated reduced-set report, which skips the
				// e-mail and the event log.
				Helpers.ReportCdpCondition(statusOverrideIf, statusOverrideWithMessage, !skipEmail);
			}

			return isValid;
		}
		/// <summary>
		/// True when any rebaseline entry is for today and its time has passed; it stays true for
		/// every later call that day.
		/// </summary>
		private bool IsTimeToBaseline()
		{
			bool performBaseline = false;

			CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();

			foreach (CdpRebaseline cr in cdpImageConfiguration.RebaselineTimes)
			{
				if (cr.DayOfWeek == DateTime.Now.DayOfWeek)
				{
					if (cr.TimeOfDay.TimeOfDay <= DateTime.Now.TimeOfDay)
					{
						performBaseline = true;
						break;
					}
				}
			}

			return performBaseline;
		}

		/// <summary>
		/// Decides whether a rebaseline time falls between the last increment and the next one. For
		/// example, with a 3600 s interval and the last increment at Tuesday 01:30, the next is due
		/// at 02:30, so a Tuesday 02:00 entry matches. A Tuesday 23:30 entry after a 23:00
		/// increment does not, because the next increment falls on Wednesday.
		/// </summary>
		private bool IsTimeToRebaseline()
		{
			bool performForcedRebaseline = false;

			if (BackupImageSets.Instance == null)
			{
				return false;
			}

			InterationInfo lastIteration = BackupImageSets.Instance.LastIncrement;

			// With no increment at all, a rebaseline is forced.
			if (lastIteration == null)
			{
				performForcedRebaseline = true;
			}
			else if (lastIteration.CreatedDateTime == DateTime.MinValue)
			{
				// A creation time of DateTime.MinValue is treated as no schedule and never forces
				// a rebaseline.
				performForcedRebaseline = false;
			}
			else
			{
				CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();

				// last baseline attempt - when the last increment was taken
				DateTime nextIncrementTime = lastIteration.CreatedDateTime.AddSeconds(cdpImageConfiguration.Interval);

				foreach (CdpRebaseline cr in cdpImageConfiguration.RebaselineTimes)
				{
					// An increment numbered 0 never triggers a rebaseline.
					if (lastIteration.ImageNumber != 0)
					{
						if (cr.DayOfWeek == lastIteration.CreatedDateTime.DayOfWeek)
						{
							if (cr.TimeOfDay.TimeOfDay >= lastIteration.CreatedDateTime.TimeOfDay &&
								cr.DayOfWeek == nextIncrementTime.DayOfWeek)
							{
								// does the rebaseline occurs between last and next
								if (cr.TimeOfDay.TimeOfDay <= nextIncrementTime.TimeOfDay)
								{
									performForcedRebaseline = true;
									break;
								}
							}
						}
					}
				}
			}
			return performForcedRebaseline;
		}

		/// <summary>
		/// True once the interval has elapsed since the last increment was created: with a 900 s
		/// interval and an increment at 10:00:00, it is true from 10:15:00. With no last increment
		/// it is false.
		/// </summary>
		private bool IsTimeToGenerateIncrement()
		{
			bool generateIncrement = false;
			InterationInfo lastIteration = BackupImageSets.Instance.LastIncrement;

			if (lastIteration != null)
			{
				CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();

				// if the next increment is behind, do it now
				if (System.DateTime.Now >= lastIteration.CreatedDateTime.AddSeconds(cdpImageConfiguration.Interval))
				{
					generateIncrement = true;
				}
			}

			return generateIncrement;
		}


		/// <summary>
		/// The &amp;&amp; operators stop at the first failed check, so each call reports at most
		/// one configuration problem.
		/// </summary>
		private bool PassedSanityCheck()
		{
			CdpImageConfiguration cdpImageConfiguration = CdpImageConfiguration.Load();
			bool result = ImageConfigExist(cdpImageConfiguration) && IsValidImageConfiguration(cdpImageConfiguration) &&
						AreAllImageDrivesActiveWorking(cdpImageConfiguration);

			return result;
		}

		/// <summary>
		/// This checks if the configuration is properly configured
		/// </summary>
		private bool ImageConfigExist(CdpImageConfiguration imageConfig)
		{

			bool result = false;
			try
			{
				// A null configuration and one that is not configured both give false, but each is
				// reported as a different condition.
				result = imageConfig != null && imageConfig.IsConfigured;

				if (imageConfig == null)
				{
					Helpers.ReportCdpCondition(CdpCondition.MissingConfiguration, "CDP Configuration cannot be found");
				}
				else if (!imageConfig.IsConfigured)
				{
					Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration, "CDP Configuration is invalid");
				}
			}
			catch (Exception e)
			{
				LoggerHelper.LogException(new Exception("ImageConfigExist failed", e));
			}
			return result;
		}

		/// <summary>
		/// This checks additional configuration details
		/// </summary>
		private bool IsValidImageConfiguration(CdpImageConfiguration imageConfig)
		{
			bool result = false;
			try
			{
				// The checks use the current image set rather than the passed configuration, and
				// the first failing check picks the message.
				ImageSet imageSet = BackupImageSets.Instance.CurrentImageSet;

				string errorMessage = string.Empty;

				if(imageSet == null)
				{
					errorMessage = "Backup ImageSets are not initialized";
				}
				else if (imageSet.Exists == false)
				{
					errorMessage = "The current image set has not been created";
				}
				else if (imageSet.Enabled == false)
				{
					errorMessage = "The current image set is disabled";
				}
				else if (imageSet.ProtectedDrivesAvailable == false)
				{
					errorMessage = "One or more protected drives are not available";
				}

				if (string.IsNullOrEmpty(errorMessage))
				{
					result = true;
				}
				else
				{
					Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration, errorMessage);
				}
			}
			catch (Exception e)
			{
				LoggerHelper.LogException(new Exception("IsValidImageConfiguration failed", e));
				Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration, string.Format("Error occurred while performaing SanityCheck: {0}", e.Message));
			}
			return result;
		}

		/// <summary>
		/// This checks if all protected drives are present
		/// </summary>
		private bool AreAllImageDrivesActiveWorking(CdpImageConfiguration imageConfig)
		{
			bool result = false;
			try
			{
				// The configuration is loaded again here, so the argument's contents are not used.
				imageConfig = CdpImageConfiguration.Load();

				string[] drives = System.IO.Directory.GetLogicalDrives();

				// assuming everything is true
				bool returnValue = true;
				string missingDrives = string.Empty;

				bool validDrive;
				foreach (ImageDrive drive in imageConfig.ProtectedDrives)
				{
					validDrive = false;
					for (int i = 0; i < drives.Length; i++)
					{
						// Only drive letters are compared, without regard to case: a protected
						// "D:\" matches a logical drive "d:\". An empty drive string throws, and
						// the catch below turns that into false.
						if (string.Compare(drive.Drive.Substring(0, 1), drives[i].Substring(0, 1), true) == 0)
						{
							validDrive = true;
							break;
						}

					}
					if (!validDrive)
					{
						// Missing drive strings are joined with no separator, for example
						// "E:\F:\".
						missingDrives += drive.Drive;
					}

					// Once any drive is missing, the result stays false; an empty protected list
					// leaves it true.
					returnValue = returnValue ? validDrive : false;
				}

				if (!returnValue)
				{
					Helpers.ReportCdpCondition(CdpCondition.InvalidConfiguration, string.Format("Protected Drive(s) {0} are missing", missingDrives));
				}

				result = returnValue;
			}
			catch (Exception e)
			{
				LoggerHelper.LogException(new Exception("AreAllImageDrivesActiveWorking failed", e));
			}

			return result;
		}
		#endregion

		#region Cleanup

		/// <summary>
		/// Standard dispose pattern; it suppresses finalization because all cleanup is done here.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only the timers are released, through DisposeTimers.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Dispose managed resources.
					DisposeTimers();
				}
				// Later calls do nothing until InitializeTimers clears this flag.
				disposed = true;
			}
		}
		#endregion
	}

}
