using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    /// <summary>
    /// Interface which must be implemented on objects who listen to events from a MiniDrawerControl instance.
    /// </summary>
    public interface IMiniDrawerControlListener
    {
        // Methods for event handling:
        void OnTargetPocketReached(MiniTrayButton sender);
        void OnSensorStatusChanged(MiniTrayButton sender);
        void OnOpenClosedChanged(MiniTrayButton sender);
        void OnTrayPushedIn(MiniTrayButton sender);
        /// <summary>
        /// types may hold several GPErrorTypes bits at once, since it is a flags enum.
        /// </summary>
        void OnGPError(MiniTrayButton sender, GPErrorTypes types);
    }
}
