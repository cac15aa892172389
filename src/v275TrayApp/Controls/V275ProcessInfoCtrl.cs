/*
 * Shows the fields of one V275Process in a label and, for a node, a button that connects or
 * disconnects it. Setting Process redraws at once. After that, the text and the button change only
 * when UpdateDisplay is called again. A click calls Connect or Disconnect on the node without
 * redrawing.
 */
using System;
using System.Windows.Forms;

namespace v275TrayApp.Controls
{
    /// <summary>
    /// The panel beside the tree: the fields of the selected process and, for a node, a button
    /// that connects or disconnects it.
    /// </summary>
    public class V275ProcessInfoCtrl : UserControl
    {
        private V275Process _process;
        private Label lblInfo;
        private Button btnConnect;

        public V275ProcessInfoCtrl()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnConnect = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblInfo.Font = new System.Drawing.Font("Verdana", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Padding = new System.Windows.Forms.Padding(6);
            this.lblInfo.Size = new System.Drawing.Size(336, 240);
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(10, 250);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(130, 43);
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // V275ProcessInfoCtrl
            // 
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.lblInfo);
            this.Name = "V275ProcessInfoCtrl";
            this.Size = new System.Drawing.Size(336, 385);
            this.ResumeLayout(false);
        }

        public V275Process Process
        {
            get { return _process; }
            set
            {
                _process = value;
                UpdateDisplay();
            }
        }

        public void UpdateDisplay()
        {
            if (_process == null)
            {
                lblInfo.Text = "";
                btnConnect.Visible = false;
            }
            else if (_process.Type == V275ProcType.ProcServer)
            {
                // The cast assumes that a process of type ProcServer is a SystemServer, as the
                // SystemServer constructor sets. Any other subclass that set this type would throw
                // InvalidCastException here.
                lblInfo.Text = "System Server\n\n" +
                    "Running: " + (_process.IsRunning ? "Yes" : "No") + "\n" +
                    "Image: " + ((SystemServer)_process).PathRoot;
                btnConnect.Visible = false;
            }
            else
            {
                lblInfo.Text = "Node " + _process.Enumeration + "\n\n" +
                    "Camera MAC: " + _process.CameraMac + "\n" +
                    "IP Address: " + _process.IpAddress + "\n" +
                    "Port: " + _process.Port + "\n" +
                    "Manager Status: " + _process.ManagerStatus + "\n" +
                    "Printer Model: " + _process.PrinterModel + "\n" +
                    "Running: " + (_process.IsRunning ? "Yes" : "No") + "\n" +
                    "Connected: " + (_process.IsConnected ? "Yes" : "No");
                // The caption reflects IsConnected as read now, so after a click it keeps its old
                // text until UpdateDisplay runs again.
                btnConnect.Text = _process.IsConnected ? "Disconnect" : "Connect";
                btnConnect.Visible = true;
            }
        }

        private void btnConnect_Click(object sender, EventArgs e)
        {
            // The server and a null process give no node, so a click does nothing for them. The
            // button is hidden in both cases anyway.
            Node node = _process as Node;
            if (node != null)
            {
                if (node.IsConnected)
                    node.Disconnect();
                else
                    node.Connect();
            }
        }
    }
}
