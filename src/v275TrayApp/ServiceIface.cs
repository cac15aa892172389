/*
 * Wraps a Windows service by name. On construction it checks that the service exists and, if so,
 * starts a background task that polls its status and raises ServiceStatusChanged on each change.
 * Restart runs a stop-then-start sequence on a separate task, allows only one at a time, and
 * raises RestartComplete when done. Start and Stop block until the target status is reached or
 * their timeout passes. The instance itself is the lock shared by the poller and the restart flag.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace v275TrayApp
{
    public class ServiceIface
    {
        private string _serviceName = "";
        bool _isInstalled;
        bool _isRestarting = false;
        ServiceControllerStatus _status;
        ServiceController _service;

        /// <summary>
        /// Polling period in milliseconds, as passed to Thread.Sleep.
        /// </summary>
        const int SERVICE_CHECK_INTERVAL = 2000;              

        Task _serviceCheckTask;
        Task _restartTask;

        public event Action<ServiceControllerStatus> ServiceStatusChanged;
        public event Action RestartComplete;

        public ServiceIface(string serviceName)
        {
            _serviceName = serviceName;
            CheckService();
        }

        public bool IsInstalled
        {
            get { return _isInstalled; }
        }

        /// <summary>
        /// Each successful call starts another polling task. On failure the controller is dropped,
        /// so State, Start and Stop treat the service as absent.
        /// </summary>
        public void CheckService()
        {
            try
            {
                _service = new ServiceController(_serviceName);
                // The constructor doesn't look the service up; reading its status does, and
                // throws when the service isn't installed.
                _ = _service.Status;
                _isInstalled = true;

                _serviceCheckTask = new Task(CheckServiceState);
                _serviceCheckTask.Start();
            }
            catch
            {
                _service = null;
                _isInstalled = false;
            }
        }

        /// <summary>
        /// Returns false without doing anything while a restart is under way. The flag is tested
        /// and set under the lock, so two callers can't both start one.
        /// </summary>
        public bool Restart()
        {
            lock (this)
            {
                if (_isRestarting)
                    return false;
                
                _isRestarting = true;
                _restartTask = new Task(HandleRestart);
                _restartTask.Start();       
            }
            return true;
        }

        public void HandleRestart()
        {
            lock(this)
            {
                // Restart has set the flag already; a direct call sets it here.
                _isRestarting = true;
            }
            // Stop acts only on a Running service and Start only on a Stopped one. If the stop
            // doesn't finish within 12 seconds, the start is skipped, and RestartComplete is
            // raised either way.
            Stop(12);
            Start(5);
            lock(this)
            {
                _isRestarting = false;
            }
            if(RestartComplete != null)
            {
                RestartComplete();
            }
        }

        /// <summary>
        /// Returns true only if the service was Stopped and reached Running within the timeout. A
        /// timeout or start failure is logged and returns false.
        /// </summary>
        public bool Start( int timeoutSeconds)
        {
            if (_service != null)
            {
                if (_service.Status == ServiceControllerStatus.Stopped)
                {
                    try
                    {
                        _service.Start();
                        var timeout = TimeSpan.FromSeconds(timeoutSeconds);
                        _service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"Unable to Start Service: {e.Message}");
                    }
                }
            }
            return false;
        }

        public bool Stop(int timeoutSeconds)
        {
            if (_service != null)
            {
                if (_service.Status == ServiceControllerStatus.Running)
                {
                    try
                    {
                        _service.Stop();
                        var timeout = TimeSpan.FromSeconds(timeoutSeconds);
                        _service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine($"Unable to Stop Service: {e.Message}");
                    }
                }
            }
            return false;
        }

        public ServiceControllerStatus State
        {
            get
            {
                // With no controller, reports PausePending instead of throwing.
                if (_service == null)
                    return ServiceControllerStatus.PausePending;
                return _service.Status;
            }
        }

        private void CheckServiceState()
        {
            bool monitoring = true;
            while (monitoring)
            {
                ServiceControllerStatus? changedTo = null;
                lock (this)
                {
                    _service.Refresh();
                    // _status starts at 0, which matches no ServiceControllerStatus member, so the
                    // first pass always reports the current status as a change.
                    if (_status != _service.Status)
                    {
                        changedTo = _service.Status;
                    }
                    _status = _service.Status;
                }
                // Handlers run on the monitor thread once the lock is released, so a handler
                // that waits for the UI thread doesn't block a Restart asked there.
                if (changedTo != null && ServiceStatusChanged != null)
                {
                    ServiceStatusChanged(changedTo.Value);
                }

                System.Threading.Thread.Sleep(SERVICE_CHECK_INTERVAL);
            }
        }
    }
}
