using System;
using System.Collections;

namespace TordaNia {
    /// <summary>
    /// This class is used to allow external access (e.g. from SDT Device-ML scripts).
    /// </summary>
    public class PyxiSimMonitor : MarshalByRefObject {

        public PyxiSimMonitor() {
        }

        /// <summary>
        /// Returns false without reading the file, so callers cannot tell this apart from a failed
        /// load.
        /// </summary>
        public bool LoadDeviceSet(string deviceSetFilename) {
            return false;
        }

        public bool CloseDeviceSet() {
            return false;
        }

        /// <summary>
        /// Returns an empty device list.
        /// </summary>
        public Hashtable GetDeviceList() {
            return new Hashtable();
        }


        /// <summary>
        /// Always reports that no device is open.
        /// </summary>
        public bool AnyDeviceOpen() {
            return false;
        }

        /// <summary>
        /// Always reports that the device is not open.
        /// </summary>
        public bool IsDeviceOpen(uint deviceID) {
            return false;
        }

        public void CloseAllDevices() {
        }

        public bool OpenDeviceToTarget() {
            return false;
        }

        public bool AnyCubieOpen() {
            return false;
        }

        /// <summary>
        /// Returns false for every device and position pair.
        /// </summary>
        public bool IsCubieOpen(uint deviceID, uint position) {
            return false;
        }

        public void CloseAllCubies() {
        }

        /// <summary>
        /// Reports failure for every request and changes nothing.
        /// </summary>
        public bool InsertCubie(uint deviceID, uint position) {
            return false;
        }
    }
}
