using System;
using System.ComponentModel;

namespace TordaNia
{
    /// <summary>
    /// Where a device is plugged into the cabinet controller; reported to the station with the
    /// device's configuration.
    /// </summary>
    [Serializable]
    public class ConnectorProperties
    {
        public ConnectorProperties(byte port, byte position)
        {
            Port = port;
            Position = position;
        }

        [Description("The cabinet controller port the device is connected to.")]
        public byte Port { get; set; }

        [Description("The position of the device on its port.")]
        public byte Position { get; set; }
    }
}
