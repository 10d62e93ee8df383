using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    /// <summary>
    /// This interface allows supported PyxiSim devices to return secondary devices
    /// when performing the AUTOCONFIG command. For example, when performing an AUTOCONFIG
    /// for a MedStationRowBoard, the power controls and the drawer controller need to be returned
    /// for AUTOCONFIG RESPONSES.
    /// </summary>
    public interface IAlternateIdentifier
    {
        /// <summary>
        /// Identifier of the secondary device returned with the main one in AUTOCONFIG responses.
        /// </summary>
        UInt40 AlternateIdentifier { get; }

        /// <summary>
        /// Bus device type reported for that secondary device.
        /// </summary>
        BusDeviceType AlternateDeviceType { get; }
    }
}
