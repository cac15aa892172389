/*
 * A window showing the service's status, a tree of the system server and its nodes with status
 * icons, and details for the clicked entry. The owning context pushes state in through
 * UpdateServer, UpdateServiceStatus, RestartComplete and EBusHasClosed, usually via Invoke. The
 * form asks for actions by raising RestartService and LaunchEBus. The logging toggle reads and
 * writes V275App.LogFile, where an empty path means logging is off.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using v275TrayApp.Controls;
using System.IO;
using System.Diagnostics;

namespace v275TrayApp
{
    public partial class ServiceForm : Form
    {
        private const double LEFT_RATIO = 33;

        /// <summary>
        /// The process last clicked in the tree, or null; while it is null, UpdateServer picks a
        /// default selection on every update.
        /// </summary>
        V275Process _selectedProc;
        SystemServer _server;

        /// <summary>
        /// Raised while SetLogButton changes Checked in code, so chkLogging_CheckedChanged ignores
        /// that change instead of reopening the folder dialog.
        /// </summary>
        bool _imChangingLogButton = false;

        public event Action RestartService;

        public event Action LaunchEBus;

        public ServiceForm()
        {
            InitializeComponent();

            ctlProcInfo.Visible = false;

            m_treeView.NodeMouseClick += M_treeView_NodeMouseClick;

            // The button starts out matching whether a log path is currently set.
            SetLogButton(IsLoggingOn());
        }

        /// <summary>
        /// A null server empties the tree. Otherwise the tree is rebuilt or updated in place, and
        /// the server is remembered for AskLogPath.
        /// </summary>
        public void UpdateServer( SystemServer server )
        {
            if( server == null )
            {
                m_treeView.Nodes.Clear();
                return;
            }

            // A rebuild happens only when the tree is empty or the child count differs: a server
            // whose 3 nodes already appear as 3 children is updated in place, while a fourth node
            // forces a full rebuild.
            if (m_treeView.Nodes.Count == 0 || m_treeView.Nodes[0].Nodes.Count != server.Nodes.Count)
            {
                m_treeView.Nodes.Clear();
                m_treeView.ImageList = imgListForTreeView;

                TreeNode serverNode = m_treeView.Nodes.Add("System Server");
                serverNode.ImageIndex = imgListForTreeView.Images.IndexOfKey("SystemServer.jpg");
                serverNode.Tag = server;

                UpdateProc(serverNode, server);

                if (serverNode != null && server.Nodes != null)
                {
                    foreach (Node node in server.Nodes)
                    {
                        // Each child is labelled from the node's Enumeration and CameraMac and
                        // tagged with the Node object so later refreshes and clicks can find it.
                        TreeNode nodeTreeNode = serverNode.Nodes.Add("Node " + node.Enumeration + " : " + node.CameraMac);
                        nodeTreeNode.Tag = node;

                        UpdateProc(nodeTreeNode, node);
                    }

                    serverNode.Expand();
                }
            }
            else
            {
                UpdateProc(m_treeView.Nodes[0], server);

                // Tags are compared by reference, so only tree nodes holding the very same Node
                // object are refreshed. Each server node is checked against every tree child.
                foreach (Node node in server.Nodes)
                {
                    foreach (TreeNode treeNode in m_treeView.Nodes[0].Nodes)
                    {
                        if (treeNode.Tag == node)
                            UpdateProc(treeNode, node);
                    }
                }
            }

            _server = server;

            // Setting SelectedNode does not raise NodeMouseClick, so this highlights the first
            // node, or the server if there are no nodes, without showing the info panel.
            if (_selectedProc == null && m_treeView.Nodes.Count > 0)
            {
                if (m_treeView.Nodes[0].Nodes.Count > 0)
                    m_treeView.SelectedNode = m_treeView.Nodes[0].Nodes[0];
                else
                    m_treeView.SelectedNode = m_treeView.Nodes[0];
            }
        }

        /// <summary>
        /// Picks the icon by image key. A server is running or not launched. A node is not
        /// launched, bad when running but not connected, or good. SelectedImageIndex is copied so
        /// that a selected entry keeps its status icon instead of the tree's default selected
        /// image.
        /// </summary>
        private void UpdateProc(TreeNode treeNode, V275Process proc)
        {
            if (proc.Type == V275ProcType.ProcServer)
            {
                if (proc.IsRunning)
                    treeNode.ImageIndex = imgListForTreeView.Images.IndexOfKey("SystemServer.png");
                else
                    treeNode.ImageIndex = imgListForTreeView.Images.IndexOfKey("ServerNotLaunched.png");
            }
            else if (proc.Type == V275ProcType.ProcNode)
            {
                if (!proc.IsRunning)
                    treeNode.ImageIndex = imgListForTreeView.Images.IndexOfKey("NodeNotLaunched.png");
                else 
                {
                    if (!proc.IsConnected)
                        treeNode.ImageIndex = imgListForTreeView.Images.IndexOfKey("NodeBad.png");
                    else
                        treeNode.ImageIndex = imgListForTreeView.Images.IndexOfKey("NodeGood.png");
                }

                // The details control is refreshed on every node update, whatever process it
                // currently shows.
                ctlProcInfo.UpdateDisplay();
            }

            treeNode.SelectedImageIndex = treeNode.ImageIndex;
        }

        /// <summary>
        /// The label shows the enum name. Running is dark green, Stopped is red, and any other
        /// state, such as a pending one, is black.
        /// </summary>
        public void UpdateServiceStatus( System.ServiceProcess.ServiceControllerStatus newStatus )
        {
            lblServiceStatus.Text = newStatus.ToString();

            if (newStatus == System.ServiceProcess.ServiceControllerStatus.Running)
                lblServiceStatus.ForeColor = Color.DarkGreen;
            else if (newStatus == System.ServiceProcess.ServiceControllerStatus.Stopped)
                lblServiceStatus.ForeColor = Color.Red;
            else
                lblServiceStatus.ForeColor = Color.Black;
        }

        private void M_treeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            Console.WriteLine("Node Clicked: " + e.Node.Tag);

            // Tags hold the SystemServer or a Node, both handled as V275Process. Any other tag
            // becomes null and hides the panel.
            UpdateInfoPanel(e.Node.Tag as V275Process);
        }

        private void UpdateInfoPanel( V275Process proc )
        {
            _selectedProc = proc;

            ctlProcInfo.Process = _selectedProc;
            ctlProcInfo.Visible = (proc != null);
        }

        /// <summary>
        /// Nothing happens when no handler is attached. After a Yes, the controls stay disabled
        /// until the owner calls RestartComplete.
        /// </summary>
        private void btnRestartService_Click(object sender, EventArgs e)
        {
            if (RestartService != null)
            {
                DialogResult res = MessageBox.Show(this, "Are you sure you want to restart the service?", "Restart Service",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                if (res == DialogResult.Yes)
                {
                    EnableAll(false);

                    RestartService();
                }
            }
        }

        public void RestartComplete()
        {
            EnableAll(true);
        }

        /// <summary>
        /// Shared by the restart flow: false before the restart is requested, true when it
        /// completes.
        /// </summary>
        private void EnableAll(bool enable)
        {
            btnRestartService.Enabled = enable;

            chkLogging.Enabled = enable;

            m_treeView.Enabled = enable;

            ctlProcInfo.Enabled = enable;

            Cursor = enable ? Cursors.Default : Cursors.WaitCursor;
        }

        bool IsLoggingOn()
        {
            return GetLogPath().Length > 0;
        }

        /// <summary>
        /// A null path or a thrown exception is reported as "", which IsLoggingOn treats as logging
        /// off.
        /// </summary>
        string GetLogPath()
        {
            try
            {
                string logPath = V275App.LogFile;

                return logPath == null ? "" : logPath;
            }
            catch( Exception exc )
            {
                Console.WriteLine("Exception thrown getting the log path: " + exc.Message);
            }

            return "";
        }

        /// <summary>
        /// Returns false only if setting V275App.LogFile throws.
        /// </summary>
        bool SetLogPath( string logPath )
        {
            try
            {
                V275App.LogFile = logPath;

                return true;
            }
            catch (Exception exc)
            {
                Console.WriteLine("Exception thrown setting the log path: " + exc.Message);
            }

            return false;
        }

        /// <summary>
        /// The folder chosen last time, used to preselect the dialog on the next enable.
        /// </summary>
        string _lastLogPath = "";

        /// <summary>
        /// When the button is checked, the user is asked for a folder and logging counts as on only
        /// if the setter succeeds and reading back returns the same path. When it is unchecked, the
        /// path is cleared, and a failed clear turns the button back on. The restart notice appears
        /// only when the state really changed.
        /// </summary>
        private void chkLogging_CheckedChanged(object sender, EventArgs e)
        {
            if( _imChangingLogButton )
                return;

            bool showedMessage = false;

            if( chkLogging.Checked )
            {
                bool logOn = false;

                string logPath = AskLogPath();

                // A cancelled dialog returns "", so the button springs back to unchecked with no
                // message.
                if (logPath.Length > 0 && SetLogPath(logPath) && GetLogPath() == logPath)
                {
                    logOn = true;
                    showedMessage = true;
                }

                SetLogButton(logOn);
            }
            else
            {
                showedMessage = SetLogPath("");

                SetLogButton(!showedMessage);
            }

            if( showedMessage )
            {
                MessageBox.Show(this, "Please Note that Changes to the Logging State will NOT take effect until you Restart the Service", "Logging State Changed");
            }
        }

        void SetLogButton( bool on )
        {
            _imChangingLogButton = true;

            chkLogging.Checked = on;
            chkLogging.Text = on ? "Disable Logging" : "Enable Logging";

            // The tooltip shows the active log folder, and it is blank when logging is off.
            toolTipLogging.SetToolTip(chkLogging, on ? GetLogPath() : "");

            _imChangingLogButton = false;
        }

        /// <summary>
        /// Returns "" when no server has been received yet or the dialog is cancelled. The dialog
        /// starts at the last chosen folder, or else at the directory part of the server's
        /// PathRoot.
        /// </summary>
        string AskLogPath()
        {
            if( _server != null )
            {
                ctlFolderBrowser.SelectedPath = _lastLogPath.Length > 0 ? _lastLogPath :
                    Path.GetDirectoryName(_server.PathRoot);

                if (this.ctlFolderBrowser.ShowDialog(this) == DialogResult.OK)
                {
                    _lastLogPath = ctlFolderBrowser.SelectedPath;

                    return ctlFolderBrowser.SelectedPath;
                }
            }

            return "";
        }

        /// <summary>
        /// The button stays disabled until the owner calls EBusHasClosed.
        /// </summary>
        private void btnEbus_Click(object sender, EventArgs e)
        {
            if (LaunchEBus != null)
            {
                LaunchEBus();

                btnEbus.Enabled = false;
            }
        }

        public void EBusHasClosed()
        {
            btnEbus.Enabled = true;
        }
    }
}
