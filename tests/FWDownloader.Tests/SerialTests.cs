/*
 * Tests the serial link from the main form's Serial Port menu and from a CppHandler built directly
 * on an open ModbusSerialDriver. ConnectSerial adds the DSP object's line to the menu, clicks it,
 * and waits until the jump button is enabled. Handler opens the port first and then wraps it, with
 * the slave address chosen by the test. The DSP object counts the commands it receives, so the
 * tests can check which requests reached it and how many.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using OzModbusLib;
using sellaFen;
using Xunit;

namespace FWDownloader.Tests
{
    /// <summary>The serial link: OzModbusLib's Modbus RTU over SerialPort to the DSP stand-in's slave.</summary>
    public class SerialTests : InTempFolder
    {
        /// <summary>Connection > Serial Port > Connect, on the stand-in's line listed as the port found.</summary>
        private static void ConnectSerial(OzFrmMain form, Dsp dsp)
        {
            ToolStripMenuItem connect = Ui.Get<ToolStripMenuItem>(form, "connectSerialToolStripMenuItem");
            // The port list is extended with this line's name, and the item just added is the last
            // one, so that is the one clicked.
            connect.DropDownItems.Add(dsp.SerialPort);
            Ui.Click(form, connect.DropDownItems[connect.DropDownItems.Count - 1], "serialPort_Click");
            // An enabled jump button is the sign that the search found the DSP. The status text
            // becomes the failure message when the wait times out.
            Assert.True(Ui.WaitFor(() => Ui.Get<Button>(form, "bJump").Enabled), Ui.Status(form));
        }

        private static CppHandler Handler(Dsp dsp, byte slave, ModbusSerialDriver port)
        {
            BackgroundWorker worker = new BackgroundWorker { WorkerReportsProgress = true };
            LogFile log = new LogFile();
            // The port must open before the handler is built, at 19200 baud, 8 data bits, no
            // parity, one stop bit and no handshake.
            Assert.True(port.OpenPort(dsp.SerialPort, 19200, Parity.None, 8, StopBits.One, Handshake.None));
            return new CppHandler(ref port, slave, ref worker, ref log);
        }

        [Fact]
        public void ConnectOpensAt19200AndFindsTheDspAtSlave2()
        {
            using (Dsp dsp = new Dsp(serial: true))
            {
                Ui.Run(form =>
                {
                    ConnectSerial(form, dsp);
                    Assert.Equal("DSP detected:  28335", Ui.Get<Label>(form, "lblDspStat").Text);
                    Assert.Equal("Connected to Bootloader Version 2.1", Ui.Status(form));
                    Assert.Equal(19200, Ui.Get<ModbusSerialDriver>(form, "modbusDevice").BaudRate);
                    Assert.True(Ui.Get<ToolStripMenuItem>(form, "setBaudRateToolStripMenuItem").Enabled);
                });
            }
        }

        [Fact]
        public void APortThatDoesNotOpenStartsNoSearch()
        {
            Ui.Run(form =>
            {
                ToolStripMenuItem connect = Ui.Get<ToolStripMenuItem>(form, "connectSerialToolStripMenuItem");
                // A name inside the test folder that exists as no device, so opening it fails.
                connect.DropDownItems.Add(System.IO.Path.Combine(folder, "ttyGone"));
                Ui.Click(form, connect.DropDownItems[connect.DropDownItems.Count - 1], "serialPort_Click");
                Assert.Equal("Could not open serial port.", Ui.Status(form));
                // The failed open must leave the background search idle.
                Assert.False(Ui.Get<BackgroundWorker>(form, "bgSearch").IsBusy);
            });
        }

        [Fact]
        public void AnotherSlaveAddressFindsNoDsp()
        {
            using (Dsp dsp = new Dsp(serial: true))
            {
                ModbusSerialDriver port = new ModbusSerialDriver();
                // A handler on slave 5 gets no DSP back from the search.
                Assert.Null(Ui.Search(Handler(dsp, 5, port), 1500));
                port.ClosePort();
                // The DSP counted no Modbus command, so nothing addressed to slave 5 was taken as
                // its own.
                Assert.Equal(0, dsp.Commands("Modbus"));
            }
        }

        [Fact]
        public void Baud57600TellsTheDspThenReopensAndFindsItAgain()
        {
            using (Dsp dsp = new Dsp(serial: true))
            {
                Ui.Run(form =>
                {
                    ConnectSerial(form, dsp);
                    Ui.Click(form, Ui.Get<ToolStripMenuItem>(form, "baud57600MenuItem"), "serialBaudRate_Click");
                    // The wait ends only when two commands starting with cmd 0x01 have arrived.
                    // The status text explains a timeout.
                    Assert.True(Ui.WaitFor(() => dsp.Commands("cmd 0x01 ") == 2), Ui.Status(form));
                    // The loader's stored baud index must equal the enum value for 57600, and the
                    // form's driver must have reopened at that rate.
                    Assert.Equal((int)OzModbusBaudRate.RATE_57600, dsp.Loader.BaudIndex);
                    Assert.Equal(57600, Ui.Get<ModbusSerialDriver>(form, "modbusDevice").BaudRate);
                });
            }
        }

        [Fact]
        public void DownloadSendsEachRecordThenTheImageCrc()
        {
            // Forty bytes of i times 7 kept to a byte, so i = 39 gives 273, stored as 17.
            byte[] data = Enumerable.Range(0, 40).Select(i => (byte)(i * 7)).ToArray();
            string hex = Hex.SRecords(folder, "serial.hex", 0x7D0000, data);
            using (Dsp dsp = new Dsp(serial: true))
            {
                ModbusSerialDriver port = new ModbusSerialDriver();
                CppHandler handler = Handler(dsp, 2, port);
                Assert.NotNull(Ui.Search(handler));
                Errors result = handler.ProgramFile(TARGET_TYPE.FLASH, hex);
                Assert.False(result.ErrExists(), result.ToString());
                // Exactly three numbered cmd 0x30 commands must arrive, followed by one image
                // match for the CRC check.
                Assert.Equal(3, dsp.Commands("Modbus cmd 0x30 #"));
                Assert.Equal(1, dsp.Commands("image match"));
                // Each byte must land at 0x7D0000 plus its index in memory space 0.
                Assert.Equal(data, Enumerable.Range(0, 40).Select(i => dsp.Loader.Memory[0][(uint)(0x7D0000 + i)]));
                port.ClosePort();
            }
        }

        [Fact]
        public void DisconnectThenRefreshListsEachPortOnce()
        {
            using (Dsp dsp = new Dsp(serial: true))
            {
                Ui.Run(form =>
                {
                    ConnectSerial(form, dsp);
                    // Disconnecting must report Disconnected and close the form's driver.
                    Ui.Call(form, "disconnectSerialMenuItem_Click", null, EventArgs.Empty);
                    Assert.Equal("Disconnected.", Ui.Status(form));
                    Assert.False(Ui.Get<ModbusSerialDriver>(form, "modbusDevice").IsOpen);
                    Ui.Call(form, "refreshSerialToolStripMenuItem_Click", null, EventArgs.Empty);
                    // The first two items of the menu are not ports. A refresh must rebuild the
                    // rest without doubling any name.
                    Assert.Equal(SerialPort.GetPortNames(), Ui.Get<ToolStripMenuItem>(form, "connectSerialToolStripMenuItem")
                        .DropDownItems.Cast<ToolStripItem>().Skip(2).Select(i => i.Text));
                });
            }
        }
    }
}
