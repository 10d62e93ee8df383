/*
 * Simulates a bus device as a WinForms user control that takes command messages from a connector,
 * dispatches them by name to its own public methods through reflection, and replies through the
 * same connector. In normal mode the first two ASCII bytes of a message pick entries from a static
 * table. The static LegacyBootMode switches every instance to a one-byte code table for PIC16
 * flash programming. The control keeps a 256-byte memory image that read and write commands copy
 * in 32-byte blocks, and a DeviceFailureConditions object whose state can make queries fail and
 * shows or hides a failure button. Identity, memory, failures and connector properties round-trip
 * through ISerializable, and DeviceAttribute supplies the type, description and bus used to build
 * a control.
 */
using System;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace TordaNia
{
    /// <summary>
    /// Device control class
    /// </summary>
    [Serializable]
    public class DeviceControl : UserControl, IPyxiSimDevice, IDeviceCommandHandler, ISerializable
    {
        /// <summary>
        /// Size of the memory image; the 32-byte read and write commands need a start address of at
        /// most 224 to stay inside it.
        /// </summary>
        public const ushort MaxMemory = 256;

        /// <summary>
        /// Readonly, yet the deserialization constructor replaces it with the saved array, so after
        /// a restore its length is whatever was stored rather than MaxMemory.
        /// </summary>
        private readonly byte[] memory = new byte[MaxMemory];
        /// <summary>
        /// Set by the (uint, DeviceAttribute) constructor and by DCHStartLegacyFlashMode, and
        /// cleared by DCHReboot; DCHPic16WriteWord and DCHReboot use it as they find it.
        /// </summary>
        private Pic16Bootloader _pic16Bootloader = null;
        private DeviceBusType busType;
        private String description;
        private String designation;
        private uint deviceID;
        private ushort deviceType;
        /// <summary>
        /// Starts as a DummyConnector so replies always have a target before a real connector is
        /// assigned.
        /// </summary>
        private IDeviceConnector _Connector = new DummyConnector();
        protected DeviceFailureConditions failureConditions = new DeviceFailureConditions();

        private System.Windows.Forms.TextBox textBoxDeviceID;
        private System.Windows.Forms.Label labelDeviceID;
        private System.Windows.Forms.Label labelDescription;
        protected System.Windows.Forms.ContextMenu contextMenu;
        protected System.Windows.Forms.MenuItem menuItemForceOpen;
        private System.Windows.Forms.MenuItem menuItem1;
        protected System.Windows.Forms.MenuItem menuItemProperties;
        private System.Windows.Forms.Label labelDesignation;
        private System.Windows.Forms.Button buttonFailures;
        private System.Windows.Forms.ToolTip toolTipFailures;
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.MenuItem menuItemFailures;

        public ConnectorProperties ConnectorProperties { get; set; }
        /// <summary>
        /// Static, so it switches command decoding for every DeviceControl at once, not per device.
        /// </summary>
        public static bool LegacyBootMode { get; set; }

        public DeviceControl()
        {
            InitializeComponent();
            // Keeps the failure button in step with the failure state whenever the failure type
            // changes.
            failureConditions.Changed += new FailureConditionsChangedHandler( FailureConditionsChanged );
            this.BackColor = System.Drawing.SystemColors.Control;
            // Default properties; the deserialization constructor keeps these when the saved data
            // has no ConnectorProperties entry.
            ConnectorProperties = new ConnectorProperties( 0, 0 );
        }

        public bool IsCommunicating
        { 
            get 
            {
                ErrorCode ec;
                // ShouldFail can change state: when the inherited occurrence value is zero, a
                // matching failure is cleared, so reading this property may reset a one-shot
                // NotCommunicating failure.
                return !failureConditions.ShouldFail( DeviceFailureType.NotCommunicating, out ec );
            }
        }


        public string Designation
        {
            get { return designation; }
            // Also mirrors the value into the designation label.
            set { designation = value; labelDesignation.Text = designation; }
        }

        public virtual IDeviceConnector Connector
        {
            get { return _Connector; }
            // Moves the command subscription from the old connector to the new one; removing with
            // a fresh delegate works because delegates compare equal by target and method.
            set
            {
                if ( _Connector != null )
                    _Connector.CommandMessageReceived -= new EventHandler<DeviceCommandMessageReceivedEventArgs>( _Connector_CommandMessageReceived );

                _Connector = value;

                if ( _Connector != null )
                {
                    _Connector.CommandMessageReceived += new EventHandler<DeviceCommandMessageReceivedEventArgs>( _Connector_CommandMessageReceived );
                    // Pushes this control's current ConnectorProperties to the new connector;
                    // later changes to ConnectorProperties are not pushed until the connector is
                    // set again.
                    value.ConnectorProperties = ConnectorProperties;
                }
                else
                    _Connector = new DummyConnector();
            }
        }

        /// <summary>
        /// Constructor fo deserialization
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public DeviceControl( SerializationInfo info, StreamingContext context ):this()
        {
            // Keys here must match the names written by GetObjectData.
            DeviceID = (uint)info.GetValue( "DeviceID", typeof( uint ) );
            DeviceType = (ushort)info.GetValue( "DeviceType", typeof( ushort ) );
            Description = (string)info.GetValue( "Description", typeof( string ) );
            try
            {
                // When the saved data has no BusType entry, the bus type is recovered from the
                // LowSpeed flag instead; if that entry is missing too, the exception from the
                // catch block propagates.
                BusType = (DeviceBusType)info.GetValue( "BusType", typeof( DeviceBusType ) );
            }
            catch ( SerializationException )
            {
                //Recover low speed bus address from bool property.
                if ( (bool)info.GetValue( "LowSpeed", typeof( bool ) ) )
                    BusType = DeviceBusType.LowSpeedBus;
            }
            memory = (byte[])info.GetValue( "Memory", typeof( byte[] ) );
            // Passes the restored ID to SerialNumberManager.AllocateSerialNumber.
            SerialNumberManager.AllocateSerialNumber( DeviceID );
            // Replaces the failure object created by the field initializer, so the Changed
            // subscription made in the default constructor belongs to the discarded instance.
            failureConditions = (DeviceFailureConditions)info.GetValue( "Failures", typeof( DeviceFailureConditions ) );
            try
            {
                ConnectorProperties =
                    (ConnectorProperties) info.GetValue( "ConnectorProperties", typeof( ConnectorProperties ) );
            }
            catch (SerializationException )
            {
                //Kept for backwards compatibility.
            }
            // Syncs the failure button with the restored failure state directly, since the
            // restored object raises no Changed event here.
            FailureConditionsChanged( null );
        }

        public uint DeviceID
        {
            get { return deviceID; }
            set
            {
                deviceID = value;
                // Shown in the read-only text box as a decimal string.
                this.textBoxDeviceID.Text = Convert.ToString( deviceID );
            }
        }

        public ushort DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }

        public String Description
        {
            get { return description; }
            set { description = value; this.labelDescription.Text = description; }
        }

        public DeviceBusType BusType
        {
            get { return busType; }
            set
            {
                busType = value;
                // Only the low-speed bus changes the description color; setting any other bus type
                // leaves the current color as it is.
                if ( busType == DeviceBusType.LowSpeedBus)
                  this.labelDescription.ForeColor = System.Drawing.Color.SteelBlue;
            }
        }


        /// <summary>
        /// Virtual so a derived device can publish its own two-letter command table in place of the
        /// shared one.
        /// </summary>
        public virtual DeviceCommandDispatchEntry[] DispatchEntries { get { return commandDispatchEntries; } }

        public DeviceControl( uint DeviceID, DeviceAttribute attr ) : this()
        {
            this.DeviceID   = DeviceID;
            DeviceType      = attr.DeviceType;
            Description     = attr.Description;
            BusType         = attr.BusType;
            // Built on the connector held at construction time, which is the DummyConnector unless
            // a derived type changed it earlier.
            _pic16Bootloader = new Pic16Bootloader( _Connector );
        }

        public virtual LegacyDeviceCommandDispatchEntry[] LegacyDeviceDispatchEntries
        {
            get { return legacyCommandDispatchEntries; }
        }

        /// <summary>
        /// Writes the same keys the deserialization constructor reads, including the whole memory
        /// array and the failure object.
        /// </summary>
        public virtual void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            info.AddValue( "DeviceID", deviceID );
            info.AddValue( "DeviceType", deviceType );
            info.AddValue( "Description", description );
            info.AddValue( "BusType", busType );
            info.AddValue( "Memory", memory );
            info.AddValue( "Failures", failureConditions );
            info.AddValue( "ConnectorProperties", ConnectorProperties );
        }

        public void DCHStartLegacyFlashMode( byte[] commandMessage )
        {
            // Recreates the bootloader on the connector current at this moment, so flashing uses
            // whatever connector was assigned after construction.
            _pic16Bootloader = new Pic16Bootloader( Connector );
            _pic16Bootloader.LegacyFlashCommand( commandMessage );
        }

        public void DCHPic16WriteWord( byte[] commandMessage )
        {
            // Relies on a bootloader from the (uint, DeviceAttribute) constructor or
            // DCHStartLegacyFlashMode; after DCHReboot or a deserialization restore it is null,
            // and the resulting exception is logged by the dispatcher.
            _pic16Bootloader.Pic16WriteWord( commandMessage );
        }

        public void DCHReboot( byte[] commandMessage )
        {
            // Replies Success before delegating the reboot, and then drops the bootloader so a
            // later flash session starts fresh.
            Connector.SendCommandReply( ErrorCode.Success );

            _pic16Bootloader.DCHReboot( commandMessage );
            _pic16Bootloader = null;
        }

        public virtual void OnDelete() { }

        public void FailureConditionsChanged( FailureConditions sender )
        {
            // Visible exactly when some failure is active; clicking it clears the failure, which
            // hides it again through this handler.
            buttonFailures.Visible = failureConditions.FailureType != DeviceFailureType.None;
        }

        public virtual void CloseAll() { }

        public virtual bool CanPaste() { return false; }

        public virtual void OnPaste() { }

        public virtual bool CanScan() { return false; }

        public virtual void OnScan() { }

        /// <summary>
        /// Connector events may arrive off the UI thread; handlers touch controls, so the call is
        /// marshalled with a synchronous Invoke and the connector thread waits for the handler to
        /// finish.
        /// </summary>
        private void _Connector_CommandMessageReceived( object sender, DeviceCommandMessageReceivedEventArgs e )
        {
            if ( InvokeRequired )
            {
                Invoke( new Action<byte[]>( InvokeDeviceCommandHandler ), new[] { e.CommandMessage } );
            }
            else
                InvokeDeviceCommandHandler( e.CommandMessage );
        }

        /// <summary>
        /// Each handler receives the whole raw message, including the command bytes, and reads its
        /// own fields from fixed offsets.
        /// </summary>
        public void InvokeDeviceCommandHandler( byte[] commandMessage )
        {
            if ( LegacyBootMode == false )
            {
                var dispatchEntries = DispatchEntries;

                string asciiCommand = null;

                // Messages shorter than two bytes leave the command null, so nothing matches and
                // InvalidCommand is sent.
                if ( commandMessage.Length >= 2 )
                    asciiCommand = Encoding.ASCII.GetString( commandMessage, 0, 2 );

                var entryFound = false;

                // The loop does not stop at the first match: every entry with the same code whose
                // method exists is invoked, so a code listed twice, such as "BL", runs both
                // handlers that exist.
                foreach ( var e in dispatchEntries )
                {
                    // Entries whose handler method is not defined on the runtime type are skipped;
                    // if none remain for the code, InvalidCommand is sent below.
                    if ( e.command == asciiCommand && GetType().GetMethod( e.handlerMethod ) != null )
                    {
                        entryFound = true;

                        try
                        {
                            GetType().InvokeMember( e.handlerMethod,
                                                    System.Reflection.BindingFlags.InvokeMethod |
                                                    System.Reflection.BindingFlags.Instance |
                                                    System.Reflection.BindingFlags.Public, null, this, new object[] { commandMessage } );
                        }
                        catch ( MissingMethodException )
                        {
                            this._Connector.SendCommandReply( ErrorCode.InvalidCommand );
                        }
                        catch ( System.Reflection.TargetInvocationException te )
                        {
                            // Exceptions thrown inside a handler are written to the flight
                            // recorder and no reply is sent from here, so the host sees no answer
                            // for that command.
                            DeviceSet.Current.FlightRecorder.WriteLine( te.InnerException.ToString() );
                        }
                    }
                }

                if ( !entryFound )
                    this._Connector.SendCommandReply( ErrorCode.InvalidCommand );
            }
            else
            {
                // Legacy mode decodes only the first byte as a command code; an empty message
                // throws here, and unknown codes or missing handlers produce no reply at all.
                var cmd = (LegacyFlashCommandCodes)commandMessage[0];

                foreach ( var e in LegacyDeviceDispatchEntries )
                {
                    if ( e.Command == cmd )
                    {
                        try
                        {
                            GetType().InvokeMember( e.HandlerMethod,
                                                    System.Reflection.BindingFlags.InvokeMethod |
                                                    System.Reflection.BindingFlags.Instance |
                                                    System.Reflection.BindingFlags.Public, null, this, new object[] { commandMessage } );
                        }
                        catch ( MissingMethodException )
                        {
                        }
                        catch ( System.Reflection.TargetInvocationException te )
                        {
                            DeviceSet.Current.FlightRecorder.WriteLine( te.InnerException.ToString() );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Maps one-byte legacy flash codes to handler names; as in the normal table, every entry
        /// matching a code is invoked.
        /// </summary>
        private static readonly LegacyDeviceCommandDispatchEntry[] legacyCommandDispatchEntries =
            {
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.DCHPic16WriteWord, "DCHPic16WriteWord" ),
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.DCHPic16ReadWord, "DCHPic16ReadWord" ),
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.DCHReboot, "DCHReboot" ),
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.Pic16QueryDevice, "Pic16QueryDevice" ),
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.Pic18QueryDevice, "Pic18QueryDevice" ),
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.Pic18WriteFirst32, "Pic18WriteFirst32" ),
                new LegacyDeviceCommandDispatchEntry( LegacyFlashCommandCodes.Pic18WriteFirst32, "Pic18WriteSecond32" )
            };

        /// <summary>
        /// Maps two-letter ASCII command codes to public handler method names on this class or a
        /// derived one; names without a matching method are ignored at dispatch time.
        /// </summary>
        private static readonly DeviceCommandDispatchEntry[] commandDispatchEntries =
            {
                new DeviceCommandDispatchEntry("FL","DCHStartLegacyFlashMode"),
                new DeviceCommandDispatchEntry("RB","DCHReboot"),
                new DeviceCommandDispatchEntry("BL","DCHStartModuleControllerBootloader"),
                new DeviceCommandDispatchEntry("WC","DCHModuleControllerBootloaderWritePageChunk"),
                new DeviceCommandDispatchEntry("FP","DCHModuleControllerBootloaderFlashPage"),
                new DeviceCommandDispatchEntry("FB","DCHModuleControllerBootloaderFinalize"),
                new DeviceCommandDispatchEntry("ZM","DCHStartCubieIIBootloader"),
                new DeviceCommandDispatchEntry("ZE","DCHCubieIIEraseBlock"),
                new DeviceCommandDispatchEntry("ZW","DCHCubieIIWriteBlock"),
                new DeviceCommandDispatchEntry("ZF","DCHCubieIIFinalize"),
                new DeviceCommandDispatchEntry("ZZ","DCHCubieIIReset"),
                new DeviceCommandDispatchEntry("VN","DCHGetVersionInfo"),
                new DeviceCommandDispatchEntry("PD","DCHPopDevice"),
                new DeviceCommandDispatchEntry("DU","DCHUnlockDevice"),
                new DeviceCommandDispatchEntry("DL","DCHLockDevice"),
                new DeviceCommandDispatchEntry("ST","DCHGetStatus"),
                new DeviceCommandDispatchEntry("OD","DCHOpenDoor"),
                new DeviceCommandDispatchEntry("DT", "DCHSetDrawerTarget"),
                new DeviceCommandDispatchEntry("QS","DCHGetAllCubieStatus"),
                new DeviceCommandDispatchEntry("QI","DCHGetCubieInfo"),
                new DeviceCommandDispatchEntry("PL","DCHPopCubieLid"),
                new DeviceCommandDispatchEntry("UL","DCHPopCubieLid"),
                new DeviceCommandDispatchEntry("PQ","DCHPopCubie"),
                new DeviceCommandDispatchEntry("PU","DCHPopCubieUnconditional"),
                new DeviceCommandDispatchEntry("BR","DCHReadMemory"),
                new DeviceCommandDispatchEntry("BW","DCHWriteMemory"),
                new DeviceCommandDispatchEntry("CW","DCHConfigWrite"),
                new DeviceCommandDispatchEntry("CR","DCHConfigRead"),
                new DeviceCommandDispatchEntry("CO","DCHControl"),
                new DeviceCommandDispatchEntry("GP", "DCHGotoPocket"),
                new DeviceCommandDispatchEntry("DI","DCHDiagnostics"),
                new DeviceCommandDispatchEntry("SE","DCHSystemEnunciators"),
                new DeviceCommandDispatchEntry("C1","DCHCalibrateStep1"),
                new DeviceCommandDispatchEntry("C2","DCHCalibrateStep2"),
                new DeviceCommandDispatchEntry("LA","DCHLatchActive"),
                new DeviceCommandDispatchEntry("LE","DCHLatchEnable"),
                new DeviceCommandDispatchEntry("LC","DCHLEDControl"),
                new DeviceCommandDispatchEntry("LS","DCHLEDSet"),
                new DeviceCommandDispatchEntry("SL","DCHSetLED"),
                new DeviceCommandDispatchEntry("BC","DCHButtonControl"),
                new DeviceCommandDispatchEntry("BS","DCHButtonStatus"),
                new DeviceCommandDispatchEntry("RC","DCHRequestTagCheck"),
                new DeviceCommandDispatchEntry("RT","DCHReturnTag"),
                new DeviceCommandDispatchEntry("RS","DCHReadSystemInfo"),
                new DeviceCommandDispatchEntry("LD","DCHLockDoor"),
                new DeviceCommandDispatchEntry("PS","DCHPocketStatus"),
                new DeviceCommandDispatchEntry("PA","DCHAllPocketStatus"),
                new DeviceCommandDispatchEntry("L0","DCHPresetLights0"),
                new DeviceCommandDispatchEntry("L1","DCHPresetLights1"),
                new DeviceCommandDispatchEntry("L2","DCHPresetLights2"),
                new DeviceCommandDispatchEntry("L3","DCHSetLights"),
                new DeviceCommandDispatchEntry("OC","DCHOpenCabinet"),
                new DeviceCommandDispatchEntry("BU","DCHBinUnlock"),
                new DeviceCommandDispatchEntry("BL","DCHBinLock"),
                new DeviceCommandDispatchEntry("GC","DCHGetConfiguration"),
                new DeviceCommandDispatchEntry("MT","DCHMuscleWireTiming"),
                new DeviceCommandDispatchEntry("RH","DCHReleaseHooks"),
                new DeviceCommandDispatchEntry("RA","DCHReadTemperatureAverage"),
                new DeviceCommandDispatchEntry("SA","DCHSetTemperatureAveragePeriod"),
                new DeviceCommandDispatchEntry("AS","DCHReadAlarmSummary"),
                new DeviceCommandDispatchEntry("DC","DCHGetDoorConfiguration"),
                new DeviceCommandDispatchEntry("CF","DCHSetConfiguration"),
                new DeviceCommandDispatchEntry("FR","DCHFileSystemRead"),
                new DeviceCommandDispatchEntry("FW","DCHFileSystemWrite"),
                new DeviceCommandDispatchEntry("FF","DCHFileSystemFormat"),
                new DeviceCommandDispatchEntry("FI","DCHFileSystemGetInfo"),
                new DeviceCommandDispatchEntry("FD","DCHFileSystemDelete"),
                new DeviceCommandDispatchEntry("DR","DCHDeviceReset")
            };

        public virtual void DCHGetVersionInfo( byte[] commandMessage )
        {
            // Replies with the device type followed by two fixed 16-bit words.
            Connector.SendCommandReply( ErrorCode.Success, new object[] { deviceType, (ushort)0xAAAA, (ushort)0xAAAA } );
        }

        public virtual void DCHReadMemory( byte[] commandMessage )
        {
            // The block address comes from message bytes 3 and 4, read by BitConverter and passed
            // through Utils.Swap; for example an address of 0x00E0 copies bytes 224 to 255 of the
            // memory image.
            var adr = Utils.Swap( BitConverter.ToUInt16( commandMessage, 3 ) );
            var reply = new byte[0x20];
            // An address above 224 makes Array.Copy run past the 256-byte image and throw, which
            // the dispatcher logs without sending a reply.
            Array.Copy( memory, adr, reply, 0, 0x20 );
            Connector.SendCommandReply( ErrorCode.Success, new object[] { reply } );
        }

        public virtual void DCHWriteMemory( byte[] commandMessage )
        {
            var adr = Utils.Swap( BitConverter.ToUInt16( commandMessage, 3 ) );
            // Copies 32 data bytes starting at message offset 5, so the message must be at least
            // 37 bytes long and the address at most 224.
            Array.Copy( commandMessage, 5, memory, adr, 0x20 );
            Connector.SendCommandReply( ErrorCode.Success );
        }

        /// <summary>
        /// The field: target keeps the event's backing delegate out of serialization, so
        /// subscribers are not saved with the device.
        /// </summary>
        [field:NonSerialized]
        public event DeviceEventHandler StatusChange;

        protected void OnStatusChange()
        {
            if( StatusChange != null )
                StatusChange( this, EventArgs.Empty );
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        protected virtual void ForceOpen() { }
        

        private void menuItemForceOpen_Click( object sender, EventArgs e )
        {
            // Derived controls override ForceOpen; the base version does nothing.
            ForceOpen();
        }

        protected override void OnMouseUp( MouseEventArgs e )
        {
            if ( e.Button == MouseButtons.Right )
                contextMenu.Show( this, new System.Drawing.Point( e.X, e.Y ) );
        }

        private void menuItemProperties_Click( object sender, EventArgs e )
        {
            // Opens a non-modal window on the live memory array rather than a copy made here.
            var mp = new MemoryProperties(memory);
            mp.Show();
        }

        private void contextMenu_Popup( object sender, EventArgs e )
        {
            // Runs every time the menu opens, so the Properties item stays hidden and disabled
            // even though it has a click handler.
            menuItemProperties.Enabled = menuItemProperties.Visible = false;
        }

        private void menuItemFailures_Click( object sender, EventArgs e )
        {
            // Modal editor on the same failure object, so changes apply to this device at once and
            // fire Changed.
            new FailuresForm( failureConditions ).ShowDialog();
        }

        private void buttonFailures_Click( object sender, EventArgs e )
        {
            // Clearing the failure raises Changed, which hides this button.
            failureConditions.FailureType = DeviceFailureType.None;
        }

        #region Component Designer generated code
        /// <summary>
        /// Designer-built layout at fixed pixel positions; the failure button starts hidden and the
        /// context menu items are ordered by their Index values 0 to 3.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager( typeof( DeviceControl ) );
            this.labelDeviceID = new System.Windows.Forms.Label();
            this.textBoxDeviceID = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.contextMenu = new System.Windows.Forms.ContextMenu();
            this.menuItemForceOpen = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItemProperties = new System.Windows.Forms.MenuItem();
            this.menuItemFailures = new System.Windows.Forms.MenuItem();
            this.labelDesignation = new System.Windows.Forms.Label();
            this.buttonFailures = new System.Windows.Forms.Button();
            this.toolTipFailures = new System.Windows.Forms.ToolTip( this.components );
            this.SuspendLayout();
            // 
            // labelDeviceID
            // 
            this.labelDeviceID.Font = new System.Drawing.Font( "Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelDeviceID.Location = new System.Drawing.Point( 8, 40 );
            this.labelDeviceID.Name = "labelDeviceID";
            this.labelDeviceID.Size = new System.Drawing.Size( 56, 24 );
            this.labelDeviceID.TabIndex = 0;
            this.labelDeviceID.Text = "Device ID:";
            this.labelDeviceID.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxDeviceID
            // 
            this.textBoxDeviceID.Cursor = System.Windows.Forms.Cursors.No;
            this.textBoxDeviceID.Location = new System.Drawing.Point( 64, 40 );
            this.textBoxDeviceID.Name = "textBoxDeviceID";
            this.textBoxDeviceID.ReadOnly = true;
            this.textBoxDeviceID.Size = new System.Drawing.Size( 88, 22 );
            this.textBoxDeviceID.TabIndex = 1;
            this.textBoxDeviceID.TabStop = false;
            this.textBoxDeviceID.Text = "0";
            // 
            // labelDescription
            // 
            this.labelDescription.Font = new System.Drawing.Font( "Arial Black", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelDescription.ForeColor = System.Drawing.Color.FromArgb( ( (int)( ( (byte)( 128 ) ) ) ), ( (int)( ( (byte)( 64 ) ) ) ), ( (int)( ( (byte)( 64 ) ) ) ) );
            this.labelDescription.Location = new System.Drawing.Point( 8, 8 );
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size( 376, 24 );
            this.labelDescription.TabIndex = 2;
            this.labelDescription.Text = "PyxiBus Device";
            // 
            // contextMenu
            // 
            this.contextMenu.MenuItems.AddRange( new System.Windows.Forms.MenuItem[] {
            this.menuItemForceOpen,
            this.menuItem1,
            this.menuItemProperties,
            this.menuItemFailures} );
            this.contextMenu.Popup += new System.EventHandler( this.contextMenu_Popup );
            // 
            // menuItemForceOpen
            // 
            this.menuItemForceOpen.Index = 0;
            this.menuItemForceOpen.Text = "Force Open";
            this.menuItemForceOpen.Click += new System.EventHandler( this.menuItemForceOpen_Click );
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 1;
            this.menuItem1.Text = "-";
            // 
            // menuItemProperties
            // 
            this.menuItemProperties.Index = 2;
            this.menuItemProperties.Text = "Properties";
            this.menuItemProperties.Click += new System.EventHandler( this.menuItemProperties_Click );
            // 
            // menuItemFailures
            // 
            this.menuItemFailures.Index = 3;
            this.menuItemFailures.Text = "Failures";
            this.menuItemFailures.Click += new System.EventHandler( this.menuItemFailures_Click );
            // 
            // labelDesignation
            // 
            this.labelDesignation.Font = new System.Drawing.Font( "Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.labelDesignation.Location = new System.Drawing.Point( 168, 40 );
            this.labelDesignation.Name = "labelDesignation";
            this.labelDesignation.Size = new System.Drawing.Size( 160, 23 );
            this.labelDesignation.TabIndex = 3;
            // 
            // buttonFailures
            // 
            this.buttonFailures.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonFailures.Image = ( (System.Drawing.Image)( resources.GetObject( "buttonFailures.Image" ) ) );
            this.buttonFailures.Location = new System.Drawing.Point( 392, 8 );
            this.buttonFailures.Name = "buttonFailures";
            this.buttonFailures.Size = new System.Drawing.Size( 25, 25 );
            this.buttonFailures.TabIndex = 4;
            this.toolTipFailures.SetToolTip( this.buttonFailures, "This device is failed, Click to clear" );
            this.buttonFailures.Visible = false;
            this.buttonFailures.Click += new System.EventHandler( this.buttonFailures_Click );
            // 
            // toolTipFailures
            // 
            this.toolTipFailures.AutomaticDelay = 250;
            // 
            // DeviceControl
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add( this.buttonFailures );
            this.Controls.Add( this.labelDesignation );
            this.Controls.Add( this.labelDescription );
            this.Controls.Add( this.textBoxDeviceID );
            this.Controls.Add( this.labelDeviceID );
            this.Font = new System.Drawing.Font( "Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ( (byte)( 0 ) ) );
            this.Name = "DeviceControl";
            this.Size = new System.Drawing.Size( 918, 517 );
            this.ResumeLayout( false );
            this.PerformLayout();
        }
        #endregion
    }

    /// <summary>
    /// Device failure conditions descendent from the abstract base FailureConditions.
    /// </summary>
    [Serializable]
    public class DeviceFailureConditions : FailureConditions
    {
        /// <summary>
        /// Holds the active failure; None means the device behaves normally.
        /// </summary>
        private DeviceFailureType failureType;

        public DeviceFailureConditions()
        {
        }

        #region FailureConditions
        public DeviceFailureType FailureType
        {
            get { return failureType; }
            set
            {
                var oldType = failureType;
                failureType = value;
                // Changed fires only on a real change, so assigning the current value again does
                // not notify listeners.
                if ( oldType != failureType )
                    OnChanged();
            }
        }

        /// <summary>
        /// Return an array of possible failures and the current index of the failure.
        /// </summary>
        /// <returns></returns>
        public override String[] GetFailureNames( out int cur )
        {
            var failures = Enum.GetNames( typeof( DeviceFailureType ) );
            // The current index is found by name, so it lines up with the returned array that the
            // failure editor lists.
            cur = Array.IndexOf( failures, failureType.ToString() );
            return failures;
        }

        public override void SetFailureType( string type )
        {
            // Enum.Parse matches by name and throws ArgumentException for a name that is not a
            // DeviceFailureType.
            FailureType = (DeviceFailureType)Enum.Parse( typeof( DeviceFailureType ), type );
        }
        #endregion /* FailureConditions */

        /// <summary>
        /// Returns true when the active failure applies to the queried type; a NotCommunicating
        /// failure applies to every type, while any other failure applies only to a query for that
        /// same type.
        /// </summary>
        public bool ShouldFail( DeviceFailureType type, out ErrorCode errorCode )
        {
            var fail = false;
            errorCode = ErrorCode.Success;

            // With no active failure, the result is false with Success as the error code.
            if ( failureType == DeviceFailureType.None )
                return fail;

            if(( failureType == DeviceFailureType.NotCommunicating ) || (failureType == type ))
            {
                errorCode = GetErrorCode();

                fail = true;

                // When the inherited occurrence value is zero the failure clears itself after
                // firing once, which also raises Changed through the FailureType setter.
                if ( occurrence == 0)
                    FailureType = DeviceFailureType.None;
            }
            return fail;
        }
        public ErrorCode GetErrorCode()
        {
            // Every induced failure reports Timeout, whatever its type.
            return ErrorCode.Timeout;
        }
    }

    /// <summary>
    /// Defines attributes that are applied to a class in order to annotate the class with device information.
    /// </summary>
    [AttributeUsage( AttributeTargets.Class, AllowMultiple = true )]
    [Serializable]
    public class DeviceAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one class carry several of these, one per device type it simulates;
        /// the bus defaults to PyxiBus when not given.
        /// </summary>
        public DeviceAttribute( DeviceDomainFlags DomainFlags, ushort DeviceType, string Description, DeviceBusType busType = DeviceBusType.PyxiBus )
        {
            this.DomainFlags    = DomainFlags;
            this.DeviceType     = DeviceType;
            this.Description    = Description;
            BusType             = busType;
        }

        /// <summary>
        /// Device type ( 16 bit value )
        /// </summary>
        public readonly UInt16 DeviceType;
        /// <summary>
        /// Device description
        /// </summary>
        public readonly String Description;
        /// <summary>
        /// Device domains
        /// </summary>
        public readonly DeviceDomainFlags DomainFlags;

        /// <summary>
        /// Copied into DeviceControl.BusType by the attribute-based constructor.
        /// </summary>
        public readonly DeviceBusType BusType;
    }
}
