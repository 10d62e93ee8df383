namespace TordaNia
{
    /// <summary>
    /// Supplies a collection of device commands dispatch objects containing 
    /// the implementing class's method to call in response to a command with a given
    /// command entry.
    /// </summary>
    public interface IDeviceCommandHandler
    {
        /// <summary>
        /// Gets the collection of DeviceCommandDispatchEntries that will be used to
        /// dispatch any events to the implementing class.
        /// </summary>
        DeviceCommandDispatchEntry[] DispatchEntries { get; }
    }
}
