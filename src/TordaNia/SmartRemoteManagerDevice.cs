using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Runtime.Serialization;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.RemoteManagers;

namespace TordaNia
{
	[Serializable]
    [Device(DeviceDomainFlags.MedStation | DeviceDomainFlags.Davinci, 22, "SMART Remote Manager", DeviceBusType.PyxiBus)]
	[Device(DeviceDomainFlags.Davinci, 58, "Enhanced SMART Remote Manager", DeviceBusType.PyxiBus)]
	public class SmartRemoteManagerDevice : RemoteManagerDevice
	{
        private const short AlarmDisabled = 127;
        private const short MaxTemperatureValue = 126;    // These are the maximum values that can be stored
        private const short MinTemperatureValue = -127;   //  in the temperature controller's ram
        private const short MinAlarmLimitDelta = 2;       // Minimum temperature difference between high and low alarm limits

        private System.Windows.Forms.CheckBox checkBoxLocked;
        private System.Windows.Forms.Label labelReportInterval;
        private System.Windows.Forms.Label labelAlarmDelay;
        private System.Windows.Forms.GroupBox groupBoxTemperatureUnits;
        private System.Windows.Forms.RadioButton radioButtonFahrenheit;
        private System.Windows.Forms.RadioButton radioButtonCelsius;
        private System.Windows.Forms.NumericUpDown numericUpDownLowAlarmLimit;
        private System.Windows.Forms.Label labelLowAlarmLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownCurrentTemperature;
        private System.Windows.Forms.Label labelCurrentTemperature;
        private System.Windows.Forms.Label labelHighAlarmLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownHighAlarmLimit;
        private System.Windows.Forms.NumericUpDown numericUpDownReportInterval;
        private System.Windows.Forms.NumericUpDown numericUpDownAlarmDelay;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.CheckBox checkBoxIgnoreCWReportInterval;
        private System.Windows.Forms.CheckBox checkBoxIgnoreCWAlarmDelay;
        private System.Windows.Forms.CheckBox checkBoxSimulateTempExThrottling;
        private System.Windows.Forms.DateTimePicker dateTimePickerReportInterval;
        private System.Windows.Forms.DateTimePicker dateTimePickerAlarmDelay;
        private System.Windows.Forms.Timer timerOneSecond;
        private System.Windows.Forms.ImageList imageListTemperatureState;
        private System.Windows.Forms.Button buttonTemperatureState;
        private System.Windows.Forms.ToolTip toolTipTemperatureState;
        private System.Windows.Forms.CheckBox checkBoxKeepDelta;

        private DateTime outOfRangeTime = DateTime.MinValue;

        public SmartRemoteManagerDevice()
		{
            CommonInit();
		}

		public SmartRemoteManagerDevice(uint DeviceID, DeviceAttribute attr) : base(DeviceID, attr)
		{
		    CommonInit();
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
            info.AddValue("TemperatureUnits", Units);
            info.AddValue("Temperature", Temperature);
            info.AddValue("HighAlarmLimit", HighAlarmLimit);
            info.AddValue("LowAlarmLimit", LowAlarmLimit);
            info.AddValue("AlarmDelay", AlarmDelay);
            info.AddValue("ReportInterval", ReportInterval);
            info.AddValue("IgnoreCWAlarmDelay", IgnoreCWAlarmDelay);
            info.AddValue("IgnoreCWReportInterval", IgnoreCWReportInterval);
            info.AddValue("SimulateTempExThrottling", SimulateTempExThrottling);
		}

        public SmartRemoteManagerDevice(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            CommonInit();
            Units = (TemperatureUnits)info.GetValue("TemperatureUnits", typeof(TemperatureUnits));
            SuspendTemperatureValueChangedHandling = true;
            Temperature = (short)info.GetValue("Temperature", typeof(short));
            HighAlarmLimit = (short)info.GetValue("HighAlarmLimit", typeof(short));
            LowAlarmLimit = (short)info.GetValue("LowAlarmLimit", typeof(short));
            AlarmDelay = (byte)info.GetValue("AlarmDelay", typeof(byte));
            ReportInterval = (ushort)info.GetValue("ReportInterval", typeof(ushort));
            IgnoreCWAlarmDelay = (bool)info.GetValue("IgnoreCWAlarmDelay", typeof(bool));
            IgnoreCWReportInterval = (bool)info.GetValue("IgnoreCWReportInterval", typeof(bool));
            SimulateTempExThrottling = (bool)info.GetValue("SimulateTempExThrottling", typeof(bool));
            SuspendTemperatureValueChangedHandling = false;
        }

        private void CommonInit()
        {
            InitializeComponent();
            CurrentState = new InRangeState(this);
            CurrentState.TemperatureParametersChanged(true);
        }

        private bool TemperatureIsOutOfRange()
        {
            bool OutOfRange = false;
            short highAlarmLimit = HighAlarmLimit;
            short lowAlarmLimit = LowAlarmLimit;
            short AmbTemp = Temperature;

            if ((highAlarmLimit != AlarmDisabled && AmbTemp > highAlarmLimit) ||
                (lowAlarmLimit != AlarmDisabled && AmbTemp < lowAlarmLimit))
            {
                OutOfRange = true;
            }

            return OutOfRange;
        }

        private bool SuspendTemperatureValueChangedHandling
        {
            get
            {
                return suspendTemperatureValueChangedHandling;
            }
            set
            {
                if (value == true)
                {
                    suspendTemperatureValueChangedHandling = value;
                    nTrue++;
                    return;
                }
                if (--nTrue == 0)
                {
                    suspendTemperatureValueChangedHandling = value;

                    keepDelta = 0;
                    RecordAlarmLimitDelta();
                    currentState.TemperatureParametersChanged(true);
                }
            }
        }

        private short Temperature
        {
            get
            {
                return Decimal.ToInt16(numericUpDownCurrentTemperature.Value);
            }
            set
            {
                short maxValue = Units == TemperatureUnits.Fahrenheit ? (short)127 : FahrenheitToCelsius(127);
                short minValue = Units == TemperatureUnits.Fahrenheit ? MinTemperatureValue : FahrenheitToCelsius(MinTemperatureValue);

                if (value > maxValue) value = maxValue;
                else if (value < minValue) value = minValue;

                numericUpDownCurrentTemperature.Value = value;
            }
        }

        public TemperatureUnits Units
        {
            get
            {
                return radioButtonFahrenheit.Checked ? TemperatureUnits.Fahrenheit : TemperatureUnits.Centigrade;
            }
            set
            {
                if (value == TemperatureUnits.Fahrenheit)
                    radioButtonFahrenheit.Checked = true;
                else
                    radioButtonCelsius.Checked = true;
            }
        }

        public bool KeepAlarmLimitDelta
        {
            get
            {
                return checkBoxKeepDelta.Checked;
            }
            set
            {
                checkBoxKeepDelta.Checked = value;
            }
        }

        private bool IgnoreCWReportInterval
        {
            get
            {
                return this.checkBoxIgnoreCWReportInterval.Checked;
            }
            set
            {
                this.checkBoxIgnoreCWReportInterval.Checked = value;
            }
        }

        private bool IgnoreCWAlarmDelay
        {
            get
            {
                return this.checkBoxIgnoreCWAlarmDelay.Checked;
            }
            set
            {
                this.checkBoxIgnoreCWAlarmDelay.Checked = value;
            }
        }

        public short HighAlarmLimit
        {
            get
            {
                return Decimal.ToInt16(numericUpDownHighAlarmLimit.Value);
            }
            set
            {
                short maxValue = AlarmDisabled; // Maximum allowed value for each alarm limit
                short minValue = MinTemperatureValue; // Minimum allowed value for each alarm limit 

                if (value > maxValue) value = maxValue;
                else if (value < minValue) value = minValue;

                numericUpDownHighAlarmLimit.Value = value;
            }
        }

        public short LowAlarmLimit
        {
            get
            {
                return Decimal.ToInt16(numericUpDownLowAlarmLimit.Value);
            }
            set
            {
                short maxValue = AlarmDisabled; // Maximum allowed value for each alarm limit
                short minValue = MinTemperatureValue; // Minimum allowed value for each alarm limit 
                if (value > maxValue) value = maxValue;
                else if (value < minValue) value = minValue;

                numericUpDownLowAlarmLimit.Value = lastLowAlarmLimit = value;
            }
        }

        public ushort ReportInterval
        {
            get
            {
                return Decimal.ToUInt16(numericUpDownReportInterval.Value);
            }
            set
            {
                numericUpDownReportInterval.Value = value;
            }
        }

        public byte AlarmDelay
        {
            get
            {
                return Decimal.ToByte(numericUpDownAlarmDelay.Value);
            }
            set
            {
                numericUpDownAlarmDelay.Value = value;
            }
        }

#if ! VER_2_3_0_0
        private bool SimulateTempExThrottling
        {
            get
            {
                return checkBoxSimulateTempExThrottling.Checked;
            }
            set
            {
                this.checkBoxSimulateTempExThrottling.Checked = value;
            }
        }
#endif

        private TemperatureAlarmState CurrentState
        {
            get
            {
                return currentState;
            }
            set
            {
                if (currentState != null)
                    currentState.Exit();
                currentState = value;
                currentState.Enter();
            }
        }

        private void SendTemperatureReport(ReportType type)
        {
            ushort OutOfRangeTimeMin = OutOfRangeTimeMinutes;
            byte ORTMhi = (byte)(OutOfRangeTimeMin >> 8);
            byte ORTMlo = (byte)OutOfRangeTimeMin;
            byte AmbTemp = (byte)Decimal.ToSByte(this.numericUpDownCurrentTemperature.Value);
            Connector.SendException(DeviceID, ExceptionType.TemperatureReport, (byte)type, AmbTemp, ORTMhi, ORTMlo, radioButtonCelsius.Checked ? (byte)1 : (byte)0);
        }

        [Flags]
        private enum SRMOperatingMode
        {
            BeeperOnce = 0x01,
            BeeperCycle = 0x06,
            BeeperOn = 0x02,
            BeeperOff = 0x00,
            BeeperRemote = 0x08,
            LockDoorOnOpen = 0x10,
            LEDCycle = 0xC0,
            LEDOn = 0xA0,
            LEDOff = 0x00,
            LEDRemote = 0x80
        };

        private ushort OutOfRangeTimeMinutes
        {
            get
            {
                ushort m = 0;
                if (outOfRangeTime != DateTime.MinValue)
                {
                    TimeSpan outOfRangeTimeLocal = DateTime.Now - outOfRangeTime;
                    int minutes = (int)outOfRangeTimeLocal.TotalMinutes;
                    if (minutes > ushort.MaxValue)
                        m = ushort.MaxValue;
                    else
                        m = Convert.ToUInt16(minutes);
                }
                return m;
            }
        }

        private DateTime OutOfRangeTime
        {
            get
            {
                return outOfRangeTime;
            }
            set
            {
                if (outOfRangeTime == DateTime.MinValue || value == DateTime.MinValue)
                    outOfRangeTime = value;
            }
        }

        public override void DCHGetStatus(byte[] commandMessage)
        {
            List<object> payload = new List<object> { GetStatus(true), (byte)Temperature };
            if (!IsEnhanced)
                payload.Add(new byte[24]);
            Connector.SendCommandReply(ErrorCode.Success, payload.ToArray());
        }

        public void DCHConfigWrite(byte[] commandMessage)
        {
            TemperatureUnits newTempUnits = commandMessage[2] == 0 ? TemperatureUnits.Fahrenheit : TemperatureUnits.Centigrade;
            sbyte newLowAlarmLimit = (sbyte)commandMessage[3];
            sbyte newHighAlarmLimit = (sbyte)commandMessage[4];
            byte newAlarmDelay = commandMessage[5];
            ushort newReportInterval = (ushort)((((int)commandMessage[6]) << 8) | commandMessage[7]);

            // verify that the specified alarm limits are within range and non-overlapping
            if (newLowAlarmLimit != AlarmDisabled && newHighAlarmLimit < newLowAlarmLimit + MinAlarmLimitDelta)
            {
                Connector.SendCommandReply(ErrorCode.IllegalValue, null);
                return;
            }

            // disable the events while setting the high, low alarm limits, the units and the temperature
            // avoids spurious alarms.
            SuspendTemperatureValueChangedHandling = true;
            Units = newTempUnits;

            LowAlarmLimit = newLowAlarmLimit;
            HighAlarmLimit = newHighAlarmLimit;

            if (!IgnoreCWAlarmDelay)
                AlarmDelay = newAlarmDelay;
            if (!IgnoreCWReportInterval)
                ReportInterval = newReportInterval;

            Connector.SendCommandReply(ErrorCode.Success, null);
            SuspendTemperatureValueChangedHandling = false;
            dateTimePickerReportInterval.Value = DateTimePicker.MinDateTime;
        }

        public void DCHConfigRead(byte[] commandMessage)
        {
            byte[] retValues = new byte[6];

            retValues[0] = (byte)(Units == TemperatureUnits.Centigrade ? 1 : 0);
            retValues[1] = (byte)LowAlarmLimit;
            retValues[2] = (byte)HighAlarmLimit;
            retValues[3] = AlarmDelay;
            retValues[4] = (byte)(ReportInterval >> 8);
            retValues[5] = (byte)ReportInterval;
            Connector.SendCommandReply(ErrorCode.Success, retValues);
        }

        public override void DCHSystemEnunciators(byte[] commandMessage)
        {
            SRMOperatingMode operatingMode = (SRMOperatingMode)commandMessage[2];
            lockOnOpen = (operatingMode & SRMOperatingMode.LockDoorOnOpen) != 0;
            if ((operatingMode & SRMOperatingMode.BeeperRemote) == 0)
            {
                this.beeperLocal = true;
            }
            else
            {
                this.beeperLocal = false;
                if ((operatingMode & SRMOperatingMode.BeeperOnce) == SRMOperatingMode.BeeperOnce)
                    beeperMode = EnunciatorMode.Once;
                else if ((operatingMode & SRMOperatingMode.BeeperCycle) == SRMOperatingMode.BeeperCycle)
                    beeperMode = EnunciatorMode.Cycle;
                else if ((operatingMode & SRMOperatingMode.BeeperOn) == SRMOperatingMode.BeeperOn)
                    beeperMode = EnunciatorMode.On;
                else
                    beeperMode = EnunciatorMode.Off;
            }
            if ((operatingMode & SRMOperatingMode.LEDRemote) == 0)
            {
                LEDLocal = true;
            }
            else
            {

                LEDLocal = false;
                if ((operatingMode & SRMOperatingMode.LEDCycle) == SRMOperatingMode.LEDCycle)
                    LEDMode = EnunciatorMode.Cycle;
                else if ((operatingMode & SRMOperatingMode.LEDOn) == SRMOperatingMode.LEDOn)
                    LEDMode = EnunciatorMode.On;
                else
                    LEDMode = EnunciatorMode.Off;
            }
            /* System enunciators */
            CheckEnunciators();
            Connector.SendCommandReply(ErrorCode.Success, IsEnhanced ? new object[] { GetStatus(true) }: null);
        }

        private short FahrenheitToCelsius(short f)
        {
            double tempCelsius = 5.0 / 9.0 * ((double)f - 32);
            return (short)(tempCelsius + (tempCelsius < 0 ? -0.5 : 0.5));
        }

        private short CelsiusToFahrenheit(short c)
        {
            double tempFahrenheit = c * 1.8 + 32.0;
            return (short)(tempFahrenheit + (tempFahrenheit < 0 ? -0.5 : 0.5));
        }

        public void DCHReadTemperatureAverage(byte[] commandMessage)
        {
            if (DeviceType == 58)
            {
                byte[] status = GetStatus(true);
                ESRMReadTemperatureAverageReplyArgs replyArgs = new ESRMReadTemperatureAverageReplyArgs((SRMStatus0Flags)status[0], (SRMStatus1Flags)status[1], averagePeriod, (decimal)Temperature, (decimal)Temperature);
                Connector.SendCommandReply(ErrorCode.Success, replyArgs.GetBytes());
            }
        }
        public void DCHSetTemperatureAveragePeriod(byte[] commandMessage)
        { 
            if (DeviceType == 58)
            {
                ErrorCode errorCode = ErrorCode.Success;
                byte value = commandMessage[2];
                if (value == 0xFF)
                    averagePeriod = defaultAveragePeriod;
                else if (value <= MaxAveragePeriod)
                    averagePeriod = value;
                else
                    errorCode = ErrorCode.IllegalValue;
                Connector.SendCommandReply(errorCode, null);
            }
        }

        public void DCHReadAlarmSummary(byte[] commandMessage)
        {
            if (DeviceType == 58)
            {
                byte[] status = GetStatus(true);
                ESRMReadAlarmSummaryReplyArgs replyArgs = new ESRMReadAlarmSummaryReplyArgs((SRMStatus0Flags)status[0], (SRMStatus1Flags)status[1],
                                                                                             0, 0, 0, 0, 0, 0, 0, 0, 0);
                Connector.SendCommandReply(ErrorCode.Success, replyArgs.GetBytes());
            }
        }
        public void DCHCalibrateStep1(byte[] commandMessage)
        {
            UInt16 temperature = (UInt16)(Convert.ToUInt16((Units == TemperatureUnits.Fahrenheit ?
                Temperature : CelsiusToFahrenheit(Temperature)) * 2.048 + refVoltC1) * 64);

            const UInt16 voltage = 253 << 6;

            byte[] status = new byte[4] {
                (byte)(temperature >> 8), (byte)temperature, (byte)(voltage >> 8), unchecked((byte)voltage)
            };
            Connector.SendCommandReply(ErrorCode.Success, status);
        }
        public void DCHCalibrateStep2(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SmartRemoteManagerDevice));
            this.numericUpDownLowAlarmLimit = new System.Windows.Forms.NumericUpDown();
            this.labelLowAlarmLimit = new System.Windows.Forms.Label();
            this.numericUpDownCurrentTemperature = new System.Windows.Forms.NumericUpDown();
            this.labelCurrentTemperature = new System.Windows.Forms.Label();
            this.labelHighAlarmLimit = new System.Windows.Forms.Label();
            this.numericUpDownHighAlarmLimit = new System.Windows.Forms.NumericUpDown();
            this.checkBoxLocked = new System.Windows.Forms.CheckBox();
            this.numericUpDownReportInterval = new System.Windows.Forms.NumericUpDown();
            this.labelReportInterval = new System.Windows.Forms.Label();
            this.labelAlarmDelay = new System.Windows.Forms.Label();
            this.numericUpDownAlarmDelay = new System.Windows.Forms.NumericUpDown();
            this.groupBoxTemperatureUnits = new System.Windows.Forms.GroupBox();
            this.radioButtonCelsius = new System.Windows.Forms.RadioButton();
            this.radioButtonFahrenheit = new System.Windows.Forms.RadioButton();
            this.checkBoxIgnoreCWReportInterval = new System.Windows.Forms.CheckBox();
            this.checkBoxIgnoreCWAlarmDelay = new System.Windows.Forms.CheckBox();
            this.checkBoxSimulateTempExThrottling = new System.Windows.Forms.CheckBox();
            this.dateTimePickerReportInterval = new System.Windows.Forms.DateTimePicker();
            this.timerOneSecond = new System.Windows.Forms.Timer(this.components);
            this.dateTimePickerAlarmDelay = new System.Windows.Forms.DateTimePicker();
            this.imageListTemperatureState = new System.Windows.Forms.ImageList(this.components);
            this.buttonTemperatureState = new System.Windows.Forms.Button();
            this.toolTipTemperatureState = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxKeepDelta = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLowAlarmLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCurrentTemperature)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHighAlarmLimit)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownReportInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAlarmDelay)).BeginInit();
            this.groupBoxTemperatureUnits.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolTipOpenClosed
            // 
            this.toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, "Click to Open");
            // 
            // numericUpDownLowAlarmLimit
            // 
            this.numericUpDownLowAlarmLimit.Enabled = false;
            this.numericUpDownLowAlarmLimit.Location = new System.Drawing.Point(264, 264);
            this.numericUpDownLowAlarmLimit.Maximum = new decimal(new int[] {
            127,
            0,
            0,
            0});
            this.numericUpDownLowAlarmLimit.Minimum = new decimal(new int[] {
            127,
            0,
            0,
            -2147483648});
            this.numericUpDownLowAlarmLimit.Name = "numericUpDownLowAlarmLimit";
            this.numericUpDownLowAlarmLimit.ReadOnly = true;
            this.numericUpDownLowAlarmLimit.Size = new System.Drawing.Size(48, 22);
            this.numericUpDownLowAlarmLimit.TabIndex = 24;
            this.numericUpDownLowAlarmLimit.Value = new decimal(new int[] {
            127,
            0,
            0,
            0});
            this.numericUpDownLowAlarmLimit.ValueChanged += new System.EventHandler(this.numericUpDownLowAlarmLimit_ValueChanged);
            // 
            // labelLowAlarmLimit
            // 
            this.labelLowAlarmLimit.Location = new System.Drawing.Point(128, 264);
            this.labelLowAlarmLimit.Name = "labelLowAlarmLimit";
            this.labelLowAlarmLimit.Size = new System.Drawing.Size(128, 23);
            this.labelLowAlarmLimit.TabIndex = 23;
            this.labelLowAlarmLimit.Text = "Low Alarm Limit:";
            // 
            // numericUpDownCurrentTemperature
            // 
            this.numericUpDownCurrentTemperature.ForeColor = System.Drawing.Color.Green;
            this.numericUpDownCurrentTemperature.Location = new System.Drawing.Point(264, 232);
            this.numericUpDownCurrentTemperature.Maximum = new decimal(new int[] {
            127,
            0,
            0,
            0});
            this.numericUpDownCurrentTemperature.Minimum = new decimal(new int[] {
            127,
            0,
            0,
            -2147483648});
            this.numericUpDownCurrentTemperature.Name = "numericUpDownCurrentTemperature";
            this.numericUpDownCurrentTemperature.ReadOnly = true;
            this.numericUpDownCurrentTemperature.Size = new System.Drawing.Size(48, 22);
            this.numericUpDownCurrentTemperature.TabIndex = 22;
            this.numericUpDownCurrentTemperature.ValueChanged += new System.EventHandler(this.numericUpDownCurrentTemperature_ValueChanged);
            // 
            // labelCurrentTemperature
            // 
            this.labelCurrentTemperature.Location = new System.Drawing.Point(128, 232);
            this.labelCurrentTemperature.Name = "labelCurrentTemperature";
            this.labelCurrentTemperature.Size = new System.Drawing.Size(136, 23);
            this.labelCurrentTemperature.TabIndex = 21;
            this.labelCurrentTemperature.Text = "Current Temperature:";
            // 
            // labelHighAlarmLimit
            // 
            this.labelHighAlarmLimit.Location = new System.Drawing.Point(128, 200);
            this.labelHighAlarmLimit.Name = "labelHighAlarmLimit";
            this.labelHighAlarmLimit.Size = new System.Drawing.Size(112, 23);
            this.labelHighAlarmLimit.TabIndex = 20;
            this.labelHighAlarmLimit.Text = "High Alarm Limit:";
            // 
            // numericUpDownHighAlarmLimit
            // 
            this.numericUpDownHighAlarmLimit.Enabled = false;
            this.numericUpDownHighAlarmLimit.Location = new System.Drawing.Point(264, 200);
            this.numericUpDownHighAlarmLimit.Maximum = new decimal(new int[] {
            127,
            0,
            0,
            0});
            this.numericUpDownHighAlarmLimit.Minimum = new decimal(new int[] {
            127,
            0,
            0,
            -2147483648});
            this.numericUpDownHighAlarmLimit.Name = "numericUpDownHighAlarmLimit";
            this.numericUpDownHighAlarmLimit.ReadOnly = true;
            this.numericUpDownHighAlarmLimit.Size = new System.Drawing.Size(48, 22);
            this.numericUpDownHighAlarmLimit.TabIndex = 19;
            this.numericUpDownHighAlarmLimit.Value = new decimal(new int[] {
            127,
            0,
            0,
            0});
            this.numericUpDownHighAlarmLimit.ValueChanged += new System.EventHandler(this.numericUpDownHighAlarmLimit_ValueChanged);
            // 
            // checkBoxLocked
            // 
            this.checkBoxLocked.Checked = true;
            this.checkBoxLocked.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLocked.Location = new System.Drawing.Point(8, 216);
            this.checkBoxLocked.Name = "checkBoxLocked";
            this.checkBoxLocked.Size = new System.Drawing.Size(72, 24);
            this.checkBoxLocked.TabIndex = 25;
            this.checkBoxLocked.Text = "Locked";
            this.checkBoxLocked.CheckedChanged += new System.EventHandler(this.checkBoxLocked_CheckedChanged);
            // 
            // numericUpDownReportInterval
            // 
            this.numericUpDownReportInterval.Enabled = false;
            this.numericUpDownReportInterval.Location = new System.Drawing.Point(432, 200);
            this.numericUpDownReportInterval.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numericUpDownReportInterval.Name = "numericUpDownReportInterval";
            this.numericUpDownReportInterval.ReadOnly = true;
            this.numericUpDownReportInterval.Size = new System.Drawing.Size(65, 22);
            this.numericUpDownReportInterval.TabIndex = 34;
            this.toolTipTemperatureState.SetToolTip(this.numericUpDownReportInterval, "Minutes");
            this.numericUpDownReportInterval.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this.numericUpDownReportInterval.ValueChanged += new System.EventHandler(this.numericUpDownReportInterval_ValueChanged);
            // 
            // labelReportInterval
            // 
            this.labelReportInterval.Location = new System.Drawing.Point(328, 200);
            this.labelReportInterval.Name = "labelReportInterval";
            this.labelReportInterval.Size = new System.Drawing.Size(100, 23);
            this.labelReportInterval.TabIndex = 35;
            this.labelReportInterval.Text = "Report Interval:";
            // 
            // labelAlarmDelay
            // 
            this.labelAlarmDelay.Location = new System.Drawing.Point(328, 232);
            this.labelAlarmDelay.Name = "labelAlarmDelay";
            this.labelAlarmDelay.Size = new System.Drawing.Size(100, 23);
            this.labelAlarmDelay.TabIndex = 36;
            this.labelAlarmDelay.Text = "Alarm Delay:";
            // 
            // numericUpDownAlarmDelay
            // 
            this.numericUpDownAlarmDelay.Enabled = false;
            this.numericUpDownAlarmDelay.Location = new System.Drawing.Point(432, 232);
            this.numericUpDownAlarmDelay.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDownAlarmDelay.Name = "numericUpDownAlarmDelay";
            this.numericUpDownAlarmDelay.ReadOnly = true;
            this.numericUpDownAlarmDelay.Size = new System.Drawing.Size(65, 22);
            this.numericUpDownAlarmDelay.TabIndex = 37;
            this.toolTipTemperatureState.SetToolTip(this.numericUpDownAlarmDelay, "Minutes");
            this.numericUpDownAlarmDelay.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // groupBoxTemperatureUnits
            // 
            this.groupBoxTemperatureUnits.Controls.Add(this.radioButtonCelsius);
            this.groupBoxTemperatureUnits.Controls.Add(this.radioButtonFahrenheit);
            this.groupBoxTemperatureUnits.Enabled = false;
            this.groupBoxTemperatureUnits.Location = new System.Drawing.Point(128, 128);
            this.groupBoxTemperatureUnits.Name = "groupBoxTemperatureUnits";
            this.groupBoxTemperatureUnits.Size = new System.Drawing.Size(208, 56);
            this.groupBoxTemperatureUnits.TabIndex = 38;
            this.groupBoxTemperatureUnits.TabStop = false;
            this.groupBoxTemperatureUnits.Text = "Temperature Units";
            // 
            // radioButtonCelsius
            // 
            this.radioButtonCelsius.Location = new System.Drawing.Point(128, 24);
            this.radioButtonCelsius.Name = "radioButtonCelsius";
            this.radioButtonCelsius.Size = new System.Drawing.Size(72, 24);
            this.radioButtonCelsius.TabIndex = 1;
            this.radioButtonCelsius.Text = "Celsius";
            this.radioButtonCelsius.CheckedChanged += new System.EventHandler(this.radioButtonTemperatureUnits_CheckedChanged);
            // 
            // radioButtonFahrenheit
            // 
            this.radioButtonFahrenheit.Checked = true;
            this.radioButtonFahrenheit.Location = new System.Drawing.Point(16, 24);
            this.radioButtonFahrenheit.Name = "radioButtonFahrenheit";
            this.radioButtonFahrenheit.Size = new System.Drawing.Size(104, 24);
            this.radioButtonFahrenheit.TabIndex = 0;
            this.radioButtonFahrenheit.TabStop = true;
            this.radioButtonFahrenheit.Text = "Fahrenheit";
            this.radioButtonFahrenheit.CheckedChanged += new System.EventHandler(this.radioButtonTemperatureUnits_CheckedChanged);
            // 
            // checkBoxIgnoreCWReportInterval
            // 
            this.checkBoxIgnoreCWReportInterval.Location = new System.Drawing.Point(352, 136);
            this.checkBoxIgnoreCWReportInterval.Name = "checkBoxIgnoreCWReportInterval";
            this.checkBoxIgnoreCWReportInterval.Size = new System.Drawing.Size(240, 24);
            this.checkBoxIgnoreCWReportInterval.TabIndex = 39;
            this.checkBoxIgnoreCWReportInterval.Text = "Ignore Config-Write Report Interval";
            // 
            // checkBoxIgnoreCWAlarmDelay
            // 
            this.checkBoxIgnoreCWAlarmDelay.Location = new System.Drawing.Point(352, 168);
            this.checkBoxIgnoreCWAlarmDelay.Name = "checkBoxIgnoreCWAlarmDelay";
            this.checkBoxIgnoreCWAlarmDelay.Size = new System.Drawing.Size(240, 24);
            this.checkBoxIgnoreCWAlarmDelay.TabIndex = 40;
            this.checkBoxIgnoreCWAlarmDelay.Text = "Ignore Config-Write Alarm Delay";
            // 
            // checkBoxSimulateTempExThrottling
            // 
            this.checkBoxSimulateTempExThrottling.Checked = true;
            this.checkBoxSimulateTempExThrottling.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxSimulateTempExThrottling.Location = new System.Drawing.Point(352, 288);
            this.checkBoxSimulateTempExThrottling.Name = "checkBoxSimulateTempExThrottling";
            this.checkBoxSimulateTempExThrottling.Size = new System.Drawing.Size(240, 40);
            this.checkBoxSimulateTempExThrottling.TabIndex = 41;
            this.checkBoxSimulateTempExThrottling.Text = "Simulate Temperature Exception Throttling";
            // 
            // dateTimePickerReportInterval
            // 
            this.dateTimePickerReportInterval.CustomFormat = "m:ss";
            this.dateTimePickerReportInterval.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerReportInterval.Location = new System.Drawing.Point(515, 200);
            this.dateTimePickerReportInterval.Name = "dateTimePickerReportInterval";
            this.dateTimePickerReportInterval.ShowUpDown = true;
            this.dateTimePickerReportInterval.Size = new System.Drawing.Size(64, 22);
            this.dateTimePickerReportInterval.TabIndex = 42;
            this.toolTipTemperatureState.SetToolTip(this.dateTimePickerReportInterval, "Report Interval Timer");
            this.dateTimePickerReportInterval.Value = new System.DateTime(2005, 7, 20, 5, 0, 0, 0);
            this.dateTimePickerReportInterval.ValueChanged += new System.EventHandler(this.dateTimePickerReportInterval_ValueChanged);
            // 
            // timerOneSecond
            // 
            this.timerOneSecond.Enabled = true;
            this.timerOneSecond.Interval = 1000;
            this.timerOneSecond.Tick += new System.EventHandler(this.timerOneSecond_Tick);
            // 
            // dateTimePickerAlarmDelay
            // 
            this.dateTimePickerAlarmDelay.CalendarForeColor = System.Drawing.SystemColors.WindowText;
            this.dateTimePickerAlarmDelay.CustomFormat = "m:ss";
            this.dateTimePickerAlarmDelay.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dateTimePickerAlarmDelay.Location = new System.Drawing.Point(515, 232);
            this.dateTimePickerAlarmDelay.Name = "dateTimePickerAlarmDelay";
            this.dateTimePickerAlarmDelay.ShowUpDown = true;
            this.dateTimePickerAlarmDelay.Size = new System.Drawing.Size(64, 22);
            this.dateTimePickerAlarmDelay.TabIndex = 43;
            this.toolTipTemperatureState.SetToolTip(this.dateTimePickerAlarmDelay, "Alarm Delay Timer");
            this.dateTimePickerAlarmDelay.Value = new System.DateTime(2005, 7, 20, 5, 0, 0, 0);
            this.dateTimePickerAlarmDelay.Visible = false;
            // 
            // imageListTemperatureState
            // 
            this.imageListTemperatureState.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListTemperatureState.ImageStream")));
            this.imageListTemperatureState.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListTemperatureState.Images.SetKeyName(0, "");
            this.imageListTemperatureState.Images.SetKeyName(1, "");
            this.imageListTemperatureState.Images.SetKeyName(2, "");
            // 
            // buttonTemperatureState
            // 
            this.buttonTemperatureState.BackColor = System.Drawing.SystemColors.Window;
            this.buttonTemperatureState.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonTemperatureState.ImageIndex = 0;
            this.buttonTemperatureState.ImageList = this.imageListTemperatureState;
            this.buttonTemperatureState.Location = new System.Drawing.Point(515, 80);
            this.buttonTemperatureState.Name = "buttonTemperatureState";
            this.buttonTemperatureState.Size = new System.Drawing.Size(33, 33);
            this.buttonTemperatureState.TabIndex = 44;
            this.buttonTemperatureState.UseVisualStyleBackColor = false;
            this.buttonTemperatureState.Click += new System.EventHandler(this.buttonTemperatureState_Click);
            // 
            // toolTipTemperatureState
            // 
            this.toolTipTemperatureState.AutomaticDelay = 0;
            this.toolTipTemperatureState.AutoPopDelay = 32767;
            this.toolTipTemperatureState.ShowAlways = true;
            // 
            // checkBoxKeepDelta
            // 
            this.checkBoxKeepDelta.Checked = true;
            this.checkBoxKeepDelta.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxKeepDelta.Location = new System.Drawing.Point(128, 296);
            this.checkBoxKeepDelta.Name = "checkBoxKeepDelta";
            this.checkBoxKeepDelta.Size = new System.Drawing.Size(176, 24);
            this.checkBoxKeepDelta.TabIndex = 45;
            this.checkBoxKeepDelta.Text = "Keep Alarm Limit Delta";
            this.checkBoxKeepDelta.CheckedChanged += new System.EventHandler(this.checkBoxKeepDelta_CheckedChanged);
            // 
            // SmartRemoteManagerDevice
            // 
            this.Controls.Add(this.checkBoxKeepDelta);
            this.Controls.Add(this.buttonTemperatureState);
            this.Controls.Add(this.dateTimePickerAlarmDelay);
            this.Controls.Add(this.dateTimePickerReportInterval);
            this.Controls.Add(this.checkBoxSimulateTempExThrottling);
            this.Controls.Add(this.checkBoxIgnoreCWAlarmDelay);
            this.Controls.Add(this.checkBoxIgnoreCWReportInterval);
            this.Controls.Add(this.groupBoxTemperatureUnits);
            this.Controls.Add(this.numericUpDownAlarmDelay);
            this.Controls.Add(this.labelAlarmDelay);
            this.Controls.Add(this.labelReportInterval);
            this.Controls.Add(this.numericUpDownReportInterval);
            this.Controls.Add(this.checkBoxLocked);
            this.Controls.Add(this.numericUpDownLowAlarmLimit);
            this.Controls.Add(this.labelLowAlarmLimit);
            this.Controls.Add(this.numericUpDownCurrentTemperature);
            this.Controls.Add(this.labelCurrentTemperature);
            this.Controls.Add(this.labelHighAlarmLimit);
            this.Controls.Add(this.numericUpDownHighAlarmLimit);
            this.Name = "SmartRemoteManagerDevice";
            this.Size = new System.Drawing.Size(814, 485);
            this.Controls.SetChildIndex(this.numericUpDownHighAlarmLimit, 0);
            this.Controls.SetChildIndex(this.labelHighAlarmLimit, 0);
            this.Controls.SetChildIndex(this.labelCurrentTemperature, 0);
            this.Controls.SetChildIndex(this.numericUpDownCurrentTemperature, 0);
            this.Controls.SetChildIndex(this.labelLowAlarmLimit, 0);
            this.Controls.SetChildIndex(this.numericUpDownLowAlarmLimit, 0);
            this.Controls.SetChildIndex(this.checkBoxLocked, 0);
            this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
            this.Controls.SetChildIndex(this.numericUpDownReportInterval, 0);
            this.Controls.SetChildIndex(this.labelReportInterval, 0);
            this.Controls.SetChildIndex(this.labelAlarmDelay, 0);
            this.Controls.SetChildIndex(this.numericUpDownAlarmDelay, 0);
            this.Controls.SetChildIndex(this.groupBoxTemperatureUnits, 0);
            this.Controls.SetChildIndex(this.checkBoxIgnoreCWReportInterval, 0);
            this.Controls.SetChildIndex(this.checkBoxIgnoreCWAlarmDelay, 0);
            this.Controls.SetChildIndex(this.checkBoxSimulateTempExThrottling, 0);
            this.Controls.SetChildIndex(this.dateTimePickerReportInterval, 0);
            this.Controls.SetChildIndex(this.dateTimePickerAlarmDelay, 0);
            this.Controls.SetChildIndex(this.buttonTemperatureState, 0);
            this.Controls.SetChildIndex(this.checkBoxKeepDelta, 0);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownLowAlarmLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownCurrentTemperature)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownHighAlarmLimit)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownReportInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownAlarmDelay)).EndInit();
            this.groupBoxTemperatureUnits.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        protected override byte GetStatus1()
        {
            byte status1 = (byte)(
                                     (solenoidEnergized ? 0x10 : 0) |
                                     (lockOnOpen ? 0x20 : 0));
            // Bit 7 - Status Error(overtemp)
            status1 |= (byte)(TemperatureIsOutOfRange() ? 0x80 : 0);
            // Bit 6 - Temp. Units C(1) / F(0)
            status1 |= (byte)(Units == TemperatureUnits.Centigrade ? 0x40 : 0);

            // Ambiguous status bit status
            if (LatchIsAmbiguous)
                status1 |= 0x08;
            return status1;
        }

        private delegate short ConversionDelegate(short tv);

        private void ConvertValues(ConversionDelegate cd)
        {
            SuspendTemperatureValueChangedHandling = true;
            if (HighAlarmLimit != AlarmDisabled)
                HighAlarmLimit = (short)Math.Min(cd(HighAlarmLimit), MaxTemperatureValue);
            Temperature = cd(Temperature);
            if (LowAlarmLimit != AlarmDisabled)
                LowAlarmLimit = (short)Math.Min(cd(LowAlarmLimit), MaxTemperatureValue);
            SuspendTemperatureValueChangedHandling = false;
        }

        private void radioButtonTemperatureUnits_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonFahrenheit.Checked && sender == radioButtonFahrenheit)
                ConvertValues(new ConversionDelegate(CelsiusToFahrenheit));
            else if (radioButtonCelsius.Checked && sender == radioButtonCelsius)
                ConvertValues(new ConversionDelegate(FahrenheitToCelsius));
        }

        private void checkBoxLocked_CheckedChanged(object sender, System.EventArgs e)
        {
            bool unlocked = !checkBoxLocked.Checked;
            numericUpDownHighAlarmLimit.Enabled = unlocked;
            numericUpDownLowAlarmLimit.Enabled = unlocked;
            groupBoxTemperatureUnits.Enabled = unlocked;
            numericUpDownAlarmDelay.Enabled = numericUpDownReportInterval.Enabled = unlocked;
        }

        private void timerOneSecond_Tick(object sender, System.EventArgs e)
        {
            currentState.OneSecondTick();
        }

        private void numericUpDownCurrentTemperature_ValueChanged(object sender, System.EventArgs e)
        {
            short maxValue = Units == TemperatureUnits.Fahrenheit ? (short)127 : FahrenheitToCelsius(127);
            short minValue = Units == TemperatureUnits.Fahrenheit ? MinTemperatureValue : FahrenheitToCelsius(MinTemperatureValue);

            if (Temperature > maxValue)
                Temperature = maxValue;
            else if (Temperature < minValue)
                Temperature = minValue;
            else if (!suspendTemperatureValueChangedHandling)
                currentState.TemperatureParametersChanged(false);
        }

        private void RecordAlarmLimitDelta()
        {
            if (keepDelta == 0)
                keepDelta = (short)Math.Max(MinAlarmLimitDelta, HighAlarmLimit - LowAlarmLimit);
            else if (!KeepAlarmLimitDelta)
                keepDelta = (short)Math.Min(MinAlarmLimitDelta, HighAlarmLimit - LowAlarmLimit);
        }

        private bool InALVC
        {
            set
            {
                if (value == true)
                {
                    inALVC = value;
                    truepp++;
                    return;
                }
                if (--truepp == 0)
                {
                    inALVC = value;
                }
            }
            get
            {
                return inALVC;
            }
        }

        const byte refVoltC1 = 253;

        short keepDelta = 0;
        short lastLowAlarmLimit;

        bool suspendTemperatureValueChangedHandling = false;
        protected int nTrue = 0;

        const byte defaultAveragePeriod = 10;
        const byte MaxAveragePeriod = 60;

        byte averagePeriod = defaultAveragePeriod;

        // handle the two alarm limit settings while one is changing
        bool inALVC;
        int truepp;

        // effect the temperature alarm limit setting automatically when the
        // delta changes too small
        private void numericUpDownHighAlarmLimit_ValueChanged(object sender, System.EventArgs e)
        {
            if (InALVC || suspendTemperatureValueChangedHandling) return;
            InALVC = true;

            RecordAlarmLimitDelta();
            short alarmDelta = KeepAlarmLimitDelta ? keepDelta : MinAlarmLimitDelta;

            // check alarm disable cases
            if (HighAlarmLimit == AlarmDisabled)
            {
                // limit high disabled. if low alarm is enabled and "one end" is disabled
                // keep delta
                if (LowAlarmLimit != AlarmDisabled && (KeepAlarmLimitDelta || HighAlarmLimit - LowAlarmLimit < MinAlarmLimitDelta))
                    LowAlarmLimit = (short)(HighAlarmLimit - alarmDelta);
            }
            else
            {
                // check for overlap
                int oldDelta = HighAlarmLimit - LowAlarmLimit;
                if (oldDelta < alarmDelta && LowAlarmLimit != AlarmDisabled)
                {
                    if (LowAlarmLimit == MinTemperatureValue)
                        HighAlarmLimit++;
                    else
                        LowAlarmLimit--;
                }
                else if (oldDelta > alarmDelta && KeepAlarmLimitDelta)
                    LowAlarmLimit++;
            }
            currentState.TemperatureParametersChanged(false);
            InALVC = false;
        }

        private void numericUpDownLowAlarmLimit_ValueChanged(object sender, System.EventArgs e)
        {
            if (InALVC || suspendTemperatureValueChangedHandling) return;
            InALVC = true;

            RecordAlarmLimitDelta();
            short alarmDelta = KeepAlarmLimitDelta ? keepDelta : MinAlarmLimitDelta;

            // check for overlap
            if (LowAlarmLimit >= HighAlarmLimit)
            {
                LowAlarmLimit = (short)(HighAlarmLimit - alarmDelta);
            }
            else
            {
                int oldDelta = HighAlarmLimit - LowAlarmLimit;
                if (oldDelta < alarmDelta)
                {
                    if (!KeepAlarmLimitDelta || HighAlarmLimit == AlarmDisabled)
                    {
                        LowAlarmLimit = LowAlarmLimit == HighAlarmLimit - 1 && lastLowAlarmLimit == AlarmDisabled ? (short)((int)HighAlarmLimit - (int)alarmDelta) : AlarmDisabled;
                    }
                    else
                        HighAlarmLimit++;
                }
                else if (oldDelta > alarmDelta && KeepAlarmLimitDelta && HighAlarmLimit != AlarmDisabled)
                    HighAlarmLimit--;
            }

            currentState.TemperatureParametersChanged(false);
            InALVC = false;
        }

        private TemperatureAlarmState currentState;

        abstract class TemperatureAlarmState
        {
            protected SmartRemoteManagerDevice srmDevice;
            public TemperatureAlarmState(SmartRemoteManagerDevice srmDevice) { this.srmDevice = srmDevice; }
            public virtual void Enter()
            {
                if (srmDevice.ReportInterval != 0 && srmDevice.dateTimePickerReportInterval.Value == DateTimePicker.MinDateTime)
                    ReportIntervalElapsed();
            }
            public virtual void OneSecondTick()
            { // timerOneSecond tick
                if (srmDevice.dateTimePickerReportInterval.Value > DateTimePicker.MinDateTime)
                    srmDevice.dateTimePickerReportInterval.Value = srmDevice.dateTimePickerReportInterval.Value.Subtract(TimeSpan.FromSeconds(1));
            }
            public virtual void ReportIntervalElapsed()
            { // dateTimePickerReportInterval rolls over
                srmDevice.dateTimePickerReportInterval.Value = DateTimePicker.MinDateTime.AddMinutes(srmDevice.ReportInterval);
            }
            public virtual void TemperatureParametersChanged(bool forceAlarm) { }
            public virtual void Exit() { }
        }

        class InRangeState : TemperatureAlarmState
        {
            bool sendReport;
            public InRangeState(SmartRemoteManagerDevice srmDevice) : base(srmDevice) { }
            public InRangeState(SmartRemoteManagerDevice srmDevice, bool sendReport) : this(srmDevice) { this.sendReport = sendReport; }
            public override void Enter()
            {
                srmDevice.numericUpDownCurrentTemperature.ForeColor = Color.Green;
                srmDevice.SetTemperatureStateButtonImage(TSBImageIndex.InRange);
                if (sendReport)
                    srmDevice.SendTemperatureReport(ReportType.None);
                srmDevice.OutOfRangeTime = DateTime.MinValue;  // Reset time
                base.Enter();
            }
            public override void TemperatureParametersChanged(bool forceAlarm)
            {
                if (srmDevice.TemperatureIsOutOfRange())
                {
                    if (forceAlarm || srmDevice.AlarmDelay == 0)
                        srmDevice.CurrentState = new OutOfRangeState(srmDevice);
                    else
                        srmDevice.CurrentState = new OutOfRangeTimingState(srmDevice);
                }
            }
            public override void ReportIntervalElapsed()
            {
                srmDevice.SendTemperatureReport(ReportType.PeriodicReport);
                base.ReportIntervalElapsed();
            }
            public override void Exit()
            {
                srmDevice.OutOfRangeTime = DateTime.Now; // Start timer  
            }
        }

        class OutOfRangeTimingState : TemperatureAlarmState
        {
            public OutOfRangeTimingState(SmartRemoteManagerDevice srmDevice) : base(srmDevice) { }
            public override void Enter()
            {
                srmDevice.SetTemperatureStateButtonImage(TSBImageIndex.OutOfRangeTiming);
                srmDevice.numericUpDownCurrentTemperature.ForeColor = Color.Yellow;
                // reset the alarm delay timer
                srmDevice.dateTimePickerAlarmDelay.Value = DateTimePicker.MinDateTime.AddMinutes(srmDevice.AlarmDelay);
                srmDevice.dateTimePickerAlarmDelay.Visible = true;
            }
            public override void OneSecondTick()
            {
                // decrement the alarm delay timer
                if (srmDevice.dateTimePickerAlarmDelay.Value > DateTimePicker.MinDateTime)
                    srmDevice.dateTimePickerAlarmDelay.Value = srmDevice.dateTimePickerAlarmDelay.Value.Subtract(TimeSpan.FromSeconds(1));
                // if the timer equals midnight (empty), raise the alarm
                if (srmDevice.dateTimePickerAlarmDelay.Value == DateTimePicker.MinDateTime)
                    srmDevice.CurrentState = new OutOfRangeState(srmDevice);

                base.OneSecondTick();
            }
            public override void ReportIntervalElapsed() { }
            public override void TemperatureParametersChanged(bool forceAlarm)
            {
                if (!srmDevice.TemperatureIsOutOfRange())
                    srmDevice.CurrentState = new InRangeState(srmDevice);
                else if (forceAlarm)
                    srmDevice.CurrentState = new OutOfRangeState(srmDevice);
            }
            public override void Exit()
            {
                // disable alarm delay timer
                srmDevice.dateTimePickerAlarmDelay.Visible = false;
            }
        }

        class OutOfRangeState : TemperatureAlarmState
        {
            short prevTemperature;
            ushort outOfRangeLimitTimer;
            const ushort OutOfRangeAlarmTimeThreshold = 300;    // 5 minutes
            public OutOfRangeState(SmartRemoteManagerDevice srmDevice) : base(srmDevice) { }
            public override void Enter()
            {
                srmDevice.SetTemperatureStateButtonImage(TSBImageIndex.OutOfRange);
                srmDevice.numericUpDownCurrentTemperature.ForeColor = Color.Red;
                SendTemperatureReport(false);
                base.Enter();
            }
            private void SendTemperatureReport(bool changeByOneDegree)
            {
                srmDevice.SendTemperatureReport(ReportType.OutOfRange | (changeByOneDegree ? ReportType.ChangeByOneDegree : ReportType.None));
                prevTemperature = srmDevice.Temperature;
            }
            public override void TemperatureParametersChanged(bool forceAlarm)
            {
                if (!srmDevice.TemperatureIsOutOfRange())
                    srmDevice.CurrentState = new InRangeState(srmDevice, true);
                else
                {    // send report 
                    if (forceAlarm || (srmDevice.Temperature != prevTemperature && !srmDevice.SimulateTempExThrottling))
                        SendTemperatureReport(forceAlarm ? false : true);
                }
            }
            public override void OneSecondTick()
            {
                if (++outOfRangeLimitTimer >= OutOfRangeAlarmTimeThreshold
                    && srmDevice.Temperature != prevTemperature)
                {
                    SendTemperatureReport(true);
                    outOfRangeLimitTimer = 0;
                }
                base.OneSecondTick();
            }
            public override void ReportIntervalElapsed()
            {
                srmDevice.SendTemperatureReport(ReportType.OutOfRange | ReportType.PeriodicReport);
                base.ReportIntervalElapsed();
            }
        }

        public enum TemperatureUnits { Fahrenheit, Centigrade }

        private void numericUpDownHighAlarmLimit_Leave(object sender, EventArgs e)
        {
        }

        private void dateTimePickerReportInterval_ValueChanged(object sender, EventArgs e)
        {
            if (ReportInterval != 0)
            {
                if (dateTimePickerReportInterval.Value == DateTimePicker.MinDateTime)
                    currentState.ReportIntervalElapsed();
            }
        }

        private void SetTemperatureStateButtonImage(TSBImageIndex index)
        {
            toolTipTemperatureState.SetToolTip(this.buttonTemperatureState, tsbToolTips[(int)index]);
            buttonTemperatureState.ImageIndex = (int)index;
        }

        private void checkBoxKeepDelta_CheckedChanged(object sender, EventArgs e)
        {
            keepDelta = 0;
            RecordAlarmLimitDelta();
        }

        private string[] tsbToolTips = new string[] {
			"Temperature is in range - Click to put out of range",
			"Temperature is out of range - Alarm Delay counting down - Click to expire immediately",
            "Temperature is out of range - Click to put in range"};

        private void PutTemperatureOutOfRange()
        {
            if (HighAlarmLimit != AlarmDisabled)
                Temperature = (short)(HighAlarmLimit + 1);
            else if (LowAlarmLimit != AlarmDisabled)
                Temperature = (short)(LowAlarmLimit - 1);
        }

        /// <summary>
        /// Handles AlarmLimit combinations properly. If both limits are in 
        /// use (not disabled) then the value is centered between the two.
        /// </summary>
        public void PutTemperatureInRange()
        {
            if (HighAlarmLimit != AlarmDisabled && LowAlarmLimit != AlarmDisabled)
            {
                short differential = (short)((HighAlarmLimit - LowAlarmLimit) / 2);
                Temperature = (short)(LowAlarmLimit + differential);
            }
            else if (HighAlarmLimit == AlarmDisabled)
                Temperature = (short)(LowAlarmLimit + 1);
            else if (LowAlarmLimit == AlarmDisabled)
                Temperature = (short)(HighAlarmLimit - 1);
        }

        private void buttonTemperatureState_Click(object sender, EventArgs e)
        {
            switch ((TSBImageIndex)buttonTemperatureState.ImageIndex)
            {
                case TSBImageIndex.InRange:
                    PutTemperatureOutOfRange();
                    break;
                case TSBImageIndex.OutOfRangeTiming:
                    this.dateTimePickerAlarmDelay.Value = DateTimePicker.MinDateTime;
                    break;
                case TSBImageIndex.OutOfRange:
                    PutTemperatureInRange();
                    break;
            }
        }

        private void numericUpDownReportInterval_ValueChanged(object sender, EventArgs e)
        {
            if (ReportInterval == 0)
            {
                dateTimePickerReportInterval.Visible = false;
                dateTimePickerReportInterval.Value = DateTimePicker.MinDateTime;
            }
            else
            {
                dateTimePickerReportInterval.Visible = true;
                dateTimePickerReportInterval.Value = DateTimePicker.MinDateTime.AddMinutes(ReportInterval);
            }
        }
    }
}
