using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    /// <summary>
    /// Supplies a collection of legacy device commands dispatch objects containing 
    /// the implementing class's method to call in response to a command with a given
    /// command entry.
    /// </summary>
    public interface ILegacyDeviceCommandHandler
    {
        /// <summary>
        /// Gets the collection of LegacyDeviceCommandDispatchEntries that will be used to
        /// dispatch any events to the implementing class.
        /// </summary>
        LegacyDeviceCommandDispatchEntry[] DispatchEntries { get; }
    }
}
