// Stand-in for the TI C2000/C240 DSP's bootloader on the other end of the CAN bus and the serial
// line: it answers the downloader's CCP commands from the memory it keeps for each space and
// computes every CRC it checks from the bytes it received.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OzModbusLib;
using StandIns;

namespace DspBootloader
{
    public class Bootloader
    {
        public const byte CONNECT = 0x01, SET_MTA = 0x02, DOWNLOAD = 0x03, DISCONNECT = 0x07, BUILD_CRC = 0x0E,
            CLEAR_MEM = 0x10, UNLOCK = 0x13, ACT_SERVICE = 0x21, DOWNLOAD_6 = 0x23, PROGRAM_SRECORD = 0x30;
        public const byte ACK = 0x00, BUSY = 0x10, ILLEGAL = 0x30, PARM_RANGE = 0x32, DENIED = 0x33, LOCKED = 0x35, FAILED = 0x7F;
        public static readonly string[] SpaceNames = { "FLASH", "CONFIG", "BOOT_EE", "DATA_EE" };
        private static readonly Dictionary<int, int> Passwords = new Dictionary<int, int> { { 0x1234, 0 }, { 0xABCD, 2 }, { 0x9876, 3 } };
        public static readonly TimeSpan EraseTime = TimeSpan.FromSeconds(2);

        public ushort ChipId = 0xEF;
        public byte Major = 2, Minor = 1;
        /// <summary>CAN bit rate in kbit/s.</summary>
        public uint BitRate = 250;
        /// <summary>Serial baud rate as the downloader's OzModbusBaudRate index (2: 19200).</summary>
        public int BaudIndex = 2;
        public string DumpFolder = "dsp-dump";
        public TextWriter Log = Console.Out;

        public readonly Dictionary<uint, byte>[] Memory = SpaceNames.Select(s => new Dictionary<uint, byte>()).ToArray();
        private readonly bool[] unlocked = new bool[4];
        private int space;
        private uint address, blockStart;
        private ushort imageCrc = 0xFFFF;
        private DateTime busyUntil;

        /// <summary>Until an erase ends, commands are answered busy.</summary>
        public TimeSpan BusyFor { get { lock (this) return busyUntil > DateTime.Now ? busyUntil - DateTime.Now : TimeSpan.Zero; } }

        /// <summary>
        /// Runs one command; the reply is 0xFF, return code, counter, r0..r4. On the legacy CAN id
        /// unlock is 0x03, six bytes 0x22 and n bytes 0x18.
        /// </summary>
        public byte[] Execute(string link, byte code, byte counter, byte[] d)
        {
            byte command = code;
            if (link == "CAN legacy")
                command = code == 0x03 ? UNLOCK : code == 0x22 ? DOWNLOAD_6 : code == 0x18 ? DOWNLOAD : code;
            lock (this)
            {
                byte[] reply = { 0xFF, ACK, counter, 0, 0, 0, 0, 0 };
                string note = "";
                switch (command)
                {
                    case CONNECT:
                        reply[3] = Major; reply[4] = Minor; reply[5] = (byte)(ChipId >> 8); reply[6] = (byte)ChipId;
                        break;
                    case SET_MTA:
                        if (d[1] >= SpaceNames.Length) { reply[1] = PARM_RANGE; break; }
                        space = d[1];
                        address = blockStart = Be32(d, 2);
                        note = SpaceNames[space] + " 0x" + address.ToString("X");
                        break;
                    case UNLOCK:
                        int unlockedSpace;
                        if (!Passwords.TryGetValue(d[1] << 8 | d[2], out unlockedSpace)) { reply[1] = DENIED; break; }
                        unlocked[unlockedSpace] = true;
                        note = SpaceNames[unlockedSpace] + " unlocked";
                        break;
                    case CLEAR_MEM:
                        if (!unlocked[space]) { reply[1] = LOCKED; break; }
                        Memory[space].Clear();
                        imageCrc = 0xFFFF;
                        busyUntil = DateTime.Now + EraseTime;
                        note = SpaceNames[space] + " erased";
                        break;
                    case DOWNLOAD_6:
                    case DOWNLOAD:
                        int count = command == DOWNLOAD_6 ? 6 : d[0], from = command == DOWNLOAD_6 ? 0 : 1;
                        if (count > 5 && command == DOWNLOAD) reply[1] = PARM_RANGE;
                        else if (!unlocked[space]) reply[1] = LOCKED;
                        else Write(d.Skip(from).Take(count), ref note);
                        break;
                    case PROGRAM_SRECORD:
                        ushort crc = 0xFFFF;
                        byte[] data = d.Skip(8).Take(d[0]).ToArray();
                        foreach (byte b in data) crc = ModbusCrc.Add(crc, b);
                        if (d[1] >= SpaceNames.Length || data.Length != d[0]) { reply[1] = PARM_RANGE; break; }
                        if (!unlocked[d[1]]) { reply[1] = LOCKED; break; }
                        if (crc != (d[6] << 8 | d[7])) { reply[1] = FAILED; note = "record CRC mismatch"; break; }
                        space = d[1];
                        address = blockStart = Be32(d, 2);
                        Write(data, ref note);
                        break;
                    case BUILD_CRC:
                        uint size = Be32(d, 0);
                        ushort sum = 0xFFFF;
                        if (size == 0) sum = imageCrc;
                        for (uint i = 0; i < size; i++)
                        {
                            byte b;
                            sum = ModbusCrc.Add(sum, Memory[space].TryGetValue(blockStart + i, out b) ? b : (byte)0xFF);
                        }
                        bool match = sum == (d[4] << 8 | d[5]);
                        note = (size == 0 ? "image" : size + " bytes") + (match ? " match" : " mismatch");
                        if (!match) reply[1] = FAILED;
                        break;
                    case ACT_SERVICE:
                        if (d[1] != 0x81) { reply[1] = ILLEGAL; break; }
                        int rate = d[2] << 8 | d[3];
                        if (link == "CAN") BitRate = (uint)rate; else BaudIndex = rate;
                        note = link == "CAN" ? "bit rate " + rate + " kbit/s" : "baud rate index " + rate;
                        break;
                    case DISCONNECT:
                        note = "leaving the loader: " + Dump();
                        Array.Clear(unlocked, 0, unlocked.Length);
                        break;
                    default:
                        reply[1] = ILLEGAL;
                        break;
                }
                Log.WriteLine("{0} cmd 0x{1:X2} #{2} -> 0x{3:X2} {4}", link, code, counter, reply[1], note);
                return reply;
            }
        }

        private void Write(IEnumerable<byte> data, ref string note)
        {
            uint start = address;
            foreach (byte b in data)
            {
                Memory[space][address++] = b;
                imageCrc = ModbusCrc.Add(imageCrc, b);
            }
            note = SpaceNames[space] + " 0x" + start.ToString("X") + " +" + (address - start);
        }

        /// <summary>Writes each non-empty space to the dump folder as S-records; says what it holds.</summary>
        private string Dump()
        {
            Directory.CreateDirectory(DumpFolder);
            List<string> held = new List<string>();
            for (int s = 0; s < SpaceNames.Length; s++)
            {
                string file = Path.Combine(DumpFolder, SpaceNames[s] + ".hex");
                File.Delete(file);
                if (Memory[s].Count == 0)
                    continue;
                File.WriteAllLines(file, SRecords.Write(SpaceNames[s], Memory[s], 0));
                held.Add(SpaceNames[s] + " " + Memory[s].Count + " bytes at 0x" + Memory[s].Keys.Min().ToString("X") + "-0x" + Memory[s].Keys.Max().ToString("X"));
            }
            return (held.Count == 0 ? "nothing held" : string.Join(", ", held)) + ", dump in " + Path.GetFullPath(DumpFolder);
        }

        private static uint Be32(byte[] d, int at)
        {
            return (uint)(d[at] << 24 | d[at + 1] << 16 | d[at + 2] << 8 | d[at + 3]);
        }
    }
}
