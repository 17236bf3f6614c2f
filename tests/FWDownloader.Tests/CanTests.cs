using System;
using System.Linq;
using System.Windows.Forms;
using OzCanDriverLib;
using sellaFen;
using Xunit;

namespace FWDownloader.Tests
{
    /// <summary>The CAN link: the virtual adapters, CppHandler and the DSP stand-in on the virtual bus.</summary>
    public class CanTests : InTempFolder
    {
        [Fact]
        public void EachAdapterConnectsAndFindsTheDsp()
        {
            using (new Dsp())
            {
                Ui.Run(form =>
                {
                    foreach (string adapter in new[] { "Softing virtual CAN", "PEAK virtual CAN", "Vector virtual CAN" })
                    {
                        Ui.ConnectCan(form, adapter);
                        Assert.Equal("DSP detected:  28335", Ui.Get<Label>(form, "lblDspStat").Text);
                        Assert.Equal("Connected to Bootloader Version 2.1", Ui.Status(form));
                        Assert.True(Ui.Get<Button>(form, "bJump").Enabled);
                        Assert.True(Ui.Get<ToolStripMenuItem>(form, "setBitRateToolStripMenuItem").Enabled);
                        Assert.Contains("Driver: ", Ui.Get<DebugLog>(form, "dLog").Controls[0].Text);
                        Ui.Call(form, "disconnectCanMenuItem_Click", null, EventArgs.Empty);
                    }
                });
            }
        }

        [Fact]
        public void LegacyInterfaceSearchesAndDownloadsOnId1WithItsOwnCodes()
        {
            // Bytes 1 to 20, which Hex.SRecords writes as a 16-byte S2 record at 0x3E8000 and a
            // 4-byte one at 0x3E8010.
            byte[] data = Enumerable.Range(1, 20).Select(i => (byte)i).ToArray();
            string hex = Hex.SRecords(folder, "legacy.hex", 0x3E8000, data);
            using (Dsp dsp = new Dsp(bitRate: 1000))
            {
                CanDriver can = new PeakCanDriver();
                can.Init("PEAK virtual CAN", OzCanBitRate.BITRATE_1MBIT);
                LogFile log = new LogFile();
                log.Open(folder);
                // The true argument makes this the legacy handler; it is built without a window,
                // the way Ui.Handler makes one.
                CppHandler handler = Ui.Handler(can, true, log);

                Assert.NotNull(Ui.Search(handler));
                Errors result = handler.ProgramFile(TARGET_TYPE.FLASH, hex);
                Assert.False(result.ErrExists(), result.ToString());
                // Memory[0] is where the FLASH downloads in these tests land; each of the 20
                // addresses must hold its own byte.
                Assert.Equal(data, Enumerable.Range(0, 20).Select(i => dsp.Loader.Memory[0][(uint)(0x3E8000 + i)]));
                // "CAN cmd" is not a substring of "CAN legacy cmd", so zero here means no line
                // from the non-legacy commands was logged, while the next three lines count legacy
                // codes.
                Assert.Equal(0, dsp.Commands("CAN cmd"));
                Assert.Equal(1, dsp.Commands("CAN legacy cmd 0x03"));
                Assert.Equal(2, dsp.Commands("CAN legacy cmd 0x22"));
                Assert.Equal(2, dsp.Commands("CAN legacy cmd 0x18"));
                can.Close();
                log.Close();
            }
        }

        [Fact]
        public void BitRate500TellsTheDspThenReopensAndFindsItAgain()
        {
            using (Dsp dsp = new Dsp())
            {
                Ui.Run(form =>
                {
                    Ui.ConnectCan(form);
                    Ui.Click(form, Ui.Get<ToolStripMenuItem>(form, "kbpsToolStripMenuItem500"), "CanBitRate_Click");
                    Assert.True(Ui.WaitFor(() => dsp.Loader.BitRate == 500 && Ui.Get<Button>(form, "bJump").Enabled
                        && Ui.Status(form) == "Connected to Bootloader Version 2.1"), Ui.Status(form));
                    Assert.Equal(OzCanBitRate.BITRATE_500KBIT, Ui.Get<OzCanBitRate>(form, "myBitRate"));
                    // The trailing space counts only lines where a space follows "cmd 0x01", so
                    // codes that merely begin with those characters are left out.
                    Assert.Equal(2, dsp.Commands("cmd 0x01 "));
                });
            }
        }

        [Fact]
        public void DisconnectOffersConnectAgainAndRefreshListsEachAdapterOnce()
        {
            using (new Dsp())
            {
                Ui.Run(form =>
                {
                    Ui.ConnectCan(form);
                    Ui.Call(form, "disconnectCanMenuItem_Click", null, EventArgs.Empty);
                    Assert.Equal("Disconnected.", Ui.Status(form));
                    ToolStripMenuItem connect = Ui.Get<ToolStripMenuItem>(form, "connectCanToolStripMenuItem");
                    Assert.True(connect.Enabled);
                    Ui.Call(form, "refreshCanToolStripMenuItem_Click", null, EventArgs.Empty);
                    // After a refresh the list holds the refresh entry, a separator (shown as an
                    // empty string here) and each adapter exactly once, so the items were rebuilt
                    // and not appended.
                    Assert.Equal(new[] { "Refresh List", "", "Softing virtual CAN", "PEAK virtual CAN", "Vector virtual CAN" },
                        connect.DropDownItems.Cast<ToolStripItem>().Select(i => i is ToolStripSeparator ? "" : i.Text));
                });
            }
        }

        [Fact]
        public void WithNoDspTheSearchGoesOnAndDisconnectStillWorks()
        {
            // FreePort returns a port that was free a moment ago and binds nothing now, so the
            // adapter's frames reach no DSP.
            Environment.SetEnvironmentVariable("OZ_CANBUS_PORT", Dsp.FreePort().ToString());
            Ui.Run(form =>
            {
                Ui.Click(form, Ui.MenuItem(form, "connectCanToolStripMenuItem", "Vector virtual CAN"), "canDev_Click");
                // A condition that never holds turns WaitFor into a two-second pump of the message
                // loop, leaving time for the search to run.
                Ui.WaitFor(() => false, 2);
                Assert.Equal("Searching for Target", Ui.Status(form));
                // With no DSP found, Download to Target stays disabled.
                Assert.False(Ui.Get<Button>(form, "bProg").Enabled);
                Ui.Call(form, "disconnectCanMenuItem_Click", null, EventArgs.Empty);
                Assert.Equal("Disconnected.", Ui.Status(form));
            });
        }
    }
}
