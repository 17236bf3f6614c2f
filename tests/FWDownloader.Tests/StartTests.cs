/*
 * Tests what the main form does at start and what its own windows and menus do. Settings are reset
 * in the constructor and again in Dispose, so each test starts from defaults and leaves none of
 * its saved values behind. Modal windows are answered by handlers registered with Ui.OnModal
 * before the call that opens them, in the order they appear. The manual test puts a script named
 * xdg-open first on PATH; the script records the path it is given and fails when that file is
 * missing.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using sellaFen;
using Xunit;

namespace FWDownloader.Tests
{
    /// <summary>The start of the program and the jobs of its own windows (File, Help, F8, Browse).</summary>
    public class StartTests : InTempFolder
    {
        public StartTests()
        {
            sellaFen.Properties.Settings.Default.Reset();
        }

        public override void Dispose()
        {
            sellaFen.Properties.Settings.Default.Reset();
            // The settings reset comes before the base cleanup runs.
            base.Dispose();
        }

        private static string[] Listed(OzFrmMain form, string menu)
        {
            // Skips the first two items of the menu and returns the text of every item after them.
            return Ui.Get<ToolStripMenuItem>(form, menu).DropDownItems.Cast<ToolStripItem>().Skip(2).Select(i => i.Text).ToArray();
        }

        [Fact]
        public void StartListsTheAdaptersAndPortsFound()
        {
            Ui.Run(form =>
            {
                Assert.Equal("Lorrario Firmware Download Utility", form.Text);
                Assert.NotNull(form.Icon);
                // The three virtual CAN adapters must be listed in this order.
                Assert.Equal(new[] { "Softing virtual CAN", "PEAK virtual CAN", "Vector virtual CAN" }, Listed(form, "connectCanToolStripMenuItem"));
                Assert.Equal(SerialPort.GetPortNames(), Listed(form, "connectSerialToolStripMenuItem"));
            });
        }

        [Fact]
        public void TheChosenLogFolderTakesTheNextDownloadsLog()
        {
            Ui.Run(form =>
            {
                FolderBrowserDialog dialog = Ui.Get<FolderBrowserDialog>(form, "ozFldDlg");
                // Registered before the menu call so that the folder dialog gets the test folder
                // as its selected path before it closes.
                Ui.OnModal(box =>
                {
                    dialog.SelectedPath = folder;
                    box.Close();
                });
                Ui.Call(form, "logToolStripMenuItem_Click", null, EventArgs.Empty);
                // An empty image path. The next modal, closed below, is whatever bProg_Click shows
                // for it; the log is still expected to be written to the chosen folder.
                Ui.ChooseImage(form, TARGET_TYPE.FLASH, "");
                Ui.OnModal(box => box.Close());
                Ui.Call(form, "bProg_Click", null, EventArgs.Empty);
            });
            // Exactly one file ending in _log.txt in the chosen folder shows the download used it.
            Assert.Single(Directory.GetFiles(folder, "*_log.txt"));
        }

        [Fact]
        public void F8ShowsTheDebugLogAgainAfterItIsClosed()
        {
            Ui.Run(form =>
            {
                DebugLog log = Ui.Get<DebugLog>(form, "dLog");
                Ui.Call(form, "ProcessDialogKey", Keys.F8);
                Assert.True(log.Visible);
                Assert.Contains("Found Can Device: PEAK virtual CAN", log.Controls[0].Text);
                // Once closed, the window must not be visible, yet F8 must bring it back.
                log.Close();
                Assert.False(log.Visible);
                Ui.Call(form, "ProcessDialogKey", Keys.F8);
                Assert.True(log.Visible);
            });
        }

        [Fact]
        public void HelpAboutShowsTheNameAndVersion()
        {
            Ui.Run(form =>
            {
                Ui.Call(form, "aboutToolStripMenuItem_Click", null, EventArgs.Empty);
                OzAbout about = Application.OpenForms.OfType<OzAbout>().Single();
                Assert.Equal("Lorrario Firmware Download Utility\nVersion 1.0", about.Controls[0].Text);
                about.Close();
            });
        }

        [Fact]
        public void UserManualOpensThePdfBesideTheProgramOrSaysItIsMissing()
        {
            // The manual is expected in the directory of the program's assembly, under this exact
            // file name.
            string manual = Path.Combine(Path.GetDirectoryName(new Uri(typeof(OzFrmMain).Assembly.CodeBase).LocalPath), "UM-0015__Lorrario_Image_Downloader_Utility_Users_Manual.pdf");
            string opened = Path.Combine(folder, "opened");
            // The desktop's opener, as Mono's shell execute calls it: it fails for a missing file.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\necho \"$1\" > " + opened + "\ntest -e \"$1\"\n");
            // The script must be executable before the shell can run it.
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // Putting the folder first, with a colon, makes this script the opener found before
            // any other.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            try
            {
                Ui.Run(form =>
                {
                    Ui.Call(form, "HelpManualMenuStrip_Click", null, EventArgs.Empty);
                    Assert.Equal(manual, File.ReadAllText(opened).Trim());

                    // The manual is moved away so the opener fails, and it is moved back before
                    // the assertion so a failed check does not leave it missing.
                    File.Move(manual, manual + ".away");
                    string message = null;
                    Ui.OnModal(box => { message = Ui.MessageText(box); box.Close(); });
                    Ui.Call(form, "HelpManualMenuStrip_Click", null, EventArgs.Empty);
                    File.Move(manual + ".away", manual);
                    Assert.Equal("Unable to locate User's Manual.", message);
                });
            }
            finally
            {
                // PATH is restored even when the test fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void ExitAndStartAgainRestoresImageTypeAndLogFolder()
        {
            string image = Path.Combine(folder, "eeprom.hex");
            Ui.Run(form =>
            {
                Ui.ChooseImage(form, TARGET_TYPE.DATA_EE, image);
                Ui.Set(form, "logFileDir", folder);
                Ui.Call(form, "exitToolStripMenuItem_Click", null, EventArgs.Empty);
            });
            // Reloading makes the second run read what Exit saved rather than values still held in
            // memory.
            sellaFen.Properties.Settings.Default.Reload();
            Ui.Run(form =>
            {
                Assert.Equal(image, Ui.Get<TextBox>(form, "txtImg").Text);
                // The image type chosen earlier must come back as Data EEPROM in the label.
                Assert.Equal("Image Type:      Data EEPROM", Ui.Get<Label>(form, "lblType").Text);
                Assert.Equal(folder, Ui.Get<string>(form, "logFileDir"));
            });
        }

        [Fact]
        public void BrowseAsksTheTypeThenOffersItsFiles()
        {
            string image = Hex.Coff(folder, "app.out", Hex.C2800, 0x3E8000, Hex.Words(4));
            Ui.Run(form =>
            {
                OpenFileDialog files = Ui.Get<OpenFileDialog>(form, "ozOpenDlg");
                Label type = Ui.Get<Label>(form, "lblType");
                string message = null, filter = null;

                // The first handler closes the type chooser without a choice, and the second
                // records the warning that follows.
                Ui.OnModal(dialog => dialog.Close(), box => { message = Ui.MessageText(box); box.Close(); });
                Ui.Call(form, "bImg_Click", null, EventArgs.Empty);
                Assert.Equal("You must select an image type to continue.", message);
                Assert.Equal("Image Type:      n/a", type.Text);

                // The type is chosen first, and then the file dialog is filled with the image path
                // and confirmed through its own Open button.
                Ui.OnModal(dialog => Ui.Press(dialog, "Flash"), dialog =>
                {
                    filter = files.Filter;
                    Ui.Get<ComboBox>(files, "fileNameComboBox").Text = image;
                    Ui.Get<Button>(files, "openSaveButton").PerformClick();
                });
                Ui.Call(form, "bImg_Click", null, EventArgs.Empty);
                // The Flash type limits the dialog to .out files.
                Assert.Equal("OUT (COFF File Format) (*.out)|*.out", filter);
                Assert.Equal("Image Type:      Flash", type.Text);
                Assert.Equal(image, Ui.Get<TextBox>(form, "txtImg").Text);

                // With Data EEPROM the filter becomes .hex, and closing the dialog without a file
                // must keep the earlier image path.
                Ui.OnModal(dialog => Ui.Press(dialog, "Data EEPROM"), dialog => { filter = files.Filter; dialog.Close(); });
                Ui.Call(form, "bImg_Click", null, EventArgs.Empty);
                Assert.Equal("HEX (HEX File Format) (*.hex)|*.hex", filter);
                Assert.Equal(image, Ui.Get<TextBox>(form, "txtImg").Text);
            });
        }
    }
}
