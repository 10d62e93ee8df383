/*
 * Simulates a Cubie II drawer module as a Windows Forms control whose MoabGridControl holds the
 * pockets: five per row, with three rows on the M4WCamX rig type and five rows otherwise. Each DCH
 * command handler reads drawer, row and pocket from bytes 2 to 4 of the message and checks them.
 * It maps row and pocket to the grid's 1-based position, pocket + (row - 1) * 5, acts on the grid
 * and answers through Connector. Longer operations first reply CommandInProgress and later send a
 * CommandCompleted or data exception. Grid events travel the other way and become DeviceClosed,
 * CubieInserted and similar exceptions. Drawer and row board serials are taken from
 * SerialNumberManager when the object is built or deserialized, saved by GetObjectData, swapped in
 * the edit dialog and freed on Dispose.
 */
using PyxiSimLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Threading;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using DeviceMessages = BraraZo.Dispensing.DeviceManagement.DeviceMessages;

namespace TordaNia
{
    /// <summary>
    /// The three Device attributes register this one simulator for several module type codes on the
    /// PyxiBus. The code below tells the types apart only through DeviceTypeAsEnum and DeviceType,
    /// mainly the M4WCamX rig type, which gets three rows and a narrower drawer.
    /// </summary>
    [Serializable]
    [Device(DeviceDomainFlags.MedStation | DeviceDomainFlags.Davinci, 0x38,
        "Full Height Cubie II Module", DeviceBusType.PyxiBus)]
    [Device(DeviceDomainFlags.MedStation | DeviceDomainFlags.Davinci, 0x46,
        "Full Height Cubie II Module (M4)", DeviceBusType.PyxiBus)]
    [Device(DeviceDomainFlags.MedStation | DeviceDomainFlags.Davinci, 0x44,
        "Mini Full Height Cubie II Module", DeviceBusType.PyxiBus)]
    public class CubieIIDevice : LatchDevice, ITargetable, IAlternateIdentifier, IDeserializationCallback, 
        ICubieIIBootloader, ICubieIIDevice, ICubieDevice
    {
        private System.Windows.Forms.TrackBar trackBarOpen;
        /// <summary>
        /// Grid that holds every pocket's state; nearly every handler reads or changes the
        /// simulated drawer through it. It is created by InitializeComponent inside CommonInit, so
        /// it exists before LoadState or any handler runs.
        /// </summary>
        private MoabGridControl moabGridControl;
        private readonly System.ComponentModel.IContainer components;
        /// <summary>
        /// Created by DCHStartModuleControllerBootloader; while it is null the other module
        /// bootloader handlers reply InvalidCommand.
        /// </summary>
        private ModuleControllerBootLoader _moduleControllerBootLoader;
        /// <summary>
        /// Created by DCHStartCubieIIBootloader; while it is null the erase, write, finalize and
        /// reset handlers reply InvalidCommand.
        /// </summary>
        private CubieIIBootloader _cubieIIBootloader;

        /// <summary>
        /// The second identifier reported for this device is the drawer controller serial, not the
        /// module DeviceID.
        /// </summary>
        public UInt40 AlternateIdentifier { get { return _drawerDeviceID; } }
        public BusDeviceType AlternateDeviceType { get { return BusDeviceType.CubieIIDrawer; } }

        /// <summary>
        /// Saves the base state and the grid state. When the row array exists, it also saves the
        /// drawer serial and one entry per row, named row1DeviceID, row2DeviceID and so on. The
        /// deserialization constructor reads the same names, so both sides must change together.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            moabGridControl.SaveState(info);

            if (_rowDeviceIDs != null)
            {
                // UInt40 has no direct SerializationInfo overload here, so it is widened to UInt64
                // and narrowed back when read.
                info.AddValue("DrawerDeviceID", (UInt64)_drawerDeviceID);
                for (int i = 0; i < _rowDeviceIDs.Length; ++i)
                {
                    // Names are 1-based: index 0 is saved as row1DeviceID, and a five-row module
                    // writes row1DeviceID through row5DeviceID.
                    string name = string.Format("row{0}DeviceID", i + 1);
                    info.AddValue(name, (UInt64)_rowDeviceIDs[i]);
                }
            }
        }
        /// <summary>
        /// Serial of the drawer controller board. It is allocated in SerialNumberManager by the
        /// constructors and the edit dialog and freed in Dispose.
        /// </summary>
        private UInt40 _drawerDeviceID;
        /// <summary>
        /// Three on the rig type and five otherwise. Only the two non-default constructors set it,
        /// so after the parameterless constructor it stays 0 and _rowDeviceIDs stays null.
        /// </summary>
        private readonly byte NumRows;
        private readonly UInt40[] _rowDeviceIDs;
        /// <summary>
        /// Largest data chunk carried by each IncomingData event that DCHReadMemory sends.
        /// </summary>
        private readonly UInt16 MaxSegmentByteCount = 120;
        /// <summary>
        /// Largest chunk carried by each ReadFileDataUpload event that DCHFileSystemRead sends.
        /// </summary>
        private readonly UInt16 MaxReadFileSegmentByteCount = 110;

        /// <summary>
        /// Builds only the UI. NumRows is 0 and the row array is null, so GetObjectData writes no
        /// serials and Dispose skips its row loop.
        /// </summary>
        public CubieIIDevice()
        {
            CommonInit();
        }

        public CubieIIDevice(uint DeviceID, DeviceAttribute attr)
            : base(DeviceID, attr)
        {
            // NumRows must be set before CommonInit, because CommonInit passes it to
            // moabGridControl.Configure as the row count.
            NumRows = (byte)((DeviceTypeAsEnum == DeviceTypes.FullHeightCubieIIModule_M4WCamX_RIG) ? 3 : 5);
            _rowDeviceIDs = new UInt40[NumRows];
            CommonInit();

            // A new device takes one serial for the drawer and then one per row from the manager:
            // six on a five-row module, four on the rig type. The DeviceID and UInt40.MaxValue
            // arguments are passed as given.
            _drawerDeviceID = SerialNumberManager.GetNextAvailableSerialNumber(DeviceID, UInt40.MaxValue, true);

            for (int i = 0; i < NumRows; ++i)
            {
                _rowDeviceIDs[i] = SerialNumberManager.GetNextAvailableSerialNumber(DeviceID, UInt40.MaxValue, true);
            }
        }

        /// <summary>
        /// Rebuilds the controls through CommonInit, restores the grid with LoadState and then
        /// reads back the serials written by GetObjectData. Each one is marked allocated in
        /// SerialNumberManager, matching the FreeSerialNumber calls in Dispose.
        /// </summary>
        public CubieIIDevice(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            NumRows = (byte)((DeviceTypeAsEnum == DeviceTypes.FullHeightCubieIIModule_M4WCamX_RIG) ? 3 : 5);
            _rowDeviceIDs = new UInt40[NumRows];
            CommonInit();
            moabGridControl.LoadState(info);
            // The drawer entry and every row entry must be present in the info, because
            // SerializationInfo.GetValue throws when a name is missing.
            if (_rowDeviceIDs != null)
            {
                // Read as UInt64, as GetObjectData stored it, then cast through ulong back to
                // UInt40.
                _drawerDeviceID = (UInt40)(ulong)info.GetValue("DrawerDeviceID", typeof(UInt64));
                SerialNumberManager.AllocateSerialNumber(_drawerDeviceID);
                for (int i = 0; i < _rowDeviceIDs.Length; ++i)
                {
                    string name = string.Format("row{0}DeviceID", i + 1);
                    _rowDeviceIDs[i] = (UInt40)(ulong)info.GetValue(name, typeof(UInt64));
                    SerialNumberManager.AllocateSerialNumber(_rowDeviceIDs[i]);
                }
            }
        }

        /// <summary>
        /// Raw DeviceType viewed as the DeviceTypes enum; every rig-type check in this class reads
        /// it.
        /// </summary>
        private DeviceTypes DeviceTypeAsEnum
        {
            get { return (DeviceTypes)DeviceType; }
        }

        /// <summary>
        /// Shared setup for both constructors. It creates the designer controls, extends the
        /// context menu and configures and wires the grid, all before any grid state is loaded.
        /// </summary>
        private void CommonInit()
        {
            
            InitializeComponent();

            // The new item goes into a fresh menu, the existing contextMenu is merged into it, and
            // contextMenu is replaced by the result. The serial number step repeats this on the
            // merged menu.
            MenuItem popDrawerItem = new MenuItem("Populate Drawer", new System.EventHandler(PopulateDrawer_Clicked));
            ContextMenu cm = new ContextMenu(new MenuItem[] { popDrawerItem });

            cm.MergeMenu(contextMenu);
            contextMenu = cm;

            // add the serial number context menu
            MenuItem serialNumberItem = new MenuItem("Edit Serial Numbers", new System.EventHandler(EditSerialNumbers_Clicked));
            cm = new ContextMenu(new MenuItem[] { serialNumberItem });

            cm.MergeMenu(contextMenu);
            contextMenu = cm;

            // Width passed as the last Configure argument: 62 on the rig type and 96 otherwise,
            // the same 96 that the designer sets as OpenPositionRange.
            byte width = (DeviceTypeAsEnum == DeviceTypes.FullHeightCubieIIModule_M4WCamX_RIG) ? 
                (byte)62 : (byte)96;

            // Gives the grid NumRows rows of 5 columns, the DaVinci pocket type, the track bar and
            // the width. The byte array arguments are passed to the grid as given. Each grid event
            // wired below forwards to a handler that reports it on the bus.
            moabGridControl.Configure(NumRows, 5, PocketType.DaVinci, new byte[][] { new byte[] { 1, 2, 3, 5 } }, new byte[] { 2 }, this.trackBarOpen, width);
            moabGridControl.Closed += new MoabEventHandler(OnClosed);
            moabGridControl.CubieInserted += new MoabEventHandler(OnCubieInserted);
            moabGridControl.CubieRemoved += new MoabEventHandler(OnCubieRemoved);
            moabGridControl.CubieOpened += new MoabEventHandler(OnCubieOpened);
            moabGridControl.CubieClosed += new MoabEventHandler(OnCubieClosed);
            moabGridControl.AtTarget += new MoabEventHandler(OnAtTarget);
        }

        /// <summary>
        /// Runs once the whole object graph is deserialized, after the constructor's LoadState, and
        /// lets the grid run FixupCells at that point.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            moabGridControl.FixupCells();
        }

        /// <summary>
        /// Replaces the drawer serial directly. Unlike the edit dialog, it neither frees the old
        /// value nor allocates the new one in SerialNumberManager.
        /// </summary>
        public void SetDrawerDeviceID(UInt40 deviceID)
        {
            _drawerDeviceID = deviceID;
        }

        /// <summary>
        /// position is 1-based, so row 1 goes to index 0. Values outside 1..NumRows throw
        /// IndexOutOfRangeException.
        /// </summary>
        public void SetRowDeviceID(int position, UInt40 deviceID)
        {
            _rowDeviceIDs[position - 1] = deviceID;
        }

        private void PopulateDrawer_Clicked(object sender, EventArgs args)
        {
            moabGridControl.PopulateGrid();
        }

        /// <summary>
        /// Copies the current serials into a data object and shows the editor. On OK, each serial
        /// is swapped by freeing the old value before allocating the new one, so a value left
        /// unchanged is freed and then allocated again.
        /// </summary>
        private void EditSerialNumbers_Clicked(object sender, EventArgs args)
        {
            CubieIISerialNumbers serialNumberData = new CubieIISerialNumbers();
            serialNumberData.ModuleController = DeviceID;
            serialNumberData.DrawerController = _drawerDeviceID;
            serialNumberData.RowBoards = new UInt40[NumRows];
            // The row serials are copied rather than shared, so edits made in a cancelled dialog
            // never reach _rowDeviceIDs.
            Array.Copy(_rowDeviceIDs, serialNumberData.RowBoards, serialNumberData.RowBoards.Length);

            EditCubieIISerialNumbers editSerialNumbers = new EditCubieIISerialNumbers(serialNumberData);

			if (editSerialNumbers.ShowDialog(this) == DialogResult.OK)
			{
				SerialNumberManager.FreeSerialNumber(_drawerDeviceID);
				_drawerDeviceID = serialNumberData.DrawerController;
				SerialNumberManager.AllocateSerialNumber(_drawerDeviceID);

				for (int i = 0; i < _rowDeviceIDs.Length; ++i)
				{
					SerialNumberManager.FreeSerialNumber(_rowDeviceIDs[i]);
					_rowDeviceIDs[i] = serialNumberData.RowBoards[i];
					SerialNumberManager.AllocateSerialNumber(_rowDeviceIDs[i]);
				}

				// A changed module controller ID is handed to DeviceSet.Current.ChangeDeviceID
				// instead of being set on this object.
				if (serialNumberData.ModuleController != DeviceID)
				{
					DeviceSet.Current.ChangeDeviceID(this, serialNumberData.ModuleController);
				}
			}
        }

        /// <summary>
        /// Frees the drawer serial and, when the row array exists, every row serial, and does so
        /// whether or not disposing is true. Designer components are disposed only when disposing
        /// is true, and the base is disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            SerialNumberManager.FreeSerialNumber(_drawerDeviceID);
			if (_rowDeviceIDs != null)
			{
				for (int i = 0; i < _rowDeviceIDs.Length; ++i)
				{
					SerialNumberManager.FreeSerialNumber(_rowDeviceIDs[i]);
				}
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.moabGridControl = new TordaNia.MoabGridControl();
            this.trackBarOpen = new System.Windows.Forms.TrackBar();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).BeginInit();
            this.SuspendLayout();
            //
            // moabGridControl
            //
            this.moabGridControl.AllowDrop = true;
            this.moabGridControl.BackColor = System.Drawing.Color.Linen;
            this.moabGridControl.Columns = 5;
            this.moabGridControl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moabGridControl.Location = new System.Drawing.Point(100, 120);
            this.moabGridControl.Name = "moabGridControl";
            this.moabGridControl.OpenPositionRange = 96;
            this.moabGridControl.PocketType = TordaNia.PocketType.DaVinci;
            this.moabGridControl.Rows = 5;
            this.moabGridControl.Size = new System.Drawing.Size(231, 341);
            this.moabGridControl.TabIndex = 8;
            //
            // trackBarOpen
            //
            this.trackBarOpen.AutoSize = false;
            this.trackBarOpen.Location = new System.Drawing.Point(384, 112);
            this.trackBarOpen.Name = "trackBarOpen";
            this.trackBarOpen.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackBarOpen.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.trackBarOpen.Size = new System.Drawing.Size(32, 352);
            this.trackBarOpen.TabIndex = 9;
            this.trackBarOpen.TickFrequency = 0;
            this.trackBarOpen.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            //
            // CubieIIDevice
            //
            this.Controls.Add(this.trackBarOpen);
            this.Controls.Add(this.moabGridControl);
            this.Name = "CubieIIDevice";
            this.Size = new System.Drawing.Size(852, 499);
            this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
            this.Controls.SetChildIndex(this.moabGridControl, 0);
            this.Controls.SetChildIndex(this.trackBarOpen, 0);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        //}}}

        //{{{ Public services

        /// <summary>
        /// A new cubie has been dropped in the grid on position 'position1'
        /// </summary>
        public void AddCubie(Cubie cubie, int position1)
        {
            // position1 is the grid's 1-based pocket number, pocket + (row - 1) * 5; row 2, pocket
            // 3 is position 8.
            moabGridControl.AddCubie(cubie, position1);
        }

        public void CloseAllCubies()
        {
            moabGridControl.CloseAllCubies();
        }

        //}}}

        //{{{ Base class service overrides

        public void OpenToTarget()
        {
            // Opens the drawer to the grid's notify position, the value that DCHSetDrawerTarget
            // stores.
            moabGridControl.OpenToNotifyPosition();
        }

        #region Paste

        /// <summary>
        /// Passing true returns the grid's answer as the CanPaste result; OnPaste passes false and
        /// ignores the return value. The scan pair below follows the same pattern.
        /// </summary>
        public override bool CanPaste()
        {
            return moabGridControl.OnPaste(true);
        }

        public override void OnPaste()
        {
            moabGridControl.OnPaste(false);
        }
        #endregion

        #region Scan

        public override bool CanScan()
        {
            return moabGridControl.OnScan(true);
        }

        public override void OnScan()
        {
            moabGridControl.OnScan(false);
        }
        #endregion

        //}}}

        #region Command Handlers

        public override void SendPopCommandResponse(bool forCommand, ErrorCode ec)
        {
            // A successful pop becomes DrawerOpen when the grid is already open; otherwise the
            // grid is opened.
            if (ec == ErrorCode.Success)
            {
                if (moabGridControl.IsOpen == true)
                {
                    ec = ErrorCode.DrawerOpen;
                }
                else
                {
                    moabGridControl.Open();
                }
            }

            if (forCommand)
            {
                // The reply is sent only when forCommand is set. It carries the possibly changed
                // code, the grid status and the computed open position.
                Connector.SendCommandReply(ec, moabGridControl.Status, moabGridControl.ComputeOpenPosition());
            }
        }

        #region PyxiLib.Module Handlers have to exist in device even though we never expect to get any commands
        //{{{ PyxiLib.Module Handlers

        public void DCHStartModuleControllerBootloader(Byte[] commandMessage)
        {
            // A start command replaces any earlier bootloader object, so a new session starts from
            // a fresh instance.
            _moduleControllerBootLoader = new ModuleControllerBootLoader(DeviceID, this.Connector);
            _moduleControllerBootLoader.StartBootLoaderMode();
        }

        public void DCHModuleControllerBootloaderWritePageChunk(Byte[] commandMessage)
        {
            // Chunk, flash and finalize are valid only after the start command; before it each one
            // is answered with InvalidCommand.
            if (_moduleControllerBootLoader != null)
            {
                _moduleControllerBootLoader.WritePageChunkCommand(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }

        public void DCHModuleControllerBootloaderFlashPage(Byte[] commandMessage)
        {
            if (_moduleControllerBootLoader != null)
            {
                _moduleControllerBootLoader.FlashPageCommand(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }

        public void DCHModuleControllerBootloaderFinalize(Byte[] commandMessage)
        {
            if (_moduleControllerBootLoader != null)
            {
                _moduleControllerBootLoader.FinalizeCommand(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }
        //}}}
        #endregion PyxiLib.Module Handlers

        #region ICubieIIBootloader Members

        public void DCHStartCubieIIBootloader(Byte[] commandMessage)
        {
            // The bootloader receives the connector and this device and handles the start message
            // itself. Later block commands go to this same instance until another start replaces
            // it.
            _cubieIIBootloader = new CubieIIBootloader(this.Connector, this);
            _cubieIIBootloader.StartCubieIIBootloader(commandMessage);
        }

        public void DCHCubieIIEraseBlock(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIEraseBlock(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }

        public void DCHCubieIIWriteBlock(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIWriteBlock(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }

        public void DCHCubieIIFinalize(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIFinalize(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }

        public void DCHCubieIIReset(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIReset(commandMessage);
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
            }
        }
        #endregion ICubieIIBootloader Members

        /// <summary>
        /// Used when a close is set to fail: it reopens the device and grid, reports DeviceOpened
        /// for drawer 1 and raises a status change. It does nothing when the device is already
        /// open.
        /// </summary>
        protected override void ForceOpen()
        {
            if (!open)
            {
                this.SetOpen(true);
                moabGridControl.Open();
                Connector.SendException(DeviceID, ExceptionType.DeviceOpened, new Object[] { (byte)1 });
                this.OnStatusChange();
            }
        }

        /// <summary>
        /// Expects exactly four bytes, with byte 2 equal to 1 and byte 3 a flag for ignoring the
        /// open state. For example, {x, x, 1, 0} on an open drawer gives DrawerOpen, while {x, x,
        /// 1, 1} goes ahead.
        /// </summary>
        public override void DCHPopDevice(Byte[] commandMessage)
        {
            // validate command parameters
            ErrorCode validateError = ErrorCode.Success;
            Boolean ignoreState = false;

            if (commandMessage.Length == 4)
            {
                if (commandMessage[2] != 1)
                {
                    validateError = ErrorCode.IllegalValue;
                }

                // Read even when byte 2 is wrong. The open-state test below runs last and
                // overwrites any earlier code, so a bad length on an open drawer is reported as
                // DrawerOpen.
                ignoreState = Convert.ToBoolean(commandMessage[3]);
            }
            else
            {
                validateError = ErrorCode.IllegalNumberArgs;
            }

            if ((open == true) && (ignoreState == false))
            {
                validateError = ErrorCode.DrawerOpen;
            }

            if (validateError == ErrorCode.Success)
            {
                // Replies CommandInProgress first; the final result arrives later as a
                // CommandCompleted exception.
                Connector.SendCommandReply(ErrorCode.CommandInProgress, null);

                // Waits 300 ms on the calling thread before acting.
                System.Threading.Thread.Sleep(300);

                ErrorCode failed;
                // ShouldFail assigns failed in both outcomes, and CommandCompleted reports that
                // value. The drawer is popped and the grid opened only when no open failure is
                // configured.
                if (failureConditions.ShouldFail(DeviceFailureType.Open, out failed) == false)
                {
                    PopDevice(); // in the derived device handle firing any change events for relevant status
                    moabGridControl.Open(); // always open a cubie drawer
                    this.OnStatusChange();  // notify any client status changed
                }

                // always complete
                Connector.SendException(DeviceID, ExceptionType.CommandCompleted, new Object[] { (UInt16)failed });
            }
            else
            {
                Connector.SendCommandReply(validateError, null);
            }
        }

        #region GetStatus

        /// <summary>
        /// Bytes 2 to 4 select the level. drawer equal to CubieTargetID.Module means the module,
        /// row 0 means the drawer, pocket equal to CubieTargetID.Row means a whole row, and
        /// anything else means one pocket. The tests run in that order, so a module target ignores
        /// row and pocket. The message must have at least five bytes.
        /// </summary>
        public override void DCHGetStatus(Byte[] commandMessage)
        {
            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket = commandMessage[4];

            Byte[] statusBytes = null;

            if (drawer == CubieTargetID.Module)
            {
                statusBytes = GetModuleStatus();
            }
            else if (row == 0)
            {
                statusBytes = GetDrawerStatus(drawer);
            }
            else if (pocket == CubieTargetID.Row)
            {
                statusBytes = GetRowStatus(drawer, row);
            }
            else
            {
                statusBytes = GetPocketStatus(drawer, row, pocket);
            }

            Connector.SendCommandReply(ErrorCode.Success, statusBytes);
        }

        #region ReleaseHooks

        /// <summary>
        /// Needs six bytes: drawer, row and two pockets. The two pockets are released in turn, each
        /// mapped to its grid position.
        /// </summary>
        public void DCHReleaseHooks(Byte[] commandMessage)
        {
            if (commandMessage != null)
            {
                if (commandMessage.Length < 6)
                {
                    Connector.SendCommandReply(ErrorCode.IllegalNumberArgs, null);
                    return;
                }
            }

            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket1 = commandMessage[4];
            Byte pocket2 = commandMessage[5];

            // All four conditions must hold. A module-level address, a drawer-level address (row
            // 0), pocket1 equal to CubieTargetID.Row or two equal pockets each get IllegalValue.
            if (drawer != CubieTargetID.Module && row != 0 && pocket1 != CubieTargetID.Row &&
                (pocket2 != pocket1))
            {
                Connector.SendCommandReply(ErrorCode.CommandInProgress, null);

                // Waits one second on the calling thread between the in-progress reply and the
                // release.
                System.Threading.Thread.Sleep(1000);

                // Row 2, pocket 1 maps to 1 + (2 - 1) * 5 = 6. The second release is skipped when
                // the first fails or when pocket2 equals CubieTargetID.Row, so a single pocket can
                // be released by sending Row as pocket2.
                ErrorCode ec = moabGridControl.PopCubie(pocket1 + (row - 1) * 5, true);
                            
                if ((ec == ErrorCode.Success) && (pocket2 != CubieTargetID.Row))
                {
                    ec = moabGridControl.PopCubie(pocket2 + (row - 1) * 5, true);
                }

                Connector.SendException(DeviceID, ExceptionType.CommandCompleted, new object[] { (UInt16)ec });
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue, null);
            }
        }

        #endregion ReleaseHooks

        /// <summary>
        /// Module-level status is three zero bytes.
        /// </summary>
        private Byte[] GetModuleStatus()
        {
            return new Byte[3] {0, 0, 0};
        }

        /// <summary>
        /// Four bytes: the open position, the door status, then two zeros.
        /// </summary>
        private Byte[] GetDrawerStatus(Byte drawer)
        {
            List<Byte> status = new List<Byte>()
            {
                moabGridControl.ComputeOpenPosition()
            
            };

            // Bit 0 is always set, and 2 is added unless the grid Status is 1, so the door byte is
            // 1 when Status is 1 and 3 otherwise.
            byte doorStatus = (byte)(((moabGridControl.Status == 1) ? 0 : 2) | 1);
            status.Add(doorStatus);
            status.Add(0);
            status.Add(0);
            return status.ToArray();
        }

        /// <summary>
        /// Layout: a 0 in place of the drawer position, the row's communication and lid bitmasks,
        /// two zeros, then three bytes from GetPocketStatus for each of the five pockets, 20 bytes
        /// in all.
        /// </summary>
        private Byte[] GetRowStatus(Byte drawer, Byte row)
        {
            List<Byte> retval = new List<Byte>();

            retval.Add(0); // skipping drawer position

            // get all the moab status
            Byte communicationStatus; 
            Byte lidStatus;
            GetPocketStatusBytes(row, out communicationStatus, out lidStatus);

            // add the row status
            retval.Add(communicationStatus);
            retval.Add(lidStatus);

            retval.Add(0); // no target for the row
            retval.Add(0); // no nested row

            for (int staticCount = 0; staticCount < 5; ++staticCount)  // in real life we would parametize this for number of pockets but in test harness we don't have it
            {
                // Each pocket call re-reads the whole grid status and rebuilds the row masks, so
                // the row answer costs five extra status reads.
                retval.AddRange(GetPocketStatus(drawer, row, (Byte)(staticCount + 1)));
            }

            return retval.ToArray();
        }

        /// <summary>
        /// Builds one bit per pocket of the row: bit i is set when pocket i + 1 has the
        /// communication or lid flag. row must be at least 1, and the status array must reach the
        /// row's last index.
        /// </summary>
        private void GetPocketStatusBytes(Byte row, out Byte communicationStatus, out Byte lidStatus)
        {
            communicationStatus = lidStatus = 0;
            Byte[] statusBytes = moabGridControl.GetAllCubieStatus();

            for (int i = 0; i < 5; ++i)  // in real life we would parameterize this for number of pockets but in test harness we don't have it
            {
                // Row 2 reads status indexes 5 to 9. A lid open only on its third pocket gives
                // lidStatus 0b00100 = 4.
                int position0 = i + (row - 1) * 5;
                byte status = statusBytes[position0];

                if ((status & CubieStatusMask.CommunicationStatus) != 0)
                {
                    communicationStatus |= (byte)(1 << i);
                }

                if ((status & CubieStatusMask.LidStatus) != 0)
                {
                    lidStatus |= (byte)(1 << i);
                }
            }
        }

        /// <summary>
        /// Three bytes: CubieStatusMask.LidStatus when the pocket's lid bit is set and 0 otherwise,
        /// followed by two zeros.
        /// </summary>
        private Byte[] GetPocketStatus(Byte drawer, Byte row, Byte pocket)
        {
            List<Byte> retval = new List<Byte>();
            Byte communicationStatus;
            Byte lidStatus;
            GetPocketStatusBytes(row, out communicationStatus, out lidStatus);

            // pocket is 1-based, so pocket 3 tests bit 2 (value 4) of the row's lid mask.
            Boolean isLidOpen = ((lidStatus & (1 << (pocket - 1))) != 0);
            retval.Add((isLidOpen) ? CubieStatusMask.LidStatus : (Byte)(0));
            retval.Add(0); // communication error
            retval.Add(0); // no target

            return retval.ToArray();
        }
        #endregion

        #region GetConfiguration
        /// <summary>
        /// Uses the same level selection as DCHGetStatus. The chosen structure is wrapped in
        /// GetConfigurationReplyArgs and sent as a success reply.
        /// </summary>
        public void DCHGetConfiguration(Byte[] commandMessage)
        {
            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket = commandMessage[4];

            DeviceMessages.ConfigurationInformationDeviceStructure config = null;
            if (drawer == CubieTargetID.Module)
            {
                config = GetModuleConfiguration();
            }
            else if (row == 0)
            {
                config = GetDrawerConfiguration(drawer);
            }
            else if (pocket == CubieTargetID.Row)
            {
                config = GetRowConfiguration(drawer, row);
            }
            else
            {
                config = GetPocketConfiguration(drawer, row, pocket);
            }

            DeviceMessages.Shared.GetConfigurationReplyArgs replyArgs = new DeviceMessages.Shared.GetConfigurationReplyArgs(config);
            Connector.SendCommandReply(ErrorCode.Success, replyArgs.GetBytes());
        }
        #endregion
        //}}}

        #region Configuration Read segment to give drawer capabilities
        public void DCHConfigRead(Byte[] commandMessage)
        {
            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket = commandMessage[4];

            // Answers only byte 5 equal to 1 addressed to drawer 1, row 0 and pocket
            // CubieTargetID.Row; any other request gets IllegalValue. The defaults below are the
            // rig-type values.
            if ((commandMessage[5] == 1) &&
                (drawer == 1) && (row == 0) && (pocket == CubieTargetID.Row))
            {
                Byte numberOfCubieRows = 3;
                Byte numberOfCubieColumns = 5;
                Byte numberOfCubieDrawers = 6;
                Byte widthOfCubieDrawer = 57;
                Byte heightOfCubieDrawer = 18;

                // Any non-rig type gets 5 rows, 5 columns, 4 drawers and height 18. Its width is
                // 94 for MiniIntelliPakModule and 96 otherwise.
                if (DeviceType != (Byte)DeviceTypes.FullHeightCubieIIModule_M4WCamX_RIG)
                {
                    numberOfCubieRows = 5;
                    numberOfCubieColumns = 5;
                    numberOfCubieDrawers = 4;
                    widthOfCubieDrawer = (DeviceType == (Byte)DeviceTypes.MiniIntelliPakModule) ? (Byte)94 : (Byte)96;
                    heightOfCubieDrawer = 18;
                }

                DeviceMessages.CubieII.ConfigurationReadDrawerParametersReplyArgs replyArgs = new DeviceMessages.CubieII.ConfigurationReadDrawerParametersReplyArgs(
                        numberOfCubieRows,              //UInt08 NumberOfCubieRows = 0;
                        numberOfCubieColumns,           //UInt08 NumberOfCubieColumns = 0;
                        numberOfCubieDrawers,           //UInt08 NumberOfCubieDrawers = 0;
                        widthOfCubieDrawer,             //UInt08 WidthOfCubieDrawer = 0;
                        heightOfCubieDrawer);           //UInt08 HeightOfCubieDrawer = 0;

                Connector.SendCommandReply(ErrorCode.Success, replyArgs.GetBytes());
            }
            else
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue, null);
            }
        }
        #endregion

        #region ConfigurationInformation
        /// <summary>
        /// Lists two boards: the module controller under this DeviceID and the drawer under
        /// _drawerDeviceID. Both get the same version object, with all four version bytes set to
        /// 0xAA.
        /// </summary>
        public DeviceMessages.ConfigurationInformationDeviceStructure GetModuleConfiguration()
        {
            DeviceMessages.HWFWVersionInformation hwFwInfo =
                new DeviceMessages.HWFWVersionInformation(new DeviceMessages.VersionInformation(0xAA, 0xAA), new DeviceMessages.VersionInformation(0xAA, 0xAA));

            DeviceMessages.DeviceInformationDeviceStructure controllerInfo =
                new DeviceMessages.DeviceInformationDeviceStructure(CdmpBusType.PyxiComputer, this.DeviceID, (UInt16)DeviceTypeAsEnum, 0, 0, DeviceMessages.DeviceAddressInformation.DeviceIndexSingle, 2, 1, 0, hwFwInfo, new DeviceMessages.ManufacturerInformation());

            List<DeviceMessages.DeviceInformationDeviceStructure> boardList = new List<DeviceMessages.DeviceInformationDeviceStructure>() { controllerInfo, };

            Byte numRows = 1;

            BusDeviceType deviceType = BusDeviceType.CubieIICarousel;
            // The rig type reports the drawer as CubieIDrawer with NumRows. Other types report
            // CubieIICarousel with 1.
            if (DeviceTypeAsEnum == DeviceTypes.FullHeightCubieIIModule_M4WCamX_RIG)
            {
                deviceType = BusDeviceType.CubieIDrawer;
                numRows = this.NumRows;
            }

            DeviceMessages.DeviceInformationDeviceStructure drawerInfo =
                new DeviceMessages.DeviceInformationDeviceStructure(CdmpBusType.CubieDrawer, _drawerDeviceID, (UInt16)deviceType, 0, DeviceMessages.DeviceAddressInformation.DeviceIndexDrawer, numRows, 2, 0, 0, hwFwInfo, new DeviceMessages.ManufacturerInformation());

            boardList.Add(drawerInfo);

            DeviceMessages.ConfigurationInformationDeviceStructure retval = new DeviceMessages.ConfigurationInformationDeviceStructure(boardList);
            return retval;

        }

        /// <summary>
        /// One entry per row, carrying that row's serial and its 1-based index. The drawer argument
        /// is not read.
        /// </summary>
        public DeviceMessages.ConfigurationInformationDeviceStructure GetDrawerConfiguration(Byte drawer)
        {
            DeviceMessages.HWFWVersionInformation hwFwInfo =
                new DeviceMessages.HWFWVersionInformation(new DeviceMessages.VersionInformation(0xAA, 0xAA), new DeviceMessages.VersionInformation(0xAA, 0xAA));

            List<DeviceMessages.DeviceInformationDeviceStructure> boardList = new List<DeviceMessages.DeviceInformationDeviceStructure>();

            // Rig type rows are reported as CubieIIRow and all other types as CubieIIRow2.
            var deviceType = (DeviceTypeAsEnum == DeviceTypes.FullHeightCubieIIModule_M4WCamX_RIG)
                ? BusDeviceType.CubieIIRow
                : BusDeviceType.CubieIIRow2;

            for (int i = 0; i < NumRows; ++i)
            {
                DeviceMessages.DeviceInformationDeviceStructure rowInfo =
                   new DeviceMessages.DeviceInformationDeviceStructure(CdmpBusType.CubieDrawer, _rowDeviceIDs[i], (UInt16)deviceType, 0, (Byte)(i + 1), DeviceMessages.CubieDrawerAddressInformation.NumberOfPocketsSingle, /*NumberOfPockets*/ 0, 1, 0, hwFwInfo, new DeviceMessages.ManufacturerInformation());

                boardList.Add(rowInfo);
            }

            DeviceMessages.ConfigurationInformationDeviceStructure retval = new DeviceMessages.ConfigurationInformationDeviceStructure(boardList);
            return retval;
        }

        /// <summary>
        /// Walks the five pockets of rowNumber and adds an entry only for the pockets where
        /// GetCubieInfo succeeds, so empty pockets are left out of the list.
        /// </summary>
        public DeviceMessages.ConfigurationInformationDeviceStructure GetRowConfiguration(Byte drawer, Byte rowNumber)
        {
            Byte[] statuses = moabGridControl.GetAllCubieStatus();

            List<DeviceMessages.DeviceInformationDeviceStructure> boardList = new List<DeviceMessages.DeviceInformationDeviceStructure>();
            for (int i = 0; i < 5; ++i)  // in real life we would parameterize this for number of pockets but in test harness we don't have it
            {
                int position0 = i + (rowNumber - 1) * 5;

                Byte[] cubieData;
                if (moabGridControl.GetCubieInfo((Byte)(position0 + 1), out cubieData) == ErrorCode.Success)
                {
                    // The size comes from the pocket's status byte masked with SizeStatus, and
                    // GetCubieOffset turns it into the offset field.
                    var cubieSize = (Byte)(statuses[position0] & CubieStatusMask.SizeStatus);
                    Byte cubieSizeOffset = GetCubieOffset(cubieSize);
                    DeviceMessages.HWFWVersionInformation hwFwInfo =
                        new DeviceMessages.HWFWVersionInformation(new DeviceMessages.VersionInformation(cubieData[2], cubieData[3]), new DeviceMessages.VersionInformation(cubieData[4], cubieData[5]));

                    // In cubieData, bytes 2-3 and 4-5 become the two version pairs, and the five
                    // bytes from offset 6 become the pocket's UInt40 ID. For example, rowNumber 2
                    // with i 0 reads status index 5 and grid position 6.
                    UInt40 deviceId = UInt40.FromByteArray(cubieData, 6);
                    DeviceMessages.DeviceInformationDeviceStructure deviceInfo =
                       new DeviceMessages.DeviceInformationDeviceStructure(CdmpBusType.CubieDrawer, deviceId, (UInt16)BusDeviceType.CubieIIPocket, 0, (Byte)(i + 1), cubieSize, 2, 1, cubieSizeOffset, hwFwInfo, new DeviceMessages.ManufacturerInformation());
                    boardList.Add(deviceInfo);
                }
            }

            DeviceMessages.ConfigurationInformationDeviceStructure retval = new DeviceMessages.ConfigurationInformationDeviceStructure(boardList);
            return retval;
        }

        public DeviceMessages.ConfigurationInformationDeviceStructure GetPocketConfiguration(Byte drawer, Byte rowNumber, Byte pocket)
        {
            Byte[] statuses = moabGridControl.GetAllCubieStatus();

            List<DeviceMessages.DeviceInformationDeviceStructure> boardList = new List<DeviceMessages.DeviceInformationDeviceStructure>();
            // Converts the 1-based pocket and row into a 0-based index: row 3, pocket 2 gives 1 +
            // 10 = 11, and grid position 12.
            int position0 = pocket - 1 + (rowNumber - 1) * 5;
            {
                Byte[] cubieData;
                if (moabGridControl.GetCubieInfo((Byte)(position0 + 1), out cubieData) == ErrorCode.Success)
                {
                    var cubieSize = (Byte)(statuses[position0] & CubieStatusMask.SizeStatus);
                    Byte cubieSizeOffset = GetCubieOffset(cubieSize);
                    DeviceMessages.HWFWVersionInformation hwFwInfo =
                        new DeviceMessages.HWFWVersionInformation(new DeviceMessages.VersionInformation(cubieData[2], cubieData[3]), new DeviceMessages.VersionInformation(cubieData[4], cubieData[5]));

                    UInt40 deviceId = UInt40.FromByteArray(cubieData, 6);
                    // Differs from the row form by using CdmpBusType.Device, the pocket number as
                    // the index and GetCubieHeight instead of the fixed 2. The list is empty when
                    // GetCubieInfo fails.
                    DeviceMessages.DeviceInformationDeviceStructure deviceInfo =
                       new DeviceMessages.DeviceInformationDeviceStructure(CdmpBusType.Device, deviceId, (UInt16)BusDeviceType.CubieIIPocket, 0, pocket, cubieSize, moabGridControl.GetCubieHeight((Byte)(position0 + 1)), 1, cubieSizeOffset, hwFwInfo, new DeviceMessages.ManufacturerInformation());
                    boardList.Add(deviceInfo);
                }
            }

            DeviceMessages.ConfigurationInformationDeviceStructure retval = new DeviceMessages.ConfigurationInformationDeviceStructure(boardList);
            return retval;
        }

        /// <summary>
        /// Size 3 gives 1, size 5 gives 2, and any other size gives 0.
        /// </summary>
        private byte GetCubieOffset(Byte size)
        {
            byte retval = 0;
            if (size == 3)
            {
                retval = 1;
            }
            else if (size == 5)
            {
                retval = 2;
            }

            return retval;
        }
        #endregion

        #region DeviceStructure
        /// <summary>
        /// Only byte 3 of the message is used; it becomes the grid's notify position, which
        /// OpenToTarget opens to.
        /// </summary>
        public void DCHSetDrawerTarget(Byte[] commandMessage)
        {
            moabGridControl.NotifyPosition = commandMessage[3];
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        #endregion

        #region  All Cubie Status and Cubie Info

        public void DCHGetAllCubieStatus(Byte[] commandMessage)
        {
        }

        public void DCHGetCubieInfo(Byte[] commandMessage)
        {
        }
        #endregion

        #region PopCubieLid
        /// <summary>
        /// Needs exactly six bytes: drawer, row, pocket and an ignore-state flag.
        /// </summary>
        public void DCHPopCubieLid(byte[] commandMessage)
        {
            if (commandMessage.Length != 6)
            {
                Connector.SendCommandReply(ErrorCode.IllegalNumberArgs, null);
                return;
            }

            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket = commandMessage[4];
            Boolean ignoreCubieState = Convert.ToBoolean(commandMessage[5]);

            // drawer must be 1. row must not equal CubieTargetID.Module or exceed NumRows, and
            // pocket must not equal CubieTargetID.Module or exceed 5.
            var maxRow = NumRows;
            if (drawer != 1 || row == CubieTargetID.Module || row > maxRow ||
                pocket == CubieTargetID.Module | pocket > 5)
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue, null);
            }
            else
            {
                int position1 = pocket + (row - 1) * 5;
                // The grid's CanPopCubieLid check runs before any in-progress reply, so a refused
                // pop gets a single direct error reply.
                ErrorCode validError = moabGridControl.CanPopCubieLid(position1, ignoreCubieState);
                if (validError != ErrorCode.Success)
                {
                    Connector.SendCommandReply(validError, null);
                }
                else
                {
                    Connector.SendCommandReply(ErrorCode.CommandInProgress, null);
                    // The pop result is sent in CommandCompleted together with fixed lid timing. A
                    // LatchClosedAfterLidOpened message with its own fixed values follows, then a
                    // status change.
                    ErrorCode popcubieLid = moabGridControl.PopCubieLid(position1, ignoreCubieState);

                    DeviceMessages.CubieII.LIDOpeningMuscleWireTimingInformationReplyArgs lidTiming =
                        new DeviceMessages.CubieII.LIDOpeningMuscleWireTimingInformationReplyArgs(
                            (byte)DeviceMessages.CubieII.MuscleWireErrorCode.NoError,        //UByte ErrorDetected;
                            (ushort)277,            //UInt16 HoldDownTime;
                            (ushort)329,            //UInt16 TimeoutTime;
                            (ushort)0,              //UInt16 ReleaseTime;
                            (ushort)0,              //UInt16 LatchPrepTime;
                            (ushort)1290);          //UInt16 MaxCurrent

                    Connector.SendException(DeviceID, ExceptionType.CommandCompleted, new Object[] { (UInt16)popcubieLid, lidTiming.GetBytes() });

                    // In integer arithmetic, 3240 / 10 and 11670 / 10 evaluate to 324 and 1167.
                    DeviceMessages.CubieII.PocketLatchClosedAfterLidOpenedMessageArgs latchclosed = 
                        new DeviceMessages.CubieII.PocketLatchClosedAfterLidOpenedMessageArgs(drawer, row, pocket, 
                            ((UInt16)DeviceMessages.CubieII.MuscleWireErrorCode.NoError), (ushort)277, (ushort)(3240 / 10), (ushort)(11670 / 10), (ushort)0, (ushort)1290);
                    Connector.SendException(DeviceID, ExceptionType.LatchClosedAfterLidOpened, new object[] { latchclosed.GetBytes() });
                    OnStatusChange();
                }
            }
        }
        #endregion

        #region MuscleWireTiming
        /// <summary>
        /// Returns fixed timing data without checking the message beyond reading bytes 2 to 4.
        /// Pocket 0 gets release timing and any other pocket gets lid timing. Here (ushort)114 * 10
        /// is 1140 and 89.5 * 10 is 895.
        /// </summary>
        public void DCHMuscleWireTiming(Byte[] commandMessage)
        {
            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket = commandMessage[4];

            DeviceMessages.CubieII.LIDOpeningMuscleWireTimingInformationReplyArgs lidTiming =
                new DeviceMessages.CubieII.LIDOpeningMuscleWireTimingInformationReplyArgs(
                    0,        //UByte ErrorDetected;
                    (ushort)290,     //UInt16 HoldDownTime;
                    (ushort)345,     //UInt16 TimeoutTime;
                    (ushort)114 * 10,              //UInt16 ReleaseTime;
                    (ushort)0,              //UInt16 LatchPrepTime;
                    (ushort)0);   //UInt16 MaxCurrent

            DeviceMessages.CubieII.ReleaseMuscleWireTimingInformationReplyArgs releaseTiming =
                new DeviceMessages.CubieII.ReleaseMuscleWireTimingInformationReplyArgs
                    {
                        ErrorCode = DeviceMessages.CubieII.MuscleWireErrorCode.NoError, //MuscleWireErrorCode ErrorCode;
                        ReleaseTime = (UInt16) (89.5*10), //UInt16 ReleaseTime;
                        TimeoutTime = (UInt16) (2000), //UInt16 TimeoutTime;
                        CoolDown = (UInt16) (3 *1000), //UInt16 CoolDown;
                        PocketHookPosition = (Byte) 10, //UInt08 PocketHookPosition;
                    };

            Byte[] data = (pocket == 0) ? releaseTiming.GetBytes() : lidTiming.GetBytes();
            Connector.SendCommandReply(ErrorCode.Success, data);
        }
        #endregion

        #region PopCubie
        /// <summary>
        /// Uses the same address checks as DCHPopCubieLid but has no length check and no grid
        /// pre-check.
        /// </summary>
        public void DCHPopCubie(Byte[] commandMessage)
        {
            Byte drawer = commandMessage[2];
            Byte row = commandMessage[3];
            Byte pocket = commandMessage[4];

            var maxRow = NumRows;
            if (drawer != 1 || row == CubieTargetID.Module || row > maxRow || pocket == CubieTargetID.Module | pocket > 5)
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue, null);
            }
            else
            {
                // After the in-progress reply and a one-second wait, CommandCompleted carries the
                // pop result, the pocket number and release timing, in which TimeoutTime 200 * 10
                // is 2000.
                int position1 = pocket + (row - 1) * 5;
                Connector.SendCommandReply(ErrorCode.CommandInProgress, null);
                System.Threading.Thread.Sleep(1000);
                ErrorCode popCubie = moabGridControl.PopCubie(position1, false);

                DeviceMessages.CubieII.ReleaseMuscleWireTimingInformationReplyArgs releaseTiming =
                new DeviceMessages.CubieII.ReleaseMuscleWireTimingInformationReplyArgs
                {
                    ErrorCode = DeviceMessages.CubieII.MuscleWireErrorCode.NoError, //MuscleWireErrorCode ErrorCode;
                    ReleaseTime = (UInt16)(89.5 * 10), //UInt16 ReleaseTime;
                    TimeoutTime = (UInt16)(200 * 10), //UInt16 TimeoutTime;
                    CoolDown = (UInt16)(3 * 1000), //UInt16 CoolDown;
                    PocketHookPosition = (Byte)10, //UInt08 PocketHookPosition;
                };

                Connector.SendException(DeviceID, ExceptionType.CommandCompleted, new Object[] { (UInt16)popCubie, pocket, releaseTiming.GetBytes() });
                OnStatusChange();
            }
        }
        #endregion

        #region ReadMemory
        /// <summary>
        /// Exactly nine bytes: drawer, row, pocket, then 16-bit offset and count, which
        /// BitConverter reads in the machine's byte order. Every check runs in turn and a later
        /// failure overwrites an earlier one, so the reply carries the last failure found.
        /// </summary>
        public override void DCHReadMemory(byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length != 9)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                int position1 = 0; // this is Moab 1-based position
                Byte drawer = commandMessage[2];
                Byte row = commandMessage[3];
                Byte pocket = commandMessage[4];
                UInt16 offset = BitConverter.ToUInt16(commandMessage, 5);
                UInt16 count = BitConverter.ToUInt16(commandMessage, 7);

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                // Computed and checked for communication even when the address test failed; the
                // final code still decides whether any data is read.
                position1 = pocket + (row - 1) * 5;
                if ((moabGridControl.GetCubieStatus(position1) & CubieStatusMask.CommunicationStatus) == 0)
                {
                    validateErrorCode = ErrorCode.CubieCommError;
                }

                // The sum is computed as int, so it cannot wrap. For example, offset 10 with count
                // 20 needs MemorySize of at least 30.
                if (offset >= NVMContainer.MemorySize || (offset + count) > NVMContainer.MemorySize)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                // The reply goes out before any data. On success the data follows as IncomingData
                // events, and a count of 0 sends the reply with no events.
                Connector.SendCommandReply(validateErrorCode, null);


                if (validateErrorCode == ErrorCode.Success)
                {
                    // start off an asynchronous task to perform the read since the code within does a BeginInvoke into 
                    // the uithread - async operation was the only way to reconcile this need

                    Task.Factory.StartNew(() =>
                    {
                        // Splits the read into chunks of at most MaxSegmentByteCount. For example,
                        // offset 10 with count 250 reads 120 bytes at 10, 120 at 130 and 10 at
                        // 250, one event each.
                        UInt16 segmentCount = 0;
                        UInt16 segmentStart = offset;
                        UInt16 remainingBytes = count;
                        while (remainingBytes > 0)
                        {
                            segmentCount = (ushort)Math.Min(remainingBytes, MaxSegmentByteCount);
                            Byte[] segmentData = new Byte[segmentCount];
                            moabGridControl.ReadCubie(position1, segmentStart, segmentData);
                            DeviceMessages.CubieII.ReadMemoryEventMessageArgs evArgs =
                                new DeviceMessages.CubieII.ReadMemoryEventMessageArgs(drawer, row,
                                    pocket, 0, segmentStart, segmentData);
                            Connector.SendException(DeviceID, ExceptionType.IncomingData, new Object[] { evArgs.GetBytes() });
                            segmentStart += segmentCount;
                            remainingBytes -= segmentCount;
                        }
                    });


                }
            }
        }
        #endregion ReadMemory

        #region WriteMemory
        /// <summary>
        /// Needs at least eight bytes: drawer, row, pocket, a 16-bit offset and a one-byte count.
        /// Unlike DCHReadMemory, the write happens before the single reply.
        /// </summary>
        public override void DCHWriteMemory(byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length < 8)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                int position1 = 0; // this is Moab 1-based position
                Byte drawer = commandMessage[2];
                Byte row = commandMessage[3];
                Byte pocket = commandMessage[4];
                UInt16 offset = BitConverter.ToUInt16(commandMessage, 5);
                Byte count = commandMessage[7];

                // The count must equal the bytes after the 8-byte header, so a 12-byte message
                // must carry count 4.
                int dataCount = commandMessage.Length - 8;

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5 ||
                    dataCount != count)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                position1 = pocket + (row - 1) * 5;
                if ((moabGridControl.GetCubieStatus(position1) & CubieStatusMask.CommunicationStatus) == 0)
                {
                    validateErrorCode = ErrorCode.CubieCommError;
                }

                // Checked after the address and communication tests; when more than one check
                // fails, the reply carries the last one.
                if (offset >= NVMContainer.MemorySize || (offset + count) > NVMContainer.MemorySize)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                if (validateErrorCode == ErrorCode.Success)
                {
                    Byte[] data = new Byte[count];
                    Array.Copy(commandMessage, 8, data, 0, data.Length);
                    moabGridControl.WriteCubie(position1, offset, data);
                }

                Connector.SendCommandReply(validateErrorCode, null);
            }
        }
        #endregion WriteMemory

        #region FileSystemRead
        /// <summary>
        /// Reads the whole file from the grid first. On success the reply carries its length as
        /// UInt16, and the contents follow as ReadFileDataUpload events.
        /// </summary>
        public void DCHFileSystemRead(byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length < 6)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                Byte drawer = commandMessage[2];
                Byte row = commandMessage[3];
                Byte pocket = commandMessage[4];
                Byte fileId = commandMessage[5];

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                int position1 = pocket + (row - 1) * 5;

                Byte[] fileData = null;
                if (validateErrorCode == ErrorCode.Success)
                {
                    validateErrorCode = moabGridControl.ReadFile(position1, fileId, out fileData);
                }
                
                // fileData is read only on success; a failed read replies with the code alone.
                Connector.SendCommandReply(validateErrorCode, 
                    (validateErrorCode == ErrorCode.Success) ? new object[] { (UInt16)fileData.Length } : null);

                if (validateErrorCode == ErrorCode.Success)
                {
                    // start off an asynchronous task to perform the read since the code within does a BeginInvoke into 
                    // the uithread - async operation was the only way to reconcile this need

                    Task.Factory.StartNew(() =>
                    {
                        // Chunks hold at most MaxReadFileSegmentByteCount bytes. A 250-byte file
                        // goes out as 110, 110 and 30 bytes at starts 0, 110 and 220, and only the
                        // third is flagged last. An empty file sends no events.
                        UInt16 segmentCount = 0;
                        UInt16 segmentStart = 0;
                        int remainingBytes = fileData.Length;
                        while (remainingBytes > 0)
                        {
                            segmentCount = (ushort)Math.Min(remainingBytes, MaxReadFileSegmentByteCount);
                            byte[] messageData = new byte[segmentCount];
                            Array.Copy(fileData, segmentStart, messageData, 0, segmentCount);
                            Boolean isLastSegment = ((remainingBytes - segmentCount) == 0);
                            DeviceMessages.CubieII.ReadFileUploadEventMessageArgs evArgs =
                                new DeviceMessages.CubieII.ReadFileUploadEventMessageArgs(drawer, row,
                                    pocket, DeviceReplyCode.NoError, fileId, isLastSegment, segmentStart, messageData);
                            Connector.SendException(DeviceID, ExceptionType.ReadFileDataUpload, new Object[] { evArgs.GetBytes() });
                            segmentStart += segmentCount;
                            remainingBytes -= segmentCount;
                        }
                    });

                   
                }
            }
        }
        #endregion FileSystemRead

        #region FileSystemWrite
        /// <summary>
        /// The header is 11 bytes: address, file id, then 16-bit index and total file length, then
        /// a one-byte data length. Bytes beyond dataLength are ignored.
        /// </summary>
        public void DCHFileSystemWrite(Byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length < 11)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                byte drawer = commandMessage[2];
                byte row = commandMessage[3];
                byte pocket = commandMessage[4];
                byte fileId = commandMessage[5];
                UInt16 index = BitConverter.ToUInt16(commandMessage, 6);
                UInt16 fileLength = BitConverter.ToUInt16(commandMessage, 8);
                byte dataLength = commandMessage[10];
                // A short data part is rejected before the address checks, with one IllegalValue
                // reply.
                if ((commandMessage.Length - 11) < dataLength)
                {
                    Connector.SendCommandReply(ErrorCode.IllegalValue, null);
                    return;
                }

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                // The data is copied even for a bad address, but WriteFile is called only when
                // every check has passed.
                int position1 = pocket + (row - 1) * 5;
                Byte[] data = new Byte[dataLength];
                Array.Copy(commandMessage, 11, data, 0, dataLength);

                if (validateErrorCode == ErrorCode.Success)
                {
                    validateErrorCode = moabGridControl.WriteFile(position1, fileId, fileLength, index, data);
                }

                Connector.SendCommandReply(validateErrorCode, null);
            }
        }
        #endregion FileSystemWrite

        #region FileSystemDelete
        /// <summary>
        /// Deletes one file from the addressed pocket. The reply is the grid's result, or
        /// IllegalValue for a bad address.
        /// </summary>
        public void DCHFileSystemDelete(byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length < 6)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                Byte drawer = commandMessage[2];
                Byte row = commandMessage[3];
                Byte pocket = commandMessage[4];
                Byte fileId = commandMessage[5];

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                int position1 = pocket + (row - 1) * 5;
                if (validateErrorCode == ErrorCode.Success)
                {
                    validateErrorCode = moabGridControl.DeleteFile(position1, fileId);
                }

                Connector.SendCommandReply(validateErrorCode, null);
            }
        }
        #endregion FileSystemDelete

        #region FileSystemFormat
        /// <summary>
        /// Needs only the five address bytes.
        /// </summary>
        public void DCHFileSystemFormat(byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length < 5)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                Byte drawer = commandMessage[2];
                Byte row = commandMessage[3];
                Byte pocket = commandMessage[4];

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                int position1 = pocket + (row - 1) * 5;

                UInt16 numberOfFiles;
                if (validateErrorCode == ErrorCode.Success)
                {
                    // On success the reply carries the grid's result code and the number of files
                    // reported by Format.
                    validateErrorCode = moabGridControl.Format(position1, out numberOfFiles);
                    Connector.SendCommandReply(validateErrorCode, numberOfFiles);
                }
                else
                {
                    Connector.SendCommandReply(validateErrorCode, null);
                }
            }
        }
        #endregion FileSystemFormat

        #region DeviceReset
        /// <summary>
        /// Acknowledges with Success and changes no state.
        /// </summary>
        public void DCHDeviceReset(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        #endregion DeviceReset      

        #region FileSystemGetInfo
        public void DCHFileSystemGetInfo(byte[] commandMessage)
        {
            ErrorCode validateErrorCode = ErrorCode.Success;
            if (commandMessage.Length < 6)
            {
                validateErrorCode = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(validateErrorCode, null);
            }
            else
            {
                Byte drawer = commandMessage[2];
                Byte row = commandMessage[3];
                Byte pocket = commandMessage[4];
                Byte fileId = commandMessage[5];

                if (drawer != 1 ||
                    row < 1 || row > NumRows ||
                    pocket < 1 || pocket > 5)
                {
                    validateErrorCode = ErrorCode.IllegalValue;
                }

                int position1 = pocket + (row - 1) * 5;
                if (validateErrorCode == ErrorCode.Success)
                {
                    PocketFileInformation pfInfo;
                    // The grid's result code is sent together with pfInfo's bytes, whether or not
                    // that code is Success.
                    validateErrorCode = moabGridControl.GetFileInformation(position1, fileId, out pfInfo);
                    Connector.SendCommandReply(validateErrorCode, pfInfo.GetBytes());
                }
                else
                {
                    Connector.SendCommandReply(validateErrorCode, null);
                }
            }
        }
        #endregion FileSystemGetInfo

        #endregion Command Handlers

        #region Internal Event Handlers

        /// <summary>
        /// Closes the grid; DeviceClosed is reported by OnClosed, not here.
        /// </summary>
        protected override void OnDeviceClosed()
        {
            moabGridControl.Close();
        }


        /// <summary>
        /// Marks the device closed and reports DeviceClosed for drawer 1.
        /// </summary>
        protected void OnClosed(object sender, MoabEvent e)
        {
            this.SetOpen(false);
            Connector.SendException(DeviceID, ExceptionType.DeviceClosed, new Object[] { (Byte)1 });
            // now check for forcibly open
            ErrorCode failure;
            if (failureConditions.ShouldFail(DeviceFailureType.Close, out failure))
            {
                // When a close failure is configured, ForceOpen is posted with BeginInvoke, so it
                // runs on the control's UI thread after this handler returns.
                BeginInvoke(new Action(ForceOpen));
            }
        }

        /// <summary>
        /// Reports PastNotifyPosition with drawer 1 and the current open position.
        /// </summary>
        protected void OnAtTarget(object sender, MoabEvent e)
        {
            Connector.SendException(DeviceID, ExceptionType.PastNotifyPosition,
                new Object[] { (Byte)1, moabGridControl.ComputeOpenPosition()});
        }

        /// <summary>
        /// Inverse of pocket + (row - 1) * Columns, using the grid's Columns. With 5 columns,
        /// position 7 gives row 2, column 2, and position 5 gives row 1, column 5.
        /// </summary>
        private void RowColumnFromPosition(int pos1, out Byte row, out Byte col)
        {
            row = (Byte)(((pos1 - 1) / moabGridControl.Columns) + 1);
            col = (Byte)(((pos1 - 1) % moabGridControl.Columns) + 1);
        }

        /// <summary>
        /// Insertion, removal and lid events each report drawer 1 with the pocket's 1-based row and
        /// column, derived from the grid position the event carries.
        /// </summary>
        protected void OnCubieInserted(object sender, MoabEvent e)
        {
            Byte row;
            Byte col;
            RowColumnFromPosition(e.position1, out row, out col);
            Connector.SendException(DeviceID, ExceptionType.CubieInserted, new Object[] { (Byte)1, row, col});
        }

        protected void OnCubieRemoved(object sender, MoabEvent e)
        {
            Byte row;
            Byte col;
            RowColumnFromPosition(e.position1, out row, out col);
            Connector.SendException(DeviceID, ExceptionType.CubieRemoved, new Object[] { (Byte)1, row, col});
        }

        protected void OnCubieOpened(object sender, MoabEvent e)
        {
            Byte row;
            Byte col;
            RowColumnFromPosition(e.position1, out row, out col);
            Connector.SendException(DeviceID, ExceptionType.CubieLidOpened, new Object[] { (Byte)1, row, col});
        }

        protected void OnCubieClosed(object sender, MoabEvent e)
        {
            Byte row;
            Byte col;
            RowColumnFromPosition(e.position1, out row, out col);
            Connector.SendException(DeviceID, ExceptionType.CubieLidClosed, new Object[] { (Byte)1, row, col});
        }

        #endregion
    }
}
