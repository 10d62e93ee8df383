using System;

namespace TordaNia {
    /// <summary>
    /// Scan status of a mini tray.
    /// </summary>
    [Flags]
    public enum ScanStatus0 : byte
    {
        /// <summary>
        /// Same bit values as TrayPressed and TrayClosed in ActiveStatus0.
        /// </summary>
        None = 0x00,
        TrayPressed = 0x02,
        TrayClosed = 0x01
    }
}
