using System;

namespace TordaNia {
    /// <summary>
    /// Event to update a device state.
    /// </summary>
    public delegate void DeviceEventHandler(DeviceControl sender, EventArgs args);
}
