namespace v275TrayApp
{
    partial class ServiceForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceForm));
            this.imgListForTreeView = new System.Windows.Forms.ImageList(this.components);
            this.topPanel = new System.Windows.Forms.Panel();
            this.btnEbus = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.chkLogging = new System.Windows.Forms.CheckBox();
            this.lblServiceStatus = new System.Windows.Forms.Label();
            this.lblServiceTitle = new System.Windows.Forms.Label();
            this.btnRestartService = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_treeView = new System.Windows.Forms.TreeView();
            this.label4 = new System.Windows.Forms.Label();
            this.rightPanel = new System.Windows.Forms.Panel();
            this.ctlProcInfo = new v275TrayApp.Controls.V275ProcessInfoCtrl();
            this.ctlFolderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            this.toolTipLogging = new System.Windows.Forms.ToolTip(this.components);
            this.topPanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.rightPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgListForTreeView
            // 
            this.imgListForTreeView.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imgListForTreeView.ImageStream")));
            this.imgListForTreeView.TransparentColor = System.Drawing.Color.Transparent;
            this.imgListForTreeView.Images.SetKeyName(0, "NodeBad.png");
            this.imgListForTreeView.Images.SetKeyName(1, "NodeNotLaunched.png");
            this.imgListForTreeView.Images.SetKeyName(2, "ServerNotLaunched.png");
            this.imgListForTreeView.Images.SetKeyName(3, "SystemServer.png");
            this.imgListForTreeView.Images.SetKeyName(4, "NodeGood.png");
            // 
            // topPanel
            // 
            this.topPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.topPanel.BackColor = System.Drawing.Color.Transparent;
            this.topPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.topPanel.Controls.Add(this.btnEbus);
            this.topPanel.Controls.Add(this.label2);
            this.topPanel.Controls.Add(this.chkLogging);
            this.topPanel.Controls.Add(this.lblServiceStatus);
            this.topPanel.Controls.Add(this.lblServiceTitle);
            this.topPanel.Controls.Add(this.btnRestartService);
            this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.topPanel.Location = new System.Drawing.Point(0, 0);
            this.topPanel.Margin = new System.Windows.Forms.Padding(2);
            this.topPanel.Name = "topPanel";
            this.topPanel.Size = new System.Drawing.Size(826, 86);
            this.topPanel.TabIndex = 3;
            // 
            // btnEbus
            // 
            this.btnEbus.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.btnEbus.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnEbus.Image = ((System.Drawing.Image)(resources.GetObject("btnEbus.Image")));
            this.btnEbus.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnEbus.Location = new System.Drawing.Point(550, 33);
            this.btnEbus.Margin = new System.Windows.Forms.Padding(2);
            this.btnEbus.Name = "btnEbus";
            this.btnEbus.Size = new System.Drawing.Size(146, 43);
            this.btnEbus.TabIndex = 16;
            this.btnEbus.Text = "Launch EBus Player";
            this.btnEbus.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnEbus.UseVisualStyleBackColor = false;
            this.btnEbus.Click += new System.EventHandler(this.btnEbus_Click);
            // 
            // label2
            // 
            this.label2.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label2.Dock = System.Windows.Forms.DockStyle.Top;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.14286F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.label2.Location = new System.Drawing.Point(0, 0);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(824, 25);
            this.label2.TabIndex = 15;
            this.label2.Text = "V275 Service Status";
            // 
            // chkLogging
            // 
            this.chkLogging.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkLogging.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.chkLogging.FlatAppearance.CheckedBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(200)))), ((int)(((byte)(255)))), ((int)(((byte)(200)))));
            this.chkLogging.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.chkLogging.Image = ((System.Drawing.Image)(resources.GetObject("chkLogging.Image")));
            this.chkLogging.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.chkLogging.Location = new System.Drawing.Point(416, 33);
            this.chkLogging.Margin = new System.Windows.Forms.Padding(2);
            this.chkLogging.Name = "chkLogging";
            this.chkLogging.Size = new System.Drawing.Size(130, 43);
            this.chkLogging.TabIndex = 14;
            this.chkLogging.Text = "Enable Logging";
            this.chkLogging.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.chkLogging.UseVisualStyleBackColor = false;
            this.chkLogging.CheckedChanged += new System.EventHandler(this.chkLogging_CheckedChanged);
            // 
            // lblServiceStatus
            // 
            this.lblServiceStatus.AutoSize = true;
            this.lblServiceStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServiceStatus.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(64)))), ((int)(((byte)(0)))));
            this.lblServiceStatus.Location = new System.Drawing.Point(161, 45);
            this.lblServiceStatus.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblServiceStatus.Name = "lblServiceStatus";
            this.lblServiceStatus.Size = new System.Drawing.Size(76, 20);
            this.lblServiceStatus.TabIndex = 4;
            this.lblServiceStatus.Text = "Running";
            // 
            // lblServiceTitle
            // 
            this.lblServiceTitle.AutoSize = true;
            this.lblServiceTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblServiceTitle.Location = new System.Drawing.Point(53, 45);
            this.lblServiceTitle.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.lblServiceTitle.Name = "lblServiceTitle";
            this.lblServiceTitle.Size = new System.Drawing.Size(109, 20);
            this.lblServiceTitle.TabIndex = 3;
            this.lblServiceTitle.Text = "The Service Is";
            // 
            // btnRestartService
            // 
            this.btnRestartService.BackColor = System.Drawing.SystemColors.AppWorkspace;
            this.btnRestartService.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.btnRestartService.Image = ((System.Drawing.Image)(resources.GetObject("btnRestartService.Image")));
            this.btnRestartService.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnRestartService.Location = new System.Drawing.Point(282, 33);
            this.btnRestartService.Margin = new System.Windows.Forms.Padding(2);
            this.btnRestartService.Name = "btnRestartService";
            this.btnRestartService.Size = new System.Drawing.Size(130, 43);
            this.btnRestartService.TabIndex = 1;
            this.btnRestartService.Text = "Restart Service";
            this.btnRestartService.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnRestartService.UseVisualStyleBackColor = false;
            this.btnRestartService.Visible = false;
            this.btnRestartService.Click += new System.EventHandler(this.btnRestartService_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.m_treeView);
            this.panel1.Controls.Add(this.label4);
            this.panel1.Controls.Add(this.rightPanel);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 86);
            this.panel1.Margin = new System.Windows.Forms.Padding(2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(826, 414);
            this.panel1.TabIndex = 4;
            // 
            // m_treeView
            // 
            this.m_treeView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_treeView.BackColor = System.Drawing.SystemColors.Control;
            this.m_treeView.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_treeView.Font = new System.Drawing.Font("Verdana", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_treeView.HideSelection = false;
            this.m_treeView.ImageIndex = 4;
            this.m_treeView.ImageList = this.imgListForTreeView;
            this.m_treeView.Location = new System.Drawing.Point(2, 28);
            this.m_treeView.Margin = new System.Windows.Forms.Padding(2);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.SelectedImageIndex = 0;
            this.m_treeView.ShowNodeToolTips = true;
            this.m_treeView.Size = new System.Drawing.Size(483, 386);
            this.m_treeView.TabIndex = 6;
            // 
            // label4
            // 
            this.label4.BackColor = System.Drawing.SystemColors.ActiveBorder;
            this.label4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.14286F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(827, 27);
            this.label4.TabIndex = 7;
            this.label4.Text = "Configured Nodes";
            // 
            // rightPanel
            // 
            this.rightPanel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.rightPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.rightPanel.BackColor = System.Drawing.SystemColors.Control;
            this.rightPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.rightPanel.Controls.Add(this.ctlProcInfo);
            this.rightPanel.Location = new System.Drawing.Point(486, 28);
            this.rightPanel.Margin = new System.Windows.Forms.Padding(2);
            this.rightPanel.Name = "rightPanel";
            this.rightPanel.Size = new System.Drawing.Size(338, 387);
            this.rightPanel.TabIndex = 5;
            // 
            // ctlProcInfo
            // 
            this.ctlProcInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ctlProcInfo.Location = new System.Drawing.Point(0, 0);
            this.ctlProcInfo.Name = "ctlProcInfo";
            this.ctlProcInfo.Process = null;
            this.ctlProcInfo.Size = new System.Drawing.Size(336, 385);
            this.ctlProcInfo.TabIndex = 0;
            // 
            // ctlFolderBrowser
            // 
            this.ctlFolderBrowser.Description = "Select the Folder Where Log Files Will be Written";
            // 
            // ServiceForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(826, 500);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.topPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ServiceForm";
            this.Text = "V275 Service Form";
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.rightPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        public System.Windows.Forms.ImageList imgListForTreeView;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.Label lblServiceTitle;
        private System.Windows.Forms.Button btnRestartService;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TreeView m_treeView;
        private System.Windows.Forms.Panel rightPanel;
        private System.Windows.Forms.Label lblServiceStatus;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox chkLogging;
        private System.Windows.Forms.FolderBrowserDialog ctlFolderBrowser;
        private v275TrayApp.Controls.V275ProcessInfoCtrl ctlProcInfo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnEbus;
        private System.Windows.Forms.ToolTip toolTipLogging;
    }
}
