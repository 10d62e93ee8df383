using System;

namespace TordaNia
{
    /// <summary>
    /// The possible return bin device status flags sent from the reply to the GET_DEVICE_STATUS command.
    /// </summary>
    [Flags]
    public enum ReturnBinStatus
    {
        None = 0x00,
        BinLatchEnergized = 0x01,
        ItemInLeftBin = 0x02,
        ItemInRightBin = 0x04,
        BinFull = 0x08,
        BinOpen = 0x10,
        BinLatchUnlocked = 0x20,
        /// <summary>
        /// Bit 0x40 has no member; BinPresent is the high bit.
        /// </summary>
        BinPresent = 0x80,
    }
}
