namespace TordaNia
{
    /// <summary>
    /// Interface to indicate that a device object can be targeted to open.
    /// </summary>
    public interface ITargetable
    {
        /// <summary>
        /// Initiates an open command on the implementing device.
        /// </summary>
        void OpenToTarget();
    }
}
