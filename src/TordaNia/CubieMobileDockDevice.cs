using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq; 
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.CubieII;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.CubieMobileDock;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.Shared;
using BraraZo.Dispensing.DeviceManagement.DeviceModel;
using PyxiSimLib;

namespace TordaNia
{
    /// <summary>
    /// UI representaion of a single row Mobile Dock device
    /// </summary>
    [Serializable]
    [Device(DeviceDomainFlags.CubieMobileDock, 278, "Cubie Mobile Dock", DeviceBusType.PyxiBus)]
    public class CubieMobileDockDevice : DeviceControl, IDeserializationCallback
    {
        #region Fields

        /// <summary>
        /// Track bar for the open position (hidden for the Mobile Dock)
        /// </summary>
        private TrackBar trackBarOpen;

        /// <summary>
        /// Moab grid control
        /// </summary>
        private MoabGridControl moabGridControl;

        /// <summary>
        /// Designer-required container
        /// </summary>
        private readonly System.ComponentModel.IContainer components;

        /// <summary>
        /// Updates module controller with new code
        /// </summary>
        private ModuleControllerBootLoader _moduleControllerBootLoader;

        /// <summary>
        /// The Cubie II bootloader
        /// </summary>
        private CubieIIBootloader _cubieIIBootloader;

        /// <summary>
        /// Sixth position led
        /// </summary>
        private PictureBox ledPosition6;

        /// <summary>
        /// Fourth position led
        /// </summary>
        private PictureBox ledPosition4;

        /// <summary>
        /// Fifth position led
        /// </summary>
        private PictureBox ledPosition5;

        /// <summary>
        /// Second position led
        /// </summary>
        private PictureBox ledPosition2;

        /// <summary>
        /// Third position led
        /// </summary>
        private PictureBox ledPosition3;

        /// <summary>
        /// First position led
        /// </summary>
        private PictureBox ledPosition1;

        /// <summary>
        /// Number of pockets per row
        /// </summary>
        private const int NumPocketsPerRow = 6;

        /// <summary>
        /// Keeps track of current led cycle for blinking
        /// </summary>
        private bool _ledOnCycle = false;

        /// <summary>
        /// Group box for displaying the GS1 data matrix bar code 
        /// </summary>
        private GroupBox groupBoxBarcode;

        /// <summary>
        /// Label that displays the Serial Number Data in the GS1 data matrix bar code
        /// </summary>
        private Label labelSerialNumber;

        /// <summary>
        /// Label that displays the GTIN Data in the GS1 data matrix bar code
        /// </summary>
        private Label labelGTIN;

        /// <summary>
        /// Label for "GTIN(01):" part in the GS1 data matrix bar code
        /// </summary>
        private Label label2;

        /// <summary>
        /// Label for "SERIAL NUMBER(21):" data in the GS1 data matrix bar code
        /// </summary>
        private Label label1;

        /// <summary>
        /// Displays the GS1 data matrix bar code 
        /// </summary>
        private PictureBox pictureBoxBarcode;

        /// <summary>
        /// Serial numbers of the dock rows
        /// </summary>
        private readonly UInt40[] _rowDeviceIDs = new UInt40[1];

        /// <summary>
        /// Simulated pocket leds
        /// </summary>
        private PictureBox[] _leds = new PictureBox[NumPocketsPerRow];

        /// <summary>
        /// Current color of each pocket led
        /// </summary>
        private readonly MobileDockLEDColor[] _ledColor = new MobileDockLEDColor[NumPocketsPerRow];

        /// <summary>
        /// Blink state of each pocket led
        /// </summary>
        private readonly bool[] _ledBlink = new bool[NumPocketsPerRow];

        /// <summary>
        /// Timer driving the led blinking
        /// </summary>
        private Timer blinkTimer = new Timer();

        /// <summary>
        /// Blink interval in milliseconds
        /// </summary>
        private int _blinkInterval = 500;

        /// <summary>
        /// Maximum number of bytes sent per file upload segment
        /// </summary>
        private readonly ushort MaxReadFileSegmentByteCount = 110;

        /// <summary>
        /// Maximum number of bytes sent per memory read segment
        /// </summary>
        private readonly ushort MaxSegmentByteCount = 120;

        #endregion

        /// <summary>
        /// Serializes the device state
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            moabGridControl.SaveState(info);

            if (_rowDeviceIDs != null)
            {
                for (int row = 0; row < _rowDeviceIDs.Length; row++)
                {
                    var rowKey = string.Format("row{0}DeviceID", row + 1);
                    // The key format must stay identical to the one the deserializing constructor
                    // reads ("row1DeviceID" for the first row). Otherwise, loading a saved layout
                    // fails with a missing-member error.
                    info.AddValue(rowKey, (ulong)_rowDeviceIDs[row]);
                }
            }
        }

        /// <summary>
        /// De-serializing constructor
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public CubieMobileDockDevice(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The controls must exist before LoadState, and InitializeComponent creates them.
            CommonInit();

            moabGridControl.LoadState(info);

            if (_rowDeviceIDs != null)
            {
                for (int row = 0; row < _rowDeviceIDs.Length; row++)
                {
                    var rowKey = string.Format("row{0}DeviceID", row + 1);
                    // The stored value is a boxed ulong. It has to be unboxed as exactly ulong
                    // before it can be converted to UInt40; a direct cast to UInt40 would throw
                    // InvalidCastException.
                    _rowDeviceIDs[row] = (UInt40)(ulong)info.GetValue(rowKey, typeof(ulong));

                    // We need to ensure that the de-serialized ID gets added back into our list of serial numbers in use.
                    // This makes sure that SerialNumberManager.GetNextAvailableSerialNumber()
                    // doesn't return this same serial number again.
                    SerialNumberManager.AllocateSerialNumber(_rowDeviceIDs[row]);
                }
            }
        }

        /// <summary>
        /// Current device type as an enum
        /// </summary>
        private DeviceTypes DeviceTypeAsEnum
        {
            get
            {
                return (DeviceTypes)DeviceType;
            }
        }

        /// <summary>
        /// Common initialization functionality called by all constructors
        /// </summary>
        private void CommonInit()
        {
            // The designer controls must exist before they are wired up below.
            InitializeComponent();

            this.blinkTimer = new Timer();
            this.blinkTimer.Interval = _blinkInterval;
            this.blinkTimer.Tick += this.BlinkTimerOnTick;

            // _leds is indexed by pocket − 1, so the order here must follow ledPosition1 to
            // ledPosition6.
            _leds[0] = ledPosition1;
            _leds[1] = ledPosition2;
            _leds[2] = ledPosition3;
            _leds[3] = ledPosition4;
            _leds[4] = ledPosition5;
            _leds[5] = ledPosition6;

            contextMenu.MenuItems.Remove(menuItemForceOpen);
            contextMenu.MenuItems.Remove(menuItemFailures);
            
            var itemPopulate = new MenuItem("Populate Dock", PopulateDrawer_Clicked);
            // The new menu holds Populate Dock first, and MergeMenu appends the remaining base
            // items after it. contextMenu then refers to the merged menu.
            var mergeMenu = new ContextMenu(new[] { itemPopulate });
            mergeMenu.MergeMenu(contextMenu);
            contextMenu = mergeMenu;

            // The open position is not adjustable on the dock, so the track bar stays hidden.
            trackBarOpen.Visible = false;

            // One row of six pockets configured to accept varied sized Cubies
            moabGridControl.Configure(1, NumPocketsPerRow, PocketType.DaVinci,
                new[]
                {
                    new byte[] { 1, 2, 3 },
                    new byte[] { 1, 2, 3, 5 }
                },
                new byte[] { 1, 2 }, null, 0);

            // Selection changes and insertions both redraw the barcode for the cubie involved.
            moabGridControl.SelectedCubieChanged += this.moabGridControl_SelectedCubieChanged;
            moabGridControl.CubieInserted += this.OnCubieInserted;
            moabGridControl.CubieRemoved += this.OnCubieRemoved;
            moabGridControl.CubieOpened += this.OnCubieOpened;
            moabGridControl.CubieClosed += this.OnCubieClosed;
            // Initially invisible
            RenderBarcode(null);
        }

        /// <summary>
        /// On selected cubie changed event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">moab event args</param>
        private void moabGridControl_SelectedCubieChanged(object sender, MoabEvent args)
        {
            // Renders the barcode when the selected cubie changes
            RenderBarcode(args.cubie);
        }

        /// <summary>
        /// On Deserialization event
        /// </summary>
        /// <param name="sender">sender</param>
        public void OnDeserialization(object sender)
        {
            // This runs after the whole object graph is deserialized, once the objects the cells
            // refer to are complete.
            moabGridControl.FixupCells();
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CubieMobileDockDevice()
        {
            CommonInit();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="DeviceID">Device serial number</param>
        /// <param name="attr"></param>
        public CubieMobileDockDevice(uint DeviceID, DeviceAttribute attr)
            : base(DeviceID, attr)
        {
            CommonInit();

            // Provide a serial number for this drawers' bus. This really should be
            // a stored configuration which can be set through the device tool, but this is simulation
            // so arbitrary numbers will do here.
            for (int row = 0; row < _rowDeviceIDs.Length; row++)
            {
                // Each row gets its own serial number from the shared manager. Dispose returns it.
                _rowDeviceIDs[row] = SerialNumberManager.GetNextAvailableSerialNumber(
                    DeviceID,
                    uint.MaxValue,
                    true);
            }
        }

        /// <summary>
        /// Sets the serial number for the cubie moab row
        /// </summary>
        /// <param name="position">position of the moab cubie row</param>
        /// <param name="deviceID">device id of the simulated cubie unit</param>
        public void SetRowDeviceID(int position, UInt40 deviceID)
        {
            // position is 1-based; with a single row, only 1 is accepted.
            _rowDeviceIDs[position-1] = deviceID;
        }

        /// <summary>
        /// Populate cubie mobile dock w/ cubies
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">args</param>
        private void PopulateDrawer_Clicked(object sender, EventArgs args)
        {
            // This is a debugging aid during development. It allows the developer right-click,
            // populate the drawer, and launch a scenario, something every dev does
            // during testing.
            moabGridControl.PopulateGrid();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // Serial numbers are freed on every Dispose call, including when disposing is false.
            // This releases what the constructors allocated.
            if (_rowDeviceIDs != null)
            {
                for (int row = 0; row < _rowDeviceIDs.Length; row++)
                {
                    SerialNumberManager.FreeSerialNumber(_rowDeviceIDs[row]);
                }
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.moabGridControl = new MoabGridControl();
            this.trackBarOpen = new System.Windows.Forms.TrackBar();
            this.ledPosition6 = new System.Windows.Forms.PictureBox();
            this.ledPosition4 = new System.Windows.Forms.PictureBox();
            this.ledPosition5 = new System.Windows.Forms.PictureBox();
            this.ledPosition2 = new System.Windows.Forms.PictureBox();
            this.ledPosition3 = new System.Windows.Forms.PictureBox();
            this.ledPosition1 = new System.Windows.Forms.PictureBox();
            this.groupBoxBarcode = new System.Windows.Forms.GroupBox();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.labelGTIN = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.pictureBoxBarcode = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition1)).BeginInit();
            this.groupBoxBarcode.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBarcode)).BeginInit();
            this.SuspendLayout();
            // 
            // moabGridControl
            // 
            this.moabGridControl.AllowDrop = true;
            this.moabGridControl.BackColor = System.Drawing.Color.Linen;
            this.moabGridControl.Columns = 6;
            this.moabGridControl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.moabGridControl.Location = new System.Drawing.Point(100, 120);
            this.moabGridControl.Name = "moabGridControl";
            this.moabGridControl.OpenPositionRange = 96;
            this.moabGridControl.PocketType = PocketType.DaVinci;
            this.moabGridControl.Rows = 1;
            this.moabGridControl.Size = new System.Drawing.Size(277, 69);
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
            // ledPosition6
            // 
            this.ledPosition6.BackColor = System.Drawing.SystemColors.Control;
            this.ledPosition6.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ledPosition6.Location = new System.Drawing.Point(347, 195);
            this.ledPosition6.Name = "ledPosition6";
            this.ledPosition6.Size = new System.Drawing.Size(13, 10);
            this.ledPosition6.TabIndex = 28;
            this.ledPosition6.TabStop = false;
            // 
            // ledPosition4
            // 
            this.ledPosition4.BackColor = System.Drawing.SystemColors.Control;
            this.ledPosition4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ledPosition4.Location = new System.Drawing.Point(255, 195);
            this.ledPosition4.Name = "ledPosition4";
            this.ledPosition4.Size = new System.Drawing.Size(13, 10);
            this.ledPosition4.TabIndex = 27;
            this.ledPosition4.TabStop = false;
            // 
            // ledPosition5
            // 
            this.ledPosition5.BackColor = System.Drawing.SystemColors.Control;
            this.ledPosition5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ledPosition5.Location = new System.Drawing.Point(301, 195);
            this.ledPosition5.Name = "ledPosition5";
            this.ledPosition5.Size = new System.Drawing.Size(13, 10);
            this.ledPosition5.TabIndex = 26;
            this.ledPosition5.TabStop = false;
            // 
            // ledPosition2
            // 
            this.ledPosition2.BackColor = System.Drawing.SystemColors.Control;
            this.ledPosition2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ledPosition2.Location = new System.Drawing.Point(163, 195);
            this.ledPosition2.Name = "ledPosition2";
            this.ledPosition2.Size = new System.Drawing.Size(13, 10);
            this.ledPosition2.TabIndex = 25;
            this.ledPosition2.TabStop = false;
            // 
            // ledPosition3
            // 
            this.ledPosition3.BackColor = System.Drawing.SystemColors.Control;
            this.ledPosition3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ledPosition3.Location = new System.Drawing.Point(209, 195);
            this.ledPosition3.Name = "ledPosition3";
            this.ledPosition3.Size = new System.Drawing.Size(13, 10);
            this.ledPosition3.TabIndex = 24;
            this.ledPosition3.TabStop = false;
            // 
            // ledPosition1
            // 
            this.ledPosition1.BackColor = System.Drawing.SystemColors.Control;
            this.ledPosition1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.ledPosition1.Location = new System.Drawing.Point(117, 195);
            this.ledPosition1.Name = "ledPosition1";
            this.ledPosition1.Size = new System.Drawing.Size(13, 10);
            this.ledPosition1.TabIndex = 23;
            this.ledPosition1.TabStop = false;
            // 
            // groupBoxBarcode
            // 
            this.groupBoxBarcode.Controls.Add(this.labelSerialNumber);
            this.groupBoxBarcode.Controls.Add(this.labelGTIN);
            this.groupBoxBarcode.Controls.Add(this.label2);
            this.groupBoxBarcode.Controls.Add(this.label1);
            this.groupBoxBarcode.Controls.Add(this.pictureBoxBarcode);
            this.groupBoxBarcode.Location = new System.Drawing.Point(64, 247);
            this.groupBoxBarcode.Name = "groupBoxBarcode";
            this.groupBoxBarcode.Size = new System.Drawing.Size(314, 202);
            this.groupBoxBarcode.TabIndex = 29;
            this.groupBoxBarcode.TabStop = false;
            this.groupBoxBarcode.Text = "GS1 DataMatrix";
            this.groupBoxBarcode.Visible = false;
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.AutoSize = true;
            this.labelSerialNumber.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSerialNumber.Location = new System.Drawing.Point(147, 168);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(32, 16);
            this.labelSerialNumber.TabIndex = 38;
            this.labelSerialNumber.Text = "an10";
            // 
            // labelGTIN
            // 
            this.labelGTIN.AutoSize = true;
            this.labelGTIN.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelGTIN.Location = new System.Drawing.Point(147, 149);
            this.labelGTIN.Name = "labelGTIN";
            this.labelGTIN.Size = new System.Drawing.Size(26, 16);
            this.labelGTIN.TabIndex = 37;
            this.labelGTIN.Text = "n14";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(31, 168);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(119, 16);
            this.label2.TabIndex = 36;
            this.label2.Text = "SERIAL NUMBER(21):";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial Narrow", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(31, 149);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(57, 16);
            this.label1.TabIndex = 35;
            this.label1.Text = "GTIN(01):";
            // 
            // pictureBoxBarcode
            // 
            this.pictureBoxBarcode.Location = new System.Drawing.Point(114, 38);
            this.pictureBoxBarcode.Name = "pictureBoxBarcode";
            this.pictureBoxBarcode.Size = new System.Drawing.Size(90, 90);
            this.pictureBoxBarcode.TabIndex = 34;
            this.pictureBoxBarcode.TabStop = false;
            // 
            // CubieMobileDockDevice
            // 
            this.Controls.Add(this.groupBoxBarcode);
            this.Controls.Add(this.ledPosition6);
            this.Controls.Add(this.ledPosition4);
            this.Controls.Add(this.ledPosition5);
            this.Controls.Add(this.ledPosition2);
            this.Controls.Add(this.ledPosition3);
            this.Controls.Add(this.ledPosition1);
            this.Controls.Add(this.trackBarOpen);
            this.Controls.Add(this.moabGridControl);
            this.Name = "CubieMobileDockDevice";
            this.Size = new System.Drawing.Size(852, 499);
            this.Controls.SetChildIndex(this.moabGridControl, 0);
            this.Controls.SetChildIndex(this.trackBarOpen, 0);
            this.Controls.SetChildIndex(this.ledPosition1, 0);
            this.Controls.SetChildIndex(this.ledPosition3, 0);
            this.Controls.SetChildIndex(this.ledPosition2, 0);
            this.Controls.SetChildIndex(this.ledPosition5, 0);
            this.Controls.SetChildIndex(this.ledPosition4, 0);
            this.Controls.SetChildIndex(this.ledPosition6, 0);
            this.Controls.SetChildIndex(this.groupBoxBarcode, 0);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ledPosition1)).EndInit();
            this.groupBoxBarcode.ResumeLayout(false);
            this.groupBoxBarcode.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxBarcode)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Add cubie object to the specified mobile carousel position
        /// </summary>
        /// <param name="cubie">cubie object</param>
        /// <param name="position1">position where the cubie needs to be added</param>
        public void AddCubie(Cubie cubie, int position1)
        {
            moabGridControl.AddCubie(cubie, position1);
        }

        /// <summary>
        /// Close all cubies
        /// </summary>
        public void CloseAllCubies()
        {
            moabGridControl.CloseAllCubies();
        }

        /// <summary>
        /// Open the pocket where cubie pop position was notified
        /// </summary>
        public void OpenToTarget()
        {
            moabGridControl.OpenToNotifyPosition();
        }

        /// <inheritdoc/>
        public override bool CanPaste()
        {
            return moabGridControl.OnPaste(true);
        }

        /// <inheritdoc/>
        public override void OnPaste()
        {
            moabGridControl.OnPaste(false);
        }

        /// <inheritdoc/>
        public override bool CanScan()
        {
            return moabGridControl.OnScan(true);
        }

        /// <inheritdoc/>
        public override void OnScan()
        {
            moabGridControl.OnScan(false);
        }

        /// <summary>
        /// Blink timer on tick event
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="eventArgs">event args</param>
        private void BlinkTimerOnTick(object sender, EventArgs eventArgs)
        {
            // Each tick flips the on/off phase for all blinking LEDs together, so they stay in
            // step.
            this._ledOnCycle = !this._ledOnCycle;
            this.CheckEnunciators();
        }

        #region Command Handlers

        /// <summary>
        /// Handle file system read command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHFileSystemRead(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            // The command fields start at index 2. Read needs row, pocket and file, so 5 bytes.
            if (commandMessage.Length < 5)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            byte row = commandMessage[2];
            byte pocket = commandMessage[3];
            byte file = commandMessage[4];

            if (row < 1 || row > _rowDeviceIDs.Length || pocket < 1 || pocket > NumPocketsPerRow)
            {
                ec = ErrorCode.IllegalValue;
            }

            // This is computed even when row or pocket is invalid, but it is used only when ec is
            // still Success. With one row, pos1 equals pocket; for example, row 1, pocket 4 gives
            // 4.
            int pos1 = pocket + (row - 1) * NumPocketsPerRow;

            byte[] data = null;
            if (ec == ErrorCode.Success)
            {
                ec = moabGridControl.ReadFile(pos1, file, out data);
            }

            // The reply carries the file length before any data is sent. The segments go out later
            // from a background task, so the host always sees the length first. A zero-length file
            // gets this reply and no upload segment at all, so no segment with fin set is sent
            // either.
            Connector.SendCommandReply(ec, ec == ErrorCode.Success ? new object[] { (ushort)data.Length } : null);
            
            if (ec == ErrorCode.Success)
            {
                // The task captures data, row, pocket and file. The command handler returns before
                // the upload finishes.
                Task.Factory.StartNew(
                    () =>
                    {
                        ushort chunk = 0;
                        ushort offset = 0;
                        int count = data.Length;

                        while (count > 0)
                        {
                            // Data is split into segments of at most MaxReadFileSegmentByteCount
                            // (110) bytes. For example, 250 bytes go out as 110 at offset 0, 110
                            // at offset 110 and 30 at offset 220. fin is set only on the last
                            // segment.
                            chunk = (ushort)Math.Min(count, MaxReadFileSegmentByteCount);

                            byte[] value = new byte[chunk];
                            Array.Copy(data, offset, value, 0, chunk);

                            bool fin = count - chunk == 0;

                            MobileDockReadFileUploadEventMessageArgs args = new
                                MobileDockReadFileUploadEventMessageArgs(
                                    rowId: row,
                                    pocketId: pocket,
                                    messageNumber: DeviceReplyCode.Success,
                                    fileId: file,
                                    fin: fin,
                                    offset: offset,
                                    value: value);

                            Connector.SendException(DeviceID, ExceptionType.ReadFileDataUpload, new object[] { args.GetBytes() });

                            offset += chunk;
                            count -= chunk;
                        }
                    }
                    );
            }
        }

        /// <summary>
        /// Handle file system write command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHFileSystemWrite(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            // Ten bytes cover two leading bytes, row, pocket, file, a 2-byte offset, a 2-byte
            // total file length and a 1-byte value length. The value bytes follow from index 10.
            if (commandMessage.Length < 10)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            byte row = commandMessage[2];
            byte pocket = commandMessage[3];
            byte file = commandMessage[4];

            // BitConverter reads in host byte order.
            ushort offset = BitConverter.ToUInt16(commandMessage, 5);
            ushort fileByteLength = BitConverter.ToUInt16(commandMessage, 7);
            byte valueLength = commandMessage[9];
            // The message must hold at least valueLength value bytes. Any bytes beyond that are
            // ignored.
            if (commandMessage.Length - 10 < valueLength)
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue);
                return;
            }

            if (row < 1 || row > _rowDeviceIDs.Length || pocket < 1 || pocket > NumPocketsPerRow)
            {
                ec = ErrorCode.IllegalValue;
            }

            int pos1 = pocket + (row - 1) * NumPocketsPerRow;

            byte[] value = new byte[valueLength];
            Array.Copy(commandMessage, 10, value, 0, valueLength);

            if (ec == ErrorCode.Success)
            {
                ec = moabGridControl.WriteFile(pos1, file, fileByteLength, offset, value);
            }

            Connector.SendCommandReply(ec);
        }

        /// <summary>
        /// Handle file system delete command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHFileSystemDelete(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            if (commandMessage.Length < 5)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            byte rowId = commandMessage[2];
            byte pocketId = commandMessage[3];
            byte fileId = commandMessage[4];

            if (rowId < 1 || rowId > _rowDeviceIDs.Length || pocketId < 1 || pocketId > NumPocketsPerRow)
            {
                ec = ErrorCode.IllegalValue;
            }

            int pos1 = pocketId + (rowId - 1) * NumPocketsPerRow;

            if (ec == ErrorCode.Success)
            {
                ec = moabGridControl.DeleteFile(pos1, fileId);
            }

            Connector.SendCommandReply(ec);
        }

        /// <summary>
        /// Handle file system format command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHFileSystemFormat(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            // Format needs only row and pocket, so 4 bytes.
            if (commandMessage.Length < 4)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            byte row = commandMessage[2];
            byte pocket = commandMessage[3];

            if (row < 1 || row > _rowDeviceIDs.Length || pocket < 1 || pocket > NumPocketsPerRow)
            {
                ec = ErrorCode.IllegalValue;
            }

            int pos1 = pocket + (row - 1) * NumPocketsPerRow;

            if (ec == ErrorCode.Success)
            {
                ushort bytesErased;
                ec = moabGridControl.Format(pos1, out bytesErased);
                // The erased byte count goes with the reply whatever Format returned.
                Connector.SendCommandReply(ec, new object[] { bytesErased });
            }
            else
            {
                Connector.SendCommandReply(ec);
            }
        }

        /// <summary>
        /// Handle device reset command
        /// </summary>
        /// <param name="commandMessage"></param>
        public void DCHDeviceReset(byte[] commandMessage)
        {
            // The reset is only acknowledged; no simulated state is cleared.
            Connector.SendCommandReply(ErrorCode.Success);
        }

        /// <summary>
        /// Handle file system get info command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHFileSystemGetInfo(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            if (commandMessage.Length < 5)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            byte row = commandMessage[2];
            byte pocket = commandMessage[3];
            byte file = commandMessage[4];

            if (row < 1 || row > _rowDeviceIDs.Length || pocket < 1 || pocket > NumPocketsPerRow)
            {
                ec = ErrorCode.IllegalValue;
            }

            int pos1 = pocket + (row - 1) * NumPocketsPerRow;

            if (ec == ErrorCode.Success)
            {
                PocketFileInformation pocketFileInfo;
                ec = moabGridControl.GetFileInformation(pos1, file, out pocketFileInfo);
                // The file information goes with the reply whatever GetFileInformation returned.
                Connector.SendCommandReply(ec, new object[] { pocketFileInfo.GetBytes() });
            }
            else
            {
                Connector.SendCommandReply(ec);
            }
        }

        /// <summary>
        /// DCH command for Set configuration
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHSetConfiguration(byte[] commandMessage)
        {
            byte blinkRate = commandMessage[2];
            if (blinkRate == 0)
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue);
                return;
            }

            // The timer toggles the LEDs once per tick, so a full on/off blink takes two
            // intervals, or blinkRate × 10 ms. For example, blinkRate 100 gives a 500 ms interval
            // and a 1000 ms blink cycle. The largest byte, 255, gives 1275 ms. A rate of 0 is
            // rejected above because a WinForms Timer interval must be at least 1.
            this._blinkInterval = (blinkRate * 10) / 2;
            this.blinkTimer.Interval = this._blinkInterval;

            Connector.SendCommandReply(ErrorCode.Success);
        }

        /// <summary>
        /// DCH command for Set LED
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHSetLED(byte[] commandMessage)
        {
            byte rowIndex = commandMessage[2];
            byte ledIndex = commandMessage[3];
            MobileDockLEDColor ledColor = (MobileDockLEDColor)commandMessage[4];
            bool blink = Convert.ToBoolean(commandMessage[5]);

            // ledIndex is 1-based (1 to 6). The color and blink state are stored and then redrawn
            // by CheckEnunciators.
            this._ledColor[ledIndex - 1] = ledColor;
            // A LED that is Off never blinks. This lets CheckEnunciators stop the timer once no
            // LED has blink set.
            this._ledBlink[ledIndex - 1] = ledColor != MobileDockLEDColor.Off && blink;

            Connector.SendCommandReply(ErrorCode.Success);

            this.CheckEnunciators();
        }

        /// <summary>
        /// Check enunciator status (led state) and change the pocket status panel colors accordingly
        /// </summary>
        private void CheckEnunciators()
        {
            // Command handlers may run off the UI thread, and the LED controls and timer must be
            // changed on the thread that owns them. The call is therefore marshalled once and the
            // rest runs there.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action(this.CheckEnunciators));
                return;
            }

            for (int i = 0; i < this._ledColor.Length; i++)
            {
                Color color = SystemColors.Control;

                // A LED is drawn lit when it is not Off and is either steady or in the on half of
                // the blink cycle. Otherwise it shows the control background color.
                if (this._ledColor[i] != MobileDockLEDColor.Off &&
                    (!this._ledBlink[i] || this._ledOnCycle))
                {
                    color = this.GetColorForLED(this._ledColor[i]);
                }

                this._leds[i].BackColor = color;
            }

            // The timer runs only while at least one LED blinks. _ledOnCycle keeps its last value
            // when the timer stops.
            this.blinkTimer.Enabled = this._ledBlink.Any(b => b);
        }

        /// <summary>
        /// Helper to set foreground color for simulated drawer LED
        /// </summary>
        /// <param name="ledColor">Actual LED color (byte)</param>
        /// <returns>System Color to set</returns>
        private Color GetColorForLED(MobileDockLEDColor ledColor)
        {
            Color color = SystemColors.Control;

            switch (ledColor)
            {
                case MobileDockLEDColor.Red:
                    {
                        color = Color.Red;
                        break;
                    }
                case MobileDockLEDColor.Green:
                    {
                        color = Color.LawnGreen;
                        break;
                    }
                case MobileDockLEDColor.Blue:
                    {
                        color = Color.Blue;
                        break;
                    }
                case MobileDockLEDColor.Cyan:
                    {
                        color = Color.Cyan;
                        break;
                    }
                case MobileDockLEDColor.Magenta:
                    {
                        color = Color.Magenta;
                        break;
                    }
                case MobileDockLEDColor.White:
                    {
                        color = Color.White;
                        break;
                    }
                case MobileDockLEDColor.Yellow:
                    {
                        color = Color.Yellow;
                        break;
                    }
            }

            return color;
        }

        /// <summary>
        /// DCH command for starting the module controller bootloader
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHStartModuleControllerBootloader(byte[] commandMessage)
        {
            // Each start replaces any earlier bootloader. Until the first start, the page and
            // finalize commands reply InvalidCommand.
            _moduleControllerBootLoader = new ModuleControllerBootLoader(DeviceID, Connector);
            _moduleControllerBootLoader.StartBootLoaderMode();
        }

        /// <summary>
        /// DCH command for writing page chunk
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHModuleControllerBootloaderWritePageChunk(
            byte[] commandMessage)
        {
            if (_moduleControllerBootLoader != null)
            {
                _moduleControllerBootLoader.WritePageChunkCommand(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for flashing page command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHModuleControllerBootloaderFlashPage(
            byte[] commandMessage)
        {
            if (_moduleControllerBootLoader != null)
            {
                _moduleControllerBootLoader.FlashPageCommand(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for finalize command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHModuleControllerBootloaderFinalize(
            byte[] commandMessage)
        {
            if (_moduleControllerBootLoader != null)
            {
                _moduleControllerBootLoader.FinalizeCommand(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for starting the Cubie II bootloader
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHStartCubieIIBootloader(byte[] commandMessage)
        {
            // Each start replaces any earlier Cubie II bootloader. Until then, the erase, write,
            // finalize and reset commands reply InvalidCommand.
            _cubieIIBootloader = new CubieIIBootloader(Connector, this);
            _cubieIIBootloader.StartCubieIIBootloader(commandMessage);
        }

        /// <summary>
        /// DCH command for Cubie II erase block command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHCubieIIEraseBlock(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIEraseBlock(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for Cubie II Write block
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHCubieIIWriteBlock(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIWriteBlock(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for Cubie II Finalize
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHCubieIIFinalize(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIFinalize(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for Cubie II Reset
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHCubieIIReset(byte[] commandMessage)
        {
            if (_cubieIIBootloader != null)
            {
                _cubieIIBootloader.CubieIIReset(commandMessage);
                return;
            }
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for GetStatus command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHGetStatus(byte[] commandMessage)
        {
            byte rowID = commandMessage[2];
            byte pocketID = commandMessage[3];

            byte[] value = null;
            // Pocket 0 asks for the whole row, and any other value asks for that single pocket.
            if (pocketID == 0)
            {
                value = GetRowStatus(rowID);
            }
            else
            {
                value = GetPocketStatus(rowID, pocketID);
            }

            Connector.SendCommandReply(ErrorCode.Success, new object[] { value });
        }

        /// <summary>
        /// Get row status bytes
        /// </summary>
        /// <param name="row">row</param>
        /// <returns>row status bytes</returns>
        private byte[] GetRowStatus(byte row)
        {
            // The row status is 5 bytes: a leading 0, the communication bitmask, the lid bitmask,
            // dispatch mode 0 and pocket open 0. Then come 3 bytes for each of the six pockets, 23
            // bytes in all.
            var value = new List<byte>();

            // Row status bits
            // Row communication status
            value.Add(0);

            byte communicationStatus;
            byte lidStatus;
            GetPocketStatusBytes(row, out communicationStatus, out lidStatus);

            value.Add(communicationStatus);
            value.Add(lidStatus);  // Row lid status
            value.Add(0);  // Row dispatch mode status

            value.Add(0); // Row pocket open status

            // append status info for the six pockets
            for (int i = 0; i < NumPocketsPerRow; i++)
            {
                value.AddRange(GetPocketStatus(row, (byte)(i + 1)));
            }

            return value.ToArray();
        }

        /// <summary>
        /// Gets the pocket status bytes
        /// </summary>
        /// <param name="row">row</param>
        /// <param name="communicationStatus">comm status</param>
        /// <param name="lidStatus">lid status</param>
        private void GetPocketStatusBytes(byte row, out byte communicationStatus, out byte lidStatus)
        {
            communicationStatus = lidStatus = 0;
            var data = moabGridControl.GetAllCubieStatus();
            for (int i = 0; i < NumPocketsPerRow; i++)
            {
                // pos is the 0-based index into the status array. Bit i of each mask stands for
                // pocket i + 1; for example, pockets 1 and 3 communicating give 0x05. Six pockets
                // fit in one byte.
                var pos = i + (row - 1) * NumPocketsPerRow;
                if ((data[pos] & CubieStatusMask.CommunicationStatus) != 0)
                {
                    communicationStatus |= (byte)(0x1 << i);
                }

                if ((data[pos] & CubieStatusMask.LidStatus) != 0)
                {
                    lidStatus |= (byte)(0x1 << i);
                }
            }
        }

        /// <summary>
        /// Get pocket status bytes
        /// </summary>
        /// <param name="row">row</param>
        /// <param name="pocket">pocket</param>
        /// <returns>pocket status bytes</returns>
        private byte[] GetPocketStatus(byte row, byte pocket)
        {
            List<byte> value = new List<byte>();

            byte communicationStatus;
            byte lidStatus;
            // The whole status array is read again for every pocket, so a row status call reads it
            // seven times.
            GetPocketStatusBytes(row, out communicationStatus, out lidStatus);

            // The pocket byte carries the LidStatus mask value when the lid bit is set, and 0
            // otherwise. The other two bytes are always 0.
            bool lidOpen = (lidStatus & (0x1 << (pocket - 1))) != 0;
            value.Add((byte)(lidOpen ? CubieStatusMask.LidStatus : 0));

            value.Add(0); // Cubie open status
            value.Add(0); // Pop Cubie failure information

            return value.ToArray();
        }

        /// <summary>
        /// DCH commmand for Get configuration
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHGetConfiguration(byte[] commandMessage)
        {
            byte rowNumber = commandMessage[2];
            byte pocketNumber = commandMessage[3];

            ConfigurationInformationDeviceStructure configInfo = null;
            // Row 0 selects the whole dock, pocket 0 selects a whole row, and otherwise one pocket
            // is returned.
            if (rowNumber == 0)
            {
                configInfo = GetMobileDockConfiguration();
            }
            else if (pocketNumber == 0)
            {
                configInfo = GetRowConfiguration(rowNumber);
            }
            else
            {
                configInfo = GetPocketConfiguration(rowNumber, pocketNumber);
            }

            GetConfigurationReplyArgs deviceConfig = new GetConfigurationReplyArgs(configInfo);

            Connector.SendCommandReply(
                ErrorCode.Success,
                new object[] { deviceConfig.GetBytes() });
        }

        /// <summary>
        /// Gets the mobile dock simulator configuration
        /// </summary>
        /// <returns>mobile dock configuration</returns>
        public ConfigurationInformationDeviceStructure GetMobileDockConfiguration()
        {
            HWFWVersionInformation hwfwVer = new HWFWVersionInformation(
                new VersionInformation(0xaa, 0xbb),
                new VersionInformation(0xcc, 0xdd));

            DeviceInformationDeviceStructure mobileDockInfo =
                new DeviceInformationDeviceStructure(
                    CdmpBusType.MobileDock,
                    this.DeviceID,
                    firmwareID: 278,
                    busDepth: 0,
                    routingIndex: 0,
                    pocketCount: 1,
                    configuredPocketCount: 2,
                    configPhase: 1,
                    cubieMemoryOffset: 0,
                    hwFWVersion: hwfwVer,
                    mfgInformation: new ManufacturerInformation());

            // The dock itself is the first entry. One entry per row follows, with a 1-based
            // routingIndex.
            List<DeviceInformationDeviceStructure> rowInfoList =
                new List<DeviceInformationDeviceStructure>();
            rowInfoList.Add(mobileDockInfo);

            for (int i = 0; i < _rowDeviceIDs.Length; ++i)
            {
                DeviceInformationDeviceStructure mobileDockRowInfo =
                    new DeviceInformationDeviceStructure(
                        CdmpBusType.MobileDockPocketID,
                        _rowDeviceIDs[i],
                        firmwareID: 276,
                        busDepth: 0,
                        routingIndex: (byte)(i + 1),
                        pocketCount: NumPocketsPerRow,
                        configuredPocketCount: 0,
                        configPhase: 1,
                        cubieMemoryOffset: 0,
                        hwFWVersion: hwfwVer,
                        mfgInformation: new ManufacturerInformation());

                rowInfoList.Add(mobileDockRowInfo);
            }

            return new ConfigurationInformationDeviceStructure(rowInfoList);
        }

        /// <summary>
        /// Gets the row configuration
        /// </summary>
        /// <param name="rowNumber">Row number for which the configuration has to be returned</param>
        /// <returns>Configuration information for the requested row</returns>
        public ConfigurationInformationDeviceStructure GetRowConfiguration(byte rowNumber)
        {
            byte[] data = this.moabGridControl.GetAllCubieStatus();

            List<DeviceInformationDeviceStructure> rowConfigurations = new List<DeviceInformationDeviceStructure>();
            for (int i = 0; i < NumPocketsPerRow; ++i)
            {
                int pos0 = (i + ((rowNumber - 1) * NumPocketsPerRow));

                byte[] cubieInfo = null;
                // GetCubieInfo takes a 1-based position, while data is indexed with the 0-based
                // pos0. Pockets without a readable cubie are skipped, so the list can be shorter
                // than six or empty. routingIndex keeps the pocket number, so gaps still show.
                ErrorCode ec = this.moabGridControl.GetCubieInfo((byte)(pos0 + 1), out cubieInfo);

                if (ec == ErrorCode.Success)
                {
                    byte cubieSize = (byte)(data[pos0] & CubieStatusMask.SizeStatus);
                    byte memOffset = this.GetCubieOffset(cubieSize);

                    // cubieInfo bytes 2–3 give the hardware version and bytes 4–5 give the
                    // firmware version. The 40-bit serial number starts at byte 6.
                    HWFWVersionInformation hwFWVer = new HWFWVersionInformation(
                        new VersionInformation(cubieInfo[2], cubieInfo[3]),
                        new VersionInformation(cubieInfo[4], cubieInfo[5]));

                    UInt40 serialNum = UInt40.FromByteArray(cubieInfo, 6);

                    DeviceInformationDeviceStructure cubieDevConfig =
                        new DeviceInformationDeviceStructure(
                            CdmpBusType.MobileDockPocketID,
                            serialNum,
                            firmwareID: 263,
                            busDepth: 0,
                            routingIndex: (byte)(i + 1),
                            pocketCount: cubieSize,
                            configuredPocketCount: this.moabGridControl.GetCubieHeight((byte)(pos0 + 1)),
                            configPhase: 1,
                            cubieMemoryOffset: memOffset,
                            hwFWVersion: hwFWVer,
                            mfgInformation: new ManufacturerInformation());

                    rowConfigurations.Add(cubieDevConfig);
                }
            }

            return new ConfigurationInformationDeviceStructure(rowConfigurations);
        }

        /// <summary>
        /// Gets the pocket configuration
        /// </summary>
        /// <param name="rowNumber">Row number for which the configuration has to be returned</param>
        /// <param name="pocket">Pocket number</param>
        /// <returns>Configuration information for the requested row</returns>
        public ConfigurationInformationDeviceStructure GetPocketConfiguration(
            byte rowNumber, 
            byte pocket)
        {
            byte[] data = this.moabGridControl.GetAllCubieStatus();
            
            List<DeviceInformationDeviceStructure> rowConfigurations = new List<DeviceInformationDeviceStructure>();

            int pos0 = (pocket - 1) + ((rowNumber - 1) * NumPocketsPerRow);

            byte[] cubieInfo = null;
            // The position passed here is 1-based, and data is read with the 0-based pos0. If
            // GetCubieInfo fails, the list comes back empty.
            ErrorCode ec = this.moabGridControl.GetCubieInfo((byte)(pos0 + 1), out cubieInfo);

            if (ec == ErrorCode.Success)
            {
                byte cubieSize = (byte)(data[pos0] & CubieStatusMask.SizeStatus);
                byte memOffset = this.GetCubieOffset(cubieSize);

                HWFWVersionInformation hwFWVer = new HWFWVersionInformation(
                    new VersionInformation(cubieInfo[2], cubieInfo[3]),
                    new VersionInformation(cubieInfo[4], cubieInfo[5]));

                UInt40 serialNum = UInt40.FromByteArray(cubieInfo, 6);

                DeviceInformationDeviceStructure cubieDevConfig =
                    new DeviceInformationDeviceStructure(
                        CdmpBusType.MobileDockCubiePOD,
                        serialNum,
                        firmwareID: 263,
                        busDepth: 0,
                        routingIndex: pocket,
                        pocketCount: cubieSize,
                        configuredPocketCount: 2,
                        configPhase: 1,
                        cubieMemoryOffset: memOffset,
                        hwFWVersion: hwFWVer,
                        mfgInformation: new ManufacturerInformation());

                rowConfigurations.Add(cubieDevConfig);
            }

            return new ConfigurationInformationDeviceStructure(rowConfigurations);
        }

        /// <summary>
        /// Gets the Cubie memory offset from Cubie size
        /// </summary>
        /// <param name="size">Cubie size</param>
        /// <returns>memory offset</returns>
        private byte GetCubieOffset(byte size)
        {
            // Size 3 maps to offset 1 and size 5 maps to offset 2. Every other size, including 1
            // and 2, maps to 0.
            byte offset = 0;

            if (size == 3)
            {
                offset = 1;
            }
            else if (size == 5)
            {
                offset = 2;
            }

            return offset;
        }

        /// <summary>
        /// DCH command for GetAllCubieStatus
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHGetAllCubieStatus(byte[] commandMessage)
        {
        }

        /// <summary>
        /// DCH command for Get Cubie Info
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHGetCubieInfo(byte[] commandMessage)
        {
        }

        /// <summary>
        /// DCH Pop Cubie Lid command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHPopCubieLid(byte[] commandMessage)
        {
            // The length must be exactly 5: two leading bytes, row, pocket and the force-opening
            // flag.
            if (commandMessage.Length != 5)
            {
                this.Connector.SendCommandReply(ErrorCode.IllegalNumberArgs);
                return;
            }

            byte rowNumber = commandMessage[2];
            byte pocket = commandMessage[3];
            bool forceOpening = Convert.ToBoolean(commandMessage[4]);

            if (rowNumber == 0 || rowNumber > _rowDeviceIDs.Length ||
                pocket == 0 || pocket > NumPocketsPerRow)
            {
                this.Connector.SendCommandReply(ErrorCode.IllegalValue);
                return;
            }

            int cubiePosition1 = pocket + (rowNumber - 1) * NumPocketsPerRow;

            ErrorCode ec;
            if ((ec = this.moabGridControl.CanPopCubieLid(cubiePosition1, forceOpening)) != ErrorCode.Success)
            {
                this.Connector.SendCommandReply(ec);
            }
            else
            {
                // The host is first told the command is in progress. The real outcome from
                // PopCubieLid follows as a CommandCompleted exception, and this order must be
                // kept. Failures found by CanPopCubieLid never reach this point and get a direct
                // reply instead.
                this.Connector.SendCommandReply(ErrorCode.CommandInProgress);

                ec = this.moabGridControl.PopCubieLid(cubiePosition1, forceOpening);

                LIDOpeningMuscleWireTimingInformationReplyArgs pocketHookMovementInfo =
                    new LIDOpeningMuscleWireTimingInformationReplyArgs(0, 277, 329, 0, 0, 1290);

                Connector.SendException(
                    DeviceID,
                    ExceptionType.CommandCompleted,
                    new object[] { (ushort)ec, pocketHookMovementInfo.GetBytes() });

                // This is sent after CommandCompleted. Its timing values are fixed numbers and do
                // not come from the grid control.
                MobileDockPocketLatchClosedAfterLidOpenedMessageArgs args = new
                    MobileDockPocketLatchClosedAfterLidOpenedMessageArgs(
                        rowId: rowNumber,
                        pocketId: pocket,
                        reserved1: 0,
                        retractTime: 277,
                        releaseTime: 324,
                        fullyOpenTime: 1167,
                        coolDownTime: 0,
                        timeoutTime: 1290);
                Connector.SendException(
                    DeviceID,
                    ExceptionType.LidLockingPinRetracted,
                    new object[] { args.GetBytes() });

                // The status is refreshed only after both messages have been sent.
                this.OnStatusChange();
            }            
        }

        /// <summary>
        /// DCH command for Muscle wire Timing
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHMuscleWireTiming(byte[] commandMessage)
        {
            byte commandOrigin = commandMessage[2];
            byte timingInfoType = commandMessage[3];

            LIDOpeningMuscleWireTimingInformationReplyArgs musclePinOpeningTimingInfo =
                new LIDOpeningMuscleWireTimingInformationReplyArgs(retractHookTime: 290, releaseTime: 345, fullyOpenTime: 1140);

            ReleaseMuscleWireTimingInformationReplyArgs musclePinClosingTimingInfo =
                new ReleaseMuscleWireTimingInformationReplyArgs()
                {
                    CoolDown = 3000,
                    ErrorCode = MuscleWireErrorCode.Success,
                    PocketHookPosition = (byte)10,
                    ReleaseTime = 895,
                    TimeoutTime = 2000
                };
            // Type 0 returns the release (closing) timing, and any other value returns the opening
            // timing. All values are fixed.
            byte[] timingInfo = timingInfoType == 0 ? musclePinClosingTimingInfo.GetBytes()
                : musclePinOpeningTimingInfo.GetBytes();
            Connector.SendCommandReply(ErrorCode.Success, new object[] { timingInfo });
        }

        /// <summary>
        /// DCH Pop cubie command
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public void DCHPopCubie(byte[] commandMessage)
        {
            // The Mobile Dock does have a pop cubie command but it will not be implemented here.
            // It was found that it is used for cubie population and is not to be confused 
            // with the Pop Cubie LID Command.
            Connector.SendCommandReply(ErrorCode.InvalidCommand);
        }

        /// <summary>
        /// DCH command for Read memory
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public override void DCHReadMemory(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            // The length must be exactly 8: two leading bytes, row, pocket, a 2-byte offset and a
            // 2-byte count.
            if (commandMessage.Length != 8)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            int pos1 = 0;

            byte row = commandMessage[2];
            byte pocket = commandMessage[3];
            ushort offset = BitConverter.ToUInt16(commandMessage, 4);
            ushort count = BitConverter.ToUInt16(commandMessage, 6);

            // Each later check overwrites ec, so when several checks fail, the last one decides
            // the reply. An out-of-range offset is reported as IllegalValue even if the cubie is
            // also not communicating.
            if (row < 1 || row > _rowDeviceIDs.Length || pocket < 1 || pocket > NumPocketsPerRow)
            {
                ec = ErrorCode.IllegalValue;
            }

            pos1 = pocket + (row - 1) * NumPocketsPerRow;

            // Return cubie comm error if the Cubie is not plugged into the selected position
            if ((moabGridControl.GetCubieStatus(pos1) & CubieStatusMask.CommunicationStatus) == 0)
            {
                ec = ErrorCode.CubieCommError;
            }

            // offset + count is evaluated as int, so the sum cannot wrap around as a ushort would.
            // A count of 0 with a valid offset passes, gets a Success reply and sends no data.
            if (offset >= NVMContainer.MemorySize ||
                (offset + count > NVMContainer.MemorySize))
            {
                ec = ErrorCode.IllegalValue;
            }

            Connector.SendCommandReply(ec);

            if (ec == ErrorCode.Success)
            {
                Task.Factory.StartNew(
                    () =>
                    {
                        ushort chunk = 0;
                        ushort offs = offset;
                        ushort cnt = count;

                        while (cnt > 0)
                        {
                            // Segments hold at most MaxSegmentByteCount (120) bytes and all carry
                            // messageNumber 0. Only the offset tells them apart. For example,
                            // count 300 at offset 10 reads 120 at 10, 120 at 130 and 60 at 250.
                            chunk = Math.Min(cnt, MaxSegmentByteCount);
                            byte[] value = new byte[chunk];
                            moabGridControl.ReadCubie(pos1, offs, value);

                            MobileDockReadMemoryEventMessageArgs args =
                                new MobileDockReadMemoryEventMessageArgs(
                                    rowId: row,
                                    pocketId: pocket,
                                    messageNumber: 0,
                                    offset: offs,
                                    value: value);
                            Connector.SendException(DeviceID, ExceptionType.IncomingData, new object[] { args.GetBytes() });

                            offs += chunk;
                            cnt -= chunk;
                        }
                    }
                    );
            }
        }

        /// <summary>
        /// DCH command for Write memory
        /// </summary>
        /// <param name="commandMessage">incoming command with parameters</param>
        public override void DCHWriteMemory(byte[] commandMessage)
        {
            ErrorCode ec = ErrorCode.Success;

            if (commandMessage.Length < 8)
            {
                ec = ErrorCode.IllegalNumberArgs;
                Connector.SendCommandReply(ec);
                return;
            }

            int pos1 = 0;

            byte row = commandMessage[2];
            byte pocket = commandMessage[3];
            ushort offset = BitConverter.ToUInt16(commandMessage, 4);
            byte valueLength = commandMessage[6];
            // The payload starts at index 7 and must be exactly valueLength bytes long; a longer
            // or shorter message is rejected below. Because the minimum length is 8, a write
            // always carries at least one byte.
            int dataCount = commandMessage.Length - 7;

            // As in the read handler, the later checks overwrite ec, so the last failing check
            // decides the reply.
            if (row < 1 || row > _rowDeviceIDs.Length || pocket < 1 || pocket > NumPocketsPerRow ||
                (dataCount != valueLength))
            {
                ec = ErrorCode.IllegalValue;
            }

            pos1 = pocket + (row - 1) * NumPocketsPerRow;

            // Return cubie comm error if the Cubie is not plugged into the selected position
            if ((moabGridControl.GetCubieStatus(pos1) & CubieStatusMask.CommunicationStatus) == 0)
            {
                ec = ErrorCode.CubieCommError;
            }

            if (offset >= NVMContainer.MemorySize ||
                (offset + valueLength > NVMContainer.MemorySize))
            {
                ec = ErrorCode.IllegalValue;
            }

            if (ec == ErrorCode.Success)
            {
                byte[] writeValue = new byte[valueLength];
                Array.Copy(commandMessage, 7, writeValue, 0, writeValue.Length);
                moabGridControl.WriteCubie(pos1, offset, writeValue);
            }

            Connector.SendCommandReply(ec);
        }

        #endregion

        #region Event Emitters
        /// <summary>
        /// Gets the row and column number from the given one based position
        /// </summary>
        /// <param name="pos1">One based position</param>
        /// <param name="row">Row number</param>
        /// <param name="col">Col number</param>
        private void RowColumnFromPosition(int pos1, out byte row, out byte col)
        {
            // Columns must match NumPocketsPerRow, because the command handlers build positions
            // from that constant. With 6 columns, pos1 6 gives row 1, column 6, and pos1 8 gives
            // row 2, column 2.
            row = (byte)((pos1 - 1) / moabGridControl.Columns + 1);
            col = (byte)((((pos1 - 1) % moabGridControl.Columns) + 1));
        }

        /// <summary>
        /// Handle the cubie inserted event raised by the grid control
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Moab Event instance</param>
        protected void OnCubieInserted(object sender, MoabEvent e)
        {
            byte row;
            byte col;
            RowColumnFromPosition(e.position1, out row, out col);

            // The host receives the 1-based row and column, not the flat position.
            Connector.SendException(DeviceID, ExceptionType.CubieInserted, new object[] { row, col });

            RenderBarcode(e.cubie);
        }

        /// <summary>
        /// Handle the cubie removed event raised by the grid control
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Moab Event instance</param>
        protected void OnCubieRemoved(object sender, MoabEvent e)
        {
            byte row;
            byte col;
            RowColumnFromPosition(e.position1, out row, out col);

            Connector.SendException(DeviceID, ExceptionType.CubieRemoved, new object[] { row, col });
        }

        /// <summary>
        /// Handle the cubie opened event raised by the grid control
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Moab Event instance</param>
        protected void OnCubieOpened(object sender, MoabEvent e)
        {
            byte row;
            byte col;
            RowColumnFromPosition(e.position1, out row, out col);

            Connector.SendException(DeviceID, ExceptionType.CubieLidOpened, new object[] { row, col });
        }

        /// <summary>
        /// Handle the cubie closed event raised by the grid control
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Moab Event instance</param>
        protected void OnCubieClosed(object sender, MoabEvent e)
        {
            byte row;
            byte col;
            RowColumnFromPosition(e.position1, out row, out col);

            Connector.SendException(DeviceID, ExceptionType.CubieLidClosed, new object[] { row, col });
        }

        /// <summary>
        /// Renders the Barcode from the GTIN and Serial Number
        /// </summary>
        /// <param name="cubie">The Cubie that is to rendered the Barcode.</param>
        private void RenderBarcode(Cubie cubie)
        {
            // A null cubie (no selection) hides the whole barcode group. Nothing else is changed.
            if (cubie == null)
            {
                groupBoxBarcode.Visible = false;
                return;
            }

            try
            {
                //This will check if the cubie size is allowable and get the GTIN accordingly
                CubieGTINDictionary cubieGTIN = new CubieGTINDictionary();

                // Write Data Input for the DataMatrix
                // ZXing Library 
                System.Drawing.Bitmap gs1BarCode;
                ZXing.BarcodeWriter barcodeWriter =
                    new ZXing.BarcodeWriter()
                    {
                        Format = ZXing.BarcodeFormat.DATA_MATRIX,
                        Options = new ZXing.Common.EncodingOptions()
                        {
                            Height = pictureBoxBarcode.Height,
                            Width = pictureBoxBarcode.Width
                        }
                    };

                //Force a square symbol shape
                barcodeWriter.Options.Hints.Add(ZXing.EncodeHintType.DATA_MATRIX_SHAPE, ZXing.Datamatrix.Encoder.SymbolShapeHint.FORCE_SQUARE);

                //Build the string that will be assigned to GS1 DataMatrix
                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.Append("[)>FNC1");
                // 01 is the GS1 application identifier for the GTIN that follows, matching the
                // GTIN(01) label.
                stringBuilder.Append("01");     //Hard Coded as per requirements
                //Builds GTIN based on height and width of the Cubie
                string gtin = cubieGTIN.GetGTINFromDimensions(cubie.Width, cubie.Height);
                stringBuilder.Append(gtin);
                labelGTIN.Text = gtin;
                // 21 is the GS1 application identifier for the serial number that follows.
                stringBuilder.Append("21");     //Hard Coded as per requirements
                //Converts the Serial Number of the Cubie in Hexadecimal and appends the String Builder
                string serialNumber = cubie.SerialNumber.ToString("X10");
                stringBuilder.Append(serialNumber);
                labelSerialNumber.Text = serialNumber;

                // A 32-bit copy: Mono's PictureBox does not draw the 24-bit bitmap ZXing renders
                gs1BarCode = new System.Drawing.Bitmap(barcodeWriter.Write(stringBuilder.ToString()));
                pictureBoxBarcode.Image = gs1BarCode;
                groupBoxBarcode.Visible = true;
            }
            catch (Exception ex)
            {
                // On failure, the labels may already hold the new values while the picture and
                // visibility stay as they were.
                MessageBox.Show(this, ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }          
        }
        #endregion
    }
}
