using System;

namespace TordaNia {
    /// <summary>
    /// Active drawer statuses for the MiniDrawerControl's ModuleControlData.
    /// </summary>
    [Flags]
    public enum ActiveStatus0 : byte
    {
        /// <summary>
        /// Each member is one bit of a single status byte, so statuses combine with bitwise OR.
        /// </summary>
        None = 0x00,
        GPCommandExecuting = 0x80,
        SolenoidOn = 0x40,
        SolenoidError = 0x20,
        TimeoutError = 0x10,
        SpeedError = 0x08,
        AtTarget = 0x04,
        TrayPressed = 0x02,
        TrayClosed = 0x01
    }
}
