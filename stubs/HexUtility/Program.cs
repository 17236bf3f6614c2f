// Stand-in for TI's hex conversion utilities hex2000.exe (C2800) and dsphex.exe (C240): reads a
// TI COFF version 2 file and writes its loadable sections as Motorola S-records, word addresses
// times two, each word high byte first; or, with -boot, a boot table (with -spi8 as a byte
// stream, each word low byte first) from address 0. An argument naming a file that is not COFF is
// a command file whose words are read as more arguments.
using System;
using System.Collections.Generic;
using System.IO;
using StandIns;

namespace HexUtility
{
    internal static class Program
    {
        private const uint SkippedSections = 0x80 | 0x10 | 0x02 | 0x01; // BSS, COPY, NOLOAD, DSECT

        private static int Main(string[] args)
        {
            try
            {
                Convert(args);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("hex conversion failed: " + ex.Message);
                return 1;
            }
        }

        private static void Convert(string[] args)
        {
            Queue<string> words = new Queue<string>(args);
            string input = null, output = null;
            bool boot = false, spi8 = false;
            ushort lospcp = 0, spibrr = 0;
            while (words.Count > 0)
            {
                string word = words.Dequeue();
                switch (word)
                {
                    case "-m": break;
                    case "-memwidth":
                    case "-romwidth":
                        if (Number(words.Dequeue()) != 16)
                            throw new ArgumentException(word + " other than 16 is not supported");
                        break;
                    case "-o": output = words.Dequeue(); break;
                    case "-boot": boot = true; break;
                    case "-spi8": spi8 = true; break;
                    case "-lospcp": lospcp = Number(words.Dequeue()); break;
                    case "-spibrr": spibrr = Number(words.Dequeue()); break;
                    default:
                        if (word.StartsWith("-"))
                            throw new ArgumentException("unknown option " + word);
                        if (IsCoff(word))
                            input = word;
                        else
                            foreach (string more in File.ReadAllText(word).Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                                words.Enqueue(more);
                        break;
                }
            }
            if (input == null || output == null)
                throw new ArgumentException("an input COFF file and -o FILE are needed");

            byte[] coff = File.ReadAllBytes(input);
            ushort optionalSize = U16(coff, 16);
            uint entry = optionalSize >= 20 ? U32(coff, 22 + 16) : 0;
            Dictionary<uint, byte> memory = new Dictionary<uint, byte>();
            List<ushort> table = new List<ushort> { 0x08AA, lospcp, spibrr, 0, 0, 0, 0, 0, 0, (ushort)(entry >> 16), (ushort)entry };
            for (int i = 0; i < U16(coff, 2); i++)
            {
                int header = 22 + optionalSize + 48 * i;
                uint address = U32(coff, header + 8), size = U32(coff, header + 16), raw = U32(coff, header + 20);
                if (raw == 0 || size == 0 || (U32(coff, header + 40) & SkippedSections) != 0)
                    continue;
                table.AddRange(new[] { (ushort)size, (ushort)(address >> 16), (ushort)address });
                for (uint w = 0; w < size; w++)
                {
                    ushort value = U16(coff, (int)(raw + 2 * w));
                    table.Add(value);
                    memory[2 * (address + w)] = (byte)(value >> 8);
                    memory[2 * (address + w) + 1] = (byte)value;
                }
            }
            if (boot)
            {
                table.Add(0);
                memory.Clear();
                for (int w = 0; w < table.Count; w++)
                {
                    memory[(uint)(2 * w)] = (byte)(spi8 ? table[w] : table[w] >> 8);
                    memory[(uint)(2 * w + 1)] = (byte)(spi8 ? table[w] >> 8 : table[w]);
                }
            }

            // Written aside, then moved, so that a reader waiting for the file never sees half of it.
            string partial = output + ".part";
            File.WriteAllLines(partial, SRecords.Write(Path.GetFileName(output), memory, 2 * entry));
            File.Delete(output);
            File.Move(partial, output);
        }

        private static bool IsCoff(string file)
        {
            using (FileStream stream = File.OpenRead(file))
                return stream.ReadByte() == 0xC2 && stream.ReadByte() == 0x00;
        }

        private static ushort Number(string text)
        {
            return text.StartsWith("0x") ? System.Convert.ToUInt16(text.Substring(2), 16) : ushort.Parse(text);
        }

        private static ushort U16(byte[] data, int at) { return BitConverter.ToUInt16(data, at); }

        private static uint U32(byte[] data, int at) { return BitConverter.ToUInt32(data, at); }
    }
}
