// Stand-in for the service control manager's System.ServiceProcess.ServiceController, whose
// GetServices() Mono leaves unimplemented off Windows. It holds only the members the service calls and
// lists the services registered under HKLM\SYSTEM\CurrentControlSet\Services, the service control
// manager's own database on Windows: a service whose Start value is 4 (disabled) is Stopped, any other
// Running. It is compiled into the service on non-Windows builds only.
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private const string SERVICES_ROOT = @"SYSTEM\CurrentControlSet\Services";
        private const int SERVICE_DISABLED = 4;

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status { get; private set; }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> services = new List<ServiceController>();
            using (RegistryKey root = Registry.LocalMachine.OpenSubKey(SERVICES_ROOT))
            {
                if (root != null)
                {
                    foreach (string name in root.GetSubKeyNames())
                    {
                        using (RegistryKey key = root.OpenSubKey(name))
                        {
                            object start = (key == null) ? null : key.GetValue("Start");
                            services.Add(new ServiceController
                            {
                                ServiceName = name,
                                Status = (start is int && (int)start == SERVICE_DISABLED) ? ServiceControllerStatus.Stopped : ServiceControllerStatus.Running
                            });
                        }
                    }
                }
            }

            return services.ToArray();
        }
    }
}
