/*
 * Reads a dispensing cabinet's layout from a SQL Server database, builds matching simulator
 * devices from it, and keeps a map from simulator device IDs to storage-space short names up to
 * date. One shared instance holds the connection, the refresh interval and the selected dispensing
 * device. Initialize opens the connection, runs an immediate Refresh and starts a Windows Forms
 * timer that calls Refresh on every tick. CreateDevices starts at the top-level cabinet
 * controller, fetches rows level by level through GetChildDevices, sorts each row into a simulator
 * type with GetDeviceType, and hands it to CreateDevice to build and configure. A dispensing
 * device must be selected, through ShowSettingsOnSelect or the options form, before
 * GetCabinetControllers or RefreshDevices read its key. If an open connection closes,
 * OnStateChange runs Shutdown and then Initialize.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using BraraZo.Dispensing.DeviceManagement;
using BraraZo.Dispensing.DeviceManagement.DeviceModel;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using PyxiSimLib;

namespace TordaNia {
    /// <summary>
    /// Fields without NonSerialized are saved with the object: connection string, description, cue
    /// flag, interval and selected device. The connection and timer are rebuilt after loading, when
    /// OnDeserialization calls Initialize.
    /// </summary>
    [Serializable]
    [DatabaseSync("MedStation ES")]
    public class DavinciDatabaseSync : IDatabaseSync
    {
        #region Type Definitions

        /// <summary>
        /// One lookup rule that maps a system bus device type to a simulator device type. A null
        /// FormFactor means the rule matches any form factor; a set FormFactor makes the rule match
        /// only that exact shape.
        /// </summary>
        private struct SystemBusDeviceInfoToDeviceTypeItem
        {
            /// <summary>
            /// Database-side device type that this rule matches against
            /// SystemBusDeviceInfo.DeviceType.
            /// </summary>
            public readonly SystemBusDeviceType DeviceType;
            /// <summary>
            /// Optional shape filter. When null, the rule accepts any form factor for the device
            /// type.
            /// </summary>
            public readonly DeviceFormFactor? FormFactor;
            /// <summary>
            /// Simulator type that GetDeviceType returns when this rule matches.
            /// </summary>
            public readonly DeviceTypes SimulatorDeviceType;
            public readonly Func<SystemBusDeviceInfo, DeviceTypes> DeviceTypeFunc; 
            public SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType sbType, DeviceFormFactor? ff, DeviceTypes type, Func<SystemBusDeviceInfo, DeviceTypes> deviceTypeFunc = null)
            {
                DeviceType = sbType; FormFactor = ff; SimulatorDeviceType = type;  DeviceTypeFunc = deviceTypeFunc;
            }
        }

        /// <summary>
        /// Maps the internal type codes stored in the database to SystemBusDeviceType. GetDevices
        /// and RefreshDevices look codes up with the indexer and skip the row when
        /// KeyNotFoundException is thrown. The code FLLMTRXDRWR1 is not a key here, so both callers
        /// rewrite it to MTRXDRWR1 before the lookup.
        /// </summary>
        public static Dictionary<string, SystemBusDeviceType> InternalCodeToSystemBusDeviceType = new Dictionary<string, SystemBusDeviceType>()
        {
            {"MAINCABCTRL1", SystemBusDeviceType.CabinetController},
            {"PWRMDL1", SystemBusDeviceType.PowerModule},
            {"MEDTALLAUXCAB1", SystemBusDeviceType.MoabCabinet},
            {"MEDTALLDOOR1",SystemBusDeviceType.MoabDoor},
            {"BUDBASE1",SystemBusDeviceType.BudDeviceBase},
            {"BUDBTNPAIR1",SystemBusDeviceType.BudButtonPair},
            {"BUDBTN1",SystemBusDeviceType.BudButton},                          
            {"RMTMGR1",SystemBusDeviceType.RemoteManager},
            {"SMRTRMTMGR1",SystemBusDeviceType.SmartRemoteManager},
            {"MTRXDRWR1",SystemBusDeviceType.MatrixDrawer},
            {"MINIDRWR1",SystemBusDeviceType.MiniDrawer},
            {"MINITRAY1",SystemBusDeviceType.MiniTray},
            {"MINIPKT1",SystemBusDeviceType.MiniPocket},
            {"CUBIEDRWR1",SystemBusDeviceType.CubieDrawer},
            {"CUBIEPKT1",SystemBusDeviceType.CubiePocket},
            {"CUBIEMDL2",SystemBusDeviceType.Cubie2Module},
            {"CUBIEDRWR2",SystemBusDeviceType.Cubie2Drawer},
            {"CUBIEROW2",SystemBusDeviceType.Cubie2Row},
            {"CUBIEPKT2",SystemBusDeviceType.Cubie2Pocket},
            {"SUPMAINCAB1",SystemBusDeviceType.SupplyCabinet},
            {"SUPLTCHDOOR1",SystemBusDeviceType.SupplyLatchedDoor},
            {"SUPNOLTCHDOOR1",SystemBusDeviceType.SupplyUnlatchedDoor},
            {"SUPDRWR1",SystemBusDeviceType.SupplyDrawer},
            {"SUPFLEXBAR1",SystemBusDeviceType.SupplyFlexBar},
            {"TRBTNPAIR1",SystemBusDeviceType.TrburgButtonPair},
            {"TRBTN1",SystemBusDeviceType.TrburgButton},
            {"ACCMTRXDRWR1",SystemBusDeviceType.AccessoryMatrixDrawer}
        };

        /// <summary>
        /// GetDeviceType scans this list in order and returns the first rule whose device type
        /// matches and whose form factor, if set, is equal. For example, a MatrixDrawer row with
        /// form factor (Undefined, 1, 4, 1, 0) fails the first MatrixDrawer rule and matches the
        /// TopOpenDrawer rule. Device types with no rule here, such as PowerModule or CubiePocket,
        /// come out as Undefined, and CreateDevice skips them.
        /// </summary>
        private static List<SystemBusDeviceInfoToDeviceTypeItem> typesList = new List<SystemBusDeviceInfoToDeviceTypeItem>
            {
                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.MoabCabinet, null, DeviceTypes.Moab),                   //MoabAuxCabCtrl

                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.RemoteManager, null, DeviceTypes.RemoteManager),        //RMTMGR
                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.SmartRemoteManager, null, DeviceTypes.SmartRemoteManager),      //SmartRemoteManager

                //need form factor to determine the specific device type
                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.MatrixDrawer, new DeviceFormFactor(DeviceEnclosureType.Undefined, 1, 2, 1, 0), DeviceTypes.Drawer),
                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.MatrixDrawer, new DeviceFormFactor(DeviceEnclosureType.Undefined, 1, 4, 1, 0), DeviceTypes.TopOpenDrawer),

                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.MiniDrawer, null, DeviceTypes.MiniDrawer),              //MiniDrawer

                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.CubieDrawer, null, DeviceTypes.CubieDrawer),       //CubieDrawer

                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.AccessoryMatrixDrawer, new DeviceFormFactor(DeviceEnclosureType.Undefined, 1, 1, 1, 0), DeviceTypes.DiscreteServiceBusDrawer), 
                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.AccessoryMatrixDrawer, new DeviceFormFactor(DeviceEnclosureType.Undefined, 1, 2, 1, 0), DeviceTypes.ServiceBusDrawer), 
                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.AccessoryMatrixDrawer, new DeviceFormFactor(DeviceEnclosureType.Undefined, 1, 4, 1, 0), DeviceTypes.ServiceBusTopOpenDrawer),

                new SystemBusDeviceInfoToDeviceTypeItem(SystemBusDeviceType.Cubie2Module, null, DeviceTypes.Undefined),  
            };

        #endregion

        /// <summary>
        /// Reverse mapping, from the simulator's bus device type to the database's system bus type.
        /// RefreshDevices uses it to confirm that a database row and a simulator device are the
        /// same kind of hardware before pairing them. Several bus types collapse into one system
        /// type (Drawer, TopOpenDrawer, DiscreteMatrixDrawer and DiscreteTopOpenDrawer all become
        /// MatrixDrawer), so the check does not tell form factors apart.
        /// </summary>
        public static Dictionary<BusDeviceType, SystemBusDeviceType> BusDeviceTypeToSystemBusDeviceTypeDictionary = new Dictionary<BusDeviceType, SystemBusDeviceType>
        {
        {BusDeviceType.UndefinedCluster, SystemBusDeviceType.CabinetController},
        {BusDeviceType.RightCluster, SystemBusDeviceType.PowerModule},
        {BusDeviceType.Moab, SystemBusDeviceType.MoabCabinet},        //MoabAuxCabCtrlr
        {BusDeviceType.TopOfStackTrburgLid, SystemBusDeviceType.BudDeviceBase}, //BudmasterBase

        {BusDeviceType.RemoteManager, SystemBusDeviceType.RemoteManager},        //Remote Manager
        {BusDeviceType.DiscreteRemoteManager, SystemBusDeviceType.RemoteManager},        //Remote Manager
        {BusDeviceType.SmartRemoteManager, SystemBusDeviceType.SmartRemoteManager},        //Smart Remote Manager
        {BusDeviceType.DiscreteSmartRemoteManager, SystemBusDeviceType.SmartRemoteManager},        //Smart Remote Manager

        {BusDeviceType.Drawer, SystemBusDeviceType.MatrixDrawer},
        {BusDeviceType.TopOpenDrawer, SystemBusDeviceType.MatrixDrawer},

        {BusDeviceType.DiscreteServiceBusDrawer, SystemBusDeviceType.AccessoryMatrixDrawer}, // ACCMTRXDRWR1
        {BusDeviceType.ServiceBusDrawer, SystemBusDeviceType.AccessoryMatrixDrawer},
        {BusDeviceType.ServiceBusTopOpenDrawer, SystemBusDeviceType.AccessoryMatrixDrawer},

        {BusDeviceType.MiniDrawer , SystemBusDeviceType.MiniDrawer},
        {BusDeviceType.CubieDrawer , SystemBusDeviceType.CubieDrawer},
        {BusDeviceType.CubieII_Modal_Module , SystemBusDeviceType.Cubie2Module},
        {BusDeviceType.UndefinedLatch, SystemBusDeviceType.Cubie2Module},
        {BusDeviceType.TriburgII_Modal_Drawer, SystemBusDeviceType.Cubie2Drawer},
        {BusDeviceType.TriburgII_Modal_Row, SystemBusDeviceType.Cubie2Row},
        {BusDeviceType.TriburgII_Modal_Pocket, SystemBusDeviceType.Cubie2Pocket},

        {BusDeviceType.DiscreteMoab, SystemBusDeviceType.MoabCabinet},
        {BusDeviceType.DiscreteManifoldRemoteManager, SystemBusDeviceType.RemoteManager},
        {BusDeviceType.DiscreteMatrixDrawer, SystemBusDeviceType.MatrixDrawer},                 //used in manifold discrete mode
        {BusDeviceType.DiscreteTopOpenDrawer, SystemBusDeviceType.MatrixDrawer},
        {BusDeviceType.DiscreteMiniDrawer, SystemBusDeviceType.MiniDrawer}
        };
        
        /// <summary>
        /// Shared instance returned by Instance. OnDeserialization replaces it with the loaded
        /// object.
        /// </summary>
        private static DavinciDatabaseSync instance;
        #region Data Members
        /// <summary>
        /// Default target is the local server's DSClientOLTP catalog with Windows integrated
        /// security. buttonOK_Click replaces it, and the new value is used the next time Initialize
        /// runs.
        /// </summary>
        private string connectionString = "Data Source=(local);Initial Catalog=DSClientOLTP;Integrated Security=true;";
        private string description = String.Empty;
        private bool enableInventoryCues = true;
        /// <summary>
        /// Timer interval in milliseconds, so 5000 means a refresh every 5 seconds. Initialize
        /// copies it to the timer each time it runs.
        /// </summary>
        private int refreshInterval = 5000;
        /// <summary>
        /// Not serialized, and field initializers do not run during deserialization, so this field
        /// has no connection until Initialize assigns a new one.
        /// </summary>
        [NonSerialized]
        private SqlConnection sqlConnection = new SqlConnection();
        /// <summary>
        /// Selected dispensing device. Its Key limits the cabinet-controller and refresh queries to
        /// one device. When it is null, CanCreateDevices reports false.
        /// </summary>
        private DispensingDeviceInfo DeviceInfo;
        /// <summary>
        /// Not serialized. Initialize creates the timer the first time it runs and reuses it on
        /// later calls.
        /// </summary>
        [NonSerialized]
        private System.Windows.Forms.Timer refreshTimer;
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor is private, so instances come only from Instance or from
        /// deserialization.
        /// </summary>
        private DavinciDatabaseSync()
        {
        }
        #endregion

        #region Singleton Pattern
        public static IDatabaseSync Instance
        {
            get
            {
                // The first access creates the instance, and every later access returns that same
                // object.
                if( instance == null )
                {
                    instance = new DavinciDatabaseSync();
                }
                return instance;
            }
        }
        #endregion
        
        #region IDatabaseSync Members

        public string Description
        {
            get
            {
                // A stored value of "Davinci" is replaced with "MedStation ES", the name in the
                // class's DatabaseSync attribute. The replacement is written back into the field,
                // so later reads return it directly.
                if( description == "Davinci" )
                    description = "MedStation ES";
                return description;
            }
            set { description = value; }
        }

        #region Deserialization prime and initialization
        /// <summary>
        /// Makes the deserialized object the singleton, so Instance returns it. Initialize then
        /// rebuilds the connection and timer, which were not serialized.
        /// </summary>
        public void OnDeserialization()
        {
            instance = this;
            Instance.Initialize();
        }
        #endregion

        public bool HasOptions
        {
            get { return true; }
        }

        /// <summary>
        /// This getter also has a side effect. When the database lists exactly one current,
        /// non-deleted dispensing device, it stores that device in DeviceInfo and returns false, so
        /// no settings dialog is needed. Zero devices, several devices, or a failed query all
        /// return true.
        /// </summary>
        public bool ShowSettingsOnSelect
        {
            get 
            { 
                bool show = true;
                var dispensingDevices = GetDispensingDeviceInfo(connectionString);
                if (dispensingDevices.Count == 1)
                {
                    DeviceInfo = dispensingDevices[0];
                    show = false;
                }
                return show;
            }
        }

        public Form OptionsForm
        {
            get
            {
                // A new form is built on every access and filled with the current settings. Its
                // values come back to this object only through the OK handler attached below.
                var form = new DavinciSyncOptionsForm
                {
                    Sync = this,
                    ConnectionString = connectionString,
                    DeviceInfo = DeviceInfo
                };
                // buttonOK_Click finds this form through the clicked button's Parent. It copies
                // the form's settings into the fields only when OK is pressed, so cancelling
                // leaves them unchanged.
                form.OKButton.Click += buttonOK_Click;

                form.RefreshInterval = refreshInterval;
                form.EnableInventoryCues = enableInventoryCues;
                
                return form;
            }
        }

        /// <summary>
        /// Both failure paths log to the flight recorder when one exists and update the status bar.
        /// The method does not throw, so the timer is still started. While the connection is not
        /// open, each tick's Refresh does nothing.
        /// </summary>
        public void Initialize()
        {
            try
            {
                // The SqlConnection constructor throws ArgumentException for a malformed
                // connection string. In that case no assignment happens and the field keeps its
                // earlier value.
                sqlConnection = new SqlConnection(connectionString);
                // Lets OnStateChange react when this connection moves from Open to Closed, and
                // keeps the status bar current on every state change.
                sqlConnection.StateChange += OnStateChange;
            }
            catch (ArgumentException e)
            {
                string message = "Error opening database -" + e.Message;
                if (DeviceSet.Current.FlightRecorder != null)
                {
                    DeviceSet.Current.FlightRecorder.WriteLine(message);
                }
                UpdateStatusBar();
            }
            try
            {
                sqlConnection.Open();
            }
            catch( SqlException e )
            {
                string message = "Error opening database -" + e.Message;
                if( DeviceSet.Current.FlightRecorder != null )
                {
                    DeviceSet.Current.FlightRecorder.WriteLine(message);
                }
                UpdateStatusBar();
            }

            // Loads designations right away instead of waiting for the first timer tick, but only
            // when the open succeeded.
            if( sqlConnection.State == System.Data.ConnectionState.Open )
                Refresh();

            // The timer is created only once, so repeated Initialize calls from OnStateChange do
            // not attach a second Tick handler. The interval is set again on each call so an
            // updated refreshInterval takes effect.
            if( refreshTimer == null )
            {
                refreshTimer = new System.Windows.Forms.Timer();
                refreshTimer.Tick += refreshTimerTick;
            }

            refreshTimer.Interval = refreshInterval;
            refreshTimer.Start();
        }

        public bool CanCreateDevices
        {
            get { return DeviceInfo != null; }
        }
        /// <summary>
        /// Adds each child box of a Cubie drawer as a legacy pocket that is FormFactor.Width slots
        /// wide and 1 high. The slot index is Position minus Offset; for example, position 5 with
        /// offset 1 goes into slot 4. Exceptions from AddCubie are swallowed, so one box that
        /// cannot be placed does not stop the others.
        /// </summary>
        private void ConfigureCubie(SystemBusDeviceInfo info, MoabDevice device)
        {
            List<SystemBusDeviceInfo> boxes = GetChildDevices(info.Key);
            if (boxes.Count == 0)
            {
                return;
            }
            foreach (SystemBusDeviceInfo box in boxes)
            {
                Cubie cubie = new Cubie(PocketType.Legacy, box.FormFactor.Width, 1, box.DeviceID);
                try
                {
                    device.AddCubie(cubie, box.Position - box.FormFactor.Offset);
                }
                catch (Exception)
                {
                }
            }
        }

        #region Devices (Create + Configure)

        /// <summary>
        /// Walks module, then drawers, then rows, then boxes. Each drawer and row gets its device
        /// ID by position, and each box becomes a Cubie placed within its drawer. Every row counts
        /// as 6 slots.
        /// </summary>
        private void ConfigureCubieIIHalfHeightModule(SystemBusDeviceInfo info, CubieIIHalfHeightDevice device)
        {
            List<SystemBusDeviceInfo> drawers = GetChildDevices(info.Key);
            if (drawers.Count == 0)
            {
                return;
            }
            foreach (SystemBusDeviceInfo drawer in drawers)
            {
                device.SetDrawerDeviceID(drawer.Position, drawer.DeviceID);
                List<SystemBusDeviceInfo> rows = GetChildDevices(drawer.Key);
                foreach (SystemBusDeviceInfo row in rows)
                {
                    device.SetRowDeviceID(drawer.Position, row.Position, row.DeviceID);
                    List<SystemBusDeviceInfo> boxes = GetChildDevices(row.Key);
                    // Turns a row-relative position into a drawer-wide index. For example, row 2,
                    // box position 3, offset 0 gives (2 - 1) * 6 + 3 - 0 = 9.
                    int rowOffset = (row.Position - 1) * 6;
                    foreach (SystemBusDeviceInfo box in boxes)
                    {
                        Cubie cubie = new Cubie(PocketType.DaVinci, box.FormFactor.Width, box.FormFactor.Height,
                                                box.DeviceID);
                        device.AddCubie(drawer.Position, cubie, rowOffset + box.Position - box.FormFactor.Offset);
                    }
                }
            }
        }

        /// <summary>
        /// Full-height modules use only the first drawer child. Its rows are 5 slots wide, unlike
        /// the 6-slot rows of the half-height module.
        /// </summary>
        private void ConfigureCubieIIModule(SystemBusDeviceInfo info, CubieIIDevice device)
        {
            List<SystemBusDeviceInfo> drawers = GetChildDevices(info.Key);
            if (drawers.Count == 0)
            {
                return;
            }
            device.SetDrawerDeviceID(drawers[0].DeviceID);
            List<SystemBusDeviceInfo> rows = GetChildDevices(drawers[0].Key);

            foreach (SystemBusDeviceInfo row in rows)
            {
                device.SetRowDeviceID(row.Position, row.DeviceID);
                List<SystemBusDeviceInfo> boxes = GetChildDevices(row.Key);
                // For example, row 3, box position 2, offset 1 gives (3 - 1) * 5 + 2 - 1 = 11.
                int rowOffset = (row.Position - 1) * 5;
                foreach (SystemBusDeviceInfo box in boxes)
                {
                    Cubie cubie = new Cubie(PocketType.DaVinci, box.FormFactor.Width, box.FormFactor.Height, box.DeviceID);
                    device.AddCubie(cubie, rowOffset + box.Position - box.FormFactor.Offset);
                }
            }
        }

        /// <summary>
        /// Reads the temperature-monitoring settings of the current storage space linked to this
        /// bus device and applies them to the smart remote manager. Only the first row is used. The
        /// device keeps its existing settings when the connection is not open, when no row comes
        /// back, or when InvalidOperationException is thrown.
        /// </summary>
        public void ConfigureSRM(SystemBusDeviceInfo info, SmartRemoteManagerDevice device)
        {
            const string query = @"SELECT tmp.UnitOfTemperatureInternalCode, tmp.TemperatureRangeLowerAmount, tmp.TemperatureRangeUpperAmount,
                               tmp.ReportingIntervalAmount, tmp.WarningDelayDurationAmount
                        FROM   Strg.TemperatureMonitoredStorageSpace AS tmp INNER JOIN
                               Strg.vw_StorageSpaceCurrent AS spc ON tmp.StorageSpaceKey = spc.StorageSpaceKey
                        WHERE  (tmp.EndUTCDateTime IS NULL) AND spc.SystemBusDeviceKey=@key";

            List<SqlParameter> listParameters = new List<SqlParameter>() { new SqlParameter("@key", info.Key) };

            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                try
                {
                    using (SqlCommand command = new SqlCommand(query, sqlConnection))
                    {
                        command.Parameters.AddRange(listParameters.ToArray());
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                // KeepAlarmLimitDelta is cleared while the values below are
                                // written and the range is adjusted, then set back to its earlier
                                // value at the end.
                                bool deltaEnabled = device.KeepAlarmLimitDelta;
                                device.KeepAlarmLimitDelta = false;
                                device.AlarmDelay = Convert.ToByte(reader["WarningDelayDurationAmount"]);
                                device.ReportInterval = Convert.ToUInt16(reader["ReportingIntervalAmount"]);
                                // Only the character 'F' selects Fahrenheit; every other code
                                // selects Centigrade.
                                device.Units = (Convert.ToChar(reader["UnitOfTemperatureInternalCode"]) == 'F')
                                                   ? SmartRemoteManagerDevice.TemperatureUnits.Fahrenheit
                                                   : SmartRemoteManagerDevice.TemperatureUnits.Centigrade;
                                device.HighAlarmLimit = Convert.ToInt16(reader["TemperatureRangeUpperAmount"]);
                                device.LowAlarmLimit = Convert.ToInt16(reader["TemperatureRangeLowerAmount"]);
                                device.PutTemperatureInRange();
                                device.KeepAlarmLimitDelta = deltaEnabled;
                            }
                        }
                    }
                }
                catch (InvalidOperationException) { }
            }
        }

        /// <summary>
        /// Builds the mini drawer's 18-entry configuration. Each child tray writes its
        /// TrayConfigValue, built from width and depth, at index Position - 1, so positions run
        /// from 1 to 18. Slots with no child stay 0.
        /// </summary>
        public void ConfigureMini(SystemBusDeviceInfo info, MiniDrawerDevice device)
        {
            var children = GetChildDevices(info.Key);

            //There are 18 slot positions
            byte[] config = new byte[18];
            foreach (var child in children)
            {
                TrayConfigValue trayConfig = new TrayConfigValue(child.FormFactor.Width, child.FormFactor.Depth);
                config[child.Position - 1] = trayConfig.Value;
            }
            device.Configuration = config;
        }
        #endregion


        /// <summary>
        /// Cubie II modules are sorted by how many children they have. Every other type goes
        /// through the first-match search of typesList. When nothing matches, the result is
        /// Undefined.
        /// </summary>
        private PyxiSimLib.DeviceTypes GetDeviceType(SystemBusDeviceInfo info)
        {
            if (info.DeviceType == SystemBusDeviceType.Cubie2Module)
                return GetCubieIIModuleDeviceType(info);

            foreach (SystemBusDeviceInfoToDeviceTypeItem item in typesList)
            {
                if (item.DeviceType == info.DeviceType)
                {
                    if (item.FormFactor != null)
                    {
                        if (!item.FormFactor.Value.Equals(info.FormFactor))
                            continue;
                    }
                    return item.SimulatorDeviceType;  
                }
            }
            return DeviceTypes.Undefined;
        }

        /// <summary>
        /// Exactly two child drawers means a half-height module. Any other count, including zero,
        /// is treated as a full module.
        /// </summary>
        private DeviceTypes GetCubieIIModuleDeviceType(SystemBusDeviceInfo info)
        {
            if (GetChildDevices(info.Key).Count == 2)
                return DeviceTypes.CubieII_HalfHeightModule;
            return DeviceTypes.CubieII_Module;
        }

        #region Device Tests

        /// <summary>
        /// Creates a device based on the systembusdeviceinfo type 
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public DeviceControl CreateDevice( SystemBusDeviceInfo info )
        {
            
            // Undefined types produce null, and CreateDevices skips null results, so unsupported
            // rows create nothing.
            DeviceTypes deviceType = GetDeviceType(info);
            if( deviceType == DeviceTypes.Undefined )
                return null;

            DeviceControl device = DeviceFactory.CreateDevice( deviceType, (uint) info.DeviceID );

            #region Create Devices

            if (device != null)
            {
                // Only these five types need extra setup from the database; every other created
                // device is returned as the factory built it. The as casts give null when the
                // factory returns a different class than the case expects.
                switch (deviceType)
                {
                    case DeviceTypes.SmartRemoteManager:
                        ConfigureSRM(info, device as SmartRemoteManagerDevice);
                        break;
                    case DeviceTypes.CubieDrawer:
                        ConfigureCubie(info, device as MoabDevice);
                        break;
                    case DeviceTypes.CubieII_Module:
                        ConfigureCubieIIModule(info, device as CubieIIDevice);
                        break;
                    case DeviceTypes.CubieII_HalfHeightModule:
                        ConfigureCubieIIHalfHeightModule(info, device as CubieIIHalfHeightDevice);
                        break;
                    case DeviceTypes.MiniDrawer:
                        ConfigureMini(info, device as MiniDrawerDevice);
                        break;

                }
            }

            #endregion
            return device;
        }
        #endregion

        #region Device Synchronization With Davinci.DispensingAdapter.Database

        /// <summary>
        /// Based on the query and list of params, returns all the System Bus Devices via their SystemBusDeviceInfo
        /// </summary>
        /// <param name="query"></param>
        /// <param name="sparams"></param>
        /// <returns></returns>
        private List<SystemBusDeviceInfo> GetDevices(string query, List<SqlParameter> sparams)
        {
            // Returns an empty list when the connection is not open, and a partial list if
            // InvalidOperationException stops the read. Rows with an unknown type code are
            // skipped.
            var deviceInfos = new List<SystemBusDeviceInfo>();
            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                try
                {
                    using (SqlCommand command = new SqlCommand(query, sqlConnection))
                    {
                        command.Parameters.AddRange(sparams.ToArray());
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid deviceKey = (Guid)reader["SystemBusDeviceKey"];
                                #region Some Shortcuts for later on

                                string deviceTypeCode = (string)reader["SystemBusDeviceTypeInternalCode"];
                                if (deviceTypeCode == "FLLMTRXDRWR1")
                                {
                                    deviceTypeCode = "MTRXDRWR1";
                                }
                                SystemBusDeviceType systemBusDeviceType;
                                try
                                {
                                    systemBusDeviceType = InternalCodeToSystemBusDeviceType[deviceTypeCode];
                                }
                                catch (KeyNotFoundException)
                                {
                                    continue;
                                }
                                #endregion

                                // A null DeviceNumber leaves the ID at 0.
                                UInt40 deviceID = 0;
                                object obj = reader["DeviceNumber"];
                                if (obj != DBNull.Value)
                                    deviceID = new UInt40(Convert.ToUInt64(obj));

                                //Read out a bunch of properties
                                byte positionNumber = 0;
                                byte widthQuantity = 0;
                                byte heightQuantity = 0;
                                byte depthQuantity = 0;
                                byte offsetQuantity = 0;
                                // The columns are converted in order. Converting DBNull to a byte
                                // throws InvalidCastException, which stops the sequence, so that
                                // field and every later field stay 0. For example, a null
                                // WidthQuantity leaves width, height, depth and offset all at 0. A
                                // missing column throws IndexOutOfRangeException and has the same
                                // effect.
                                try
                                {
                                    positionNumber = Convert.ToByte(reader["PositionNumber"]);
                                    widthQuantity = Convert.ToByte(reader["WidthQuantity"]);
                                    heightQuantity = Convert.ToByte(reader["HeightQuantity"]);
                                    depthQuantity = Convert.ToByte(reader["DepthQuantity"]);
                                    offsetQuantity = Convert.ToByte(reader["OffsetQuantity"]);
                                }
                                catch (IndexOutOfRangeException) { }
                                catch (InvalidCastException) 
                                {
                                    // Pockets with no width fall back to a width of 1. This only
                                    // happens on the InvalidCastException path.
                                    if (widthQuantity == 0)
                                    {
                                        if (systemBusDeviceType == SystemBusDeviceType.CubiePocket ||
                                            systemBusDeviceType == SystemBusDeviceType.Cubie2Pocket)
                                        {
                                            widthQuantity = 1;
                                        }
                                    }
                                }

                                deviceInfos.Add(new SystemBusDeviceInfo(deviceKey, systemBusDeviceType, deviceID, positionNumber, new DeviceFormFactor(DeviceEnclosureType.Undefined, widthQuantity, heightQuantity, depthQuantity, offsetQuantity)));

                            }
                        }
                    }
                }
                catch (InvalidOperationException) { }
            }
            return deviceInfos;
        }



        /// <summary>
        /// Returns all the cabinet controllers 
        /// </summary>
        /// <returns></returns>
        public List<SystemBusDeviceInfo> GetCabinetControllers()
        {
             // Top-level devices of the selected dispensing device are the rows with no
             // controlling device. DeviceInfo must be set before this is called.
             const string query = @"SELECT SystemBusDeviceKey, 
                               ControllingSystemBusDeviceKey, SystemBusDeviceTypeInternalCode, DeviceNumber, PositionNumber,
                               WidthQuantity, HeightQuantity, DepthQuantity, OffsetQuantity
                        FROM   Strg.vw_SystemBusDeviceCurrent
                        WHERE  DispensingDeviceKey = @key AND (ControllingSystemBusDeviceKey IS NULL)";

             List<SqlParameter> listParameters = new List<SqlParameter>() { new SqlParameter("@key", DeviceInfo.Key) };

             return GetDevices(query, listParameters);

        }

        /// <summary>
        /// Returns child devices for a given system device key
        /// </summary>
        /// <param name="cdKey"></param>
        /// <returns></returns>
        public List<SystemBusDeviceInfo> GetChildDevices(Guid cdKey)
        {
            // Returns only the direct children of cdKey. Callers go deeper by calling again with
            // each child's Key, and each call runs its own query on the shared connection.
            const string query = @"SELECT SystemBusDeviceKey, 
                               ControllingSystemBusDeviceKey, SystemBusDeviceTypeInternalCode, DeviceNumber, PositionNumber,
                               WidthQuantity, HeightQuantity, DepthQuantity, OffsetQuantity
                        FROM   Strg.vw_SystemBusDeviceCurrent
                        WHERE  ControllingSystemBusDeviceKey = @key";
            var listParameters = new List<System.Data.SqlClient.SqlParameter> { new System.Data.SqlClient.SqlParameter("@key", cdKey) };

            return GetDevices(query, listParameters);
        }

        /// <summary>
        /// Does nothing when the connection is not open or when no cabinet controller is found.
        /// Only the first controller and its direct children are turned into devices; children of
        /// those children are read only inside the Configure methods.
        /// </summary>
        public void CreateDevices(DeviceSet deviceSet, ProgressDialog pd)
        {
            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                //Get the SystemBusDeviceInfo of the CabinetControllers located in this Dispensing Device
                var cabinetControllers = GetCabinetControllers();
                if (cabinetControllers.Count == 0)
                    return;
                
                pd.Show();
                pd.ShowProgress("Creating devices...", 0);

                // Passes the controller's device number to the PCCP connection as the cabinet
                // controller serial number.
                PccpConnection.Instance.CabinetControllerSerialNumber = cabinetControllers[0].DeviceID;

                List<SystemBusDeviceInfo> childDevices = GetChildDevices(cabinetControllers[0].Key);
                int numDevices = childDevices.Count;
                // Uses integer division, so the progress bar can fall short before the final
                // update. For example, 7 children step by 14 and reach 98, then the closing call
                // sets it to 100.
                int increment = numDevices != 0 ? 100 / numDevices : 100;
                int progressCounter = 0;
                foreach( SystemBusDeviceInfo info in childDevices )
                {
                    progressCounter += increment;
                    pd.ShowProgress( "Creating devices...", progressCounter );
                    
                    DeviceControl device = CreateDevice(info);
                    
                    ///Add our completed devices to the existing DeviceSet...
                    if (device != null)
                    {
                        deviceSet.AddDevice(device);
                    }
                }
                pd.ShowProgress( "Device creation complete.", 100 );
            }
        }

        /// <summary>
        /// Replaces the device set's designations with the current ID-to-storage-space map. Both
        /// the timer and Initialize call this method.
        /// </summary>
        public void Refresh()
        {
            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                DeviceSet.Current.UpdateDeviceDesignations(RefreshDevices());
            }
        }

        /// <summary>
        /// Stops the refresh timer and clears the designations by passing null. Initialize must run
        /// again to restart the timer.
        /// </summary>
        public void Shutdown()
        {
            refreshTimer.Stop();
            DeviceSet.Current.UpdateDeviceDesignations(null);
        }
        /// <summary>
        /// Updates the form label status with the database status
        /// </summary>
        public void UpdateStatusBar()
        {
            // Open maps to Good, Broken or Closed maps to Error, and other states such as
            // Connecting or Executing map to Warn.
            var connectionState = sqlConnection.State;

            StatusLevel level = StatusLevel.Warn;
            if( connectionState == System.Data.ConnectionState.Open )
            {
                level = StatusLevel.Good;
            }
            else if( connectionState == System.Data.ConnectionState.Broken ||
                connectionState == System.Data.ConnectionState.Closed )
            {
                level = StatusLevel.Error;
            }

            string database = sqlConnection.Database;
            string status;
            // Includes the catalog name only when the connection reports a non-empty database.
            if( database != String.Empty ) status = String.Format("Database ({0}): {1}", database, sqlConnection.State);
            else status = "Database " + sqlConnection.State;
            PyxiSimForm.ActiveForm.SetApplicationSyncStatus( status, level );
        }

        /// <summary>
        /// Returns a map from simulator device ID (uint) to storage-space short name. It is empty
        /// when the connection is not open, and partial if the query fails part way through.
        /// </summary>
        public Hashtable RefreshDevices()
        {
            var systemBusDevices = new Hashtable();
            if (sqlConnection.State == System.Data.ConnectionState.Open)
            {
                // Devices that also have a 40-bit alternate identifier are indexed by it, so
                // database serial numbers can be matched to their simulator IDs and alternate bus
                // types.
                var deviceTable = new Dictionary<UInt40, Tuple<uint, BusDeviceType>>();
                foreach (var device in DeviceSet.Current.Devices)
                {
                    if (device.Value is IAlternateIdentifier)
                    {
                        var d = device.Value as IAlternateIdentifier;
                        deviceTable.Add(d.AlternateIdentifier, new Tuple<uint, BusDeviceType>(device.Value.DeviceID, d.AlternateDeviceType));
                    }
                }

                // Selects current storage spaces of the listed bus device types whose controlling
                // device belongs to the selected dispensing device.
                string query = @"select spacekey.StorageSpaceShortName as SSID, sbd.SystemBusDeviceTypeInternalCode as Type, sbd.DeviceNumber as SN, sbd.ControllingSystemBusDeviceKey as ParentDevice from (Strg.vw_SystemBusDeviceCurrent as sbd Join Strg.vw_StorageSpaceCurrent as spacekey on sbd.SystemBusDeviceKey = spacekey.SystemBusDeviceKey) LEFT JOIN Strg.vw_SystemBusDeviceCurrent as maincab on sbd.ControllingSystemBusDeviceKey = maincab.SystemBusDeviceKey where maincab.DispensingDeviceKey = @key and (sbd.SystemBusDeviceTypeInternalCode = 'BUDBASE1' or sbd.SystemBusDeviceTypeInternalCode = 'BUDBTNPAIR1' or sbd.SystemBusDeviceTypeInternalCode = 'BUDBTN1' or sbd.SystemBusDeviceTypeInternalCode = 'RMTMGR1' or sbd.SystemBusDeviceTypeInternalCode = 'SMRTRMTMGR1' or sbd.SystemBusDeviceTypeInternalCode = 'FLLMTRXDRWR1' or sbd.SystemBusDeviceTypeInternalCode = 'MINIDRWR1' or sbd.SystemBusDeviceTypeInternalCode = 'MINITRAY1' or sbd.SystemBusDeviceTypeInternalCode = 'MINIPKT1' or sbd.SystemBusDeviceTypeInternalCode = 'CUBIEDRWR1' or sbd.SystemBusDeviceTypeInternalCode = 'CUBIEPKT1' or sbd.SystemBusDeviceTypeInternalCode = 'CUBIEMDL2' or sbd.SystemBusDeviceTypeInternalCode = 'CUBIEDRWR2' or sbd.SystemBusDeviceTypeInternalCode = 'CUBIEROW2' or sbd.SystemBusDeviceTypeInternalCode = 'CUBIEPKT2' or sbd.SystemBusDeviceTypeInternalCode = 'TRBTNPAIR1' or sbd.SystemBusDeviceTypeInternalCode = 'TRBTN1') and (spacekey.EndUTCDateTime is Null)";

                List<SqlParameter> listParameters = new List<SqlParameter>() { new SqlParameter("@key", DeviceInfo.Key) };

                try
                {
                    using (SqlCommand command = new SqlCommand(query, sqlConnection))
                    {
                        command.Parameters.AddRange(listParameters.ToArray());
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {

                                string deviceTypeCode = (string)reader["Type"];

                                if (deviceTypeCode == "FLLMTRXDRWR1")
                                {
                                    deviceTypeCode = "MTRXDRWR1";
                                }
                                SystemBusDeviceType systemBusDeviceType;
                                try
                                {
                                    systemBusDeviceType = InternalCodeToSystemBusDeviceType[deviceTypeCode];
                                }
                                catch (KeyNotFoundException)
                                {
                                    continue;
                                }

                                object pNumber = reader["SN"];
                                // Rows for cabinet controllers and rows without a serial number
                                // are ignored.
                                if (systemBusDeviceType != SystemBusDeviceType.CabinetController && pNumber != DBNull.Value)
                                {
                                    object ssKey = reader["SSID"];
                                    UInt40 deviceId = new UInt40(Convert.ToUInt64(pNumber));
                                    // There are two ways to match. The first looks the serial up
                                    // as an alternate identifier and compares types through the
                                    // alternate type; a duplicate simulator ID then throws
                                    // ArgumentException and that row is dropped. The second
                                    // handles serials that fit in a uint and match a simulator
                                    // device ID directly; for example, 2^32 is above
                                    // uint.MaxValue, so such a serial can match only through the
                                    // first way.
                                    if (deviceTable.ContainsKey(deviceId))
                                    {
                                        if (systemBusDeviceType == BusDeviceTypeToSystemBusDeviceTypeDictionary[deviceTable[deviceId].Item2])
                                        {
                                            try
                                            {
                                                systemBusDevices.Add(deviceTable[deviceId].Item1, ssKey);
                                            }
                                            catch (ArgumentException) { }
                                        }
                                    }
                                    else if (deviceId <= uint.MaxValue && DeviceSet.Current.Devices.ContainsKey((uint)deviceId))
                                    {
                                        var dev = DeviceSet.Current.Devices[(uint)deviceId];
                                        // Pairs the row only when the simulator device's type maps
                                        // to the same system bus type and that ID has not been
                                        // added yet.
                                        if ( (BusDeviceTypeToSystemBusDeviceTypeDictionary.ContainsKey((BusDeviceType)dev.DeviceType))
                                            && (BusDeviceTypeToSystemBusDeviceTypeDictionary[(BusDeviceType)dev.DeviceType] == systemBusDeviceType)
                                            && !systemBusDevices.ContainsKey((uint)deviceId))
                                            systemBusDevices.Add((uint)deviceId, ssKey);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (InvalidOperationException) { }
                catch (SqlException) { }
            }
            return systemBusDevices;
        }
        #endregion

        #region DavinciPCCSync Extension Options
        /// <summary>
        /// Uses its own connection, built from the parameter and disposed after the query, so it
        /// does not touch the shared sqlConnection or the stored connection string. A bad string or
        /// a failed query returns whatever rows were read before the failure, which may be none.
        /// </summary>
        public List<DispensingDeviceInfo> GetDispensingDeviceInfo(string connString)
        {
            var deviceInfos = new List<DispensingDeviceInfo>();
            try
            {

                using (SqlConnection sqlConnection = new SqlConnection(connString))
                {
                    string query = @"SELECT dds.DispensingDeviceKey, dds.DispensingDeviceName
                        FROM   Strg.DispensingDeviceSnapshot AS dds INNER JOIN
                                Strg.DispensingDevice AS dd ON dds.DispensingDeviceKey = dd.DispensingDeviceKey
                        WHERE  (dds.EndUTCDateTime IS NULL) AND (dds.DeleteFlag = 0)";

                    try
                    {
                        using (SqlCommand command = new SqlCommand(query, sqlConnection))
                        {
                            command.Connection.Open();
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Column 1 holds the device name and column 0 holds its key.
                                    deviceInfos.Add(new DispensingDeviceInfo(reader.GetString(1), reader.GetGuid(0)));
                                }
                            }

                        }

                    }
                    catch (InvalidOperationException) { }
                    catch (SqlException) { }

                }
            }
            catch( ArgumentException)
            {
            }
            return deviceInfos;
        }
        #endregion

        #region DavinciDatabaseSync Options (many names)
        /// <summary>
        /// Runs on the UI thread on every timer tick, at the configured interval.
        /// </summary>
        private void refreshTimerTick(object sender, EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Copies the options form's settings into the fields. It does not reconnect or restart the
        /// timer, so a new connection string or interval takes effect at the next Initialize.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            /// Gather all the options from within the DavinciSyncOptionsForm
            DavinciSyncOptionsForm owner = ((Button)sender).Parent as DavinciSyncOptionsForm;
            this.connectionString = owner.ConnectionString;
            this.refreshInterval = owner.RefreshInterval;
            this.enableInventoryCues = owner.EnableInventoryCues;
            this.DeviceInfo = owner.DeviceInfo;

            if (!this.enableInventoryCues)
            {
                this.UpdateInventoryCues();
            }
        }

        /// <summary>
        /// Only a change from Open to Closed triggers recovery. Shutdown stops the timer and clears
        /// designations, then Initialize builds a fresh connection, subscribes to it and restarts
        /// the timer. Every state change, including this one, updates the status bar.
        /// </summary>
        public void OnStateChange(Object sender, StateChangeEventArgs e)
        {

            if (e.CurrentState == System.Data.ConnectionState.Closed && e.OriginalState == System.Data.ConnectionState.Open)
            {
                Shutdown();
                Initialize();

            }

            UpdateStatusBar();
        }

        #endregion

        #region Inventory Control
        private void UpdateInventoryCues()
        {
            if (DeviceSet.Current.Devices == null)
                return;
            int deviceCount = DeviceSet.Current.Devices.Count;
            if (deviceCount == 0)
                return;
        }

        /// <summary>
        /// Acts only when the given ID is present in the device set and is a push-to-take lock
        /// device. When inventory cues are enabled it passes the cue table for the board to
        /// EnableCues; otherwise it calls DisableCues.
        /// </summary>
        private void UpdateInventoryCues(int boardNumber, uint deviceID)
        {
            if (DeviceSet.Current.Devices == null)
                return;
            if (DeviceSet.Current.Devices.Count == 0 ||
                !DeviceSet.Current.Devices.ContainsKey(deviceID))
                return;
            PushToTakeLockDevice sCubby = DeviceSet.Current.Devices[deviceID] as PushToTakeLockDevice;
            if (sCubby == null)
                return;
            if (enableInventoryCues)
            {
                var table = GetInventoryCues(boardNumber);
                sCubby.EnableCues(table);
            }
            else
                sCubby.DisableCues();
        }


        private Hashtable GetInventoryCues(int boardNumber)
        {
            return null;
        }

        #endregion   
        #endregion
    }
}
