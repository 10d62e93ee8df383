/*
 * Simulates a low speed bus battery monitor whose state is set by hand on the form: two radio
 * buttons pick charging or discharging, and a 0–100 track bar sets the charge percentage.
 * DCHReadMemory answers a read command with a "BR" prefix, a zero byte and the value of the
 * requested register, and sends the reply through Connector. Every constructor calls CommonInit to
 * create the controls before anything uses them. The deserializing constructor then restores the
 * values GetObjectData saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages;

namespace TordaNia
{
	[Serializable]
	[DeviceAttribute(DeviceDomainFlags.Supply, (ushort)134, "Low Speed Battery Monitor", DeviceBusType.LowSpeedBus)]
	public class BatteryMonitorDevice : DeviceControl
	{
		#region Constants

		/// <summary>
		/// These register numbers are compared with the byte at index 2 of the read command; any
		/// other register gets a reply with nothing after the prefix.
		/// </summary>
		private const byte RegChargingState = 22;
		private const byte RegChargePercentage = 13;

		#endregion

		#region Controls

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButtonDischarging;
		private System.Windows.Forms.RadioButton radioButtonCharging;
		private System.Windows.Forms.TrackBar trackBarCharge;
		private System.Windows.Forms.Label label1;

		#endregion

		#region Enumerations

		//
		// Battery state constants
		//
		private enum BatteryState : ushort
		{
			//
			// Alarm constants.
			//
			BATTERY_OK                  = 0x0000,
			BATTERY_BUSY				= 0x0001,
			BATTERY_UNSUPPORTED_COMMAND = 0x0003,
			BATTERY_ACCESS_DENIED       = 0x0004,
			BATTERY_OVER_UNDER_FLOW     = 0x0005,
			BATTERY_BAD_SIZE            = 0x0006,
			BATTERY_UNKNOWN_ERROR       = 0x0007,
			
			BATTERY_FULLY_DISCHARGED    = 0x0010,
			BATTERY_FULLY_CHARGED       = 0x0020,
			BATTERY_DISCHARGED          = 0x0040,
			BATTERY_INITIALIZED        = 0x0080,
			BATTERY_REMAINING_TIME_ALARM    = 0x0100,
			BATTERY_REMAINING_CAPACITY_ALARM= 0x0200,
			BATTERY_TERMINATE_DISCHARGE_ALARM = 0x0800,
			BATTERY_OVER_TEMP_ALARM = 0x1000,
			BATTERY_TERMINATE_CHARGE_ALARM= 0x4000,
			BATTERY_OVER_CHARGED_ALARM    = 0x8000,
		}

		#endregion

		#region Serialization

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Only the charging flag is stored; on load the discharging button is set from it,
			// since the two buttons are exclusive.
			info.AddValue("ChargingState", this.radioButtonCharging.Checked);
			info.AddValue("ChargePercentage", this.trackBarCharge.Value);
		}

		public BatteryMonitorDevice(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// CommonInit must run first because the controls are null until InitializeComponent
			// creates them, and the restores below write into them.
			CommonInit();
			this.radioButtonCharging.Checked = (bool)info.GetValue("ChargingState", typeof(bool));
			this.radioButtonDischarging.Checked = !this.radioButtonCharging.Checked;
			// TrackBar.Value throws ArgumentOutOfRangeException for a value outside 0–100, the
			// range InitializeComponent sets.
			this.trackBarCharge.Value = (int)info.GetValue("ChargePercentage", typeof(int));
		}

		#endregion

		#region Construction

		public BatteryMonitorDevice()
		{
			CommonInit();
		}

		public BatteryMonitorDevice(uint DeviceID, DeviceAttribute attr)
			: base(DeviceID, attr)
		{
			CommonInit();
		}

		#endregion

		public override void DCHReadMemory(byte[] commandMessage)
		{
			// generate the reply to the battery monitor read command.
			byte register = commandMessage[2];
			// The requested count only presizes the buffer; the reply length is set by the
			// register, for example 3 + 2 bytes for the charging state.
			byte byteCount = commandMessage[3];
			List<byte> buf = new List<byte>(3 + byteCount);
			buf.AddRange(Encoding.ASCII.GetBytes("BR"));
			buf.Add(0);	// $00 puts the BIU into low speed bus mode.
			// Add the result of the operation.
			// Add the requested battery monitor register.
			if (register == RegChargingState)
			{
				// Only BATTERY_DISCHARGED is ever set, so the state reads 0x0000 while Charging is
				// selected and 0x0040 while Discharging is.
				BatteryState state = BatteryState.BATTERY_OK;
				if (this.radioButtonDischarging.Checked)
					state |= BatteryState.BATTERY_DISCHARGED;
				// BitConverter writes in the machine's byte order, so on a little-endian host
				// 0x0040 goes out as 0x40 then 0x00.
				buf.AddRange(BitConverter.GetBytes((ushort)state));
			}
			else if (register == RegChargePercentage)
			{
				// The track bar range 0–100 fits in one byte, so the cast loses nothing.
				buf.Add((byte)this.trackBarCharge.Value);
			}

			// The reply always carries Success, even for a register this device does not handle.
			Connector.SendCommandReply(ErrorCode.Success, new object[]{buf.ToArray()});
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButtonDischarging = new System.Windows.Forms.RadioButton();
			this.radioButtonCharging = new System.Windows.Forms.RadioButton();
			this.trackBarCharge = new System.Windows.Forms.TrackBar();
			this.label1 = new System.Windows.Forms.Label();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarCharge)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButtonDischarging);
			this.groupBox1.Controls.Add(this.radioButtonCharging);
			this.groupBox1.Location = new System.Drawing.Point(12, 81);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(200, 56);
			this.groupBox1.TabIndex = 5;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Charging State";
			// 
			// radioButtonDischarging
			// 
			this.radioButtonDischarging.AutoSize = true;
			this.radioButtonDischarging.Location = new System.Drawing.Point(94, 24);
			this.radioButtonDischarging.Name = "radioButtonDischarging";
			this.radioButtonDischarging.Size = new System.Drawing.Size(98, 20);
			this.radioButtonDischarging.TabIndex = 1;
			this.radioButtonDischarging.Text = "Discharging";
			this.radioButtonDischarging.UseVisualStyleBackColor = true;
			// 
			// radioButtonCharging
			// 
			this.radioButtonCharging.AutoSize = true;
			this.radioButtonCharging.Checked = true;
			this.radioButtonCharging.Location = new System.Drawing.Point(7, 22);
			this.radioButtonCharging.Name = "radioButtonCharging";
			this.radioButtonCharging.Size = new System.Drawing.Size(80, 20);
			this.radioButtonCharging.TabIndex = 0;
			this.radioButtonCharging.TabStop = true;
			this.radioButtonCharging.Text = "Charging";
			this.radioButtonCharging.UseVisualStyleBackColor = true;
			// 
			// trackBarCharge
			// 
			this.trackBarCharge.Location = new System.Drawing.Point(11, 190);
			this.trackBarCharge.Maximum = 100;
			this.trackBarCharge.Name = "trackBarCharge";
			this.trackBarCharge.Size = new System.Drawing.Size(400, 45);
			this.trackBarCharge.TabIndex = 6;
			this.trackBarCharge.TickFrequency = 5;
			this.trackBarCharge.Value = 100;
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.ForeColor = System.Drawing.SystemColors.Desktop;
			this.label1.Location = new System.Drawing.Point(16, 160);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(128, 16);
			this.label1.TabIndex = 7;
			this.label1.Text = "Charge Percentage:";
			// 
			// BatteryMonitorDevice
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.trackBarCharge);
			this.Controls.Add(this.groupBox1);
			this.Name = "BatteryMonitorDevice";
			this.Controls.SetChildIndex(this.groupBox1, 0);
			this.Controls.SetChildIndex(this.trackBarCharge, 0);
			this.Controls.SetChildIndex(this.label1, 0);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarCharge)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Cleanup
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Common code for all constructors

		private void CommonInit()
		{
			InitializeComponent();
		}
		#endregion
	}
}
