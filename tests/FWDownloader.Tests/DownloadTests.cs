using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using OzCanDriverLib;
using sellaFen;
using Xunit;

namespace FWDownloader.Tests
{
    /// <summary>Download to Target and Jump to Flash against the DSP stand-in, and the CRC failure branches.</summary>
    public class DownloadTests : InTempFolder
    {
        [Fact]
        public void FlashImageOverCanIsProgrammedLoggedAndKeptAfterJump()
        {
            // 40 words from 0x1100 up at word address 0x3E8000; as bytes that is 80 bytes from
            // 0x7D0000, the form Hex.Bytes gives for comparing with the dump.
            ushort[] words = Hex.Words(40);
            string image = Hex.Coff(folder, "app.out", Hex.C2800, 0x3E8000, words);
            using (Dsp dsp = new Dsp())
            {
                Ui.Run(form =>
                {
                    List<string> progress = new List<string>();
                    // Records each report as its text and percent, so the asserts below can demand
                    // a non-zero percent for both phases.
                    Ui.Get<BackgroundWorker>(form, "bgProgram").ProgressChanged += (sender, e) => progress.Add(e.UserState + " " + e.ProgressPercentage);
                    Ui.Set(form, "logFileDir", folder);
                    Ui.ChooseImage(form, TARGET_TYPE.FLASH, image);
                    Ui.ConnectCan(form);

                    Assert.Equal("Programming Completed.", Ui.Download(form));
                    Assert.Contains(progress, p => p.StartsWith("Clearing memory...") && !p.EndsWith(" 0"));
                    Assert.Contains(progress, p => p.StartsWith("Programming File...") && !p.EndsWith(" 0"));
                    // Three records: the 80 bytes split at SRecords.MaxDataBytes of 32 give 32, 32
                    // and 16.
                    Assert.Equal(3, File.ReadAllLines(Directory.GetFiles(folder, "*_log.txt").Single()).Count(l => l.StartsWith("Programming Record #")));
                    // The working folder that rootPath names must be gone once the download has
                    // ended.
                    Assert.False(Directory.Exists(Ui.Get<string>(form, "rootPath")));

                    Ui.Call(form, "bJump_Click", null, EventArgs.Empty);
                    Assert.Equal("Disconnected.", Ui.Status(form));
                    Assert.Equal(1, dsp.Commands("CAN cmd 0x07 #"));
                });
                // Checked after Run, once the window has closed; the dump must hold exactly the
                // image's bytes, nothing more.
                Assert.Equal(Hex.Bytes(0x3E8000, words), dsp.Dump("FLASH"));
            }
        }

        [Fact]
        public void WithNoImageNothingIsSent()
        {
            using (Dsp dsp = new Dsp())
            {
                Ui.Run(form =>
                {
                    Ui.Set(form, "logFileDir", folder);
                    Ui.ConnectCan(form);
                    // An empty name makes the conversion fail before any download command is sent.
                    Ui.ChooseImage(form, TARGET_TYPE.FLASH, "");
                    string message = null;
                    // Registered before the click, because the message box is modal and holds this
                    // thread until closed; the answer keeps its text and closes it.
                    Ui.OnModal(box => { message = Ui.MessageText(box); box.Close(); });
                    Ui.Call(form, "bProg_Click", null, EventArgs.Empty);
                    Assert.Equal("Error converting to HEX file: File does not exist: Can not find file for conversion.", message);
                });
                // One logged command line in all, so the failed download added none, while the log
                // file still got its hex file line.
                Assert.Equal(1, dsp.Commands("cmd"));
                Assert.Contains("Hex File: ", File.ReadAllText(Directory.GetFiles(folder, "*_log.txt").Single()));
            }
        }

        [Fact]
        public void DataEepromHexIsProgrammedAsItIsAndKept()
        {
            // 24 bytes, 0xA0 to 0xB7, at 0x40: a 16-byte record and an 8-byte one.
            byte[] data = Enumerable.Range(0, 24).Select(i => (byte)(0xA0 + i)).ToArray();
            string hex = Hex.SRecords(folder, "settings.hex", 0x40, data);
            using (Dsp dsp = new Dsp())
            {
                Ui.Run(form =>
                {
                    Ui.Set(form, "logFileDir", folder);
                    Ui.ConnectCan(form);
                    Ui.ChooseImage(form, TARGET_TYPE.DATA_EE, hex);
                    Assert.Equal("Programming Completed.", Ui.Download(form));
                });
                // Memory[3] must equal exactly these 24 cells, so nothing else landed there and no
                // byte moved.
                Assert.Equal(Enumerable.Range(0, 24).ToDictionary(i => (uint)(0x40 + i), i => data[i]), dsp.Loader.Memory[3]);
                // The chosen hex file is left in place after programming.
                Assert.True(File.Exists(hex));
            }
        }

        /// <summary>Programs a small image through a relay that alters a byte of the first frame the test picks.</summary>
        private static Errors ProgramThroughTap(Dsp dsp, string hex, Func<byte[], bool> pick, int at, byte flip, out CppHandler handler)
        {
            // Only the first frame the pick matches is altered; afterwards the flag lets every
            // frame, matching or not, through unchanged. The flip is XORed into the byte at index
            // at.
            bool altered = false;
            using (new CanTap(dsp.Port, frame =>
            {
                if (!altered && pick(frame))
                {
                    frame[at] ^= flip;
                    altered = true;
                }
                return frame;
            }))
            {
                // The adapter is made inside the using, after the tap has pointed OZ_CANBUS_PORT
                // at itself, so its frames pass through the relay; leaving the using closes the
                // tap.
                CanDriver can = new SoftingCanDriver();
                can.Init("Softing virtual CAN", OzCanBitRate.BITRATE_250KBIT);
                handler = Ui.Handler(can, false);
                Assert.NotNull(Ui.Search(handler));
                Errors result = handler.ProgramFile(TARGET_TYPE.FLASH, hex);
                can.Close();
                return result;
            }
        }

        [Fact]
        public void RecordCrcFailureClearsMemoryAgain()
        {
            // 32 bytes at 0x100, written as two 16-byte records.
            string hex = Hex.SRecords(folder, "app.hex", 0x100, Enumerable.Range(0, 32).Select(i => (byte)i).ToArray());
            using (Dsp dsp = new Dsp())
            {
                Errors result = ProgramThroughTap(dsp, hex, frame => frame[10] == 0x23, 12, 0x01, out _);
                Assert.Equal("CRC Check failed for: record # 1.", result.ToString());
                Assert.Equal(2, dsp.Commands("erased"));
                Assert.Equal(0, dsp.Commands("image"));
            }
        }

        [Fact]
        public void ImageCrcFailureClearsMemoryAgain()
        {
            string hex = Hex.SRecords(folder, "app.hex", 0x100, Enumerable.Range(0, 32).Select(i => (byte)i).ToArray());
            using (Dsp dsp = new Dsp())
            {
                // Here the pick also needs byte 15 to be zero, and bit 0 of byte 17 is flipped;
                // the error names the full image.
                Errors result = ProgramThroughTap(dsp, hex, frame => frame[10] == 0x0E && frame[15] == 0, 17, 0x01, out _);
                Assert.Equal("CRC Check failed for: for full image.", result.ToString());
                Assert.Equal(2, dsp.Commands("erased"));
                // After the second erase no bytes remain in Memory[0].
                Assert.Empty(dsp.Loader.Memory[0]);
            }
        }

        [Fact]
        public void AFailedSetMtaBeforeClearingStopsTheProgressAnimation()
        {
            string hex = Hex.SRecords(folder, "app.hex", 0x100, new byte[16]);
            using (Dsp dsp = new Dsp())
            {
                // The handler is passed back out so its progress thread can be looked at after the
                // failure.
                CppHandler handler;
                // The second SET_MTA, to FLASH, is sent for a memory space the DSP does not have.
                Errors result = ProgramThroughTap(dsp, hex, frame => frame[10] == 0x02 && frame[13] == 0, 13, 0x04, out handler);
                // ProgramFile must return an error, with the flashProgressOnClear thread no longer
                // running and nothing erased.
                Assert.True(result.ErrExists());
                Assert.False(Ui.Get<Thread>(handler, "flashProgressOnClear").IsAlive);
                Assert.Equal(0, dsp.Commands("erased"));
            }
        }
    }
}
