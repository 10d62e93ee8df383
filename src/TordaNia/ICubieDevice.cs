namespace TordaNia {
    /// <summary>
    /// Defines the interface that devices supporting Cubie behavior must
    /// implement in order to support close all cubies commands.
    /// </summary>
    public interface ICubieDevice
    {
        /// <summary>
        /// Closes all cubies on a device.
        /// </summary>
        void CloseAllCubies();
    }
}
