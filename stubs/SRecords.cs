// Shared by the stand-ins for TI's hex utilities and for the DSP bootloader: writes memory as
// Motorola S-records (S0 header, S2 data records with 24-bit addresses, S8 end record).
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace StandIns
{
    internal static class SRecords
    {
        public const int MaxDataBytes = 32;

        /// <summary>Runs of consecutive addresses, at most 32 bytes a record, in address order.</summary>
        public static List<string> Write(string header, IDictionary<uint, byte> memory, uint entry)
        {
            List<string> lines = new List<string> { Record("S0", 2, 0, Encoding.ASCII.GetBytes(header)) };
            List<byte> data = new List<byte>();
            uint start = 0;
            foreach (KeyValuePair<uint, byte> cell in memory.OrderBy(c => c.Key))
            {
                if (data.Count == MaxDataBytes || (data.Count > 0 && cell.Key != start + data.Count))
                {
                    lines.Add(Record("S2", 3, start, data));
                    data.Clear();
                }
                if (data.Count == 0)
                    start = cell.Key;
                data.Add(cell.Value);
            }
            if (data.Count > 0)
                lines.Add(Record("S2", 3, start, data));
            lines.Add(Record("S8", 3, entry, new byte[0]));
            return lines;
        }

        private static string Record(string type, int addressBytes, uint address, IList<byte> data)
        {
            List<byte> body = new List<byte> { (byte)(addressBytes + data.Count + 1) };
            for (int i = addressBytes - 1; i >= 0; i--)
                body.Add((byte)(address >> (8 * i)));
            body.AddRange(data);
            body.Add((byte)~body.Sum(b => b));
            return type + string.Concat(body.Select(b => b.ToString("X2")));
        }
    }
}
