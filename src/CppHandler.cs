/*
 * Drives a DSP bootloader over either CAN or a Modbus serial link, using CCP-style commands to
 * connect, unlock, erase and program an S-record image. Each command method writes its command
 * into the shared myCmd scratch; SendCommand then frames it for the chosen transport. When given a
 * timeout, SendCommand also has GetResponseCan or GetResponseModbus fill the shared myResp. Search
 * must succeed first, because it sets isConnected and ProgramFile requires it. ProgramFile then
 * selects the memory, unlocks it, clears it while a helper thread animates progress, and streams
 * records through one of three programming paths, two of which check CRC-16 values computed by
 * RunCrc.
 */
using OzCanDriverLib;
using OzModbusLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace sellaFen
{
    class CppHandler
    {
        /// <summary>
        /// Command bytes go in the first CAN byte or the low byte of the first Modbus register.
        /// Legacy CAN swaps several of them: Unlock sends DOWNLOAD, DownloadN sends PROGRAM and
        /// Download6 sends PROGRAM_6. SET_BIT_RATE is never sent as a command itself, only as the
        /// service number carried inside ACT_SERVICE.
        /// </summary>
        private enum CCP_CMD_IDS : byte // CCP commands
        {
            CONNECT = 0x01,
            SET_MTA = 0x02,
            DOWNLOAD = 0x03,
            DISCONNECT = 0x07,
            BUILD_CRC = 0x0E,
            CLEAR_MEM = 0x10,
            UNLOCK = 0x13,
            PROGRAM = 0x18,
            ACT_SERVICE = 0x21,
            PROGRAM_6 = 0x22,
            DOWNLOAD_6 = 0x23,
            PROGRAM_SRECORD = 0x30,
            SET_BIT_RATE = 0x81
        };

        /// <summary>
        /// Only DSP_BUSY is named in code: GetResponseModbus keeps polling while it comes back.
        /// Every return code is cast straight into OZ_ERRORS by the response readers, so whether it
        /// counts as an error is decided by that enum's value for the same number.
        /// </summary>
        private enum CCP_RESP_IDS : byte // CCP response codes
        {
            ACK_NO_ERROR = 0x00,        // Acknowledge. No error.
            DSP_BUSY = 0x10,            // DSP busy. Repeat command.
            TIMEOUT = 0x12,             // DSP timeout. Repeat last command.
            ERR_ILLEGAL_CMD = 0x30,     // Error. Illegal command.
            ERR_SYNTAX = 0x31,          // Error. Syntax.
            ERR_PARM_RANGE = 0x32,      // Error. Command parameter out of range.
            ERR_ACCESS_DENIED = 0x33,   // Error. Access denied.
            ERR_OVERLOAD = 0x34,        // Error. Overload.
            ERR_ACCESS_LOCKED = 0x35,   // Error. Access locked, write password.
            ERR_UNAVAILABLE = 0x36,     // Error. Command unavailable or unknown.
            ERR_FAILED = 0x7F,          // Error. Operation failed.
        }

        /// <summary>
        /// Scratch for the one command in flight: each command method overwrites command and data,
        /// then SendCommand sends them. cmd_count is incremented on every send, wraps at 256 as a
        /// byte and is never reset after construction.
        /// </summary>
        private struct CCP_command
        {
            public CCP_CMD_IDS command;
            public byte cmd_count;
            public byte[] data;
        }

        /// <summary>
        /// Filled by the response readers from the latest reply and overwritten in place. Search
        /// reads the first four data bytes as version and DSP id. cmd_count is stored but never
        /// compared with the sent counter, and pid is set only on the CAN path.
        /// </summary>
        private struct CCP_response
        {
            public byte pid;
            public byte returnCode;
            public byte cmd_count;
            public byte[] data;
        }

        /// <summary>
        /// Sent as the second data byte of SET_MTA and PROGRAM_SRECORD to select which memory the
        /// address refers to. ProgramFile maps TARGET_TYPE onto these and falls back to CONFIG.
        /// </summary>
        private enum CPP_MTA_ADDR_EXT : byte // MTA address extensions
        {
            FLASH  = 0,
            CONFIG = 1,
            BOOT_EE = 2,
            DATA_EE = 3,
        }

        /// <summary>
        /// Only the low 16 bits are sent: Unlock packs each value high byte first into two data
        /// bytes.
        /// </summary>
        private enum CPP_TARGET_PASSWORD : UInt32 // Unlock password for F281x / 2801
        {
            PW_FLASH  = 0x1234,
            PW_BOOT_EE = 0xABCD,
            PW_DATA_EE = 0x9876,
        }

        /// <summary>
        /// dsp is set as a side effect of GetDSPString, while target is never assigned in this
        /// class. SendCommand reads both to decide on the extra wait after a Modbus CLEAR_MEM.
        /// </summary>
        public struct Command_data
        {
            public TARGET_TYPE target;
            public TI_DSP_ID dsp;
        }

        private CCP_command myCmd;
        private CCP_response myResp;
        public Command_data myTarget;
        private CanDriver myCan;
        /// <summary>
        /// Set by Search after a successful CONNECT and cleared by Disconnect; ProgramFile refuses
        /// to run while it is false.
        /// </summary>
        private bool isConnected;
        /// <summary>
        /// Selects the legacy CAN id and the alternate command bytes in Unlock, DownloadN and
        /// Download6, and routes ProgramFile to programHexCanLegacy ahead of the Modbus check.
        /// </summary>
        private bool isLegacyCan;
        private BackgroundWorker bgProg;
        private LogFile myLog;
        private UInt32 myCanCmdId;
        /// <summary>
        /// Animation thread started by ProgramFile for the erase; it loops until clearFinished is
        /// set.
        /// </summary>
        private Thread flashProgressOnClear;
        private bool clearFinished;
        /// <summary>
        /// Chooses the transport in SendCommand; only the Modbus constructor sets it true.
        /// </summary>
        private bool useModbus;
        private ProtocolModbus modbusProtocol;
        private ModbusSerialDriver myModbus;
        /// <summary>
        /// The Modbus constructor overwrites this default with its slaveAddress argument.
        /// </summary>
        public byte myModbusSlaveID = 0x02; // default to 0x02

        // CCP in CAN data payloads can be up to 255 bytes,
        // including mandatory fields.  Single byte data
        // length field without hammming overflow lowers max
        // payload to 254 bytes  
        private UInt32 MAX_CRO_DATA_PAYLOAD_BYTES = 254;

        /// <summary>
        /// The response readers count these values as polls with a 1 ms sleep each, so they are
        /// roughly milliseconds on CAN; on Modbus each poll also includes a transfer. CONNECT keeps
        /// each Search retry short, and the erase gets up to about a minute.
        /// </summary>
        uint CMD_TIMEOUT_MS_CONNECT = 100;
        uint CMD_TIMEOUT_MS_CLEARMEM = 60000;
        uint CMD_TIMEOUT_MS_DEFAULT = 1000;
        /// <summary>
        /// Sector mask sent with every CLEAR_MEM in this class, both in the erase before
        /// programming and in the erase after a CRC failure.
        /// </summary>
        uint SECTOR_F28335 = 0xFF;

        /// <summary>
        /// Builds a CAN-transport handler. The command id chosen here is also the only id
        /// GetResponseCan accepts replies on, so commands and replies share one CAN id. myModbus
        /// and modbusProtocol stay unset; SendCommand never touches them while useModbus is false.
        /// </summary>
        public CppHandler(ref CanDriver canDev, bool legacyIF, ref BackgroundWorker bgWork, ref LogFile theLog)
        {
            myCan = canDev;
            bgProg = bgWork;
            myLog = theLog;
            isConnected = false;
            clearFinished = false;
            useModbus = false;
            isLegacyCan = legacyIF;
            myCanCmdId = (UInt32)(isLegacyCan ? CAN_MESSAGE_IDS.MSG_ID_LEGACY_LORRARIO_BOOT : CAN_MESSAGE_IDS.MSG_ID_LORRARIO_BOOT);
            myCmd.cmd_count = 0;
            // Allocated here because both response readers write into it by index and never
            // allocate it themselves.
            myResp.data = new byte[5];
        }

        /// <summary>
        /// Builds a Modbus-transport handler. isLegacyCan is forced false so ProgramFile picks
        /// programHexModbus. myCan is left unset because SendCommand only uses it when useModbus is
        /// false.
        /// </summary>
        public CppHandler(ref ModbusSerialDriver modbusDev, byte slaveAddress, ref BackgroundWorker bgWork, ref LogFile theLog)
        {
            myModbus = modbusDev;
            myModbus.Parity = Parity.None;
            // Baseline timeout; SendCommand lowers it to 90 ms for CONNECT and sets 250 ms again
            // for every other command.
            myModbus.TransferTimeout = 250;// in ms
            bgProg = bgWork;
            isConnected = false;
            isLegacyCan = false;
            myLog = theLog;
            clearFinished = false;
            useModbus = true;
            myModbusSlaveID = slaveAddress;
            myCmd.cmd_count = 0;
            myResp.data = new byte[5];

            if (myModbus != null)
            {
                // Must exist before any command is sent, since SendCommand and GetResponseModbus
                // build every frame through it.
                modbusProtocol = new ProtocolModbus();
                modbusProtocol.Init();
            }
        }

        // -----------------------------------------------
        //  SearchResults - Search for dsp
        // -----------------------------------------------
        public SearchResults Search()
        {
            SearchResults myRes = new SearchResults();
            Errors err = new Errors();

            // Blocks until a CONNECT succeeds, with no retry limit. Each failed attempt waits out
            // the connect response timeout and then 100 ms more.
            while (true)
            {
                err = Connect();
                if (!err.ErrExists())
                {
                    isConnected = true;

                    // The type is reported as BOOT_EE here, whatever the reply carries.
                    myRes.type = TARGET_TYPE.BOOT_EE;
                    // The CONNECT reply carries major and minor version in its first two data
                    // bytes and a 16-bit DSP id, high byte first, in the next two. Example: data
                    // 2, 5, 0x00, 0x40 gives "2.5" and id 0x0040.
                    myRes.version = myResp.data[0].ToString() + "." + myResp.data[1].ToString();
                    myRes.id = ((UInt32)myResp.data[2] << 8) | myResp.data[3];

                    return myRes;
                }
                else
                {
                    Thread.Sleep(100);
                }
            }
        }
        /// <summary>
        /// Maps a DSP id, such as the one Search returns, to a display name and also records the
        /// matching TI_DSP_ID in myTarget.dsp, which SendCommand later checks. Both 281x ids give
        /// the same name. Any id without a case gives "unknown" and stores UNKNOWN.
        /// </summary>
        public string GetDSPString(UInt32 dspId)
        {
            string retString = "";

            switch ((TI_DSP_ID)dspId)
            {
                case TI_DSP_ID.TI_DSP_281x_1:
                    retString = "281x";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_281x_1;
                    break;
                case TI_DSP_ID.TI_DSP_281x_2:
                    retString = "281x";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_281x_2;
                    break;
                case TI_DSP_ID.TI_DSP_2801:
                    retString = "2801";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_2801;
                    break;
                case TI_DSP_ID.TI_DSP_2802:
                    retString = "2802";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_2802;
                    break;
                case TI_DSP_ID.TI_DSP_2806:
                    retString = "2806";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_2806;
                    break;
                case TI_DSP_ID.TI_DSP_2808:
                    retString = "2808";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_2808;
                    break;
                case TI_DSP_ID.TI_DSP_2809:
                    retString = "2809";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_2809;
                    break;
                case TI_DSP_ID.TI_DSP_28069P:
                    retString = "28069P";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28069P;
                    break;
                case TI_DSP_ID.TI_DSP_28069UP:
                    retString = "28069UP";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28069UP;
                    break;
                case TI_DSP_ID.TI_DSP_28069PF:
                    retString = "28069PF";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28069PF;
                    break;
                case TI_DSP_ID.TI_DSP_28069UPF:
                    retString = "28069UPF";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28069UPF;
                    break;
                case TI_DSP_ID.TI_DSP_28232:
                    retString = "28232";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28232;
                    break;
                case TI_DSP_ID.TI_DSP_28234:
                    retString = "28234";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28234;
                    break;
                case TI_DSP_ID.TI_DSP_28235:
                    retString = "28235";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28235;
                    break;
                case TI_DSP_ID.TI_DSP_28332:
                    retString = "28332";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28332;
                    break;
                case TI_DSP_ID.TI_DSP_28334:
                    retString = "28334";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28334;
                    break;
                case TI_DSP_ID.TI_DSP_28335:
                    retString = "28335";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_28335;
                    break;
                // This is the id SendCommand pairs with FLASH to add a 10 s wait after a Modbus
                // erase.
                case TI_DSP_ID.TI_DSP_2407:
                    retString = "2407A";
                    myTarget.dsp = TI_DSP_ID.TI_DSP_2407;
                    break;
                default:
                    retString = "unknown";
                    myTarget.dsp = TI_DSP_ID.UNKNOWN;
                    break;
            }

            return retString;
        }

        // -----------------------------------------------
        //  ProgramFile - Program the hex file
        // -----------------------------------------------
        public Errors ProgramFile(TARGET_TYPE target, string fileName)
        {
            Errors err = new Errors();
            // Stays CONFIG only for a target other than FLASH, BOOT_EE and DATA_EE; Unlock rejects
            // such a target before any memory is cleared.
            CPP_MTA_ADDR_EXT mtaExt = CPP_MTA_ADDR_EXT.CONFIG;

            // isConnected comes from Search; without it no command is sent at all.
            if (!isConnected)
            {
                return new Errors(OZ_ERRORS.CPP_ACCESS_DEN, "No DSP connected.");
            }

            // determine target's memory extension
            if (target == TARGET_TYPE.FLASH)
            {
                mtaExt = CPP_MTA_ADDR_EXT.FLASH;
            }
            else if (target == TARGET_TYPE.BOOT_EE)
            {
                mtaExt = CPP_MTA_ADDR_EXT.BOOT_EE;
            }
            else if (target == TARGET_TYPE.DATA_EE)
            {
                mtaExt = CPP_MTA_ADDR_EXT.DATA_EE;
            }

            // enable programming bit in CONFIG
            myLog.WriteLine("Enabling reprogramming mode.");
            // The CONFIG address is selected before Unlock, and the erase below only starts once
            // both have succeeded.
            err = SetMTA(CPP_MTA_ADDR_EXT.CONFIG, 0x00);
            if (err.ErrExists()) return err;

            err = Unlock(target);
            if (err.ErrExists()) return err;

            // clear target memory
            clearFinished = false;
            myLog.WriteLine("Clearing memory...");
            // The animation runs on its own thread because ClearMemory blocks for up to
            // CMD_TIMEOUT_MS_CLEARMEM while it waits for the erase reply.
            flashProgressOnClear = new Thread(flashProgressBar);
            flashProgressOnClear.Start();

            // Selects the memory to erase at address 0. ClearMemory is skipped if that fails, and
            // err then carries the SetMTA error.
            err = SetMTA(mtaExt, 0x00);
            if (!err.ErrExists()) err = ClearMemory(SECTOR_F28335);

            // Stops the animation thread, also when SetMTA or the erase failed. The busy-wait
            // below guarantees it has exited before programming reports its own progress.
            clearFinished = true;
            while (flashProgressOnClear.IsAlive);

            // The wait above can spin for up to about 500 ms, since the thread may be inside its
            // sleep when clearFinished is set. An erase failure returns here, before any record is
            // sent.
            if (err.ErrExists()) return err;

            // program file
            myLog.WriteLine("Programming HEX file...");
            bgProg.ReportProgress(0, "Programming File...");
            // isLegacyCan is checked first; the Modbus constructor forces it false, so a Modbus
            // handler reaches programHexModbus and a CAN handler one of the CAN paths.
            if (isLegacyCan)
            {
                err = programHexCanLegacy(fileName, mtaExt);
            }
            else if (useModbus)
            {
                err = programHexModbus(fileName, mtaExt);
            }
            else
            {
                err = programHexCan(fileName, mtaExt);
            }

            if(!err.ErrExists())
                myLog.WriteLine("HEX file programmed.");
            return err;
        }

        /// <summary>
        /// Runs on the animation thread until clearFinished is set. It reports 0, 5, ..., 100 every
        /// 500 ms and then starts over at 0, so one sweep takes about 10.5 s. It only reports
        /// progress and touches no command state.
        /// </summary>
        private void flashProgressBar()
        {
            int progNum = 0;

            while (!clearFinished)
            {
                bgProg.ReportProgress(progNum, "Clearing memory...");
                Thread.Sleep(500);
                progNum += 5;

                // Reset after 100 has been reported: 100 + 5 = 105 wraps to 0, so the bar never
                // shows more than 100.
                if (progNum == 105)
                {
                    progNum = 0;
                }
            }
        }

        /// <summary>
        /// Streams S2 records over Modbus with one PROGRAM_SRECORD per record, which carries the
        /// address, length and that record's CRC, so no separate SET_MTA or per-record BUILD_CRC is
        /// sent. After the last record, a BUILD_CRC with size 0 checks the CRC accumulated over
        /// every programmed byte. A failed CRC erases the memory again and returns CRC_FAIL;
        /// communication errors are returned as they are, with no erase.
        /// </summary>
        private Errors programHexModbus(string fileName, CPP_MTA_ADDR_EXT mtaExt)
        {
            Errors err = new Errors();
            HexReader myHex = new HexReader();
            string recordType = "";
            UInt32 recordAddr = 0;
            UInt32 recordLength = 0;
            UInt32 recordCrc = 0xFFFF;
            UInt32 imageCrc = 0xFFFF;
            Int32 i, recordCount, estimatedRecords;
            byte[] data = new byte[1];
            bool success = false;

            err = myHex.Open(fileName);
            if (err.ErrExists()) return err;

            // The progress estimate assumes about 70 characters per line of the file. Example: a
            // 14000-byte file gives 200, so record 50 reports 25 percent.
            estimatedRecords = myHex.GetSize()/70;
            recordCount = 0;

            // Loops until ReadLine returns an error. The end of the records arrives as
            // FILE_READ_EOS and is turned into success below; any other read error is returned.
            while (!err.ErrExists())
            {
                err = myHex.ReadLine(ref recordType, ref recordAddr, ref recordLength, ref data);
                // recordCrc covers a single record and is reset for every line. imageCrc is never
                // reset, so it accumulates the CRC of the whole image.
                recordCrc = 0xFFFF;

                // Other record types and empty S2 records are skipped but still advance
                // recordCount and the progress value.
                if (recordType == "S2" && recordLength > 0)
                {
                    success = true;
                    myLog.WriteLine("Programming Record #: " + recordCount + " with length of " + recordLength + " bytes.");

                    // Run CRC for record
                    for (i = 0; i < recordLength; i++)
                    {
                        // Both CRCs start at 0xFFFF and take every data byte in order, so imageCrc
                        // equals RunCrc run over the concatenated data of all programmed records.
                        RunCrc(data[i], ref recordCrc);
                        RunCrc(data[i], ref imageCrc);
                    }

                    // recordLength is cast to a byte; ProgramSrecord refuses records whose padded
                    // frame would exceed 254 bytes.
                    err = ProgramSrecord(mtaExt, recordAddr, (byte)recordLength, data, recordCrc);
                    if (err.ErrExists())
                    {
                        // Communication failures return straight away; any other failure is
                        // reported as a CRC error for this record.
                        if (err.CommErrExists()) return err;

                        err = new Errors(OZ_ERRORS.CRC_FAIL, "record # " + recordCount + ".");
                        myLog.WriteLine(err.ToString());

                        // Clear DSP memory so we don't have to do it and reprogram the record that failed
                        Errors memErr = new Errors();
                        myLog.WriteLine("Clearing memory...");
                        bgProg.ReportProgress(0, "Block CRC Error. Clearing Memory...");
                        // The erase selects address 0 in the same memory first, as ProgramFile
                        // does. If this erase fails, its error is returned instead of the CRC
                        // error.
                        memErr = SetMTA(mtaExt, 0x00);
                        if (memErr.ErrExists()) return memErr;

                        memErr = ClearMemory(SECTOR_F28335);
                        if (memErr.ErrExists()) return memErr;

                        return err;
                    }
                }
                bgProg.ReportProgress((int)((float)recordCount++ / (float)estimatedRecords*100.0f), "Programming File...");
            }

            // Checked before the EOS test, so a file with no non-empty S2 record fails even if it
            // was read to the end.
            if (!success)
            {
                return new Errors(OZ_ERRORS.FILE_READ_FAILED, "No S2 records found.");
            }

            // read file successfully (end of S2 records)?
            if (err.GetId() == OZ_ERRORS.FILE_READ_EOS)
            {
                err = new Errors();
            }
            // no, propagate error
            else
            {
                return err;
            }

            // Run CRC Check against full image
            err = BuildCheckSum(0, imageCrc);
            if (err.ErrExists())
            {
                if (err.CommErrExists()) return err;

                err = new Errors(OZ_ERRORS.CRC_FAIL, "for full image.");
                myLog.WriteLine(err.ToString());

                // Clear DSP memory so we don't have to do it and reprogram the record that failed
                Errors memErr = new Errors();
                myLog.WriteLine("Clearing memory...");
                bgProg.ReportProgress(0, "Image CRC Error. Clearing Memory...");
                memErr = SetMTA(mtaExt, 0x00);
                if (memErr.ErrExists()) return memErr;

                memErr = ClearMemory(SECTOR_F28335);
                if (memErr.ErrExists()) return memErr;

                return err;
            }

            // Reached only when every record and the image CRC were accepted.
            bgProg.ReportProgress(100, "Download Complete.");
            return err;
        }

        /// <summary>
        /// Streams S2 records over non-legacy CAN. Each record sets the MTA to its address, sends
        /// its bytes in frames of six plus one shorter frame for any remainder, and then asks the
        /// DSP to check it with BUILD_CRC over its byte count. After the last record, BUILD_CRC
        /// with size 0 checks the CRC accumulated over all programmed bytes. CRC failures erase the
        /// memory again and return CRC_FAIL.
        /// </summary>
        private Errors programHexCan(string fileName, CPP_MTA_ADDR_EXT mtaExt)
        {
            Errors err = new Errors();
            HexReader myHex = new HexReader();
            string recordType = "";
            UInt32 recordAddr = 0;
            UInt32 recordLength = 0;
            UInt32 numDataBytes;
            UInt32 recordCrc = 0xFFFF;
            UInt32 imageCrc = 0xFFFF;
            Int32 i, j, recordCount, estimatedRecords;
            byte[] data = new byte[1];
            // Reused for every frame of every record, so bytes beyond the current chunk keep
            // values from earlier chunks.
            byte[] canData = new byte[6];
            bool success = false;

            err = myHex.Open(fileName);
            if (err.ErrExists()) return err;

            estimatedRecords = myHex.GetSize() / 70;
            recordCount = 0;

            while (!err.ErrExists())
            {
                err = myHex.ReadLine(ref recordType, ref recordAddr, ref recordLength, ref data);
                recordCrc = 0xFFFF;

                if (recordType == "S2" && recordLength > 0)
                {
                    success = true;
                    myLog.WriteLine("Programming Record #: " + recordCount + " with length of " + recordLength + " bytes.");
                    err = SetMTA(mtaExt, recordAddr);
                    if (err.ErrExists()) return err;

                    i = 0;
                    // Saved because the chunk loop counts recordLength down to zero, but BUILD_CRC
                    // needs the original count.
                    numDataBytes = recordLength;
                    // Example: a 14-byte record goes out as two Download6 frames with bytes 0-5
                    // and 6-11, then DownloadN with length 2 carrying bytes 12 and 13. A record
                    // whose length is a multiple of six sends no DownloadN.
                    while (recordLength > 0)
                    {
                        if (recordLength >= 6)
                        {
                            for (j = 0; j < 6; j++)
                            {
                                canData[j] = data[i];
                                RunCrc(data[i], ref recordCrc);
                                RunCrc(data[i], ref imageCrc);
                                i++;
                            }
                            err = Download6(canData);
                            recordLength -= 6;
                        }
                        else
                        {
                            for (j = 0; j < recordLength; j++)
                            {
                                canData[j] = data[i];
                                RunCrc(data[i], ref recordCrc);
                                RunCrc(data[i], ref imageCrc);
                                i++;
                            }
                            // The length byte tells the DSP how many of DownloadN's five bytes
                            // count. The remainder here is 1 to 5, since six or more takes the
                            // other branch.
                            err = DownloadN((byte)recordLength, canData);
                            recordLength -= recordLength;
                        }

                        // A failed frame returns at once, without the erase that a CRC failure
                        // triggers.
                        if (err.ErrExists()) return err;
                    }

                    // Per BuildCheckSum's header, the DSP builds its own CRC over numDataBytes
                    // bytes from where this record's SET_MTA pointed and compares it with
                    // recordCrc.
                    err = BuildCheckSum(numDataBytes, recordCrc);
                    if (err.ErrExists())
                    {
                        if(err.CommErrExists()) return err;

                        err = new Errors(OZ_ERRORS.CRC_FAIL, "record # " + recordCount + ".");
                        myLog.WriteLine(err.ToString());

                        // Clear DSP memory so we don't have to do it and reprogram the record that failed
                        Errors memErr = new Errors();
                        myLog.WriteLine("Clearing memory...");
                        bgProg.ReportProgress(0, "Block CRC Error. Clearing Memory...");
                        memErr = SetMTA(mtaExt, 0x00);
                        if (memErr.ErrExists()) return memErr;

                        memErr = ClearMemory(SECTOR_F28335);
                        if (memErr.ErrExists()) return memErr;

                        return err;
                    }
                }
                // Same 70-characters-per-line estimate as the Modbus path.
                bgProg.ReportProgress((int)((float)recordCount++ / (float)estimatedRecords*100), "Programming File...");
            }

            if (!success)
            {
                return new Errors(OZ_ERRORS.FILE_READ_FAILED, "No S2 records found.");
            }

            // read file successfully (end of S2 records)?
            if (err.GetId() == OZ_ERRORS.FILE_READ_EOS)
            {
                err = new Errors();
            }
                // no, propagate error
            else
            {
                return err;
            }

            // Run CRC Check against full image
            err = BuildCheckSum(0, imageCrc);
            if (err.ErrExists())
            {
                if (err.CommErrExists()) return err;

                err = new Errors(OZ_ERRORS.CRC_FAIL, "for full image.");
                myLog.WriteLine(err.ToString());

                // Clear DSP memory so we don't have to do it and reprogram the record that failed
                Errors memErr = new Errors();
                myLog.WriteLine("Clearing memory...");
                bgProg.ReportProgress(0, "Image CRC Error. Clearing Memory...");
                memErr = SetMTA(mtaExt, 0x00);
                if (memErr.ErrExists()) return memErr;

                memErr = ClearMemory(SECTOR_F28335);
                if (memErr.ErrExists()) return memErr;
                
                return err;
            }

            bgProg.ReportProgress(100, "Download Complete.");
            return err;
        }

        /// <summary>
        /// Streams S2 records over legacy CAN with the same six-byte framing as programHexCan but
        /// with no CRC check for records or for the image. S2 records of length 0 still send a
        /// SET_MTA, and a file with no S2 records returns success once read to the end.
        /// FILE_READ_EOS becomes success; any other read or send error is returned.
        /// </summary>
        private Errors programHexCanLegacy(string fileName, CPP_MTA_ADDR_EXT mtaExt)
        {
            Errors err = new Errors();
            HexReader myHex = new HexReader();
            string recordType = "";
            UInt32 recordAddr = 0;
            UInt32 recordLength = 0;
            Int32 i, j, recordCount, estimatedRecords;
            byte[] data = new byte[1];
            byte[] canData = new byte[6];

            err = myHex.Open(fileName);
            estimatedRecords = myHex.GetSize()/70;
            if (err.ErrExists())
            {
                return err;
            }

            recordCount = 0;
            while (!err.ErrExists())
            {
                err = myHex.ReadLine(ref recordType, ref recordAddr, ref recordLength, ref data);
                if (recordType == "S2")
                {
                    myLog.WriteLine("Programming Record #: " + recordCount + "with length of " + recordLength + " bytes.");
                    
                    err = SetMTA(mtaExt, recordAddr);
                    if (err.ErrExists()) return err;

                    i = 0;
                    while (recordLength > 0)
                    {
                        if (recordLength >= 6)
                        {
                            for (j = 0; j < 6; j++)
                            {
                                canData[j] = data[i];
                                i++;
                            }
                            err = Download6(canData);
                            recordLength -= 6;
                        }
                        else
                        {
                            for (j = 0; j < recordLength; j++)
                            {
                                canData[j] = data[i];
                                i++;
                            }
                            err = DownloadN((byte)recordLength, canData);
                            recordLength -= recordLength;
                        }

                        if (err.ErrExists()) return err;
                    }
                }
                bgProg.ReportProgress((int)((float)recordCount++ / (float)estimatedRecords*100), "Programming File...");
            }

            // Progress is set to 100 before the read result is checked, so it also shows after a
            // read error.
            bgProg.ReportProgress(100, "Download Complete.");
            if (err.GetId() == OZ_ERRORS.FILE_READ_EOS)
            {
                err = new Errors();
            }

            return err;
        }

        // -----------------------------------------------
        //  Connect - establish a connection with dsp
        // -----------------------------------------------
        private Errors Connect()
        {
            Errors retVal = new Errors();

            myCmd.command = CCP_CMD_IDS.CONNECT;
            myCmd.data = new byte[6];
            myCmd.data[0] = 0x01;
            myCmd.data[1] = 0x00;
            myCmd.data[2] = 0x00;
            myCmd.data[3] = 0x00;
            myCmd.data[4] = 0x00;
            myCmd.data[5] = 0x00;

            // Uses the short connect timeout so each of Search's attempts gives up quickly. On
            // success, myResp holds the version and id bytes that Search parses.
            retVal = SendCommand(CMD_TIMEOUT_MS_CONNECT);

            return retVal;
        }

        // -----------------------------------------------
        //  SetMTA - Set memory address byte
        //  addr - 32 bit address limited to 24 bit range
        // -----------------------------------------------
        private Errors SetMTA(CPP_MTA_ADDR_EXT addrExt, UInt32 addr)
        {
            Errors retVal = new Errors();

            myCmd.command = CCP_CMD_IDS.SET_MTA;
            myCmd.data = new byte[6];
            myCmd.data[0] = 0x00;
            myCmd.data[1] = (byte)addrExt;
            // data[0] is 0 and data[1] the extension, followed by the address in four bytes, high
            // first. Example: 0x3F4000 goes out as 00 3F 40 00. programHexCan sends this before
            // each record's frames, and BuildCheckSum treats it as the block start.
            myCmd.data[2] = (byte)((addr >> 24) & 0xFF);
            myCmd.data[3] = (byte)((addr >> 16) & 0xFF);
            myCmd.data[4] = (byte)((addr >> 8) & 0xFF);
            myCmd.data[5] = (byte)((addr) & 0xFF);

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);

            return retVal;
        }

        // -----------------------------------------------
        //  Unlock - unlock the dsp
        // -----------------------------------------------
        private Errors Unlock(TARGET_TYPE type)
        {
            Errors retVal = new Errors();
            UInt32 password;

            // Each memory has its own password; any other target returns CPP_PARM_OOR without
            // sending anything.
            if (type == TARGET_TYPE.FLASH)
            {
                password = (UInt32)CPP_TARGET_PASSWORD.PW_FLASH;
            }
            else if (type == TARGET_TYPE.BOOT_EE)
            {
                password = (UInt32)CPP_TARGET_PASSWORD.PW_BOOT_EE;
            }
            else if (type == TARGET_TYPE.DATA_EE)
            {
                password = (UInt32)CPP_TARGET_PASSWORD.PW_DATA_EE;
            }
            else
            {
                return new Errors(OZ_ERRORS.CPP_PARM_OOR, "Invalid Target for CPP Download Command " + type);
            }

            myCmd.command = isLegacyCan ? CCP_CMD_IDS.DOWNLOAD : CCP_CMD_IDS.UNLOCK;
            myCmd.data = new byte[6];
            // data[0] = 2 matches the length-byte layout DownloadN uses, followed by the 16-bit
            // password high byte first. Example: PW_FLASH 0x1234 gives 02 12 34 00 00 00.
            myCmd.data[0] = 0x02;
            myCmd.data[1] = (byte)((password >> 8) & 0xFF);
            myCmd.data[2] = (byte)((password) & 0xFF);
            myCmd.data[3] = 0x00;
            myCmd.data[4] = 0x00;
            myCmd.data[5] = 0x00;

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);

            return retVal;
        }

        // -----------------------------------------------
        //  Disconnect - terminate the connection with dsp
        // -----------------------------------------------
        private Errors Disconnect()
        {
            Errors retVal = new Errors();

            myCmd.command = CCP_CMD_IDS.DISCONNECT;
            myCmd.data = new byte[6];
            myCmd.data[0] = 0x01;
            myCmd.data[1] = 0x00;
            myCmd.data[2] = 0x01;
            myCmd.data[3] = 0x00;
            myCmd.data[4] = 0x00;
            myCmd.data[5] = 0x00;

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);
            // Cleared even if the send or the reply failed, so ProgramFile needs a new Search
            // afterward.
            isConnected = false;
            
            return retVal;
        }

        // -----------------------------------------------
        //  ClearMemory - clear a designated memory block
        // -----------------------------------------------
        private Errors ClearMemory(UInt32 sectorMask)
        {
            Errors retVal = new Errors();

            myCmd.command = CCP_CMD_IDS.CLEAR_MEM;
            myCmd.data = new byte[6];
            // The mask goes high byte first in data[0..3]. Example: SECTOR_F28335 gives 00 00 00
            // FF 00 00.
            myCmd.data[0] = (byte)((sectorMask >> 24) & 0xFF);
            myCmd.data[1] = (byte)((sectorMask >> 16) & 0xFF);
            myCmd.data[2] = (byte)((sectorMask >> 8) & 0xFF);
            myCmd.data[3] = (byte)((sectorMask) & 0xFF);
            myCmd.data[4] = 0x00;
            myCmd.data[5] = 0x00;

            // The long timeout covers the erase. On Modbus, DSP_BUSY replies are polled through
            // until another code arrives or the timeout runs out.
            retVal = SendCommand(CMD_TIMEOUT_MS_CLEARMEM);

            return retVal;
        }

        // -----------------------------------------------
        //  DownloadN - download n bytes to dsp ram
        // -----------------------------------------------
        private Errors DownloadN(byte length, byte[] data)
        {
            Errors retVal = new Errors();

            myCmd.command = isLegacyCan ? CCP_CMD_IDS.PROGRAM : CCP_CMD_IDS.DOWNLOAD;
            myCmd.data = new byte[6];
            myCmd.data[0] = length;
            // Copies data[0..4] every time, so the caller's buffer must hold at least five bytes
            // even when length is smaller.
            myCmd.data[1] = data[0];
            myCmd.data[2] = data[1];
            myCmd.data[3] = data[2];
            myCmd.data[4] = data[3];
            myCmd.data[5] = data[4];

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);

            return retVal;
        }

        // -----------------------------------------------
        //  ProgramSrecord - download n bytes of data
        // -----------------------------------------------
        private Errors ProgramSrecord(CPP_MTA_ADDR_EXT addrExt, UInt32 addr, byte length, byte[] data, UInt32 crc)
        {
            Errors retVal = new Errors();
            // Frame size is the 8 header bytes plus the data, padded by one when the data count is
            // odd so SendCommand can pack every byte into 16-bit registers. Example: 5 bytes give
            // 14; 246 bytes give exactly 254, while 247 give 256 and are refused.
            int size = data.Count() + 8 + (data.Count() & 0x01);

            if (size > MAX_CRO_DATA_PAYLOAD_BYTES)
                return new Errors(OZ_ERRORS.ILLEGAL_S_RECORD, "Large S-Record data lengths > 244 bytes not supported by downloader");

            myCmd.data = new byte[size];
            myCmd.data[0] = length;
            myCmd.data[1] = (byte)addrExt;
            myCmd.data[2] = (byte)((addr >> 24) & 0xFF);
            myCmd.data[3] = (byte)((addr >> 16) & 0xFF);
            myCmd.data[4] = (byte)((addr >> 8) & 0xFF);
            myCmd.data[5] = (byte)((addr) & 0xFF);
            // Only the low 16 bits of the CRC are sent, high byte first.
            myCmd.data[6] = (byte)((crc >> 8) & 0xFF);
            myCmd.data[7] = (byte)((crc) & 0xFF);

            // Copies length bytes. When data is longer than length, the slots after them up to
            // size stay zero from the array allocation.
            for (int i = 0; i < length; i++)
            {
                myCmd.data[i+8] = data[i];
            }

            myCmd.command = CCP_CMD_IDS.PROGRAM_SRECORD;

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);

            return retVal;
        }

        // -----------------------------------------------
        //  Download6 - short download of 6 bytes to ram
        // -----------------------------------------------
        private Errors Download6(byte[] data)
        {
            Errors retVal = new Errors();

            // Exactly six bytes are copied, so data must hold at least six.
            myCmd.command = isLegacyCan ? CCP_CMD_IDS.PROGRAM_6 : CCP_CMD_IDS.DOWNLOAD_6;
            myCmd.data = new byte[6];
            myCmd.data[0] = data[0];
            myCmd.data[1] = data[1];
            myCmd.data[2] = data[2];
            myCmd.data[3] = data[3];
            myCmd.data[4] = data[4];
            myCmd.data[5] = data[5];

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);

            return retVal;
        }

        // -----------------------------------------------
        //  SetBitrate - set can bitrate for dsp
        // -----------------------------------------------
        public Errors SetBitRate(UInt32 bitRate)
        {
            Errors retVal = new Errors();

            myCmd.command = CCP_CMD_IDS.ACT_SERVICE;
            myCmd.data = new byte[6];
            myCmd.data[0] = 0x00;
            // SET_BIT_RATE is passed as the service number to ACT_SERVICE. The rate goes as 16
            // bits, high byte first.
            myCmd.data[1] = (byte)CCP_CMD_IDS.SET_BIT_RATE;
            // Example: 500 is sent as 01 F4; any rate above 65535 loses its upper bits.
            myCmd.data[2] = (byte)((bitRate >> 8) & 0xFF);
            myCmd.data[3] = (byte)((bitRate) & 0xFF);
            myCmd.data[4] = 0x00;
            myCmd.data[5] = 0x00;

            // A zero timeout skips reading any reply, so the result only reflects whether the
            // command could be sent.
            retVal = SendCommand(0);

            return retVal;
        }

        // -----------------------------------------------
        //  BuildCheckSum - builds crc check
        //  Note: memory address is set on dsp with
        //        SetMTA and is assumed where the block
        //        begins
        //
        //  size - Size of the memory block to build a crc value
        //  crc - A running crc value that the dsp uses to compare
        //        to the one it builds itself
        // -----------------------------------------------
        private Errors BuildCheckSum(UInt32 size, UInt32 crc)
        {
            Errors retVal = new Errors();

            myCmd.command = CCP_CMD_IDS.BUILD_CRC;
            myCmd.data = new byte[6];
            // Size goes in four bytes high first, and only the low 16 bits of the CRC go in the
            // last two. Example: size 14 with CRC 0x807E gives 00 00 00 0E 80 7E.
            myCmd.data[0] = (byte)((size >> 24) & 0xFF);
            myCmd.data[1] = (byte)((size >> 16) & 0xFF);
            myCmd.data[2] = (byte)((size >> 8) & 0xFF);
            myCmd.data[3] = (byte)((size) & 0xFF);
            myCmd.data[4] = (byte)((crc >> 8) & 0xFF);
            myCmd.data[5] = (byte)((crc) & 0xFF);

            retVal = SendCommand(CMD_TIMEOUT_MS_DEFAULT);

            return retVal;
        }

        // -----------------------------------------------
        //  RunCrc - run a crc value
        //  data - byte value to run crc with
        //  crc - crc value to be updated
        // -----------------------------------------------
        public void RunCrc(byte data, ref UInt32 pCrc)
        {
            byte carry;
            // CRC-16 with the reflected polynomial 0xA001, the Modbus CRC. Callers seed the value
            // with 0xFFFF and feed bytes in order, and the value stays within 16 bits. Example:
            // from 0xFFFF, byte 0x01 gives 0xFFFE after this XOR and 0x807E after the eight
            // shifts.
            pCrc ^= data;

            for (UInt32 i = 0; i < 8; i++)
            {
                // buffer LSb
                carry = (byte)(pCrc & 0x01);
                // right shift crc value by 1 bit
                pCrc = pCrc >> 1;
                // xor in the polynomial if the carry bit is set
                if (carry > 0)
                {
                    pCrc ^= 0xA001;
                }
            }
        }

        // -----------------------------------------------
        //  SendCommand - send a can cmd and wait for
        //  a response
        // -----------------------------------------------
        private Errors SendCommand(UInt32 respTimeOut)
        {
            Errors retVal = new Errors();
            OzCanErrors ocErr = new OzCanErrors();
            CanDriverMessage msg = new CanDriverMessage();
           

            // On Modbus, the command and its data go out in one Preset Multiple Registers write.
            // The reply is then read separately by GetResponseModbus.
            if (useModbus)
            {
                OzModbusMsg outMsg = null;
                OzModbusMsg inMsg = null;
                List<Int16> dataValues = new List<Int16>();
                Int32 i;

                // Build the register values for the Modbus message
                dataValues.Add((Int16)((myCmd.cmd_count++ << 8) | (byte)myCmd.command));
                for (i = 0; i < myCmd.data.Count(); i++)
                {
                    // Only odd indexes emit a register, so a last byte at an even index would not
                    // be sent. ProgramSrecord pads its frames to an even size, and the other
                    // commands use six bytes.
                    if ((i & 0x1) == 1)
                        dataValues.Add((Int16)((myCmd.data[i] << 8) | myCmd.data[i - 1]));
                }

                if (!modbusProtocol.BuildMessage(myModbusSlaveID, FunctionType.PRESET_MULTIPLE_REGISTERS, (ushort)ModbusRegs.MB_ADDR_CMD_CRO_W0, (ushort)dataValues.Count, dataValues, ref outMsg))
                {
                    return new Errors(OZ_ERRORS.MODBUS_SEND_FAILED, "Failed to build Modbus CCP command");
                }

                try
                {
                    // CONNECT is sent repeatedly by Search, so a short transfer timeout keeps each
                    // retry brief. Every other command gets the constructor's 250 ms back.
                    if (myCmd.command == CCP_CMD_IDS.CONNECT)
                        myModbus.TransferTimeout = 90;
                    else
                        myModbus.TransferTimeout = 250;

                    if (!myModbus.Transfer(outMsg, ref inMsg))
                    {
                            return new Errors(OZ_ERRORS.MODBUS_SEND_FAILED, "Failed to transmit Modbus CCP command");
                    }
                }
                catch (Exception) // User Disconnected Case
                {
                    return new Errors(OZ_ERRORS.MODBUS_SEND_FAILED, "User Disconnected");
                }


                // A missing reply, or one with the function code's high bit set (a Modbus
                // exception response), fails the command before any response is polled.
                if ((inMsg == null) || (inMsg.FunctionCode & 0x80) == 0x80)
                {
                    return new Errors(OZ_ERRORS.MODBUS_SEND_FAILED, "Modbus CCP command resulted in exception response");
                }
            }
            else
            {
                // Drain any pending responses before sending a new command
                while (!retVal.ErrExists())
                {
                    // Reads with a 10-poll timeout until a call reports an error, normally the
                    // timeout once no frames are left. This keeps an earlier reply from being
                    // taken as this command's reply.
                    retVal = GetResponseCan(10);
                }

                retVal = new Errors();
                ocErr = new OzCanErrors();
                msg = new CanDriverMessage();
                msg.id = myCanCmdId;
                msg.msgIdFormat = OzCanIdFormat.EXTENDED;
                // Frame layout: command, counter, then the six data bytes, so myCmd.data must hold
                // at least six.
                msg.length = 8;
                msg.data = new byte[8];
                msg.data[0] = (byte)myCmd.command;
                msg.data[1] = myCmd.cmd_count++;
                msg.data[2] = myCmd.data[0];
                msg.data[3] = myCmd.data[1];
                msg.data[4] = myCmd.data[2];
                msg.data[5] = myCmd.data[3];
                msg.data[6] = myCmd.data[4];
                msg.data[7] = myCmd.data[5];

                ocErr = myCan.Send(msg);
                
                if (ocErr.ErrorExists)
                {
                    return new Errors(OZ_ERRORS.CAN_SEND_FAILED, "Failed to send CCP command on CAN bus");
                }
            }

            

            // Wait for pulse chip to finish clearing memory before forcing new DSP configs
            if (useModbus)
            {
                // The wait comes after the send and before the reply is polled. It applies only on
                // Modbus when myTarget holds both the 2407 id and FLASH.
                if (myCmd.command == CCP_CMD_IDS.CLEAR_MEM)
                {
                    if (myTarget.dsp == TI_DSP_ID.TI_DSP_2407 && myTarget.target == TARGET_TYPE.FLASH)
                    {
                        Thread.Sleep(10000);
                    }
                }
            }

            // zero cmd id response is the same as no response
            if (respTimeOut > 0)
            {
                // When no reply is read, retVal stays the fresh Errors created for a successful
                // send.
                retVal = useModbus ? GetResponseModbus(respTimeOut) : GetResponseCan(respTimeOut);
            }

            return retVal;
        }

        // -----------------------------------------------
        //  GetResponseCan - wait for a CCP response
        // -----------------------------------------------
        private Errors GetResponseCan(UInt32 timeOut)
        {
            OzCanErrors ocErr = new OzCanErrors();
            CanDriverMessage msg = new CanDriverMessage();

            // Pre-decrement: a timeOut of N gives at most N-1 polls, each followed by a roughly 1
            // ms sleep. Only an error-free 8-byte frame on myCanCmdId is accepted; other frames
            // are read and ignored.
            while (--timeOut > 0)
            {
                ocErr = myCan.Get(ref msg);
                if (!ocErr.ErrorExists && (msg.length == 8) && (msg.id == myCanCmdId))
                {
                    myResp.pid = msg.data[0];
                    myResp.returnCode = msg.data[1];
                    myResp.cmd_count = msg.data[2];
                    myResp.data[0] = msg.data[3];
                    myResp.data[1] = msg.data[4];
                    myResp.data[2] = msg.data[5];
                    myResp.data[3] = msg.data[6];
                    myResp.data[4] = msg.data[7];
                    break;
                }

                // use winapi sleep timer if available for better period
                // returned sleeps
                WinApi.TimeBeginPeriod(1);
                Thread.Sleep(1);
                WinApi.TimeEndPeriod(1);
            }

            // After a break, timeOut is still at least 1, so 0 means no reply arrived. On CAN, a
            // reply with any return code, including DSP_BUSY, ends the wait.
            if (timeOut == 0)
                return new Errors(OZ_ERRORS.CAN_RECV_FAILED, "Get CCP Response timed out.");

            return new Errors((OZ_ERRORS)myResp.returnCode, "");
        }

        // -----------------------------------------------
        //  GetResponseModbus - wait for a CCP response
        // -----------------------------------------------
        private Errors GetResponseModbus(UInt32 timeOut)
        {
            OzModbusMsg outMsg = null;
            OzModbusMsg inMsg = null;


            // The read request for four holding registers in the response area is built once and
            // resent on every poll.
            if (!modbusProtocol.BuildMessage(myModbusSlaveID, FunctionType.READ_HOLDING_REGISTERS, (ushort)ModbusRegs.MB_ADDR_RESP_DTO_W0, 4, 0, ref outMsg))
            {
                return new Errors(OZ_ERRORS.MODBUS_SEND_FAILED, "Failed to build Modbus DTO read message");
            }

            // Failed transfers and exception replies are retried until the count runs out. Each
            // pass adds a Modbus round trip to the 1 ms sleep, so the real wait is longer than
            // timeOut ms.
            while (--timeOut > 0)
            {
                if (myModbus.Transfer(outMsg, ref inMsg))
                {
                    if ((inMsg != null) && (inMsg.FunctionCode & 0x80) != 0x80)
                    {
                        // Register layout: the return code is in the high byte of the first
                        // register and the counter in the low byte of the second, then the five
                        // data bytes, low byte before high. The first register's low byte is not
                        // read.
                        myResp.returnCode = (byte)((inMsg.DataValues[0] >> 8) & 0xFF);
                        myResp.cmd_count = (byte)(inMsg.DataValues[1] & 0xFF);
                        myResp.data[0] = (byte)((inMsg.DataValues[1] >> 8) & 0xFF);
                        myResp.data[1] = (byte)(inMsg.DataValues[2] & 0xFF);
                        myResp.data[2] = (byte)((inMsg.DataValues[2] >> 8) & 0xFF);
                        myResp.data[3] = (byte)(inMsg.DataValues[3] & 0xFF);
                        myResp.data[4] = (byte)((inMsg.DataValues[3] >> 8) & 0xFF);
                        // DSP_BUSY keeps polling, so a long erase is waited out within the
                        // timeout; any other code ends the loop.
                        if (myResp.returnCode != (int)CCP_RESP_IDS.DSP_BUSY)
                            break;
                    }
                }

                Thread.Sleep(1);
            }

            // Reaches 0 only when every poll was used. A busy reply on the last poll therefore
            // also ends here as a failure.
            if (timeOut == 0)
                return new Errors(OZ_ERRORS.MODBUS_RECV_FAILED, "Failed to get CCP Response.");

            return new Errors((OZ_ERRORS)myResp.returnCode, "");
        }

        // -----------------------------------------------
        //  JumpToFlash() - jump to flash to run program
        // -----------------------------------------------
        public Errors JumpToFlash()
        {
            // Its whole effect here is the DISCONNECT command, which also clears isConnected.
            Errors err = Disconnect();
            return err;
        }
    };
}
