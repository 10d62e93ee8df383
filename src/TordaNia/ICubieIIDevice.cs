using BraraZo.Dispensing.DeviceManagement.DeviceMessages;

namespace TordaNia {
    /// <summary>
    /// Represents a device that can return device configuration information for a Cubie II device.
    /// </summary>
    public interface ICubieIIDevice
    {
        /// <summary>
        /// Returns the ConfigurationInformationDeviceStructure for the Module.
        /// </summary>
        /// <returns>A ConfigurationInformationDeviceStructure for the Module.</returns>
        ConfigurationInformationDeviceStructure GetModuleConfiguration();

        /// <summary>
        /// Returns the ConfigurationInformationDeviceStructure for the drawer number given.
        /// </summary>
        /// <param name="drawer">The drawer for which to get the configuration information.</param>
        /// <returns>A ConfigurationInformationDeviceStructure for the Drawer.</returns>
        ConfigurationInformationDeviceStructure GetDrawerConfiguration(byte drawer);

        /// <summary>
        /// Returns the ConfigurationInformationDeviceStructure for the row number given.
        /// </summary>
        /// <param name="drawer">The drawer for which to get the configuration information.</param>
        /// <param name="rowNumber">The row number for which to get the configuration information.</param>
        /// <returns>A ConfigurationInformationDeviceStructure for the Row.</returns>
        ConfigurationInformationDeviceStructure GetRowConfiguration(byte drawer, byte rowNumber);
    }
}
