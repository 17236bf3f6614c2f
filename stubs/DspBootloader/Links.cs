// The two links of the DSP bootloader stand-in: the virtual CAN bus (UDP on the loopback address,
// one 18-byte datagram a frame, see OzCanDriverLib) and a Modbus RTU slave on a serial line.
using System;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OzModbusLib;

namespace DspBootloader
{
    public class CanBus : IDisposable
    {
        public const uint BootId = 0x0B081880, LegacyBootId = 0x000001;
        private readonly Bootloader dsp;
        private readonly UdpClient socket;

        public CanBus(Bootloader dsp, int port)
        {
            this.dsp = dsp;
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    IPEndPoint from = null;
                    byte[] frame = socket.Receive(ref from);
                    uint id = BitConverter.ToUInt32(frame, 4);
                    // A frame at another bit rate than the DSP's is not heard.
                    if (frame.Length != 18 || BitConverter.ToUInt32(frame, 0) != dsp.BitRate || frame[9] != 8 || (id != BootId && id != LegacyBootId))
                        continue;
                    byte[] reply = dsp.Execute(id == LegacyBootId ? "CAN legacy" : "CAN", frame[10], frame[11], frame.Skip(12).Take(6).ToArray());
                    System.Threading.Thread.Sleep(dsp.BusyFor);
                    if (frame[10] == Bootloader.ACT_SERVICE && reply[1] == Bootloader.ACK)
                        continue;
                    byte[] answer = new byte[18];
                    BitConverter.GetBytes(dsp.BitRate).CopyTo(answer, 0);
                    Array.Copy(frame, 4, answer, 4, 6);
                    reply.CopyTo(answer, 10);
                    socket.Send(answer, answer.Length, from);
                }
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        public void Dispose()
        {
            socket.Close();
        }
    }

    /// <summary>
    /// Holding registers 0-3 hold the reply to the last command (read busy during an erase); a
    /// write from register 4 is a command: command | counter &lt;&lt; 8, then the data bytes two to a
    /// register, low byte first.
    /// </summary>
    public class ModbusSlave : IDisposable
    {
        private readonly Bootloader dsp;
        private readonly SerialPort port;
        private readonly byte address;
        private readonly ushort[] registers = new ushort[4 + 128];
        private static readonly int[] Bauds = { 2400, 4800, 19200, 38400, 57600, 115200 };

        public ModbusSlave(Bootloader dsp, string portName, byte address)
        {
            this.dsp = dsp;
            this.address = address;
            port = new SerialPort(portName, Bauds[dsp.BaudIndex]);
            port.Open();
        }

        public void Run()
        {
            byte[] frame = new byte[300];
            int count = 0;
            try
            {
                while (true)
                {
                    port.ReadTimeout = count == 0 ? SerialPort.InfiniteTimeout : 100;
                    try
                    {
                        frame[count++] = (byte)port.ReadByte();
                    }
                    catch (TimeoutException)
                    {
                        count = 0; // a frame cut short: wait for the next one
                        continue;
                    }
                    int length = ModbusCrc.FrameLength(frame, count, true);
                    if (length < 0 || length > frame.Length)
                        count = 0;
                    else if (length > 0 && count == length)
                    {
                        if (ModbusCrc.Check(frame, count) && frame[0] == address)
                            Answer(frame);
                        count = 0;
                    }
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is InvalidOperationException || ex is System.IO.IOException) { }
        }

        private void Answer(byte[] request)
        {
            int start = request[2] << 8 | request[3], count = request[4] << 8 | request[5];
            if (start + count > registers.Length || count == 0 || (request[1] == 0x10 && (start != 4 || request[6] != 2 * count)))
            {
                Send(new byte[] { address, (byte)(request[1] | 0x80), 0x02, 0, 0 });
                return;
            }
            if (request[1] == 0x03)
            {
                byte[] reply = new byte[5 + 2 * count];
                reply[0] = address; reply[1] = 0x03; reply[2] = (byte)(2 * count);
                for (int i = 0; i < count; i++)
                {
                    ushort value = start + i == 0 && dsp.BusyFor > TimeSpan.Zero ? (ushort)(Bootloader.BUSY << 8) : registers[start + i];
                    reply[3 + 2 * i] = (byte)(value >> 8);
                    reply[4 + 2 * i] = (byte)value;
                }
                Send(reply);
                return;
            }
            byte[] data = new byte[2 * (count - 1)];
            for (int i = 0; i < count; i++)
                registers[4 + i] = (ushort)(request[7 + 2 * i] << 8 | request[8 + 2 * i]);
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(registers[5 + i / 2] >> (8 * (i % 2)));
            byte[] result = dsp.Execute("Modbus", (byte)registers[4], (byte)(registers[4] >> 8), data.Length < 6 ? data.Concat(new byte[6 - data.Length]).ToArray() : data);
            registers[0] = (ushort)(result[1] << 8);
            registers[1] = (ushort)(result[2] | result[3] << 8);
            registers[2] = (ushort)(result[4] | result[5] << 8);
            registers[3] = (ushort)(result[6] | result[7] << 8);
            Send(new byte[] { address, 0x10, request[2], request[3], request[4], request[5], 0, 0 });
            if ((byte)registers[4] == Bootloader.ACT_SERVICE && result[1] == Bootloader.ACK)
                port.BaudRate = Bauds[dsp.BaudIndex];
        }

        private void Send(byte[] frame)
        {
            ModbusCrc.Seal(frame);
            port.Write(frame, 0, frame.Length);
        }

        public void Dispose()
        {
            port.Close();
        }
    }
}
