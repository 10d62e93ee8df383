using System.Runtime.Serialization;

namespace TordaNia
{
    /// <summary>
    /// IPyxiSimDevice implements the interface that devices must implement in order
    /// to be persisted as well to supply the necessary details for serial communications.
    /// </summary>
    public interface IPyxiSimDevice : IDeviceCommandHandler, ISerializable
    {
        /// <summary>
        /// Gets or sets the DeviceID of the device with which to communicate.
        /// </summary>
        uint DeviceID { get; set; }

        /// <summary>
        /// Gets or sets the type of device we are communicating with.
        /// </summary>
        ushort DeviceType { get; set; }

        /// <summary>
        /// Gets or sets the description for the MedCart device.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets or sets the bus type of this device.
        /// </summary>
        DeviceBusType BusType { get; set; }

        /// <summary>
        /// Gets or sets the connector properties that describe the device's preferred connector.
        /// </summary>
        ConnectorProperties ConnectorProperties { get; set; }
    }
}
