// Stand-in for the Windows service manager's ServiceController, which Mono doesn't implement.
// It controls a service that the Topshelf stand-in (stubs/Topshelf) has installed: the
// registration is its key under HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services, and while
// the host runs, a file in the temporary folder holds its process id.
namespace System.ServiceProcess
{
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Microsoft.Win32;
    using Mono.Unix.Native;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        private readonly string _serviceName;

        /// <summary>
        /// As with the service manager, the service is looked up only when it is used.
        /// </summary>
        public ServiceController(string name)
        {
            _serviceName = name;
        }

        /// <summary>
        /// Running while the host process that the id file names lives.
        /// </summary>
        public ServiceControllerStatus Status
        {
            get
            {
                ImagePath();
                return HostProcessId() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Status is read afresh each time, so there is nothing to refresh.
        /// </summary>
        public void Refresh()
        {
        }

        /// <summary>
        /// Starts the registered host, which runs the service in the background.
        /// </summary>
        public void Start()
        {
            Process.Start(new ProcessStartInfo(ImagePath()) { UseShellExecute = false }).Dispose();
        }

        /// <summary>
        /// Asks the running host to stop, as Ctrl+C does.
        /// </summary>
        public void Stop()
        {
            int pid = HostProcessId();
            if (pid > 0)
            {
                Syscall.kill(pid, Signum.SIGINT);
            }
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch stopWatch = Stopwatch.StartNew();
            while (Status != desiredStatus)
            {
                if (stopWatch.Elapsed > timeout)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// The registered host; a service that isn't installed throws.
        /// </summary>
        private string ImagePath()
        {
            string imagePath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\" + _serviceName, "ImagePath", null) as string;
            if (String.IsNullOrEmpty(imagePath))
            {
                throw new InvalidOperationException("Service " + _serviceName + " was not found on computer '.'.");
            }
            return imagePath;
        }

        private int HostProcessId()
        {
            try
            {
                int pid = int.Parse(File.ReadAllText(Path.Combine(Path.GetTempPath(), _serviceName + ".pid")));
                using (Process host = Process.GetProcessById(pid))
                {
                    return host.HasExited ? 0 : pid;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }
    }
}
