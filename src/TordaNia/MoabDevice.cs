/*
 * A Windows Forms device control that hosts a grid of cubies and exposes it over a command
 * connector. Each constructor runs CommonInit, which builds the child controls, puts a "Populate
 * Drawer" menu item first and subscribes to the grid's events. The DCH handlers read fields from
 * the raw command bytes, call the grid control and reply through Connector. Grid events come back
 * through the On* handlers and are sent as exceptions. Serialization stores grid state next to
 * base state, and FixupCells runs once the whole object graph has been deserialized.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.Serialization;
namespace TordaNia
{
    [Serializable]
    [Device(DeviceDomainFlags.MedStation | DeviceDomainFlags.Davinci, 0x0003, "Half Height Cubie Matrix", DeviceBusType.PyxiBus)]
    public class MoabDevice : LatchDevice, ITargetable, ISerializable, IDeserializationCallback, ICubieDevice
    {

        private System.Windows.Forms.TrackBar trackBarOpen;
        private MoabGridControl moabGridControl;
        private CheckBox checkBoxEOOOCE;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Holds the lid-closed event deferred while the out-of-order checkbox is checked. Only the
        /// latest one is kept, because each new close overwrites it; it is sent and cleared when
        /// the drawer closes.
        /// </summary>
        private MoabEvent oooEvent = null;

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Save grid state
            moabGridControl.SaveState(info);
        }
        /// <summary>
        /// CommonInit must run before LoadState, because moabGridControl is only created inside
        /// InitializeComponent.
        /// </summary>
        public MoabDevice(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Restore (constructed) grid state
            CommonInit();
            moabGridControl.LoadState(info);
        }

        /// <summary>
        /// Runs after the whole serialized graph is rebuilt, so the grid can fix up cell references
        /// restored by LoadState.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
            moabGridControl.FixupCells();
        }

        public MoabDevice()
        {
            CommonInit();
        }

        public MoabDevice(uint DeviceID, DeviceAttribute attr) : base(DeviceID, attr)
        {
            CommonInit();
        }

        /// <summary>
        /// Shared by all three constructors, so every instance gets the same controls, menu and
        /// event wiring.
        /// </summary>
        private void CommonInit()
        {
            InitializeComponent();

            // Add a "Populate Drawer" item ahead of the common context menu
            MenuItem myMenu=new MenuItem("Populate Drawer",new EventHandler(PopulateDrawer_Clicked));
            // The new menu starts with Populate Drawer, then MergeMenu appends the items of the
            // existing contextMenu after it, and the field is replaced.
            ContextMenu myContextMenu=new ContextMenu(new MenuItem[]{myMenu});
            myContextMenu.MergeMenu(this.contextMenu);
            this.contextMenu=myContextMenu;
            moabGridControl.SetOpenTrackBar(trackBarOpen);
            moabGridControl.OpenPositionRange=85;
            moabGridControl.Closed+=new MoabEventHandler(OnClosed);
            moabGridControl.CubieInserted+=new MoabEventHandler(OnCubieInserted);
            moabGridControl.CubieRemoved+=new MoabEventHandler(OnCubieRemoved);
            moabGridControl.CubieOpened+=new MoabEventHandler(OnCubieOpened);
            moabGridControl.CubieClosed+=new MoabEventHandler(OnCubieClosed);
            moabGridControl.AtTarget+=new MoabEventHandler(OnAtTarget);
        }

        private void PopulateDrawer_Clicked(object sender, EventArgs args)
        {
            moabGridControl.PopulateGrid();
        }

        /// <summary>
        /// Only the designer container is disposed here; base.Dispose always runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.moabGridControl = new TordaNia.MoabGridControl();
            this.trackBarOpen = new System.Windows.Forms.TrackBar();
            this.checkBoxEOOOCE = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).BeginInit();
            this.SuspendLayout();
            // 
            // moabGridControl
            // 
            this.moabGridControl.AllowDrop = true;
            this.moabGridControl.BackColor = System.Drawing.Color.Linen;
            this.moabGridControl.Columns = 6;
            this.moabGridControl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moabGridControl.Location = new System.Drawing.Point(100, 120);
            this.moabGridControl.PocketType = TordaNia.PocketType.Legacy;
            this.moabGridControl.Name = "moabGridControl";
            this.moabGridControl.Rows = 5;
            this.moabGridControl.Size = new System.Drawing.Size(277, 341);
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
            // checkBoxEOOOCE
            // 
            this.checkBoxEOOOCE.AutoSize = true;
            this.checkBoxEOOOCE.Location = new System.Drawing.Point(145, 83);
            this.checkBoxEOOOCE.Name = "checkBoxEOOOCE";
            this.checkBoxEOOOCE.Size = new System.Drawing.Size(232, 20);
            this.checkBoxEOOOCE.TabIndex = 10;
            this.checkBoxEOOOCE.Text = "Emulate Out-of-order Close Events";
            this.checkBoxEOOOCE.UseVisualStyleBackColor = true;
            // 
            // MoabDevice
            // 
            this.Controls.Add(this.checkBoxEOOOCE);
            this.Controls.Add(this.trackBarOpen);
            this.Controls.Add(this.moabGridControl);
            this.Name = "MoabDevice";
            this.Size = new System.Drawing.Size(852, 499);
            this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
            this.Controls.SetChildIndex(this.moabGridControl, 0);
            this.Controls.SetChildIndex(this.trackBarOpen, 0);
            this.Controls.SetChildIndex(this.checkBoxEOOOCE, 0);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public void AddCubie(Cubie cubie, Int32 position1)
        {
            moabGridControl.AddCubie(cubie,position1);
        }

        public void CloseAllCubies()
        {
            moabGridControl.CloseAllCubies();
        }

        public void OpenToTarget()
        {
            moabGridControl.OpenToNotifyPosition();
        }

        /// <summary>
        /// The grid's OnPaste takes a flag: true only asks whether a paste is possible, and false
        /// performs it. CanScan and OnScan follow the same pattern.
        /// </summary>
        public override bool CanPaste()
        {
            return moabGridControl.OnPaste(true);
        }

        public override void OnPaste()
        {
            moabGridControl.OnPaste(false);
        }

        public override bool CanScan()
        {
            return moabGridControl.OnScan(true);
        }

        public override void OnScan()
        {
            moabGridControl.OnScan(false);
        }

        /// <summary>
        /// Three cases apply. Success with the drawer already open becomes DrawerOpen and nothing
        /// opens. Success with it closed opens the drawer. Any other code leaves the drawer as it
        /// is.
        /// </summary>
        public override void SendPopCommandResponse(bool forCommand, ErrorCode ec)
        {
            // If there is no error, then assume caller can populate the drawer
            if (ec == ErrorCode.Success)
            {
                if (moabGridControl.IsOpen)
                {
                    ec=ErrorCode.DrawerOpen;
                }
                else
                {
                    moabGridControl.Open();
                }
            }

            // A reply carrying status and open position is sent only when this responds to a
            // command.
            if (forCommand == true)
            {
                this.Connector.SendCommandReply(ec, new Object[] { moabGridControl.Status, moabGridControl.ComputeOpenPosition() });
            }
        }

        public override void DCHGetStatus(byte[] commandMessage)
        {
            ErrorCode ec=ErrorCode.Success;
            // The reply holds the grid status, a zero byte, the computed open position and four
            // zero bytes.
            this.Connector.SendCommandReply(ec, new Object[] { moabGridControl.Status, (byte)0, moabGridControl.ComputeOpenPosition(),
                new byte[]{0x00, 0x00, 0x00, 0x00} });
        }

        public void DCHSetDrawerTarget(byte[] commandMessage)
        {
            ErrorCode ec=ErrorCode.Success;
            // Byte 2 sets the notify position. OpenToTarget later opens to it, and the grid's
            // AtTarget event reports crossing it.
            moabGridControl.NotifyPosition = commandMessage[2];
            this.Connector.SendCommandReply(ec, null);
        }

        public void DCHGetAllCubieStatus(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;
            this.Connector.SendCommandReply(ec, new Object[] { moabGridControl.GetAllCubieStatus() });
        }

        public void DCHGetCubieInfo(byte[] commandMessage)
        {
            ErrorCode ec;
            byte[] response;

            // Byte 2 selects the cubie, and the grid fills response for the reply even when it
            // returns an error code.
            ec = moabGridControl.GetCubieInfo(commandMessage[2], out response);
            this.Connector.SendCommandReply(ec, new Object[] { response });
        }

        public void DCHPopCubieLid(byte[] commandMessage)
        {
            ErrorCode ec;

            // Byte 4 is the cubie position. The reply pads the status fields with three leading
            // and ten trailing zero bytes, and OnStatusChange runs only after the reply is sent.
            ec = moabGridControl.PopCubieLid(commandMessage[4], false);
            this.Connector.SendCommandReply(ec, new Object[] { new byte[3], moabGridControl.Status, moabGridControl.GetCubieStatus(commandMessage[4]), new byte[10] });
            OnStatusChange();
        }

        public void DCHPopCubie(byte[] commandMessage)
        {
            ErrorCode ec;
            // The position comes from byte 5 when the message is longer than five bytes, otherwise
            // from byte 4. A 6-byte message uses index 5, and a 5-byte one uses index 4.
            byte position1 = commandMessage.Length > 5 ? commandMessage[5] : commandMessage[4];

            ec = moabGridControl.PopCubie( position1, false);
            // Blocks the calling thread for one second before replying.
            Thread.Sleep(1000);
            this.Connector.SendCommandReply(ec, new Object[] { new byte[3], moabGridControl.Status, moabGridControl.GetCubieStatus(position1) });
            OnStatusChange();
        }

        public void DCHPopCubieUnconditional(byte[] commandMessage)
        {
            ErrorCode ec;
            byte position1 = commandMessage.Length > 5 ? commandMessage[5] : commandMessage[4];

            // Passes true, unlike DCHPopCubie, and replies with no delay.
            ec = moabGridControl.PopCubie( position1, true);
            this.Connector.SendCommandReply(ec, new Object[] { new byte[3], moabGridControl.Status, moabGridControl.GetCubieStatus(position1) });
            OnStatusChange();
        }

        public override void DCHReadMemory(byte[] commandMessage)
        {

            // A zero in byte 2 addresses the device's own memory through the base handler. Any
            // other value selects a cubie.
            if (commandMessage[2] == 0)
            {
                base.DCHReadMemory(commandMessage);
                return;
            }

            ErrorCode ec;
            // Bytes 3 and 4 form the address, which is passed through Utils.Swap.
            UInt16 address = Utils.Swap(BitConverter.ToUInt16(commandMessage,3));
            // The buffer is always 32 bytes, whatever the request asks for.
            byte[] data=new byte[32];

            // Size is fixed
            ec = moabGridControl.ReadCubie(commandMessage[2], address, data);
            this.Connector.SendCommandReply(ec, new Object[] { data });
        }

        public override void DCHWriteMemory(byte[] commandMessage)
        {

            if (commandMessage[2] == 0)
            {
                base.DCHWriteMemory(commandMessage);
                return;
            }

            ErrorCode ec;
            UInt16 address = Utils.Swap(BitConverter.ToUInt16(commandMessage, 3));
            byte[] data = new byte[32];

            // Copies 32 bytes starting at offset 5. A message shorter than 37 bytes makes
            // Array.Copy throw.
            Array.Copy(commandMessage, 5, data, 0, 32);
            ec = moabGridControl.WriteCubie(commandMessage[2], address, data);
            // The reply echoes the data that was written.
            this.Connector.SendCommandReply(ec, new Object[] { data });
        }

        /// <summary>
        /// The base close is not called here. Closing the grid raises Closed, and OnClosed then
        /// calls base.OnDeviceClosed, so the base runs only once the grid reports it is closed.
        /// </summary>
        protected override void OnDeviceClosed()
        {
            moabGridControl.Close();
        }

        protected void OnClosed(Object sender, MoabEvent e)
        {
            base.OnDeviceClosed();
            // Any deferred lid-closed event is sent after the base close, so it arrives out of
            // order relative to the drawer closing.
            if ((checkBoxEOOOCE.Checked) && (oooEvent != null))
            {
                Connector.SendException(DeviceID, ExceptionType.CubieLidClosed, new Object[] { (Byte)oooEvent.position1, oooEvent.status });
                oooEvent = null;
            }
        }

        protected void OnAtTarget(Object sender, MoabEvent e)
        {
            // This exception is sent with no payload.
            Connector.SendException(DeviceID, ExceptionType.PastNotifyPosition, null);
        }

        protected void OnCubieInserted(Object sender, MoabEvent e)
        {
            Connector.SendException(DeviceID, ExceptionType.CubieInserted, new Object[] { (Byte)e.position1, e.status });
        }

        protected void OnCubieRemoved(Object sender, MoabEvent e)
        {
            Connector.SendException(DeviceID, ExceptionType.CubieRemoved, new Object[] { (Byte)e.position1, e.status });
        }

        protected void OnCubieOpened(Object sender, MoabEvent e)
        {
            Connector.SendException(DeviceID, ExceptionType.CubieLidOpened, new Object[] { (Byte)e.position1, e.status });
        }

        protected void OnCubieClosed(Object sender, MoabEvent e)
        {
            // When the checkbox is unchecked, the event is sent at once. When it is checked, the
            // event is held until OnClosed.
            if (!checkBoxEOOOCE.Checked)
            {
                Connector.SendException(DeviceID, ExceptionType.CubieLidClosed, new Object[] { (Byte)e.position1, e.status });
            }
            else // Emulate occasional out-of-order close event
            {
                oooEvent = e;
            }
        }
    }
}
