using System;
using System.ServiceModel;
using System.ServiceProcess;

namespace TalviVel.Cdp.Service
{
    /// <summary>
    /// The Windows service that hosts the CdpClientService instance in a WCF ServiceHost, so its
    /// checks and timers run when the service starts. The endpoint comes from the exe's .config.
    /// </summary>
    public class CdpWindowsService : ServiceBase
    {
        private ServiceHost m_serviceHost;

        public CdpWindowsService()
        {
            this.ServiceName = "CdpClientService";
        }

        public static void Main()
        {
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
