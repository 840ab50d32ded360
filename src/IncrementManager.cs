/*
 * Runs image increments through the BackupImageSets singleton and reports every outcome as a CDP
 * condition through Helpers.ReportCdpCondition. GenerateIncrement runs a baseline or a backup,
 * depending on whether the current image set already has iterations. It then reports in-progress,
 * completed, canceled, ran-too-long or failed. A backup that overran its interval triggers a
 * second, emergency increment. IsTimeToGenerateIncrement adds the configured interval to the last
 * increment's creation time and compares the result with the current time. Both methods reload the
 * image configuration before reading the interval, so changes made between calls take effect.
 */
using System;
using System.ServiceProcess;

using LoggerSpace;
using TalviVel.Cdp.Service;

namespace TalviVel.Cdp.Service
{
    internal class IncrementManager : IGenerateIncrement
    {
        #region Private Fields

        IImageManagerApi                        m_imageManagerApi  = null;
        /// <summary>
        /// Loaded in the constructor and reloaded before each interval check, so it reflects the
        /// most recent configuration read.
        /// </summary>
        TalviVel.Cdp.Service.CdpImageConfiguration m_imageConfig      = null;

        #endregion

        #region Public events
        public event EventHandler<CdpConditionEventArgs> IncrementStarted;
        public event EventHandler<CdpConditionEventArgs> IncrementCompleted;
        public event EventHandler<CdpConditionEventArgs> IncrementFailed;
        public event EventHandler<CdpConditionEventArgs> IncrementRanTooLong;
        public event EventHandler<CdpConditionEventArgs> IncrementCanceled;
        #endregion 

        #region Constructor
        internal IncrementManager(IImageManagerApi imageManagerApi)
        {
            m_imageManagerApi = imageManagerApi;
            m_imageConfig = CdpImageConfiguration.Load();
        }
        #endregion

        #region Public methods
        
        /// <summary>
        /// This method starts an increment
        /// </summary>
        /// <param name="scheduled">True if scheduled, false if manual</param>
        public void GenerateIncrement(bool scheduled)
        {
            // Stays Unknown if reading the iteration list throws. The catch then reports
            // BaselineFailed, because only Backup selects the increment-failure conditions.
            TalviVel.Cdp.Service.OperationType operation = TalviVel.Cdp.Service.OperationType.Unknown;
            
            try
            {
                // An empty iteration list means no baseline exists yet, so this run is a baseline;
                // otherwise it is an incremental backup.
                if(BackupImageSets.Instance.CurrentImageSet.IterationList.Count > 0 )
                {
                    operation = TalviVel.Cdp.Service.OperationType.Backup;
                    Helpers.ReportCdpCondition(CdpCondition.IncrementInProgress,string.Empty);
                }
                else
                {
                    operation = TalviVel.Cdp.Service.OperationType.Baseline;
                    Helpers.ReportCdpCondition(CdpCondition.BaselineInProgress, string.Empty);
                }


                TalviVel.Cdp.Service.OperationResult result = BackupImageSets.Instance.GenerateIncrement();

                // A canceled run is reported using the operation type chosen before it started,
                // and no completion or overrun check follows.
                if (result == TalviVel.Cdp.Service.OperationResult.Canceled)
                {
                    if (operation == TalviVel.Cdp.Service.OperationType.Baseline)
                        Helpers.ReportCdpCondition(CdpCondition.BaselineCanceled, string.Empty);
                    else
                        Helpers.ReportCdpCondition(CdpCondition.IncrementCanceled,string.Empty);
                }
                else if (operation == TalviVel.Cdp.Service.OperationType.Backup)
                {
                    // Reloaded so the overrun check uses the interval currently configured rather
                    // than the one read at construction.
                    m_imageConfig = CdpImageConfiguration.Load();
                    // For example, an increment whose creation and end times are 1200 seconds
                    // apart, with an interval of 900, counts as too long and triggers the
                    // emergency increment.
                    TalviVel.Cdp.Service.InterationInfo lastIncrement = BackupImageSets.Instance.LastIncrement;

                    // The whole run time in seconds is compared with the interval, which is in
                    // seconds.
                    if ((lastIncrement.EndDateTime - lastIncrement.CreatedDateTime).TotalSeconds > m_imageConfig.Interval)
                    {
                        //An increment ran too long - generate an emergency increment and report it
                        if (BackupImageSets.Instance.GenerateIncrement() != TalviVel.Cdp.Service.OperationResult.Completed)
                            throw new Exception("The emergency increment was not generated");
                        // Reached only when the emergency increment returned Completed; any other
                        // result throws into the catch, which reports a failure instead.
                        Helpers.ReportCdpCondition(CdpCondition.IncrementRanTooLong, "An emergency increment was generated due to a missed schedule increment. Please re-configure CDP to prevent further issues.");
                    }
                    else
                        Helpers.ReportCdpCondition(CdpCondition.IncrementCompleted,string.Empty);
                }
                else
                {
                    Helpers.ReportCdpCondition(CdpCondition.BaselineCompleted,string.Empty);
                }

            }
            catch (Exception ex)
            {
                // The scheduled flag matters only for backups: a failed backup is reported as an
                // automatic or manual increment failure, while a failed baseline is always
                // BaselineFailed.
                LoggerHelper.WriteException("CDP_SCHEMA_1-V1.1", ex);

                // Fire an error event   
                if (operation == TalviVel.Cdp.Service.OperationType.Backup)
                {
                    // This is an error
                    if (scheduled)
                        Helpers.ReportCdpCondition(CdpCondition.AutoIncrementFailed, ex.Message);
                    else
                        Helpers.ReportCdpCondition(CdpCondition.ManualIncrementFailed, ex.Message);
                }
                else
                    Helpers.ReportCdpCondition(CdpCondition.BaselineFailed, ex.Message);

                // The exception is logged a second time, wrapped with a fixed message and using
                // the service name as the source.
                LoggerHelper.WriteException("CdpClientService", new Exception("GenerateIncrement failed", ex));
            }
        }

        /// <summary>
        /// This method checks if an increment is overdue and if it is time to generate an increment.
        /// </summary>
        /// <returns></returns>
        public bool IsTimeToGenerateIncrement()
        {
            // Remains false when there is no last increment, so this check never reports an
            // increment as due before one exists.
            bool isTimeToGenerateIncrement = false;

            InterationInfo lastIncrement = BackupImageSets.Instance.LastIncrement;

            if (lastIncrement != null)
            {
                // Reloaded on every call so an interval change takes effect at the next check.
                m_imageConfig = CdpImageConfiguration.Load();

                // Interval is in seconds. For example, with 900 an increment is due 15 minutes after
                // the last one was created.
                if (DateTime.Now >= lastIncrement.CreatedDateTime.AddSeconds(m_imageConfig.Interval))
                {
                    // Increment overdue, generate a new one
                    isTimeToGenerateIncrement = true;
                }
            }

            return isTimeToGenerateIncrement;
        }
        #endregion
    }

}
