namespace sellaFen
{
    /// <summary>
    /// Lorrario defined error table.  These errors are defined to work with HRESULT
    /// values.  By regarding these errors as an 11-bit offset into the 16-bit standard
    /// FACILITY_ITF error space, you can automatically get the mapping of these error
    /// codes into HRESULT values:
	/// HRESULT = 1 0000 0000 0000 0000 0XXX XXXX XXXX
    /// </summary>
    public enum OZ_ERRORS:int
    {
	    NONE = 0x0000,
	    FILE_MISSING = 0x0001,
	    FILE_OPEN_FAILED = 0x0002,
	    FILE_WRITE_FAILED = 0x0003,
	    FILE_READ_FAILED = 0x0004,
	    FILE_READ_EOS = 0x0005,
	    FILE_INVALID_TYPE = 0x0006,
	    HEX_CONV_FAILED = 0x0007,
		// CAN communication errors
	    CAN_DEV_MISSING = 0x0010,
	    CAN_INIT_FAILED = 0x0011,
	    CAN_ABOUT_FAILED = 0x0012,
	    CAN_SEND_FAILED = 0x0013,
	    CAN_RECV_FAILED = 0x0014,
		// Modbus communications errors
	    MODBUS_SEND_FAILED = 0x0018,
	    MODBUS_RECV_FAILED = 0x0019,
		// Download errors
	    ILLEGAL_S_RECORD = 0x0020,	// S0, S2, S8 are the only supported ones
	    ILLEGAL_TARGET_TYPE = 0x0021,
	    CRC_FAIL = 0x0022,
		// Plug & Play errors
	    CPP_UNKNOWN_CMD	= 0x0030,
	    CPP_CMD_SYNTAX =  0x0031,
	    CPP_PARM_OOR = 0x0032,
	    CPP_ACCESS_DEN = 0x0033,
	    CPP_ACCESS_LOCK = 0x0035,
	    CPP_RESOURCE_NA = 0x0036,
	    CPP_OP_FAIL = 0x007F
    }
}
