using System;
using System.ServiceModel;
using System.ServiceProcess;
using System.Threading;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// The Windows service that hosts the CdpClientService instance in a WCF ServiceHost, so its
    /// checks and timers run when the service starts. The endpoint comes from the exe's .config.
    /// </summary>
    public class CdpWindowsService : ServiceBase
    {
        private const int MIN_POOL_THREADS = 16;

        private ServiceHost m_serviceHost;

        public CdpWindowsService()
        {
            this.ServiceName = "CdpClientService";
        }

        public static void Main()
        {
            // The increment and rebaseline timers block pool threads while they wait for the
            // background worker, which needs a pool thread of its own; Mono's pool starts with one
            // thread a core and may not add more while the WCF connections hold the others.
            ThreadPool.SetMinThreads(MIN_POOL_THREADS, MIN_POOL_THREADS);
            ServiceBase.Run(new CdpWindowsService());
        }

        protected override void OnStart(string[] args)
        {
            LoggerHelper.LogMessage(string.Format(Resources.ServiceHost_Starting, this.ServiceName));
            try
            {
                this.m_serviceHost = new ServiceHost(new CdpClientService());
                this.m_serviceHost.Open();

                LoggerHelper.LogMessage(string.Format(Resources.ServiceHost_Started, this.ServiceName));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(this.ServiceName, FormatError(Resources.ServiceHost_Start_Error, ex));
                throw;
            }
        }

        protected override void OnStop()
        {
            LoggerHelper.LogMessage(string.Format(Resources.ServiceHost_Stopping, this.ServiceName));
            try
            {
                if (this.m_serviceHost != null)
                {
                    this.m_serviceHost.Close();
                    this.m_serviceHost = null;
                }

                LoggerHelper.LogMessage(string.Format(Resources.ServiceHost_Stopped, this.ServiceName));
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteError(this.ServiceName, FormatError(Resources.ServiceHost_Stop_Error, ex));
            }
        }

        private string FormatError(string format, Exception ex)
        {
            string inner = (ex.InnerException == null) ? string.Empty : ex.InnerException.Message;
            return string.Format(format, this.ServiceName, inner, ex.GetType().Name, ex.Message, ex.Source);
        }
    }
}
