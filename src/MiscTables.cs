namespace sellaFen
{
    /// <summary>
    /// TI Family Cardinals
    /// </summary>
    public enum TI_DSP_FAMILY_ID:uint
    {
        /// <summary>
        /// ARM
        /// </summary>
	    TI_TMS470 = 0x97,
        /// <summary>
        /// C54
        /// </summary>
	    TI_C5400  = 0x98,	
        /// <summary>
        /// C64
        /// </summary>
	    TI_C6000  = 0x99,	
        /// <summary>
        /// C55
        /// </summary>
	    TI_C5500  = 0x9c,	
        /// <summary>
        /// C28
        /// </summary>
	    TI_C2800  = 0x9d,	
        /// <summary>
        /// MSP
        /// </summary>
	    TI_MSP340 = 0xa0,
        /// <summary>
        /// C55+
        /// </summary>
	    TI_C5500_PLUS = 0xa1,
        /// <summary>
        /// C24
        /// </summary>
	    TI_C240   = 0x92,	
    }
    /// <summary>
    /// TI_DSP_2407 and UNKNOWN lie above 0xFF, so they cannot collide with one-byte device IDs.
    /// </summary>
    public enum TI_DSP_ID:uint
    {
        /// <summary>
        /// 28x family type
        /// </summary>
	    TI_DSP_281x_1 = 0x01,
        /// <summary>
        /// 28x family type
        /// </summary>
	    TI_DSP_281x_2 = 0x02,
        /// <summary>
        /// 2801
        /// </summary>
	    TI_DSP_2801   = 0x2c,
        /// <summary>
        /// 2802
        /// </summary>
	    TI_DSP_2802   = 0x24,
        /// <summary>
        /// 2806
        /// </summary>
	    TI_DSP_2806   = 0x34,
        /// <summary>
        /// 2808
        /// </summary>
	    TI_DSP_2808   = 0x3C,
        /// <summary>
	    /// TI_DSP_28069P
        /// </summary>
	    TI_DSP_28069P   = 0x9E,
        /// <summary>
	    /// TI_DSP_28069UP
        /// </summary>
	    TI_DSP_28069UP  = 0x9F,
        /// <summary>
	    /// TI_DSP_28069PF
        /// </summary>
	    TI_DSP_28069PF  = 0x9C,
        /// <summary>
	    /// TI_DSP_28069UPF
        /// </summary>
	    TI_DSP_28069UPF = 0x9D,
        /// <summary>
        /// 2809
        /// </summary>
	    TI_DSP_2809   = 0xfe,
        /// <summary>
        /// 28232
        /// </summary>
	    TI_DSP_28232  = 0xe6,
        /// <summary>
        /// 28234
        /// </summary>
	    TI_DSP_28234  = 0xe7,
        /// <summary>
        /// 28235
        /// </summary>
	    TI_DSP_28235  = 0xe8,
        /// <summary>
        /// 28332
        /// </summary>
	    TI_DSP_28332  = 0xed,
        /// <summary>
        /// 28334
        /// </summary>
	    TI_DSP_28334  = 0xee,
        /// <summary>
        /// 28335
        /// </summary>
	    TI_DSP_28335  = 0xef,
        /// <summary>
        /// 2407
        /// </summary>
	    TI_DSP_2407   = 0x521,
        /// <summary>
        /// UNKNOWN
        /// </summary>
	    UNKNOWN  = 0x522
    }
    /// <summary>
    /// These values equal TI_DSP_28335 and TI_DSP_28235, so a single byte can be tested against
    /// both enums.
    /// </summary>
    public enum TI_CLASS_ID:uint
    {
        /// <summary>
        /// FPU
        /// </summary>
	    TI_CLASS_FPU = 0xef,
        /// <summary>
        /// FIXED-point
        /// </summary>
	    TI_CLASS_FIX = 0xE8,
    }
}
