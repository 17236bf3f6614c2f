/*
 * Defines a search result that holds a target memory type, a numeric id and version text.
 */
using System;

namespace sellaFen
{
    public struct SearchResults
    {
        public TARGET_TYPE type;
        public UInt32 id;
        public string version;
    }

    public enum TARGET_TYPE:uint
    {
        FLASH = 0,
        BOOT_EE,
        DATA_EE,
    }
}
