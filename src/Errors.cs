/*
 * Carries the outcome of an operation as an OZ_ERRORS id plus a free-form detail string, with id
 * NONE standing for success. LogFile.Open and LogFile.WriteLine return a new instance instead of
 * throwing. Callers check ErrExists or CommErrExists, then use ToString to get a message that
 * joins a fixed phrase for the id with the detail. Instances are not changed after construction.
 */
using System;

namespace sellaFen {
    public class Errors {
        private OZ_ERRORS id;
        /// <summary>
        /// Detail that ToString appends after the fixed phrase; some ids ignore it.
        /// </summary>
        private string usrString;

        /// <summary>
        /// Success value: id NONE and an empty detail, so ErrExists returns false.
        /// </summary>
        public Errors() {
            id = OZ_ERRORS.NONE;
            usrString = "";
        }

        public Errors(OZ_ERRORS id, string errStr) {
            this.id = id;
            usrString = errStr;
        }

        /// <summary>
        /// Any id other than NONE counts, including ids that ToString reports as unknown.
        /// </summary>
        public bool ErrExists() {
            if (id != OZ_ERRORS.NONE) {
                return true;
            }
            return false;
        }

        public OZ_ERRORS GetId() {
            return id;
        }

        /// <summary>
        /// True only for the four send and receive failure ids of CAN and MODBUS. Every other
        /// error, such as CAN_INIT_FAILED, returns false, so callers can tell transport failures
        /// apart from setup or file errors.
        /// </summary>
        public bool CommErrExists() {
            if ((id == OZ_ERRORS.CAN_RECV_FAILED)
              || (id == OZ_ERRORS.CAN_SEND_FAILED)
              || (id == OZ_ERRORS.MODBUS_RECV_FAILED)
              || (id == OZ_ERRORS.MODBUS_SEND_FAILED)) {
                return true;
            }
            return false;
        }

        public override string ToString() {
            string str = "";
            // FILE_READ_EOS and the CPP_ cases other than CPP_OP_FAIL ignore the detail string.
            // MODBUS_SEND_FAILED, MODBUS_RECV_FAILED and any other id without a case fall to
            // default and print as unknown, followed by the detail.
            switch (id) {
                case OZ_ERRORS.NONE:
                    str = "No Error.";
                    break;
                case OZ_ERRORS.FILE_OPEN_FAILED:
                    str = "Cannot open file: " + usrString;
                    break;
                case OZ_ERRORS.FILE_READ_FAILED:
                    str = "Cannot read from file: " + usrString;
                    break;
                case OZ_ERRORS.FILE_WRITE_FAILED:
                    str = "Cannot write to file: " + usrString;
                    break;
                case OZ_ERRORS.FILE_READ_EOS:
                    str = "End of File detected.";
                    break;
                case OZ_ERRORS.FILE_MISSING:
                    str = "File does not exist: " + usrString;
                    break;
                case OZ_ERRORS.FILE_INVALID_TYPE:
                    str = "Invalid File extension: " + usrString;
                    break;
                case OZ_ERRORS.ILLEGAL_S_RECORD:
                    str = "Unknown S-record type: " + usrString;
                    break;
                case OZ_ERRORS.HEX_CONV_FAILED:
                    str = "Hex Conversion Failed: " + usrString;
                    break;
                case OZ_ERRORS.CAN_DEV_MISSING:
                    str = "No CAN Device detected: " + usrString;
                    break;
                case OZ_ERRORS.CAN_INIT_FAILED:
                    str = "CAN initialization failed: " + usrString;
                    break;
                case OZ_ERRORS.CAN_ABOUT_FAILED:
                    str = "CAN Get Info failed: " + usrString;
                    break;
                case OZ_ERRORS.CAN_SEND_FAILED:
                    str = "CAN Send failed: " + usrString;
                    break;
                case OZ_ERRORS.CAN_RECV_FAILED:
                    str = "CAN Receive Failed: " + usrString;
                    break;
                case OZ_ERRORS.ILLEGAL_TARGET_TYPE:
                    str = "Illegal target type: " + usrString;
                    break;
                case OZ_ERRORS.CRC_FAIL:
                    str = "CRC Check failed for: " + usrString;
                    break;
                case OZ_ERRORS.CPP_UNKNOWN_CMD:
                    str = "CCP Error: Unknown command returned.";
                    break;
                case OZ_ERRORS.CPP_CMD_SYNTAX:
                    str = "CCP Error: Invalid command syntax.";
                    break;
                case OZ_ERRORS.CPP_PARM_OOR:
                    str = "CCP Error: Parameter Out of Range.";
                    break;
                case OZ_ERRORS.CPP_ACCESS_DEN:
                    str = "CCP Error: Access Denied.";
                    break;
                case OZ_ERRORS.CPP_ACCESS_LOCK:
                    str = "CCP Error: Access Locked.";
                    break;
                case OZ_ERRORS.CPP_RESOURCE_NA:
                    str = "CCP Error: Resource or Function unavailable.";
                    break;
                case OZ_ERRORS.CPP_OP_FAIL:
                    str = "CCP Error: Operational Failure. " + usrString;
                    break;
                default:
                    str = "Unknown Error Code: " + usrString;
                    break;
            }
            // Removes the trailing space left when the detail is empty, so id FILE_OPEN_FAILED
            // with detail "" gives "Cannot open file:" rather than a string ending in a space.
            str = str.Trim();
            return str;
        }
    }
}
