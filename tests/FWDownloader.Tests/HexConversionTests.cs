/*
 * Tests that the main form turns a chosen image into the hex file it programs, and how the
 * bootloader EEPROM path lays out or moves that image. Each case writes an image into the test
 * folder and drives the form on its UI thread. The conversion tests use the Convert helper, which
 * installs a handler with the wanted target, runs ConvertToHex between createTempDir and
 * deleteTempDir, and reads back the result. The download cases instead connect over CAN and read
 * what landed in the loader's memory. The last case calls ConvertToEEPromHex directly on a
 * hand-written file with one bad record.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using OzCanDriverLib;
using sellaFen;
using Xunit;

namespace FWDownloader.Tests
{
    /// <summary>ConvertToHex with the hex2000/dsphex stand-ins and command.cmd beside the program.</summary>
    public class HexConversionTests : InTempFolder
    {
        /// <summary>ConvertToHex as bProg_Click calls it, with the handler's target set as bImg_Click sets it.</summary>
        private static Errors Convert(OzFrmMain form, TARGET_TYPE type, string image, out Dictionary<uint, byte> converted, TI_DSP_ID dsp = TI_DSP_ID.UNKNOWN)
        {
            // A fresh handler per call, so the target and DSP set below are the only state
            // ConvertToHex sees from it.
            CppHandler handler = Ui.Handler(new SoftingCanDriver(), false);
            handler.myTarget.target = type;
            handler.myTarget.dsp = dsp;
            Ui.Set(form, "cppHand", handler);
            Ui.ChooseImage(form, type, image);
            // The temporary folder must exist before conversion writes into rootPath.
            Ui.Call(form, "createTempDir");
            Errors result = form.ConvertToHex();
            // The output is read only when no error is reported, so a failed conversion leaves
            // converted null. It is read before deleteTempDir removes the folder.
            converted = result.ErrExists() ? null : Hex.Read(Path.Combine(Ui.Get<string>(form, "rootPath"), Ui.Get<string>(form, "progHexName")));
            Ui.Call(form, "deleteTempDir");
            return result;
        }

        [Fact]
        public void C240FlashImageIsConvertedByDsphex()
        {
            ushort[] words = Hex.Words(20);
            string image = Hex.Coff(folder, "c240.out", Hex.C240, 0x100, words);
            Ui.Run(form =>
            {
                Dictionary<uint, byte> converted;
                Assert.False(Convert(form, TARGET_TYPE.FLASH, image, out converted).ErrExists());
                Assert.Equal(Hex.Bytes(0x100, words), converted);
                // The process's StartInfo records which converter actually ran for a C240 flash
                // image.
                Assert.EndsWith("dsphex.exe", Ui.Get<System.Diagnostics.Process>(form, "ozHexProcess").StartInfo.FileName);
            });
        }

        [Fact]
        public void AnImageOfAnotherFamilyIsRefused()
        {
            // A family id matching neither accepted family, so the check refuses the image before
            // any converter runs.
            string image = Hex.Coff(folder, "c6000.out", 0x99, 0x100, Hex.Words(4));
            Ui.Run(form =>
            {
                Dictionary<uint, byte> converted;
                Assert.Equal("Illegal target type: COFF file does not match C2800 or C240 Family Ids.",
                    Convert(form, TARGET_TYPE.FLASH, image, out converted).ToString());
            });
        }

        [Fact]
        public void C2800BootloaderImageIsProgrammedAsABootTableIntoBootEeprom()
        {
            ushort[] words = Hex.Words(3);
            string image = Hex.Coff(folder, "boot.out", Hex.C2800, 0x3F0000, words);
            // The using block disposes the DSP object after its memory has been checked, outside
            // the UI run.
            using (Dsp dsp = new Dsp())
            {
                Ui.Run(form =>
                {
                    Ui.Set(form, "logFileDir", folder);
                    Ui.ConnectCan(form);
                    Ui.ChooseImage(form, TARGET_TYPE.BOOT_EE, image);
                    Assert.Equal("Programming Completed.", Ui.Download(form));
                });
                // key 0x08AA, -lospcp 2, -spibrr 18, six more register words, the entry point, then the
                // section: its size, its address and its words, and a size of 0 to end; each word low byte first.
                ushort[] table = { 0x08AA, 2, 18, 0, 0, 0, 0, 0, 0, 0x003F, 0x0000, 3, 0x003F, 0x0000, 0x1100, 0x1101, 0x1102, 0 };
                // Memory space 2 ordered by address must equal the table split into bytes. For
                // example, 0x08AA becomes 0xAA then 0x08.
                Assert.Equal(table.SelectMany(w => new[] { (byte)w, (byte)(w >> 8) }), dsp.Loader.Memory[2].OrderBy(b => b.Key).Select(b => b.Value));
                // The boot table starts at address 0 of the EEPROM, whatever the section's own
                // address was.
                Assert.Equal(0u, dsp.Loader.Memory[2].Keys.Min());
            }
        }

        [Fact]
        public void A2407BootloaderImageDropsTrailingZerosAndMovesDown0x11000()
        {
            // Twenty data words followed by forty zero words, so the image ends in a long run of
            // zeros.
            ushort[] words = Hex.Words(20).Concat(new ushort[40]).ToArray();
            string image = Hex.Coff(folder, "boot2407.out", Hex.C240, 0x8800, words);
            using (Dsp dsp = new Dsp(chip: 0x521))
            {
                Ui.Run(form =>
                {
                    Ui.Set(form, "logFileDir", folder);
                    Ui.ConnectCan(form);
                    Assert.Equal("DSP detected:  2407A", Ui.Get<Label>(form, "lblDspStat").Text);
                    Ui.ChooseImage(form, TARGET_TYPE.BOOT_EE, image);
                    Assert.Equal("Programming Completed.", Ui.Download(form));
                });
                // Only keys below 64 are expected, so no byte at or above 64 may be written. The
                // data at word 0x8800 is expected to start at key 0.
                Dictionary<uint, byte> expected = Hex.Bytes(0, words).Where(b => b.Key < 64).ToDictionary(b => b.Key, b => b.Value);
                Assert.Equal(expected, dsp.Loader.Memory[2]);
            }
        }

        [Fact]
        public void A2407BootloaderRecordBelow0x11000WrapsWithinItsSixDigits()
        {
            // Taking 0x8800 to key 0 means two bytes per word less 0x11000. Then 0x8000 gives
            // 0x10000 less 0x11000, one below zero by 0x1000, which wraps within six hex digits to
            // 0xFFF000.
            string image = Hex.Coff(folder, "low2407.out", Hex.C240, 0x8000, Hex.Words(8));
            Ui.Run(form =>
            {
                Dictionary<uint, byte> converted;
                Assert.False(Convert(form, TARGET_TYPE.BOOT_EE, image, out converted, TI_DSP_ID.TI_DSP_2407).ErrExists());
                Assert.Equal(0xFFF000u, converted.Keys.Min());
            });
        }

        [Fact]
        public void ABrokenRecordIn2407BootHexFailsTheRewriteAndKeepsTheFile()
        {
            // The third record has the non-hex characters ZZ in its address field.
            string[] lines = { "S00600004844521B", "S20801100001020304CA", "S208ZZ1004050607081E", "S804000000FB" };
            Ui.Run(form =>
            {
                string rootPath = Ui.Get<string>(form, "rootPath");
                Ui.Call(form, "createTempDir");
                // The file name passed below is relative, so the current directory must be
                // rootPath for the write and the rewrite to find it.
                Directory.SetCurrentDirectory(rootPath);
                File.WriteAllLines("hex_output.hex", lines);
                // The parse error comes back wrapped, so the test looks for a FormatException as
                // the inner exception of what the call throws.
                Assert.IsType<System.FormatException>(Record.Exception(() => Ui.Call(form, "ConvertToEEPromHex", "hex_output.hex"))?.InnerException);
                // The failed rewrite must leave the original file unchanged and create no EEPROM
                // output file.
                Assert.Equal(lines, File.ReadAllLines(Path.Combine(rootPath, "hex_output.hex")));
                Assert.False(File.Exists(Path.Combine(rootPath, "hex_output_eeprom.hex")));
                Ui.Call(form, "deleteTempDir");
            });
        }
    }
}
