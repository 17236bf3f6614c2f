/*
 * Runs a firmware download tool: the user picks an image file, connects to a target over a CAN
 * adapter or a Modbus serial port, and then programs the image or tells the target to jump to
 * flash. A CAN connection goes through bgCanInit, and its completion builds a CppHandler and
 * starts bgSearch; a serial connection opens the port and builds the handler and search directly.
 * The search result enables the program, jump and rate controls. bProg_Click opens the log and,
 * for flash or boot images in .out form, runs an external hex tool inside the temporary folder
 * rootPath. bgProgram then calls ProgramFile, and its completion deletes the converted file and
 * the folder. The fields cppHand, imgType, progHexName, deleteHexFile and isUserRequest are set on
 * the UI thread and read by the worker handlers.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using OzCanDriverLib;
using OzModbusLib;
using EnumExtensions;
using System.ComponentModel;
using System.Drawing;
using System.Security;

namespace sellaFen
{
    public partial class OzFrmMain : Form
    {
        /// <summary>
        /// Debug trace window that F8 opens (see ProcessDialogKey); device discovery, init results,
        /// rate changes and hex-tool command lines are written to it.
        /// </summary>
        private DebugLog dLog = new DebugLog();

        /// <summary>
        /// Scratch folder under the root of the temp drive, always ending in a separator so file
        /// names can be appended by concatenation. createTempDir makes it before each download and
        /// deleteTempDir removes it with everything inside.
        /// </summary>
        private string rootPath;
        /// <summary>
        /// Folder handed to prgLog.Open; restored from settings in the constructor and saved again
        /// on close.
        /// </summary>
        private string logFileDir;
        /// <summary>
        /// Image the user picked; progHexName below is the file actually programmed, either this
        /// image or the converted file in rootPath.
        /// </summary>
        private string progImgName;
        private string progHexName;
        /// <summary>
        /// Set only when ConvertToHex produced a file in rootPath; bgProgram_RunWorkerCompleted
        /// deletes progHexName only while this is true, so a user's own .hex is kept.
        /// </summary>
        private bool deleteHexFile;

        /// <summary>
        /// Image kind chosen in bImg_Click. It picks the file filter and the hex-tool options, is
        /// passed to ProgramFile, and is copied into cppHand.myTarget.target whenever a handler is
        /// created.
        /// </summary>
        private TARGET_TYPE imgType;
        private TARGET_TYPE targetType;

        /// <summary>
        /// Current CAN driver, null until a device is picked. canDev_Click and
        /// bgSetRate_RunWorkerCompleted both replace it with a new instance of the matching type.
        /// </summary>
        private CanDriver canDev;
        /// <summary>
        /// Position of the clicked item in the Connect dropdown, counting the Refresh item and
        /// separator. bgCanInit_DoWork uses it to read the device name; myCanIndex instead indexes
        /// myCanList.
        /// </summary>
        private int canDevIndex;
        /// <summary>
        /// Protocol handler built over either canDev or modbusDevice on every connection; search,
        /// program, jump and rate commands all go through it.
        /// </summary>
        private CppHandler cppHand;
        private LogFile prgLog;
        /// <summary>
        /// Rate passed to canDev.Init: 250K by default, 1M or 250K when the legacy item is toggled,
        /// or the value a bit-rate menu click stores in bgSetRate_DoWork.
        /// </summary>
        private OzCanBitRate myBitRate;
        private int myBaudRate;
        /// <summary>
        /// Set by every user-started connect or rate change; completion handlers touch the labels
        /// and menus only while it is true.
        /// </summary>
        private bool isUserRequest;
        /// <summary>
        /// Devices from the last discovery, in the same order as the dropdown items added after the
        /// separator.
        /// </summary>
        private List<OzCanChanDesc> myCanList;
        private int myCanIndex;
        /// <summary>
        /// Created on the first serial connect and reused afterwards; its port is closed and
        /// reopened on a port switch or baud change.
        /// </summary>
        private ModbusSerialDriver modbusDevice;
        private string mySerialPort;

        /// <summary>
        /// Executable folder with a trailing separator; the hex tools are copied from here into
        /// rootPath.
        /// </summary>
        private string appPath;

        /// <summary>
        /// Builds the form, works out the two folders, restores the last image, log folder and
        /// image type, sets default rates and fills the device, port and slave-address lists.
        /// </summary>
        public OzFrmMain()
        {
            InitializeComponent();
            // Example: on Linux the temp path "/tmp/" has root "/", so rootPath becomes two fixed
            // folder names under "/" with a trailing "/".
            rootPath = Path.Combine(Path.GetPathRoot(Path.GetTempPath()), "Lorrario", "FWDownloader") + Path.DirectorySeparatorChar;
            // CodeBase is a URI, so after GetDirectoryName the path starts with "file:\" (or
            // "file:/" under Mono on Linux), which is stripped on the next line.
            appPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            appPath = appPath.Replace("file:\\", "").Replace("file:/", "/");

            // The trailing separator lets ConvertToHex append tool names directly, as in appPath +
            // "dsphex.exe".
            appPath += Path.DirectorySeparatorChar;
            // read all of the properties that were last saved
            logFileDir = Properties.Settings.Default.savedLogDir;
            progImgName = Properties.Settings.Default.savedLastImage;
            // Saved as a uint at close and cast back here, so the label shows the last type before
            // any new selection.
            imgType = (TARGET_TYPE)Properties.Settings.Default.savedImgType;

            txtImg.Text = progImgName;
            lblType.Text = lblTypeUpdate();
            myBaudRate = 19200;
            myBitRate = OzCanBitRate.BITRATE_250KBIT;
            kbpsToolStripMenuItem250.Checked = true;
            isUserRequest = false;
            prgLog = new LogFile();
            canDev = null;

            myCanList = new List<OzCanChanDesc>(); 
            myCanIndex = 0;
            mySerialPort = "";
            GetCanDevs();
            GetSerialPorts();
            if (myCanList.Count > 0)
            {
                myCanIndex = 0;
            }

            // Fills the list with "1" to "246", 246 items; index 1 then selects "2", which
            // serialPort_Click converts to the byte slave address 2.
            for (int i = 1; i < 247; i++)
            {
                slaveAddrComboBox.Items.Add(i.ToString());
            }
            slaveAddrComboBox.SelectedIndex = 1;
        }

        /// <summary>
        /// Saves the three settings first, then asks every worker to cancel. That is only a
        /// request, so a worker stays running until its own call returns. Last, it closes the CAN
        /// driver and removes the scratch folder.
        /// </summary>
        private void OzFrmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the resources of the hex-tool process component; it does not end a tool
            // that is still running.
            ozHexProcess.Close();
            Properties.Settings.Default.savedLastImage = progImgName;
            Properties.Settings.Default.savedLogDir = logFileDir;
            Properties.Settings.Default.savedImgType = (uint)imgType;
            Properties.Settings.Default.Save();

            bgCanInit.CancelAsync();
            bgProgram.CancelAsync();
            bgSearch.CancelAsync();

            if (canDev != null)
            {
                canDev.Close();
            }
            deleteTempDir();
        }

        /// <summary>
        /// Asks for the image type first (forced to FLASH when the legacy CAN item is checked),
        /// then opens a file dialog filtered for that type. A cancelled type dialog keeps the old
        /// imgType but leaves the label at n/a.
        /// </summary>
        private void bImg_Click(object sender, EventArgs e)
        {
            if (!enableLegacyCANIFToolStripMenuItem.Checked)
            {
                OzTargetType ozTarget = new OzTargetType();
                ozTarget.ShowDialog();

                if (ozTarget.canceled)
                {
                    lblType.Text = "Image Type:      n/a";
                    MessageBox.Show("You must select an image type to continue.", "Error",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                    return;
                }
                imgType = ozTarget.GetTargetId();
                ozTarget.Close();
            }
            else
                imgType = TARGET_TYPE.FLASH;

            // Pushes the new type into an existing handler, because ConvertToHex reads
            // cppHand.myTarget.target to decide on the extra boot-image steps.
            if (cppHand != null)
            {
                cppHand.myTarget.target = imgType;
            }
            ozOpenDlg.CheckFileExists = true;
            ozOpenDlg.CheckPathExists = true;
            ozOpenDlg.Title = "Select Programable Image";
            ozOpenDlg.FileName = "";

            // FLASH and BOOT_EE images are picked as .out files for conversion, and every other
            // type as a ready .hex file.
            if ((imgType == TARGET_TYPE.FLASH) || (imgType == TARGET_TYPE.BOOT_EE))
            {
                ozOpenDlg.DefaultExt = "out";
                ozOpenDlg.Filter =
                    "OUT (COFF File Format) (*.out)|*.out";
            }
            else
            {
                ozOpenDlg.DefaultExt = "hex";
                ozOpenDlg.Filter =
                    "HEX (HEX File Format) (*.hex)|*.hex";
            }

            ozOpenDlg.FilterIndex = 0;
            ozOpenDlg.ShowDialog();

            // A cancelled file dialog leaves FileName empty (it was cleared above), so the old
            // image stays while imgType and the handler already hold the new type.
            if (ozOpenDlg.FileName != "")
            {
                txtImg.Text = ozOpenDlg.FileName;
                progImgName = ozOpenDlg.FileName;
                lblType.Text = lblTypeUpdate();
            }
        }

        /// <summary>
        /// Maps imgType to the label text; bProg_Click also writes it into the program log. Any
        /// value other than the three named types reads as unknown.
        /// </summary>
        private string lblTypeUpdate()
        {
            if (imgType == TARGET_TYPE.BOOT_EE)
                return "Image Type:      Bootloader";
            else if (imgType == TARGET_TYPE.FLASH)
                return "Image Type:      Flash";
            else if (imgType == TARGET_TYPE.DATA_EE)
                return "Image Type:      Data EEPROM";
            else return "Image Type:      unknown";
        }
        /// <summary>
        /// F8 opens the debug window from anywhere on the form; the key is still passed on to the
        /// base handling afterwards.
        /// </summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if (keyData == Keys.F8)
            {
                dLog.Show();
            }

            return base.ProcessDialogKey(keyData);
        }
        /// <summary>
        /// UI-thread half of a download. The order is: scratch folder, boot warning, log open and
        /// header, conversion, then bgProgram. The controls disabled at the end are enabled again
        /// only by bgProgram_RunWorkerCompleted.
        /// </summary>
        private void bProg_Click(object sender, EventArgs e)
        {
            createTempDir();
            Errors hexReturnValue;


            // Only a boot image asks for confirmation; cancelling removes the scratch folder just
            // created and nothing is logged.
            if (imgType == TARGET_TYPE.BOOT_EE)
            {
                DialogResult MessageBoxResult;

                MessageBoxResult = MessageBox.Show("WARNING!\nThe EEPROM Boot Image will be reprogrammed.\n" +
                                                "Select OK to continue or CANCEL to abort.",
                                                "EEPROM Boot Image Warning", MessageBoxButtons.OKCancel,
                                                MessageBoxIcon.Warning);
                if (MessageBoxResult == DialogResult.Cancel)
                {                   
                    deleteTempDir();
                    return;
                }
            }

            Console.WriteLine(Application.LocalUserAppDataPath);
            hexReturnValue = prgLog.Open(logFileDir);

            // A log open failure is only shown and the run goes on; for non-DATA_EE images this
            // value is replaced by the conversion result below.
            if (hexReturnValue.ErrExists())
            {
                MessageBox.Show(hexReturnValue.ToString(), "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

            }

            // The header records the major.minor version of this assembly, for example "Version
            // 2.3".
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            AssemblyName myAssemblyName = myAssembly.GetName();
            prgLog.WriteLine("\tLorrario Firmware Downloader Application: "
                + String.Format("Version {0}.{1}", myAssemblyName.Version.Major, myAssemblyName.Version.Minor));

            prgLog.WriteLine(lblTypeUpdate());
            prgLog.WriteLine("Programmable Image: " + progImgName);
            prgLog.WriteLine(lblDspStat.Text);
            prgLog.WriteLine("------------------------------------------------------------");

            // DATA_EE images skip conversion: the chosen .hex is programmed as it is and never
            // deleted, and the result checked below is then the one from opening the log.
            if (imgType != TARGET_TYPE.DATA_EE)
            {
                prgLog.WriteLine("Converting to Hex File");
                ozStLbl.Text = "Converting Hex File...";
                hexReturnValue = ConvertToHex();
                dLog.WriteLine("ConvertToHex(): " + hexReturnValue.ToString());
            }
            else
            {
                deleteHexFile = false;
                progHexName = progImgName;
            }

            prgLog.WriteLine("Hex File: " + progHexName);
            prgLog.WriteLine("------------------------------------------------------------");

            // On failure the log is closed and the scratch folder removed, and the buttons are
            // still enabled, so the user can pick another file and retry.
            if (hexReturnValue.ErrExists())
            {
                MessageBox.Show("Error converting to HEX file: " + hexReturnValue.ToString(), "File Error",  MessageBoxButtons.OK, MessageBoxIcon.Error);
                ozStLbl.Text = "HEX file error.";
                prgLog.Close();
                deleteTempDir();
                return;
            }

            ozStLbl.Text = "Clearing memory...";
            prgLog.WriteLine("Begin program at: " + DateTime.Now.ToLongTimeString());
            // bgProgram_DoWork reads imgType and progHexName when it runs. The image button and
            // menu are disabled below so neither can change until the completion handler runs, and
            // that handler is queued to this thread only after this method returns.
            bgProgram.RunWorkerAsync();

            bProg.Enabled = false;
            bImg.Enabled = false;
            bJump.Enabled = false;
            ozMSMain.Enabled = false;
        }

        /// <summary>
        /// Failures are ignored here; a missing folder later shows up in ConvertToHex as a failed
        /// tool copy reported as "Hex utility not found".
        /// </summary>
        private void createTempDir()
        {
            try
            {                
                if (!Directory.Exists(rootPath))
                    Directory.CreateDirectory(rootPath);

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// ConvertToHex makes rootPath the current directory, and Windows will not delete a
        /// process's current directory, so the working directory is moved to the executable folder
        /// first. Errors such as an absent folder are ignored.
        /// </summary>
        private void deleteTempDir()
        {
            try
            {
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
                Directory.Delete(rootPath, true);
            }
            catch (Exception)
            { }
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }


        /// <summary>
        /// The dialog starts at the current log folder and hands the same path back on cancel, so
        /// cancelling keeps the old folder.
        /// </summary>
        private void logToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ozFldDlg.SelectedPath = logFileDir;
            ozFldDlg.Description = "Specify where log files should be saved.";
            ozFldDlg.ShowNewFolderButton = true;
            ozFldDlg.ShowDialog();

            if (ozFldDlg.SelectedPath != "")
                logFileDir = ozFldDlg.SelectedPath;
        }

        /// <summary>
        /// Opens the about window without blocking the main form.
        /// </summary>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OzAbout aboutForm = new OzAbout();
            aboutForm.Show();
        }

        /// <summary>
        /// The clicked item is found as the pressed one in the dropdown, and its text is then
        /// matched against myCanList. Example: with items [Refresh, -, devA, devB], clicking devB
        /// gives canDevIndex 3 and myCanIndex 1.
        /// </summary>
        private void canDev_Click(object sender, EventArgs e)
        {
            int i;
            String myCanDevice = "";

            for (i = 0; i < connectCanToolStripMenuItem.DropDownItems.Count; i++)
            {
                if (connectCanToolStripMenuItem.DropDownItems[i].Pressed)
                {
                    canDevIndex = i;
                    myCanDevice = connectCanToolStripMenuItem.DropDownItems[i].Text;
                    break;
                }
            }

            // No pressed item (the loop ran to the end) means nothing is started.
            if (i >= connectCanToolStripMenuItem.DropDownItems.Count)
                return;

            connectCanToolStripMenuItem.Enabled = false;
            disconnectCanToolStripMenuItem.Enabled = true;
            enableLegacyCANIFToolStripMenuItem.Enabled = false;  //Cannot switch CAN drivers while connected.
            

            // The first entry with the same name wins, so two devices with identical names both
            // map to the earlier list entry.
            for (i = 0; i < myCanList.Count; i++)
            {
                if (myCanDevice == myCanList[i].devName)
                {
                    switch (myCanList[i].devType)
                    {                          
                        case OzCanDeviceType.CAN_DEVICE_SOFTING_VCI:
                            {
                                canDev = new SoftingCanDriver();
                                break;
                            }
                        case OzCanDeviceType.CAN_DEVICE_PEAK_USB:
                            {
                                canDev = new PeakCanDriver();
                                break;
                            }
                        case OzCanDeviceType.CAN_DEVICE_VECTOR_CANAC2:
                            {
                                canDev = new VectorCanDriver("Lorrario Firmware Downloader");
                                break;
                            }
                        default:
                            {
                                ozStLbl.Text = "Unknown CAN Device Selected.";
                                return;
                            }
                    }

                    ozStLbl.Text = "Initializing " + myCanList[i].devType.ToDescription();          
                    myCanIndex = i;
                    break;
                }
            }

            // Waits at most 20 × 5 ms = 100 ms for an earlier init to finish, because
            // RunWorkerAsync throws InvalidOperationException on a worker that is still busy.
            bgCanInit.CancelAsync();
            int stop = 20;
            while (stop-- > 0)
            {
                if (!bgCanInit.IsBusy)
                    break;
                Thread.Sleep(5);
            }

            // isUserRequest marks a user-started sequence. The completion handlers update the UI
            // and the log only while it is set, and bgSearch_RunWorkerCompleted or a failed init
            // clears it.
            isUserRequest = true;
            bgCanInit.RunWorkerAsync();
        }

        /// <summary>
        /// Finds the pressed port item, opens that port at myBaudRate with 8 data bits, no parity,
        /// one stop bit and no handshake, builds a Modbus handler, and starts a search on a new
        /// worker.
        /// </summary>
        private void serialPort_Click(object sender, EventArgs e)
        {
            int i;

            for (i = 0; i < connectSerialToolStripMenuItem.DropDownItems.Count; i++)
            {
                if (connectSerialToolStripMenuItem.DropDownItems[i].Pressed)
                {
                    mySerialPort = connectSerialToolStripMenuItem.DropDownItems[i].Text;
                    break;
                }
            }

            if (i >= connectSerialToolStripMenuItem.DropDownItems.Count)
                return;

            if (modbusDevice == null)
                modbusDevice = new ModbusSerialDriver();

            // An open port is closed first, so picking another port switches ports instead of
            // failing on a second open.
            if (modbusDevice.IsOpen == true)
                modbusDevice.ClosePort();

            if (mySerialPort != null)
            {
                modbusDevice.PortName = mySerialPort;
                if (modbusDevice.OpenPort(modbusDevice.PortName, myBaudRate,
                        Parity.None, 8, StopBits.One, Handshake.None))
                {
                    updateConnectMenu(CONNECT_STATUS.CONNECT_SERIAL);
                }
                else
                {
                    ozStLbl.Text = "Could not open serial port.";
                    return;
                }
            }

            // The combo box holds only the strings "1" to "246", so this conversion always fits a
            // byte.
            byte mySlaveAddr = Convert.ToByte(slaveAddrComboBox.Text);

            // The handler gets the program worker and log by reference, so ProgramFile can report
            // progress through bgProgram and write to the same log that bProg_Click opened.
            cppHand = new CppHandler(ref modbusDevice, mySlaveAddr, ref bgProgram, ref prgLog);
            cppHand.myTarget.target = imgType;


            // A new worker is made instead of reusing bgSearch, so RunWorkerAsync cannot hit a
            // busy instance. The old instance keeps its handlers, so its completion still arrives
            // if it was running.
            isUserRequest = true;
            bgSearch.CancelAsync();
            bgSearch = new BackgroundWorker();
            bgSearch.DoWork += new DoWorkEventHandler(bgSearch_DoWork);
            bgSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgSearch_RunWorkerCompleted);
            bgSearch.WorkerSupportsCancellation =true;
            bgSearch.RunWorkerAsync();


        }
        /// <summary>
        /// Does nothing if no CAN device was found. Otherwise it stops the rate, search, program
        /// and init workers in that order, waiting up to 100 ms for each, then closes the driver
        /// between two 500 ms pauses and resets the menus.
        /// </summary>
        private void disconnectCanMenuItem_Click(object sender, EventArgs e)
        {
            int stop;
            if ((myCanList != null) && (myCanList.Count > 0))
            {
                stop = 20;
                bgSetRate.CancelAsync();
                while (stop-- > 0)
                {
                    if (!bgSetRate.IsBusy)
                        break;
                    Thread.Sleep(5);
                }

                bgSearch.CancelAsync();
                stop = 20;
                while (stop-- > 0)
                {
                    if (!bgSearch.IsBusy)
                        break;
                    Thread.Sleep(5);
                }

                bgProgram.CancelAsync();
                stop = 20;
                while (stop-- > 0)
                {
                    if (!bgProgram.IsBusy)
                        break;
                    Thread.Sleep(5);
                }

                bgCanInit.CancelAsync();
                stop = 20;
                while (stop-- > 0)
                {
                    if (!bgCanInit.IsBusy)
                        break;
                    Thread.Sleep(5);
                }

                dLog.WriteLine(myCanList[myCanIndex].devName + " disconnecting...");
                ozStLbl.Text = "Disconnecting...";
                // Repaints the status text now, because the sleeps that follow block the UI
                // thread.
                this.Update();
                Thread.Sleep(500);
                canDev.Close();
                Thread.Sleep(500);

                updateConnectMenu(CONNECT_STATUS.DISCONNECTED);
            }
        }

        /// <summary>
        /// Shows the status, pauses 500 ms, closes the port if one is open, and resets the menus;
        /// modbusDevice itself is kept for the next connect.
        /// </summary>
        private void disconnectSerialMenuItem_Click(object sender, EventArgs e)
        {
            ozStLbl.Text = "Disconnecting...";
            this.Update();
            Thread.Sleep(500);

            if((modbusDevice != null) && (modbusDevice.IsOpen))
                modbusDevice.ClosePort();

            updateConnectMenu(CONNECT_STATUS.DISCONNECTED);
        }
        /// <summary>
        /// The three menu states that updateConnectMenu switches between.
        /// </summary>
        private enum CONNECT_STATUS : uint
        {
            DISCONNECTED = 0,
            CONNECT_CAN = 1,
            CONNECT_SERIAL = 2
        }

        /// <summary>
        /// DISCONNECTED turns off every rate item, both disconnect items and both buttons, and
        /// enables both connect paths again. The two connect states only show "Searching" and lock
        /// the other transport; program, jump and rate items are enabled later by
        /// bgSearch_RunWorkerCompleted.
        /// </summary>
        private void updateConnectMenu(CONNECT_STATUS status)
        {

            switch (status)
            {
                case CONNECT_STATUS.DISCONNECTED:
                    ozStLbl.Text = "Disconnected.";
                    lblConStat.Text = "Connected to:  n/a ";
                    lblDspStat.Text = "DSP Detected: n/a";

                    //CAN related menu items
                    setBitRateToolStripMenuItem.Enabled = false;
                    mbpsToolStripMenuItem.Enabled = false;
                    kbpsToolStripMenuItem500.Enabled = false;
                    kbpsToolStripMenuItem250.Enabled = false;
                    kbpsToolStripMenuItem100.Enabled = false;
                    kbpsToolStripMenuItem125.Enabled = false;
                    kbpsToolStripMenuItem50.Enabled = false;


                    //Serial related menu items
                    setBaudRateToolStripMenuItem.Enabled = false;
                    baud2400MenuItem.Enabled = false;
                    baud4800MenuItem.Enabled = false;
                    baud19200MenuItem.Enabled = false;
                    baud38400MenuItem.Enabled = false;
                    baud57600MenuItem.Enabled = false;
                    baud115200MenuItem.Enabled = false;
                    disconnectSerialToolStripMenuItem.Enabled = false;

                    //Generic menu configuration
                    disconnectCanToolStripMenuItem.Enabled = false;
                    

                    // Allow connection to any same serial device as prior to connection.
                    connectSerialToolStripMenuItem.Enabled = true;
                    slaveAddrComboBox.Enabled = true;

                    // Allow connection to any device.
                    connectCanToolStripMenuItem.Enabled = true;
                    enableLegacyCANIFToolStripMenuItem.Enabled = true;
                    serialPortMenu.Enabled = true;
                    CanMenu.Enabled = true;

                    bJump.Enabled = false;
                    bProg.Enabled = false;
                    break;
                case CONNECT_STATUS.CONNECT_CAN:                   

                    ozStLbl.Text = "Searching for Target";

                    // A device type outside the three handled here leaves the connection label as
                    // it was.
                    if (myCanList[myCanIndex].devType == OzCanDeviceType.CAN_DEVICE_SOFTING_VCI)
                    {
                        lblConStat.Text = "Connected to:  Softing " + myCanList[myCanIndex].devName;
                    }
                    else if (myCanList[myCanIndex].devType == OzCanDeviceType.CAN_DEVICE_VECTOR_CANAC2)
                    {
                        lblConStat.Text = "Connected to:  Vector " + myCanList[myCanIndex].devName;
                    }
                    else if (myCanList[myCanIndex].devType == OzCanDeviceType.CAN_DEVICE_PEAK_USB)
                    {
                        lblConStat.Text = "Connected to:  Peak " + myCanList[myCanIndex].devName;
                    }

                    disconnectCanToolStripMenuItem.Enabled = true;                 

                    // The CAN state disables serialPortMenu but keeps CanMenu on, and the serial
                    // state does the reverse; bJump_Click relies on this to pick which disconnect
                    // to run.
                    connectSerialToolStripMenuItem.Enabled = false;
                    slaveAddrComboBox.Enabled = false;
                    connectCanToolStripMenuItem.Enabled = false;
                    enableLegacyCANIFToolStripMenuItem.Enabled = false;
                    serialPortMenu.Enabled = false;
                    break;
                case CONNECT_STATUS.CONNECT_SERIAL:
                    ozStLbl.Text = "Searching for Target";
                    lblConStat.Text = "Connected to:  " + mySerialPort;

                    disconnectSerialToolStripMenuItem.Enabled = true;                

                    connectSerialToolStripMenuItem.Enabled = false;
                    slaveAddrComboBox.Enabled = false;
                    connectCanToolStripMenuItem.Enabled = false;
                    enableLegacyCANIFToolStripMenuItem.Enabled = false;
                    CanMenu.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Ignored while a rate change is still running. Otherwise all checks are cleared and the
        /// pressed item's position picks the rate: 0 is 1 Mbps and 5 is 50 Kbps, matching the
        /// submenu order. bgSetRate then tells the target the new rate and its completion
        /// reinitialises the driver.
        /// </summary>
        private void CanBitRate_Click(object sender, EventArgs e)
        {
            int k;
            if (bgSetRate.IsBusy)
                return;

            mbpsToolStripMenuItem.Checked = false;
            kbpsToolStripMenuItem500.Checked = false;
            kbpsToolStripMenuItem250.Checked = false;
            kbpsToolStripMenuItem125.Checked = false;
            kbpsToolStripMenuItem100.Checked = false;
            kbpsToolStripMenuItem50.Checked = false;

            for (k = 0; k < setBitRateToolStripMenuItem.DropDownItems.Count; k++)
            {
                if (setBitRateToolStripMenuItem.DropDownItems[k].Pressed)
                {
                    // Set so the init and search that follow the rate change update the labels and
                    // menus again.
                    isUserRequest = true;
                    switch (k)
                    {
                        case 0:
                            mbpsToolStripMenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 1 Mbps download speed...";
                            bgSetRate.RunWorkerAsync(OzCanBitRate.BITRATE_1MBIT);
                            break;
                        case 1:
                            kbpsToolStripMenuItem500.Checked = true;
                            ozStLbl.Text = "Changing to 500 Kbps download speed...";
                            bgSetRate.RunWorkerAsync(OzCanBitRate.BITRATE_500KBIT);
                            break;
                        case 2:
                            kbpsToolStripMenuItem250.Checked = true;
                            ozStLbl.Text = "Changing to 250 Kbps download speed...";
                            bgSetRate.RunWorkerAsync(OzCanBitRate.BITRATE_250KBIT);
                            break;
                        case 3:
                            kbpsToolStripMenuItem125.Checked = true;
                            ozStLbl.Text = "Changing to 125 Kbps download speed...";
                            bgSetRate.RunWorkerAsync(OzCanBitRate.BITRATE_125KBIT);
                            break;
                        case 4:
                            kbpsToolStripMenuItem100.Checked = true;
                            ozStLbl.Text = "Changing to 100 Kbps download speed...";
                            bgSetRate.RunWorkerAsync(OzCanBitRate.BITRATE_100KBIT);
                            break;
                        case 5:
                            kbpsToolStripMenuItem50.Checked = true;
                            ozStLbl.Text = "Changing to 50 Kbps download speed...";
                            bgSetRate.RunWorkerAsync(OzCanBitRate.BITRATE_50KBIT);
                            break;
                    }
                    dLog.WriteLine(ozStLbl.Text);
                }
            }

        }
        /// <summary>
        /// Checks the pressed item and takes its rate by position: 0 is 2400 and 5 is 115200. It
        /// tells the target the new rate, then reopens the host port at that rate and searches
        /// again.
        /// </summary>
        private void serialBaudRate_Click(object sender, EventArgs e)
        {
            OzModbusBaudRate modbusBaudDes = OzModbusBaudRate.RATE_19200;

            baud2400MenuItem.Checked = false;
            baud4800MenuItem.Checked = false;
            baud19200MenuItem.Checked = false;
            baud38400MenuItem.Checked = false;
            baud57600MenuItem.Checked = false;
            baud115200MenuItem.Checked = false;

            for (int i = 0; i < setBaudRateToolStripMenuItem.DropDownItems.Count; i++)
            {
                if (setBaudRateToolStripMenuItem.DropDownItems[i].Pressed)
                {
                    isUserRequest = true;
                    switch (i)
                    {
                        case 0:
                            baud2400MenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 2400 Baud download speed...";
                            myBaudRate = 2400;
                            modbusBaudDes = OzModbusBaudRate.RATE_2400;
                            break;
                        case 1:
                            baud4800MenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 4800 Baud download speed...";
                            myBaudRate = 4800;
                            modbusBaudDes = OzModbusBaudRate.RATE_4800;
                            break;
                        case 2:
                            baud19200MenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 19200 Baud download speed...";
                            myBaudRate = 19200;
                            modbusBaudDes = OzModbusBaudRate.RATE_19200;
                            break;
                        case 3:
                            baud38400MenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 38400 Baud download speed...";
                            myBaudRate = 38400;
                            modbusBaudDes = OzModbusBaudRate.RATE_38400;
                            break;
                        case 4:
                            baud57600MenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 57600 Baud download speed...";
                            myBaudRate = 57600;
                            modbusBaudDes = OzModbusBaudRate.RATE_57600;
                            break;
                        case 5:
                            baud115200MenuItem.Checked = true;
                            ozStLbl.Text = "Changing to 115200 Baud download speed...";
                            myBaudRate = 115200;
                            modbusBaudDes = OzModbusBaudRate.RATE_115200;
                            break;
                    }
                    dLog.WriteLine(ozStLbl.Text);
                }
            }

            // The target is told the new rate while the host port is still open at the old one;
            // the port is reopened at the new rate only after that.
            cppHand.SetBitRate((uint)modbusBaudDes);
            modbusDevice.ClosePort();

            if (modbusDevice.OpenPort(modbusDevice.PortName, myBaudRate,
                    Parity.None, 8, StopBits.One, Handshake.None))
            {
                modbusDevice.BaudRate = myBaudRate;

                // A new search worker confirms the target answers at the new rate and re-enables
                // the controls through its completion handler.
                bgSearch.CancelAsync();
                bgSearch = new BackgroundWorker();
                bgSearch.DoWork += new DoWorkEventHandler(bgSearch_DoWork);
                bgSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgSearch_RunWorkerCompleted);
                bgSearch.WorkerSupportsCancellation = true;
                bgSearch.RunWorkerAsync();
            }
            else
                ozStLbl.Text = "Could not open serial port.";
        }

        /// <summary>
        /// Asks the target to start its flash image. On success it disconnects whichever
        /// transport's menu is still enabled; on failure the connection stays and a warning is
        /// shown.
        /// </summary>
        private void bJump_Click(object sender, EventArgs e)
        {
            Errors returnValue;

            returnValue = cppHand.JumpToFlash();

            if (!returnValue.ErrExists())
            {
                if (CanMenu.Enabled)
                    disconnectCanMenuItem_Click(sender, e);
                if (serialPortMenu.Enabled)
                    disconnectSerialMenuItem_Click(sender, e);
            }
            else
            {
                ozStLbl.Text = "Invalid Flash Image.";
                MessageBox.Show("Did not jump to FLASH. " + returnValue.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Runs the blocking driver init off the UI thread, using the clicked item's text as the
        /// device name and the current myBitRate. With an empty device list the default OzCanErrors
        /// is returned.
        /// </summary>
        private void bgCanInit_DoWork(object sender, DoWorkEventArgs e)
        {
            OzCanErrors returnValue = new OzCanErrors();

            if ((myCanList != null) && (myCanList.Count > 0))
                returnValue = canDev.Init(connectCanToolStripMenuItem.DropDownItems[canDevIndex].Text, myBitRate);
            e.Result = returnValue;

        }

        /// <summary>
        /// On success it prepares a new search worker, reads version strings only for a user
        /// request, rebuilds the handler over canDev with the legacy flag, and starts the search.
        /// On failure it resets the menus for a user request and clears the flag.
        /// </summary>
        private void bgCanInit_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OzCanErrors returnValue = (OzCanErrors)e.Result;
            String FirmwareVersion = "";
            String HardwareVersion = "";
            String DriverVersion = "";
            String ApiVersion = "";

            if (isUserRequest)
                dLog.WriteLine(myCanList[myCanIndex].devName + " initialize: " + returnValue.ToString());

            if (!returnValue.ErrorExists)
            {
                bgSearch.CancelAsync();
                bgSearch = new BackgroundWorker();
                bgSearch.DoWork += new DoWorkEventHandler(bgSearch_DoWork);
                bgSearch.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgSearch_RunWorkerCompleted);
                bgSearch.WorkerSupportsCancellation = true;

                if (isUserRequest)
                {
                    returnValue = canDev.About(ref HardwareVersion, ref ApiVersion, ref FirmwareVersion, ref DriverVersion);
                    dLog.WriteLine(HardwareVersion);
                    dLog.WriteLine(ApiVersion);
                    dLog.WriteLine(FirmwareVersion);
                    dLog.WriteLine(DriverVersion);
                    dLog.WriteLine("Searching for Target");
                    updateConnectMenu(CONNECT_STATUS.CONNECT_CAN);
                }
                // The handler is rebuilt after every init, including after a rate change, because
                // bgSetRate_RunWorkerCompleted replaces canDev with a new driver instance.
                cppHand = new CppHandler(ref canDev, enableLegacyCANIFToolStripMenuItem.Checked, ref bgProgram, ref prgLog);
                cppHand.myTarget.target = imgType;

                bgSearch.RunWorkerAsync();
            }
            else
            {
                ozStLbl.Text = "Could not initalize CAN device.";
                if (isUserRequest)
                    updateConnectMenu(CONNECT_STATUS.DISCONNECTED);

                isUserRequest = false;
            }

        }

        /// <summary>
        /// The search call blocks, so it runs here on the worker; its result goes to
        /// bgSearch_RunWorkerCompleted through e.Result.
        /// </summary>
        private void bgSearch_DoWork(object sender, DoWorkEventArgs e)
        {
            SearchResults returnValue;

            returnValue = cppHand.Search();
            e.Result = returnValue;

        }

            /// <summary>
            /// targetType is recorded for every search. Labels and controls change only for a user
            /// request, and the flag is then cleared on every path, so a later background result
            /// leaves the UI alone.
            /// </summary>
            private void bgSearch_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
                SearchResults returnValue = (SearchResults)e.Result;

                targetType = returnValue.type;

                if (isUserRequest == true)
                {
                    // The handler turns the detected id into the text shown on the DSP label, and
                    // the same text goes into the header of the next program log.
                    string dspString = cppHand.GetDSPString(returnValue.id);
                    lblDspStat.Text = "DSP detected:  " + dspString;

                    ozStLbl.Text = "Connected to Bootloader Version " + returnValue.version;
                    dLog.WriteLine(ozStLbl.Text);

                    bProg.Enabled = true;

                    // Both checks are needed because modbusDevice outlives a serial session and
                    // may exist with its port closed.
                    if (modbusDevice != null)
                    {
                        if (modbusDevice.IsOpen)
                        {
                            bJump.Enabled = true;

                            setBaudRateToolStripMenuItem.Enabled = true;
                            baud2400MenuItem.Enabled = true;
                            baud4800MenuItem.Enabled = true;
                            baud19200MenuItem.Enabled = true;
                            baud38400MenuItem.Enabled = true;
                            baud57600MenuItem.Enabled = true;
                            baud115200MenuItem.Enabled = true;
                        }
                    }


                    if (canDev != null)
                    {
                        if (canDev.IsOpen)
                        {
                            // With the legacy CAN interface checked, jump and bit-rate changes
                            // stay disabled; only programming is offered.
                            if (!enableLegacyCANIFToolStripMenuItem.Checked)
                            {
                                bJump.Enabled = true;

                                setBitRateToolStripMenuItem.Enabled = true;
                                mbpsToolStripMenuItem.Enabled = true;
                                kbpsToolStripMenuItem500.Enabled = true;
                                kbpsToolStripMenuItem250.Enabled = true;
                                kbpsToolStripMenuItem100.Enabled = true;
                                kbpsToolStripMenuItem125.Enabled = true;
                                kbpsToolStripMenuItem50.Enabled = true;
                            }
                        }
                    }

                }
                isUserRequest = false;
            }

        /// <summary>
        /// Programming blocks until it ends; the handler was given bgProgram, so its progress
        /// reports arrive in bgProgram_ProgressChanged on the UI thread.
        /// </summary>
        private void bgProgram_DoWork(object sender, DoWorkEventArgs e)
        {
            Errors returnValue;

            returnValue = cppHand.ProgramFile(imgType, progHexName);

            e.Result = returnValue;
        }

        private void bgProgram_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Values above 100 are capped, for example 104 becomes 100, because setting
            // ProgressBar.Value above its Maximum of 100 throws ArgumentOutOfRangeException.
            int percentage = e.ProgressPercentage > 100 ? 100 : e.ProgressPercentage;

            // Each progress report is expected to carry its status text as a string in UserState.
            ozStLbl.Text = (string)e.UserState;            
            ozStBar.ProgressBar.Value = percentage;
        }

        /// <summary>
        /// Logs the result, deletes a converted hex file, closes the log, resets the bar, removes
        /// the scratch folder and enables the controls again. Jump is enabled again only when the
        /// legacy CAN item is unchecked.
        /// </summary>
        private void bgProgram_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Errors returnvalue = (Errors)e.Result;
            DateTime myTime = DateTime.Now;
            if (returnvalue.ErrExists())
            {
                ozStLbl.Text = returnvalue.ToString();
                prgLog.WriteLine(returnvalue.ToString());
            }
            else
            {
                ozStLbl.Text = "Programming Completed.";
                prgLog.WriteLine("Programming Completed.");
            }
            // progHexName is the relative "hex_output.hex" after a conversion and resolves against
            // rootPath, which is still the current directory here.
            if ((deleteHexFile == true) && File.Exists(progHexName))
            {
                try
                {
                    // Forces collection and finalization first, so a file handle still held by an
                    // unreachable reader object is released before the delete.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    File.Delete(progHexName);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                }

            }

            prgLog.WriteLine("Finished at: " + myTime.ToLongTimeString());
            prgLog.Close();
            ozStBar.ProgressBar.Value = 0;
            // Removed only after the hex file is deleted; deleteTempDir also moves the current
            // directory away from rootPath.
            deleteTempDir();
            bProg.Enabled = true;
            bImg.Enabled = true;
            ozMSMain.Enabled = true;
            if (enableLegacyCANIFToolStripMenuItem.Checked == false)
                bJump.Enabled = true;
        }

        /// <summary>
        /// Stores the new rate before sending it, so the init that follows in the completion
        /// handler opens the driver at the rate the target was just told.
        /// </summary>
        private void bgSetRate_DoWork(object sender, DoWorkEventArgs e)
        {
            myBitRate = (OzCanBitRate)e.Argument;
            cppHand.SetBitRate((uint)myBitRate);
            
        }

        /// <summary>
        /// Closes the old driver, creates a new one of the same device type, and reruns init at
        /// myBitRate; isUserRequest is still set from the menu click, so the UI updates again.
        /// </summary>
        private void bgSetRate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            canDev.Close();

            if (myCanList[myCanIndex].devType == OzCanDeviceType.CAN_DEVICE_SOFTING_VCI)
                canDev = new SoftingCanDriver();
            else if (myCanList[myCanIndex].devType == OzCanDeviceType.CAN_DEVICE_VECTOR_CANAC2)
                canDev = new VectorCanDriver("Lorrario Firmware Downloader");
            else if (myCanList[myCanIndex].devType == OzCanDeviceType.CAN_DEVICE_PEAK_USB)
                canDev = new PeakCanDriver();
            bgCanInit.RunWorkerAsync();
        }

        /// <summary>
        /// The Connect dropdown starts with only Refresh, so a separator is added when the count is
        /// 1. Each device is then appended and given the click handler at index cnt. Example: on
        /// the first call cnt goes from 1 to 2, and two devices land at indexes 2 and 3.
        /// </summary>
        private void GetCanDevs()
        {
            myCanList = CanDriver.FindAllDevices("Lorrario Firmware Downloader");
            int cnt = connectCanToolStripMenuItem.DropDownItems.Count;
            if (cnt == 1)
            {
                connectCanToolStripMenuItem.DropDownItems.Add("-");
                cnt++;
            }
            foreach (OzCanChanDesc i in myCanList)
            {
                dLog.WriteLine("Found Can Device: " + i.devName);
                connectCanToolStripMenuItem.DropDownItems.Add(i.devName);
                connectCanToolStripMenuItem.DropDownItems[cnt].Click += new System.EventHandler(this.canDev_Click);
                cnt++;
            }
            // With no devices the status and connection labels say so; the dropdown keeps only
            // Refresh and the separator.
            if (myCanList.Count == 0)
            {
                dLog.WriteLine("No CAN Devices found");
                ozStLbl.Text = "No CAN Devices found.";
                lblConStat.Text = "Connected to:  none";
            }
        }

        /// <summary>
        /// Same layout as GetCanDevs: Refresh, a separator added when the count is 1, then one
        /// trimmed entry per port name, each wired to serialPort_Click.
        /// </summary>
        private void GetSerialPorts()
        {
            string[] myPort;

            myPort = SerialPort.GetPortNames();

            int cnt = connectSerialToolStripMenuItem.DropDownItems.Count;

            if (cnt == 1)
            {
                connectSerialToolStripMenuItem.DropDownItems.Add("-");
                cnt++;
            }

            if(myPort.Count() > 0)
            {
                foreach (string port in myPort)
                {
                    connectSerialToolStripMenuItem.DropDownItems.Add(port.Trim());
                    connectSerialToolStripMenuItem.DropDownItems[cnt++].Click += new System.EventHandler(this.serialPort_Click);
                }                
            }
            else
            {
                ozStLbl.Text = "No Serial Devices found.";
                lblConStat.Text = "Connected to:  none";
            }
               
        }

        /// <summary>
        /// Checks that the image exists, reads the family id from its header, and converts only a
        /// .out file. The right tool is copied into rootPath and run there, a 2407 boot image is
        /// post-processed, and progHexName is pointed at the result. deleteHexFile is reset first
        /// so an early error never leaves it set.
        /// </summary>
        public Errors ConvertToHex()
        {
            deleteHexFile = false;
            if (File.Exists(txtImg.Text) == false)
            {
                return new Errors(OZ_ERRORS.FILE_MISSING, "Can not find file for conversion.");
            }

            //create FileInfo object
            FileInfo selectedFile = new FileInfo(txtImg.Text);            
            
            //Get Target Type
            string cmdLineArg;
            bool processReturn;
            // ReadBlock asks for 11 UTF-16 characters, 22 bytes. A shorter file leaves char 10 as
            // zero, and that zero is cast and checked like any other id.
            StreamReader myReader = new StreamReader(txtImg.Text, Encoding.Unicode);
            char[] enoughChar = new char[11];
            TI_DSP_FAMILY_ID familyId;
            try
            {
                myReader.ReadBlock(enoughChar, 0, 11);

                // The 11 characters are read as UTF-16, so char 10 holds file bytes 20 and 21 as a
                // little-endian value. Only TI_C2800 and TI_C240 are accepted; anything else ends
                // the conversion here.
                familyId = (TI_DSP_FAMILY_ID)enoughChar[10];

                if ((familyId != TI_DSP_FAMILY_ID.TI_C2800) && (familyId != TI_DSP_FAMILY_ID.TI_C240))
                {
                    return new Errors(OZ_ERRORS.ILLEGAL_TARGET_TYPE, "COFF file does not match C2800 or C240 Family Ids.");                    
                }
            }
            catch (Exception ex)
            {
                return new Errors(OZ_ERRORS.FILE_READ_FAILED, ex.Message);                
            }
            finally
            {
                myReader.Close();
            }

            // The extension test is an exact, case-sensitive match, so ".OUT" or ".hex" skips
            // conversion and the image is programmed as it is.
            if(selectedFile.Extension ==".out")
            {
                //Check if binary files are available:
                try
                {
                   // TI_C240 selects dsphex.exe and TI_C2800 selects hex2000.exe. Each tool is
                   // copied from the application folder into rootPath once, because the conversion
                   // runs from there.
                   if (familyId == TI_DSP_FAMILY_ID.TI_C240)
                   {
                       if (File.Exists(rootPath + "dsphex.exe") == false)
                       {
                           File.Copy(appPath + "dsphex.exe", rootPath + "dsphex.exe");
                       }

                   }
                   else
                   {
                       if (File.Exists(rootPath + "hex2000.exe") == false)
                       {
                           File.Copy(appPath + "hex2000.exe", rootPath + "hex2000.exe");
                       }
                   }
                }
                catch (Exception)
                {
                    return new Errors(OZ_ERRORS.FILE_MISSING, "Hex utility not found");                    
                }

                // This name is replaced by the tool's output name once the conversion succeeds.
                progHexName = Path.ChangeExtension(progImgName, ".hex");

                // All the relative names below, and the tool process (its working directory is
                // left empty), resolve against rootPath from here on.
                Directory.SetCurrentDirectory(rootPath);


                string hex_input = "hex_input.out";
                string hex_output = "hex_output.hex";

                // Overwrite is allowed so a leftover input copy cannot stop the run.
                File.Copy(progImgName, hex_input, true);

                if (familyId == TI_DSP_FAMILY_ID.TI_C240)
                {
                    if (imgType == TARGET_TYPE.FLASH)
                    {
                        cmdLineArg = "-m -memwidth 16 -romwidth 16 ";
                      cmdLineArg += " -o " + hex_output + " " + hex_input;
                    }
                    else
                    {                        
                        // For a non-flash TI_C240 image the tool gets only the command file name,
                        // so its options and file names come from command.cmd, copied into
                        // rootPath just below.
                        cmdLineArg = "command.cmd";
                        copy2407CommandFile();
                    }
                }
                else
                {
                    if (imgType == TARGET_TYPE.FLASH)
                    {
                        cmdLineArg = "-m -memwidth 16 -romwidth 16 ";
                    }
                    else
                    {
                        cmdLineArg = "-m -boot -spi8 -lospcp 2 -spibrr 18";
                    }
                 cmdLineArg += " -o " + hex_output + " " + hex_input;
                }
                

                // rootPath ends in a separator, so DirectoryName gives the folder itself; for
                // "/tmp/a/b/" it is "/tmp/a/b", and the separator is added back below.
                FileInfo exeFile = new FileInfo(rootPath);

                if (familyId == TI_DSP_FAMILY_ID.TI_C240)
                    ozHexProcess.StartInfo.FileName = exeFile.DirectoryName + Path.DirectorySeparatorChar + "dsphex.exe";
                else
                    ozHexProcess.StartInfo.FileName = exeFile.DirectoryName + Path.DirectorySeparatorChar + "hex2000.exe";


                ozHexProcess.StartInfo.Arguments = cmdLineArg;
                try
                {
                    dLog.WriteLine(ozHexProcess.StartInfo.FileName);
                    dLog.WriteLine(ozHexProcess.StartInfo.Arguments);
                    // Process.Start returns false only when no new process was started.
                    processReturn = ozHexProcess.Start();
                    if (!processReturn)
                    {
                        return new Errors(OZ_ERRORS.HEX_CONV_FAILED,"");
                    }
                    
                    //Delay until the hex tool has finished writing, no more than 20 seconds.
                    int myTimeout = 20;
                    // Polls once a second, at most 20 times, for the tool to exit. The tool's exit
                    // code is never read, so a missing file is the only failure sign.
                    while ((!ozHexProcess.HasExited) && (myTimeout-- > 0))
                    {
                        Thread.Sleep(1000);
                    }

                    if(!File.Exists(hex_output))
                    {
                        return new Errors(OZ_ERRORS.FILE_MISSING, "Hex file not created");
                    }
                    else
                    {
                        // Extra steps apply only to a boot image for the 2407 DSP: trailing zero
                        // records are removed first, then the addresses are shifted for EEPROM.
                        // cppHand exists here because bProg is enabled only after a successful
                        // search.
                        if ((cppHand.myTarget.target == TARGET_TYPE.BOOT_EE) && (cppHand.myTarget.dsp == TI_DSP_ID.TI_DSP_2407))
                        {
                            removeZerosFromHex(hex_output);
                            ConvertToEEPromHex(hex_output);
                        }
                        progHexName = hex_output;
                        deleteHexFile = true;
                        // Only the input copy is removed; the output stays in rootPath until
                        // bgProgram_RunWorkerCompleted deletes it.
                        File.Delete(hex_input);
                    }
                }
                catch (Exception ex)
                {
                    deleteHexFile = true;
                    return new Errors(OZ_ERRORS.HEX_CONV_FAILED, ex.Message);                   
                }
            }
            else    //Doesn't convert .hex, but specified .hex file.
            {
                deleteHexFile = false;
                progHexName = progImgName;
            }

            return new Errors();
        }

        /// <summary>
        /// Rewrites a hex file line by line: only records starting "S2" get a new address and
        /// checksum, and every other non-empty line is copied unchanged. Example: "hex_output.hex"
        /// is written to "hex_output_eeprom.hex", which then takes the original name.
        /// </summary>
        private void ConvertToEEPromHex(string hexFileName)
        {
            // The rewritten records go to a side file that replaces the original at the end. A
            // failed read or parse removes the side file and is passed on to the caller, so the
            // original stays in place and no partial image is programmed.
            string newFileName = hexFileName.Replace(".hex","_eeprom.hex");   //create a new file to write the new address for eeprom.
            try
            {
                string strLine;
                string strRecordType;
                string strLength;
                uint iAddress;
                string strAddress;
                string strData;
                string strChecksum;
                // The input is opened through rootPath, while the side file uses a relative name;
                // both point into rootPath because it is the current directory.
                using (StreamReader sr = new StreamReader(Path.Combine(rootPath, hexFileName)))
                {
                    while (!sr.EndOfStream)
                    {
                        strLine = sr.ReadLine();
                        if (!string.IsNullOrEmpty(strLine))
                        {
                            // A line shorter than two characters makes Substring throw, which the
                            // catch below turns into a removed side file and a rethrow.
                            strRecordType = strLine.Substring(0, 2);

                            if (strRecordType == "S2")
                            {
                                strLength = strLine.Substring(2, 2);
                                // The six hex digits after "S2" and the 2-digit byte count are the
                                // address. 0x11000 is subtracted from it, so 0x011200 becomes
                                // 0x000200. An address below 0x11000 wraps around within the
                                // six digits, so 0x010000 becomes 0xFFF000.
                                iAddress = (Convert.ToUInt32(strLine.Substring(4, 6), 16) - 0x11000) & 0xFFFFFF;

                                // ToString("X") does not pad, so the loop adds leading zeros:
                                // 0x200 gives "200" and then "000200".
                                strAddress = iAddress.ToString("X");
                                while (strAddress.Length != 6)
                                    strAddress = "0" + strAddress;
                                // Data is everything after the 10 characters of type, count and
                                // address, minus the 2-character checksum; a 20-character line
                                // carries 8 data digits, 4 bytes.
                                strData = strLine.Substring(10, strLine.Length - 12);
                                strChecksum = calculateSRecChecksum(strLength + strAddress + strData);

                                // calculateSRecChecksum can return one digit (for example "C"), so
                                // it is padded to two to keep the record width.
                                if(strChecksum.Length == 1)
                                {
                                    strChecksum = "0" + strChecksum;
                                }

                                strLine = "S2" + strLength + strAddress + strData + strChecksum;
                            }


                            // The side file is reopened in append mode for each line, so lines
                            // build up in order.
                            using (StreamWriter sw = new StreamWriter(newFileName, true))
                            {
                                sw.WriteLine(strLine);
                            }
                        }
                    }
                }

                
            }
            catch (Exception)
            {
                File.Delete(newFileName);
                throw;
            }
            // The original is replaced only after every line was written.
            File.Delete(hexFileName);
            File.Move(newFileName, hexFileName);

        }

        /// <summary>
        /// Adds the string as two-digit hex bytes, keeps the low byte and inverts it. Example:
        /// "04000200AA" sums to 0xB0 and gives "4F". An odd final digit is ignored, an empty input
        /// gives "", and the result has no leading zero.
        /// </summary>
        private string calculateSRecChecksum(string str)
        {
            int i;
            uint sum = 0;
            if (string.IsNullOrEmpty(str))
            {
                return "";
            }

            for (i = 0; i < str.Length / 2; i++)
            {
                sum += Convert.ToUInt16(str.Substring(i * 2, 2),16);   // .Substring is index based, the second params rule how long a substring should be  
            }
            sum = sum & 0x000000FF;
            sum = ~sum & 0x000000FF;
            return sum.ToString("X");
        }

        /// <summary>
        /// Takes the executable folder the same way as appPath and copies command.cmd into rootPath
        /// only if it is not there yet; it returns false if the copy fails.
        /// </summary>
        private bool copy2407CommandFile()
        {
            string myPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:\\", "").Replace("file:/", "/");
            try
            {
                if (!File.Exists(Path.Combine(rootPath,"command.cmd")))
                {
                    File.Copy(Path.Combine(myPath, "command.cmd"), Path.Combine(rootPath, "command.cmd"));
                }
            }
            catch (Exception)
            {
                
                return false;
            }
            return true;
        }

        private void removeZerosFromHex(string hexFileName)
        {
            string loadFile = Path.Combine(rootPath, hexFileName);
            string tempFile = Path.Combine(rootPath, "tempHexFile");
            int lineCnt;
            string line;
            int lastLine;

            lineCnt = File.ReadLines(loadFile).Count();

            line = "";
            //Determine the last line before the final one whose data is not all zeros.
            for(lastLine = lineCnt - 2; lastLine > 0; lastLine--)
            {
                // ReadLines starts again from the top each time, so each step re-reads the file up
                // to that line.
                line = File.ReadLines(loadFile).Skip(lastLine).Take(1).First();
                // The data field is cut the same way as in ConvertToEEPromHex; an empty field also
                // matches, so a record with no data counts as zero.
                if (!Regex.IsMatch(line.Substring(10, line.Length - 12), @"^[0]*$"))
                {
                    break;
                }
            }
            //Drop the trailing all-zero lines, keeping the final line of the file.

            using (StreamWriter sw = new StreamWriter(tempFile, false))
            {
                using (StreamReader sr = new StreamReader(loadFile))
                {
                    for (int i = 0; i < (lastLine + 1); i++)
                    {
                        sw.WriteLine(sr.ReadLine());
                    }
                }
                // The last line of the file is always kept, whatever its content.
                sw.WriteLine(File.ReadLines(loadFile).Skip(lineCnt-1).Take(1).First());
            }
            File.Delete(loadFile);
            File.Move(tempFile, loadFile);

        }


        /// <summary>
        /// Removes every item above index 1, keeping Refresh and the separator, so GetCanDevs sees
        /// a count of 2 and adds no second separator.
        /// </summary>
        private void refreshCanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = (connectCanToolStripMenuItem.DropDownItems.Count - 1); i > 1; i--)
            {
                connectCanToolStripMenuItem.DropDownItems.RemoveAt(i);
            }
            GetCanDevs();

        }

        /// <summary>
        /// Same rebuild for the serial dropdown: Refresh and the separator stay, and the port
        /// entries are listed again.
        /// </summary>
        private void refreshSerialToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = (connectSerialToolStripMenuItem.DropDownItems.Count - 1); i > 1; i--)
            {
                connectSerialToolStripMenuItem.DropDownItems.RemoveAt(i);
            }
            GetSerialPorts();
        }

        /// <summary>
        /// Toggles the legacy item and switches the CAN rate with it: checked uses 1 Mbps,
        /// unchecked 250 Kbps. Only those two rate checks are updated, and the item can be clicked
        /// only while no connection is active.
        /// </summary>
        private void enableLegacyCANIFToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (enableLegacyCANIFToolStripMenuItem.Checked)
            {
                enableLegacyCANIFToolStripMenuItem.Checked = false;
                myBitRate = OzCanBitRate.BITRATE_250KBIT;
                kbpsToolStripMenuItem250.Checked = true;
                mbpsToolStripMenuItem.Checked = false;
            }
            else
            {
                enableLegacyCANIFToolStripMenuItem.Checked = true;
                myBitRate = OzCanBitRate.BITRATE_1MBIT;
                kbpsToolStripMenuItem250.Checked = false;
                mbpsToolStripMenuItem.Checked = true;

            }
        }

        /// <summary>
        /// Builds the manual's path next to the executable. Any exception, including a failed
        /// process start, ends in the same "Unable to locate" message.
        /// </summary>
        private void HelpManualMenuStrip_Click(object sender, EventArgs e)
        {
            try
            {
                string pathname = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).Replace("file:/", "/");
                string manual = Path.Combine(pathname, @"UM-0015__Lorrario_Image_Downloader_Utility_Users_Manual.pdf");
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    System.Diagnostics.Process.Start(manual);
                }
                else
                {
                    // Mono's shell execute never hands a document on to the desktop's opener, so
                    // xdg-open is started here; its quick failure (no such file, no viewer) counts
                    // as the shell execute's would.
                    System.Diagnostics.Process opener = System.Diagnostics.Process.Start("xdg-open", "\"" + manual + "\"");
                    // Waits up to one second. An opener still running then counts as success, and
                    // a nonzero exit within that second is turned into the exception that shows
                    // the message.
                    if (opener.WaitForExit(1000) && (opener.ExitCode != 0))
                        throw new FileNotFoundException(manual);
                }
            }
            catch
            {
                MessageBox.Show("Unable to locate User's Manual.", "User's Manual Missing", MessageBoxButtons.OK, MessageBoxIcon.Error);                
            }
        }
    }
}
