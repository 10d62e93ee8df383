/*
 * Simulates a lock-style bus device as a WinForms control. It answers status, unlock, lock and
 * enunciator-mode commands through the Connector, and lets the user toggle a key, open or close
 * the door, and flag an ambiguous latch. Every path shares the same state: solenoid, key, open
 * flag, ambiguous-latch flag and the LED and beeper modes with their local flags. GetStatus packs
 * that state into reply bytes. CheckEnunciators re-derives the modes and drives the indicator
 * buttons, and a 250 ms timer advances the cycle phase.
 */
namespace TordaNia
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Runtime.Serialization;
    using System.Windows.Forms;

    /// <summary>
    /// One class serves several device type codes. The DeviceType checks below change the reply
    /// shape, the status polarity and which controls are shown for each code.
    /// </summary>
    [DeviceAttribute(DeviceDomainFlags.MedStation | DeviceDomainFlags.Supply | DeviceDomainFlags.Davinci ,(ushort) 15, "Remote Manager", DeviceBusType.PyxiBus), DeviceAttribute(DeviceDomainFlags.ControlPoint, (ushort) 0x18, "CALS Lock", DeviceBusType.PyxiBus), DeviceAttribute(DeviceDomainFlags.Davinci, (ushort) 0x84, "MedCart Remote Manager", DeviceBusType.MedCart), DeviceAttribute(DeviceDomainFlags.Davinci, (ushort) 0x3b, "Enhanced Remote Manager", DeviceBusType.PyxiBus)]
    [Serializable]
    public class RemoteManagerDevice : LockDevice
    {
        private Button buttonKey;
        private GroupBox groupBoxEnunciators;
        private RadioButton radioButtonBeeper;
        private RadioButton radioButtonLED;
        private IContainer components;
        private ToolTip toolTipKeyUnlocked;
        /// <summary>
        /// Set by a remote unlock and cleared only by SetLocked. It counts as unlocked in status
        /// and keeps the local LED and beeper running.
        /// </summary>
        protected bool solenoidEnergized;
        /// <summary>
        /// When a local flag is true, the device drives that enunciator from its lock state; when
        /// false, the mode is whatever DCHSystemEnunciators last set.
        /// </summary>
        protected bool LEDLocal = true;
        protected bool beeperLocal = true;
        /// <summary>
        /// When true, an unlock that finds the door open, or a door click while it is open, relocks
        /// at once.
        /// </summary>
        protected bool lockOnOpen = true;
        protected Timer enunciatorsTimer;
        protected EnunciatorMode LEDMode;
        protected EnunciatorMode beeperMode;
        /// <summary>
        /// Milliseconds into a 1000 ms cycle, stepped by the timer: 0, 250, 500, 750, then back to
        /// 0.
        /// </summary>
        private int cycleTimer;
        private int beepOnceTimer;
        private const int cycleTick = 250;
        /// <summary>
        /// Cycle modes show on while cycleTimer is below this. With the 1000 ms wrap, the on and
        /// off halves are 500 ms each.
        /// </summary>
        private const int onPhaseDuration = 500;
        private const int offPhaseDuration = 1000;
        private RadioButton radioButtonLatchAmbigous;

        private const int beepOnceDuration = 250;

        /// <summary>
        /// Every constructor runs CommonInit, so the controls, timer and click handler exist
        /// however the device is created.
        /// </summary>
        public RemoteManagerDevice(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.CommonInit();
        }

        public RemoteManagerDevice()
        {
            this.CommonInit();
        }

        public RemoteManagerDevice(uint DeviceID, DeviceAttribute attr) : base(DeviceID, attr)
        {
            this.CommonInit();
        }

        /// <summary>
        /// Type codes for which the Latch Ambiguous option is shown.
        /// </summary>
        private bool HasLatchAmbiguousSupport
        {
            get
            {
                return (((this.DeviceType == 0x3b) || (this.DeviceType == 0x84)) || ((this.DeviceType == 0x3a) || (this.DeviceType == 0x16)));
            }
        }

        /// <summary>
        /// InitializeComponent must run first, because the lines after it touch the controls it
        /// creates.
        /// </summary>
        private void CommonInit()
        {
            this.InitializeComponent();
            if (this.HasLatchAmbiguousSupport)
            {
                this.radioButtonLatchAmbigous.Visible = true;
            }
            // Type 0x18 shows no LED indicator.
            if (this.DeviceType == 0x18)
            {
                this.radioButtonLED.Visible = false;
            }
            // The timer starts disabled; CheckEnunciators enables it only while a mode needs
            // animating.
            this.enunciatorsTimer = new Timer();
            this.enunciatorsTimer.Interval = cycleTick;
            this.enunciatorsTimer.Tick += new EventHandler(this.enunciatorsTimerTick);
            // Adds this class's relock and latch-clear logic to the open/closed button, which is
            // inherited from the base.
            this.buttonOpenClosed.Click += new EventHandler(this.buttonOpenClosed_Click);
        }

        public bool IsEnhanced
        {
            get
            {
                return (((this.DeviceType == 0x3b) || (this.DeviceType == 0x84)) || (this.DeviceType == 0x3a));
            }
        }

        public bool IsSRM
        {
            get
            {
                return ((this.DeviceType == 0x16) || (this.DeviceType == 0x3a));
            }
        }

        /// <summary>
        /// Returns one byte (S0), or two when getS1 is set. S0 bits are: 0x01 LED not off, 0x02 LED
        /// cycling, 0x04 LED local, 0x08 beeper not off, 0x10 beeper cycling, 0x20 beeper local,
        /// 0x40 door open, 0x80 lock state. Example: a non-SRM device, locked and closed, with
        /// local LED cycling and local beeper off, gives 0x80|0x01|0x02|0x04|0x20 = 0xA7.
        /// </summary>
        protected byte[] GetStatus(bool getS1)
        {
            // A key unlock, an energized solenoid or an ambiguous latch each report as unlocked.
            bool reportUnlocked = (this.keyUnlocked || this.solenoidEnergized) || this.LatchIsAmbiguous;
            // The 0x80 polarity is inverted for SRM types: they set it when unlocked, while the
            // others set it when locked.
            int status = ((this.IsSRM ? (reportUnlocked ? 0x80 : 0) : (reportUnlocked ? 0 : 0x80)) | ((this.LEDMode != RemoteManagerDevice.EnunciatorMode.Off) ? 1 : 0)) | ((this.LEDMode != RemoteManagerDevice.EnunciatorMode.Cycle) ? 0 : 2);
            if (this.LEDLocal)
            {
                status |= 4;
            }
            if (this.beeperMode != RemoteManagerDevice.EnunciatorMode.Off)
            {
                status |= 8;
            }
            if (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Cycle)
            {
                status |= 0x10;
            }
            if (this.beeperLocal)
            {
                status |= 0x20;
            }
            if (base.open)
            {
                status |= 0x40;
            }
            ArrayList list = new ArrayList(getS1 ? 2 : 1);
            list.Add((byte) status);
            if (getS1)
            {
                list.Add(this.GetStatus1());
            }
            return (byte[]) list.ToArray(typeof(byte));
        }

        /// <summary>
        /// S1 bits are 0x01 solenoid energized, 0x02 lock on open and 0x08 latch ambiguous. Bit
        /// 0x04 is never set here.
        /// </summary>
        protected virtual byte GetStatus1()
        {
            byte status = 0;
            if (this.solenoidEnergized)
            {
                status |= 1;
            }
            if (this.lockOnOpen)
            {
                status |= 2;
            }
            if (this.LatchIsAmbiguous)
            {
                status |= 8;
            }
            return status;
        }

        public override void DCHGetStatus(byte[] commandMessage)
        {
            // A status request always gets both bytes, whatever the type.
            this.Connector.SendCommandReply(ErrorCode.Success, new object[] { this.GetStatus(true) });
        }

        public override void DCHUnlockDevice(byte[] commandMessage)
        {
            // The reply is built before any state changes, so it reports the state before the
            // unlock. Enhanced types get two bytes, the others one.
            this.Connector.SendCommandReply(ErrorCode.Success, new object[] { this.GetStatus(this.IsEnhanced) });
            this.solenoidEnergized = true;
            base.SetUnlocked(true);
            if (this.LEDLocal)
            {
                this.LEDMode = RemoteManagerDevice.EnunciatorMode.Cycle;
            }
            // If the door is already open and lockOnOpen is set, the unlock is undone at once.
            // Otherwise the local beeper starts cycling to prompt opening.
            if (base.open)
            {
                if (this.lockOnOpen)
                {
                    this.SetLocked();
                }
            }
            else if (this.beeperLocal)
            {
                this.beeperMode = RemoteManagerDevice.EnunciatorMode.Cycle;
            }
            // Runs after SetUnlocked, so the latch option follows the open/closed button's current
            // enabled state.
            this.CheckLatchAmbiguousEnabled();
            this.CheckEnunciators();
            base.OnStatusChange();
        }

        /// <summary>
        /// Sends no reply and raises no status change; each caller does those itself.
        /// </summary>
        private void SetLocked()
        {
            this.solenoidEnergized = false;
            base.SetUnlocked(false);
            this.CheckLatchAmbiguousEnabled();
            this.CheckEnunciators();
        }

        public override void DCHLockDevice(byte[] commandMessage)
        {
            // The reply carries the state before locking and is Timeout when the key is unlocked
            // or the latch is flagged ambiguous. SetLocked runs in either case.
            this.Connector.SendCommandReply((this.keyUnlocked || this.LatchIsAmbiguous) ? ErrorCode.Timeout : ErrorCode.Success, new object[] { this.GetStatus(this.IsEnhanced) });
            this.SetLocked();
            base.OnStatusChange();
        }

        private void CheckLatchAmbiguousEnabled()
        {
            // The assignment copies the open/closed button's Enabled onto the latch option. When
            // that is false, the flag and the check mark are cleared too. Unchecking raises
            // CheckedChanged, but its handler acts only on a check.
            if (!(this.radioButtonLatchAmbigous.Enabled = this.buttonOpenClosed.Enabled))
            {
                this.LatchIsAmbiguous = this.radioButtonLatchAmbigous.Checked = false;
            }
        }

        /// <summary>
        /// The mode flags are read from commandMessage[2], so a message shorter than three bytes
        /// throws. The Off values are two-bit fields (LEDOff 3 = LEDOn|LEDCycle, BeeperOff 0x18 =
        /// BeeperOn|BeeperCycle), so Off must be tested first or it would match On. Example: a byte
        /// of 0x02 with LEDLocal clear fails Off (2&amp;3≠3) and On (2&amp;1=0) and selects Cycle.
        /// A field of 0 leaves that mode unchanged.
        /// </summary>
        public virtual void DCHSystemEnunciators(byte[] commandMessage)
        {
            RMOperatingMode mode = (RMOperatingMode) commandMessage[2];
            this.lockOnOpen = (mode & RMOperatingMode.LockDoorOnOpen) > ((RMOperatingMode) 0);
            if ((mode & RMOperatingMode.BeeperLocal) > ((RMOperatingMode) 0))
            {
                this.beeperLocal = true;
            }
            else
            {
                this.beeperLocal = false;
                if ((mode & RMOperatingMode.BeeperOff) == RMOperatingMode.BeeperOff)
                {
                    this.beeperMode = RemoteManagerDevice.EnunciatorMode.Off;
                }
                else if ((mode & RMOperatingMode.BeeperOn) == RMOperatingMode.BeeperOn)
                {
                    this.beeperMode = RemoteManagerDevice.EnunciatorMode.On;
                }
                else if ((mode & RMOperatingMode.BeeperCycle) == RMOperatingMode.BeeperCycle)
                {
                    this.beeperMode = RemoteManagerDevice.EnunciatorMode.Cycle;
                }
            }
            if ((mode & RMOperatingMode.LEDLocal) > ((RMOperatingMode) 0))
            {
                this.LEDLocal = true;
            }
            else
            {
                this.LEDLocal = false;
                if ((mode & RMOperatingMode.LEDOff) == RMOperatingMode.LEDOff)
                {
                    this.LEDMode = RemoteManagerDevice.EnunciatorMode.Off;
                }
                else if ((mode & RMOperatingMode.LEDOn) == RMOperatingMode.LEDOn)
                {
                    this.LEDMode = RemoteManagerDevice.EnunciatorMode.On;
                }
                else if ((mode & RMOperatingMode.LEDCycle) == RMOperatingMode.LEDCycle)
                {
                    this.LEDMode = RemoteManagerDevice.EnunciatorMode.Cycle;
                }
            }
            this.CheckEnunciators();
            // The reply follows the mode change. Non-enhanced types get no payload.
            this.Connector.SendCommandReply(ErrorCode.Success, this.IsEnhanced ? new object[] { this.GetStatus(true) } : null);
        }

        /// <summary>
        /// Type 0x16 attaches one status byte, and only for LatchAmbiguous. Enhanced types attach
        /// both bytes for any exception, and the others attach nothing.
        /// </summary>
        protected override void SendDeviceLatchException(ExceptionType type)
        {
            object[] reply = null;
            if (this.DeviceType == 0x16)
            {
                if (type == ExceptionType.LatchAmbiguous)
                {
                    reply = new object[] { this.GetStatus(false) };
                }
            }
            else if (this.IsEnhanced)
            {
                reply = new object[] { this.GetStatus(true) };
            }
            this.Connector.SendException(base.DeviceID, type, reply);
        }

        private void buttonOpenClosed_Click(object sender, EventArgs e)
        {
            // Opening the door while unlocked relocks it when lockOnOpen is set. Any door click
            // also clears the ambiguous-latch flag.
            if (base.open && this.lockOnOpen)
            {
                this.SetLocked();
            }
            this.LatchIsAmbiguous = this.radioButtonLatchAmbigous.Checked = false;
            this.CheckLatchAmbiguousEnabled();
        }

        /// <summary>
        /// Set from the radio button and cleared by a door click or by the option being disabled.
        /// It reads as unlocked in status and makes a lock command answer Timeout.
        /// </summary>
        protected bool LatchIsAmbiguous { get; set; }

        private void buttonKey_Click(object sender, EventArgs e)
        {
            base.keyUnlocked = !base.keyUnlocked;
            // The door can be toggled only while it is open, the key is unlocked or the solenoid
            // is energized.
            this.buttonOpenClosed.Enabled = (base.open || base.keyUnlocked) || this.solenoidEnergized;
            this.buttonKey.Text = base.keyUnlocked ? "Key Unlocked" : "Key Locked";
            this.buttonKey.ForeColor = base.keyUnlocked ? Color.Green : Color.Red;
            this.toolTipKeyUnlocked.SetToolTip(this.buttonKey, base.keyUnlocked ? "Click to Lock" : "Click to Unlock");
            // The key change is reported as an exception only while the solenoid is off.
            if (!this.solenoidEnergized)
            {
                this.SendDeviceLatchException(base.keyUnlocked ? ExceptionType.DeviceUnlocked : ExceptionType.DeviceLocked);
            }
            this.CheckLatchAmbiguousEnabled();
            this.CheckEnunciators();
        }

        /// <summary>
        /// When called off the UI thread, it re-invokes itself on it, because it changes controls
        /// and the timer.
        /// </summary>
        protected void CheckEnunciators()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new voidVoidDelegate(this.CheckEnunciators));
            }
            else
            {
                // Local LED goes off once nothing holds the lock open. The local beeper also stops
                // as soon as the door is open.
                if (this.LEDLocal && (!this.solenoidEnergized && !base.keyUnlocked))
                {
                    this.LEDMode = RemoteManagerDevice.EnunciatorMode.Off;
                }
                if (this.beeperLocal && (base.open || (!this.solenoidEnergized && !base.keyUnlocked)))
                {
                    this.beeperMode = RemoteManagerDevice.EnunciatorMode.Off;
                }
                if (this.LEDMode == RemoteManagerDevice.EnunciatorMode.Off)
                {
                    this.radioButtonLED.Checked = false;
                }
                else if (this.LEDMode == RemoteManagerDevice.EnunciatorMode.Cycle)
                {
                    if (this.cycleTimer < onPhaseDuration)
                    {
                        this.radioButtonLED.Checked = true;
                    }
                    else
                    {
                        this.radioButtonLED.Checked = false;
                    }
                }
                else
                {
                    this.radioButtonLED.Checked = true;
                }
                if (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Off)
                {
                    this.radioButtonBeeper.Checked = false;
                }
                else if (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Cycle)
                {
                    if (this.cycleTimer < onPhaseDuration)
                    {
                        this.radioButtonBeeper.Checked = true;
                    }
                    else
                    {
                        this.radioButtonBeeper.Checked = false;
                    }
                }
                else if (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Once)
                {
                    // Once mode: the beeper shows until beepOnceTimer reaches 250. It then
                    // switches to Off and the timer resets, which gives about one tick of beep.
                    if (this.beepOnceTimer < beepOnceDuration)
                    {
                        this.radioButtonBeeper.Checked = true;
                    }
                    else
                    {
                        this.radioButtonBeeper.Checked = false;
                        this.beeperMode = RemoteManagerDevice.EnunciatorMode.Off;
                        this.beepOnceTimer = 0;
                    }
                }
                else
                {
                    this.radioButtonBeeper.Checked = true;
                }
                // Only Cycle and Once need the timer. When it stops, cycleTimer keeps its value,
                // so the next cycle can begin in its off half.
                if ((this.LEDMode == RemoteManagerDevice.EnunciatorMode.Cycle) || (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Cycle) || (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Once))
                {
                    this.enunciatorsTimer.Enabled = true;
                }
                else
                {
                    this.enunciatorsTimer.Enabled = false;
                }
            }
        }

        private void enunciatorsTimerTick(object sender, EventArgs e)
        {
            // Steps by the timer interval and wraps at 1000: 0→250→500→750→0.
            this.cycleTimer += this.enunciatorsTimer.Interval;
            if (this.cycleTimer >= 1000)
            {
                this.cycleTimer = 0;
            }
            if (this.beeperMode == RemoteManagerDevice.EnunciatorMode.Once)
            {
                this.beepOnceTimer += cycleTick;
                // With 250 ms steps this reaches exactly 250, which this test lets through.
                // CheckEnunciators then ends the beep and resets the counter.
                if (this.beepOnceTimer > beepOnceDuration)
                {
                    this.beepOnceTimer = 0;
                }
            }
            this.CheckEnunciators();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            if (disposing)
            {
                // The timer was created outside components, so it is disposed separately.
                this.enunciatorsTimer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the key button, the Enunciators group and the Latch Ambiguous option, which
        /// starts hidden and disabled. The LED and Beeper buttons have AutoCheck off, so only
        /// CheckEnunciators changes them.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonKey = new Button();
            this.groupBoxEnunciators = new GroupBox();
            this.radioButtonBeeper = new RadioButton();
            this.radioButtonLED = new RadioButton();
            this.toolTipKeyUnlocked = new ToolTip(this.components);
            this.radioButtonLatchAmbigous = new RadioButton();
            this.groupBoxEnunciators.SuspendLayout();
            base.SuspendLayout();
            base.toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, "Click to Open");
            this.buttonKey.BackColor = SystemColors.ControlLightLight;
            this.buttonKey.FlatStyle = FlatStyle.Flat;
            this.buttonKey.ForeColor = Color.Red;
            this.buttonKey.Location = new Point(200, 80);
            this.buttonKey.Name = "buttonKey";
            this.buttonKey.Size = new Size(0x68, 0x1a);
            this.buttonKey.TabIndex = 0x10;
            this.buttonKey.Text = "Key Locked";
            this.buttonKey.UseVisualStyleBackColor = false;
            this.buttonKey.Click += new EventHandler(this.buttonKey_Click);
            this.groupBoxEnunciators.Controls.Add(this.radioButtonBeeper);
            this.groupBoxEnunciators.Controls.Add(this.radioButtonLED);
            this.groupBoxEnunciators.ImeMode = ImeMode.NoControl;
            this.groupBoxEnunciators.Location = new Point(8, 0x80);
            this.groupBoxEnunciators.Name = "groupBoxEnunciators";
            this.groupBoxEnunciators.Size = new Size(0x60, 80);
            this.groupBoxEnunciators.TabIndex = 0x11;
            this.groupBoxEnunciators.TabStop = false;
            this.groupBoxEnunciators.Text = "Enunciators";
            this.radioButtonBeeper.AutoCheck = false;
            this.radioButtonBeeper.FlatStyle = FlatStyle.Popup;
            this.radioButtonBeeper.Location = new Point(0x10, 0x30);
            this.radioButtonBeeper.Name = "radioButtonBeeper";
            this.radioButtonBeeper.Size = new Size(0x48, 0x18);
            this.radioButtonBeeper.TabIndex = 1;
            this.radioButtonBeeper.Text = "Beeper";
            this.radioButtonLED.AutoCheck = false;
            this.radioButtonLED.FlatStyle = FlatStyle.Popup;
            this.radioButtonLED.Location = new Point(0x10, 0x18);
            this.radioButtonLED.Name = "radioButtonLED";
            this.radioButtonLED.Size = new Size(0x40, 0x18);
            this.radioButtonLED.TabIndex = 0;
            this.radioButtonLED.Text = "LED";
            this.toolTipKeyUnlocked.AutomaticDelay = 250;
            this.toolTipKeyUnlocked.AutoPopDelay = 0x1388;
            this.toolTipKeyUnlocked.InitialDelay = 250;
            this.toolTipKeyUnlocked.ReshowDelay = 50;
            this.radioButtonLatchAmbigous.AutoSize = true;
            this.radioButtonLatchAmbigous.Enabled = false;
            this.radioButtonLatchAmbigous.Location = new Point(0x142, 0x53);
            this.radioButtonLatchAmbigous.Name = "radioButtonLatchAmbigous";
            this.radioButtonLatchAmbigous.Size = new Size(0x81, 20);
            this.radioButtonLatchAmbigous.TabIndex = 0x12;
            this.radioButtonLatchAmbigous.TabStop = true;
            this.radioButtonLatchAmbigous.Text = "Latch Ambiguous";
            this.radioButtonLatchAmbigous.UseVisualStyleBackColor = true;
            this.radioButtonLatchAmbigous.Visible = false;
            this.radioButtonLatchAmbigous.CheckedChanged += new EventHandler(this.radioButtonLatchAmbigous_CheckedChanged);
            base.Controls.Add(this.groupBoxEnunciators);
            base.Controls.Add(this.buttonKey);
            base.Controls.Add(this.radioButtonLatchAmbigous);
            base.Name = "RemoteManagerDevice";
            base.Controls.SetChildIndex(this.radioButtonLatchAmbigous, 0);
            base.Controls.SetChildIndex(this.buttonKey, 0);
            base.Controls.SetChildIndex(this.groupBoxEnunciators, 0);
            base.Controls.SetChildIndex(this.buttonOpenClosed, 0);
            this.groupBoxEnunciators.ResumeLayout(false);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        private void radioButtonLatchAmbigous_CheckedChanged(object sender, EventArgs e)
        {
            // Only checking the option raises an exception; unchecking is silent.
            if (this.radioButtonLatchAmbigous.Checked)
            {
                this.LatchIsAmbiguous = true;
                this.SendDeviceLatchException(ExceptionType.LatchAmbiguous);
            }
        }

        /// <summary>
        /// Once is handled for the beeper only.
        /// </summary>
        protected enum EnunciatorMode
        {
            Off,
            On,
            Cycle,
            Once
        }

        /// <summary>
        /// The LED uses bits 0–1 and the beeper bits 3–4, where 1 is On, 2 is Cycle and 3 is Off.
        /// The local flags and lock-on-open are single bits.
        /// </summary>
        [Flags]
        private enum RMOperatingMode
        {
            LEDOn = 1,
            LEDCycle = 2,
            LEDOff = 3,
            LEDLocal = 4,
            BeeperOn = 8,
            BeeperCycle = 0x10,
            BeeperOff = 0x18,
            BeeperLocal = 0x20,
            LockDoorOnOpen = 0x40
        }

        /// <summary>
        /// Used to marshal CheckEnunciators onto the UI thread.
        /// </summary>
        private delegate void voidVoidDelegate();
    }
}
