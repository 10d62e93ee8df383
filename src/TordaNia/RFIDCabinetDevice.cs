/*
 * Simulates an RFID cabinet device as a Windows Forms control that answers host commands and
 * reports its state. Each instance holds the tags currently inside it (currentTagIDs) and the list
 * the host last saw (lastScanList). A scan is driven by scanTimer and reconciles the two lists one
 * entry per tick, sending start, add/remove and stop exceptions through Connector. The DCH methods
 * check or change lock, LED and scan state and reply with the three status bytes built by
 * GetStatus. Static members keep a global tag ID set, the set of live cabinet devices and optional
 * tag cues; the first two are emptied when the device set closes.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Data.SqlClient;
using System.Data;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Text;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Microsoft.VisualBasic;
using Wintellect.PowerCollections;



namespace TordaNia
{
	/// <summary>
	/// Base class for RFID Cabinet and Security Gate.
	/// </summary>
	[Serializable]
	[Device(DeviceDomainFlags.Supply,(UInt16)Device.DCH.RFIDCabinet,"RFID Cabinet",DeviceBusType.PyxiBus),DeviceSetPersistStatic]
    public class RFIDCabinetDevice : LockDevice
	{
		/// <summary>
		/// Both values are milliseconds used as scanTimer.Interval: the first tick of a scan waits
		/// scanStartDelay, and every later tick waits scanItemInterval. It is serialized with the
		/// device by GetObjectData.
		/// </summary>
		[Serializable]
		public class ScanTiming
		{
			public int scanStartDelay;
			public int scanItemInterval;

			public ScanTiming(int scanStartDelay,int scanItemInterval)
			{
				this.scanStartDelay = scanStartDelay;
				this.scanItemInterval = scanItemInterval;
			}
		}

		#region Definitions

		/// <summary>
		/// Sent as one byte of the DCHReadSystemInfo reply; the tag sets here are not limited to
		/// this count.
		/// </summary>
		public const int MaxRFIDItems = 128;

		/// <summary>
		/// Set in the static constructor to 2^60 − 1, and used as the top of the search range in
		/// NextAvailableTagID.
		/// </summary>
		public static readonly UInt64 MaxRFIDValue;

		[Flags]
		private enum ControlMode : byte
		{
			None = 0x00, 
			EnableAsyncOnStatsChanged = 0x01
		}

		/// <summary>
		/// Compared against byte 3 of the DCHControl command.
		/// </summary>
		private enum ControlScan : byte
		{
			None = 0x00,
			StopScan = 0x01
		}

		/// <summary>
		/// Bits of byte 2 of the DCHRequestTagCheck command: ClearTagListChanged resets
		/// scanListChanged before the scan, and AsyncMode decides whether per-tag add/remove
		/// exceptions are sent during it.
		/// </summary>
		[Flags]
		private enum TagCheckMode : byte
		{
			ClearTagListChanged = 0x01,
			AsyncMode = 0x02
		}

		/// <summary>
		/// First data byte of the TagScanStartStop exception; the three cancel codes share their
		/// values with CancelType, so ScanCancel can cast a CancelType straight to this byte.
		/// </summary>
		private enum RequestTagCheckStatus : byte
		{
			TagScanStarted = 0x00,
			TagScanCompleted = 0x01,
			TagScanCanceledHost = 0x02,
			TagScanCanceledInterlock = 0x03,
			TagScanAborted = 0x04
		}

		public enum ReturnTagFirstNext : int
		{
			Next = 0x00,
			First = 0x01
		}

		/// <summary>
		/// Values 2 to 4 equal the matching RequestTagCheckStatus codes and are sent as the status
		/// byte of a cancel exception.
		/// </summary>
		private enum CancelType : byte
		{
			Host = 0x02,
			Interlock = 0x03,
			Aborted = 0x04
		}

		/// <summary>
		/// Second data byte of a cancel exception; None is sent for host and interlock cancels.
		/// </summary>
		private enum AbortReason : byte
		{
			None = 0x00,
			ExcessiveNoise = 0x01,
			No12VoltPower = 0x02,
			No5VoltPower = 0x03,
			NoAntenna = 0x04,
			PersistentFailures = 0x05,
			BrokenTagLock = 0x06
		}

		private enum TagAddRemoveType : int
		{
			Remove = 0x00,
			Add = 0x01
		}

		/// <summary>
		/// Third byte of GetStatus, built by GetScanStatus.
		/// </summary>
		[Flags]
		private enum ScanStatus : byte
		{
			None = 0x00,
			Scanning = 0x01,
			TagListChanged = 0x02,
			LastScanCanceled = 0x04,
			ScanRequired = 0x08
		}

		/// <summary>
		/// First byte of GetStatus, built from the power and antenna check boxes.
		/// </summary>
		[Flags]
		private enum SystemStatus : byte
		{
			None = 0x00,
			TwelveVoltPowerLost = 0x01,
			AntennaDisconnected = 0x02,
			FiveVoltPowerLost = 0X04
		}

		/// <summary>
		/// Second byte of GetStatus, built by GetDoorStatus.
		/// </summary>
		[Flags]
		private enum DoorStatus : byte
		{
			None = 0x00,
			Open = 0x40,
			Unlatched = 0x80,
			LockOnOpen = 0x20,
			UnlockedByCommand = 0x10,
			LEDLocal = 0x04,
			LEDOn = 0x01,
			LEDFlashing = 0x02,
			SolenoidEngergized = 0x08
		}

		private enum EnunciatorMode : int
		{
			Off = 0, 
			On = 1, 
			Cycle = 2,
			Once = 3
		}

		/// <summary>
		/// Only PastEndOfList is set here, by DCHReturnTag when the cursor has run past the list.
		/// </summary>
		[Flags]
		private enum ReturnTagInfo : byte
		{
			None = 0x00,
			PastEndOfList = 0x40,
			CheckSumError4 = 0x08,
			CheckSumError3 = 0x04,
			CheckSumError2 = 0x02,
			CheckSumError1 = 0x01
		}

		[Flags]
		private enum TagDeltaStatus : byte
		{
			None = 0x00,
			TagAdded = 0x80,
			CheckSumError4 = 0x08,
			CheckSumError3 = 0x04,
			CheckSumError2 = 0x02,
			CheckSumError1 = 0x01
		}
		
		private enum TagDeltaType : int
		{
			Remove = 0x00,
			Add = 0x01
		}

		/// <summary>
		/// The low three bits (LEDBitMask) hold one LED setting, not independent flags: LEDOff
		/// (0x03) contains both the LEDOn and LEDCycle bits, so SetLEDMode tests it first with an
		/// equality on the masked value.
		/// </summary>
		[Flags]
		private enum SEOperatingMode : byte
		{
			None = 0x00,
			LEDOn = 0x01,
			LEDCycle = 0x02,
			LEDOff = 0x03,
			LEDLocal = 0x04,
			LEDBitMask = 0x07,
			LockDoorOnOpen = 0x40
		}

		#endregion

        /// <summary>
        /// Used by CheckEnunciators to re-run itself on the control's UI thread.
        /// </summary>
        private delegate void voidVoidDelegate();

		#region Global Storage

		/// <summary>
		/// Subscribed in the static constructor; it empties the global tag set and device set so
		/// the next device set starts without them. tagCues is left as it is.
		/// </summary>
		private static void DeviceSetClosed()
		{
			allTagIDs.Clear();
			allRFIDCabinetDevices.Clear();
		}

		/// <summary>
		/// Every tag ID known across all cabinets; as an ordered set it holds each ID once, in
		/// sorted order.
		/// </summary>
		private static OrderedSet<ulong> allTagIDs = new OrderedSet<ulong>();
		/// <summary>
		/// Each instance adds itself in CommonInit and removes itself in OnDelete; IsTagLoaded
		/// searches this set.
		/// </summary>
		private static Set<RFIDCabinetDevice> allRFIDCabinetDevices = new Set<RFIDCabinetDevice>();

		/// <summary>
		/// Stays null until assigned through TagCues; GetTagCue treats a null dictionary or a
		/// missing key as "Not Loaded".
		/// </summary>
		private static Dictionary<ulong, string> tagCues = null;

		static RFIDCabinetDevice()
		{
			// 2^60 is exact as a double, so the result is 1152921504606846975.
			MaxRFIDValue = (ulong)Math.Pow(2, 60) - 1;

			DeviceSet.DeviceSetClosedEvent += new DeviceSet.deviceSetClosedHandler(DeviceSetClosed);
		}

		public static Dictionary<ulong, string> TagCues
		{
			get { return tagCues; }
			set { tagCues = value; }
		}

		/// <summary>
		/// Appends the tag's cue as a new subitem of the list view row; the only case skipped is a
		/// key whose stored cue is null.
		/// </summary>
		public static void AddTagCue(ulong tagID, ListViewItem lvi)
		{
			string tagCue = GetTagCue(tagID);
			if (tagCue != null)
				lvi.SubItems.Add(tagCue);
		}

		private static string GetTagCue(ulong tagID)
		{
			string tagCue = "Not Loaded";
			if (TagCues != null && TagCues.ContainsKey(tagID))
				tagCue = TagCues[tagID];
			return tagCue;
		}

        /// <summary>
        /// Unlike TagExists, which checks the global list, this asks whether any live cabinet
        /// currently holds the tag.
        /// </summary>
        public static bool IsTagLoaded(ulong id)
        {
            foreach (RFIDCabinetDevice device in allRFIDCabinetDevices)
            {
                if (device.HasTagLoaded(id))
                    return true;
            }
            return false;
        }

		/// <summary>
		/// The setter swaps the whole set reference, so code still holding the old set does not see
		/// later additions.
		/// </summary>
		[DeviceSetPersistStatic]
		public static OrderedSet<ulong> GlobalTagIDList
		{
			get { return allTagIDs; }
			set { allTagIDs = value; }
		}

		public static bool TagExists(ulong tagID)
		{
			return allTagIDs.Contains(tagID);
		}

		public static void AddToGlobalTagList(OrderedSet<ulong> tagIDList)
		{
			allTagIDs.AddMany(tagIDList);
		}

		public static void RemoveFromGlobalTagList(OrderedSet<ulong> tagIDList)
		{
			allTagIDs.RemoveMany(tagIDList);
		}

		public static void AddToGlobalTagList(ulong tagID)
		{
			allTagIDs.Add(tagID);
		}

		/// <summary>
		/// Walks upward from startID to MaxRFIDValue and returns the first ID not in the global
		/// list, e.g. startID 5 with 5 and 6 taken returns 7. If MaxRFIDValue itself is taken, i is
		/// set to 0 and the loop's increment moves it to 1, so the wrapped pass covers 1 through
		/// startID − 1. When no free ID is found, or startID exceeds MaxRFIDValue, the result is 0.
		/// </summary>
		public static ulong NextAvailableTagID(ulong startID)
		{ 
			ulong ret = 0;

			for(ulong i = startID, n = MaxRFIDValue; i <= n; i ++)
			{
				if(!RFIDCabinetDevice.TagExists(i))
				{
					ret = i;
					break;
				}
				else if(i == MaxRFIDValue)
				{
					i = 0;
					n = startID - 1;
				}
			}

			return ret;
		}

		/// <summary>
		/// The base comes from the global RFID options, e.g. 255 shows as "FF" in hexadecimal mode
		/// and "377" in octal mode.
		/// </summary>
		public static string GetTagIDDisplayString(ulong id)
		{
			string ret = string.Empty;
			if (PyxiSimForm.Options.RFID.tagDisplayFormat == Options.TagDisplayFormat.Hexadecimal)
				ret = Conversion.Hex(id);
			else
				ret = Conversion.Oct(id);
			return ret;
		}

		/// <summary>
		/// Parses with whichever base is selected now, so a string made under the other setting
		/// gives another value: "377" read as hex is 887. Digits that are not valid in the base
		/// make Convert throw.
		/// </summary>
		public static ulong GetTagIDFromDisplayString(string ds)
		{
			ulong ret = 0;
			if (PyxiSimForm.Options.RFID.tagDisplayFormat == Options.TagDisplayFormat.Hexadecimal)
				ret = Convert.ToUInt64(ds, 16);
			else
				ret = Convert.ToUInt64(ds, 8);
			return ret;
		}

		/// <summary>
		/// Measures 2^60, which is one digit wider than MaxRFIDValue in either base (16 hex or 21
		/// octal digits), so the width fits every valid ID.
		/// </summary>
		public static int GetTagIDDisplayWidth(Font font)
		{
			Size s = TextRenderer.MeasureText(RFIDCabinetDevice.GetTagIDDisplayString((ulong)Math.Pow(2, 60)), font);
			return s.Width;
		}

        #endregion

        /// <summary>
        /// Only the tag set and timings are saved, under keys the serialization constructor reads
        /// back; lastScanList and scan flags are not saved, so a restored device starts with an
        /// empty last scan.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("TagIDs", currentTagIDs);
			info.AddValue("ScanTiming", scanTimings);
		}

		#region Device Members

		private OrderedSet<ulong> currentTagIDs = new OrderedSet<ulong>();
		private OrderedSet<ulong> lastScanList = new OrderedSet<ulong>();
		private SEOperatingMode seOpMode = SEOperatingMode.LEDLocal;
		private ScanTiming scanTimings = new ScanTiming(defaultScanStartDelay, defaultScanItemInterval);

		#endregion

		#region Controls

		private System.ComponentModel.IContainer components;
		private PictureBox pictureBoxScanning;
		private Button buttonManageRFIDItems;
		private RadioButton radioButtonLED;
		private ToolTip toolTip1;
		private CheckBox checkBox12VoltPowerPresent;
		private CheckBox checkBoxAntenna;
		private CheckBox checkBoxScanRequired;
		private Label label1;
		private CheckBox checkBox5VoltPowerPresent;
		private GroupBox groupBoxSimulateAbort;
		private RadioButton radioButtonAbortPersistentFailures;
		private RadioButton radioButtonAbortExcessiveNoise;
		private CheckBox checkBoxEmergencyAccess;
		private RadioButton radioButtonBrokenTagLock;

		#endregion

		/// <summary>
		/// CommonInit runs first, building controls, timers and the registration; the saved set and
		/// timings then replace the defaults from the field initializers.
		/// </summary>
		public RFIDCabinetDevice(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
			this.CommonInit();

			this.currentTagIDs = (OrderedSet<ulong>)info.GetValue("TagIDs", typeof(OrderedSet<ulong>));
			this.scanTimings = (ScanTiming)info.GetValue("ScanTiming", typeof(ScanTiming));
		}

		public RFIDCabinetDevice()
		{
			this.CommonInit();
		}

		/// <summary>
		/// Constructs a device object of the given id.
		/// </summary>
		/// <param name="DeviceID">Id to be assigned to the device.</param>
		/// <param name="attr">Sets additional Attributes of the device.</param>
		public RFIDCabinetDevice(UInt32 DeviceID, DeviceAttribute attr)
            : base(DeviceID, attr)
		{
			this.CommonInit();
		}

		/// <summary>
		/// InitializeComponent must run before the ScanRequired setter and the tooltip call,
		/// because both use controls it creates. Every constructor registers the device in
		/// allRFIDCabinetDevices and starts it with a scan required.
		/// </summary>
		private void CommonInit()
		{
			this.InitializeComponent();

			this.enunciatorsTimer = new System.Windows.Forms.Timer();
			// The LED blink timer ticks every cycleTick (1000 ms); a full on/off cycle is
			// fullCycle (2000 ms).
			this.enunciatorsTimer.Interval = cycleTick;
			this.enunciatorsTimer.Tick += new EventHandler(this.enunciatorsTimerTick);
			this.scanTimer = new System.Windows.Forms.Timer();
			this.scanTimer.Tick += new EventHandler(this.scanTimerTick);

			this.toolTip1.SetToolTip(this.pictureBoxScanning, "Door is scanning tags");

			allRFIDCabinetDevices.Add(this);
			
			this.ScanRequired = true;
		}

		/// <summary>
		/// Without this removal, IsTagLoaded would still search the deleted device.
		/// </summary>
		public override void OnDelete()
		{
			allRFIDCabinetDevices.Remove(this);
			base.OnDelete();
		}


		/// <summary>
		/// Kept in a check box, so the user can toggle it. It is set at construction and on door
		/// open, and cleared only by ScanComplete.
		/// </summary>
		public bool ScanRequired
		{
			get { return this.checkBoxScanRequired.Checked; }
			set { this.checkBoxScanRequired.Checked = value; }
		}

		/// <summary>
		/// These change only what is physically in the cabinet; the host sees the change through
		/// lastScanList only after the next completed scan, and the global tag list is not touched.
		/// </summary>
		public void AddTagID(ulong tagID)
		{
			this.currentTagIDs.Add(tagID);
		}

		public void AddTagIDs(OrderedSet<ulong> list)
		{
			this.currentTagIDs.AddMany(list);
		}

		public void RemoveTagIDs(OrderedSet<ulong> list)
		{
			this.currentTagIDs.RemoveMany(list);
		}

        public bool HasTagLoaded(ulong id)
        {
            return this.currentTagIDs.Contains(id);
        }

		public ScanTiming ScanTimings
		{
			get { return scanTimings; }
		}

		/// <summary>
		/// Returns the live set, so changes made by a caller change this device's contents.
		/// </summary>
		public OrderedSet<ulong> TagList
		{
			get { return this.currentTagIDs; }
		}

		/// <summary>
		/// currentScanItemIndex is −1 whenever no scan is running.
		/// </summary>
		protected bool IsScanning
		{
			get { return (this.currentScanItemIndex != -1); }
		}

		protected bool NoAntenna
		{
			get { return !this.checkBoxAntenna.Checked; }
		}

		protected bool No12VoltPower
		{
			get { return !this.checkBox12VoltPowerPresent.Checked; }
		}

		protected bool No5VoltPower
		{
			get { return !this.checkBox5VoltPowerPresent.Checked; }
		}

		#region Scan Logic

		/// <summary>
		/// Read cursor for DCHReturnTag; −1 means no First request has been made since the scan
		/// started or the list was read to its end.
		/// </summary>
		private int currentRequestTagIndex = -1;
		/// <summary>
		/// Position in lastScanList during a scan, and also the count of entries confirmed so far,
		/// which DCHReturnTag uses as the list length while a scan runs.
		/// </summary>
		private int currentScanItemIndex = -1;
		private System.Windows.Forms.Timer scanTimer;
		private bool currentScanSendDelta;

		/// <summary>
		/// A second request while a scan runs is ignored. Resetting the read cursor means the host
		/// must send First again after a new scan starts.
		/// </summary>
		private void StartScan(bool sendDeltaMessages)
		{
			if(this.currentScanItemIndex != -1)
				return;

			this.currentScanItemIndex = 0;
			this.scanStartSent = false;
			this.currentRequestTagIndex = -1;
			this.currentScanSendDelta = sendDeltaMessages;
			this.pictureBoxScanning.Visible = true;
			this.scanTimer.Interval = scanTimings.scanStartDelay;
			this.scanTimer.Start();
		}

		/// <summary>
		/// Does nothing when no scan runs, so only one cancel exception is sent per scan.
		/// lastScanCanceled stays set in the scan status until a scan completes, and lastScanList
		/// keeps whatever was reconciled before the cancel.
		/// </summary>
		private void ScanCancel(CancelType type, AbortReason ar)
		{
			if(this.currentScanItemIndex != -1)
			{
				this.lastScanCanceled = true;
				this.StopScanning();
				this.Connector.SendException(this.DeviceID, ExceptionType.TagScanStartStop, (byte)type, (byte)ar, (byte)0);
			}
		}

		/// <summary>
		/// Sends nothing itself; both ScanCancel and ScanComplete use it and then send their own
		/// exception.
		/// </summary>
		private void StopScanning()
		{
			this.scanTimer.Stop();
			this.pictureBoxScanning.Visible = false;
			this.currentScanItemIndex = -1;
		}

		private void ScanComplete()
		{
			StopScanning();
			this.ScanRequired = this.lastScanCanceled = false;
			// scanListChanged is sent as 0 or 1, telling the host whether any entry was added or
			// removed since it was last cleared.
			this.Connector.SendException(this.DeviceID, ExceptionType.TagScanStartStop, (byte)RequestTagCheckStatus.TagScanCompleted, Convert.ToByte(this.scanListChanged), (byte)0);
		}

		private void SendTagAddRemoveException(bool added, ulong id)
		{
			ExceptionType et = added ? ExceptionType.TagAdded : ExceptionType.TagRemoved;

			// The ID is sent as eight bytes, most significant byte first (see GetTagBytes).
			byte[] idBytes = GetTagBytes(id);

            this.Connector.SendException(this.DeviceID, et, idBytes);
		}

		private bool scanListChanged;
		private bool scanStartSent;
		private bool lastScanCanceled = false;
		private const int defaultScanStartDelay = 500;
		private const int defaultScanItemInterval = 50;

		/// <summary>
		/// Handles one step per tick. The timer is stopped on entry and restarted only when work
		/// remains, so ticks never overlap and a stop ends the loop. Example with last {1,2,3} and
		/// current {2,3,4}: tick 1 sends the start message and removes 1; ticks 2 and 3 keep 2 and
		/// 3; tick 4 adds 4; tick 5 finds nothing new and completes.
		/// </summary>
		private void scanTimerTick(object sender, EventArgs e)
		{
			this.scanTimer.Stop();

			if(!this.scanStartSent)
			{
				// The start message goes out only on the first tick, after scanStartDelay; later
				// ticks use scanItemInterval.
				this.scanStartSent = true;
				this.Connector.SendException(this.DeviceID, ExceptionType.TagScanStartStop, (byte)RequestTagCheckStatus.TagScanStarted, Convert.ToByte(this.currentScanSendDelta));
				this.scanTimer.Interval = this.scanTimings.scanItemInterval;
			}

			// A checked abort button is a one-shot: it is cleared here and the scan is canceled
			// with that reason. If several were checked, excessive noise wins over persistent
			// failures, which wins over broken tag lock.
			if(this.radioButtonAbortExcessiveNoise.Checked || this.radioButtonAbortPersistentFailures.Checked || this.radioButtonBrokenTagLock.Checked)
			{
				AbortReason ar = AbortReason.None;

				if(this.radioButtonAbortExcessiveNoise.Checked)
				{
					this.radioButtonAbortExcessiveNoise.Checked = false;
					ar = AbortReason.ExcessiveNoise;
				}
				else if(this.radioButtonAbortPersistentFailures.Checked)
				{
					this.radioButtonAbortPersistentFailures.Checked = false;
					ar = AbortReason.PersistentFailures;
				}
				else
				{
					this.radioButtonBrokenTagLock.Checked = false;
					ar = AbortReason.BrokenTagLock;
				}

				this.ScanCancel(CancelType.Aborted, ar);
			}
			else
			{
				try
				{
					// First phase: entries that left the cabinet are removed without advancing the
					// index, because the next entry shifts into the same position; entries still
					// present advance it.
					ulong currentID = this.lastScanList[this.currentScanItemIndex];

					if(!this.currentTagIDs.Contains(currentID))
					{
						this.scanListChanged = true;
						this.lastScanList.Remove(currentID);
						
						if(this.currentScanSendDelta)
							this.SendTagAddRemoveException(false, currentID);
					}
					else
						this.currentScanItemIndex ++;

					this.scanTimer.Start();
				}
				catch(ArgumentOutOfRangeException)
				{
					// Tags in the cabinet but not yet in the last scan list are added one per
					// tick, lowest ID first since the difference is sorted; the index is advanced
					// so it keeps equal to the list count and the next tick throws again.
					OrderedSet<ulong> foundIDs = this.currentTagIDs.Difference(this.lastScanList);

					if(foundIDs.Count != 0)
					{
						this.scanListChanged = true;
						ulong foundID = foundIDs[0];
						currentScanItemIndex ++;
						this.lastScanList.Add(foundID);

						if(this.currentScanSendDelta)
							this.SendTagAddRemoveException(true, foundID);

						this.scanTimer.Start();
					}
					else
						this.ScanComplete();
				}
			}
		}

		/// <summary>
		/// Refuses with Failure while a scan runs, the door is open, the antenna is disconnected or
		/// either power supply is lost; the reply always carries the status bytes.
		/// ClearTagListChanged is applied before the scan starts.
		/// </summary>
		public void DCHRequestTagCheck(byte[] commandMessage)
		{
			ErrorCode ec = ErrorCode.Success;
			if(this.IsScanning || this.IsOpen() || this.NoAntenna || this.No12VoltPower || this.No5VoltPower)
				ec = ErrorCode.Failure;
			else
			{
				byte mode = commandMessage[2];

				bool async = ((mode & (byte)TagCheckMode.AsyncMode) != 0);
                if ((mode & (byte)TagCheckMode.ClearTagListChanged) != 0)
                    this.scanListChanged = false;

                this.StartScan(async);
			}

			this.Connector.SendCommandReply(ec, this.GetStatus());
		}

		/// <summary>
		/// First resets the cursor to 0; Next without an active cursor fails with no payload. While
		/// scanning, only the confirmed part of lastScanList (indices below currentScanItemIndex)
		/// can be read.
		/// </summary>
		public void DCHReturnTag(byte[] commandMessage)
		{
			if(commandMessage[2] == (byte)ReturnTagFirstNext.First)
				this.currentRequestTagIndex = 0;
			else if(this.currentRequestTagIndex == -1)
			{
				this.Connector.SendCommandReply(ErrorCode.Failure, null);
				return;
			}

			int totalIDs;
			bool scanInProgress = false;
			if(this.currentScanItemIndex != -1)
			{
				scanInProgress = true;
				totalIDs = this.currentScanItemIndex;
			}
			else
				totalIDs = this.lastScanList.Count;

			ulong id = 0;
			bool EOL = false;
			// Past the end the reply carries ID 0 and the PastEndOfList flag. If no scan runs, the
			// changed flag and cursor are also reset, so a further Next fails until First is sent.
			if(this.currentRequestTagIndex >= totalIDs)
			{
				EOL = true;
				if(!scanInProgress)
				{
					this.scanListChanged = false;
					this.currentRequestTagIndex = -1;
				}
			}
			else
				id = this.lastScanList[this.currentRequestTagIndex ++];

            byte[] idBytes = this.GetTagBytes(id);

			ReturnTagInfo info = ReturnTagInfo.None;

			if(EOL)
				info |= ReturnTagInfo.PastEndOfList;

			// Reply order: status bytes, list length, index of the tag returned, info flags, ID
			// bytes. After reading index k the cursor is k + 1, so k is reported; after a reset
			// the cursor is −1 and 0 is reported.
			object[] args = { GetStatus(), (byte)totalIDs, (byte)Math.Max(currentRequestTagIndex - 1, 0), (byte)info, idBytes };
			Connector.SendCommandReply(ErrorCode.Success, args);
		}

        /// <summary>
        /// BitConverter uses the machine's byte order; on a little-endian machine the reverse gives
        /// big-endian, e.g. 0x0102 becomes 00 00 00 00 00 00 01 02.
        /// </summary>
        private byte[] GetTagBytes(ulong id)
        {
            byte[] idBytes = BitConverter.GetBytes(id);
            Array.Reverse(idBytes);
			return idBytes;
        }

		/// <summary>
		/// Only a StopScan value in byte 3 acts; the reply is Success even when no scan was
		/// running.
		/// </summary>
		public void DCHControl(byte[] commandMessage)
		{
			byte mode = commandMessage[2];
			byte scanCtrl = commandMessage[3];

			if(scanCtrl == (byte)ControlScan.StopScan)
				this.ScanCancel(CancelType.Host, AbortReason.None);

			Connector.SendCommandReply(ErrorCode.Success, null);
		}

        #endregion

        public override void DCHGetStatus(byte[] commandMessage)
		{
			object[] args = { GetStatus() };
			Connector.SendCommandReply(ErrorCode.Success, args);
		}

		/// <summary>
		/// Always succeeds. The reply is sent before the lock-on-open check, so the host sees the
		/// unlocked state even if an open door relocks it right after.
		/// </summary>
		public override void DCHUnlockDevice(byte[] commandMessage)
		{
			ErrorCode ec = ErrorCode.Success;
			if (ec == ErrorCode.Success)
				SetUnlocked(true);

			Connector.SendCommandReply(ec, GetStatus());

            if (this.IsOpen() && this.LockOnOpen())
                this.SetLocked();

			this.CheckEnunciators();
			this.OnStatusChange();
		}

		/// <summary>
		/// Calls the base SetUnlocked directly and then applies the same local-LED rule as the
		/// override.
		/// </summary>
		private void SetLocked()
		{
            base.SetUnlocked(false);
            if (this.LEDLocal())
                this.LEDMode = EnunciatorMode.Off;
            CheckEnunciators();
		}

		public override void DCHLockDevice(byte[] commandMessage)
		{
			ErrorCode ec = ErrorCode.Success;
			// When a simulated close failure is configured, the reply carries that error code and
			// a single zero byte, and the lock state is left unchanged.
			if (failureConditions.ShouldFail(DeviceFailureType.Close, out ec))
			{
				this.Connector.SendCommandReply(ec, (byte)0x00);
				return; // don't actually change state
			}

            this.SetLocked();

            Connector.SendCommandReply(ec, GetStatus());
			this.OnStatusChange();
		}

		public void DCHReadSystemInfo(byte[] commandMessage)
		{
			UInt16 fwr = 1;
			// The firmware revision 1 is split into high and low bytes at the front; MaxRFIDItems
			// is sent among the fixed bytes.
			byte[] s = { (byte)(fwr >> 8), (byte)(fwr), 0x08, 0x11, 0x0F, 0xFD, 0xD3, MaxRFIDItems, 0xDA, 0x00 };
            Connector.SendCommandReply(ErrorCode.Success, s);
		}

        private bool LockOnOpen()
        {
            return ((this.seOpMode & SEOperatingMode.LockDoorOnOpen) != 0);
        }

		private bool LEDLocal()
		{
			return ((seOpMode & SEOperatingMode.LEDLocal) != 0);
		}

		/// <summary>
		/// Maps the LED bits to a mode: 0x03 gives Off, 0x02 gives Cycle, any other value (0x00,
		/// 0x01, 0x04) gives On. In local mode the LED then just follows the lock, lit when
		/// unlocked.
		/// </summary>
		private void SetLEDMode()
		{
			EnunciatorMode ledMode = EnunciatorMode.Off;
			SEOperatingMode opMode = this.seOpMode;

			if ((opMode & SEOperatingMode.LEDOff) == SEOperatingMode.LEDOff)
				ledMode = EnunciatorMode.Off;
			else  if ((opMode & SEOperatingMode.LEDCycle) == SEOperatingMode.LEDCycle)
				ledMode = EnunciatorMode.Cycle;
			else  
				ledMode = EnunciatorMode.On;

			this.LEDMode = ledMode;

            if (LEDLocal())
                this.LEDMode = unlocked ? EnunciatorMode.On : EnunciatorMode.Off;
		}

		private SEOperatingMode SEOpMode
		{
			get { return this.seOpMode; }
			// LED bits of zero keep the previous LED setting, and a set LEDLocal bit overrides the
			// other LED bits; non-LED bits always come from value. E.g. stored 0x04 with value
			// 0x40 gives 0x44, value 0x05 gives 0x04, value 0x42 gives 0x42.
			set
			{
				SEOperatingMode ledmode = seOpMode & SEOperatingMode.LEDBitMask;

				if ((value & SEOperatingMode.LEDBitMask) != SEOperatingMode.None)
				{
					if ((value & SEOperatingMode.LEDLocal) == SEOperatingMode.None)
						ledmode = value & SEOperatingMode.LEDBitMask;
					else
						ledmode = SEOperatingMode.LEDLocal;
				}

				seOpMode = (value & ~SEOperatingMode.LEDBitMask) | ledmode;
			}
		}

		/// <summary>
		/// The operating mode must be stored before SetLEDMode reads it, and the LED mode must be
		/// set before CheckEnunciators shows it.
		/// </summary>
		public virtual void DCHSystemEnunciators(byte[] commandMessage)
		{
			this.SEOpMode = (SEOperatingMode)commandMessage[2];

			SetLEDMode();
			this.CheckEnunciators();

			Connector.SendCommandReply(ErrorCode.Success, null);
		}

        /// <summary>
        /// Control updates must happen on the UI thread, so calls from other threads are marshalled
        /// with Invoke. In Cycle mode the LED is lit while cycleTimer is at most cycleTick, i.e.
        /// during the first half of each cycle.
        /// </summary>
        protected void CheckEnunciators()
        {
            if (this.InvokeRequired)
                Invoke(new voidVoidDelegate(CheckEnunciators));
            else
            {
                EnunciatorMode ledMode = this.LEDMode;

                if (ledMode == EnunciatorMode.Off)
                    this.radioButtonLED.Checked = false;

                else if (ledMode == EnunciatorMode.Cycle)
                {
                    this.radioButtonLED.Checked = (cycleTimer <= cycleTick);
                    this.enunciatorsTimer.Enabled = true;
                }
                else
                    this.radioButtonLED.Checked = true;
            }
        }

		#region Enunciators
		private EnunciatorMode LEDMode;
		protected System.Windows.Forms.Timer enunciatorsTimer;
		private int cycleTimer = 0;

		private const int cycleTick = 1000;
		private const int fullCycle = 2000;

		/// <summary>
		/// cycleTimer goes 1000 (lit), 2000 (unlit, then reset to 0), 1000 (lit) and so on, so the
		/// LED toggles every second.
		/// </summary>
		private void enunciatorsTimerTick(object sender, EventArgs e)
		{
			this.cycleTimer += this.enunciatorsTimer.Interval;
			this.CheckEnunciators();
			if (this.cycleTimer == fullCycle)
				this.cycleTimer = 0;
		}

		#endregion

		#region Get Status

		private byte GetSystemStatus()
		{
			SystemStatus ss = SystemStatus.None;

			if (this.No5VoltPower)
				ss |= SystemStatus.FiveVoltPowerLost;
			if (this.No12VoltPower)
				ss |= SystemStatus.TwelveVoltPowerLost;
            if (this.NoAntenna)
				ss |= SystemStatus.AntennaDisconnected;

			return (byte)ss;
		}

		/// <summary>
		/// A command unlock with the door closed also reports the latch released and the solenoid
		/// energized; emergency access reports the latch released on its own. E.g. unlocked,
		/// closed, local LED, LED on gives 0x10|0x80|0x08|0x04|0x01 = 0x9D.
		/// </summary>
		private byte GetDoorStatus()
		{
			DoorStatus ds = DoorStatus.None;

			if (this.IsUnlocked())
            {
				ds |= DoorStatus.UnlockedByCommand;
				if (!this.IsOpen())
					ds |= DoorStatus.Unlatched | DoorStatus.SolenoidEngergized;
            }

			if (this.keyUnlocked)
				ds |= DoorStatus.Unlatched;

			if (this.IsOpen())
            {
				ds |= DoorStatus.Open;
            }

			if(this.LockOnOpen())
				ds |= DoorStatus.LockOnOpen;

			if (this.LEDLocal())
				ds |= DoorStatus.LEDLocal;
			if (this.LEDMode == EnunciatorMode.On)
				ds |= DoorStatus.LEDOn;
			if (this.LEDMode == EnunciatorMode.Cycle)
				ds |= DoorStatus.LEDFlashing;

			return (byte)ds;
		}

		private byte GetScanStatus()
		{
			ScanStatus ss = ScanStatus.None;

            if (this.ScanRequired)
                ss |= ScanStatus.ScanRequired;

            if (this.lastScanCanceled)
				ss |= ScanStatus.LastScanCanceled;
			if (this.scanListChanged)
				ss |= ScanStatus.TagListChanged;
			if (this.IsScanning)
				ss |= ScanStatus.Scanning;

			return (byte)ss;
		}

		/// <summary>
		/// The three bytes are always in the order system, door, scan, and are sent as the status
		/// part of command replies.
		/// </summary>
		protected byte[] GetStatus()
		{
			return new byte[] 
			{	this.GetSystemStatus(), 
				this.GetDoorStatus(), 
				this.GetScanStatus() };
		}

		#endregion

		#region Button Click Handlers

        /// <summary>
        /// In local LED mode the LED tracks the lock, lit only while unlocked.
        /// </summary>
        protected override void SetUnlocked(bool unlocked)
        {
            base.SetUnlocked(unlocked);
            if (this.LEDLocal())
                this.LEDMode = unlocked ? EnunciatorMode.On : EnunciatorMode.Off;
            CheckEnunciators();
        }

		private void buttonManageRFIDItems_Click(object sender, System.EventArgs e)
		{
			ManageRFIDCabinetItemsForm form = new ManageRFIDCabinetItemsForm(this);
			form.ShowDialog();
		}

		/// <summary>
		/// Opening the door marks a scan as required, cancels a running scan as an interlock
		/// cancel, and relocks if lock-on-open is set; closing adds nothing here.
		/// </summary>
		protected override void OnOpenClosedChanged()
		{
			base.OnOpenClosedChanged();

			if (this.open)
			{
				this.ScanRequired = true;

				if (this.IsScanning)
					this.ScanCancel(CancelType.Interlock, AbortReason.None);

				if (this.LockOnOpen())
					this.SetLocked();
			}
		}

		/// <summary>
		/// Losing power or the antenna aborts only a running scan; checking the box again does not
		/// restart it.
		/// </summary>
		private void checkBox5VoltPowerPresent_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.IsScanning && !this.checkBox5VoltPowerPresent.Checked)
				this.ScanCancel(CancelType.Aborted, AbortReason.No5VoltPower);
		}

		private void checkBox12VoltPowerPresent_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.IsScanning && !this.checkBox12VoltPowerPresent.Checked)
				this.ScanCancel(CancelType.Aborted, AbortReason.No12VoltPower);
		}

		private void checkBoxAntenna_CheckedChanged(object sender, System.EventArgs e)
		{
			if(this.IsScanning && !this.checkBoxAntenna.Checked)
				this.ScanCancel(CancelType.Aborted, AbortReason.NoAntenna);
		}

		/// <summary>
		/// The open/close button is usable while the door is open, commanded unlocked or released
		/// by emergency access.
		/// </summary>
		private void checkBoxEmergencyAccess_CheckedChanged(object sender, System.EventArgs e)
		{
			this.keyUnlocked = this.checkBoxEmergencyAccess.Checked;
			this.buttonOpenClosed.Enabled = (this.open || this.IsUnlocked() || this.keyUnlocked);
		}

		/// <summary>
		/// AutoCheck is off, so each click toggles this button itself and clears the other two,
		/// leaving at most one abort armed for scanTimerTick to consume.
		/// </summary>
		private void radioButtonAbortExcessiveNoise_Click(object sender, EventArgs e)
		{
			if(this.radioButtonAbortExcessiveNoise.Checked)
				this.radioButtonAbortExcessiveNoise.Checked = false;
			else
			{
				this.radioButtonAbortExcessiveNoise.Checked = true;
				this.radioButtonAbortPersistentFailures.Checked = this.radioButtonBrokenTagLock.Checked = false;
			}
		}

		private void radioButtonAbortPersistentFailures_Click(object sender, EventArgs e)
		{
			if(this.radioButtonAbortPersistentFailures.Checked)
				this.radioButtonAbortPersistentFailures.Checked = false;
			else
			{
				this.radioButtonAbortExcessiveNoise.Checked = this.radioButtonBrokenTagLock.Checked = false;
				this.radioButtonAbortPersistentFailures.Checked = true;
			}
		}
		private void radioButtonBrokenTagLock_Click(object sender, EventArgs e)
		{
			if(this.radioButtonBrokenTagLock.Checked)
				this.radioButtonBrokenTagLock.Checked = false;
			else
			{
				this.radioButtonBrokenTagLock.Checked = true;
				this.radioButtonAbortPersistentFailures.Checked = this.radioButtonAbortExcessiveNoise.Checked = false;
			}
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// The two timers are not added to components, so they are disposed here explicitly.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
				this.components.Dispose();
			if (disposing)
			{
				this.enunciatorsTimer.Dispose();
				this.scanTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RFIDCabinetDevice));
			this.pictureBoxScanning = new PictureBox();
			this.buttonManageRFIDItems = new Button();
			this.radioButtonLED = new RadioButton();
			this.toolTip1 = new ToolTip(this.components);
			this.checkBox12VoltPowerPresent = new CheckBox();
			this.checkBoxAntenna = new CheckBox();
			this.checkBoxScanRequired = new CheckBox();
			this.label1 = new Label();
			this.checkBox5VoltPowerPresent = new CheckBox();
			this.groupBoxSimulateAbort = new GroupBox();
			this.radioButtonBrokenTagLock = new RadioButton();
			this.radioButtonAbortPersistentFailures = new RadioButton();
			this.radioButtonAbortExcessiveNoise = new RadioButton();
			this.checkBoxEmergencyAccess = new CheckBox();
			((ISupportInitialize)this.pictureBoxScanning).BeginInit();
			this.groupBoxSimulateAbort.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOpenClosed
			// 
			this.toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, "Click to Open");
			// 
			// pictureBoxScanning
			// 
			this.pictureBoxScanning.BorderStyle = BorderStyle.FixedSingle;
			this.pictureBoxScanning.Image = Properties.Resources.Antenna;
			this.pictureBoxScanning.Location = new Point(362, 82);
			this.pictureBoxScanning.Name = "pictureBoxScanning";
			this.pictureBoxScanning.Size = new Size(22, 22);
			this.pictureBoxScanning.TabIndex = 35;
			this.pictureBoxScanning.TabStop = false;
			this.pictureBoxScanning.Visible = false;
			// 
			// buttonManageRFIDItems
			// 
			this.buttonManageRFIDItems.BackColor = SystemColors.Window;
			this.buttonManageRFIDItems.FlatStyle = FlatStyle.Flat;
			this.buttonManageRFIDItems.ForeColor = Color.FromArgb(128, 64, 64);
			this.buttonManageRFIDItems.Location = new Point(201, 80);
			this.buttonManageRFIDItems.Name = "buttonManageRFIDItems";
			this.buttonManageRFIDItems.Size = new Size(140, 26);
			this.buttonManageRFIDItems.TabIndex = 34;
			this.buttonManageRFIDItems.Text = "Manage RFID Items";
			this.buttonManageRFIDItems.UseVisualStyleBackColor = false;
			this.buttonManageRFIDItems.Click += new EventHandler(this.buttonManageRFIDItems_Click);
			// 
			// radioButtonLED
			// 
			this.radioButtonLED.AutoCheck = false;
			this.radioButtonLED.FlatStyle = FlatStyle.Popup;
			this.radioButtonLED.Location = new Point(12, 113);
			this.radioButtonLED.Name = "radioButtonLED";
			this.radioButtonLED.Size = new Size(64, 24);
			this.radioButtonLED.TabIndex = 36;
			this.radioButtonLED.Text = "LED";
			// 
			// checkBox12VoltPowerPresent
			// 
			this.checkBox12VoltPowerPresent.AutoSize = true;
			this.checkBox12VoltPowerPresent.Checked = true;
			this.checkBox12VoltPowerPresent.CheckState = CheckState.Checked;
			this.checkBox12VoltPowerPresent.Location = new Point(11, 190);
			this.checkBox12VoltPowerPresent.Name = "checkBox12VoltPowerPresent";
			this.checkBox12VoltPowerPresent.Size = new Size(157, 20);
			this.checkBox12VoltPowerPresent.TabIndex = 37;
			this.checkBox12VoltPowerPresent.Text = "12 Volt Power Present";
			this.checkBox12VoltPowerPresent.UseVisualStyleBackColor = true;
			this.checkBox12VoltPowerPresent.CheckedChanged += new EventHandler(this.checkBox12VoltPowerPresent_CheckedChanged);
			// 
			// checkBoxAntenna
			// 
			this.checkBoxAntenna.AutoSize = true;
			this.checkBoxAntenna.Checked = true;
			this.checkBoxAntenna.CheckState = CheckState.Checked;
			this.checkBoxAntenna.Location = new Point(11, 226);
			this.checkBoxAntenna.Name = "checkBoxAntenna";
			this.checkBoxAntenna.Size = new Size(144, 20);
			this.checkBoxAntenna.TabIndex = 38;
			this.checkBoxAntenna.Text = "Antenna Connected";
			this.checkBoxAntenna.UseVisualStyleBackColor = true;
			this.checkBoxAntenna.CheckedChanged += new EventHandler(this.checkBoxAntenna_CheckedChanged);
			// 
			// checkBoxScanRequired
			// 
			this.checkBoxScanRequired.AutoSize = true;
			this.checkBoxScanRequired.Checked = true;
			this.checkBoxScanRequired.CheckState = CheckState.Checked;
			this.checkBoxScanRequired.Location = new Point(201, 153);
			this.checkBoxScanRequired.Name = "checkBoxScanRequired";
			this.checkBoxScanRequired.Size = new Size(117, 20);
			this.checkBoxScanRequired.TabIndex = 39;
			this.checkBoxScanRequired.Text = "Scan Required";
			this.checkBoxScanRequired.UseVisualStyleBackColor = true;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(201, 180);
			this.label1.Name = "label1";
			this.label1.Size = new Size(327, 80);
			this.label1.TabIndex = 40;
			this.label1.Text = resources.GetString("label1.Text");
			// 
			// checkBox5VoltPowerPresent
			// 
			this.checkBox5VoltPowerPresent.AutoSize = true;
			this.checkBox5VoltPowerPresent.Checked = true;
			this.checkBox5VoltPowerPresent.CheckState = CheckState.Checked;
			this.checkBox5VoltPowerPresent.Location = new Point(11, 154);
			this.checkBox5VoltPowerPresent.Name = "checkBox5VoltPowerPresent";
			this.checkBox5VoltPowerPresent.Size = new Size(150, 20);
			this.checkBox5VoltPowerPresent.TabIndex = 41;
			this.checkBox5VoltPowerPresent.Text = "5 Volt Power Present";
			this.checkBox5VoltPowerPresent.UseVisualStyleBackColor = true;
			this.checkBox5VoltPowerPresent.CheckedChanged += new EventHandler(this.checkBox5VoltPowerPresent_CheckedChanged);
			// 
			// groupBoxSimulateAbort
			// 
			this.groupBoxSimulateAbort.Controls.Add(this.radioButtonBrokenTagLock);
			this.groupBoxSimulateAbort.Controls.Add(this.radioButtonAbortPersistentFailures);
			this.groupBoxSimulateAbort.Controls.Add(this.radioButtonAbortExcessiveNoise);
			this.groupBoxSimulateAbort.Location = new Point(12, 279);
			this.groupBoxSimulateAbort.Name = "groupBoxSimulateAbort";
			this.groupBoxSimulateAbort.Size = new Size(191, 109);
			this.groupBoxSimulateAbort.TabIndex = 42;
			this.groupBoxSimulateAbort.TabStop = false;
			this.groupBoxSimulateAbort.Text = "Simulate Scan Aborted";
			// 
			// radioButtonBrokenTagLock
			// 
			this.radioButtonBrokenTagLock.AutoCheck = false;
			this.radioButtonBrokenTagLock.AutoSize = true;
			this.radioButtonBrokenTagLock.Location = new Point(6, 74);
			this.radioButtonBrokenTagLock.Name = "radioButtonBrokenTagLock";
			this.radioButtonBrokenTagLock.Size = new Size(129, 20);
			this.radioButtonBrokenTagLock.TabIndex = 2;
			this.radioButtonBrokenTagLock.Text = "Broken Tag Lock";
			this.radioButtonBrokenTagLock.UseVisualStyleBackColor = true;
			this.radioButtonBrokenTagLock.Click += new EventHandler(this.radioButtonBrokenTagLock_Click);
			// 
			// radioButtonAbortPersistentFailures
			// 
			this.radioButtonAbortPersistentFailures.AutoCheck = false;
			this.radioButtonAbortPersistentFailures.AutoSize = true;
			this.radioButtonAbortPersistentFailures.Location = new Point(6, 48);
			this.radioButtonAbortPersistentFailures.Name = "radioButtonAbortPersistentFailures";
			this.radioButtonAbortPersistentFailures.Size = new Size(173, 20);
			this.radioButtonAbortPersistentFailures.TabIndex = 1;
			this.radioButtonAbortPersistentFailures.Text = "Persistent Read Failures";
			this.radioButtonAbortPersistentFailures.UseVisualStyleBackColor = true;
			this.radioButtonAbortPersistentFailures.Click += new EventHandler(this.radioButtonAbortPersistentFailures_Click);
			// 
			// radioButtonAbortExcessiveNoise
			// 
			this.radioButtonAbortExcessiveNoise.AutoCheck = false;
			this.radioButtonAbortExcessiveNoise.AutoSize = true;
			this.radioButtonAbortExcessiveNoise.Location = new Point(7, 22);
			this.radioButtonAbortExcessiveNoise.Name = "radioButtonAbortExcessiveNoise";
			this.radioButtonAbortExcessiveNoise.Size = new Size(127, 20);
			this.radioButtonAbortExcessiveNoise.TabIndex = 0;
			this.radioButtonAbortExcessiveNoise.Text = "Excessive Noise";
			this.radioButtonAbortExcessiveNoise.UseVisualStyleBackColor = true;
			this.radioButtonAbortExcessiveNoise.Click += new EventHandler(this.radioButtonAbortExcessiveNoise_Click);
			// 
			// checkBoxEmergencyAccess
			// 
			this.checkBoxEmergencyAccess.AutoSize = true;
			this.checkBoxEmergencyAccess.Location = new Point(104, 116);
			this.checkBoxEmergencyAccess.Name = "checkBoxEmergencyAccess";
			this.checkBoxEmergencyAccess.Size = new Size(144, 20);
			this.checkBoxEmergencyAccess.TabIndex = 43;
			this.checkBoxEmergencyAccess.Text = "Emergency Access";
			this.checkBoxEmergencyAccess.UseVisualStyleBackColor = true;
			this.checkBoxEmergencyAccess.CheckedChanged += new EventHandler(this.checkBoxEmergencyAccess_CheckedChanged);
			// 
			// RFIDCabinetDevice
			// 
			this.Controls.Add(this.checkBoxEmergencyAccess);
			this.Controls.Add(this.groupBoxSimulateAbort);
			this.Controls.Add(this.checkBox5VoltPowerPresent);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.checkBoxScanRequired);
			this.Controls.Add(this.checkBoxAntenna);
			this.Controls.Add(this.checkBox12VoltPowerPresent);
			this.Controls.Add(this.radioButtonLED);
			this.Controls.Add(this.pictureBoxScanning);
			this.Controls.Add(this.buttonManageRFIDItems);
			this.Name = "RFIDCabinetDevice";
			this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
			this.Controls.SetChildIndex(this.buttonManageRFIDItems, 0);
			this.Controls.SetChildIndex(this.pictureBoxScanning, 0);
			this.Controls.SetChildIndex(this.radioButtonLED, 0);
			this.Controls.SetChildIndex(this.checkBox12VoltPowerPresent, 0);
			this.Controls.SetChildIndex(this.checkBoxAntenna, 0);
			this.Controls.SetChildIndex(this.checkBoxScanRequired, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.Controls.SetChildIndex(this.checkBox5VoltPowerPresent, 0);
			this.Controls.SetChildIndex(this.groupBoxSimulateAbort, 0);
			this.Controls.SetChildIndex(this.checkBoxEmergencyAccess, 0);
			((ISupportInitialize)this.pictureBoxScanning).EndInit();
			this.groupBoxSimulateAbort.ResumeLayout(false);
			this.groupBoxSimulateAbort.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
