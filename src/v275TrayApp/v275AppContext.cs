/*
 * A tray application context that owns the notify icon and its menu. It reads the image path from
 * the command line and creates the SystemServer and the ServiceIface, whose events it forwards to
 * the form through Invoke. The form is created on the first ShowWindow(true) and dropped when
 * closed, so the forwarding handlers check _form for null. Launching EBus starts an external
 * program, and a background task polls for its exit.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Windows.Forms;
using v275TrayApp.Properties;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace v275TrayApp
{
    class v275AppContext : ApplicationContext
    {
        private const string SERVICE_NAME = "V275Service";
        private const string EXE_NAME = "V275";
        /// <summary>
        /// Appended to V275App.InstallDir, so the install directory must not end in a backslash or
        /// the path gets a doubled separator.
        /// </summary>
        private const string EBUS_UTILITYPATH = "\\utilities\\ebus\\eBusPlayer64.exe";
        private ServiceForm _form = null;
        private NotifyIcon _notifyIcon;
        private System.ComponentModel.Container _components;
        private SystemServer _server = null;
        private ServiceIface _service = null;
        /// <summary>
        /// Filled from a "-v275image=" argument. It stays empty when that argument is absent and is
        /// passed to SystemServer.
        /// </summary>
        private string _imagePath = "";

        public v275AppContext(string[] cmdLineArgs )
        {
            InitializeContext();

            // Parsing has to come before the SystemServer is constructed, because the constructor
            // receives _imagePath.
            ParseCmdLine(cmdLineArgs);

            _server = new SystemServer(_imagePath);
            _server.NodesUpdated += _server_NodesUpdated;

            _service = new ServiceIface(SERVICE_NAME);
            _service.ServiceStatusChanged += _service_ServiceStatusChanged;
            _service.RestartComplete += _service_RestartComplete;
        }

        /// <summary>
        /// Invoke runs RestartComplete on the form's UI thread so its controls are touched only
        /// from that thread.
        /// </summary>
        private void _service_RestartComplete()
        {
            if (_form != null)
                _form.Invoke(new Action(_form.RestartComplete));
        }

        private void _service_ServiceStatusChanged(ServiceControllerStatus newStatus)
        {
            _server.IsRunning = true;

            // The UI thread may close the form at any time: it is read once, and a form that has
            // no window, or no longer has one, misses the update.
            ServiceForm form = _form;
            try
            {
                if (form != null)
                    form.Invoke(new Action<ServiceControllerStatus>(form.UpdateServiceStatus), newStatus );
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void _server_NodesUpdated()
        {
            if (_form != null)
                _form.Invoke(new Action<SystemServer>(_form.UpdateServer), _server);
        }

        private void InitializeContext()
        {
            _components = new System.ComponentModel.Container();
            _notifyIcon = new System.Windows.Forms.NotifyIcon(_components)
            {
                ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(),
                Icon = Resources.V275Tray,
                Text = "V275 Service Viewer",
                Visible = true,
                BalloonTipText = "V275 Service Manager"
            };

            _notifyIcon.Click += _notifyIcon_Click;
            _notifyIcon.DoubleClick += _notifyIcon_DoubleClick;

            _notifyIcon.ContextMenuStrip.Items.Add("Show V275 Service Window", null, ShowWindowClicked);
            _notifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
            _notifyIcon.ContextMenuStrip.Items.Add("Exit", null, ExitAppClicked);
        }

        /// <summary>
        /// Each argument is split on '='. Only arguments with exactly two parts are considered, and
        /// the key is compared case-insensitively: "-V275Image=x" sets the path to "x", while
        /// "-v275image=a=b" has three parts and is ignored.
        /// </summary>
        private void ParseCmdLine( string[] cmdLineArgs )
        {
            foreach( string arg in cmdLineArgs )
            {
                string[] parts = arg.Split(new char[] { '=' } );
                if( parts.Length == 2 )
                {
                    string key = parts[0];
                    string val = parts[1];

                    if ( key.ToLower() == "-v275image" )
                        _imagePath = val;
                }
            }
        }

        private void _notifyIcon_Click(object sender, EventArgs e)
        {
            // A single click opens the same menu as a right click, at the cursor.
            _notifyIcon.ContextMenuStrip.Show(Cursor.Position.X, Cursor.Position.Y);
            _notifyIcon.ContextMenuStrip.Visible = true;
        }

        private void _notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            // The balloon is requested for 2000 milliseconds.
            _notifyIcon.ShowBalloonTip(2000);
        }

        #region control action handlers

        /// <summary>
        /// The form's handlers are hooked once, when it is created. Current service state and
        /// server data are pushed before Show so the window opens up to date.
        /// </summary>
        public void ShowWindow( bool show )
        {
            if (show)
            {
                if (_form == null)
                {
                    _form = new ServiceForm();
                    _form.FormClosed += _form_FormClosed;
                    _form.RestartService += _form_RestartService;
                    _form.LaunchEBus += _form_LaunchEBus;
                }

                _form.UpdateServiceStatus( _service.State );
                _form.UpdateServer(_server);

                _form.Show();
            }
            else
            {
                _form.Hide();
            }
        }

        /// <summary>
        /// The using block disposes only the Process object, and the launched program keeps
        /// running. The monitor task starts only when Start reports that a new process began.
        /// </summary>
        private void _form_LaunchEBus()
        {
            using (Process exeProcess = new Process())
            {
                exeProcess.StartInfo.FileName = V275App.InstallDir + EBUS_UTILITYPATH;
                exeProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(exeProcess.StartInfo.FileName);

                if (exeProcess.Start())
                {
                    Task monitor = new Task(MonitorEbusPlayer);
                    monitor.Start();
                }
            }
        }

        /// <summary>
        /// Checks every 3 seconds for a process named eBUSPlayer64. Once none is found while a form
        /// exists, it re-enables the launch button on the UI thread and ends.
        /// </summary>
        private void MonitorEbusPlayer()
        {
            while (true)
            {
                if (System.Diagnostics.Process.GetProcessesByName("eBUSPlayer64").Length == 0 && _form != null)
                {
                    Console.WriteLine("Ebus player has closed");
                    _form.Invoke(new Action(_form.EBusHasClosed));

                    return;
                }

                Thread.Sleep(3000);
            }
        }

        private void _form_RestartService()
        {
            _service.Restart();
        }

        private void ShowWindowClicked(object sender, EventArgs e)
        {
            ShowWindow( true );
        }

        private void ExitAppClicked(object sender, EventArgs e)
        {
            _notifyIcon.Icon = null; // Hide tray icon, otherwise it will remain shown until user mouses over it

            Application.Exit();
        }

        /// <summary>
        /// Clearing _form makes the next ShowWindow(true) build a fresh form and stops event
        /// forwarding until then.
        /// </summary>
        private void _form_FormClosed(object sender, FormClosedEventArgs e)
        {
            lock (this)
            {
                // Unhook form events
                _form.FormClosed -= _form_FormClosed;
                _form.RestartService -= _form_RestartService;

                _form = null;
            }
        }

        #endregion
    }
}
