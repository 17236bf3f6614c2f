// Stand-in for the maker's OzModbusLib: a Modbus RTU master over System.IO.Ports.SerialPort, with
// only the members the downloader calls. Frames carry the real Modbus CRC-16.
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace OzModbusLib
{
    public enum FunctionType : byte
    {
        READ_HOLDING_REGISTERS = 0x03,
        PRESET_MULTIPLE_REGISTERS = 0x10,
    }

    public class OzModbusMsg
    {
        public byte FunctionCode;
        /// <summary>The registers a read returned.</summary>
        public List<Int16> DataValues = new List<Int16>();
        internal byte[] Frame;
    }

    public class ProtocolModbus
    {
        /// <summary>Frames are built whole on each call, so there is nothing to set up.</summary>
        public void Init()
        {
        }

        public bool BuildMessage(byte slave, FunctionType function, ushort address, ushort count, Int16 value, ref OzModbusMsg message)
        {
            return BuildMessage(slave, function, address, count, new List<Int16> { value }, ref message);
        }

        /// <summary>A write takes count values from the list; a read ignores them.</summary>
        public bool BuildMessage(byte slave, FunctionType function, ushort address, ushort count, List<Int16> values, ref OzModbusMsg message)
        {
            List<byte> frame = new List<byte> { slave, (byte)function, (byte)(address >> 8), (byte)address, (byte)(count >> 8), (byte)count };
            if (function == FunctionType.PRESET_MULTIPLE_REGISTERS)
            {
                if (count == 0 || count > 127 || values == null || values.Count < count)
                    return false;
                frame.Add((byte)(count * 2));
                for (int i = 0; i < count; i++)
                {
                    frame.Add((byte)(values[i] >> 8));
                    frame.Add((byte)values[i]);
                }
            }
            else if (function != FunctionType.READ_HOLDING_REGISTERS || count == 0 || count > 125)
            {
                return false;
            }
            frame.Add(0);
            frame.Add(0);
            message = new OzModbusMsg { FunctionCode = (byte)function, Frame = ModbusCrc.Seal(frame.ToArray()) };
            return true;
        }
    }

    public class ModbusSerialDriver
    {
        private readonly SerialPort port = new SerialPort();
        private readonly object transferLock = new object();

        public string PortName { get { return port.PortName; } set { port.PortName = value; } }
        public int BaudRate { get { return port.BaudRate; } set { port.BaudRate = value; } }
        public Parity Parity { get { return port.Parity; } set { port.Parity = value; } }
        /// <summary>How long Transfer waits for a reply, in ms.</summary>
        public int TransferTimeout { get; set; } = 1000;
        public bool IsOpen { get { return port.IsOpen; } }

        public bool OpenPort(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits, Handshake handshake)
        {
            try
            {
                if (port.IsOpen)
                    port.Close();
                port.PortName = portName;
                port.BaudRate = baudRate;
                port.Parity = parity;
                port.DataBits = dataBits;
                port.StopBits = stopBits;
                port.Handshake = handshake;
                port.Open();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ClosePort()
        {
            port.Close();
        }

        /// <summary>
        /// Sends the request and waits up to TransferTimeout for the slave's reply. False on a
        /// timeout, a closed port or a reply with a bad CRC; an exception reply comes back with
        /// bit 0x80 set in its FunctionCode.
        /// </summary>
        public bool Transfer(OzModbusMsg request, ref OzModbusMsg response)
        {
            lock (transferLock)
            {
                if (!port.IsOpen || request == null || request.Frame == null)
                    return false;
                DateTime deadline = DateTime.Now.AddMilliseconds(TransferTimeout);
                port.DiscardInBuffer();
                port.Write(request.Frame, 0, request.Frame.Length);

                byte[] reply = new byte[260];
                int count = 0, length = 0;
                while (length <= 0 || count < length)
                {
                    int wait = (int)(deadline - DateTime.Now).TotalMilliseconds;
                    if (wait <= 0 || length < 0 || count == reply.Length)
                        return false;
                    port.ReadTimeout = wait;
                    try
                    {
                        reply[count++] = (byte)port.ReadByte();
                    }
                    catch (TimeoutException)
                    {
                        return false;
                    }
                    length = ModbusCrc.FrameLength(reply, count, false);
                }
                if (reply[0] != request.Frame[0] || !ModbusCrc.Check(reply, count))
                    return false;

                response = new OzModbusMsg { FunctionCode = reply[1] };
                if (reply[1] == (byte)FunctionType.READ_HOLDING_REGISTERS)
                {
                    for (int i = 3; i + 1 < count - 2; i += 2)
                        response.DataValues.Add((Int16)(reply[i] << 8 | reply[i + 1]));
                }
                return true;
            }
        }
    }
}
