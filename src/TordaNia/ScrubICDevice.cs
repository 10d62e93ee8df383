/*
 * Presents a Scrub IC unit as a Windows Forms control that answers bus commands and reports its
 * own events. The public DCH methods read an argument from byte 2 of the command message, act on
 * the pocket grid, the return bin or the two cabinet flags, and answer through
 * Connector.SendCommandReply. Grid pocket events, bin exceptions and the cabinet buttons push
 * unsolicited exceptions through Connector.SendException instead. Every change to a lock state
 * ends in CheckBeeper, which drives a timer that blinks pictureBox1 while anything is unlocked.
 * Serialization stores the grid's state after the base data, and OnDeserialization finishes
 * restoring the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TordaNia
{
    [DeviceAttribute(DeviceDomainFlags.Scrub, (ushort)30, "Scrub IC", DeviceBusType.PyxiBus)]
    [Serializable]
    public class ScrubICDevice : DeviceControl, System.Runtime.Serialization.ISerializable, System.Runtime.Serialization.IDeserializationCallback
    {
        /// <summary>
        /// Holds all pocket state; InitializeComponent gives it 12 rows by 6 columns, which makes
        /// the 72 cells that NumPockets describes.
        /// </summary>
        private ScrubICGridControl grid;
        private System.Windows.Forms.PictureBox pictureBox1;
        private ScrubICReturnBinControl bin;
        private System.Windows.Forms.Button buttonLeftOpenClosed;
        private System.Windows.Forms.Button buttonRightOpenClosed;
        private System.Windows.Forms.Button buttonKeyUnlock;
        /// <summary>
        /// Upper bound for every zero-based pocket position check, and the pocket count reported by
        /// DCHConfigRead: 12 × 6 = 72, so valid positions run from 0 to 71.
        /// </summary>
        private byte NumPockets = 72;
        /// <summary>
        /// Staging buffers, 18 bytes each, filled by DCHPresetLights0/1/2; the grid only sees them
        /// when DCHSetLights runs.
        /// </summary>
        private byte[] LEDPresetsOn = new byte[18];
        private byte[] LEDPresetsFlash = new byte[18];
        private byte[] LEDPresetsRemote = new byte[18];
        /// <summary>
        /// Backing field; writes go through LeftCabinetOpen so the button follows the state, while
        /// GetCabinetStatus reads the field directly.
        /// </summary>
        private bool leftCabinetOpen;
        private System.Windows.Forms.CheckBox checkBoxItemStuckLeft;
        private System.Windows.Forms.CheckBox checkBoxItemStuckRight;
        private System.Windows.Forms.CheckBox checkBoxBinFull;
        private bool rightCabinetOpen;
        /// <summary>
        /// Recomputed by CheckBeeper; while false the enunciator timer is stopped and the icon
        /// hidden.
        /// </summary>
        private bool beepOn;
        private System.ComponentModel.IContainer components;
        protected System.Windows.Forms.Timer enunciatorsTimer;
        /// <summary>
        /// Milliseconds into the blink cycle; grows by the timer interval on each tick and wraps to
        /// 0 at fullCycle.
        /// </summary>
        private int cycleTimer;

        private const int cycleTick = 250;
        private const int fullCycle = 1500;
        private const int onPhaseDuration = 250;
        /// <summary>
        /// The icon shows only while cycleTimer has reached this value. With 250 ms ticks, the
        /// values 250 through 1250 hide it, 1500 shows it, and then the counter wraps. The icon is
        /// therefore visible for one tick in six.
        /// </summary>
        private const int offPhaseDuration = 1500;

        /// <summary>
        /// The base data is written first and the grid's data after it, into the same
        /// SerializationInfo; the deserializing constructor reads in the same order.
        /// </summary>
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            grid.SaveState(info);
        }
        /// <summary>
        /// CommonInit has to run before LoadState, because it is what creates grid; reversing these
        /// two calls would dereference a null grid.
        /// </summary>
        public ScrubICDevice(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            CommonInit();
            grid.LoadState(info);
        }
        /// <summary>
        /// Runs once the whole object graph has been deserialized, so FixupCells can finish what
        /// LoadState started.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
            grid.FixupCells();
        }
        // This constructor is use to support devices created using the Device Setup dialog
        public ScrubICDevice() : base()
        {
            CommonInit();
        }

        public ScrubICDevice(uint DeviceID, DeviceAttribute attr) : base(DeviceID, attr)
        {
            CommonInit();
        }

        /// <summary>
        /// Shared by all three constructors. Setting Control to None pushes the zero-field defaults
        /// through the setter: the bin auto-locks on close with no timeout, and the grid handles
        /// complete transactions with no pocket timeout and a 5 second lock delay. The timer is
        /// created here but not started; CheckEnunciators starts it.
        /// </summary>
        private void CommonInit()
        {
            InitializeComponent();

            grid.PocketEvent += new ScrubICPocketEventHandler(grid_PocketEvent);
            bin.ReturnBinException += new ReturnBinExceptionEventHandler(bin_ReturnBinException);
            Control = ControlValue.None;

            // A Windows Forms timer, so its Tick handler runs on the control's UI thread.
            enunciatorsTimer = new Timer();
            enunciatorsTimer.Interval = cycleTick;
            enunciatorsTimer.Tick += new EventHandler(enunciatorsTimerTick);
        }

        private delegate void voidVoidDelegate();

        /// <summary>
        /// Called from a thread other than the control's, this re-invokes itself synchronously on
        /// the UI thread and returns, because it touches controls and the timer.
        /// </summary>
        protected void CheckEnunciators()
        {
            if (InvokeRequired)
            {
                Invoke(new voidVoidDelegate(this.CheckEnunciators));
                return;
            }

            // cycleTimer is not reset here, so the next time the beeper turns on, blinking resumes
            // from wherever the cycle stopped.
            if (!beepOn)
            {
                pictureBox1.Visible = false;
                enunciatorsTimer.Enabled = false;
                return;
            }

            if (cycleTimer < offPhaseDuration)
                pictureBox1.Visible = false;
            else
                pictureBox1.Visible = true;

            enunciatorsTimer.Enabled = true;
        }

        /// <summary>
        /// Adds the interval before checking, then wraps. The equality test relies on the 250 ms
        /// interval dividing 1500 exactly (six ticks).
        /// </summary>
        private void enunciatorsTimerTick(object sender, System.EventArgs e)
        {
            cycleTimer += enunciatorsTimer.Interval;
            CheckEnunciators();
            if (cycleTimer == fullCycle)
                cycleTimer = 0;
        }
        
        /// <summary>
        /// Forwards both causes as bytes, then rechecks the beeper, since the bin's lock state may
        /// have changed.
        /// </summary>
        private void bin_ReturnBinException(object sender, ReturnBinExceptionEventArgs args)
        {
            Connector.SendException(DeviceID, ExceptionType.ReturnBinException, new object[] { (byte)args.cause, (byte)args.garmentCause });
            CheckBeeper();
        }

        /// <summary>
        /// Maps each pocket event to an exception type; any other event type keeps the initial
        /// DeviceOpened value. The exception is sent only when the chosen type's integer value is
        /// nonzero, but the beeper is always rechecked.
        /// </summary>
        private void grid_PocketEvent(object sender, ScrubICPocketEventArgs args)
        {
            ExceptionType type = ExceptionType.DeviceOpened;
            switch (args.eventType)
            {
                case PocketEventType.Opened:
                    type = ExceptionType.DoorOpened;
                    break;
                case PocketEventType.Closed:
                    type = ExceptionType.DoorClosed;
                    break;
                case PocketEventType.Unlocked:
                    type = ExceptionType.PocketDoorUnlocked;
                    break;
                case PocketEventType.Locked:
                    type = ExceptionType.PocketDoorLocked;
                    break;
            }
            if ((int)type != 0)
                Connector.SendException(DeviceID, type, new object[] { args.position0 });
            CheckBeeper();
        }
        
        /// <summary>
        /// The timer is disposed on its own because CommonInit creates it outside the components
        /// container.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null )
            {
                components.Dispose();
            }
            if( disposing )
            {
                enunciatorsTimer.Dispose();
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScrubICDevice));
            this.grid = new ScrubICGridControl();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.bin = new ScrubICReturnBinControl();
            this.buttonLeftOpenClosed = new System.Windows.Forms.Button();
            this.buttonRightOpenClosed = new System.Windows.Forms.Button();
            this.buttonKeyUnlock = new System.Windows.Forms.Button();
            this.checkBoxItemStuckLeft = new System.Windows.Forms.CheckBox();
            this.checkBoxItemStuckRight = new System.Windows.Forms.CheckBox();
            this.checkBoxBinFull = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // grid
            // 
            this.grid.Columns = 6;
            this.grid.Location = new System.Drawing.Point(16, 72);
            this.grid.Name = "grid";
            this.grid.Rows = 12;
            this.grid.Size = new System.Drawing.Size(277, 793);
            this.grid.TabIndex = 5;
            this.grid.Text = "grid";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(344, 40);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(16, 16);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 46;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Visible = false;
            // 
            // bin
            // 
            this.bin.BackColor = System.Drawing.Color.Silver;
            this.bin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.bin.Image = ((System.Drawing.Image)(resources.GetObject("bin.Image")));
            this.bin.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.bin.Location = new System.Drawing.Point(320, 72);
            this.bin.Name = "bin";
            this.bin.Size = new System.Drawing.Size(176, 88);
            this.bin.TabIndex = 47;
            this.bin.Text = "Return Bin";
            this.bin.Unlocked = false;
            this.bin.UseVisualStyleBackColor = false;
            // 
            // buttonLeftOpenClosed
            // 
            this.buttonLeftOpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonLeftOpenClosed.Enabled = false;
            this.buttonLeftOpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonLeftOpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonLeftOpenClosed.Image = global::TordaNia.Properties.Resources.Left;
            this.buttonLeftOpenClosed.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonLeftOpenClosed.Location = new System.Drawing.Point(320, 208);
            this.buttonLeftOpenClosed.Name = "buttonLeftOpenClosed";
            this.buttonLeftOpenClosed.Size = new System.Drawing.Size(176, 26);
            this.buttonLeftOpenClosed.TabIndex = 50;
            this.buttonLeftOpenClosed.Text = "Left Cabinet: Closed";
            this.buttonLeftOpenClosed.UseVisualStyleBackColor = false;
            this.buttonLeftOpenClosed.Click += new System.EventHandler(this.buttonLeftOpenClosed_Click);
            // 
            // buttonRightOpenClosed
            // 
            this.buttonRightOpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonRightOpenClosed.Enabled = false;
            this.buttonRightOpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonRightOpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonRightOpenClosed.Image = global::TordaNia.Properties.Resources.Right;
            this.buttonRightOpenClosed.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.buttonRightOpenClosed.Location = new System.Drawing.Point(320, 254);
            this.buttonRightOpenClosed.Name = "buttonRightOpenClosed";
            this.buttonRightOpenClosed.Size = new System.Drawing.Size(176, 26);
            this.buttonRightOpenClosed.TabIndex = 51;
            this.buttonRightOpenClosed.Text = "Right Cabinet: Closed";
            this.buttonRightOpenClosed.UseVisualStyleBackColor = false;
            this.buttonRightOpenClosed.Click += new System.EventHandler(this.buttonRightOpenClosed_Click);
            // 
            // buttonKeyUnlock
            // 
            this.buttonKeyUnlock.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonKeyUnlock.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonKeyUnlock.ForeColor = System.Drawing.Color.DarkGreen;
            this.buttonKeyUnlock.Location = new System.Drawing.Point(320, 328);
            this.buttonKeyUnlock.Name = "buttonKeyUnlock";
            this.buttonKeyUnlock.Size = new System.Drawing.Size(176, 26);
            this.buttonKeyUnlock.TabIndex = 52;
            this.buttonKeyUnlock.Text = "Key Unlock";
            this.buttonKeyUnlock.UseVisualStyleBackColor = false;
            this.buttonKeyUnlock.Click += new System.EventHandler(this.buttonKeyUnlock_Click);
            // 
            // checkBoxItemStuckLeft
            // 
            this.checkBoxItemStuckLeft.AutoSize = true;
            this.checkBoxItemStuckLeft.Location = new System.Drawing.Point(515, 72);
            this.checkBoxItemStuckLeft.Name = "checkBoxItemStuckLeft";
            this.checkBoxItemStuckLeft.Size = new System.Drawing.Size(112, 20);
            this.checkBoxItemStuckLeft.TabIndex = 53;
            this.checkBoxItemStuckLeft.Text = "Item Stuck Left";
            this.checkBoxItemStuckLeft.UseVisualStyleBackColor = true;
            this.checkBoxItemStuckLeft.Visible = false;
            // 
            // checkBoxItemStuckRight
            // 
            this.checkBoxItemStuckRight.AutoSize = true;
            this.checkBoxItemStuckRight.Location = new System.Drawing.Point(515, 98);
            this.checkBoxItemStuckRight.Name = "checkBoxItemStuckRight";
            this.checkBoxItemStuckRight.Size = new System.Drawing.Size(122, 20);
            this.checkBoxItemStuckRight.TabIndex = 54;
            this.checkBoxItemStuckRight.Text = "Item Stuck Right";
            this.checkBoxItemStuckRight.UseVisualStyleBackColor = true;
            this.checkBoxItemStuckRight.Visible = false;
            // 
            // checkBoxBinFull
            // 
            this.checkBoxBinFull.AutoSize = true;
            this.checkBoxBinFull.Location = new System.Drawing.Point(515, 140);
            this.checkBoxBinFull.Name = "checkBoxBinFull";
            this.checkBoxBinFull.Size = new System.Drawing.Size(70, 20);
            this.checkBoxBinFull.TabIndex = 55;
            this.checkBoxBinFull.Text = "Bin Full";
            this.checkBoxBinFull.UseVisualStyleBackColor = true;
            this.checkBoxBinFull.Visible = false;
            // 
            // ScrubICDevice
            // 
            this.Controls.Add(this.checkBoxBinFull);
            this.Controls.Add(this.checkBoxItemStuckRight);
            this.Controls.Add(this.checkBoxItemStuckLeft);
            this.Controls.Add(this.buttonKeyUnlock);
            this.Controls.Add(this.buttonRightOpenClosed);
            this.Controls.Add(this.buttonLeftOpenClosed);
            this.Controls.Add(this.bin);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.grid);
            this.Name = "ScrubICDevice";
            this.Size = new System.Drawing.Size(918, 1000);
            this.Controls.SetChildIndex(this.grid, 0);
            this.Controls.SetChildIndex(this.pictureBox1, 0);
            this.Controls.SetChildIndex(this.bin, 0);
            this.Controls.SetChildIndex(this.buttonLeftOpenClosed, 0);
            this.Controls.SetChildIndex(this.buttonRightOpenClosed, 0);
            this.Controls.SetChildIndex(this.buttonKeyUnlock, 0);
            this.Controls.SetChildIndex(this.checkBoxItemStuckLeft, 0);
            this.Controls.SetChildIndex(this.checkBoxItemStuckRight, 0);
            this.Controls.SetChildIndex(this.checkBoxBinFull, 0);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Keeps the button's text and colour and grid.AllAccess in step with the flag. The button
        /// is enabled only while the cabinet is open, so a click can only close it; opening comes
        /// from DCHOpenCabinet or the key unlock button.
        /// </summary>
        private bool LeftCabinetOpen
        {
            get
            {
                return leftCabinetOpen;
            }
            set
            {
                leftCabinetOpen = value;
                if (leftCabinetOpen)
                {
                    buttonLeftOpenClosed.Text = "Left Cabinet: Open";
                    buttonLeftOpenClosed.ForeColor = Color.Green;
                    grid.AllAccess = true;
                }
                else
                {
                    buttonLeftOpenClosed.Text = "Left Cabinet: Closed";
                    buttonLeftOpenClosed.ForeColor = Color.Red;
                    grid.AllAccess = false;
                }
                buttonLeftOpenClosed.Enabled = value;
            }
        }

        /// <summary>
        /// Same pattern as LeftCabinetOpen, except that the right cabinet leaves grid access
        /// unchanged.
        /// </summary>
        private bool RightCabinetOpen
        {
            get
            {
                return rightCabinetOpen;
            }
            set
            {
                rightCabinetOpen = value;
                if (rightCabinetOpen)
                {
                    buttonRightOpenClosed.Text = "Right Cabinet: Open";
                    buttonRightOpenClosed.ForeColor = Color.Green;
                }
                else
                {
                    buttonRightOpenClosed.Text = "Right Cabinet: Closed";
                    buttonRightOpenClosed.ForeColor = Color.Red;
                }
                buttonRightOpenClosed.Enabled = value;
            }
        }

        /// <summary>
        /// DCHConfigRead always reports only ReturnBin0Present (0x01).
        /// </summary>
        [Flags()]
        private enum ConfigReadReturnBins
        {
            None = 0,
            ReturnBin0Present = 0x01,
            ReturnBin1Present = 0x02
        }
        
        /// <summary>
        /// Byte payload of the cabinet door opened and closed exceptions.
        /// </summary>
        private enum CabinetDoorIndicator : byte
        {
            LeftCabinetDoor = 1,
            RightCabinetDoor = 2
        }
        /// <summary>
        /// Example: with both cabinets open, GetCabinetStatus returns 0x01 | 0x02 = 0x03.
        /// </summary>
        [Flags()]
        private enum CabinetStatus
        {
            None = 0,
            LeftCabinetOpened = 0x01,
            RightCabinetOpened = 0x02
        }
        private byte GetBin0Status()
        {
            return bin.GetStatus();
        }
        private byte GetCabinetStatus()
        {
            CabinetStatus val = CabinetStatus.None;
            if (leftCabinetOpen)
                val |= CabinetStatus.LeftCabinetOpened;
            if (rightCabinetOpen)
                val |= CabinetStatus.RightCabinetOpened;
            return (byte)val;
        }
        /// <summary>
        /// A three-byte status: the bin 0 status, a zero byte, then the cabinet bits. With only the
        /// left cabinet open, the reply is {binStatus, 0x00, 0x01}.
        /// </summary>
        private byte [] GetStatus()
        {
            return new byte[] { GetBin0Status(), 0x00, GetCabinetStatus() };
        }

        /// <summary>
        /// The command bytes are ignored; the reply is always Success with the current status.
        /// </summary>
        public void DCHGetStatus(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, new object[] { GetStatus() });
        }
        
        /// <summary>
        /// Replies with the bin presence flags (0x01) followed by the pocket count (72).
        /// </summary>
        public void DCHConfigRead(byte[] commandMessage)
        {
            ConfigReadReturnBins bins = ConfigReadReturnBins.ReturnBin0Present;
            Connector.SendCommandReply(ErrorCode.Success, new object[] { (byte)bins, NumPockets });
        }

        /// <summary>
        /// One control byte packs five fields: bits 0–1 pocket door timeout, bit 2
        /// no-handle-transaction, bits 3–4 return bin timeout, bit 5 no-auto-lock, bits 6–7 lock
        /// delay. Each field's zero value is its default.
        /// </summary>
        private enum ControlValue : byte
        {
            None                            = 0,
            PocketDoorTimeoutMask           = 0x03,
            PocketDoorTimeoutInfinite       = 0x00,
            PocketDoorTimeout1Minute        = 0x01,
            PocketDoorTimeout2Minutes       = 0x02,
            PocketDoorTimeout4Minutes       = 0x03,
            NoHandlePocketTransaction       = 0x04,
            ReturnBinTimeoutMask            = 0x18,
            ReturnBinTimeout1Minute         = 0x08,
            ReturnBinTimeout2Minutes        = 0x10,
            ReturnBinTimeout4Minutes        = 0x18,
            NoAutoLockReturnBinOnClose      = 0x20,
            PocketDoorLockDelayMask         = 0xC0,
            PocketDoorLockDelay5Seconds     = 0x00,
            PocketDoorLockDelay2Seconds     = 0x40,
            PocketDoorLockDelay1Second      = 0x80,
            PocketDoorLockDelayNone         = 0xC0,
        }
        /// <summary>
        /// Write-only; decodes each field with its mask and hands the results to the bin and the
        /// grid. Example: 0x4A = 0x40 + 0x08 + 0x02 gives a 2 minute pocket timeout, handled
        /// transactions, a 1 minute bin timeout, auto-lock on close and a 2 second lock delay.
        /// </summary>
        private ControlValue Control
        {
            set
            {
                // process return bin controls
                bool autoLockOnClose = (value & ControlValue.NoAutoLockReturnBinOnClose) == 0;
                ReturnBinTimeout returnBinTimeout = ReturnBinTimeout.Infinite;
                // A masked value of 0 matches no case, which leaves the timeout Infinite.
                switch (value & ControlValue.ReturnBinTimeoutMask)
                {
                    case ControlValue.ReturnBinTimeout1Minute:
                        returnBinTimeout = ReturnBinTimeout.OneMinute;
                        break;
                    case ControlValue.ReturnBinTimeout2Minutes:
                        returnBinTimeout = ReturnBinTimeout.TwoMinutes;
                        break;
                    case ControlValue.ReturnBinTimeout4Minutes:
                        returnBinTimeout = ReturnBinTimeout.FourMinutes;
                        break;
                }
                bin.SetControl(autoLockOnClose, returnBinTimeout);

                // process grid controls
                bool handleCompleteTx = (value & ControlValue.NoHandlePocketTransaction) == 0;
                PocketDoorTimeout pocketLockTimeout = PocketDoorTimeout.Infinite;
                switch (value & ControlValue.PocketDoorTimeoutMask)
                {
                    case ControlValue.PocketDoorTimeout1Minute:
                        pocketLockTimeout = PocketDoorTimeout.OneMinute;
                        break;
                    case ControlValue.PocketDoorTimeout2Minutes:
                        pocketLockTimeout = PocketDoorTimeout.TwoMinutes;
                        break;
                    case ControlValue.PocketDoorTimeout4Minutes:
                        pocketLockTimeout = PocketDoorTimeout.FourMinutes;
                        break;
                }
                PocketDoorLockDelay pocketDoorLockDelay = PocketDoorLockDelay.FiveSeconds;
                switch (value & ControlValue.PocketDoorLockDelayMask)
                {
                    case ControlValue.PocketDoorLockDelay2Seconds:
                        pocketDoorLockDelay = PocketDoorLockDelay.TwoSeconds;
                        break;
                    case ControlValue.PocketDoorLockDelay1Second:
                        pocketDoorLockDelay = PocketDoorLockDelay.OneSecond;
                        break;
                    case ControlValue.PocketDoorLockDelayNone:
                        pocketDoorLockDelay = PocketDoorLockDelay.None;
                        break;
                }
                grid.SetControl(handleCompleteTx, pocketLockTimeout, pocketDoorLockDelay);
            }
        }
        /// <summary>
        /// The control byte is taken from index 2 as is, and the reply is always Success.
        /// </summary>
        public void DCHControl(byte[] commandMessage)
        {
            Control = (ControlValue)commandMessage[2];
            Connector.SendCommandReply(ErrorCode.Success, null);
        }

        /// <summary>
        /// Positions 72 and above give IllegalValue; a refused unlock gives Busy. The beeper is
        /// rechecked even when an error is returned, and before the reply is sent.
        /// </summary>
        public void DCHOpenDoor(byte[] commandMessage)
        {
            ErrorCode errorCode = ErrorCode.Success;
            byte position0 = commandMessage[2];
            if (position0 >= NumPockets)
                errorCode = ErrorCode.IllegalValue;
            else
            {
                if (!grid.UnlockPocketDoor(position0))
                    errorCode = ErrorCode.Busy;
            }
            CheckBeeper();
            Connector.SendCommandReply(errorCode, null);
        }
        public void DCHLockDoor(byte[] commandMessage)
        {
            ErrorCode errorCode = ErrorCode.Success;
            byte position0 = commandMessage[2];
            // LockAllDoorsValue is passed through even though it is outside the pocket range; the
            // grid's lock call returns nothing, so any valid position replies Success.
            if (position0 != ScrubICGridControl.LockAllDoorsValue && position0 >= NumPockets)
                errorCode = ErrorCode.IllegalValue;
            else
                grid.LockPocketDoor(position0);
            CheckBeeper();
            Connector.SendCommandReply(errorCode, null);
        }

        /// <summary>
        /// An out-of-range position still gets a status byte: None, plus MainDoorOpen when the left
        /// cabinet is open. The right cabinet never sets that flag.
        /// </summary>
        public void DCHPocketStatus(byte[] commandMessage)
        {
            byte position0 = commandMessage[2];
            ErrorCode errorCode = ErrorCode.Success;
            PocketStatusFlags pocketStatus = PocketStatusFlags.None;
            if (position0 >= NumPockets)
                errorCode = ErrorCode.IllegalValue;
            else
            {
                pocketStatus = grid.GetPocketStatus(position0);
            }

            if (LeftCabinetOpen)
                pocketStatus |= PocketStatusFlags.MainDoorOpen;

            Connector.SendCommandReply(errorCode, new object[] { (byte)pocketStatus });
        }

        public void DCHAllPocketStatus(byte[] commandMessage)
        {
            // The type byte is cast without a range check, and the grid builds the reply payload.
            AllPocketStatusType type = (AllPocketStatusType)commandMessage[2];
            Connector.SendCommandReply(ErrorCode.Success, new object[] { grid.GetAllPocketStatus(type) });
        }

        public void DCHPresetLights0(byte[] commandMessage)
        {
            // Copies message bytes 2 through 19 into the buffer.
            Array.Copy(commandMessage, 2, LEDPresetsOn, 0, 18);
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        public void DCHPresetLights1(byte[] commandMessage)
        {
            Array.Copy(commandMessage, 2, LEDPresetsFlash, 0, 18);
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        public void DCHPresetLights2(byte[] commandMessage)
        {
            Array.Copy(commandMessage, 2, LEDPresetsRemote, 0, 18);
            Connector.SendCommandReply(ErrorCode.Success, null);
        }

        /// <summary>
        /// Hands the three preset arrays to the grid by reference, so DCHSetLights must follow
        /// DCHPresetLights0/1/2 for the new presets to take effect.
        /// </summary>
        public void DCHSetLights(byte[] commandMessage)
        {
            grid.LEDControl0 = LEDPresetsOn;
            grid.LEDControl1 = LEDPresetsFlash;
            grid.LEDControl2 = LEDPresetsRemote;
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        [Flags()]
        private enum OpenCabinetValue
        {
            OpenLeftCabinet = 0x01,
            OpenRightCabinet = 0x02
        }
        /// <summary>
        /// Can only open cabinets: bit 0 opens the left, bit 1 the right, and clear bits leave a
        /// cabinet as it is. No exception is sent here, unlike the key unlock button. Example: 0x03
        /// opens both and the reply is 0x03.
        /// </summary>
        public void DCHOpenCabinet(byte[] commandMessage)
        {
            byte value = commandMessage[2];
            if ((value & (byte)OpenCabinetValue.OpenLeftCabinet) != 0)
                LeftCabinetOpen = true;
            if ((value & (byte)OpenCabinetValue.OpenRightCabinet) != 0)
                RightCabinetOpen = true;
            Connector.SendCommandReply(ErrorCode.Success, new object[] { GetCabinetStatus() });
        }

        public void DCHBinUnlock(byte[] commandMessage)
        {
            byte position = commandMessage[2];
            ErrorCode errorCode = ErrorCode.Success;
            // Only bin position 0 exists; every other position gives IllegalValue, and the reply
            // still carries the full status.
            if (position != 0)
                errorCode = ErrorCode.IllegalValue;
            else
            {
                bin.Unlock();
                // CheckBeeper overwrites beepOn straight away from bin.Unlocked and the grid, so
                // the result depends on the unlock having taken effect.
                beepOn = true;
                CheckBeeper();
            }
            Connector.SendCommandReply(errorCode, new object[] { GetStatus() });
        }
        /// <summary>
        /// The only place beepOn is set from the actual lock states; the icon and timer then follow
        /// that value.
        /// </summary>
        private void CheckBeeper()
        {
            beepOn = (bin.Unlocked || grid.AnyIsUnlocked);
            CheckEnunciators();
        }
        public void DCHBinLock(byte[] commandMessage)
        {
            byte position = commandMessage[2];
            ErrorCode errorCode = ErrorCode.Success;
            if (position != 0)
                errorCode = ErrorCode.IllegalValue;
            else
            {
                // Locking the bin may leave the beeper on if any pocket is still unlocked.
                bin.Lock();
                CheckBeeper();
            }
            Connector.SendCommandReply(errorCode, new object[] { GetStatus() });
        }

        /// <summary>
        /// Opens whichever cabinets are closed and sends one opened exception per cabinet that
        /// actually changed; cabinets already open send nothing.
        /// </summary>
        private void buttonKeyUnlock_Click(object sender, EventArgs e)
        {
            if (!LeftCabinetOpen)
            {
                LeftCabinetOpen = true;
                Connector.SendException(DeviceID, ExceptionType.CabinetDoorOpened, new object[] { (byte)CabinetDoorIndicator.LeftCabinetDoor });
            }
            if (!RightCabinetOpen)
            {
                RightCabinetOpen = true;
                Connector.SendException(DeviceID, ExceptionType.CabinetDoorOpened, new object[] { (byte)CabinetDoorIndicator.RightCabinetDoor });
            }
        }

        /// <summary>
        /// This button is enabled only while the cabinet is open, so each click is a real
        /// open-to-closed change followed by one closed exception.
        /// </summary>
        private void buttonLeftOpenClosed_Click(object sender, EventArgs e)
        {
            LeftCabinetOpen = false;
            Connector.SendException(DeviceID, ExceptionType.CabinetDoorClosed, new object[] { (byte)CabinetDoorIndicator.LeftCabinetDoor });
        }

        private void buttonRightOpenClosed_Click(object sender, EventArgs e)
        {
            RightCabinetOpen = false;
            Connector.SendException(DeviceID, ExceptionType.CabinetDoorClosed, new object[] { (byte)CabinetDoorIndicator.RightCabinetDoor });
        }
    }
}
