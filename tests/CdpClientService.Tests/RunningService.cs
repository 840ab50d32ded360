/*
 * Runs the service as a separate mono-service process and talks to it over net.tcp through a
 * ChannelFactory of ICdpClientService. Each instance makes a random folder under the temp path for
 * drives, backup, event log and image manager data, and passes them to the process through
 * environment variables. Start clears the application data folder and launches; Launch polls
 * CdpVersion until the service answers; Restart relaunches on the same folder, keeping and adding
 * settings; Dispose stops the process and deletes the folder. Parallel tests are disabled for the
 * assembly, and every instance uses one address and one application data folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using TalviVel.Cdp.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CdpClientService.Tests
{
    /// <summary>
    /// Starts the service as README does (mono-service in a fresh process, from the service's output
    /// folder) and calls it through a ChannelFactory, the way its users do. Each instance has its own
    /// temporary folder for the image manager's data, the event log and the drives of a configuration.
    /// </summary>
    internal sealed class RunningService : IDisposable
    {
        /// <summary>
        /// Every instance connects to this single address.
        /// </summary>
        const string Address = "net.tcp://localhost:8731/CdpClientService";
        const string AppDataFolder = "/usr/share/TalviVel/CDP";
        /// <summary>
        /// Read from an assembly metadata entry keyed ServiceDirectory; First throws if the entry
        /// is absent, which makes the type fail to initialize.
        /// </summary>
        static readonly string ServiceDirectory = typeof(RunningService).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "ServiceDirectory").Value;

        /// <summary>
        /// Settings added by Restart; they persist through later restarts of the same instance and
        /// override the defaults set in Launch.
        /// </summary>
        readonly Dictionary<string, string> m_environment = new Dictionary<string, string>();
        Process m_process;
        ChannelFactory<ICdpClientService> m_factory;

        public string Root { get; private set; }
        public string ProtectedDrive { get { return Path.Combine(Root, "data"); } }
        public string SecondDrive { get { return Path.Combine(Root, "data2"); } }
        /// <summary>
        /// Ends with a slash, so tests can append a set name directly.
        /// </summary>
        public string BackupDrive { get { return Path.Combine(Root, "backup") + "/"; } }
        public string EventLogFolder { get { return Path.Combine(Root, "eventlog"); } }
        public ICdpClientService Client { get; private set; }

        RunningService()
        {
            // The first eight hex digits of a new GUID name the instance folder.
            Root = Path.Combine(Path.GetTempPath(), "cdp-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(ProtectedDrive);
            Directory.CreateDirectory(SecondDrive);
            Directory.CreateDirectory(BackupDrive);
            Directory.CreateDirectory(EventLogFolder);
        }

        /// <summary>
        /// A fresh service: its files under /usr/share/TalviVel/CDP and the image manager's data are
        /// cleared first.
        /// </summary>
        public static RunningService Start()
        {
            // The application data folder is shared by every run, so it is removed before a fresh
            // service starts.
            if (Directory.Exists(AppDataFolder))
                Directory.Delete(AppDataFolder, true);
            RunningService service = new RunningService();
            try
            {
                service.Launch();
            }
            catch
            {
                // If the launch fails, Dispose stops any process left running and deletes the
                // folder before the error is rethrown.
                service.Dispose();
                throw;
            }
            return service;
        }

        /// <summary>Stops the service and starts it again on the same files, with more settings if given.</summary>
        public void Restart(Dictionary<string, string> environment = null)
        {
            // The process is stopped before the settings merge, so the new values reach only the
            // relaunched process.
            Stop();
            if (environment != null)
                foreach (KeyValuePair<string, string> pair in environment)
                    m_environment[pair.Key] = pair.Value;
            // The relaunch uses the same Root, so configurations and image data carry over.
            Launch();
        }

        void Launch()
        {
            // -d runs the service from its output folder, -l puts the lock file in this instance's
            // folder, and --no-daemon keeps the process in the foreground so it can be waited on
            // and killed.
            ProcessStartInfo info = new ProcessStartInfo("mono-service",
                string.Format("-d:{0} -l:{1} --no-daemon CdpClientService.exe", ServiceDirectory, Path.Combine(Root, "service.lock")));
            info.UseShellExecute = false;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Mono writes the service's event log entries as files under EventLogFolder, which the
            // condition tests read.
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
            info.EnvironmentVariables["IMAGEMANAGER_DATA"] = Path.Combine(Root, "imagemanager");
            // Default image manager operation time of 0.3 seconds; entries in m_environment, set
            // by Restart, override it.
            info.EnvironmentVariables["IMAGEMANAGER_OP_SECONDS"] = "0.3";
            foreach (KeyValuePair<string, string> pair in m_environment)
                info.EnvironmentVariables[pair.Key] = pair.Value;
            m_process = Process.Start(info);

            m_factory = new ChannelFactory<ICdpClientService>(new NetTcpBinding(SecurityMode.None), Address);
            Exception last = null;
            // Allows up to 60 seconds for the service to start answering, retrying every 200
            // milliseconds.
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (DateTime.Now < deadline)
            {
                // A process that exits early fails at once with its exit code instead of waiting
                // out the deadline.
                if (m_process.HasExited)
                    throw new InvalidOperationException("The service exited with " + m_process.ExitCode);
                try
                {
                    // Mono's channel connects when it is created.
                    Client = m_factory.CreateChannel();
                    // Any answer from CdpVersion proves the service is listening.
                    Client.CdpVersion();
                    return;
                }
                catch (Exception e)
                {
                    last = e;
                    Thread.Sleep(200);
                }
            }
            // The last connection error is kept as the inner exception.
            throw new TimeoutException("The service did not answer", last);
        }

        /// <summary>A configuration of the protected drive, backed up under this instance's folder.</summary>
        public CdpImageConfiguration Configuration(int interval = 3600)
        {
            // Calls the params overload with the single protected drive, then replaces its default
            // interval.
            CdpImageConfiguration config = Configuration(ProtectedDrive);
            config.Interval = interval;
            return config;
        }

        public CdpImageConfiguration Configuration(params string[] drives)
        {
            CdpImageConfiguration config = new CdpImageConfiguration();
            // Each drive gets cluster size 4096, a pool file named by its index (VOL_0.pool,
            // VOL_1.pool) and a pool size of 1 << 20, which is 1,048,576.
            for (int i = 0; i < drives.Length; i++)
                config.ProtectedDrives.Add(new ImageDrive { Drive = drives[i], ClusterSize = 4096, PoolLocation = "VOL_" + i + ".pool", PoolSize = 1 << 20 });
            config.BackupDrive = BackupDrive;
            config.Interval = 3600;
            // One weekly rebaseline at 03:00 on the weekday three days ahead, so none falls within
            // a test's run.
            config.RebaselineTimes.Add(new CdpRebaseline(DateTime.Now.AddDays(3).DayOfWeek, DateTime.Today.AddHours(3)));
            return config;
        }

        /// <summary>Creates the configuration and starts CDP now, waiting for Running.</summary>
        public void Configure(CdpImageConfiguration config)
        {
            // Create must answer Success and start must answer InProgress; the wait ends once CDP
            // is Running and the first image exists.
            Assert.Equal(OperationResult.Success, Client.CreateCdpConfiguationImage(config).OperationResult);
            Assert.Equal(OperationResult.InProgress, Client.StartIncrementGeneration(false));
            WaitFor(() => Client.GetStatus().CdpServiceState == CdpServiceState.Running && Client.GetLastIncrement() != null);
        }

        /// <summary>Waits until the service's images number count, by polling ListIncrements.</summary>
        public List<InterationInfo> WaitForImages(int count)
        {
            List<InterationInfo> images = null;
            // The list from the last poll is returned, so callers get the images that met the
            // count.
            WaitFor(() => (images = Client.ListIncrements()).Count >= count);
            return images;
        }

        /// <summary>Waits until the newest image belongs to another set than the given one.</summary>
        public InterationInfo WaitForNewSet(string previousSet)
        {
            InterationInfo last = null;
            // Keeps polling while no image exists yet, then compares set names only.
            WaitFor(() => (last = Client.GetLastIncrement()) != null && last.ImageSetName != previousSet);
            return last;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            // The condition is checked before the deadline, so one that already holds returns
            // without sleeping; a condition that throws ends the wait with that exception.
            while (!condition())
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("The condition was not met in time");
                Thread.Sleep(100);
            }
        }

        void Stop()
        {
            // Abort rather than Close, so tearing down the client never waits on the service.
            if (Client != null)
                ((ICommunicationObject)Client).Abort();
            if (m_factory != null)
                m_factory.Abort();
            if (m_process != null && !m_process.HasExited)
            {
                // SIGTERM makes mono-service call OnStop.
                Process.Start("kill", m_process.Id.ToString()).WaitForExit();
                // If OnStop has not let the process exit within 20 seconds, the process is killed
                // outright.
                if (!m_process.WaitForExit(20000))
                    m_process.Kill();
                // Waits without a limit for the exit that follows Kill.
                m_process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            // Deletes the whole instance folder, including image manager data and event log files.
            Directory.Delete(Root, true);
        }
    }
}
