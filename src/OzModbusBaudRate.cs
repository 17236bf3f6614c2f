/*
 * Lists Modbus baud rates as indexes from zero. The values are not bit rates.
 */
namespace sellaFen
{
    public enum OzModbusBaudRate:uint
    {
	    RATE_2400 = 0,
	    RATE_4800,
	    RATE_19200,
	    RATE_38400,
	    RATE_57600,
	    RATE_115200,
    }
}
