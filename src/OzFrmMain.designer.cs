namespace sellaFen
{
    partial class OzFrmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OzFrmMain));
            this.ozMSMain = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.logToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ConnectionMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.CanMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.connectCanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshCanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectCanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setBitRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mbpsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.kbpsToolStripMenuItem500 = new System.Windows.Forms.ToolStripMenuItem();
            this.kbpsToolStripMenuItem250 = new System.Windows.Forms.ToolStripMenuItem();
            this.kbpsToolStripMenuItem125 = new System.Windows.Forms.ToolStripMenuItem();
            this.kbpsToolStripMenuItem100 = new System.Windows.Forms.ToolStripMenuItem();
            this.kbpsToolStripMenuItem50 = new System.Windows.Forms.ToolStripMenuItem();
            this.enableLegacyCANIFToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.serialPortMenu = new System.Windows.Forms.ToolStripMenuItem();
            this.slaveAddrToolStripItem = new System.Windows.Forms.ToolStripMenuItem();
            this.slaveAddrComboBox = new System.Windows.Forms.ToolStripComboBox();
            this.connectSerialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.refreshSerialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectSerialToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setBaudRateToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baud2400MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baud4800MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baud19200MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baud38400MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baud57600MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.baud115200MenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.userManualToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ozOpenDlg = new System.Windows.Forms.OpenFileDialog();
            this.ozFldDlg = new System.Windows.Forms.FolderBrowserDialog();
            this.ozStMain = new System.Windows.Forms.StatusStrip();
            this.ozStBar = new System.Windows.Forms.ToolStripProgressBar();
            this.ozStLbl = new System.Windows.Forms.ToolStripStatusLabel();
            this.ozGBMain = new System.Windows.Forms.GroupBox();
            this.bJump = new System.Windows.Forms.Button();
            this.bProg = new System.Windows.Forms.Button();
            this.lblType = new System.Windows.Forms.Label();
            this.bImg = new System.Windows.Forms.Button();
            this.txtImg = new System.Windows.Forms.TextBox();
            this.lblImg = new System.Windows.Forms.Label();
            this.lblDspStat = new System.Windows.Forms.Label();
            this.lblConStat = new System.Windows.Forms.Label();
            this.ozHexProcess = new System.Diagnostics.Process();
            this.bgCanInit = new System.ComponentModel.BackgroundWorker();
            this.bgSearch = new System.ComponentModel.BackgroundWorker();
            this.bgProgram = new System.ComponentModel.BackgroundWorker();
            this.bgSetRate = new System.ComponentModel.BackgroundWorker();
            this.ozMSMain.SuspendLayout();
            this.ozStMain.SuspendLayout();
            this.ozGBMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // ozMSMain
            // 
            this.ozMSMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.ConnectionMenu,
            this.helpToolStripMenuItem});
            this.ozMSMain.Location = new System.Drawing.Point(0, 0);
            this.ozMSMain.Name = "ozMSMain";
            this.ozMSMain.Size = new System.Drawing.Size(448, 24);
            this.ozMSMain.TabIndex = 0;
            this.ozMSMain.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.logToolStripMenuItem,
            this.toolStripMenuItem1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // logToolStripMenuItem
            // 
            this.logToolStripMenuItem.Name = "logToolStripMenuItem";
            this.logToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.logToolStripMenuItem.Text = "&Log File Directory...";
            this.logToolStripMenuItem.Click += new System.EventHandler(this.logToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(172, 6);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(175, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // ConnectionMenu
            // 
            this.ConnectionMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.CanMenu,
            this.serialPortMenu});
            this.ConnectionMenu.Name = "ConnectionMenu";
            this.ConnectionMenu.Size = new System.Drawing.Size(81, 20);
            this.ConnectionMenu.Text = "&Connection";
            // 
            // CanMenu
            // 
            this.CanMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connectCanToolStripMenuItem,
            this.disconnectCanToolStripMenuItem,
            this.setBitRateToolStripMenuItem,
            this.enableLegacyCANIFToolStripMenuItem});
            this.CanMenu.Name = "CanMenu";
            this.CanMenu.Size = new System.Drawing.Size(127, 22);
            this.CanMenu.Text = "&CAN";
            // 
            // connectCanToolStripMenuItem
            // 
            this.connectCanToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshCanToolStripMenuItem});
            this.connectCanToolStripMenuItem.Name = "connectCanToolStripMenuItem";
            this.connectCanToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.connectCanToolStripMenuItem.Text = "Connect";
            // 
            // refreshCanToolStripMenuItem
            // 
            this.refreshCanToolStripMenuItem.Name = "refreshCanToolStripMenuItem";
            this.refreshCanToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.refreshCanToolStripMenuItem.Text = "Refresh List";
            this.refreshCanToolStripMenuItem.Click += new System.EventHandler(this.refreshCanToolStripMenuItem_Click);
            // 
            // disconnectCanToolStripMenuItem
            // 
            this.disconnectCanToolStripMenuItem.Enabled = false;
            this.disconnectCanToolStripMenuItem.Name = "disconnectCanToolStripMenuItem";
            this.disconnectCanToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.disconnectCanToolStripMenuItem.Text = "Disconnect";
            this.disconnectCanToolStripMenuItem.Click += new System.EventHandler(this.disconnectCanMenuItem_Click);
            // 
            // setBitRateToolStripMenuItem
            // 
            this.setBitRateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mbpsToolStripMenuItem,
            this.kbpsToolStripMenuItem500,
            this.kbpsToolStripMenuItem250,
            this.kbpsToolStripMenuItem125,
            this.kbpsToolStripMenuItem100,
            this.kbpsToolStripMenuItem50});
            this.setBitRateToolStripMenuItem.Enabled = false;
            this.setBitRateToolStripMenuItem.Name = "setBitRateToolStripMenuItem";
            this.setBitRateToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.setBitRateToolStripMenuItem.Text = "Bit Rate";
            // 
            // mbpsToolStripMenuItem
            // 
            this.mbpsToolStripMenuItem.Enabled = false;
            this.mbpsToolStripMenuItem.Name = "mbpsToolStripMenuItem";
            this.mbpsToolStripMenuItem.Size = new System.Drawing.Size(121, 22);
            this.mbpsToolStripMenuItem.Text = "1 Mbps";
            this.mbpsToolStripMenuItem.Click += new System.EventHandler(this.CanBitRate_Click);
            // 
            // kbpsToolStripMenuItem500
            // 
            this.kbpsToolStripMenuItem500.Enabled = false;
            this.kbpsToolStripMenuItem500.Name = "kbpsToolStripMenuItem500";
            this.kbpsToolStripMenuItem500.Size = new System.Drawing.Size(121, 22);
            this.kbpsToolStripMenuItem500.Text = "500 Kbps";
            this.kbpsToolStripMenuItem500.Click += new System.EventHandler(this.CanBitRate_Click);
            // 
            // kbpsToolStripMenuItem250
            // 
            this.kbpsToolStripMenuItem250.Checked = true;
            this.kbpsToolStripMenuItem250.CheckState = System.Windows.Forms.CheckState.Checked;
            this.kbpsToolStripMenuItem250.Enabled = false;
            this.kbpsToolStripMenuItem250.Name = "kbpsToolStripMenuItem250";
            this.kbpsToolStripMenuItem250.Size = new System.Drawing.Size(121, 22);
            this.kbpsToolStripMenuItem250.Text = "250 Kbps";
            this.kbpsToolStripMenuItem250.Click += new System.EventHandler(this.CanBitRate_Click);
            // 
            // kbpsToolStripMenuItem125
            // 
            this.kbpsToolStripMenuItem125.Enabled = false;
            this.kbpsToolStripMenuItem125.Name = "kbpsToolStripMenuItem125";
            this.kbpsToolStripMenuItem125.Size = new System.Drawing.Size(121, 22);
            this.kbpsToolStripMenuItem125.Text = "125 Kbps";
            this.kbpsToolStripMenuItem125.Click += new System.EventHandler(this.CanBitRate_Click);
            // 
            // kbpsToolStripMenuItem100
            // 
            this.kbpsToolStripMenuItem100.Enabled = false;
            this.kbpsToolStripMenuItem100.Name = "kbpsToolStripMenuItem100";
            this.kbpsToolStripMenuItem100.Size = new System.Drawing.Size(121, 22);
            this.kbpsToolStripMenuItem100.Text = "100 Kbps";
            this.kbpsToolStripMenuItem100.Click += new System.EventHandler(this.CanBitRate_Click);
            // 
            // kbpsToolStripMenuItem50
            // 
            this.kbpsToolStripMenuItem50.Enabled = false;
            this.kbpsToolStripMenuItem50.Name = "kbpsToolStripMenuItem50";
            this.kbpsToolStripMenuItem50.Size = new System.Drawing.Size(121, 22);
            this.kbpsToolStripMenuItem50.Text = "50 Kbps";
            this.kbpsToolStripMenuItem50.Click += new System.EventHandler(this.CanBitRate_Click);
            // 
            // enableLegacyCANIFToolStripMenuItem
            // 
            this.enableLegacyCANIFToolStripMenuItem.Name = "enableLegacyCANIFToolStripMenuItem";
            this.enableLegacyCANIFToolStripMenuItem.Size = new System.Drawing.Size(194, 22);
            this.enableLegacyCANIFToolStripMenuItem.Text = "Enable Legacy CAN I/F";
            this.enableLegacyCANIFToolStripMenuItem.Click += new System.EventHandler(this.enableLegacyCANIFToolStripMenuItem_Click);
            // 
            // serialPortMenu
            // 
            this.serialPortMenu.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slaveAddrToolStripItem,
            this.connectSerialToolStripMenuItem,
            this.disconnectSerialToolStripMenuItem,
            this.setBaudRateToolStripMenuItem});
            this.serialPortMenu.Name = "serialPortMenu";
            this.serialPortMenu.Size = new System.Drawing.Size(127, 22);
            this.serialPortMenu.Text = "&Serial Port";
            // 
            // slaveAddrToolStripItem
            // 
            this.slaveAddrToolStripItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slaveAddrComboBox});
            this.slaveAddrToolStripItem.Name = "slaveAddrToolStripItem";
            this.slaveAddrToolStripItem.Size = new System.Drawing.Size(146, 22);
            this.slaveAddrToolStripItem.Text = "Slave Address";
            // 
            // slaveAddrComboBox
            // 
            this.slaveAddrComboBox.DropDownWidth = 40;
            this.slaveAddrComboBox.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.slaveAddrComboBox.Name = "slaveAddrComboBox";
            this.slaveAddrComboBox.Size = new System.Drawing.Size(75, 23);
            // 
            // connectSerialToolStripMenuItem
            // 
            this.connectSerialToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.refreshSerialToolStripMenuItem});
            this.connectSerialToolStripMenuItem.Name = "connectSerialToolStripMenuItem";
            this.connectSerialToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.connectSerialToolStripMenuItem.Text = "Connect";
            // 
            // refreshSerialToolStripMenuItem
            // 
            this.refreshSerialToolStripMenuItem.Name = "refreshSerialToolStripMenuItem";
            this.refreshSerialToolStripMenuItem.Size = new System.Drawing.Size(134, 22);
            this.refreshSerialToolStripMenuItem.Text = "Refresh List";
            this.refreshSerialToolStripMenuItem.Click += new System.EventHandler(this.refreshSerialToolStripMenuItem_Click);
            // 
            // disconnectSerialToolStripMenuItem
            // 
            this.disconnectSerialToolStripMenuItem.Enabled = false;
            this.disconnectSerialToolStripMenuItem.Name = "disconnectSerialToolStripMenuItem";
            this.disconnectSerialToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.disconnectSerialToolStripMenuItem.Text = "Disconnect";
            this.disconnectSerialToolStripMenuItem.Click += new System.EventHandler(this.disconnectSerialMenuItem_Click);
            // 
            // setBaudRateToolStripMenuItem
            // 
            this.setBaudRateToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.baud2400MenuItem,
            this.baud4800MenuItem,
            this.baud19200MenuItem,
            this.baud38400MenuItem,
            this.baud57600MenuItem,
            this.baud115200MenuItem});
            this.setBaudRateToolStripMenuItem.Enabled = false;
            this.setBaudRateToolStripMenuItem.Name = "setBaudRateToolStripMenuItem";
            this.setBaudRateToolStripMenuItem.Size = new System.Drawing.Size(146, 22);
            this.setBaudRateToolStripMenuItem.Text = "Baud Rate";
            // 
            // baud2400MenuItem
            // 
            this.baud2400MenuItem.Enabled = false;
            this.baud2400MenuItem.Name = "baud2400MenuItem";
            this.baud2400MenuItem.Size = new System.Drawing.Size(140, 22);
            this.baud2400MenuItem.Text = "2400 Baud";
            this.baud2400MenuItem.Click += new System.EventHandler(this.serialBaudRate_Click);
            // 
            // baud4800MenuItem
            // 
            this.baud4800MenuItem.Enabled = false;
            this.baud4800MenuItem.Name = "baud4800MenuItem";
            this.baud4800MenuItem.Size = new System.Drawing.Size(140, 22);
            this.baud4800MenuItem.Text = "4800 Baud";
            this.baud4800MenuItem.Click += new System.EventHandler(this.serialBaudRate_Click);
            // 
            // baud19200MenuItem
            // 
            this.baud19200MenuItem.Checked = true;
            this.baud19200MenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
            this.baud19200MenuItem.Enabled = false;
            this.baud19200MenuItem.Name = "baud19200MenuItem";
            this.baud19200MenuItem.Size = new System.Drawing.Size(140, 22);
            this.baud19200MenuItem.Text = "19200 Baud";
            this.baud19200MenuItem.Click += new System.EventHandler(this.serialBaudRate_Click);
            // 
            // baud38400MenuItem
            // 
            this.baud38400MenuItem.Enabled = false;
            this.baud38400MenuItem.Name = "baud38400MenuItem";
            this.baud38400MenuItem.Size = new System.Drawing.Size(140, 22);
            this.baud38400MenuItem.Text = "38400 Baud";
            this.baud38400MenuItem.Click += new System.EventHandler(this.serialBaudRate_Click);
            // 
            // baud57600MenuItem
            // 
            this.baud57600MenuItem.Enabled = false;
            this.baud57600MenuItem.Name = "baud57600MenuItem";
            this.baud57600MenuItem.Size = new System.Drawing.Size(140, 22);
            this.baud57600MenuItem.Text = "57600 Baud";
            this.baud57600MenuItem.Click += new System.EventHandler(this.serialBaudRate_Click);
            // 
            // baud115200MenuItem
            // 
            this.baud115200MenuItem.Enabled = false;
            this.baud115200MenuItem.Name = "baud115200MenuItem";
            this.baud115200MenuItem.Size = new System.Drawing.Size(140, 22);
            this.baud115200MenuItem.Text = "115200 Baud";
            this.baud115200MenuItem.Click += new System.EventHandler(this.serialBaudRate_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem,
            this.userManualToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // userManualToolStripMenuItem
            // 
            this.userManualToolStripMenuItem.Name = "userManualToolStripMenuItem";
            this.userManualToolStripMenuItem.Size = new System.Drawing.Size(140, 22);
            this.userManualToolStripMenuItem.Text = "User Manual";
            this.userManualToolStripMenuItem.Click += new System.EventHandler(this.HelpManualMenuStrip_Click);
            // 
            // ozOpenDlg
            // 
            this.ozOpenDlg.FileName = "openFileDialog1";
            // 
            // ozStMain
            // 
            this.ozStMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ozStBar,
            this.ozStLbl});
            this.ozStMain.Location = new System.Drawing.Point(0, 154);
            this.ozStMain.Name = "ozStMain";
            this.ozStMain.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ozStMain.Size = new System.Drawing.Size(448, 26);
            this.ozStMain.TabIndex = 1;
            this.ozStMain.Text = "statusStrip1";
            // 
            // ozStBar
            // 
            this.ozStBar.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.ozStBar.Name = "ozStBar";
            this.ozStBar.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.ozStBar.Size = new System.Drawing.Size(150, 20);
            // 
            // ozStLbl
            // 
            this.ozStLbl.AutoSize = false;
            this.ozStLbl.Name = "ozStLbl";
            this.ozStLbl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.ozStLbl.RightToLeftAutoMirrorImage = true;
            this.ozStLbl.Size = new System.Drawing.Size(250, 21);
            this.ozStLbl.Text = "Idle";
            this.ozStLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ozGBMain
            // 
            this.ozGBMain.Controls.Add(this.bJump);
            this.ozGBMain.Controls.Add(this.bProg);
            this.ozGBMain.Controls.Add(this.lblType);
            this.ozGBMain.Controls.Add(this.bImg);
            this.ozGBMain.Controls.Add(this.txtImg);
            this.ozGBMain.Controls.Add(this.lblImg);
            this.ozGBMain.Controls.Add(this.lblDspStat);
            this.ozGBMain.Controls.Add(this.lblConStat);
            this.ozGBMain.Location = new System.Drawing.Point(4, 25);
            this.ozGBMain.Name = "ozGBMain";
            this.ozGBMain.Size = new System.Drawing.Size(442, 121);
            this.ozGBMain.TabIndex = 2;
            this.ozGBMain.TabStop = false;
            // 
            // bJump
            // 
            this.bJump.Enabled = false;
            this.bJump.Location = new System.Drawing.Point(8, 4 + (8 * 7));
            this.bJump.Name = "bJump";
            this.bJump.Size = new System.Drawing.Size(118, 23);
            this.bJump.TabIndex = 12;
            this.bJump.Text = "Jump to Flash";
            this.bJump.UseVisualStyleBackColor = true;
            this.bJump.Click += new System.EventHandler(this.bJump_Click);
            // 
            // bProg
            // 
            this.bProg.Enabled = false;
            this.bProg.Location = new System.Drawing.Point(280, 4 + (8 * 7));
            this.bProg.Name = "bProg";
            this.bProg.Size = new System.Drawing.Size(118, 23);
            this.bProg.TabIndex = 11;
            this.bProg.Text = "Download to Target";
            this.bProg.UseVisualStyleBackColor = true;
            this.bProg.Click += new System.EventHandler(this.bProg_Click);
            // 
            // lblType
            // 
            this.lblType.AutoSize = true;
            this.lblType.Location = new System.Drawing.Point(277, 38);
            this.lblType.Name = "lblType";
            this.lblType.Size = new System.Drawing.Size(101, 13);
            this.lblType.TabIndex = 10;
            this.lblType.Text = "Image Type:      n/a";
            // 
            // bImg
            // 
            this.bImg.Location = new System.Drawing.Point(381, 92);
            this.bImg.Name = "bImg";
            this.bImg.Size = new System.Drawing.Size(55, 23);
            this.bImg.TabIndex = 9;
            this.bImg.Text = "Browse";
            this.bImg.UseVisualStyleBackColor = true;
            this.bImg.Click += new System.EventHandler(this.bImg_Click);
            // 
            // txtImg
            // 
            this.txtImg.Location = new System.Drawing.Point(105, 94);
            this.txtImg.Name = "txtImg";
            this.txtImg.ReadOnly = true;
            this.txtImg.Size = new System.Drawing.Size(270, 20);
            this.txtImg.TabIndex = 8;
            // 
            // lblImg
            // 
            this.lblImg.AutoSize = true;
            this.lblImg.Location = new System.Drawing.Point(8, 97);
            this.lblImg.Name = "lblImg";
            this.lblImg.Size = new System.Drawing.Size(99, 13);
            this.lblImg.TabIndex = 7;
            this.lblImg.Text = "Programmable File: ";
            // 
            // lblDspStat
            // 
            this.lblDspStat.AutoSize = true;
            this.lblDspStat.Location = new System.Drawing.Point(277, 18);
            this.lblDspStat.Name = "lblDspStat";
            this.lblDspStat.Size = new System.Drawing.Size(100, 13);
            this.lblDspStat.TabIndex = 1;
            this.lblDspStat.Text = "DSP detected:  n/a";
            // 
            // lblConStat
            // 
            this.lblConStat.AutoSize = true;
            this.lblConStat.Location = new System.Drawing.Point(8, 16);
            this.lblConStat.Name = "lblConStat";
            this.lblConStat.Size = new System.Drawing.Size(97, 13);
            this.lblConStat.TabIndex = 0;
            this.lblConStat.Text = "Connected to:  n/a";
            // 
            // ozHexProcess
            // 
            this.ozHexProcess.StartInfo.CreateNoWindow = true;
            this.ozHexProcess.StartInfo.Domain = "";
            this.ozHexProcess.StartInfo.LoadUserProfile = false;
            this.ozHexProcess.StartInfo.Password = null;
            this.ozHexProcess.StartInfo.StandardErrorEncoding = null;
            this.ozHexProcess.StartInfo.StandardOutputEncoding = null;
            this.ozHexProcess.StartInfo.UserName = "";
            this.ozHexProcess.StartInfo.UseShellExecute = false;
            this.ozHexProcess.SynchronizingObject = this;
            // 
            // bgCanInit
            // 
            this.bgCanInit.WorkerSupportsCancellation = true;
            this.bgCanInit.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgCanInit_DoWork);
            this.bgCanInit.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgCanInit_RunWorkerCompleted);
            // 
            // bgSearch
            // 
            this.bgSearch.WorkerSupportsCancellation = true;
            this.bgSearch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgSearch_DoWork);
            this.bgSearch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSearch_RunWorkerCompleted);
            // 
            // bgProgram
            // 
            this.bgProgram.WorkerReportsProgress = true;
            this.bgProgram.WorkerSupportsCancellation = true;
            this.bgProgram.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgProgram_DoWork);
            this.bgProgram.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgProgram_ProgressChanged);
            this.bgProgram.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgProgram_RunWorkerCompleted);
            // 
            // bgSetRate
            // 
            this.bgSetRate.WorkerSupportsCancellation = true;
            this.bgSetRate.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgSetRate_DoWork);
            this.bgSetRate.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgSetRate_RunWorkerCompleted);
            // 
            // OzFrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(448, 180);
            this.Controls.Add(this.ozGBMain);
            this.Controls.Add(this.ozStMain);
            this.Controls.Add(this.ozMSMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.ozMSMain;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(464, 218);
            this.MinimumSize = new System.Drawing.Size(464, 218);
            this.Name = "OzFrmMain";
            this.Text = "Lorrario Firmware Download Utility";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OzFrmMain_FormClosed);
            this.ozMSMain.ResumeLayout(false);
            this.ozMSMain.PerformLayout();
            this.ozStMain.ResumeLayout(false);
            this.ozStMain.PerformLayout();
            this.ozGBMain.ResumeLayout(false);
            this.ozGBMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.MenuStrip ozMSMain;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.OpenFileDialog ozOpenDlg;
        private System.Windows.Forms.FolderBrowserDialog ozFldDlg;
        private System.Windows.Forms.StatusStrip ozStMain;
        private System.Windows.Forms.ToolStripProgressBar ozStBar;
        private System.Windows.Forms.GroupBox ozGBMain;
        private System.Windows.Forms.Label lblDspStat;
        private System.Windows.Forms.Label lblConStat;
        private System.Windows.Forms.Label lblType;
        private System.Windows.Forms.Button bImg;
        private System.Windows.Forms.TextBox txtImg;
        private System.Windows.Forms.Label lblImg;
        private System.Windows.Forms.Button bProg;
        private System.Windows.Forms.ToolStripMenuItem logToolStripMenuItem;
        private System.Windows.Forms.ToolStripStatusLabel ozStLbl;
        private System.Diagnostics.Process ozHexProcess;
        private System.ComponentModel.BackgroundWorker bgCanInit;
        private System.ComponentModel.BackgroundWorker bgSearch;
        private System.ComponentModel.BackgroundWorker bgProgram;
        private System.Windows.Forms.Button bJump;
        private System.Windows.Forms.ToolStripMenuItem ConnectionMenu;
        private System.ComponentModel.BackgroundWorker bgSetRate;
        private System.Windows.Forms.ToolStripMenuItem userManualToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem CanMenu;
        private System.Windows.Forms.ToolStripMenuItem connectCanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshCanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectCanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setBitRateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem mbpsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem kbpsToolStripMenuItem500;
        private System.Windows.Forms.ToolStripMenuItem kbpsToolStripMenuItem250;
        private System.Windows.Forms.ToolStripMenuItem kbpsToolStripMenuItem125;
        private System.Windows.Forms.ToolStripMenuItem kbpsToolStripMenuItem100;
        private System.Windows.Forms.ToolStripMenuItem kbpsToolStripMenuItem50;
        private System.Windows.Forms.ToolStripMenuItem enableLegacyCANIFToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem serialPortMenu;
        private System.Windows.Forms.ToolStripMenuItem connectSerialToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectSerialToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setBaudRateToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem baud2400MenuItem;
        private System.Windows.Forms.ToolStripMenuItem baud4800MenuItem;
        private System.Windows.Forms.ToolStripMenuItem baud19200MenuItem;
        private System.Windows.Forms.ToolStripMenuItem baud38400MenuItem;
        private System.Windows.Forms.ToolStripMenuItem baud57600MenuItem;
        private System.Windows.Forms.ToolStripMenuItem baud115200MenuItem;
        private System.Windows.Forms.ToolStripMenuItem refreshSerialToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem slaveAddrToolStripItem;
        private System.Windows.Forms.ToolStripComboBox slaveAddrComboBox;
    }
}
