namespace v275Service.Service
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Net.Http;
    using System.Threading;
    using Common.Logging;
    using Topshelf;
    using Microsoft.Win32;
    using static v275Service.Program;

    class WinService
    {
        public ILog Log { get; private set; }
        private Thread MonitorThread { get; set; }
        private string _dataDir = "";
        private string _installDir = "";

        /// <summary>
        /// This constructor is not used by Ninject, which picks the ILog overload; with it the
        /// folder fields stay empty.
        /// </summary>
        public WinService(string dataDir, string installDir)
        {
            Log = LogManager.GetLogger("mylog");
            _dataDir = dataDir;
            _installDir = installDir;
        }

        public WinService(ILog logger)
        {
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            Log = logger;
        }

        public bool Start(HostControl hostControl)
        {
            Log.Info("WinService Start command received.");

            // Launch the system node program
            if (!LaunchSystemNode())
            {
                // A failed launch stops the host, yet Start still returns true so Topshelf treats
                // the start itself as complete.
                hostControl.Stop(TopshelfExitCode.ServiceNotInstalled);
            }

            return true;
        }

        public bool Stop(HostControl hostControl)
        {
            Log.Trace("WinService Stop command received.");

            int timeUntilShutdown = 10;
            // One extra second is requested beyond the shutdown wait the program is asked to
            // honour.
            hostControl.RequestAdditionalTime(TimeSpan.FromSeconds(timeUntilShutdown + 1));

            Log.Trace("Terminating the V275 processes");
            TakeDownProcesses(timeUntilShutdown);

            return true;
        }

        public bool SessionChanged(HostControl hostControl, SessionChangedArguments sessionArgs)
        {
            Log.Trace("SessionChanged Received: ID = " + sessionArgs.SessionId.ToString() + " : Reason = " + sessionArgs.ReasonCode.ToString());
            if (sessionArgs.ReasonCode == SessionChangeReasonCode.SessionLogon)
            {
                Log.Trace("    Detected that a User has Logged in");
            }

            return true;
        }

        public bool Pause(HostControl hostControl)
        {
            Log.Trace("WinService Pause command received.");

            return true;
        }

        public bool Continue(HostControl hostControl)
        {
            Log.Trace("WinService Continue command received.");

            return true;
        }

        public bool Shutdown(HostControl hostControl)
        {
            Log.Trace("WinService Shutdown command received.");

            return true;
        }

        private bool LaunchSystemNode()
        {
            bool rc = true;
            try
            {
                Log.Info("Service Starting, Attempting to Launch the System Node...");

                // A second start while a monitor thread exists fails and reports false to Start.
                if (MonitorThread != null)
                {
                    throw new Exception("Already Running");
                }

                using (Process Application = new Process())
                {
                    string configApplication = (string)Registry.GetValue(serviceRegistry, applicationImageRegistry, "");
                    string Image = !String.IsNullOrEmpty(configApplication) ? Path.GetFullPath(configApplication) : "";

                    object port = Registry.GetValue(serviceRegistry, systemServerPortRegistry, -1);
                    // As at install, a missing key gives 8080 while a missing value gives -1.
                    int systemServerPort = (port == null) ? 8080 : (int)port;

                    string configDataDir = (string)Registry.GetValue(serviceRegistry, dataDirectoryRegistry, "");
                    string DataDir = !String.IsNullOrEmpty(configDataDir) ? Path.GetFullPath(configDataDir) : "";

                    string configInstallDir = (string)Registry.GetValue(serviceRegistry, installDirectoryRegistry, "");
                    string InstallDir = !String.IsNullOrEmpty(configInstallDir) ? Path.GetFullPath(configInstallDir) : "";

                    string configLogFile = (string)Registry.GetValue(serviceRegistry, logFileRegistry, "");
                    string LogFile = !String.IsNullOrEmpty(configLogFile) ? Path.GetFullPath(configLogFile) : "";

                    object pause = Registry.GetValue(serviceRegistry, debugPauseRegistry, 0);
                    int DebugPause = (pause == null) ? 0 : (int)pause;

                    // Appended at the end of the command line args
                    string configArgAppend = (string)Registry.GetValue(serviceRegistry, argAppend, "");

                    // Each argument is quoted so paths containing spaces reach the program as
                    // single arguments; root is the folder holding the image.
                    string argString = string.Format("\"root={0}\" \"process=system\" \"webPort={1}\" \"install={2}\" \"data={3}\"",
                            System.IO.Path.GetDirectoryName(Image),
                            systemServerPort,
                            InstallDir,
                            DataDir);

                    // Further parameters
                    if (LogFile.Length > 0)
                    {
                        argString += string.Format(" \"log={0}\"", LogFile);
                    }

                    if (DebugPause > 0)
                    {
                        argString += string.Format(" \"debugPause={0}\"", DebugPause);
                    }

                    if (!String.IsNullOrEmpty(configArgAppend))
                    {
                        // Extra arguments are appended raw, unquoted, after all generated ones.
                        argString += string.Format(" {0}", configArgAppend);
                    }

                    Log.Trace(argString);

                    // The program is launched only when the image and both folders exist;
                    // otherwise the exception below is logged and start reports false.
                    if (File.Exists(Image) &&
                        Directory.Exists(DataDir) &&
                        Directory.Exists(InstallDir))
                    {
                        Application.StartInfo.FileName = Image;
                        // The working directory is the image folder, matching the root argument.
                        Application.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(Image);
                        Application.StartInfo.Arguments = argString;
                        rc = Application.Start();

                        if (rc == true)
                        {
                            // The Process object is disposed when this block ends, which does not
                            // stop the launched program.
                            MonitorThread = new Thread(ProcessMonitorThread);
                            MonitorThread.Start();
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("Image = {0}\nNo valid application image to run!", Image));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message);
                rc = false;
            }

            return rc;
        }

        /// <summary>
        /// Terminate all of the processes of the V275Service. This function returns after either a timeout has
        /// happened or the processes have completely stopped. 
        /// </summary>
        /// <param name="timeUntilShutdown">This argument indicates the number of seconds to keep attempting to 
        /// terminate the processes. After it has attempted for this amount of time, if there are still run
        /// away processes running they will get killed.</param>
        private void TakeDownProcesses(int timeUntilShutdown)
        {
            // Start the stopwatch
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // The call is not awaited, so the polling below begins while the request may still be
            // in flight; a timeout or a refused connection is logged there and nothing escapes it.
            SendShutdownMsg(timeUntilShutdown);

            bool timeLeft = false;

            // Wait for all the processes to go away or for a timeout
            Log.Trace("Checking for running processes with the nameV275");
            Process[] Processes = new Process[0];
            do
            {
                // The first check happens a full second after the request, giving the program time
                // to react.
                Thread.Sleep(1000);
                try
                {
                    Processes = Process.GetProcessesByName("V275");

                    // Timeout should occur 1 second AFTER the 'timeUntilShutdown' value
                    // so the system node can send back to ALL the connected users that it is shutting
                    // down.
                    timeLeft = stopWatch.ElapsedMilliseconds < (timeUntilShutdown + 2) * 1000;
                    Log.Trace(String.Format("Processes found: {0} : Time elapsed so far = {1}", Processes.Length, stopWatch.ElapsedMilliseconds));
                }
                catch (Exception ex)
                {
                    Log.Trace("Exception thrown getting the process list: " + ex.Message);
                }

            } while ((Processes.Length != 0) && timeLeft);

            if (timeLeft == false)
            {
                Log.Trace("Timed out waiting for processes to shut down");
            }

            // Kill the processes off
            foreach (Process process in Processes)
            {
                try
                {
                    process.Kill();

                    // Log the killing of the process
                    Log.Trace("Killed process");
                }
                catch (Exception)
                {
                    // If we get an exception, the process probably exited already and there is nothing more to do here.
                }
            }
        }

        // Set up a static HttpClient. The HttpClient adopts a handler, and 
        // opens a socket and holds it open until the handler is done being used.
        // The HttpClient also implements IDisposable, so according to design
        // should also be disposed. But if it is disposed, then the socket needs to
        // time out in TIMED WAIT state before being usable again. So, as per design it
        // would cause series failures when running multiple HttpClient requests. 
        // Hence, as a workaround, using a static HttpClient doesnt dispose the socket and 
        // doesnt create a new HttpClient. Allows the http call to timeout if it 
        // cant connect to anything.
        private static HttpClient NavigationServer = new HttpClient();
        /// <summary>
        /// The port is read afresh from the registry, so a change after install applies on the next
        /// stop.
        /// </summary>
        private async void SendShutdownMsg(int timeUntilShutdown)
        {
            object port = Registry.GetValue(serviceRegistry, systemServerPortRegistry, -1);
            int systemServerPort = (port == null) ? 8080 : (int)port;
            string uri = String.Format("http://127.0.0.1:{0}/api/printinspection/system/shutdown?timeUntilShutdown={1}",
                                        systemServerPort,
                                        timeUntilShutdown);

            Log.Trace("Sending shutdown REST command: " + uri);
            // The program receives the same seconds count so it can warn its users before it
            // exits.
            HttpRequestMessage Request = new HttpRequestMessage(HttpMethod.Put, uri);
            try
            {
                HttpResponseMessage response = await NavigationServer.SendAsync(Request);
                Log.Trace("HTTP shutdown command was sent: " + ((response.IsSuccessStatusCode) ? "success was returned" : "failed"));
            }
            catch (Exception e) when (e is OperationCanceledException || e is HttpRequestException)
            {
                Log.Trace("HTTP command to the gateway failed to send");
            }
        }

        private static async void ProcessMonitorThread()
        {
            // Set a short timeout
            NavigationServer.Timeout = TimeSpan.FromMilliseconds(500);
            HttpResponseMessage response = null;
            // The probe uses the configured port, read as SendShutdownMsg reads it.
            object port = Registry.GetValue(serviceRegistry, systemServerPortRegistry, -1);
            string uri = String.Format("http://127.0.0.1:{0}/ocr/product", (port == null) ? 8080 : (int)port);

            // Now attempt the navigation server
            const int maxAttempts = 40;

            // Up to 40 attempts of 500 ms each bound the wait to about 20 seconds when requests
            // time out.
            for (int count = 0; count < maxAttempts; count++)
            {
                HttpRequestMessage Request = new HttpRequestMessage(HttpMethod.Get, uri);
                try
                {
                    response = await NavigationServer.SendAsync(Request);
                    if (response.IsSuccessStatusCode)
                    {
                        break;
                    }
                }
                catch (Exception e) when (e is OperationCanceledException || e is HttpRequestException)
                {
                    // Ignore timeouts and refused connections. We want to retry
                }
            }
            if (response != null)
            {
                // Did we have a problem with the NavigationServer?
                bool earlyExit = !response.IsSuccessStatusCode;
            }
        }
    }
}
