using System;

namespace TordaNia {
    /// <summary>
    /// Statuses for the CubieI Controller.
    /// </summary>
    [Flags]
    public enum CubieStatus : byte
    {
        None = 0x00,
        Open = 0x10,
        LatchOpen = 0x20,
        Communicating = 0x80,
        /// <summary>
        /// The low nibble holds a size value from 0 to 15, not flags.
        /// </summary>
        SizeMask = 0x0F
    }
}
