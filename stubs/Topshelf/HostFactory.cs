// Stand-in for the Topshelf package, which this machine's package registry does not serve.
// It holds only the members that V275Service calls and hosts the service as a console program:
//   install -Name:value ...   runs BeforeInstall, registers the service, runs AfterInstall
//   uninstall                 unregisters the service, runs AfterUninstall
//   run (or no verb)          starts the service and runs until Ctrl+C, SIGTERM or a stop request
namespace Topshelf
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Microsoft.Win32;
    using Mono.Unix;
    using Mono.Unix.Native;

    public enum TopshelfExitCode
    {
        Ok = 0,
        AbnormalExit = 1,
        ServiceNotInstalled = 2
    }

    public enum SessionChangeReasonCode
    {
        SessionLogon = 5
    }

    public class SessionChangedArguments
    {
        public int SessionId { get; set; }
        public SessionChangeReasonCode ReasonCode { get; set; }
    }

    public class InstallHostSettings
    {
    }

    public interface HostControl
    {
        void RequestAdditionalTime(TimeSpan timeRemaining);
        void Stop(TopshelfExitCode exitCode);
    }

    /// <summary>
    /// Where a service is registered: its key in the registry, as the Windows service manager keeps it,
    /// and, while it runs, a file holding the host's process id. The Mono registry is cached per
    /// process, so the id goes to a file that another process reads afresh.
    /// </summary>
    internal static class ServiceRegistration
    {
        public const string ServicesKey = @"SYSTEM\CurrentControlSet\Services\";
        public const string ImagePathValue = "ImagePath";

        public static string PidFile(string serviceName)
        {
            return Path.Combine(Path.GetTempPath(), serviceName + ".pid");
        }
    }

    public static class HostFactory
    {
        public static TopshelfExitCode Run(Action<HostConfigurator> configureCallback)
        {
            HostConfigurator configurator = new HostConfigurator(Environment.GetCommandLineArgs().Skip(1).ToArray());
            try
            {
                configureCallback(configurator);
                return configurator.Host();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return TopshelfExitCode.AbnormalExit;
            }
        }
    }

    public class HostConfigurator
    {
        private readonly string[] _args;
        private readonly Dictionary<string, Action<string>> _definitions = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);
        private Action<InstallHostSettings> _beforeInstall;
        private Action<InstallHostSettings> _afterInstall;
        private Action _afterUninstall;
        private IServiceRunner _service;
        private string _serviceName = "";
        private string _displayName = "";
        private string _description = "";

        internal Action<string> Log = Console.WriteLine;

        internal HostConfigurator(string[] args)
        {
            _args = args;
        }

        public void AddCommandLineDefinition(string name, Action<string> callback)
        {
            _definitions[name] = callback;
        }

        /// <summary>
        /// Hands each -Name:value argument to the callback defined for Name.
        /// </summary>
        public void ApplyCommandLine()
        {
            foreach (string arg in _args.Where(a => a.StartsWith("-")))
            {
                int colon = arg.IndexOf(':');
                Action<string> callback;
                if (colon > 1 && _definitions.TryGetValue(arg.Substring(1, colon - 1), out callback))
                {
                    callback(arg.Substring(colon + 1));
                }
            }
        }

        public void Service<T>(Action<ServiceConfigurator<T>> configureCallback) where T : class
        {
            ServiceConfigurator<T> configurator = new ServiceConfigurator<T>();
            configureCallback(configurator);
            _service = configurator;
        }

        public void BeforeInstall(Action<InstallHostSettings> callback) { _beforeInstall = callback; }
        public void AfterInstall(Action<InstallHostSettings> callback) { _afterInstall = callback; }
        public void AfterUninstall(Action callback) { _afterUninstall = callback; }
        public void SetServiceName(string name) { _serviceName = name; }
        public void SetDisplayName(string name) { _displayName = name; }
        public void SetDescription(string description) { _description = description; }

        // Windows account, start mode, shutdown and session notices and dependencies have no
        // meaning for a console host; they are accepted.
        public void RunAsNetworkService() { }
        public void StartAutomatically() { }
        public void EnableShutdown() { }
        public void EnableSessionChanged() { }
        public void DependsOn(string serviceName) { }
        public void DependsOnEventLog() { }

        internal TopshelfExitCode Host()
        {
            string verb = _args.FirstOrDefault(a => !a.StartsWith("-")) ?? "run";
            switch (verb.ToLowerInvariant())
            {
                case "install":
                    return Install();
                case "uninstall":
                    return Uninstall();
                case "run":
                    return RunService();
                // Topshelf also takes verbs such as start, stop and help; in this stub they, like
                // any other word, end here with AbnormalExit.
                default:
                    Console.WriteLine("Unknown command: " + verb);
                    return TopshelfExitCode.AbnormalExit;
            }
        }

        /// <summary>
        /// Topshelf refuses to install a service that is already installed, whereas this stub
        /// rewrites its key and returns Ok.
        /// </summary>
        private TopshelfExitCode Install()
        {
            InstallHostSettings settings = new InstallHostSettings();
            Log("Installing service " + _serviceName);
            _beforeInstall?.Invoke(settings);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceRegistration.ServicesKey + _serviceName))
            {
                key.SetValue(ServiceRegistration.ImagePathValue, Path.GetFullPath(Assembly.GetEntryAssembly().Location));
                key.SetValue("DisplayName", _displayName);
                key.SetValue("Description", _description);
            }
            _afterInstall?.Invoke(settings);
            Log("The " + _serviceName + " service was installed");
            return TopshelfExitCode.Ok;
        }

        /// <summary>
        /// Topshelf reports a service that is not installed, whereas here a missing key is ignored
        /// and the result is still Ok.
        /// </summary>
        private TopshelfExitCode Uninstall()
        {
            Log("Uninstalling service " + _serviceName);
            Registry.LocalMachine.DeleteSubKeyTree(ServiceRegistration.ServicesKey + _serviceName, false);
            _afterUninstall?.Invoke();
            Log("The " + _serviceName + " service was removed");
            return TopshelfExitCode.Ok;
        }

        private TopshelfExitCode RunService()
        {
            string pidFile = ServiceRegistration.PidFile(_serviceName);
            ConsoleHostControl control = new ConsoleHostControl();
            UnixSignal[] signals = { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) };
            Thread signalThread = new Thread(() =>
            {
                int index = UnixSignal.WaitAny(signals, -1);
                control.Shutdown = signals[index].Signum == Signum.SIGTERM;
                control.Stop(TopshelfExitCode.Ok);
            });
            signalThread.IsBackground = true;
            signalThread.Start();

            try
            {
                File.WriteAllText(pidFile, Syscall.getpid().ToString());
                Log("Starting " + _serviceName);
                if (!_service.Start(control))
                {
                    Log("The " + _serviceName + " service failed to start");
                    return TopshelfExitCode.AbnormalExit;
                }
                Log("The " + _serviceName + " service is now running, press Control+C to exit.");
                control.Stopped.WaitOne();

                if (control.Shutdown)
                {
                    Log("Shutting down " + _serviceName);
                    _service.Shutdown(control);
                }
                else
                {
                    Log("Stopping " + _serviceName);
                    _service.Stop(control);
                }
                Log("The " + _serviceName + " service has stopped");
                return control.ExitCode;
            }
            finally
            {
                File.Delete(pidFile);
            }
        }
    }

    internal interface IServiceRunner
    {
        bool Start(HostControl control);
        bool Stop(HostControl control);
        void Shutdown(HostControl control);
    }

    public class ServiceConfigurator<T> : IServiceRunner where T : class
    {
        private Func<T> _factory;
        private Func<T, HostControl, bool> _start;
        private Func<T, HostControl, bool> _stop;
        private Action<T, HostControl> _shutdown;
        private T _service;

        internal void ConstructUsing(Func<T> factory) { _factory = factory; }
        public void WhenStarted(Func<T, HostControl, bool> start) { _start = start; }
        public void WhenStopped(Func<T, HostControl, bool> stop) { _stop = stop; }
        public void WhenShutdown(Action<T, HostControl> shutdown) { _shutdown = shutdown; }

        // No session changes are raised on this machine.
        public void WhenSessionChanged(Action<T, HostControl, SessionChangedArguments> sessionChanged) { }

        bool IServiceRunner.Start(HostControl control)
        {
            _service = _factory();
            return _start(_service, control);
        }

        bool IServiceRunner.Stop(HostControl control)
        {
            return _stop(_service, control);
        }

        void IServiceRunner.Shutdown(HostControl control)
        {
            _shutdown?.Invoke(_service, control);
        }
    }

    internal class ConsoleHostControl : HostControl
    {
        internal readonly ManualResetEvent Stopped = new ManualResetEvent(false);
        internal TopshelfExitCode ExitCode = TopshelfExitCode.Ok;
        internal bool Shutdown;

        public void RequestAdditionalTime(TimeSpan timeRemaining)
        {
        }

        public void Stop(TopshelfExitCode exitCode)
        {
            ExitCode = exitCode;
            Stopped.Set();
        }
    }
}
