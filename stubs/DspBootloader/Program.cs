// Stand-in for the DSP and its bootloader (see Bootloader.cs). Options:
//   --chip ID (0xEF, a 28335)  --version MAJOR.MINOR (2.1)  --bitrate KBITS (250)
//   --slave ADDRESS (2)  --port UDP_PORT (OZ_CANBUS_PORT, else 47800)  --serial DEVICE
//   --dump FOLDER (dsp-dump)
// stubs/dsp-standin.sh makes the serial line with socat and passes its end as --serial.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DspBootloader
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            Bootloader dsp = new Bootloader();
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i]] = args[i + 1];
            string value, serial;
            if (options.TryGetValue("--chip", out value)) dsp.ChipId = Convert.ToUInt16(value, value.StartsWith("0x") ? 16 : 10);
            if (options.TryGetValue("--version", out value))
            {
                string[] parts = value.Split('.');
                dsp.Major = byte.Parse(parts[0]);
                dsp.Minor = byte.Parse(parts[1]);
            }
            if (options.TryGetValue("--bitrate", out value)) dsp.BitRate = uint.Parse(value);
            if (options.TryGetValue("--dump", out value)) dsp.DumpFolder = value;
            byte slave = options.TryGetValue("--slave", out value) ? byte.Parse(value) : (byte)2;
            int port;
            if (!int.TryParse(options.TryGetValue("--port", out value) ? value : Environment.GetEnvironmentVariable("OZ_CANBUS_PORT"), out port))
                port = 47800;

            CanBus can = new CanBus(dsp, port);
            Console.WriteLine("DSP chip 0x{0:X}, bootloader {1}.{2}: CAN at {3} kbit/s on UDP 127.0.0.1:{4}", dsp.ChipId, dsp.Major, dsp.Minor, dsp.BitRate, port);
            if (options.TryGetValue("--serial", out serial))
            {
                ModbusSlave modbus = new ModbusSlave(dsp, serial, slave);
                Console.WriteLine("Modbus slave {0} on {1}", slave, serial);
                new Thread(modbus.Run) { IsBackground = true }.Start();
            }
            can.Run();
            return 0;
        }
    }
}
