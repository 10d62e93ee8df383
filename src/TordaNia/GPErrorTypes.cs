using System;

namespace TordaNia
{
    /// <summary>
    /// The GP Error types for the MiniDrawerControl's ModuleControlData structure.
    /// </summary>
    [Flags]
    public enum GPErrorTypes : byte
    {
        None = 0x00,
        /// <summary>
        /// These bits differ from ActiveStatus0, where the same errors use 0x20, 0x10 and 0x08.
        /// </summary>
        SolenoidError = 0x04,
        TimeoutError = 0x02,
        SpeedError = 0x01
    }
}
