// Part of the OzModbusLib stand-in (see ModbusSerialDriver.cs); the DSP bootloader stand-in links
// it too, for its Modbus slave and for the downloader's CRC, which is the same CRC-16.
namespace OzModbusLib
{
    internal static class ModbusCrc
    {
        /// <summary>Modbus RTU CRC-16: reflected polynomial 0xA001, seed 0xFFFF, sent low byte first.</summary>
        public static ushort Compute(byte[] frame, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
                crc = Add(crc, frame[i]);
            return crc;
        }

        /// <summary>Runs one more byte through the CRC.</summary>
        public static ushort Add(ushort crc, byte data)
        {
            crc ^= data;
            for (int bit = 0; bit < 8; bit++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            return crc;
        }

        /// <summary>Writes the CRC of the bytes before the last two into the last two.</summary>
        public static byte[] Seal(byte[] frame)
        {
            ushort crc = Compute(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            return frame;
        }

        public static bool Check(byte[] frame, int count)
        {
            return count >= 4 && Compute(frame, count - 2) == (frame[count - 2] | frame[count - 1] << 8);
        }

        /// <summary>
        /// The length of the RTU frame that starts the buffer, from its function code: 0 while too
        /// few bytes have come to tell, -1 for a function code this link does not carry.
        /// </summary>
        public static int FrameLength(byte[] buffer, int count, bool request)
        {
            if (count < 2)
                return 0;
            byte function = buffer[1];
            if ((function & 0x80) != 0)
                return 5;
            if (function == 0x03)
                return request ? 8 : (count < 3 ? 0 : 5 + buffer[2]);
            if (function == 0x10)
                return request ? (count < 7 ? 0 : 9 + buffer[6]) : 8;
            return -1;
        }
    }
}
