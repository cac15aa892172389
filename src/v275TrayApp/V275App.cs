using Microsoft.Win32;

namespace v275TrayApp
{
    /// <summary>
    /// The settings that the V275 service keeps in the registry, under the value names that the
    /// service writes at install and reads at each start.
    /// </summary>
    public static class V275App
    {
        private const string SERVICE_KEY = @"SOFTWARE\OMRON\V275Service";
        private const string SERVICE_REGISTRY = @"HKEY_LOCAL_MACHINE\" + SERVICE_KEY;

        public static string V275Image
        {
            get { return (string)Registry.GetValue(SERVICE_REGISTRY, "V275Image", ""); }
        }

        public static string InstallDir
        {
            get { return (string)Registry.GetValue(SERVICE_REGISTRY, "InstallDirectory", ""); }
        }

        /// <summary>
        /// As in the service, a missing key gives 8080.
        /// </summary>
        public static int SystemServerPort
        {
            get
            {
                object port = Registry.GetValue(SERVICE_REGISTRY, "SystemServerPort", 8080);
                return (port == null) ? 8080 : (int)port;
            }
        }

        /// <summary>
        /// The folder the program logs to, passed on as log= at the service's next start; empty
        /// for no logging. Closing the key writes it out at once for the service to read.
        /// </summary>
        public static string LogFile
        {
            get { return (string)Registry.GetValue(SERVICE_REGISTRY, "LogFile", ""); }
            set
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SERVICE_KEY))
                {
                    key.SetValue("LogFile", value);
                }
            }
        }
    }
}
