/*
 * Declares what external test scripts can do to the simulator: load, create and close device sets;
 * create, open and close devices; and create, open, close, latch and release the cubies at a
 * device's positions. Cubies are addressed by device ID plus position, properties are passed as
 * untyped dictionaries, and most operations report their result as a bool.
 */
namespace TordaNiaLib.TordaNiaMonitor
{
    /// <summary>
    /// Remote control of the simulator by external test scripts.
    /// </summary>
    public interface ISimulatorMonitor
    {
        bool SetDeviceProperties(System.Collections.IDictionary properties);
        bool LoadDeviceSet(string filename);
        bool IsDeviceSetLoaded();
        bool CreateCubie(uint deviceID, uint position, System.Collections.IDictionary properties);
        bool IsAnyCubieOpen();
        bool CloseCubie(uint deviceID, uint position);
        bool OpenCubie(uint deviceID, uint position);
        bool IsCubieOpen(uint deviceID, uint position);
        bool IsCubiePresent(uint deviceID, uint position);
        bool IsDeviceOpen(uint deviceID);
        void CloseAllDevices();
        bool CloseDevice(uint deviceID);
        bool CreateDevice(uint deviceID, ushort deviceType, System.Collections.IDictionary properties);
        /// <summary>
        /// Returns a non-generic SortedList, whose keys and values the implementation chooses.
        /// </summary>
        System.Collections.SortedList GetDeviceList();
        void CloseDeviceSet();
        bool IsCubieLatched(uint deviceID, uint position);
        bool OpenDeviceToTarget(uint deviceID);
        bool CreateDeviceSet(string filename);
        void LatchAllCubies();
        void CloseAllCubies();
        bool ReleaseCubie(uint deviceID, uint position);
        bool LatchCubie(uint deviceID, uint position);
        bool IsAnyDeviceOpen();
        bool SetCubieProperties(uint deviceID, uint position, System.Collections.IDictionary properties);
        bool OpenDevice(uint deviceID);
    }
}
