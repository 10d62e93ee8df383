/*
 * Simulates a smart drawer registered for three device type ids, adding to LockDevice a track bar
 * that stands for how far the drawer is pulled out. The bar runs from 0 to 96, shown in quarter
 * inches. Moving it off 0 opens the drawer and returning it to 0 closes it. A host-set target
 * makes the device send a PastNotifyPosition exception when the bar reaches it. The command
 * handlers check configured failure conditions, reply through Connector, and can append the bar
 * position to the status reply.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Timers;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    [Serializable()]
    //change the device type values, if a new style of smart drawer is added
    [Device(DeviceDomainFlags.Anesthesia | DeviceDomainFlags.AnesthesiaES, (ushort)52, "Half Height Smart Accessible Matrix", DeviceBusType.PyxiBus)]
    [Device(DeviceDomainFlags.Anesthesia | DeviceDomainFlags.AnesthesiaES, (ushort)48, "Full Height Smart Accessible Matrix", DeviceBusType.PyxiBus)]
    [Device(DeviceDomainFlags.Anesthesia | DeviceDomainFlags.AnesthesiaES, (ushort)50, "Double Height Smart Accessible Matrix", DeviceBusType.PyxiBus)]
    public class SmartLockDevice : LockDevice
    {
        private System.ComponentModel.IContainer components;
        private TrackBar trackBarOpen;
        private ToolTip toolTipOpen;
        /// <summary>
        /// -1 for "don't notify"; 0 for "notify on open"; n for "notify on value==n"
        /// </summary>
        private int notifyPosition = -1;

        /// <summary>
        /// All three constructors call CommonInit, so the track bar and the button wiring exist
        /// however the device is created.
        /// </summary>
        public SmartLockDevice(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            CommonInit();
        }

        public SmartLockDevice()
        {
            CommonInit();
        }

        public SmartLockDevice(uint DeviceID, DeviceAttribute attr)
            : base(DeviceID, attr)
        {
            CommonInit();
        }

        private void CommonInit()
        {
            InitializeComponent();
            // Routes the inherited open/close button onto the track bar, so both paths go through
            // trackBarOpen_ValueChanged.
            buttonOpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
        }



        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        #region Windows Forms Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.trackBarOpen = new System.Windows.Forms.TrackBar();
            this.toolTipOpen = new ToolTip(components);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonOpenClosed
            // 
            this.buttonOpenClosed.Name = "buttonOpenClosed";
            // 
            // trackBarOpen
            // 
            this.trackBarOpen.Enabled = false;
            this.trackBarOpen.LargeChange = 6;
            this.trackBarOpen.Location = new System.Drawing.Point(8, 120);
            this.trackBarOpen.Maximum = 96;
            this.trackBarOpen.Name = "trackBarOpen";
            this.trackBarOpen.Size = new System.Drawing.Size(360, 45);
            this.trackBarOpen.TabIndex = 7;
            this.trackBarOpen.TickFrequency = 12;
            this.trackBarOpen.ValueChanged += new System.EventHandler(this.trackBarOpen_ValueChanged);
            // 
            // toolTipOpen
            // 
            this.toolTipOpen.AutomaticDelay = 0;
            this.toolTipOpen.AutoPopDelay = 32767;
            this.toolTipOpen.ShowAlways = true;
            // 
            // SmartLockDevice
            // 
            this.Controls.Add(this.trackBarOpen);
            this.Name = "SmartLockDevice";
            this.Size = new System.Drawing.Size(834, 346);
            this.Controls.SetChildIndex(this.trackBarOpen, 0);
            this.Controls.SetChildIndex(this.buttonOpenClosed, 0);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        #region Smart Stuff
        /// <summary>
        /// The tooltip shows the raw position and its length in inches; for example, 10 becomes 10
        /// - 2.5". Reaching 0 closes an open drawer and leaves the bar enabled only while unlocked.
        /// It also drops any non-zero target, while a target of 0 stays. Any non-zero value on a
        /// closed drawer opens it.
        /// </summary>
        private void trackBarOpen_ValueChanged(object sender, EventArgs e)
        {
            int pos = trackBarOpen.Value;
            string text = pos.ToString() + " - " + (pos * 0.25).ToString() + "\"";
            toolTipOpen.SetToolTip(trackBarOpen, text);

            if (trackBarOpen.Value == 0)
            {
                if (open)
                    ToggleOpenClosed();
                trackBarOpen.Enabled = unlocked;

                if (notifyPosition != 0)
                    notifyPosition = -1;
            }
            else if (!open)
            {
                ToggleOpenClosed();
            }

            // Checked after every value change, including the return to 0.
            CheckNotifyPosition();
        }

        /// <summary>
        /// Sets the bar to 1 when open is already true and to 0 otherwise. The ValueChanged handler
        /// then does the actual opening or closing.
        /// </summary>
        private void buttonOpenClosed_Click(object sender, EventArgs e)
        {
            if (open)
                trackBarOpen.Value = 1;
            else
                trackBarOpen.Value = 0;
        }


        /// <summary>
        /// Reports the current bar position to the host as one byte.
        /// </summary>
        private void OnAtTarget()
        {
            byte pos = (byte)this.trackBarOpen.Value;
            Connector.SendException(DeviceID, ExceptionType.PastNotifyPosition, new object[] { pos });
        }

        /// <summary>
        /// A numeric target fires once: for example, with a target of 24, moving from 20 to 24
        /// sends the exception and resets the target to -1. A target of 0 fires on every change and
        /// is never cleared.
        /// </summary>
        private void CheckNotifyPosition()
        {
            if ((notifyPosition == 0) || ((notifyPosition != -1) && (trackBarOpen.Value >= notifyPosition)))
            {
                OnAtTarget();
                if (notifyPosition != 0)
                    notifyPosition = -1;
            }
        }

        /// <summary>
        /// The bar is set to 1 only after open is already true, so its ValueChanged handler does
        /// not toggle the drawer a second time. Nothing happens if the drawer is already open, or
        /// if the base call did not open it.
        /// </summary>
        protected override void ForceOpen()
        {
            if (!open)
            {
                base.ForceOpen();
                if (open)
                {
                    this.trackBarOpen.Enabled = true;
                    this.trackBarOpen.Value = 1;
                }
            }
        }

        #endregion

        #region Messaging

        /// <summary>
        /// Returns the base status bytes, plus the bar position as one extra trailing byte when
        /// getPos is set; for example, a 2-byte base status becomes 3 bytes.
        /// </summary>
        protected byte[] GetStatus(bool getS1, bool getPos)
        {
            byte[] ret;
            byte position;

            ret = GetStatus(getS1);
            position = (byte)this.trackBarOpen.Value;

            ArrayList retList = new ArrayList(ret.Length + (getPos ? 1 : 0));
            retList.AddRange(ret);

            if (getPos)
            {
                retList.Add(position);
            }

            return (byte[])retList.ToArray(typeof(byte));
        }

        // Command Handlers
        public override void DCHUnlockDevice(byte[] commandMessage)
        {
            ErrorCode errCode = ErrorCode.Success;
            if (failureConditions.ShouldFail(DeviceFailureType.Open, out errCode))
            {
                Connector.SendCommandReply(errCode, new Object[] { (byte)0x00 });  //Generic error until firmware-specific error codes arrive
                return;
            }
            Connector.SendCommandReply(ErrorCode.Success, new Object[] { GetStatus(false, false) });
            SetUnlocked(true);
            this.trackBarOpen.Enabled = true;
            OnStatusChange();
        }

        /// <summary>
        /// After locking, the bar stays usable only if the drawer is open, so an open drawer can
        /// still be pushed closed.
        /// </summary>
        public override void DCHLockDevice(byte[] commandMessage)
        {
            //DCHLockDevice() arguments = none

            ErrorCode errCode = ErrorCode.Success;
            if (failureConditions.ShouldFail(DeviceFailureType.Close, out errCode))
            {
                Connector.SendCommandReply(errCode, new Object[] { (byte)0x00 });   //Generic error until firmware-specific error codes arrive
                return;
            }
            Connector.SendCommandReply(ErrorCode.Success, new Object[] { GetStatus(false, false) });
            SetUnlocked(false);
            this.trackBarOpen.Enabled = open;
            OnStatusChange();
        }

        /// <summary>
        /// Takes the target from the byte at index 2 of the command, with no range check, and
        /// acknowledges it with an empty reply.
        /// </summary>
        public void DCHSetDrawerTarget(byte[] commandMessage)
        {
            //DCHSetDrawerTarget() arguments = byte position

            notifyPosition = commandMessage[2];
            Connector.SendCommandReply(ErrorCode.Success, null);
        }
        /// <summary>
        /// The full status reply includes S1 and the position byte.
        /// </summary>
        public override void DCHGetStatus(byte[] commandMessage)
        {
            //DCHGetStatus() arguments = none

            Connector.SendCommandReply(ErrorCode.Success, new Object[] { GetStatus(true, true) });
        }
        #endregion
    }

}
