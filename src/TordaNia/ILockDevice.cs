namespace TordaNia {
    //Defines callbacks for a carousel device.
    public interface ILockDevice
    {
        /// <summary>
        /// Takes no arguments; the device checks its own lock state.
        /// </summary>
        void OpenIfUnlocked();
    } 
}
