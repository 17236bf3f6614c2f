// Stand-in for the maker's OzCanDriverLib (Softing, PEAK and Vector CAN adapters). It holds only
// the members the downloader calls. The adapters are virtual: the CAN bus is UDP on the loopback
// address, to the DSP bootloader stand-in listening on port OZ_CANBUS_PORT (default 47800).
// One datagram is one frame: bit rate (uint32 LE), id (uint32 LE), format, length, 8 data bytes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;

namespace OzCanDriverLib
{
    public enum OzCanBitRate : uint
    {
        BITRATE_1MBIT = 1000,
        BITRATE_500KBIT = 500,
        BITRATE_250KBIT = 250,
        BITRATE_125KBIT = 125,
        BITRATE_100KBIT = 100,
        BITRATE_50KBIT = 50,
    }

    public enum OzCanIdFormat : byte
    {
        STANDARD = 0,
        EXTENDED = 1,
    }

    public enum OzCanDeviceType
    {
        [Description("Softing VCI CAN adapter")]
        CAN_DEVICE_SOFTING_VCI,
        [Description("PEAK USB CAN adapter")]
        CAN_DEVICE_PEAK_USB,
        [Description("Vector CANcardXL/CAN-AC2 adapter")]
        CAN_DEVICE_VECTOR_CANAC2,
    }

    public class OzCanChanDesc
    {
        public string devName;
        public OzCanDeviceType devType;
    }

    public class CanDriverMessage
    {
        public uint id;
        public OzCanIdFormat msgIdFormat;
        public byte length;
        public byte[] data = new byte[8];
    }

    public class OzCanErrors
    {
        private readonly string error;

        public OzCanErrors() : this(null) { }

        internal OzCanErrors(string error)
        {
            this.error = error;
        }

        public bool ErrorExists { get { return error != null; } }

        public override string ToString()
        {
            return ErrorExists ? "Error: " + error : "OK";
        }
    }

    public abstract class CanDriver
    {
        private const int FrameSize = 18;

        private UdpClient socket;
        private IPEndPoint bus;
        private OzCanBitRate bitRate;
        private string deviceName;

        protected abstract OzCanDeviceType DeviceType { get; }

        /// <summary>One virtual adapter of each type.</summary>
        public static List<OzCanChanDesc> FindAllDevices(string appName)
        {
            List<OzCanChanDesc> devices = new List<OzCanChanDesc>();
            foreach (OzCanDeviceType type in Enum.GetValues(typeof(OzCanDeviceType)))
            {
                devices.Add(new OzCanChanDesc { devName = DeviceName(type), devType = type });
            }
            return devices;
        }

        private static string DeviceName(OzCanDeviceType type)
        {
            switch (type)
            {
                case OzCanDeviceType.CAN_DEVICE_SOFTING_VCI: return "Softing virtual CAN";
                case OzCanDeviceType.CAN_DEVICE_PEAK_USB: return "PEAK virtual CAN";
                default: return "Vector virtual CAN";
            }
        }

        /// <summary>The UDP port of the virtual bus: OZ_CANBUS_PORT, else 47800.</summary>
        private static int BusPort()
        {
            int port;
            return int.TryParse(Environment.GetEnvironmentVariable("OZ_CANBUS_PORT"), out port) ? port : 47800;
        }

        public bool IsOpen { get { return socket != null; } }

        public OzCanErrors Init(string devName, OzCanBitRate rate)
        {
            if (devName != DeviceName(DeviceType))
                return new OzCanErrors("no " + DeviceType + " device named " + devName);
            Close();
            try
            {
                socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            }
            catch (SocketException ex)
            {
                return new OzCanErrors(ex.Message);
            }
            bus = new IPEndPoint(IPAddress.Loopback, BusPort());
            bitRate = rate;
            deviceName = devName;
            return new OzCanErrors();
        }

        public void Close()
        {
            if (socket != null)
                socket.Close();
            socket = null;
        }

        public OzCanErrors Send(CanDriverMessage msg)
        {
            if (socket == null)
                return new OzCanErrors("device not open");
            byte[] frame = new byte[FrameSize];
            BitConverter.GetBytes((uint)bitRate).CopyTo(frame, 0);
            BitConverter.GetBytes(msg.id).CopyTo(frame, 4);
            frame[8] = (byte)msg.msgIdFormat;
            frame[9] = msg.length;
            Array.Copy(msg.data, 0, frame, 10, Math.Min((int)msg.length, 8));
            try
            {
                socket.Send(frame, frame.Length, bus);
            }
            catch (Exception ex)
            {
                return new OzCanErrors(ex.Message);
            }
            return new OzCanErrors();
        }

        /// <summary>Returns the next frame heard at this adapter's bit rate; it does not block.</summary>
        public OzCanErrors Get(ref CanDriverMessage msg)
        {
            try
            {
                while (socket != null && socket.Available > 0)
                {
                    IPEndPoint from = null;
                    byte[] frame = socket.Receive(ref from);
                    if (frame.Length != FrameSize || BitConverter.ToUInt32(frame, 0) != (uint)bitRate)
                        continue;
                    msg = new CanDriverMessage();
                    msg.id = BitConverter.ToUInt32(frame, 4);
                    msg.msgIdFormat = (OzCanIdFormat)frame[8];
                    msg.length = frame[9];
                    Array.Copy(frame, 10, msg.data, 0, 8);
                    return new OzCanErrors();
                }
            }
            catch (Exception ex)
            {
                return new OzCanErrors(ex.Message);
            }
            return new OzCanErrors(socket == null ? "device not open" : "receive queue empty");
        }

        public OzCanErrors About(ref string hwVersion, ref string apiVersion, ref string fwVersion, ref string drvVersion)
        {
            if (socket == null)
                return new OzCanErrors("device not open");
            hwVersion = "Hardware: " + deviceName + " (virtual bus at UDP " + bus + ")";
            apiVersion = "API: OzCanDriverLib stand-in " + GetType().Assembly.GetName().Version;
            fwVersion = "Firmware: none (virtual adapter)";
            drvVersion = "Driver: " + GetType().Name + ", " + (uint)bitRate + " kbit/s";
            return new OzCanErrors();
        }
    }

    public class SoftingCanDriver : CanDriver
    {
        protected override OzCanDeviceType DeviceType { get { return OzCanDeviceType.CAN_DEVICE_SOFTING_VCI; } }
    }

    public class PeakCanDriver : CanDriver
    {
        protected override OzCanDeviceType DeviceType { get { return OzCanDeviceType.CAN_DEVICE_PEAK_USB; } }
    }

    public class VectorCanDriver : CanDriver
    {
        /// <summary>The Vector driver registers the application by name; the virtual bus needs no registration.</summary>
        public VectorCanDriver(string appName)
        {
        }

        protected override OzCanDeviceType DeviceType { get { return OzCanDeviceType.CAN_DEVICE_VECTOR_CANAC2; } }
    }
}
