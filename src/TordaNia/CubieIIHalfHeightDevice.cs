/*
 * Answers bus command messages for a two-drawer module from a WinForms control that holds two
 * drawer controls. Each DCH handler reads its fields from a raw command message. Drawer-level
 * commands take the drawer number from byte 2 and pass the whole message on to that drawer's
 * control. Status and configuration queries are answered here, by building replies from each
 * drawer's grid state at module, drawer, row or pocket level. The two bootloaders are created by
 * their start commands, and later bootloader commands are refused until that has happened.
 * Serialization saves both drawer controls and puts them back in place when the object is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;

using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.Shared;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.CubieII;

namespace TordaNia
{
    /// <summary>
    /// The hex constants 0x41 and 0x44 compared against DeviceType further down equal the two type
    /// numbers registered here, 65 and 68.
    /// </summary>
    [ DeviceAttribute ( DeviceDomainFlags.Davinci, ( ushort ) 65, "Half Height Cubie II Module", DeviceBusType.PyxiBus )]
    [ DeviceAttribute ( DeviceDomainFlags.Davinci, ( ushort ) 68, "Mini Half Height Cubie II Module", DeviceBusType.PyxiBus )]
    [Serializable]
    public class CubieIIHalfHeightDevice : DeviceControl, ICubieIIBootloader, ICubieIIDevice, ICubieDevice
    {
        /// <summary>
        /// Width of a drawer row in pockets, used as the stride into the flat per-drawer status
        /// array (index = pocket + (row - 1) * 6, so row 2 pocket 3 is index 8) and as the bit
        /// count of the row bitmasks, which fit in one byte because 6 is at most 8.
        /// </summary>
        private static byte NumPocketsPerRow = 6;

        /// <summary>
        /// Stays null until DCHStartModuleControllerBootloader runs. Every later module-controller
        /// bootloader command checks it first, and each start command replaces the previous
        /// instance.
        /// </summary>
        ModuleControllerBootLoader _moduleControllerBootLoader;
        /// <summary>
        /// Same lifecycle as the module-controller loader, but set by DCHStartCubieIIBootloader and
        /// checked by the CubieII erase, write, finalize and reset handlers.
        /// </summary>
        CubieIIBootloader _cubieIIBootloader;

        readonly ushort MaxReadFileSegmentByteCount = 110;

        /// <summary>
        /// Builds only the designer controls, so the drawer DeviceIDs come from the resource file
        /// and no drawer events are subscribed.
        /// </summary>
        public CubieIIHalfHeightDevice ( )
        {
            CommonInit ( );
        }

        /// <summary>
        /// After the designer setup, gives each drawer its own serial number from
        /// SerialNumberManager within 0..UInt40.MaxValue. It also links each drawer to this
        /// device's ID and type and subscribes to its serial-number and status events.
        /// </summary>
        public CubieIIHalfHeightDevice ( uint DeviceID, DeviceAttribute attr )
            : base ( DeviceID, attr )
        {
            CommonInit ( );
            cubieIIHalfHeightDrawerControl1.DeviceID = SerialNumberManager.GetNextAvailableSerialNumber ( 0, UInt40.MaxValue, true );
            cubieIIHalfHeightDrawerControl1.ParentDeviceID = DeviceID;
            cubieIIHalfHeightDrawerControl1.ParentDeviceType = attr.DeviceType;

            cubieIIHalfHeightDrawerControl2.DeviceID = SerialNumberManager.GetNextAvailableSerialNumber ( 0, UInt40.MaxValue, true );
            cubieIIHalfHeightDrawerControl2.ParentDeviceID = DeviceID;
            cubieIIHalfHeightDrawerControl2.ParentDeviceType = attr.DeviceType;

            // Both drawers share one handler, which re-stamps the parent ID on both whenever
            // either one reports a change.
            cubieIIHalfHeightDrawerControl1.SerialNumbersChanged += new EventHandler<SerialNumbersChangedEventArgs> ( SerialNumbersChangedHandler );
            cubieIIHalfHeightDrawerControl2.SerialNumbersChanged += new EventHandler<SerialNumbersChangedEventArgs> ( SerialNumbersChangedHandler );

            // Status changes from either drawer are raised again as this module's own status
            // change.
            cubieIIHalfHeightDrawerControl1.StatusChange += new System.EventHandler ( DrawerStatusChange );
            cubieIIHalfHeightDrawerControl2.StatusChange += new System.EventHandler ( DrawerStatusChange );
        }

        /// <summary>
        /// Ignores which drawer raised the event, so module-level listeners see one combined
        /// notification.
        /// </summary>
        public void DrawerStatusChange ( object sender , System.EventArgs args )
        {
            OnStatusChange ( );
        }

        /// <summary>
        /// CommonInit first builds fresh designer drawers. The serialized drawers then take their
        /// place in the Controls collection and fields, after receiving the designer layout through
        /// CopyControlProperties. Event subscriptions are made again here, in the same way as in
        /// the main constructor.
        /// </summary>
        public CubieIIHalfHeightDevice ( SerializationInfo info , StreamingContext context )
            : base ( info , context )
        {
            this.CommonInit ( );

            // Remove the drawer controls so we can copy the serialized values for the user control. 
            // The deserialization doesn't do this for us.
            this.Controls.RemoveByKey ( cubieIIHalfHeightDrawerControl1.Name );
            this.Controls.RemoveByKey ( cubieIIHalfHeightDrawerControl2.Name );

            // The keys "Drawer1" and "Drawer2" must match the ones written in GetObjectData.
            CubieIIHalfHeightDrawerControl drawer1 = ( CubieIIHalfHeightDrawerControl ) info.GetValue ( "Drawer1" , typeof ( CubieIIHalfHeightDrawerControl ) );
            CubieIIHalfHeightDrawerControl drawer2 = ( CubieIIHalfHeightDrawerControl ) info.GetValue ( "Drawer2" , typeof ( CubieIIHalfHeightDrawerControl ) );

            // The fresh controls are the source and the deserialized ones the destination, so
            // layout and DrawerNumber come from the designer while each drawer's other stored
            // state is kept. This has to run before the fields are reassigned, or the designer
            // values would be lost.
            CopyControlProperties ( cubieIIHalfHeightDrawerControl1 , drawer1 );
            CopyControlProperties ( cubieIIHalfHeightDrawerControl2 , drawer2 );
            cubieIIHalfHeightDrawerControl1 = drawer1;
            cubieIIHalfHeightDrawerControl2 = drawer2;

            // Add the drawers back to the form
            this.Controls.Add ( cubieIIHalfHeightDrawerControl1 );
            this.Controls.Add ( cubieIIHalfHeightDrawerControl2 );

            // DeviceID here is the value restored by the base deserialization constructor.
            cubieIIHalfHeightDrawerControl1.ParentDeviceID = DeviceID;
            cubieIIHalfHeightDrawerControl2.ParentDeviceID = DeviceID;

            cubieIIHalfHeightDrawerControl1.SerialNumbersChanged += new EventHandler<SerialNumbersChangedEventArgs> ( SerialNumbersChangedHandler );
            cubieIIHalfHeightDrawerControl2.SerialNumbersChanged += new EventHandler<SerialNumbersChangedEventArgs> ( SerialNumbersChangedHandler );

            cubieIIHalfHeightDrawerControl1.StatusChange += new System.EventHandler ( DrawerStatusChange );
            cubieIIHalfHeightDrawerControl2.StatusChange += new System.EventHandler ( DrawerStatusChange );
        }

        /// <summary>
        /// Re-stamps both drawers, whatever the sender, so each drawer's parent always follows this
        /// module's current DeviceID.
        /// </summary>
        private void SerialNumbersChangedHandler(object sender, SerialNumbersChangedEventArgs e)
        {
            cubieIIHalfHeightDrawerControl1.ParentDeviceID = DeviceID;
            cubieIIHalfHeightDrawerControl2.ParentDeviceID = DeviceID;
        }

        /// <summary>
        /// Copies only appearance, naming, position and DrawerNumber. DeviceID, ParentDeviceID and
        /// Connector are not touched, so the destination keeps its own.
        /// </summary>
        private void CopyControlProperties ( CubieIIHalfHeightDrawerControl source , CubieIIHalfHeightDrawerControl dest )
        {
            dest.BackColor = source.BackColor;
            dest.BorderStyle = source.BorderStyle;
            dest.Description = source.Description;
            dest.Designation = source.Designation;
            dest.DrawerNumber = source.DrawerNumber;
            dest.Font = source.Font;
            dest.Location = source.Location;
            dest.Name = source.Name;
            dest.Size = source.Size;
            dest.TabIndex = source.TabIndex;
        }

        /// <summary>
        /// Writes the base state first, then both drawer controls under the keys the
        /// deserialization constructor reads back.
        /// </summary>
        public override void GetObjectData ( SerializationInfo info , StreamingContext context )
        {
            base.GetObjectData ( info , context );
            info.AddValue ( "Drawer1" , cubieIIHalfHeightDrawerControl1 );
            info.AddValue ( "Drawer2" , cubieIIHalfHeightDrawerControl2 );
        }

        /// <summary>
        /// Shared by all three constructors, so the drawer fields exist before anything else
        /// touches them.
        /// </summary>
        private void CommonInit ( )
        {
            this.InitializeComponent ( );
        }

        /// <summary>
        /// Maps the 1-based drawer numbers 1 and 2 to their controls. Any other value, including 0,
        /// throws. The command handlers pass byte 2 of the message unchecked, so a bad drawer byte
        /// ends the handler with this exception and no reply is sent.
        /// </summary>
        private CubieIIHalfHeightDrawerControl GetDrawerControl ( int drawerNumber )
        {
            if ( drawerNumber == 1 )
                return cubieIIHalfHeightDrawerControl1;
            else if ( drawerNumber == 2 )
                return cubieIIHalfHeightDrawerControl2;
            else
                throw new ArgumentOutOfRangeException ( "The drawerNumber argument is out of range" );
        }

        /// <summary>
        /// Validates the drawer number through GetDrawerControl and hands the ID to that drawer.
        /// </summary>
        public void SetDrawerDeviceID ( int drawer1 , UInt40 deviceID )
        {
            GetDrawerControl ( drawer1 ).SetDrawerDeviceID ( deviceID );
        }

        /// <summary>
        /// Row positions are interpreted by the drawer control; only the drawer number is checked
        /// here.
        /// </summary>
        public  void SetRowDeviceID ( int drawer1 , int position1 , UInt40 deviceID )
        {
            GetDrawerControl ( drawer1 ).SetRowDeviceID ( position1 , deviceID );
        }

        /// <summary>
        /// Places the cubie in the chosen drawer at the given position; the drawer control handles
        /// the position.
        /// </summary>
        public void AddCubie ( int drawer1 , Cubie cubie , int position1 )
        {
            GetDrawerControl ( drawer1 ).AddCubie ( cubie , position1 );
        }

        /// <summary>
        /// The base handler is not called, so mouse-up on the enclosure does nothing.
        /// </summary>
        protected override void OnMouseUp ( MouseEventArgs e )
        {
            // Do not allow the enclosure to be dragged, as this will trigger the addition of new hardware. 
        }

        /// <summary>
        /// Closes both drawers; the base CloseAll is not called.
        /// </summary>
        public override void CloseAll ( )
        {
            this.cubieIIHalfHeightDrawerControl1.CloseAll ( );
            this.cubieIIHalfHeightDrawerControl2.CloseAll ( );
        }

        /// <summary>
        /// Hidden from the designer property grid. Setting it also pushes the same connector to
        /// both drawers, so drawer-level handlers reply on the channel that carried the command.
        /// </summary>
        [Browsable ( false )]
        public override IDeviceConnector Connector
        {
            get { return base.Connector; }
            set
            {
                base.Connector = value;
                this.cubieIIHalfHeightDrawerControl1.Connector = value;
                this.cubieIIHalfHeightDrawerControl2.Connector = value;
            }
        }

        /// <summary>
        /// The message content is not used. Each call creates a new loader bound to the current
        /// DeviceID and Connector and puts it into bootloader mode, replacing any loader already in
        /// progress.
        /// </summary>
        public void DCHStartModuleControllerBootloader ( byte[] commandMessage )
        {
            _moduleControllerBootLoader = new ModuleControllerBootLoader ( DeviceID , Connector );
            _moduleControllerBootLoader.StartBootLoaderMode ( );
        }

        /// <summary>
        /// Page chunks are only accepted after a start command. Without one the reply is
        /// InvalidCommand.
        /// </summary>
        public void DCHModuleControllerBootloaderWritePageChunk ( byte[] commandMessage )
        {
            if ( _moduleControllerBootLoader != null )
            {
                _moduleControllerBootLoader.WritePageChunkCommand ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        /// <summary>
        /// Same guard as the chunk write: with no loader, InvalidCommand is sent and nothing is
        /// flashed.
        /// </summary>
        public void DCHModuleControllerBootloaderFlashPage ( byte[] commandMessage )
        {
            if ( _moduleControllerBootLoader != null )
            {
                _moduleControllerBootLoader.FlashPageCommand ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        /// <summary>
        /// Finalization also needs a loader created by the start command.
        /// </summary>
        public void DCHModuleControllerBootloaderFinalize ( byte[] commandMessage )
        {
            if ( _moduleControllerBootLoader != null )
            {
                _moduleControllerBootLoader.FinalizeCommand ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        /// <summary>
        /// Unlike the module-controller loader, this one receives the whole start message and a
        /// reference to this device. Any earlier CubieII loader is replaced.
        /// </summary>
        public void DCHStartCubieIIBootloader ( byte[] commandMessage )
        {
            _cubieIIBootloader = new CubieIIBootloader ( Connector , this );
            _cubieIIBootloader.StartCubieIIBootloader ( commandMessage );
        }

        /// <summary>
        /// Erase, write, finalize and reset each need the loader created by
        /// DCHStartCubieIIBootloader; otherwise they reply InvalidCommand.
        /// </summary>
        public void DCHCubieIIEraseBlock ( byte[] commandMessage )
        {
            if ( _cubieIIBootloader != null )
            {
                _cubieIIBootloader.CubieIIEraseBlock ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        public void DCHCubieIIWriteBlock ( byte[] commandMessage )
        {
            if ( _cubieIIBootloader != null )
            {
                _cubieIIBootloader.CubieIIWriteBlock ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        public void DCHCubieIIFinalize ( byte[] commandMessage )
        {
            if ( _cubieIIBootloader != null )
            {
                _cubieIIBootloader.CubieIIFinalize ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        public void DCHCubieIIReset ( byte[] commandMessage )
        {
            if ( _cubieIIBootloader != null )
            {
                _cubieIIBootloader.CubieIIReset ( commandMessage );
            }
            else
            {
                Connector.SendCommandReply ( ErrorCode.InvalidCommand );
            }
        }

        /// <summary>
        /// The file-system handlers only choose the drawer from byte 2. The unchanged message goes
        /// to the drawer, which parses the rest and sends the reply.
        /// </summary>
        public void DCHFileSystemRead ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];

            GetDrawerControl ( drawerNumber ).DCHFileSystemRead ( commandMessage );
        }

        public void DCHFileSystemWrite ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];

            GetDrawerControl ( drawerNumber ).DCHFileSystemWrite ( commandMessage );
        }

        public void DCHFileSystemDelete ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];

            GetDrawerControl ( drawerNumber ).DCHFileSystemDelete ( commandMessage );
        }

        public void DCHFileSystemFormat ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];

            GetDrawerControl ( drawerNumber ).DCHFileSystemFormat ( commandMessage );
        }

        /// <summary>
        /// Only acknowledges with Success. No drawer state is reset and any bootloader instance is
        /// kept.
        /// </summary>
        public void DCHDeviceReset ( byte[] commandMessage )
        {
            Connector.SendCommandReply ( ErrorCode.Success );
        }

        public void DCHFileSystemGetInfo ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];

            GetDrawerControl ( drawerNumber  ).DCHFileSystemGetInfo ( commandMessage );
        }

        /// <summary>
        /// Drawer-scoped, like the file-system commands: byte 2 picks the drawer, which handles the
        /// rest.
        /// </summary>
        public void DCHPopDevice ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];

            GetDrawerControl ( drawerNumber ).DCHPopDevice ( commandMessage );
        }

        /// <summary>
        /// Bytes 2, 3 and 4 are drawer, row and pocket, and the first zero sets the level of
        /// detail. For example, 01 02 00 gives the status of row 2 of drawer 1, and 00 xx xx gives
        /// the module status whatever follows. A zero row with a nonzero pocket still gives drawer
        /// status.
        /// </summary>
        public void DCHGetStatus ( byte[] commandMessage )
        {
            //  get the status params/info
            byte[] statusBytes = null;
            byte drawerNumber = commandMessage[ 2 ];
            byte rowNumber = commandMessage[ 3 ];
            byte pocketNumber = commandMessage[ 4 ];

            if ( drawerNumber == 0x00 )
            {
                statusBytes = this.GetModuleStatus ( );
            }
            else if ( rowNumber == 0x00 )
            {
                statusBytes = this.GetDrawerStatus ( drawerNumber );
            }
            else if ( pocketNumber == 0x00 )
            {
                statusBytes = this.GetRowStatus ( drawerNumber , rowNumber );
            }
            else
            {
                statusBytes = this.GetPocketStatus ( drawerNumber , rowNumber , pocketNumber );
            }

            //  assemble/send reply
            Connector.SendCommandReply ( ErrorCode.Success , new object[] { statusBytes } );
        }
        
        /// <summary>
        /// Drawer-scoped like the other pass-through handlers; the drawer control builds the reply.
        /// </summary>
        public void DCHReleaseHooks(byte[] commandMessage)
        {
            byte drawerNumber = commandMessage[2];
            GetDrawerControl(drawerNumber).DCHReleaseHooks(commandMessage);
        }

        /// <summary>
        /// Module-level status is always three zero bytes, whatever the drawer state.
        /// </summary>
        private byte[] GetModuleStatus ( )
        {
            byte[] returnBytes = { 0, 0, 0 };

            return returnBytes;
        }

        /// <summary>
        /// Four bytes: the grid's open position, a status byte, then two zero bytes. In the status
        /// byte, bit 0 is always set and bit 1 is set unless the grid Status is 1. So Status 1
        /// yields 0x01 and any other value yields 0x03.
        /// </summary>
        private byte[] GetDrawerStatus ( byte drawer )
        {
            //  Send back either 'tray open' or 'mount open'
            CubieIIHalfHeightDrawerControl drawerControl = this.GetDrawerControl ( drawer );
            List<byte> returnBytes = new List<byte> ( );

            byte openPosition = drawerControl.MoabGridControl.ComputeOpenPosition();
            byte status = ( byte ) ( ( drawerControl.MoabGridControl.Status == ( byte ) 0x01 ) ? ( byte ) 0x00 : ( byte ) ( 0x02 ) );
            status |= ( byte ) 0x01;
            returnBytes.Add ( openPosition );
            returnBytes.Add ( status );
            returnBytes.Add((byte)0); // Slc002049
            returnBytes.Add((byte)0); // Slc002049
            return returnBytes.ToArray ( );
        }

        /// <summary>
        /// Reply layout: a leading zero byte, the row's communication bitmask, the row's lid
        /// bitmask and two zero bytes, followed by 3 bytes for each of the 6 pockets. That makes 5
        /// + 18 = 23 bytes. Bit n of each bitmask stands for pocket n + 1.
        /// </summary>
        private byte[] GetRowStatus ( byte drawer , byte row )
        {
            List<byte> returnBytes = new List<byte> ( );
            //  The first status byte is dummy
            returnBytes.Add ( ( byte ) 0x00 );

            byte communicationStatus;
            byte lidStatus;
            GetPocketStatusBytes ( drawer , row , out communicationStatus , out lidStatus );

            returnBytes.Add ( communicationStatus );
            returnBytes.Add ( lidStatus );

            returnBytes.Add((byte)0x00); // Slc002049
            returnBytes.Add((byte)0x00); // Slc002049
            //  Add the pocket statuses.
            for ( int i = 0 ; i < NumPocketsPerRow ; i++ )
            {
                returnBytes.AddRange ( GetPocketStatus ( drawer, row, ( byte ) ( i + 1 ) ) );
            }

            return returnBytes.ToArray ( );
        }

        /// <summary>
        /// Reads the whole drawer's status array and keeps only the 6 entries of this row, so row 1
        /// uses indices 0-5 and row 3 uses indices 12-17. Row 0 does not reach this method from
        /// DCHGetStatus, because a zero row selects drawer status. A row past the end of the array
        /// throws.
        /// </summary>
        private void GetPocketStatusBytes ( byte drawer , byte row , out byte communicationStatus , out byte lidStatus )
        {
            communicationStatus = lidStatus = 0x00;
            //  Get all the pocket statuses for this row
            byte[] statuses = this.GetDrawerControl ( drawer ).MoabGridControl.GetAllCubieStatus ( );

            for ( int pocket = 0 ; pocket < NumPocketsPerRow ; pocket++ )
            {
                int index = pocket + ( row - 1 ) * NumPocketsPerRow;
                // Each bit set in a pocket's status under a mask becomes bit pocket in the row
                // byte. For example, pocket index 4 sets 0x10.
                if ( ( statuses[ index ] & CubieStatusMask.CommunicationStatus ) != 0 )
                {
                    communicationStatus |= ( byte ) ( 0x01 << pocket );
                }
                if ( ( statuses[ index ] & CubieStatusMask.LidStatus ) != 0 )
                {
                    lidStatus |= ( byte ) ( 0x01 << pocket );
                }
            }
        }

        /// <summary>
        /// Recomputes the whole row's bitmasks on every call, so one GetRowStatus reads the grid
        /// statuses seven times. Pocket is 1-based: pocket 3 tests bit 2 of the lid mask.
        /// </summary>
        private byte[] GetPocketStatus ( byte drawer , byte row , byte pocket )
        {
            List<byte> returnBytes = new List<byte> ( );

            byte communicationStatus;
            byte lidStatus;
            GetPocketStatusBytes ( drawer , row , out communicationStatus , out lidStatus );
            
            bool isLidOpen = ( ( lidStatus & ( 1 << ( pocket - 1 ) ) ) != 0 );

            // The first byte carries the LidStatus mask value when the lid is open and 0
            // otherwise. Communication status is not included at pocket level.
            returnBytes.Add ( ( byte ) ( isLidOpen ? CubieStatusMask.LidStatus : 0x00) );
            returnBytes.Add ( ( byte ) 0x00 ); // Slc002049
            returnBytes.Add ( ( byte ) 0x00 ); // Slc002049
            return returnBytes.ToArray ( );
        }

        /// <summary>
        /// Answered only when DeviceType is 0x44; other types get InvalidCommand. The message must
        /// have byte 5 equal to 1, byte 2 equal to 1 or 2, and bytes 3 and 4 equal to 0, or the
        /// reply is IllegalValue. A valid request always gets the same fixed parameter set,
        /// whatever threshold was sent.
        /// </summary>
        public void DCHConfigRead ( byte[] commandMessage )
        {
            if (DeviceType != 0x44)
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand);
                return;
            }
            byte earlyCubieDetectionThreshold = commandMessage[ 2 ];
            byte earlyCubieNoResponseCount = commandMessage[ 3 ];
            byte reserved = commandMessage[4];

            if ( commandMessage[  5 ] != ( byte ) 1
                || ( earlyCubieDetectionThreshold != ( byte ) 1 && earlyCubieDetectionThreshold != ( byte ) 2 )
                || ( earlyCubieNoResponseCount != ( byte ) 0 || reserved != (byte) 0))
            {
                Connector.SendCommandReply ( ErrorCode.IllegalValue );
            }
            else
            {
                // Return the appropriate number of cycles until a cubie is considered missing when the
                // drawer goes to the close position. 
                ConfigurationReadDrawerParametersReplyArgs commandReply = new ConfigurationReadDrawerParametersReplyArgs ( 3 , 6 , 6 , 57, 18 );
                Connector.SendCommandReply ( ErrorCode.Success , new object[] { commandReply.GetBytes ( ) } );
            }
        }

        /// <summary>
        /// Picks the level with the same first-zero rule as DCHGetStatus on bytes 2-4. Every level
        /// replies Success, even when the structure lists no devices.
        /// </summary>
        public void DCHGetConfiguration ( byte[] commandMessage )
        {
            Byte drawerNumber = commandMessage[ 2 ];
            Byte rowNumber = commandMessage[ 3 ];
            Byte pocket = commandMessage[ 4 ];

            ConfigurationInformationDeviceStructure configStructure = null;

            if ( drawerNumber == 0x00 )
            {
                configStructure = GetModuleConfiguration ( );
            }
            else if ( rowNumber == 0x00 )
            {
                configStructure = GetDrawerConfiguration ( drawerNumber );
            }
            else if ( pocket == 0x00 )
            {
               configStructure = GetRowConfiguration ( drawerNumber , rowNumber );
            }
            else
            {
                configStructure = GetPocketConfiguration ( drawerNumber , rowNumber , pocket );
            }

            GetConfigurationReplyArgs commandReply = new GetConfigurationReplyArgs ( configStructure );
            Connector.SendCommandReply ( ErrorCode.Success , new object[] { commandReply.GetBytes ( ) } );
        }

        /// <summary>
        /// Returns one module entry and then exactly two drawer entries, all with the same fixed
        /// version bytes. Type 0x41 reports 1 item and 1 as the drawer entries' count. Any other
        /// type reports 2 items and uses drawer 1's RowDeviceIDs count for both drawer entries,
        /// which differ only in device ID and position byte (0x01 or 0x02).
        /// </summary>
        public ConfigurationInformationDeviceStructure GetModuleConfiguration ( )
        {
            HWFWVersionInformation versions = new HWFWVersionInformation (
                    new VersionInformation ( 0xAA, 0xBB ),
                    new VersionInformation ( 0xCC, 0xDD ) );

            Byte numItemsInModule = (byte)(DeviceType == 0x41 ? 1 : 2);
            DeviceInformationDeviceStructure moduleDeviceInfo = new DeviceInformationDeviceStructure (
                CdmpBusType.PyxiBus,
                DeviceID,
                DeviceType,
                0x00,
                0x00,
                0x01,
                0x01,
                numItemsInModule,
                0x00,
                versions,
                new ManufacturerInformation ( ) );

            List<DeviceInformationDeviceStructure> deviceInfos = new List<DeviceInformationDeviceStructure> ( ) { moduleDeviceInfo };

            Byte numDrawers = (Byte)(DeviceType == 0x41 ? 1 : cubieIIHalfHeightDrawerControl1.RowDeviceIDs.Count ( ) );
            DeviceInformationDeviceStructure drawerDeviceInfo = new DeviceInformationDeviceStructure ( 
                CdmpBusType.DrawerBus, 
                cubieIIHalfHeightDrawerControl1.DeviceID, 
                277, 
                0x00, 0x01, 
                0x01, 
                0x01, 
                numDrawers, 
                0x00,
                versions, 
                new ManufacturerInformation ( ) );
            deviceInfos.Add ( drawerDeviceInfo );

            drawerDeviceInfo = new DeviceInformationDeviceStructure ( 
                CdmpBusType.DrawerBus, 
                cubieIIHalfHeightDrawerControl2.DeviceID, 
                277, 
                0x00, 0x02, 
                0x01, 
                0x01, 
                numDrawers,
                0x00, 
                versions, 
                new ManufacturerInformation ( ) );
            deviceInfos.Add ( drawerDeviceInfo );

            return new ConfigurationInformationDeviceStructure ( deviceInfos );
        }

        /// <summary>
        /// One entry per row device ID of the chosen drawer, at position i + 1 (1-based).
        /// NumPocketsPerRow is reported as each row's size. A drawer with no row IDs gives an empty
        /// list.
        /// </summary>
        public ConfigurationInformationDeviceStructure GetDrawerConfiguration ( byte drawer )
        {
            HWFWVersionInformation versions = new HWFWVersionInformation (
                new VersionInformation ( 0xAA, 0xBB ),
                new VersionInformation ( 0xCC, 0xDD ) );

            List<DeviceInformationDeviceStructure> deviceInfos = new List<DeviceInformationDeviceStructure> ( );

            CubieIIHalfHeightDrawerControl drawerControl = GetDrawerControl ( drawer );
            var rowDeviceIDs = drawerControl.RowDeviceIDs;
            for ( int i = 0 ; i < rowDeviceIDs.Length ; ++i )
            {
                DeviceInformationDeviceStructure rowDeviceInfo = new DeviceInformationDeviceStructure (
                    CdmpBusType.DrawerBus, rowDeviceIDs[ i ], 270, 0x00, ( byte )( i + 1 ), NumPocketsPerRow,
                    0x00, 0x01, 0x00, versions, new ManufacturerInformation ( ) );
                deviceInfos.Add ( rowDeviceInfo );
            }

            return new ConfigurationInformationDeviceStructure ( deviceInfos );
        }

        /// <summary>
        /// Only sizes 3 and 5 have nonzero offsets, 1 and 2; every other size, including 0, maps to
        /// 0.
        /// </summary>
        private byte GetCubieOffset ( byte size )
        {
            byte cubieOffset = 0;

            switch ( size )
            {
                case 3:
                    cubieOffset = 1;
                    break;
                case 5: // 1/1 Cubie
                    cubieOffset = 2;
                    break;
                default:
                    cubieOffset = 0;
                    break;
            }
            return cubieOffset;
        }

        /// <summary>
        /// Walks the 6 pockets of the row and asks the grid for each cubie by its 1-based flat
        /// index. Pockets where GetCubieInfo returns nonzero are skipped, so the list can be
        /// shorter than 6 or empty. In the info bytes, 2-5 are the two version pairs and the device
        /// ID starts at byte 6.
        /// </summary>
        public ConfigurationInformationDeviceStructure GetRowConfiguration ( byte drawer, byte rowNumber )
        {
            CubieIIHalfHeightDrawerControl drawerControl = GetDrawerControl ( drawer );
            byte[] cubieStatuses = drawerControl.MoabGridControl.GetAllCubieStatus ( );

            List<DeviceInformationDeviceStructure> deviceInfos = new List<DeviceInformationDeviceStructure> ( );

            for ( int i = 0 ; i < NumPocketsPerRow ; ++i )
            {
                int cubieIndex = i + ( rowNumber - 1 ) * NumPocketsPerRow;
                byte[] cubieDeviceInfo;
                var result = drawerControl.MoabGridControl.GetCubieInfo ( ( byte ) ( cubieIndex + 1 ), out cubieDeviceInfo );
                if ( result == 0 )
                {
                    // Size comes from the status byte masked with SizeStatus, not from the info
                    // bytes, and it also selects the offset through GetCubieOffset.
                    byte cubieSize = ( byte ) ( cubieStatuses[ cubieIndex ] & CubieStatusMask.SizeStatus );
                    byte cubieOffset = GetCubieOffset ( cubieSize );

                    HWFWVersionInformation versions = new HWFWVersionInformation (
                        new VersionInformation ( cubieDeviceInfo[ 2 ], cubieDeviceInfo[ 3 ] ),
                        new VersionInformation ( cubieDeviceInfo[ 4 ], cubieDeviceInfo[ 5 ] ) );

                    UInt40 deviceId = UInt40.FromByteArray ( cubieDeviceInfo, 6 );
                    DeviceInformationDeviceStructure cubieDeviceInfoStructure = new DeviceInformationDeviceStructure (
                        CdmpBusType.DrawerBus,
                        deviceId,
                        269,
                        0x00,
                        ( byte ) ( i + 1 ),
                        cubieSize,
                        0x01,
                        0x01,
                        cubieOffset,
                        versions,
                        new ManufacturerInformation ( ) );
                    deviceInfos.Add ( cubieDeviceInfoStructure );
                }
            }

            return new ConfigurationInformationDeviceStructure ( deviceInfos );
        }

        /// <summary>
        /// Returns at most one entry. The row stride here is the grid's Columns value rather than
        /// NumPocketsPerRow, and the two agree only when Columns is 6. This entry is tagged
        /// CubieBus, and its height comes from GetCubieHeight. If the grid returns nonzero, the
        /// list is empty.
        /// </summary>
        public ConfigurationInformationDeviceStructure GetPocketConfiguration ( byte drawer, byte rowNumber, byte pocket )
        {
            CubieIIHalfHeightDrawerControl drawerControl = GetDrawerControl ( drawer );
            byte[] cubieStatuses = drawerControl.MoabGridControl.GetAllCubieStatus ( );
            List<DeviceInformationDeviceStructure> deviceInfos = new List<DeviceInformationDeviceStructure> ( );

            // Example with 6 columns: row 2, pocket 3 gives 3 - 1 + 6 = 8, and the grid is queried
            // with 9.
            Int32 cubieIndex = pocket - 1 + ( rowNumber - 1 ) * drawerControl.MoabGridControl.Columns;
            byte[] cubieDeviceInfo;
            var result = drawerControl.MoabGridControl.GetCubieInfo ( ( byte ) ( cubieIndex + 1 ), out cubieDeviceInfo );
            if ( result == 0 )
            {
                byte cubieSize = ( byte ) ( cubieStatuses[ cubieIndex ] & CubieStatusMask.SizeStatus );
                byte cubieOffset = GetCubieOffset ( cubieSize );

                HWFWVersionInformation versions = new HWFWVersionInformation (
                    new VersionInformation ( cubieDeviceInfo[ 2 ], cubieDeviceInfo[ 3 ] ),
                    new VersionInformation ( cubieDeviceInfo[ 4 ], cubieDeviceInfo[ 5 ] ) );

                UInt40 deviceId = UInt40.FromByteArray ( cubieDeviceInfo, 6 );
                DeviceInformationDeviceStructure cubieDeviceInfoStructure = new DeviceInformationDeviceStructure (
                    CdmpBusType.CubieBus,
                    deviceId,
                    263,
                    0x00,
                    ( byte ) pocket,
                    cubieSize,
                    drawerControl.MoabGridControl.GetCubieHeight ( ( byte ) ( cubieIndex + 1 ) ),
                    0x01,
                    cubieOffset,
                    versions,
                    new ManufacturerInformation ( ) );
                deviceInfos.Add ( cubieDeviceInfoStructure );
            }
            return new ConfigurationInformationDeviceStructure ( deviceInfos );
        }

        //  for Dispenser Model Sim
        public void DCHSetDrawerTarget ( byte[] commandMessage )
        {
            // These motion and lid commands are drawer-scoped: byte 2 selects the drawer, which
            // parses and answers the rest.
            byte drawerNumber = commandMessage[ 2 ];
            GetDrawerControl ( drawerNumber ).DCHSetDrawerTarget ( commandMessage );
        }

        public void DCHPopCubieLid ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];
            GetDrawerControl ( drawerNumber ).DCHPopCubieLid ( commandMessage );
        }

        public void DCHMuscleWireTiming ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];
            GetDrawerControl ( drawerNumber ).DCHMuscleWireTiming ( commandMessage );
        }

        public void DCHPopCubie ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];
            GetDrawerControl ( drawerNumber ).DCHPopCubie ( commandMessage );
        }

        /// <summary>
        /// Overrides the base memory access so that reads and writes go to the drawer chosen by
        /// byte 2.
        /// </summary>
        public override void DCHReadMemory ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];
            GetDrawerControl ( drawerNumber ).DCHReadMemory ( commandMessage );
        }

        /// <summary>
        /// Same drawer routing as DCHReadMemory, for writes.
        /// </summary>
        public override void DCHWriteMemory ( byte[] commandMessage )
        {
            byte drawerNumber = commandMessage[ 2 ];
            GetDrawerControl ( drawerNumber ).DCHWriteMemory ( commandMessage );
        }

        /// <summary>
        /// Closes every cubie in both drawers through each drawer control.
        /// </summary>
        public void CloseAllCubies ( )
        {
            cubieIIHalfHeightDrawerControl1.CloseAllCubies();
            cubieIIHalfHeightDrawerControl2.CloseAllCubies();
        }
    #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose ( bool disposing )
        {
            // Disposes the designer container, if one exists, before the base control disposes
            // itself and its child controls.
            if ( disposing && ( components != null ) )
            {
                components.Dispose ( );
            }
            base.Dispose ( disposing );
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ( )
        {
            // The drawer DeviceIDs are read from the resource file. The main constructor replaces
            // them with fresh serial numbers, and the deserialization constructor with the stored
            // drawers.
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager ( typeof ( CubieIIHalfHeightDevice ) );
            this.cubieIIHalfHeightDrawerControl1 = new TordaNia.CubieIIHalfHeightDrawerControl ( );
            this.cubieIIHalfHeightDrawerControl2 = new TordaNia.CubieIIHalfHeightDrawerControl ( );
            this.SuspendLayout ( );
            // 
            // cubieIIHalfHeightDrawerControl1
            // 
            this.cubieIIHalfHeightDrawerControl1.BackColor = System.Drawing.SystemColors.Control;
            this.cubieIIHalfHeightDrawerControl1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cubieIIHalfHeightDrawerControl1.Description = "Drawer 1";
            this.cubieIIHalfHeightDrawerControl1.Designation = null;
            this.cubieIIHalfHeightDrawerControl1.DeviceID = ( ( BraraZo.Dispensing.DeviceManagement.DeviceCommunication.UInt40 ) ( resources.GetObject ( "cubieIIHalfHeightDrawerControl1.DeviceID" ) ) );
            this.cubieIIHalfHeightDrawerControl1.DrawerNumber = 1;
            this.cubieIIHalfHeightDrawerControl1.Font = new System.Drawing.Font ( "Microsoft Sans Serif" , 9.75F , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , ( ( byte ) ( 0 ) ) );
            this.cubieIIHalfHeightDrawerControl1.Location = new System.Drawing.Point ( 12 , 86 );
            this.cubieIIHalfHeightDrawerControl1.Name = "cubieIIHalfHeightDrawerControl1";
            this.cubieIIHalfHeightDrawerControl1.ParentDeviceID = ( ( uint ) ( 0u ) );
            this.cubieIIHalfHeightDrawerControl1.Size = new System.Drawing.Size ( 427 , 499 );
            this.cubieIIHalfHeightDrawerControl1.TabIndex = 5;
            // 
            // cubieIIHalfHeightDrawerControl2
            // 
            this.cubieIIHalfHeightDrawerControl2.BackColor = System.Drawing.SystemColors.Control;
            this.cubieIIHalfHeightDrawerControl2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.cubieIIHalfHeightDrawerControl2.Description = "Drawer 2";
            this.cubieIIHalfHeightDrawerControl2.Designation = null;
            this.cubieIIHalfHeightDrawerControl2.DeviceID = ( ( BraraZo.Dispensing.DeviceManagement.DeviceCommunication.UInt40 ) ( resources.GetObject ( "cubieIIHalfHeightDrawerControl2.DeviceID" ) ) );
            this.cubieIIHalfHeightDrawerControl2.DrawerNumber = 2;
            this.cubieIIHalfHeightDrawerControl2.Font = new System.Drawing.Font ( "Microsoft Sans Serif" , 9.75F , System.Drawing.FontStyle.Regular , System.Drawing.GraphicsUnit.Point , ( ( byte ) ( 0 ) ) );
            this.cubieIIHalfHeightDrawerControl2.Location = new System.Drawing.Point ( 445 , 86 );
            this.cubieIIHalfHeightDrawerControl2.Name = "cubieIIHalfHeightDrawerControl2";
            this.cubieIIHalfHeightDrawerControl2.ParentDeviceID = ( ( uint ) ( 0u ) );
            this.cubieIIHalfHeightDrawerControl2.Size = new System.Drawing.Size ( 427 , 499 );
            this.cubieIIHalfHeightDrawerControl2.TabIndex = 6;
            // 
            // CubieIIHalfHeightDevice
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF ( 8F , 16F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            // Drawer 2 is added before drawer 1, and the two SetChildIndex calls below then move
            // each to index 0 in turn. That leaves drawer 2 at index 0, the front of the z-order.
            this.Controls.Add ( this.cubieIIHalfHeightDrawerControl2 );
            this.Controls.Add ( this.cubieIIHalfHeightDrawerControl1 );
            this.Margin = new System.Windows.Forms.Padding ( 4 );
            this.Name = "CubieIIHalfHeightDevice";
            this.Size = new System.Drawing.Size ( 946 , 772 );
            this.Controls.SetChildIndex ( this.cubieIIHalfHeightDrawerControl1 , 0 );
            this.Controls.SetChildIndex ( this.cubieIIHalfHeightDrawerControl2 , 0 );
            this.ResumeLayout ( false );
            this.PerformLayout ( );

        }

        #endregion

        /// <summary>
        /// Not readonly, because the deserialization constructor swaps in the restored drawer
        /// objects after InitializeComponent has created the designer ones.
        /// </summary>
        CubieIIHalfHeightDrawerControl cubieIIHalfHeightDrawerControl1;
        CubieIIHalfHeightDrawerControl cubieIIHalfHeightDrawerControl2;
    }
}
