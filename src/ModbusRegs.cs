namespace sellaFen
{
    /// <summary>
    /// Word addresses are consecutive from 0, so DTO words sit at 0-3 and CRO words at 4-7;
    /// inserting a member shifts every later address.
    /// </summary>
    public enum ModbusRegs:uint
    {
	    /// <summary>
	    /// Response DTO 1st word
	    /// </summary>
	    MB_ADDR_RESP_DTO_W0 = 0,
	    /// <summary>
	    /// Response DTO 2nd word
	    /// </summary>
        MB_ADDR_RESP_DTO_W1,
	    /// <summary>
	    /// Response DTO 3rd word
	    /// </summary>
	    MB_ADDR_RESP_DTO_W2,
	    /// <summary>
	    /// Response DTO 4th word
	    /// </summary>
        MB_ADDR_RESP_DTO_W3,
	    /// <summary>
	    /// Command CRO 1st word
	    /// </summary>
	    MB_ADDR_CMD_CRO_W0,
	    /// <summary>
	    /// Command CRO 2nd word
	    /// </summary>
	    MB_ADDR_CMD_CRO_W1,
	    /// <summary>
	    /// Command CRO 3rd word
	    /// </summary>
	    MB_ADDR_CMD_CRO_W2,
	    /// <summary>
	    /// Command CRO 4th word
	    /// </summary>
        MB_ADDR_CMD_CRO_W3,
    }
}
