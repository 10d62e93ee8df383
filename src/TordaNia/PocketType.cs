namespace TordaNia
{
    /// <summary>
    /// Indicates the type of pocket attached to the PyxisMedStation.
    /// </summary>
    public enum PocketType : byte
    {
        /// <summary>
        /// Byte-backed; None is zero, so an unset pocket type reads as None.
        /// </summary>
        None = 0,
        Legacy = 0x01,
        DaVinci = 0x02,
    }
}
