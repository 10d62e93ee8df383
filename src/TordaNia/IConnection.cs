using System.Collections.Generic;

namespace TordaNia
{
    /// <summary>
    /// Defines the functionality that connection plugins must implement in order
    /// to support the PyxiSim simulator connection types.
    /// </summary>
    public interface IConnection
    {
        // Defines an event that provides the base for connections to 
        // be able to control their own state.
        event ConnectionStateChangeEventHandler StateChange;

        // Gets the indicator for the type of connection the 
        // implemented connection is providing. This value is set
        // to a value that is different from the default ConnectionType.None.
        ConnectionType ConnectionType { get; }

        /// <summary>
        /// The state of the connection: Connected, Disconnected, Connecting.
        /// </summary>
        ConnectionState State { get; }

        /// <summary>
        /// After deserialization into the PyxiSim app, this method is called
        /// by the PyxiSim app to provide the necessary setup on the IConnection
        /// implementor's behalf.
        /// </summary>
        void OnDeserialization();

        /// <summary>
        /// The UserControl that can be used as the settings control interface in the case
        /// of long, complex property page tablings.
        /// </summary>
        System.Windows.Forms.UserControl SettingsControl { get; }

        /// <summary>
        /// The supported device buses (devices that can be present on the associated bus).
        /// NOTE: This property needs to be accessed from the PyxiSim UI.
        /// </summary>
        List<DeviceBusType> SupportedBusTypes { get; }

        // Methods for connection state changes:
        void Connect();
        void Disconnect();

        // Method for devices to be added on the backing connectors:
        void ConnectDevices();
        /// <summary>
        /// Paired with ConnectDevices; both act on the backing connectors rather than on one
        /// device.
        /// </summary>
        void ClearConnectors();

        // Methods for device state change:
        void ConnectDevice(DeviceControl device);
        /// <summary>
        /// Pairs with ConnectDevice and takes the same DeviceControl instance.
        /// </summary>
        void DisconnectDevice(DeviceControl device);
    }
}
