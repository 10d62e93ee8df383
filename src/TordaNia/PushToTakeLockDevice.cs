/*
 * Simulates a low-speed-bus lock device as a Windows Forms control, with four flexbars of buttons
 * and LEDs, a front LED, a beeper and a latch. Command handlers read their data from
 * commandMessage[2] onward, update the flexbar set or the enunciator state, and reply through
 * Connector. Button presses and open/closed changes are pushed out unprompted as "BP" and "LA"
 * low-speed exceptions. LEDMode, beeperMode, cycleTimer and beepOnceTimer are shared between the
 * handlers and a 250 ms timer. CheckEnunciators applies that state to the controls and keeps the
 * timer running only while something blinks or beeps once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace TordaNia
{
	/// <summary>
	/// Registers four device type numbers for this class; CommonInit, the constructor and
	/// IsTypeOfDoorBoard branch on these same numbers.
	/// </summary>
	[DeviceAttribute(DeviceDomainFlags.Supply, (ushort)128, "Low Speed Regular Door", DeviceBusType.LowSpeedBus)]
	[DeviceAttribute(DeviceDomainFlags.Supply, (ushort)129, "Low Speed Drawer", DeviceBusType.LowSpeedBus)]
	[DeviceAttribute(DeviceDomainFlags.Supply, (ushort)131, "Low Speed No-Latch Door", DeviceBusType.LowSpeedBus)]
	[DeviceAttribute(DeviceDomainFlags.Supply, (ushort)130, "Low Speed Flex-track", DeviceBusType.LowSpeedBus)]
	[SerializableAttribute()]
	public class PushToTakeLockDevice : LockDevice
	{
		#region Enum VNStatus
		/// <summary>
		/// Status byte of the VN reply; GetVNStatus ORs the flexbar config value straight into the
		/// low bits, so those bits must keep matching FlexbarSet's values.
		/// </summary>
		[FlagsAttribute]
		private enum VNStatus : byte
		{
			None				= 0,
			Flexbar1			= 0x01,
			Flexbar2			= 0x02,
			Flexbar3			= 0x04,
			Flexbar4			= 0x08,
			LocalPower			= 0x10,
			Undiscovered		= 0x20,
			DoorOpen			= 0x40,
			CommTimeout			= 0x80
		}

		#endregion Enum VNStatus

		#region Enum ButtonControlValue
		/// <summary>
		/// Layout of the ButtonControl byte: the low five bits give the button index and the top
		/// bit enables it, so 0x85 enables button 5.
		/// </summary>
		[FlagsAttribute]
		private enum ButtonControlValue : byte
		{
			None				= 0x00,
			NumberMask			= 0x1F,
			ButtonEnabled		= 0x80,
		}
		#endregion

		#region Enum SystemEnunciatorsCommand
		/// <summary>
		/// Bit meanings of the data byte read by DCHSystemEnunciators.
		/// </summary>
		[FlagsAttribute]
		private enum SystemEnunciatorsCommand
		{
			BeeperPulseSingle	= 0x01,
			BeeperOn			= 0x02,
			BeeperPulse			= 0x04,
			BeeperRemote		= 0x08,
			NotUsed				= 0x01,
			LEDOn				= 0x20,
			LEDFlash			= 0x40,
			LEDRemote			= 0x80
		}

		#endregion Enum SystemEnunciatorsCommand

		#region Enum LEDSetCommand
		/// <summary>
		/// Only the low six bits are read by DCHLEDSet, so 0xC5 selects LED 5.
		/// </summary>
		[FlagsAttribute]
		private enum LEDSetCommand : byte
		{
			None				= 0x00,
			LEDNumberMask		= 0x3F,
			Flash				= 0x40,
			On					= 0x80
		}
		#endregion Enum LEDSetCommand

		#region Enum Latch Enable
		/// <summary>
		/// Latch-enable byte: bit 7 unlocks, and bits 5–6 pick the flexbar LED mode. For example,
		/// 0xC0 unlocks and sets the LEDs solid (0x40).
		/// </summary>
		[FlagsAttribute]
		private enum LEValue : byte
		{
			None				= 0x00,
			LatchMask			= 0x1F,
			LEDMask				= 0x60,
			LEDNoChange			= 0x00,
			LEDFlashing			= 0x20,
			LEDSolid			= 0x40,
			LEDOff				= 0x60,
			LatchEnable			= 0x80
		}
		#endregion Enum Latch Enable

		#region Enum LA Status
		/// <summary>
		/// First byte of the four-byte payload built by GetLAStatus.
		/// </summary>
		[FlagsAttribute]
		private enum LAStatus
		{
			None				= 0x00,
			SolenoidEnabled		= 0x01,
			SolenoidActive		= 0x02,
			DoorOpen			= 0x04
		}
		#endregion Enum LA Status

		private delegate void voidVoidDelegate();

		/// <summary>
		/// Generic acknowledge byte, sent in ButtonControl and LatchEnable replies and as the third
		/// VN byte.
		/// </summary>
		private const byte GenAck = 0xFF;

		/// <summary>
		/// A Forms timer, so its ticks run on the UI thread alongside the controls it updates.
		/// </summary>
		protected Timer enunciatorsTimer;
		protected EnunciatorMode LEDMode = EnunciatorMode.Off, beeperMode = EnunciatorMode.Off;
		/// <summary>
		/// cycleTimer counts milliseconds through the blink cycle; beepOnceTimer counts
		/// milliseconds of a single beep.
		/// </summary>
		private int cycleTimer, beepOnceTimer;
		/// <summary>
		/// Eight 250 ms ticks make the 2000 ms cycle. The tick handler resets cycleTimer only on an
		/// exact match with fullCycle, so fullCycle must stay a multiple of cycleTick.
		/// </summary>
		private const int cycleTick = 250, 
			fullCycle = 2000, 
			onPhaseDuration = 1000, 
			offPhaseDuration = 1000, 
			beepOnceDuration = 1000;

		/// <summary>
		/// Cleared when the remote bits of a SystemEnunciators command are set. While LEDLocal is
		/// false, DCHLatchEnable leaves the front LED alone.
		/// </summary>
		protected bool LEDLocal = true, beeperLocal = true;
		private RadioButton radioButtonLED;
		private GroupBox groupBoxOrientation;
		private RadioButton radioButtonLeft;
		private RadioButton radioButtonRight;
		private FlexbarSet flexbarSet1;
		private System.ComponentModel.IContainer components;
		private ToolTip toolTip1;

		private AudibleEnunciatorControl audibleEnunciatorControl1;
		private ContextMenuStrip contextMenuStrip1;
		private ToolStripMenuItem toolStripMenuItemSendCoupledDoorSignal;
		private GroupBox groupBoxFlexbarConfig;
		private RadioButton radioButtonFlexbarConfigCath;
		private RadioButton radioButtonFlexbarConfigDrawer;
		private CheckBox checkBoxPopLatch;

		#region Persistence
		/// <summary>
		/// Saves orientation, pop-latch and flexbar state after the base data; the keys must match
		/// those read by the deserializing constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Orientation", Orientation);
			info.AddValue("PopLatch", PopLatch);
			flexbarSet1.SaveState(info);
		}

		/// <summary>
		/// CommonInit must run before the reads, because Orientation, PopLatch and LoadState all
		/// write into controls that it creates.
		/// </summary>
		public PushToTakeLockDevice(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			CommonInit();

			Orientation = (Usage)info.GetValue("Orientation", typeof(Usage));
			PopLatch = (bool)info.GetValue("PopLatch", typeof(bool));
			flexbarSet1.LoadState(info);
		}
		#endregion Persistence

		#region Constructor
		/// <summary>
		/// Picks the initial flexbar layout from the device type: 129 gives drawer, 130 gives
		/// flextrack, and 128 or 131 gives door.
		/// </summary>
		public PushToTakeLockDevice(uint DeviceID, DeviceAttribute attr)
			: base(DeviceID, attr)
		{
			CommonInit();

			if (attr.DeviceType == 129)
				flexbarSet1.FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Drawer;
			else if (attr.DeviceType == 130)
				flexbarSet1.FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Flextrack;
			else
				flexbarSet1.FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Door;
		}
		#endregion Constructor

		#region Device Specific Command Handlers
		#region DCH - Device Specific Command Handler Base Class Overrides
		/// <summary>
		/// These three overrides do nothing and send no command reply.
		/// </summary>
		public override void DCHGetStatus(byte[] commandMessage)
		{
		}

		public override void DCHLockDevice(byte[] commandMessage)
		{
		}

		public override void DCHUnlockDevice(byte[] commandMessage)
		{
		}

		#endregion
		#region Device-Specific Command Handlers

		/// <summary>
		/// Passes straight through to the flexbar set; its change event then re-syncs the config
		/// radio buttons.
		/// </summary>
		public FlexbarSet.FlexbarConfigFlags FlexbarConfig
		{
			get
			{
				return flexbarSet1.FlexbarConfig;
			}

			set
			{
				flexbarSet1.FlexbarConfig = value;
			}
		}

		/// <summary>
		/// Stored only in the checkbox; when it is checked, an unlocking latch-enable also forces
		/// the door open.
		/// </summary>
		public bool PopLatch
		{
			get
			{
				return checkBoxPopLatch.Checked;
			}

			set
			{
				checkBoxPopLatch.Checked = value;
			}
		}

		/// <summary>
		/// Types 128 and 131; a button press on these always beeps, even while locked.
		/// </summary>
		private bool IsTypeOfDoorBoard
		{
			get
			{
				return DeviceType == 128 || DeviceType == 131;
			}
		}
		#endregion Commands

		#region Common Code
		/// <summary>
		/// Builds the controls, then shows or hides them by type. Type 131 only loses the
		/// open/closed button, type 130 also hides the LED and orientation, type 129 puts the
		/// flexbar config group where orientation was, and type 128 shows the pop-latch box. The
		/// enunciator timer is created last.
		/// </summary>
		private void CommonInit()
		{
			InitializeComponent();

			if (DeviceType != 128) //type 128 is regular door board
			{
				this.buttonOpenClosed.Visible = false;

				if (DeviceType == 130) //type 130 is flextrack
				{
					radioButtonLED.Visible = false;
					groupBoxOrientation.Visible = false;
				}
				else if (DeviceType == 129) //type 129 is drawer
				{
					groupBoxOrientation.Visible = false;
					groupBoxFlexbarConfig.Location = groupBoxOrientation.Location;
					groupBoxFlexbarConfig.Visible = true;
				}
			}
			else
				this.checkBoxPopLatch.Visible = true;

			enunciatorsTimer = new Timer();
			enunciatorsTimer.Interval = cycleTick;
			enunciatorsTimer.Tick += new EventHandler(enunciatorsTimerTick);
		}
		#region Cues
		/// <summary>
		/// Turns a table keyed by 1-based button id across 4×8 buttons into one array per flexbar.
		/// Key 11 lands at cues[1][2], since 1*8+2+1 = 11. A null table gives all-null entries, and
		/// keys are looked up as boxed ints, so keys of another type are missed.
		/// </summary>
		public void EnableCues(Hashtable htCues)
		{
			const int flexbarCount = 4;
			const int flexbarButtonCount = 8;

			string[][] cues = new string[flexbarCount][];
			for (int i = 0; i < flexbarCount; i++)
			{
				cues[i] = new string[flexbarButtonCount];
				if (htCues != null)
				{
					for (int j = 0; j < flexbarButtonCount; j++)
					{
						int adjusted_button_id = (i * flexbarButtonCount) + j + 1;
						if (htCues.Contains(adjusted_button_id))
							cues[i][j] = (string)htCues[adjusted_button_id];
					}
				}
			}

			flexbarSet1.Cues = cues;
		}

		public void DisableCues()
		{
			if (flexbarSet1.Cues != null)
				flexbarSet1.Cues = null;
		}
		#endregion
		#endregion

		/// <summary>
		/// Setting Checked here fires the CheckedChanged handlers, which write back the same config
		/// only for the checked button.
		/// </summary>
		private void CheckFlexbarConfigGroup()
		{
			FlexbarSet.FlexbarConfigFlags config = FlexbarConfig;
			radioButtonFlexbarConfigDrawer.Checked = (config == FlexbarSet.FlexbarConfigFlags.Drawer);
			radioButtonFlexbarConfigCath.Checked = (config == FlexbarSet.FlexbarConfigFlags.Cath);
		}

		/// <summary>
		/// The setter syncs the LED radio button only for On and Off; for Cycle the next
		/// CheckEnunciators call drives it.
		/// </summary>
		private EnunciatorMode FrontLEDMode 
		{
			get 
			{
				return LEDMode;
			}

			set 
			{
				LEDMode = value;
				if (LEDMode == EnunciatorMode.On)
					radioButtonLED.Checked = true;
				else if (LEDMode == EnunciatorMode.Off)
					radioButtonLED.Checked = false;
			}
		}
		#region Event Handlers
		/// <summary>
		/// Beeps on a door board or when unlocked and alarms otherwise; either way it reports "BP"
		/// with the button id as a byte.
		/// </summary>
		private void flexbarSet1_ButtonPressed(object sender, TordaNia.Flexbar.ButtonPressedEventArgs args)
		{
			if (IsTypeOfDoorBoard || this.unlocked)
			{
				this.audibleEnunciatorControl1.Beep();
			}
			else
			{
				this.audibleEnunciatorControl1.Alarm();
			}
			base.Connector.SendLowSpeedException(this.DeviceID, "BP", new object[] { (byte)args.ID });
		}
		#endregion Event Handlers

		#endregion Device Specific Command Handlers

		#region DCH - Device Specific Command Handlers
		/// <summary>
		/// CheckEnunciators runs after the reply so that the timer starts if the flexbar LEDs now
		/// flash.
		/// </summary>
		public void DCHLEDSet(byte[] commandMessage)
		{
			int LEDNumber = commandMessage[2] & (byte)LEDSetCommand.LEDNumberMask;

			flexbarSet1.SetLED(LEDNumber);
			Connector.SendCommandReply(ErrorCode.Success,null);
			CheckEnunciators();
		}

		/// <summary>
		/// Copies the 16 bytes after the header, so a message shorter than 18 bytes makes
		/// Array.Copy throw before any reply.
		/// </summary>
		public void DCHLEDControl(byte[] commandMessage)
		{
			byte[] LEDMask = new byte[16];
			Array.Copy(commandMessage, 2, LEDMask, 0,16);

			flexbarSet1.SetLEDControl(LEDMask);
			Connector.SendCommandReply(ErrorCode.Success,null);
			CheckEnunciators();
		}

		/// <summary>
		/// Later checks override earlier ones: for the beeper, pulse beats on, which beats single;
		/// for the LED, flash beats on. For example, 0x05 sets Once and then Cycle, but the
		/// single-pulse bit has already switched the beeper on.
		/// </summary>
		public void DCHSystemEnunciators(byte[] commandMessage)
		{
			byte enunciatorData = commandMessage[2];

			beeperMode = EnunciatorMode.Off;
			if ((enunciatorData & (byte)SystemEnunciatorsCommand.BeeperPulseSingle) != 0)
			{
				beeperMode = EnunciatorMode.Once;
				audibleEnunciatorControl1.On = true;
			}

			if ((enunciatorData & (byte)SystemEnunciatorsCommand.BeeperRemote) == 0)
			{
				beeperLocal = true;
			}
			else
			{
				beeperLocal = false;
			}

			if ((enunciatorData & (byte)SystemEnunciatorsCommand.BeeperOn) == (byte)SystemEnunciatorsCommand.BeeperOn)
			{
				beeperMode = EnunciatorMode.On;
			}

			if ((enunciatorData & (byte)SystemEnunciatorsCommand.BeeperPulse) == (byte)SystemEnunciatorsCommand.BeeperPulse)
			{
				beeperMode = EnunciatorMode.Cycle;
			}

			LEDMode = EnunciatorMode.Off;
			if ((enunciatorData & (byte)SystemEnunciatorsCommand.LEDRemote) == 0)
			{
				LEDLocal = true;
			}
			else
			{
				LEDLocal = false;
			}

			if ((enunciatorData & (byte)SystemEnunciatorsCommand.LEDOn) == (byte)SystemEnunciatorsCommand.LEDOn)
			{
				LEDMode = EnunciatorMode.On;
			}

			if ((enunciatorData & (byte)SystemEnunciatorsCommand.LEDFlash) == (byte)SystemEnunciatorsCommand.LEDFlash)
			{
				LEDMode = EnunciatorMode.Cycle;
			}

			CheckEnunciators();

			Connector.SendCommandReply(ErrorCode.Success, null);
		}

		/// <summary>
		/// Re-invokes itself on the UI thread when called from another thread. In Cycle mode the
		/// LED is lit for cycleTimer below 1000 and the beeper sounds from 1000 on, so they
		/// alternate.
		/// </summary>
		protected void CheckEnunciators()
		{
			if (InvokeRequired)
				Invoke(new voidVoidDelegate(CheckEnunciators));
			else
			{
				if (LEDMode == EnunciatorMode.Off)
					radioButtonLED.Checked = false;
				else if (LEDMode == EnunciatorMode.Cycle)
				{
					if (cycleTimer < onPhaseDuration)
						radioButtonLED.Checked = true;
					else
						radioButtonLED.Checked = false;
				}
				else
					radioButtonLED.Checked = true;

				if (beeperMode == EnunciatorMode.Off)
				{
					audibleEnunciatorControl1.On = false;
				}
				else if (beeperMode == EnunciatorMode.Cycle)
				{
					if (cycleTimer < onPhaseDuration)
						audibleEnunciatorControl1.On = false;
					else
						audibleEnunciatorControl1.On = true;
				}
				else if (beeperMode == EnunciatorMode.Once)
				{
					// Once the single beep reaches 1000 ms, it switches off, drops to Off and
					// rewinds its counter, so the next Once starts from zero.
					if (beepOnceTimer < beepOnceDuration)
						audibleEnunciatorControl1.On = true;
					else
					{
						audibleEnunciatorControl1.On = false;
						beeperMode = EnunciatorMode.Off;
						beepOnceTimer = 0;
					}
				}
				else
					audibleEnunciatorControl1.On = true;

				if (flexbarSet1.AnyIsFlashing)
					flexbarSet1.LEDsTick();

				// The timer runs only while some state depends on time; steady On or Off needs no
				// ticks.
				if ((LEDMode == EnunciatorMode.Cycle)
					|| (beeperMode == EnunciatorMode.Cycle)
					|| (beeperMode == EnunciatorMode.Once)
					|| flexbarSet1.AnyIsFlashing)
					enunciatorsTimer.Enabled = true;
				else
					enunciatorsTimer.Enabled = false;
			}
		}
		/// <summary>
		/// Trace of a single beep: beepOnceTimer goes 250, 500, 750, 1000, and at 1000
		/// CheckEnunciators ends the beep. cycleTimer is rewound only after the check, so a check
		/// sees 2000 as the last off-phase value.
		/// </summary>
		private void enunciatorsTimerTick(object sender, EventArgs e)
		{
			cycleTimer += enunciatorsTimer.Interval;
			if (beeperMode == EnunciatorMode.Once)
			{
				beepOnceTimer += enunciatorsTimer.Interval;
				if (beepOnceTimer > beepOnceDuration)
					beepOnceTimer = 0;
			}

			CheckEnunciators();

			if (cycleTimer == fullCycle)
				cycleTimer = 0;
		}

		protected enum EnunciatorMode
		{
			Off,
			On,
			Cycle,
			Once
		}

		private enum Usage
		{
			Left,
			Right,
		}

		/// <summary>
		/// Read from and written to the radio buttons; Right is any state where Left is unchecked.
		/// </summary>
		private Usage Orientation
		{
			get
			{
				if (radioButtonLeft.Checked)
					return Usage.Left;
				else
					return Usage.Right;
			}

			set
			{
				if (value == Usage.Left)
					radioButtonLeft.Checked = true;
				else
					radioButtonRight.Checked = true;
			}
		}

		/// <summary>
		/// Builds five bytes: 'V', 'N', 0xFF, a type byte, and a status byte. The type byte holds
		/// the low seven bits of DeviceType, with the top bit set for Left, so type 130 facing
		/// Right gives 0x02 and type 128 gives 0x80 or 0x00. The status byte always has LocalPower,
		/// plus the flexbar config and DoorOpen while the door is open.
		/// </summary>
		private byte[] GetVNStatus()
		{
			ArrayList bytes = new ArrayList(5);
			bytes.AddRange(Encoding.ASCII.GetBytes("VN"));
			bytes.Add(GenAck);
			bytes.Add((byte)((DeviceType & 0x7f) |
				((Orientation == Usage.Left) ? 0x80 : 0)));	
			VNStatus status = VNStatus.LocalPower;

			//FlexbarConfig is of same value as VNStatus
			status = (VNStatus)((byte)status | (byte)FlexbarConfig);

			if (this.open)
				status |= VNStatus.DoorOpen;

			bytes.Add((byte)status);
			return (byte[])bytes.ToArray(typeof(byte));
		}

		public override void DCHGetVersionInfo(byte[] commandMessage)
		{
			Connector.SendCommandReply(ErrorCode.Success, new object[1]{GetVNStatus()});
		}

		/// <summary>
		/// Example: 0x03 disables button 3; the reply carries GenAck.
		/// </summary>
		public void DCHButtonControl(byte[] commandMessage)
		{
			byte buttonControl = commandMessage[2];

			byte index = (byte)(buttonControl & (byte)ButtonControlValue.NumberMask);
			bool enabled = ((buttonControl & (byte)ButtonControlValue.ButtonEnabled) != 0);

			flexbarSet1.EnableButton(index, enabled);
			Connector.SendCommandReply(ErrorCode.Success,new object[1]{GenAck});
		}
		#region Latch Enable
		/// <summary>
		/// The reply goes out before the new state is applied. Unlocking may force the door open
		/// when PopLatch is set, and the front LED follows the latch only while LEDLocal holds.
		/// </summary>
		public virtual void DCHLatchEnable(byte[] commandMessage)
		{
			Connector.SendCommandReply(ErrorCode.Success,new object[1]{GenAck});
			byte latchAndLamps = commandMessage[2];

			if ((latchAndLamps & (byte)LEValue.LatchEnable) != 0)
			{
				SetUnlocked(true);

				if (this.PopLatch)
					this.ForceOpen();

				if (LEDLocal)
					FrontLEDMode = EnunciatorMode.On;
			}
			else
			{
				SetUnlocked(false);

				if (LEDLocal)
					FrontLEDMode = EnunciatorMode.Off;
			}

			// Bits 5–6 choose the flexbar LED mode: 0xA0 unlocks and gives 0x20, flashing, while
			// 0x80 gives 0x00 and leaves the LEDs unchanged.
			switch((LEValue)(latchAndLamps & (byte)LEValue.LEDMask))
			{
				case LEValue.LEDFlashing:
					flexbarSet1.SetLEDs(FlexbarSet.LEDMode.Flash);
					break;
				case LEValue.LEDSolid:
					flexbarSet1.SetLEDs(FlexbarSet.LEDMode.On);
					break;
				case LEValue.LEDOff:
					flexbarSet1.SetLEDs(FlexbarSet.LEDMode.Off);
					break;
				case LEValue.LEDNoChange:
				default:
					break;
			}
			CheckEnunciators();

			OnStatusChange();
		}
		#endregion Latch Enable

		#region LA State Change Notification
		/// <summary>
		/// Reports every open/closed change unprompted, with the change flag set.
		/// </summary>
		protected override void OnOpenClosedChanged()
		{
			Connector.SendLowSpeedException(DeviceID,"LA", new object[1]{GetLAStatus(true)});
		}

		/// <summary>
		/// Builds four bytes: the status byte and three zeros. When unlocked, SolenoidActive
		/// follows the door being open on a change report, but the door being closed on a poll.
		/// Unlocked, polled and closed gives 0x03; unlocked, changed and open gives 0x07.
		/// </summary>
		private byte[] GetLAStatus(bool openClosedStatusChanged)
		{
			ArrayList bytes = new ArrayList(6);

			LAStatus laStatus = LAStatus.None;

			if (unlocked)
			{
				laStatus |= LAStatus.SolenoidEnabled;

				if (openClosedStatusChanged)
				{
					if (open)
						laStatus |= LAStatus.SolenoidActive;
				}
				else
				{
					if (!open)
						laStatus |= LAStatus.SolenoidActive;
				}
			}

			if (open) //if door is open,
			{
				laStatus |= LAStatus.DoorOpen;
			}

			bytes.Add((byte)laStatus);
			bytes.Add((byte)0);
			bytes.Add((byte)0);
			bytes.Add((byte)0);
			
			return (byte[])bytes.ToArray(typeof(byte));
		}

		/// <summary>
		/// Replies with the ASCII "LA" bytes followed by the polled status.
		/// </summary>
		public virtual void DCHLatchActive(byte[] commandMessage)
		{
			Connector.SendCommandReply(ErrorCode.Success,new object[2]{Encoding.ASCII.GetBytes("LA"), GetLAStatus(false)});
		}
		#endregion LA State Change Notification

		#endregion

		#region Disposal

		/// <summary>
		/// The enunciator timer is not added to the components container, so it is disposed
		/// separately here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
				components.Dispose();
			if (disposing)
				enunciatorsTimer.Dispose();

			base.Dispose(disposing);
		}
		#endregion Disposal

		#region Windows Form Designer generated code
		/// <summary>
		/// Also wires the base class's open/closed button MouseUp and the flexbar ButtonPressed and
		/// config-changed events to handlers in this class.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.radioButtonLED = new System.Windows.Forms.RadioButton();
			this.groupBoxOrientation = new System.Windows.Forms.GroupBox();
			this.radioButtonRight = new System.Windows.Forms.RadioButton();
			this.radioButtonLeft = new System.Windows.Forms.RadioButton();
			this.flexbarSet1 = new TordaNia.FlexbarSet();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.audibleEnunciatorControl1 = new AudibleEnunciatorControl();
			this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemSendCoupledDoorSignal = new System.Windows.Forms.ToolStripMenuItem();
			this.groupBoxFlexbarConfig = new System.Windows.Forms.GroupBox();
			this.radioButtonFlexbarConfigCath = new System.Windows.Forms.RadioButton();
			this.radioButtonFlexbarConfigDrawer = new System.Windows.Forms.RadioButton();
			this.checkBoxPopLatch = new System.Windows.Forms.CheckBox();
			this.groupBoxOrientation.SuspendLayout();
			this.contextMenuStrip1.SuspendLayout();
			this.groupBoxFlexbarConfig.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOpenClosed
			// 
			this.toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, "Click to Open");
			this.buttonOpenClosed.MouseUp += new System.Windows.Forms.MouseEventHandler(this.buttonOpenClosed_MouseUp);
			// 
			// radioButtonLED
			// 
			this.radioButtonLED.AutoCheck = false;
			this.radioButtonLED.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButtonLED.Location = new System.Drawing.Point(200, 80);
			this.radioButtonLED.Name = "radioButtonLED";
			this.radioButtonLED.Size = new System.Drawing.Size(55, 24);
			this.radioButtonLED.TabIndex = 42;
			this.radioButtonLED.Text = "LED";
			// 
			// groupBoxOrientation
			// 
			this.groupBoxOrientation.Controls.Add(this.radioButtonRight);
			this.groupBoxOrientation.Controls.Add(this.radioButtonLeft);
			this.groupBoxOrientation.Location = new System.Drawing.Point(309, 59);
			this.groupBoxOrientation.Name = "groupBoxOrientation";
			this.groupBoxOrientation.Size = new System.Drawing.Size(145, 45);
			this.groupBoxOrientation.TabIndex = 43;
			this.groupBoxOrientation.TabStop = false;
			this.groupBoxOrientation.Text = "Orientation";
			// 
			// radioButtonRight
			// 
			this.radioButtonRight.Location = new System.Drawing.Point(78, 16);
			this.radioButtonRight.Name = "radioButtonRight";
			this.radioButtonRight.Size = new System.Drawing.Size(61, 24);
			this.radioButtonRight.TabIndex = 1;
			this.radioButtonRight.Text = "Right";
			// 
			// radioButtonLeft
			// 
			this.radioButtonLeft.Checked = true;
			this.radioButtonLeft.Location = new System.Drawing.Point(9, 16);
			this.radioButtonLeft.Name = "radioButtonLeft";
			this.radioButtonLeft.Size = new System.Drawing.Size(48, 24);
			this.radioButtonLeft.TabIndex = 0;
			this.radioButtonLeft.TabStop = true;
			this.radioButtonLeft.Text = "Left";
			// 
			// flexbarSet1
			// 
			this.flexbarSet1.Cues = null;
			this.flexbarSet1.Flexbar1Enabled = false;
			this.flexbarSet1.Flexbar2Enabled = false;
			this.flexbarSet1.Flexbar3Enabled = false;
			this.flexbarSet1.Flexbar4Enabled = false;
			this.flexbarSet1.FlexbarConfig = TordaNia.FlexbarSet.FlexbarConfigFlags.None;
			this.flexbarSet1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.flexbarSet1.Location = new System.Drawing.Point(8, 110);
			this.flexbarSet1.Name = "flexbarSet1";
			this.flexbarSet1.Size = new System.Drawing.Size(659, 241);
			this.flexbarSet1.TabIndex = 44;
			this.flexbarSet1.ButtonPressed += new Flexbar.ButtonPressedEventHandler(this.flexbarSet1_ButtonPressed);
			this.flexbarSet1.FlexbarConfigChangedEvent += new FlexbarSet.FlexbarConfigChangedEventHandler(this.flexbarSet1_FlexbarConfigChangedEvent);
			// 
			// toolTip1
			// 
			this.toolTip1.AutoPopDelay = 5000;
			this.toolTip1.InitialDelay = 500;
			this.toolTip1.ReshowDelay = 0;
			this.toolTip1.ShowAlways = true;
			// 
			// audibleEnunciatorControl1
			// 
			this.audibleEnunciatorControl1.Enabled = false;
			this.audibleEnunciatorControl1.Location = new System.Drawing.Point(271, 87);
			this.audibleEnunciatorControl1.Name = "audibleEnunciatorControl1";
			this.audibleEnunciatorControl1.On = false;
			this.audibleEnunciatorControl1.Size = new System.Drawing.Size(16, 16);
			this.audibleEnunciatorControl1.TabIndex = 45;
			// 
			// contextMenuStrip1
			// 
			this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSendCoupledDoorSignal});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(217, 26);
			// 
			// toolStripMenuItemSendCoupledDoorSignal
			// 
			this.toolStripMenuItemSendCoupledDoorSignal.Name = "toolStripMenuItemSendCoupledDoorSignal";
			this.toolStripMenuItemSendCoupledDoorSignal.Size = new System.Drawing.Size(216, 22);
			this.toolStripMenuItemSendCoupledDoorSignal.Text = "Send \"Coupled Door\" Signal";
			this.toolStripMenuItemSendCoupledDoorSignal.Click += new System.EventHandler(this.toolStripMenuItemSendCoupledDoorSignal_Click);
			// 
			// groupBoxFlexbarConfig
			// 
			this.groupBoxFlexbarConfig.Controls.Add(this.radioButtonFlexbarConfigCath);
			this.groupBoxFlexbarConfig.Controls.Add(this.radioButtonFlexbarConfigDrawer);
			this.groupBoxFlexbarConfig.Location = new System.Drawing.Point(460, 59);
			this.groupBoxFlexbarConfig.Name = "groupBoxFlexbarConfig";
			this.groupBoxFlexbarConfig.Size = new System.Drawing.Size(174, 45);
			this.groupBoxFlexbarConfig.TabIndex = 46;
			this.groupBoxFlexbarConfig.TabStop = false;
			this.groupBoxFlexbarConfig.Text = "Flexbar Configuration";
			this.groupBoxFlexbarConfig.Visible = false;
			// 
			// radioButtonFlexbarConfigCath
			// 
			this.radioButtonFlexbarConfigCath.AutoSize = true;
			this.radioButtonFlexbarConfigCath.Location = new System.Drawing.Point(82, 18);
			this.radioButtonFlexbarConfigCath.Name = "radioButtonFlexbarConfigCath";
			this.radioButtonFlexbarConfigCath.Size = new System.Drawing.Size(83, 20);
			this.radioButtonFlexbarConfigCath.TabIndex = 1;
			this.radioButtonFlexbarConfigCath.Text = "Cath-rack";
			this.radioButtonFlexbarConfigCath.UseVisualStyleBackColor = true;
			this.radioButtonFlexbarConfigCath.CheckedChanged += new System.EventHandler(this.radioButtonFlexbarConfigCath_CheckedChanged);
			// 
			// radioButtonFlexbarConfigDrawer
			// 
			this.radioButtonFlexbarConfigDrawer.AutoSize = true;
			this.radioButtonFlexbarConfigDrawer.Location = new System.Drawing.Point(7, 17);
			this.radioButtonFlexbarConfigDrawer.Name = "radioButtonFlexbarConfigDrawer";
			this.radioButtonFlexbarConfigDrawer.Size = new System.Drawing.Size(69, 20);
			this.radioButtonFlexbarConfigDrawer.TabIndex = 0;
			this.radioButtonFlexbarConfigDrawer.Text = "Drawer";
			this.radioButtonFlexbarConfigDrawer.UseVisualStyleBackColor = true;
			this.radioButtonFlexbarConfigDrawer.CheckedChanged += new System.EventHandler(this.radioButtonFlexbarConfigDrawer_CheckedChanged);
			// 
			// checkBoxPopLatch
			// 
			this.checkBoxPopLatch.AutoSize = true;
			this.checkBoxPopLatch.Location = new System.Drawing.Point(8, 360);
			this.checkBoxPopLatch.Name = "checkBoxPopLatch";
			this.checkBoxPopLatch.Size = new System.Drawing.Size(87, 20);
			this.checkBoxPopLatch.TabIndex = 47;
			this.checkBoxPopLatch.Text = "Pop Latch";
			this.checkBoxPopLatch.UseVisualStyleBackColor = true;
			this.checkBoxPopLatch.Visible = false;
			// 
			// PushToTakeLockDevice
			// 
			this.Controls.Add(this.flexbarSet1);
			this.Controls.Add(this.checkBoxPopLatch);
			this.Controls.Add(this.groupBoxFlexbarConfig);
			this.Controls.Add(this.radioButtonLED);
			this.Controls.Add(this.audibleEnunciatorControl1);
			this.Controls.Add(this.groupBoxOrientation);
			this.Name = "PushToTakeLockDevice";
			this.Size = new System.Drawing.Size(686, 433);
			this.Controls.SetChildIndex(this.groupBoxOrientation, 0);
			this.Controls.SetChildIndex(this.audibleEnunciatorControl1, 0);
			this.Controls.SetChildIndex(this.radioButtonLED, 0);
			this.Controls.SetChildIndex(this.groupBoxFlexbarConfig, 0);
			this.Controls.SetChildIndex(this.checkBoxPopLatch, 0);
			this.Controls.SetChildIndex(this.flexbarSet1, 0);
			this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
			this.groupBoxOrientation.ResumeLayout(false);
			this.contextMenuStrip1.ResumeLayout(false);
			this.groupBoxFlexbarConfig.ResumeLayout(false);
			this.groupBoxFlexbarConfig.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion Windows Form Designer generated code

		/// <summary>
		/// Sends the polled form of the LA status as an unprompted exception.
		/// </summary>
		private void toolStripMenuItemSendCoupledDoorSignal_Click(object sender, EventArgs e)
		{
			Connector.SendLowSpeedException(DeviceID, "LA", new object[1] { GetLAStatus(false) });
		}

		/// <summary>
		/// The menu appears only on a right-click while the device is both unlocked and open.
		/// </summary>
		private void buttonOpenClosed_MouseUp(object sender, MouseEventArgs e)
		{
			if (unlocked && open && e.Button == MouseButtons.Right)
				contextMenuStrip1.Show(buttonOpenClosed.PointToScreen(e.Location));
		}

		/// <summary>
		/// Acts only for the button becoming checked, so the event from the button being unchecked
		/// does not change the config.
		/// </summary>
		private void radioButtonFlexbarConfigDrawer_CheckedChanged(object sender, EventArgs e)
		{
			if (radioButtonFlexbarConfigDrawer.Checked)
				FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Drawer;
		}

		private void radioButtonFlexbarConfigCath_CheckedChanged(object sender, EventArgs e)
		{
			if (radioButtonFlexbarConfigCath.Checked)
				FlexbarConfig = FlexbarSet.FlexbarConfigFlags.Cath;			
		}

		/// <summary>
		/// Keeps the radio buttons in step however the config was changed, whether from the
		/// constructor, the property or the flexbar set.
		/// </summary>
		private void flexbarSet1_FlexbarConfigChangedEvent(object sender, FlexbarSet.FlexbarConfigChangedEventArgs args)
		{
			CheckFlexbarConfigGroup();
		}

	}
}
