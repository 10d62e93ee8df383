using System;

namespace TordaNia
{
    /// <summary>
    /// Active drawer statuses for the MiniDrawerControl's ModuleControlData.
    /// </summary>
    [Flags]
    public enum ActiveStatus1 : byte
    {
        /// <summary>
        /// Only the two lowest bits of this byte have members.
        /// </summary>
        None = 0x00,
        RearSensorOn = 0x02,
        FrontSensorOn = 0x01
    }
}
