using System;
using System.Collections.Generic;
using System.Data.Odbc;
using PyxiSimLib;
using System.Windows.Forms;
using System.Collections;
using System.Data;
using BraraZo.Dispensing.DeviceManagement;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia {
    /// <summary>
    /// Synchronizes the simulated devices with a Control Point database.
    /// </summary>
    [Serializable]
    [DatabaseSync("Control Point")]
    public class CPDatabaseSync : IDatabaseSync {
        #region class members

        /// <summary>
        /// Only these four settings are serialized. The connection, timer and dictionaries below
        /// are NonSerialized and are rebuilt by Initialize and Refresh after OnDeserialization.
        /// </summary>
        string description = string.Empty;
        /// <summary>
        /// Edits from the options form are stored here and in refreshInterval, but only Initialize
        /// reads them, so they take effect the next time it runs.
        /// </summary>
        string connectionString = "DSN=Vistant";
        /// <summary>
        /// This is the refresh period in milliseconds for the Windows Forms timer. Timer.Interval
        /// throws ArgumentOutOfRangeException below 1.
        /// </summary>
        int refreshInterval = 5000;
        bool enableInventoryCues = true;

        /// <summary>
        /// Field initializers do not run when the formatter deserializes, so this is null until
        /// Initialize replaces it.
        /// </summary>
        [NonSerialized]
        OdbcConnection odbcConnection = new OdbcConnection();

        /// <summary>
        /// This is a Windows Forms timer, so Tick, and with it Refresh and its database queries,
        /// runs on the UI thread.
        /// </summary>
        [NonSerialized]
        Timer refreshTimer;

        /// <summary>
        /// Sets PTT container directory. 
        /// This contains the containers associated with low speed systems
        /// this should never be cleared during execution.
        /// </summary>
        [NonSerialized]
        Dictionary<int, uint> pttContainerDictionary;

        /// <summary>
        /// Set the JIT Bud Directory.  Containers associated with a JITBud
        /// get stored in this list
        /// </summary>
        [NonSerialized]
        Dictionary<int, JITrBUDInfo> JITrBUDDictionary;

        /// <summary>
        /// Used to store inventory cues before applying
        /// </summary>
        [NonSerialized]
        Dictionary<uint, string> JITrBUDCues;

        private enum CubieLoadType {
            CUBIE_TYPE_NONE,
            CUBIE_TYPE_STATIC,
            CUBIE_TYPE_IL,
            CUBIE_TYPE_IL_REMOTE_REFILL
        }

        /// <summary>
        /// Values follow declaration order starting at -1 and are compared with the DeviceType
        /// column. Inserting or reordering a name changes which stored code it stands for; for
        /// example, PB_LOWBUS_DRAWER is 14 and PB_JITTERBUG_DEVICE is 27.
        /// </summary>
        enum LegacyAPIDrawerTypes : short {
            PB_UNKNOWN_DEVICE = -1,
            PB_NO_NEXT_DEVICE,
            PB_HALF_HEIGHT_CUBIE_DEVICE,
            PB_FULL_HEIGHT_CUBIE_DEVICE,
            PB_HALF_HEIGHT_MATRIX_DEVICE,
            PB_FULL_HEIGHT_MATRIX_DEVICE,
            PB_BIN_DEVICE,
            PB_HALF_HEIGHT_AMATRIX_DEVICE,
            PB_FULL_HEIGHT_AMATRIX_DEVICE,
            PB_ABIN_DEVICE,
            PB_CAROUSEL_DEVICE,
            PB_MINI_DRAWER_DEVICE,
            PB_PYXIS_STATION_DEVICE,
            PB_REMOTE_MANAGER_DEVICE,
            PB_LOWBUS_REGULAR_DOOR,
            PB_LOWBUS_DRAWER,
            PB_LOWBUS_FLEX_TRAK_DOOR,
            PB_LOWBUS_NO_LATCH_DOOR,
            PB_FLASH_LOADER,
            PB_BRIDGE_BOARD,
            PB_FILLING_STATION,
            PB_PUSH_TO_TAKE_MATRIX,
            PB_COMMPORTS_DEVICE,
            PB_CUBIE_TESTER_DEVICE,
            PB_TEST_BOARD,
            PB_SMART_REMOTE_MANAGER_DEVICE,
            PB_CALS_LOCK,
            PB_SENSORLESS_REMOTE_MANAGER,
            PB_JITTERBUG_DEVICE,
            PB_OPTISTOCK_DEVICE,
            PB_SCRUB_HC_DEVICE,
            PB_SCRUB_IC_DEVICE,
        }

        /// <summary>
        /// One row of correlateTypes. GetDeviceType returns the first row whose msType matches.
        /// </summary>
        struct MSTypeToPBType {
            public LegacyAPIDrawerTypes msType;
            public DeviceTypes pbType;

            public MSTypeToPBType(LegacyAPIDrawerTypes msType, DeviceTypes pbType) {
                this.msType = msType;
                this.pbType = pbType;
            }
        }

        /// <summary>
        /// Maps the legacy drawer types to the PyxisLib based types
        /// </summary>
        static MSTypeToPBType[] correlateTypes = new MSTypeToPBType[] {
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_HALF_HEIGHT_CUBIE_DEVICE, DeviceTypes.DEVICE_TYPE_CUBIE_FULL_HEIGHT),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_HALF_HEIGHT_MATRIX_DEVICE, DeviceTypes.DEVICE_TYPE_MATRIX_HALF_HEIGHT),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_FULL_HEIGHT_MATRIX_DEVICE, DeviceTypes.DEVICE_TYPE_MATRIX_FULL_HEIGHT),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_BIN_DEVICE, DeviceTypes.DEVICE_TYPE_BIN),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_HALF_HEIGHT_AMATRIX_DEVICE, DeviceTypes.DEVICE_TYPE_AMATRIX_HALF_HEIGHT),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_FULL_HEIGHT_AMATRIX_DEVICE, DeviceTypes.DEVICE_TYPE_AMATRIX_FULL_HEIGHT),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_ABIN_DEVICE, DeviceTypes.DEVICE_TYPE_ABIN),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_REMOTE_MANAGER_DEVICE, DeviceTypes.DEVICE_TYPE_REMOTE_MANAGER),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_SMART_REMOTE_MANAGER_DEVICE, DeviceTypes.DEVICE_TYPE_SMART_REMOTE_MANAGER),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_CALS_LOCK, DeviceTypes.DEVICE_TYPE_CALS_LOCK),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_CAROUSEL_DEVICE, DeviceTypes.DEVICE_TYPE_CAROUSEL),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_MINI_DRAWER_DEVICE, DeviceTypes.DEVICE_TYPE_MINI_DRAWER),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_LOWBUS_REGULAR_DOOR, DeviceTypes.DEVICE_TYPE_RM_FLEXBAR),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_LOWBUS_DRAWER, DeviceTypes.DEVICE_TYPE_MEDSTATION_MANAGER),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_LOWBUS_NO_LATCH_DOOR, DeviceTypes.DEVICE_TYPE_RM_FLEXBAR_3_BAR),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_LOWBUS_FLEX_TRAK_DOOR, DeviceTypes.DEVICE_TYPE_RM_FLEXTRAK),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_JITTERBUG_DEVICE, DeviceTypes.DEVICE_TYPE_JITTERBUG),
            new MSTypeToPBType(LegacyAPIDrawerTypes.PB_UNKNOWN_DEVICE, DeviceTypes.DEVICE_TYPE_UNKNOWN)
        };
        #endregion

        #region JITrBUD Types

        /// <summary>
        /// Information pertinent to a JITrBUD
        /// </summary>
        class JITrBUDInfo {
            private uint ID;
            private int containerID;
            private int drawer;
            private int subDrawer;

            /// <summary>
            /// ID is the DeviceSubaddress of a jitterbug row, and it keys the cue text in
            /// JITrBUDCues.
            /// </summary>
            public JITrBUDInfo(uint ID, int containerID, int drawer, int subDrawer) {
                this.ID = ID;
                this.containerID = containerID;
                this.drawer = drawer;
                this.subDrawer = subDrawer;
            }

            /// <summary>
            /// Transmitter ID
            /// </summary>
            public uint TransmitterID {
                get {
                    return ID;
                }
            }

            /// <summary>
            /// Id of the JITrBUD container
            /// </summary>
            public int ContainerID {
                get {
                    return (this.containerID);
                }
            } //Container ID

            /// <summary>
            /// Returns the drawer number
            /// </summary>
            public int Drawer {
                get {
                    return (this.drawer);
                }
            }

            /// <summary>
            /// Returns the Sub drawer number
            /// </summary>
            public int SubDrawer {
                get {
                    return (this.subDrawer);
                }
            }
        }

        /// <summary>
        /// Holds the balance and item details for one location, as read by GetItemInfo.
        /// </summary>
        private class ItemInfo {
            private string description;
            private double quantity;
            private string itemNumber;

            public ItemInfo(string description, double quantity, string itemNumber) {
                this.description = description;
                this.quantity = quantity;
                this.itemNumber = itemNumber;
            }

            public string Description {
                get {
                    return description;
                }
            }

            public double Quantity {
                get {
                    return quantity;
                }
            }

            public string ItemNumber {
                get {
                    return itemNumber;
                }
            }
        }
        #endregion

        #region singleton pattern
        /// <summary>
        /// Created on first use of Instance and replaced by the deserialized object in
        /// OnDeserialization.
        /// </summary>
        static CPDatabaseSync instance = null;

        /// <summary>
        /// After serialization, 'instance' is null, so besure to set it here.
        /// This is a requirement of the serialization Singleton Pattern.
        /// </summary>
        public void OnDeserialization() {
            // Initialize opens a new connection and restarts the timer; without this call the
            // deserialized object has no connection.
            instance = this;
            Initialize();
        }

        /// <summary>
        /// Support the Singleton design pattern for creating a single
        /// instance of the class.
        /// </summary>
        private CPDatabaseSync() {
        }

        public bool HasOptions {
            get {
                return true;
            }
        }

        public bool ShowSettingsOnSelect {
            get {
                return false;
            }
        }


        /// <summary>
        /// A new form is built on each read. Only its OK button copies the edited settings back,
        /// through buttonOK_Click.
        /// </summary>
        public System.Windows.Forms.Form OptionsForm {
            get {
                CPDatabaseSyncOptionsForm f = new CPDatabaseSyncOptionsForm();
                f.OKButton.Click += new EventHandler(buttonOK_Click);
                f.ConnectionString = connectionString;
                f.RefreshInterval = refreshInterval;
                f.EnableInventoryCues = enableInventoryCues;
                return f;
            }
        }

        public string Description {
            get {
                return description;
            }
            set {
                description = value;
            }
        }
        #endregion

        #region Initialization/Shutdown
        /// <summary>
        /// Set up the Database Sync and associated options
        /// </summary>
        public void Initialize() {
            // A new connection is made on every call, including the reconnect from OnStateChange.
            odbcConnection = new OdbcConnection();
            odbcConnection.ConnectionString = connectionString;
            // A successful Open raises StateChange, so OnStateChange updates the status bar on
            // that path.
            odbcConnection.StateChange += new StateChangeEventHandler(OnStateChange);

            // Check so that other devices get initialized
            try {
                // Attempt to open the odbc connection 
                // If Control Point isn't there, it will throw and the database 
                // will show that it is closed (see catch below) 
                odbcConnection.Open();
            } catch (OdbcException e) {
                // Only OdbcException is caught. Refresh never reopens the connection, so after a
                // failed Open each tick finds it closed and does no database work until Initialize
                // runs again.
                string errormessage = "Error opening database -" + e.Message;
                if (DeviceSet.Current.FlightRecorder != null) {
                    DeviceSet.Current.FlightRecorder.WriteLine(errormessage);
                }
                UpdateStatusBar();
            }
            if (odbcConnection.State == System.Data.ConnectionState.Open) {
                Refresh();
            }
            // The timer and its handler are created once. Later calls, such as the reconnect, only
            // reset the interval and restart it, so Tick is never subscribed twice.
            if (refreshTimer == null) {
                refreshTimer = new Timer();
                refreshTimer.Tick += new EventHandler(refreshTimerTick);
            }
            refreshTimer.Interval = refreshInterval;
            refreshTimer.Start();
        }

        private void refreshTimerTick(object sender, EventArgs e) {
            Refresh();
        }

        /// <summary>
        /// If connected to the database refresh the data, 
        /// Relink the devices and update.
        /// </summary>
        public void Refresh() {
            // Both dictionaries are rebuilt by RefreshDevices. While the connection is closed they
            // stay null and no JITrBUD cues are built.
            pttContainerDictionary = null;
            JITrBUDDictionary = null;
            if (odbcConnection.State == System.Data.ConnectionState.Open) {
                DeviceSet.Current.UpdateDeviceDesignations(RefreshDevices());
            }
            // Pending window messages, including another timer tick or a click, can be handled
            // here before the cues are updated.
            Application.DoEvents();
            UpdateInventoryCues();
        }


        /// <summary>
        /// Requires Initialize to have run, since Initialize creates refreshTimer. The handler is
        /// removed before Close so that closing does not re-enter OnStateChange.
        /// </summary>
        public void Shutdown() {
            odbcConnection.StateChange -= new StateChangeEventHandler(OnStateChange);
            odbcConnection.Close();
            refreshTimer.Stop();
            DeviceSet.Current.UpdateDeviceDesignations(null);
        }
        #endregion

        /// <summary>
        /// Lazily creates the single instance; the private constructor leaves the settings at their
        /// defaults.
        /// </summary>
        public static IDatabaseSync Instance {
            get {
                if (instance == null) {
                    instance = new CPDatabaseSync();
                }
                return instance;
            }
        }

        // we really don't ever make this database read-only, and some users actually have RO permissions
        public bool CanCreateDevices {
            get { return true; }
        }

        /// <summary>
        /// Translates the type passed in based on the Tokyo Joe paradigm
        /// into a PyxisLib based type
        /// </summary>
        /// <param name="msType">Tokyo Joe drawer type</param>
        /// <returns>PyxisLib based type</returns>
        DeviceTypes GetDeviceType(LegacyAPIDrawerTypes msType) {
            // Types not listed, such as PB_FULL_HEIGHT_CUBIE_DEVICE, give Undefined (0) rather
            // than DEVICE_TYPE_UNKNOWN, so the unknown check in CreateDevices does not skip them.
            for (int i = 0; i < correlateTypes.Length; i++) {
                if (correlateTypes[i].msType == msType) {
                    return correlateTypes[i].pbType;
                }
            }
            return DeviceTypes.Undefined;
        }


        public void UpdateStatusBar() {
            string datasource = odbcConnection.DataSource;
            string str;
            if (datasource != string.Empty) {
                str = String.Format("Database ({0}): {1}", datasource, odbcConnection.State.ToString());
            } else {
                str = "Database " + odbcConnection.State.ToString();
            }
            PyxiSimForm.ActiveForm.SetApplicationSyncStatus(str, StatusLevel.None);
        }

        #region Database Event Handlers
        /// <summary>
        /// Assumes the OK button sits directly on CPDatabaseSyncOptionsForm. If the button is moved
        /// into a panel, casting Parent throws InvalidCastException.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e) {
            connectionString = ((CPDatabaseSyncOptionsForm)(((Button)sender).Parent)).ConnectionString;
            refreshInterval = ((CPDatabaseSyncOptionsForm)(((Button)sender).Parent)).RefreshInterval;
            enableInventoryCues = ((CPDatabaseSyncOptionsForm)(((Button)sender).Parent)).EnableInventoryCues;
            // Cues are cleared only on JITrBUD devices, and only when the connection is open and
            // the last refresh found a JITrBUD.
            if (!enableInventoryCues) {
                // clear any inventory cue display that we're putting out
                UpdateInventoryCues();
            }
        }

        public void OnStateChange(Object sender, StateChangeEventArgs e) {
            // Reconnects only when an open connection drops. Shutdown unsubscribes before closing,
            // so its own Close is not handled again here.
            if (e.CurrentState == System.Data.ConnectionState.Closed && e.OriginalState == System.Data.ConnectionState.Open) {
                Shutdown();
                Initialize();
            }
            UpdateStatusBar();
        }

        /// <summary>
        /// Cues are rebuilt from scratch on each refresh and assigned to every JITrBUD base unit,
        /// or null is assigned when cues are disabled.
        /// </summary>
        private void UpdateInventoryCues() {
            if ((DeviceSet.Current.Devices == null) || (DeviceSet.Current.Devices.Count == 0)) {
                return;
            }

            // For MSJIT
            if (odbcConnection.State == System.Data.ConnectionState.Open &&
                JITrBUDDictionary != null) {
                JITrBUDCues = new Dictionary<UInt32, string>();
                UpdateJITrBUDInventoryCues();

                foreach (KeyValuePair<UInt32, DeviceControl> kvp in DeviceSet.Current.Devices) {
                    if (kvp.Value is JITrBUDBaseUnitDevice) {
                        ((JITrBUDBaseUnitDevice)kvp.Value).JITrBudCues = enableInventoryCues ? JITrBUDCues : null;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the first balance row for the location and its item master row. Returns null when
        /// either lookup finds no row or an InvalidOperationException occurs. OdbcException is not
        /// caught here and reaches the caller.
        /// </summary>
        private ItemInfo GetItemInfo(int locationID, OdbcConnection conn) {
            ItemInfo ii = null;

            // Get the quantity and itemID for this location
            string sql = "SELECT ItemID, BalanceOnHand FROM ItemBalance WHERE LocationID ={0}";
            sql = String.Format(sql, locationID);
            try {
                // Attempt to execute the SQL statement
                OdbcCommand comm = new OdbcCommand(sql, conn);
                OdbcDataReader odr = comm.ExecuteReader();
                if (!odr.Read()) {
                    odr.Close();
                    return null;
                }
                int itemID = Convert.ToInt32(odr["ItemID"]);
                double quantity = Convert.ToDouble(odr["BalanceOnHand"]);
                odr.Close();

                // Get the description and item number for this item
                sql = String.Format("SELECT ItemNumber, Description FROM ItemMaster WHERE ItemID={0}", itemID);
                comm = new OdbcCommand(sql, conn);
                odr = comm.ExecuteReader();
                if (!odr.Read()) {
                    odr.Close();
                    return null;
                }

                string itemNumber = Convert.ToString(odr["ItemNumber"]);
                ii = new ItemInfo(Convert.ToString(odr["Description"]), quantity, itemNumber);
                odr.Close();
            } catch (System.InvalidOperationException) {
                //Unexpected, but ignore
            }

            return ii;
        }

        private void UpdateJITrBUDInventoryCues() {
            // The LocationMaster reader stays open on odbcConnection while GetItemInfo runs, so
            // item lookups use this second connection, opened from the same string and disposed at
            // the end.
            using (OdbcConnection conn = new OdbcConnection(connectionString)) {
                if (odbcConnection.State == System.Data.ConnectionState.Open) {
                    try {
                        conn.Open();
                        // An OdbcException anywhere in the loop, including one from GetItemInfo,
                        // is caught by the outer handler and ends the pass, so later containers
                        // get no cue.
                        foreach (KeyValuePair<int, JITrBUDInfo> kpair in JITrBUDDictionary) {
                            int containerID = kpair.Key;
                            // Get All the rows in the containers table for this container
                            string sql = "SELECT Pocket, LocationID FROM LocationMaster WHERE ContainerID={0}";
                            sql = String.Format(sql, containerID);
                            try {
                                // Attempt to execute the SQL statement
                                OdbcCommand comm = new OdbcCommand(sql, odbcConnection);
                                OdbcDataReader odr = comm.ExecuteReader();
                                // This is the default when the container has no location row or no
                                // item; drawer 3, subdrawer 2 gives "Location: 3-2-1\nNo Inventory
                                // Loaded". Only the first LocationMaster row is used.
                                string locString = string.Format("Location: {0}-{1}-1\nNo Inventory Loaded", kpair.Value.Drawer, kpair.Value.SubDrawer);

                                if (odr.Read()) {
                                    ItemInfo ii = GetItemInfo(Convert.ToInt32(odr["LocationID"]), conn);
                                    if (ii != null) {
                                        string jitLocation = string.Format("{0}-{1}-{2}", kpair.Value.Drawer, kpair.Value.SubDrawer, odr["Pocket"]);
                                        locString = String.Format("Location: {0}" + "\nItem Number: {1}" + "\nDescription: {2}" + "\nQuantity: {3}", jitLocation, ii.ItemNumber, ii.Description, ii.Quantity);
                                    }
                                }

                                // Transmitter IDs must be unique across containers. A repeat makes
                                // Add throw ArgumentException, which none of these handlers
                                // catches.
                                JITrBUDCues.Add(kpair.Value.TransmitterID, locString);
                                odr.Close();
                            } catch (System.InvalidOperationException) {
                                //Unexpected, but ignore
                            }
                        }
                        return;
                    } catch (OdbcException) {
                        return;
                    }
                }
                return;
            }
        }

        /// <summary>
        /// Given the containerID and device, update the device inventory cues
        /// </summary>
        /// <param name="containerID"></param>
        /// <param name="deviceID"></param>
        private void UpdateInventoryCues(int containerID, uint deviceID) {
            if (DeviceSet.Current.Devices == null) {
                return;
            }

            if ((DeviceSet.Current.Devices.Count != 0) && (DeviceSet.Current.Devices.ContainsKey(deviceID))) {
                PushToTakeLockDevice ptt = DeviceSet.Current.Devices[deviceID] as PushToTakeLockDevice;
                if (ptt == null) {
                    return;
                }

                if (enableInventoryCues) {
                    Hashtable cues = GetInventoryCues(containerID);
                    ptt.EnableCues(cues);
                } else {
                    ptt.DisableCues();
                }
            }
            return;
        }

        /// <summary>
        /// Opens a connection in an attempt to populate the inventory cues
        /// </summary>
        /// <param name="containerID">The container ID to search with</param>
        /// <returns>A hashtable containing cues, or null if none can be found</returns>
        private Hashtable GetInventoryCues(int containerID) {
            Hashtable cues = new Hashtable(32);

            using (OdbcConnection conn = new OdbcConnection(connectionString)) {
                if (odbcConnection.State == System.Data.ConnectionState.Open) {
                    try {
                        // Open the connection in a blocking fashion
                        conn.Open();

                        // Get All the rows in the containers table for this container
                        string sql = "SELECT pktState, btnPocketNbr, pktCurQty, pktDescriptor, itemIid FROM POCKET WHERE btnBoardNbr={0} AND pktState=0";
                        sql = String.Format(sql, containerID);
                        try {
                            // Attempt to execute the SQL statement
                            OdbcCommand comm = new OdbcCommand(sql, odbcConnection);
                            OdbcDataReader odr = comm.ExecuteReader();
                            while (odr.Read()) {
                                // Get all the items associated with an item ID
                                string itemRow = "SELECT itemName from ITEMS WHERE itemIid=?";
                                try {
                                    OdbcCommand innerComm = new OdbcCommand(itemRow, conn);
                                    innerComm.Parameters.AddWithValue("@itemIid", odr["itemIid"]);
                                    OdbcDataReader innerReader = innerComm.ExecuteReader();
                                    if (innerReader.Read()) {
                                        //
                                        // Format all the info into a string that will be the right size
                                        // A pocket number is specified so the appropriate cues can be updated
                                        //
                                        string bin = String.Format("Bin: {0}\nQuantity: {1}\nItem: {2}", odr["pktDescriptor"],
                                                                                                            odr["pktCurQty"],
                                                                                                            innerReader["itemName"]);
                                        cues.Add(Convert.ToInt32(odr["btnPocketNbr"]), bin);
                                    }
                                    innerReader.Close();
                                } catch (System.InvalidOperationException) {
                                    //Unexpected, but ignore
                                }
                            }
                            odr.Close();
                        } catch (System.InvalidOperationException) {
                            //Unexpected, but ignore
                        }
                    } catch (OdbcException) {
                        //Something is up with the passed in connection string
                        //May want to log, but ignore for now
                    }
                }
            }

            if (cues.Count == 0) {
                cues = null;
            }

            return cues;
        }
        #endregion

        /// <summary>
        /// True only for PB_LOWBUS_DRAWER (14), PB_LOWBUS_FLEX_TRAK_DOOR (15) and
        /// PB_LOWBUS_NO_LATCH_DOOR (16). The value is cast to short because Enum.IsDefined throws
        /// ArgumentException when the value's type differs from the enum's underlying type. Codes
        /// above 32767 wrap negative; 65535 becomes -1 (PB_UNKNOWN_DEVICE), which is defined but
        /// not matched.
        /// </summary>
        private bool DeviceIsLowSpeedButtonBoard(ushort drawerType) {
            // at one time, we checked this and allowed dispensing for a few low speed bun's found in the field: PB_LOWBUS_REGULAR_DOOR, PB_LOWBUS_NO_LATCH_DOOR
            // but, the dispenser config addin doesn't know about it and neither does the control point, so let's listen to those folks for consistency
            // the point here is to simulate what will happen outside pyxisim anyway...
            if (!Enum.IsDefined(typeof(LegacyAPIDrawerTypes), (short)drawerType)) {
                return false;
            }
            LegacyAPIDrawerTypes drawerTypeCast = (LegacyAPIDrawerTypes)(short)drawerType;
            return (drawerTypeCast == LegacyAPIDrawerTypes.PB_LOWBUS_DRAWER ||
                    drawerTypeCast == LegacyAPIDrawerTypes.PB_LOWBUS_FLEX_TRAK_DOOR ||
                    drawerTypeCast == LegacyAPIDrawerTypes.PB_LOWBUS_NO_LATCH_DOOR);
        }


        /// <summary>
        /// Return a  hashtable containing a list of device ID vs. display name
        /// </summary>
        public Hashtable RefreshDevices() {
            Hashtable hashtable = new Hashtable();
            if (odbcConnection.State == System.Data.ConnectionState.Open) {
                /// NOTE: for now, let's stick to the current hierarchy of things:
                /// we're trying to abstract bun's, smart bun's, rm's, matrix, cubies, and carousels to "dispensing device's"
                /// and sub-manager's and mini-drawers are controls on a dispensing device... so there's the equivalent of "2 levels" of device
                /// so, let's work on matching what the Wizard is going to do when configuring the same things and what the sync drivers are to do when talking to it, and we're good
                string sql = "SELECT * FROM PhysicalContainers";
                try {
                    OdbcCommand comm = new OdbcCommand(sql, odbcConnection);
                    OdbcDataReader odr = comm.ExecuteReader();
                    while (odr.Read()) {
                        uint deviceID = Convert.ToUInt32(odr["DeviceAddress"]);
                        uint subDeviceID = Convert.ToUInt32(odr["DeviceSubaddress"]);
                        int containerID = Convert.ToInt32(odr["ContainerID"]);
                        // Direct casts need Drawer and Subdrawer to come back as Int32. Any other
                        // numeric type throws InvalidCastException, which is not caught.
                        int id = (int)odr["Drawer"];
                        int subId = (int)odr["Subdrawer"];
                        ushort drawerType = Convert.ToUInt16(odr["DeviceType"]);
                        // Jitterbug rows (code 27) are recorded by container and then fall through
                        // below, where they are listed under DeviceAddress; their subaddress is
                        // the transmitter ID.
                        if (drawerType == (ushort)LegacyAPIDrawerTypes.PB_JITTERBUG_DEVICE) {
                            // Add this container to the JITrBUD Dictionary
                            // Instantiate the dictionary if it's not there.
                            if (JITrBUDDictionary == null) {
                                JITrBUDDictionary = new Dictionary<int, JITrBUDInfo>();
                            }
                            JITrBUDInfo jitInfo = new JITrBUDInfo(subDeviceID, containerID, id, subId);
                            // ContainerID must be unique among jitterbug rows. A duplicate throws
                            // ArgumentException, which is not caught.
                            JITrBUDDictionary.Add(containerID, jitInfo);
                        } else if (subDeviceID != 0) {
                            // If this device has a drawertype of PUSH_TO_TAKE_LOCK_DEVICE or CUBIE, always use the subDeviceID
                            if ((drawerType == (ushort)LegacyAPIDrawerTypes.PB_LOWBUS_DRAWER && hashtable.ContainsKey(deviceID) == false)) {
                                // FORCE the adding of the "parent" device of a set of managers
                                //
                                hashtable.Add(deviceID, String.Format("Device {0}", id)); // just enough to spoon-feed "deviceis a smart manager" this way
                            }
                            deviceID = subDeviceID;
                        }

                        // The first row for a device ID sets its name; later rows with that ID,
                        // and ID 0, are skipped.
                        if (deviceID != 0 && hashtable.ContainsKey(deviceID) == false) {
                            if (DeviceIsLowSpeedButtonBoard(drawerType)) {
                                // Add low speed system drawers to the PTT container dict
                                if (pttContainerDictionary == null) {
                                    pttContainerDictionary = new Dictionary<int, uint>();
                                }
                                // Keyed by ContainerID. A container already present throws
                                // ArgumentException, which is not caught.
                                pttContainerDictionary.Add(containerID, deviceID);
                            }

                            string displayName;
                            bool specialDevice = false;           // If not a subdevice, dont append subId

                            // Get the device associated with this particular deviceID
                            // If the device is null, there is a mismatch between the database and
                            // the devicelist and the database should be re-linked.
                            DeviceControl dc = null;
                            if (DeviceSet.Current.Devices.Count != 0) {
                                DeviceSet.Current.Devices.TryGetValue(deviceID, out dc);
                            }
                            if (dc != null) {
                                // Check if the device is a mini drawer, cubie or JITrBUD base unit
                                // if so, subid is not allowed to be added to the name.
                                specialDevice = ((DeviceTypes)dc.DeviceType == DeviceTypes.DEVICE_TYPE_MINI_DRAWER
                                                 || (DeviceTypes)dc.DeviceType == DeviceTypes.DEVICE_TYPE_CUBIE_FULL_HEIGHT
                                                 || (DeviceTypes)dc.DeviceType == DeviceTypes.DEVICE_TYPE_JITTERBUG);
                            }
                            // Drawer 4, Subdrawer 2 gives "Device 4 - 2". The special types, or a
                            // Subdrawer of 0, give "Device 4".
                            if (subId != 0 && !specialDevice) {
                                displayName = String.Format("Device {0} - {1}", id, subId);
                            } else {
                                displayName = String.Format("Device {0}", id);
                            }

                            try {
                                hashtable.Add(deviceID, displayName);
                            } catch (ArgumentException) {
                                // Unexpected, but carry on.  this may be a special device that's appeared twice, but that's probably ok
                            }
                        }
                    }
                    odr.Close();
                } catch (System.InvalidOperationException) {
                    //Unexpected, but ignore
                }
            }
            return hashtable;
        }

        /// <summary>
        /// Converts a cubie pocket name (letter row, digit column) into an ordinal
        /// </summary>
        private int CubiePocketToOrdinal(string pocket) {
            pocket = pocket.Trim();
            int row = pocket[0] - 'A';
            int column = pocket[1] - '0';
            return row * 6 + column;
        }

        /// <summary>
        /// Each row gets a new serial number. LatchPosition must be an Int32 column. For sizes
        /// above 1 it is lowered by one: size 2 at latch 5 is added at 4, while size 1 at latch 5
        /// stays at 5.
        /// </summary>
        private void CreateCubie(MoabDevice device, DataRow row) {
            UInt40 serialNumber = Cubie.GetNextSerialNumber(PocketType.Legacy);

            byte deviceSize = Convert.ToByte(row["DeviceSize"]);
            Cubie cubie = new Cubie(PocketType.Legacy, deviceSize, 1, serialNumber);

            int latchPosition = (int)row["LatchPosition"];
            // offset by one, as the legacy driver does
            if (deviceSize > 1) {
                latchPosition--;
            }

            device.AddCubie(cubie, latchPosition);
        }

        /// <summary>
        /// One cubie is added for each PhysicalContainers row with this device address.
        /// </summary>
        private void ConfigureCubie(MoabDevice device) {
            string sql = String.Format("SELECT LatchPosition, DeviceSize FROM PhysicalContainers WHERE DeviceAddress = {0}", device.DeviceID);
            try {
                OdbcDataAdapter da = new OdbcDataAdapter(sql, odbcConnection);
                DataSet ds = new DataSet();
                da.Fill(ds, "PhysicalContainers");
                foreach (DataRow row in ds.Tables["PhysicalContainers"].Rows) {
                    CreateCubie(device, row);
                }
            } catch (System.InvalidOperationException) {
                //Unexpected, but ignore
            }
        }

        /// <summary>
        /// Every row with this address adds a transmitter, including rows whose subaddress is 0.
        /// </summary>
        private void ConfigureJITrBUDBaseUnit(JITrBUDBaseUnitDevice device) {
            string sql = String.Format("SELECT DeviceSubaddress FROM PhysicalContainers WHERE DeviceAddress = {0}", device.DeviceID);
            try {
                OdbcDataAdapter da = new OdbcDataAdapter(sql, odbcConnection);
                DataSet ds = new DataSet();
                da.Fill(ds, "PhysicalContainers");
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++) {
                    device.AddTransmitter(Convert.ToUInt32(ds.Tables[0].Rows[i]["DeviceSubaddress"]));
                }
            } catch (System.InvalidOperationException) {
                //Unexpected, but ignore
            }
        }

        public void ConfigureMini(MiniDrawerDevice device) {
            string sql = String.Format("SELECT NumPockets FROM PhysicalContainers WHERE DeviceAddress = {0}", device.DeviceID);
            try {
                OdbcDataAdapter da = new OdbcDataAdapter(sql, odbcConnection);
                DataSet ds = new DataSet();
                // Fill returns the row count, so trays is the number of rows for this address, one
                // per tray, not a pocket count.
                int trays = da.Fill(ds, "PhysicalContainers");
                byte[] configs = null;

                // Only 6, 10, 14 or 18 rows configure the drawer. Any other count returns and
                // leaves the configuration unchanged.
                switch (trays) {
                    case 6:
                        configs = MiniDrawerDevice.config6;
                        break;
                    case 10:
                        configs = MiniDrawerDevice.config10;
                        break;
                    case 14:
                        configs = MiniDrawerDevice.config14;
                        break;
                    case 18:
                        configs = MiniDrawerDevice.config18;
                        break;
                    default:
                        return;
                }

                for (int i = 0; i < trays; ++i) {
                    TrayConfigValue traycfg = new TrayConfigValue(configs[i]);
                    // Row i sets the pocket count of tray i, in the order the database returns the
                    // rows. A NumPockets above 255 makes Convert.ToByte throw OverflowException,
                    // which is not caught.
                    traycfg.pockets = Convert.ToByte(ds.Tables[0].Rows[i]["NumPockets"]);
                    configs[i] = traycfg.Value;
                }
                device.Configuration = configs;
            } catch (System.InvalidOperationException) {
                //Unexpected, but ignore
            }
        }

        public void ConfigureCarousel(CarouselDevice device) {
            string sql = String.Format("SELECT NumPockets FROM PhysicalContainers WHERE DeviceAddress = {0}", device.DeviceID);
            try {
                OdbcDataAdapter da = new OdbcDataAdapter(sql, odbcConnection);
                DataSet ds = new DataSet();
                int trays = da.Fill(ds, "PhysicalContainers");
                if (trays == 0) {
                    return;
                }
                // Only the first row is read. Pocket counts other than 2, 4, 8 or 12 leave the
                // carousel's own setting in place.
                int pockets = Convert.ToInt32(ds.Tables[0].Rows[0]["NumPockets"]);
                switch (pockets) {
                    case 2:
                    case 4:
                    case 8:
                    case 12:
                        device.Pockets = pockets;
                        break;
                    default:
                        break;
                }
            } catch (System.InvalidOperationException) {
                //Unexpected, but ignore
            }
        }

        public void ConfigureFlexbars(PushToTakeLockDevice device) {
            string sql = String.Format("SELECT NumPockets FROM PhysicalContainers WHERE DeviceAddress = {0}", device.DeviceID);
            try {
                OdbcDataAdapter da = new OdbcDataAdapter(sql, odbcConnection);
                DataSet ds = new DataSet();
                int trays = da.Fill(ds, "PhysicalContainers");
                if (trays == 0) {
                    return;
                }
                // 8 pockets selects Flexbar4, 16 selects Door and 24 selects Door3Bars. Other
                // counts, or an empty result, leave the device's setting in place.
                int pockets = Convert.ToInt32(ds.Tables[0].Rows[0]["NumPockets"]);
                switch (pockets) {
                    case 8:
                        device.FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Flexbar4;
                        break;
                    case 16:
                        device.FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Door;
                        break;
                    case 24:
                        device.FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Door3Bars;
                        break;
                    default:
                        break;
                }
            } catch (System.InvalidOperationException) {
                //Unexpected, but ignore
            }
        }

        public DeviceControl CreateDevice(DeviceTypes dt, uint deviceID) {
            // Types with a bit set in Device.LowSpeedDeviceTypeMask are created on the low speed
            // bus. The Configure calls below read from odbcConnection.
            DeviceControl dev = DeviceFactory.CreateDevice(dt, ((ushort)dt & Device.LowSpeedDeviceTypeMask) != 0 ? DeviceBusType.LowSpeedBus : DeviceBusType.None, deviceID);
            if (dev != null) {
                switch (dt) {
                    case DeviceTypes.DEVICE_TYPE_CUBIE_FULL_HEIGHT:
                        ConfigureCubie(dev as MoabDevice);
                        break;
                    case DeviceTypes.DEVICE_TYPE_MINI_DRAWER:
                        ConfigureMini(dev as MiniDrawerDevice);
                        break;
                    case DeviceTypes.DEVICE_TYPE_CAROUSEL:
                        ConfigureCarousel(dev as CarouselDevice);
                        break;
                    case DeviceTypes.DEVICE_TYPE_JITTERBUG:
                        ConfigureJITrBUDBaseUnit(dev as JITrBUDBaseUnitDevice);
                        break;
                    case DeviceTypes.DEVICE_TYPE_RM_FLEXBAR:
                    case DeviceTypes.DEVICE_TYPE_RM_FLEXBAR_3_BAR:
                        ConfigureFlexbars(dev as PushToTakeLockDevice);
                        break;
                    default:
                        break;
                }
            }
            return dev;
        }


        /// <summary>
        /// Does nothing when the connection is closed. HasDevice checks keep a device shared by
        /// several containers from being added twice.
        /// </summary>
        public void CreateDevices(DeviceSet deviceSet, ProgressDialog pd) {
            if (odbcConnection.State == System.Data.ConnectionState.Open) {
                // NOTE: for now, let's stick to the current hierarchy of things:
                // we're trying to abstract bun's, smart bun's, rm's, matrix, cubies, and carousels to "dispensing device's"
                // and sub-manager's and mini-drawers are controls on a dispensing device... so there's the equivalent of "2 levels" of device
                // so, let's work on matching what the Wizard is going to do when configuring the same things and what the sync drivers are to do when talking to it, and we're good
                string sql = "SELECT DeviceAddress, DeviceSubaddress, DeviceType, NumPockets FROM PhysicalContainers";
                try {
                    OdbcDataAdapter da = new OdbcDataAdapter(sql, odbcConnection);
                    DataSet ds = new DataSet();
                    da.Fill(ds);
                    // pd must not be null; it is shown only after the query has filled the data
                    // set.
                    pd.Show();
                    pd.ShowProgress("Creating devices...", 0);
                    int count = ds.Tables[0].Rows.Count;
                    // This is integer division: 3 rows advance 33 each and reach 99 before the
                    // final 100. Above 100 rows the step is 0, so the bar stays at 0 until the
                    // end.
                    int increment = count == 0 ? 100 : 100 / count;
                    int progress = 0;
                    foreach (DataRow row in ds.Tables[0].Rows) {
                        UInt32 deviceID = Convert.ToUInt32(row["DeviceAddress"]);
                        UInt32 subDeviceID = Convert.ToUInt32(row["DeviceSubaddress"]);
                        // A DeviceType outside the short range makes Convert.ToInt16 throw
                        // OverflowException, which is not caught.
                        short msType = Convert.ToInt16(row["DeviceType"]);
                        DeviceTypes dt = GetDeviceType((LegacyAPIDrawerTypes)msType);

                        // Rows mapped to DEVICE_TYPE_UNKNOWN create nothing and do not advance the
                        // progress bar.
                        if (dt != DeviceTypes.DEVICE_TYPE_UNKNOWN) {
                            // Rows with a subaddress are created under that subaddress. Jitterbug
                            // base units are the exception: they stay at DeviceAddress and get
                            // their transmitters from ConfigureJITrBUDBaseUnit. A low speed drawer
                            // row also creates a flexbar parent at DeviceAddress if none exists
                            // yet.
                            if (subDeviceID != 0 && dt != DeviceTypes.DEVICE_TYPE_JITTERBUG) {
                                if (dt == DeviceTypes.DEVICE_TYPE_MEDSTATION_MANAGER) {
                                    if (!deviceSet.HasDevice(deviceID)) {
                                        DeviceControl deviceControl =
                                          CreateDevice(DeviceTypes.DEVICE_TYPE_RM_FLEXBAR, deviceID);
                                        if (deviceControl != null) {
                                            deviceSet.AddDevice(deviceControl);
                                        }
                                    }
                                }
                                deviceID = subDeviceID;
                            }
                            if (deviceID != 0) {
                                // msType is already a short, which matches the enum's underlying
                                // type as Enum.IsDefined requires.
                                if (Enum.IsDefined(typeof(LegacyAPIDrawerTypes), msType)
                                    // added this - meaning if we add the same drawer twice (exists with 2 containers) we don't want to error out
                                    && !deviceSet.HasDevice(deviceID)) {
                                    DeviceControl deviceControl = CreateDevice(dt, deviceID);
                                    if (deviceControl != null) {
                                        deviceSet.AddDevice(deviceControl);
                                    }
                                }
                            }

                            progress += increment;
                            pd.ShowProgress("Creating devices...", progress);
                        }
                    }
                    pd.ShowProgress("Device creation complete.", 100);
                } catch (System.InvalidOperationException) {
                    //Unexpected, but ignore
                }
            }
        }
    }
}
