namespace sellaFen
{
    /// <summary>
    /// The values are CAN identifiers for boot messages; the legacy one fits the standard 11-bit
    /// range while the other needs the extended 29-bit form.
    /// </summary>
    public enum CAN_MESSAGE_IDS:uint
    {
        /// <summary>
        /// Boot Messages for legacy Lorrario Embedded products
        /// </summary>
        MSG_ID_LEGACY_LORRARIO_BOOT = 1,
        /// <summary>
        /// Boot Messages for all other Lorrario Embedded products
        /// </summary>
        MSG_ID_LORRARIO_BOOT = 0x0B081880U
    }
}
