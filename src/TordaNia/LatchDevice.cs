using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// A device that the host pops open (a latched drawer) and the user closes by clicking its
    /// Open/Closed button. Derived devices open their own drawer in SendPopCommandResponse.
    /// </summary>
    [Serializable]
    public class LatchDevice : DeviceControl
    {
        protected System.Windows.Forms.Button buttonOpenClosed;
        private System.Windows.Forms.ToolTip toolTipOpenClosed;
        private System.ComponentModel.IContainer components;

        protected bool open;

        public LatchDevice()
        {
            InitializeComponent();
        }

        public LatchDevice(uint DeviceID, DeviceAttribute attr) : base(DeviceID, attr)
        {
            InitializeComponent();
        }

        public LatchDevice(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            InitializeComponent();
        }

        protected void PopDevice()
        {
            SetOpen(true);
            OnStatusChange();
        }

        protected void SetOpen(bool open)
        {
            buttonOpenClosed.Text = open ? "Open" : "Closed";
            buttonOpenClosed.Enabled = open;
            buttonOpenClosed.ForeColor = open ? Color.Green : Color.Red;
            this.open = open;
            toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, open ? "Click to Close" : "Device is Closed");
        }

        public override void CloseAll()
        {
            if (open)
            {
                buttonOpenClosed.PerformClick();
            }
        }

        /// <summary>
        /// Answers a pop: forCommand replies to the host's command, otherwise the device is opened
        /// by the simulator (a pop in progress or Force Open).
        /// </summary>
        public virtual void SendPopCommandResponse(bool forCommand, ErrorCode ec)
        {
            if (forCommand)
            {
                Connector.SendCommandReply(ec, new Object[] { (byte)(open ? 1 : 0) });
            }
        }

        public virtual void DCHPopDevice(byte[] commandMessage)
        {
            if (open)
            {
                SendPopCommandResponse(true, ErrorCode.DrawerOpen);
                return;
            }

            Connector.SendCommandReply(ErrorCode.CommandInProgress);

            // Simulate the time to pop.
            System.Threading.Thread.Sleep(300);
            ErrorCode ec;
            if (!failureConditions.ShouldFail(DeviceFailureType.Open, out ec))
            {
                PopDevice();
                SendPopCommandResponse(false, ec);
            }

            Connector.SendException(DeviceID, ExceptionType.CommandCompleted, new Object[] { (ushort)ec });
        }

        public virtual void DCHGetStatus(byte[] commandMessage)
        {
            Connector.SendCommandReply(ErrorCode.Success, new Object[] { (byte)(open ? 1 : 0) });
        }

        protected override void ForceOpen()
        {
            if (!open)
            {
                PopDevice();
                SendPopCommandResponse(false, ErrorCode.Success);
                Connector.SendException(DeviceID, ExceptionType.DeviceOpened, null);
            }
        }

        protected virtual void OnDeviceClosed()
        {
            SetOpen(false);
            Connector.SendException(DeviceID, ExceptionType.DeviceClosed, null);

            // If a close failure is configured, the device pops open again
            ErrorCode ec;
            if (failureConditions.ShouldFail(DeviceFailureType.Close, out ec))
            {
                BeginInvoke(new Action(ForceOpen));
            }
        }

        private void buttonOpenClosed_Click(object sender, EventArgs e)
        {
            // Ignore if closed.
            if (open)
            {
                OnDeviceClosed();
            }
        }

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
            this.components = new System.ComponentModel.Container();
            this.buttonOpenClosed = new System.Windows.Forms.Button();
            this.toolTipOpenClosed = new System.Windows.Forms.ToolTip(this.components);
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
            this.buttonOpenClosed.Size = new System.Drawing.Size(75, 23);
            this.buttonOpenClosed.TabIndex = 7;
            this.buttonOpenClosed.Text = "Closed";
            this.buttonOpenClosed.UseVisualStyleBackColor = false;
            this.buttonOpenClosed.Click += new System.EventHandler(this.buttonOpenClosed_Click);
            // 
            // toolTipOpenClosed
            // 
            this.toolTipOpenClosed.AutomaticDelay = 250;
            this.toolTipOpenClosed.AutoPopDelay = 5000;
            this.toolTipOpenClosed.InitialDelay = 250;
            this.toolTipOpenClosed.ReshowDelay = 50;
            this.toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, "Device is Closed");
            // 
            // LatchDevice
            // 
            this.Controls.Add(this.buttonOpenClosed);
            this.Name = "LatchDevice";
            this.ResumeLayout(false);
        }
    }
}
