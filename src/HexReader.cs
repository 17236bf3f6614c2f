/*
 * Reads Motorola S-record text files one record at a time. Open checks that the file exists and
 * creates a stream reader, ReadLine parses each line's type, address and data bytes, and Close
 * releases the reader. The stored file name doubles as the open flag. Every call reports through
 * an Errors value, and end of stream comes back as FILE_READ_EOS.
 */
using System;

using System.IO;

namespace sellaFen
{
    class HexReader
    {
        private string myFileName;
        private StreamReader myReader;

        public HexReader()
        {
            myFileName = "";
        }
        /// <summary>
        /// The finalizer closes any reader still open.
        /// </summary>
        ~HexReader()
        {
            Close();
        }

        public Errors Open(string fileName)
        {
            // A non-empty name means a reader is still open from an earlier call.
            if (myFileName != "")
            {
                Close();
            }
            if (!File.Exists(fileName))
            {
                return new Errors(OZ_ERRORS.FILE_MISSING, fileName);
            }
            try
            {
                myReader = new StreamReader(fileName);
                // The name is set only after the reader is created, so a failed open leaves the
                // object marked closed.
                myFileName = fileName;
            }
            catch
            {
                return new Errors(OZ_ERRORS.FILE_OPEN_FAILED, fileName);
            }
            return new Errors();
        } // end Open

        public void Close()
        {
            if (myReader != null)
                myReader.Close();
            myFileName = "";
        } // end Close

        // read results returned in type, addr, length, and data respectively
        // length is Hex data, so length/2 is number of bytes (data fields altogether)
        public Errors ReadLine(ref string type, ref uint addr, ref uint length, ref byte [] data)
        {
            string fullLine, tmpStr;
            int offSet, n;
            Errors myErrors;

            offSet = 0;
            if (myReader.EndOfStream)
            {
                return new Errors(OZ_ERRORS.FILE_READ_EOS, "");
            }
            try
            {
                fullLine = myReader.ReadLine();
                type = fullLine.Substring(0, 2);           // 1st data after S is record type
                tmpStr = fullLine.Substring(2, 2);
                // The count byte covers the address, data and checksum bytes. For example, an S2
                // count of 0x14 (20) leaves 19, and then 16 data bytes after the 3 address bytes.
                length = UInt16.Parse(tmpStr, System.Globalization.NumberStyles.AllowHexSpecifier);
                length = length - 1;                    // checksum byte not included
                switch (type)
                {
                    case "S0":
                        tmpStr = fullLine.Substring(4, 4);
                        addr = UInt32.Parse(tmpStr, System.Globalization.NumberStyles.AllowHexSpecifier);    // always 0000
                        length = length - 2;            // 2 bytes are part of the address
                        // Data hex starts after the type, the count and 4 address digits: 2+2+4 =
                        // 8 characters.
                        offSet = 8;
                        break;
                    // S2 data records and S8 end records both carry 24-bit addresses.
                    case "S2":
                    case "S8":
                        tmpStr = fullLine.Substring(4, 6);
                        addr = UInt32.Parse(tmpStr, System.Globalization.NumberStyles.AllowHexSpecifier);    // 6 digits
                        length = length - 3;            // 3 bytes are part of the address
                        // 2+2+6 = 10 characters precede the data.
                        offSet = 10;
                        break;
                    default:
                        return new Errors(OZ_ERRORS.ILLEGAL_S_RECORD, type);
                } // end switch
                data = new byte[length];
                for (n = 0; n < length; n++)
                {
                    // Each byte is two hex digits read from offSet onward.
                    data[n] = Byte.Parse(fullLine.Substring(offSet + n*2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                } // end for
            }
            catch
            {
                // A short line or a non-hex digit ends up here as a read failure.
                myErrors = new Errors(OZ_ERRORS.FILE_READ_FAILED, "in file " + myFileName); 
                return myErrors;
            }
            // Checked again after parsing, so the final line returns FILE_READ_EOS together with
            // its parsed data, which the caller should still use.
            if (myReader.EndOfStream)
            {
                return new Errors(OZ_ERRORS.FILE_READ_EOS, "");
            }
            return new Errors();
        } // end ReadLine


        public int GetSize()
        {
            int retVal;
            // The size is the file's length on disk in bytes, not the number of bytes decoded.
            FileInfo tmpFile = new FileInfo(myFileName);

            retVal = (int)tmpFile.Length;
            return retVal;
        } // end GetSize
    } // end class
} // end namespace
