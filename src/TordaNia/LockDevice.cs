using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// Base of the devices with a latch the station unlocks (DU) and locks (DL): the device can be
    /// opened by the user while it is unlocked, or unlocked with its key. Opening and closing it
    /// sends DeviceOpened and DeviceClosed.
    /// </summary>
    [Serializable]
    public class LockDevice : DeviceControl, ILockDevice
    {
        protected Button buttonOpenClosed;
        protected ToolTip toolTipOpenClosed;
        protected bool open;
        protected bool unlocked;
        protected bool keyUnlocked;

        public LockDevice()
        {
            InitializeComponent();
        }

        public LockDevice(uint DeviceID, DeviceAttribute attr)
            : base(DeviceID, attr)
        {
            InitializeComponent();
        }

        public LockDevice(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            InitializeComponent();
            open = info.GetBoolean("Open");
            unlocked = info.GetBoolean("Unlocked");
            UpdateButton();
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Open", open);
            info.AddValue("Unlocked", unlocked);
        }

        public bool IsOpen()
        {
            return open;
        }

        public bool IsUnlocked()
        {
            return unlocked;
        }

        protected virtual void SetUnlocked(bool unlocked)
        {
            this.unlocked = unlocked;
            UpdateButton();
        }

        /// <summary>
        /// Opens a closed device or closes an open one, and tells the station.
        /// </summary>
        protected void ToggleOpenClosed()
        {
            open = !open;
            UpdateButton();
            OnOpenClosedChanged();
            OnStatusChange();
        }

        protected virtual void OnOpenClosedChanged()
        {
            SendDeviceLatchException(open ? ExceptionType.DeviceOpened : ExceptionType.DeviceClosed);
        }

        protected virtual void SendDeviceLatchException(ExceptionType type)
        {
            Connector.SendException(DeviceID, type);
        }

        /// <summary>
        /// Status byte: 0x80 locked, 0x40 open; with getS1 a second byte, 0x01 unlocked by the station.
        /// </summary>
        protected byte[] GetStatus(bool getS1)
        {
            byte status = (byte)((unlocked || keyUnlocked ? 0 : 0x80) | (open ? 0x40 : 0));
            return getS1 ? new[] { status, (byte)(unlocked ? 0x01 : 0) } : new[] { status };
        }

        public virtual void DCHGetStatus(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, new object[] { GetStatus(true) });
        }

        public virtual void DCHUnlockDevice(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, new object[] { GetStatus(false) });
            SetUnlocked(true);
            OnStatusChange();
        }

        public virtual void DCHLockDevice(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, new object[] { GetStatus(false) });
            SetUnlocked(false);
            OnStatusChange();
        }

        protected override void ForceOpen()
        {
            if (!open)
                ToggleOpenClosed();
        }

        public override void CloseAll()
        {
            if (open)
                buttonOpenClosed.PerformClick();
        }

        /// <summary>
        /// Opens the device as the user would when the station or the key has unlocked it.
        /// </summary>
        public void OpenIfUnlocked()
        {
            if (!open && (unlocked || keyUnlocked))
                buttonOpenClosed.PerformClick();
        }

        private void UpdateButton()
        {
            buttonOpenClosed.Text = open ? "Open" : "Closed";
            buttonOpenClosed.ForeColor = open ? Color.Green : Color.Red;
            buttonOpenClosed.Enabled = open || unlocked || keyUnlocked;
            toolTipOpenClosed.SetToolTip(buttonOpenClosed, open ? "Click to Close" : (buttonOpenClosed.Enabled ? "Click to Open" : "Device is Locked"));
        }

        private void buttonOpenClosed_Click(object sender, EventArgs e)
        {
            ToggleOpenClosed();
        }

        private void InitializeComponent()
        {
            this.buttonOpenClosed = new System.Windows.Forms.Button();
            this.toolTipOpenClosed = new System.Windows.Forms.ToolTip();
            this.SuspendLayout();
            // 
            // buttonOpenClosed
            // 
            this.buttonOpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonOpenClosed.Enabled = false;
            this.buttonOpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonOpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonOpenClosed.Location = new System.Drawing.Point(8, 80);
            this.buttonOpenClosed.Name = "buttonOpenClosed";
            this.buttonOpenClosed.Size = new System.Drawing.Size(104, 26);
            this.buttonOpenClosed.Text = "Closed";
            this.buttonOpenClosed.UseVisualStyleBackColor = false;
            this.buttonOpenClosed.Click += new System.EventHandler(this.buttonOpenClosed_Click);
            // 
            // toolTipOpenClosed
            // 
            this.toolTipOpenClosed.AutomaticDelay = 250;
            // 
            // LockDevice
            // 
            this.Controls.Add(this.buttonOpenClosed);
            this.Name = "LockDevice";
            this.ResumeLayout(false);
        }
    }
}
