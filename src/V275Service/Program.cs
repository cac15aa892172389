/*
 * Hosts the V275 Windows service through Topshelf, which installs, uninstalls or runs it depending
 * on the command line. Locals in Main and the configuration lambda are captured by the
 * command-line handlers and install hooks. Values parsed first flow to BeforeInstall, which checks
 * them and fills defaults, then to AfterInstall, which writes them to the registry for WinService
 * to read at start. Uninstall tries to delete that registry key.
 */
namespace v275Service
{
    using System;
    using System.IO;
    using Common.Logging;
    using Microsoft.Win32;
    using System.Reflection;
    using Topshelf;
    using Topshelf.Common.Logging;
    using Topshelf.Ninject;
    using v275Service.Service;

    class Program
    {

        #region Installer Constants
        public const string productName = "V275";
        public const string productApplication = "V275";
        const string serviceName = "V275Service";
        const string displayName = "V275Service";
        const string description = "A Windows service for line scan print inspection.";
        public const string serviceRegistry = @"HKEY_LOCAL_MACHINE\SOFTWARE\OMRON\V275Service";
        public const string applicationImageRegistry = "V275Image";
        public const string systemServerPortRegistry = "SystemServerPort";
        public const string dataDirectoryRegistry = "DataDirectory";
        public const string installDirectoryRegistry = "InstallDirectory";
        public const string logFileRegistry = "LogFile";
        public const string debugPauseRegistry = "DebugPause";
        public const string argAppend = "ArgAppend";

        #endregion

            static void Main(string[] args)
        {
            string dataDir;
            string installDir;

            // The Data and Install defaults and any relative command-line paths resolve against
            // the executable's folder, not the directory the process was started from.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            dataDir = Directory.GetCurrentDirectory() + "\\Data";
            installDir = Directory.GetCurrentDirectory() + "\\Install";

            TopshelfExitCode rc = HostFactory.Run(x =>
                {
                    x.UseCommonLogging();
                    x.UseNinject(new IocModule());

                    string applicationImage = null;
                    // ApplyCommandLine runs these handlers before any install hook, so
                    // BeforeInstall sees the overrides. A port of -1 means none was given, and
                    // int.Parse throws on a non-numeric one.
                    x.AddCommandLineDefinition(applicationImageRegistry, v => applicationImage = v);
                    int systemServerPort = -1;
                    x.AddCommandLineDefinition(systemServerPortRegistry, v => systemServerPort = int.Parse(v));
                    x.AddCommandLineDefinition(dataDirectoryRegistry, v => dataDir = v);
                    x.AddCommandLineDefinition(installDirectoryRegistry, v => installDir = v);
                    x.ApplyCommandLine();

                    x.Service<WinService>(sc =>
                    {
                        // The Ninject kernel built from IocModule creates the instance and
                        // supplies its ILog.
                        sc.ConstructUsingNinject();

                        sc.WhenStarted((s, hostControl) => s.Start(hostControl));
                        sc.WhenStopped((s, hostControl) => s.Stop(hostControl));
                        sc.WhenSessionChanged((s, hostControl, sessionArgs) => s.SessionChanged(hostControl, sessionArgs));
                        sc.WhenShutdown((s, hostControl) => s.Shutdown(hostControl));
                    });
                    
                    x.BeforeInstall(settings =>
                    {
                        ILog logger = LogManager.GetLogger("BeforeInstall");
                        // With no image given, V275.exe beside this executable is assumed. A
                        // missing image throws, which aborts the install before anything is
                        // written.
                        if (String.IsNullOrEmpty(applicationImage))
                        {
                            applicationImage = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetExecutingAssembly().Location)) + "\\V275.exe";
                            Console.WriteLine("No application image provided set to " + applicationImage);
                        }
                        else
                        {
                            applicationImage = Path.GetFullPath(applicationImage);
                        }
                        if (!File.Exists(applicationImage))
                        {
                            Console.WriteLine("\nApplication Image \"{0}\" does not exist", applicationImage);
                            throw new Exception("Invalid application path");
                        }

                        // A missing or out-of-range port falls back to the registry value, such as
                        // one left by an earlier install. When the key itself is absent, GetValue
                        // returns null and 8080 is used.
                        if (systemServerPort <= 0 || systemServerPort > 65535)
                        {
                            object port = Registry.GetValue(serviceRegistry, systemServerPortRegistry, -1);
                            systemServerPort = (port == null) ? 8080 : (int)port;
                        }

                        logger.Info("Data Directory = " + dataDir);
                        // The path is logged as given, then made absolute; with defaults it
                        // becomes the Data folder beside the executable.
                        dataDir = Path.GetFullPath(dataDir);
                        if (!Directory.Exists(dataDir))
                        {
                            logger.Info("NoExist");
                            Console.WriteLine("\nData Directory \"{0}\" does not exist", dataDir);
                            throw new Exception("Invalid data directory specified");
                        }

                        logger.Info("Install Directory = " + installDir);
                        installDir = Path.GetFullPath(installDir);
                        if (!Directory.Exists(installDir))
                        {
                            logger.Info("NoExist");
                            Console.WriteLine("\nInstall Directory \"{0}\" does not exist", installDir);
                            throw new Exception("Invalid install directory specified");
                        }
                    });

                    x.AfterInstall(settings =>
                    {
                        try
                        {
                            // WinService reads these values at start. An empty LogFile and a
                            // DebugPause of 0 keep the log and debugPause arguments off the
                            // launched program's command line.
                            Registry.SetValue(serviceRegistry, applicationImageRegistry, applicationImage);
                            Registry.SetValue(serviceRegistry, systemServerPortRegistry, systemServerPort);
                            Registry.SetValue(serviceRegistry, dataDirectoryRegistry, dataDir);
                            Registry.SetValue(serviceRegistry, installDirectoryRegistry, installDir);
                            Registry.SetValue(serviceRegistry, logFileRegistry, "");
                            Registry.SetValue(serviceRegistry, debugPauseRegistry, 0);
                        }
                        catch (Exception e)
                        {
                            throw new Exception("Unable to add Registry Keys: " + e.Message);
                        }
                    });

                    x.AfterUninstall(() =>
                    {
                        // Delete the settings from the registry
                        string[] subKeys = serviceRegistry.Split('\\');
                        // The four-segment path splits into the hive, two parent keys and the
                        // service key, so endIndex is 3. The hive segment is skipped because
                        // Registry.LocalMachine is used directly.
                        int endIndex = 0;
                        if (subKeys.Length > 2)
                        {
                            endIndex = subKeys.Length - 1;
                        }

                        int index = 1;
                        RegistryKey rkSubKey = Registry.LocalMachine.OpenSubKey(subKeys[index], true);
                        // Trace: index 1 opens SOFTWARE. ++index gives 2, which is below 3, so the
                        // next key is opened and SOFTWARE is closed. ++index then gives 3, which
                        // ends the loop with rkSubKey on the service key's parent. If a key fails
                        // to open, the short-circuit skips the increment.
                        while (rkSubKey != null && (++index < endIndex))
                        {
                            RegistryKey parentKey = rkSubKey;
                            rkSubKey = rkSubKey.OpenSubKey(subKeys[index], true);
                            parentKey.Close();
                        }
                        if (rkSubKey != null)
                        {
                            try
                            {
                                // The last path segment equals displayName. A failure is only
                                // printed, so the uninstall still completes.
                                rkSubKey.DeleteSubKey(displayName);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("Failed to remove the registry key for " + serviceRegistry + " : " + e.Message);
                            }
                            rkSubKey.Close();
                        }
                    });

                    x.RunAsNetworkService();
                    x.SetDescription(description);
                    x.SetDisplayName(displayName);
                    x.SetServiceName(serviceName);
                    x.StartAutomatically();
                    // These two calls make Topshelf deliver the shutdown and session-change events
                    // to the hooks above.
                    x.EnableShutdown();
                    x.EnableSessionChanged();
                    // The service starts only after the Windows Network Store Interface (nsi) and
                    // Event Log services.
                    x.DependsOn("nsi");
                    x.DependsOnEventLog();
                });

            // Topshelf's result becomes the process exit code, so the caller sees install or run
            // failures.
            Environment.ExitCode = (int)rc;
        }
    }
}
