/*
 * Tests the tray application's classes in this process against one real service install, shared
 * through the Tray collection. InstalledService copies the eBus player build into utilities/ebus
 * under its install folder and installs the service into this process's own registry. On disposal
 * it stops and uninstalls the service. Each TrayTests instance builds a fresh v275AppContext and
 * reaches its private fields and handlers by reflection through Field and Call. It drives buttons
 * and waits on UI state with Helpers.WaitFor, which pumps messages so posted updates get applied.
 * Dispose stops the service and closes every open form, so the next test finds the service
 * stopped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using v275TrayApp;
using v275TrayApp.Controls;
using Xunit;

namespace V275.Tests
{
    /// <summary>
    /// The service installed once, in this process's registry, with the V275 stand-in as its image
    /// and the eBUS player stand-in in its install folder.
    /// </summary>
    public class InstalledService : IDisposable
    {
        /// <summary>
        /// ServiceTests uses 18275, so this port is kept apart from it. The HTTP checks and the
        /// listener in the parse test use it.
        /// </summary>
        public const string Port = "18276";
        /// <summary>
        /// The eBus launch test finds the player copied under this folder.
        /// </summary>
        public readonly string InstallDir = Helpers.TempDir();

        public InstalledService()
        {
            // Each ServiceIface keeps a pool thread polling for good, and these tests make many.
            ThreadPool.SetMinThreads(64, 64);
            // Under Mono, Windows Forms' context sends every continuation to the first thread that
            // made a control, while xunit moves from pool thread to pool thread and waits for the
            // async void calls that a test starts; with the context off they run on the pool.
            WindowsFormsSynchronizationContext.AutoInstall = false;

            string ebus = Path.Combine(InstallDir, "utilities", "ebus");
            Directory.CreateDirectory(ebus);
            // Copies every file of the player build. Only the extensionless eBusPlayer64 is
            // renamed to end in .exe.
            foreach (string file in Directory.GetFiles(Path.Combine(Helpers.Root, "stubs", "EbusPlayer", "bin", Helpers.Configuration, "net10.0")))
            {
                string name = Path.GetFileName(file);
                File.Copy(file, Path.Combine(ebus, name == "eBusPlayer64" ? "eBusPlayer64.exe" : name));
            }
            // Marks the renamed player executable so it can be started directly.
            Process.Start("chmod", "+x " + Path.Combine(ebus, "eBusPlayer64.exe")).WaitForExit();

            string output;
            // A null registry installs into this process's own MONO_REGISTRY_PATH, which the tray
            // classes also read. The logging test finds values.xml through that same variable.
            Assert.Equal(0, Helpers.RunService(null, out output, "install", "-V275Image:" + Helpers.V275Image, "-SystemServerPort:" + Port,
                "-DataDirectory:" + Helpers.DataDir(), "-InstallDirectory:" + InstallDir));
        }

        public void Dispose()
        {
            // Stops the service, allowing up to 20 seconds, before uninstalling it.
            new ServiceIface("V275Service").Stop(20);
            string output;
            Helpers.RunService(null, out output, "uninstall");
        }
    }

    /// <summary>
    /// Ties InstalledService to the Tray collection, so it is built once before the first tray test
    /// and disposed after the last.
    /// </summary>
    [CollectionDefinition("Tray")]
    public class TrayCollection : ICollectionFixture<InstalledService>
    {
    }

    /// <summary>
    /// The tray app's jobs, through its own classes as v275AppContext joins them.
    /// </summary>
    [Collection("Tray")]
    public class TrayTests : IDisposable
    {
        readonly v275AppContext _context;
        readonly ServiceIface _service;
        /// <summary>
        /// Kept so Dispose, or the next AnswerDialogs call, can stop the previous timer.
        /// </summary>
        System.Windows.Forms.Timer _answerTimer;

        public TrayTests()
        {
            // With no arguments, the context uses the registered image, as the image test below
            // checks.
            _context = new v275AppContext(new string[0]);
            // The tests control the service through the context's own ServiceIface, so each state
            // change reaches the context's form.
            _service = Field<ServiceIface>(_context, "_service");
        }

        public void Dispose()
        {
            _answerTimer?.Dispose();
            _service.Stop(20);
            // ToList copies the open forms first, because closing a form removes it from
            // Application.OpenForms during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                form.Close();
            }
        }

        /// <summary>
        /// Looks only for non-public instance fields on the runtime type. A missing name gives
        /// null, and the following GetValue then throws.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        static void Call(object owner, string name, params object[] args)
        {
            owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
        }

        ServiceForm ShowWindow()
        {
            _context.ShowWindow(true);
            // The form is read back from the context's private _form field after ShowWindow.
            return Field<ServiceForm>(_context, "_form");
        }

        static int ImageOf(ServiceForm form, string key)
        {
            // The tree stores icons as ImageIndex values, so the tests compare them with the index
            // of a key in the form's image list.
            return form.imgListForTreeView.Images.IndexOfKey(key);
        }

        /// <summary>
        /// Answers each dialog that opens over the form by clicking its button with that text, and
        /// lists the titles of the dialogs answered.
        /// </summary>
        List<string> AnswerDialogs(string button)
        {
            List<string> answered = new List<string>();
            _answerTimer?.Dispose();
            // A modal dialog keeps the test thread inside the call that opened it. A Windows Forms
            // timer still ticks inside that modal loop, every 300 ms, and clicks the matching
            // button. The caller's list fills in later as dialogs are answered.
            _answerTimer = new System.Windows.Forms.Timer() { Interval = 300 };
            _answerTimer.Tick += (s, e) =>
            {
                // Every open form except ServiceForm is treated as a dialog. A dialog without a
                // button with that text is left open.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is ServiceForm)).ToList())
                {
                    Button found = AllControls(dialog).OfType<Button>().FirstOrDefault(b => b.Text == button);
                    if (found != null)
                    {
                        answered.Add(dialog.Text);
                        found.PerformClick();
                    }
                }
            };
            _answerTimer.Start();
            return answered;
        }

        static IEnumerable<Control> AllControls(Control parent)
        {
            // Recurses into child controls, so buttons nested in panels are found too.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(AllControls(c)));
        }

        [Fact]
        public void TrayIcon_ShowsItsMenu_AClickOpensIt_AndExitRemovesIt()
        {
            NotifyIcon icon = Field<NotifyIcon>(_context, "_notifyIcon");
            Assert.NotNull(icon.Icon);
            Assert.True(icon.Visible);
            // The middle item is the separator, whose text is empty.
            Assert.Equal(new[] { "Show V275 Service Window", "", "Exit" }, icon.ContextMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text));

            // OnClick is invoked by reflection because the click can't be raised from outside
            // NotifyIcon.
            Call(icon, "OnClick", EventArgs.Empty);
            Assert.True(icon.ContextMenuStrip.Visible);

            icon.ContextMenuStrip.Items[2].PerformClick();
            Assert.Null(icon.Icon);
        }

        [Fact]
        public void Window_ShowsTheServiceState()
        {
            ServiceForm form = ShowWindow();
            Label status = Field<Label>(form, "lblServiceStatus");
            // The fixture leaves the service stopped, and the restart button stays hidden.
            Assert.Equal("Stopped", status.Text);
            Assert.False(Field<Button>(form, "btnRestartService").Visible);

            Assert.True(_service.Start(10));
            Assert.True(Helpers.WaitFor(() => status.Text == "Running"));
            Assert.Equal(Color.DarkGreen, status.ForeColor);

            Assert.True(_service.Stop(20));
            Assert.True(Helpers.WaitFor(() => status.Text == "Stopped"));
            Assert.Equal(Color.Red, status.ForeColor);

            ServiceIface missing = new ServiceIface("NoSuchService");
            Assert.False(missing.IsInstalled);
            // For an uninstalled service, the form is passed whatever State reports, and the label
            // reads PausePending.
            form.UpdateServiceStatus(missing.State);
            Assert.Equal("PausePending", status.Text);
        }

        [Fact]
        public void Tree_ShowsTheServerAndItsNodes_RefreshedInPlace()
        {
            Assert.True(_service.Start(10));
            ServiceForm form = ShowWindow();
            TreeView tree = Field<TreeView>(form, "m_treeView");

            // The installed devices.json gives two nodes under the server. The first must show the
            // good icon and the second the bad one.
            Assert.True(Helpers.WaitFor(() => tree.Nodes.Count == 1 && tree.Nodes[0].Nodes.Count == 2 &&
                tree.Nodes[0].ImageIndex == ImageOf(form, "SystemServer.png") &&
                tree.Nodes[0].Nodes[0].ImageIndex == ImageOf(form, "NodeGood.png") &&
                tree.Nodes[0].Nodes[1].ImageIndex == ImageOf(form, "NodeBad.png")));
            Assert.Equal("System Server", tree.Nodes[0].Text);
            Assert.Equal("Node 2 : 00:11:1c:00:00:02", tree.Nodes[0].Nodes[1].Text);
            TreeNode first = tree.Nodes[0].Nodes[0];

            Assert.True(_service.Stop(20));
            Assert.True(Helpers.WaitFor(() => tree.Nodes[0].ImageIndex == ImageOf(form, "ServerNotLaunched.png")));
            // Refreshing after the stop must update the existing TreeNode objects, not rebuild the
            // tree.
            Assert.Same(first, tree.Nodes[0].Nodes[0]);
        }

        [Fact]
        public void ClickingANode_ShowsItInThePanel_AndConnectAndDisconnectChangeIt()
        {
            Assert.True(_service.Start(10));
            ServiceForm form = ShowWindow();
            TreeView tree = Field<TreeView>(form, "m_treeView");
            Assert.True(Helpers.WaitFor(() => tree.Nodes.Count == 1 && tree.Nodes[0].Nodes.Count == 2 &&
                tree.Nodes[0].Nodes[1].ImageIndex == ImageOf(form, "NodeBad.png")));
            TreeNode node = tree.Nodes[0].Nodes[1];
            V275ProcessInfoCtrl panel = Field<V275ProcessInfoCtrl>(form, "ctlProcInfo");
            Button connect = Field<Button>(panel, "btnConnect");
            Label info = Field<Label>(panel, "lblInfo");

            // Calls the tree's handler directly with a left click on the server node. The panel
            // shows server info and hides the connect button.
            Call(form, "M_treeView_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(tree.Nodes[0], MouseButtons.Left, 1, 0, 0));
            Assert.True(panel.Visible);
            Assert.Contains("System Server", info.Text);
            Assert.False(connect.Visible);

            Call(form, "M_treeView_NodeMouseClick", tree, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 1, 0, 0));
            Assert.Contains("Printer Model: Printer B", info.Text);
            Assert.Contains("Connected: No", info.Text);

            // Connect toggles the node. Both the node icon and the button text flip, and the
            // server's connection endpoint for device 2 confirms each change.
            connect.PerformClick();
            Assert.True(Helpers.WaitFor(() => node.ImageIndex == ImageOf(form, "NodeGood.png") && connect.Text == "Disconnect"));
            Assert.Contains("\"connected\":true", Helpers.Get(InstalledService.Port, "2/connection"));

            connect.PerformClick();
            Assert.True(Helpers.WaitFor(() => node.ImageIndex == ImageOf(form, "NodeBad.png") && connect.Text == "Connect"));
            Assert.Contains("\"connected\":false", Helpers.Get(InstalledService.Port, "2/connection"));
        }

        [Fact]
        public void EnableLogging_StoresTheChosenFolder_WhereTheProgramLogsOnceRestarted_AndDisableClearsIt()
        {
            string logDir = Helpers.TempDir();
            // A separate context whose image lives in a new temp folder. The folder dialog opens
            // there, so pressing OK selects logDir.
            v275AppContext context = new v275AppContext(new[] { "-v275image=" + Path.Combine(logDir, "V275") });
            context.ShowWindow(true);
            ServiceForm form = Field<ServiceForm>(context, "_form");
            CheckBox logging = Field<CheckBox>(form, "chkLogging");
            List<string> answered = AnswerDialogs("OK");

            // The folder dialog starts in the image's folder, and OK keeps it.
            logging.Checked = true;

            Assert.Equal(logDir, V275App.LogFile);
            Assert.Equal("Disable Logging", logging.Text);
            Assert.Equal(logDir, Field<ToolTip>(form, "toolTipLogging").GetToolTip(logging));
            Assert.Contains("Logging State Changed", answered);
            Assert.True(_service.Start(10));
            // Once the service starts, the program writes V275.log into the chosen folder.
            Assert.True(Helpers.WaitFor(() => File.Exists(Path.Combine(logDir, "V275.log"))));

            logging.Checked = false;

            Assert.Equal("", V275App.LogFile);
            Assert.Equal("Enable Logging", logging.Text);
            // Disabling logging shows the same confirmation dialog a second time.
            Assert.Equal(2, answered.Count(t => t == "Logging State Changed"));
        }

        [Fact]
        public void EnableLogging_CancelledOrNotStored_LeavesLoggingOff()
        {
            ServiceForm form = ShowWindow();
            CheckBox logging = Field<CheckBox>(form, "chkLogging");
            List<string> answered = AnswerDialogs("Cancel");

            // Cancelling the folder dialog leaves logging off and shows no confirmation.
            logging.Checked = true;

            Assert.Equal("", V275App.LogFile);
            Assert.Equal("Enable Logging", logging.Text);
            Assert.DoesNotContain("Logging State Changed", answered);

            // A registry that can't be written: the setting fails and the button stays off.
            string values = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", "software", "omron", "v275service", "values.xml");
            // Replacing values.xml with a directory of the same name makes the registry write
            // fail.
            File.Move(values, values + ".saved");
            Directory.CreateDirectory(values);
            answered = AnswerDialogs("OK");
            try
            {
                logging.Checked = true;

                Assert.False(logging.Checked);
                Assert.Equal("Enable Logging", logging.Text);
                Assert.DoesNotContain("Logging State Changed", answered);
            }
            finally
            {
                // Restores the file and LogFile even if an assertion fails, because later tests
                // share this install.
                Directory.Delete(values);
                File.Move(values + ".saved", values);
                V275App.LogFile = "";
            }
        }

        [Fact]
        public void LaunchEBusPlayer_StartsIt_AndTheButtonWaitsForItsEnd()
        {
            ServiceForm form = ShowWindow();
            Button ebus = Field<Button>(form, "btnEbus");

            ebus.PerformClick();

            // The button is disabled while the player runs. Waiting one more second on a condition
            // that is never true checks that it doesn't re-enable early.
            Assert.False(ebus.Enabled);
            Assert.True(Helpers.WaitFor(() => Process.GetProcessesByName("eBUSPlayer64").Length == 1));
            Helpers.WaitFor(() => false, 1);
            Assert.False(ebus.Enabled);

            // Killing the player must re-enable the button.
            Process.GetProcessesByName("eBUSPlayer64")[0].Kill();
            Assert.True(Helpers.WaitFor(() => ebus.Enabled));
        }

        [Fact]
        public void Restart_StopsAndStartsTheService_AndRaisesRestartComplete()
        {
            Assert.True(_service.Start(10));
            Assert.True(Helpers.WaitFor(() => Helpers.Get(InstalledService.Port, "devices") != null));
            string pidFile = Path.Combine(Path.GetTempPath(), "V275Service.pid");
            // The service records its host's process id in V275Service.pid in the temp folder. A
            // different id after the restart shows that a new host started.
            string firstHost = File.ReadAllText(pidFile);
            bool complete = false;
            // The flag can be set from another thread once Restart finishes.
            _service.RestartComplete += () => complete = true;

            Assert.True(_service.Restart());

            Assert.True(Helpers.WaitFor(() => complete, 30));
            Assert.Equal(ServiceControllerStatus.Running, _service.State);
            Assert.NotEqual(firstHost, File.ReadAllText(pidFile));
        }

        [Fact]
        public void ARestartAsked_WhileAStateChangeWaitsForTheWindow_GoesAhead()
        {
            ServiceForm form = ShowWindow();
            Label status = Field<Label>(form, "lblServiceStatus");
            Assert.True(_service.Start(10));
            Assert.True(Helpers.WaitFor(() => status.Text == "Running"));
            bool complete = false;
            _service.RestartComplete += () => complete = true;

            // The window's thread pumps no messages while the service stops and a while after,
            // so the monitor's update for the stop waits for it; then that thread waits for a restart.
            Assert.True(_service.Stop(20));
            // The sleep keeps this thread from pumping, so the form's update for the stop stays
            // queued. Restart then runs on another thread and must return within 2 seconds instead
            // of blocking on that queued update.
            Thread.Sleep(2500);
            Thread restart = new Thread(() => _service.Restart());
            restart.Start();
            bool wentAhead = restart.Join(2000);

            // Pumping resumes inside WaitFor, letting the queued updates run.
            Assert.True(Helpers.WaitFor(() => complete && status.Text == "Running", 30));
            Assert.True(wentAhead);
        }

        [Fact]
        public void ImageOnTheCommandLine_SetsPathRoot_ElseTheRegisteredImage()
        {
            v275AppContext context = new v275AppContext(new[] { "-v275image=/opt/v275/V275" });

            // PathRoot is the command-line image when one is given, and otherwise the registered
            // V275Image.
            Assert.Equal("/opt/v275/V275", Field<SystemServer>(context, "_server").PathRoot);
            Assert.Equal(Helpers.V275Image, Field<SystemServer>(_context, "_server").PathRoot);
        }

        [Fact]
        public void ANodeThatDoesNotAnswer_IsNotRunning()
        {
            NodeDeviceJson json = new NodeDeviceJson() { enumeration = 1 };
            Node node = new Node(json);
            // The node starts as running. Update then finds no device answering for enumeration 1,
            // reports 1 through StatusChanged and clears IsRunning.
            node.IsRunning = true;
            int reported = 0;
            node.StatusChanged += enumeration => reported = enumeration;

            node.Update(json);

            Assert.True(Helpers.WaitFor(() => reported == 1));
            Assert.False(node.IsRunning);
        }

        [Fact]
        public void ADeviceListThatDoesNotParse_ShowsTheServerRunning_WithNoNodes()
        {
            // This relies on the service being stopped, so the fixture's port is free. The
            // listener answers every request with text that is not a device list.
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + InstalledService.Port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext request = listener.GetContext();
                    byte[] body = System.Text.Encoding.UTF8.GetBytes("not a device list");
                    request.Response.OutputStream.Write(body, 0, body.Length);
                    request.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                // With an empty path root, the server polls the port and gets the unparsable body.
                // It must still count as running, with no nodes.
                SystemServer server = new SystemServer("");
                bool updated = false;
                server.NodesUpdated += () => updated = true;

                Assert.True(Helpers.WaitFor(() => updated));
                Assert.True(server.IsRunning);
                Assert.Empty(server.Nodes);
            }
            finally
            {
                listener.Close();
            }
        }

        [Theory]
        [InlineData("{ \"group\": { \"param\": { \"type\": \"int\", \"description\": \"d\", \"value\": \"1\", \"default\": \"0\" } } }", true)]
        [InlineData("{ \"group\": ", false)]
        [InlineData(null, false)]
        public void ConfigFile_LoadsOnlyAFileThatParses(string json, bool loaded)
        {
            string path = Path.Combine(Helpers.TempDir(), "config.json");
            // In the null case no file is written, so Load gets a missing path. Truncated JSON
            // also returns false.
            if (json != null)
            {
                File.WriteAllText(path, json);
            }

            Assert.Equal(loaded, new ConfigFile().Load(path));
        }
    }
}
