/*
 * Simulates the base unit as a list of transmitter IDs, each shown as a button. Clicking a button
 * sends the host a button-press exception with that ID, the configuration command replies with the
 * list, and cue texts appear as tooltips on the buttons. Only the ID list is serialized; the cues
 * are not, so they must be set again after loading.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Forms;
using PyxiSimLib;

namespace TordaNia
{
    /// <summary>
    /// The JITrBUD base unit: it knows the IDs of its transmitters (the button boards on the bins) and
    /// passes their button presses to the host.
    /// </summary>
    [Serializable]
    [Device(DeviceDomainFlags.ControlPoint | DeviceDomainFlags.Supply, 0x20, "JITrBUD Base Unit", DeviceBusType.PyxiBus)]
    public class JITrBUDBaseUnitDevice : DeviceControl
    {
        /// <summary>
        /// IDs are kept in the order added, and both the configuration reply and the buttons follow
        /// this order.
        /// </summary>
        private readonly List<uint> transmitters = new List<uint>();
        private Dictionary<uint, string> cues;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label labelTransmitters;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelTransmitters;
        private System.Windows.Forms.NumericUpDown numericUpDownTransmitterID;
        private System.Windows.Forms.Button buttonAddTransmitter;
        private System.Windows.Forms.ToolTip toolTipCues;

        #region Serialization

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Transmitters", transmitters.ToArray());
        }

        public JITrBUDBaseUnitDevice(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The controls must exist before AddTransmitter runs, because it adds a button to the
            // panel.
            InitializeComponent();
            foreach (uint transmitterID in (uint[])info.GetValue("Transmitters", typeof(uint[])))
                AddTransmitter(transmitterID);
        }

        #endregion

        #region Construction

        public JITrBUDBaseUnitDevice()
        {
            InitializeComponent();
        }

        public JITrBUDBaseUnitDevice(uint DeviceID, DeviceAttribute attr)
            : base(DeviceID, attr)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Takes the device attribute registered for the JITrBUD device type.
        /// </summary>
        public JITrBUDBaseUnitDevice(uint DeviceID)
            : this(DeviceID, DeviceFactory.GetDeviceTypeInfo(DeviceTypes.DEVICE_TYPE_JITTERBUG).Attribute)
        {
        }

        #endregion

        /// <summary>
        /// Adds the ID without checking for a duplicate; the Add Transmitter button checks with
        /// HasTransmitter first. The button's Tag holds the ID for the click and cue lookups.
        /// </summary>
        public void AddTransmitter(uint transmitterID)
        {
            transmitters.Add(transmitterID);
            Button button = new Button();
            button.Size = new System.Drawing.Size(96, 24);
            button.Tag = transmitterID;
            button.Text = transmitterID.ToString();
            button.Click += new EventHandler(transmitter_Click);
            flowLayoutPanelTransmitters.Controls.Add(button);
            SetCue(button);
        }

        public bool HasTransmitter(uint transmitterID)
        {
            return transmitters.Contains(transmitterID);
        }

        /// <summary>
        /// Inventory cues by transmitter ID, shown on the transmitters' buttons; null for none.
        /// </summary>
        public Dictionary<uint, string> JITrBudCues
        {
            set
            {
                cues = value;
                // The panel holds only transmitter buttons, so each control can be cast and its
                // cue refreshed. Setting null clears every tooltip.
                foreach (Button button in flowLayoutPanelTransmitters.Controls)
                    SetCue(button);
            }
        }

        /// <summary>
        /// Get configuration: the reply is the number of transmitters and their IDs.
        /// </summary>
        public void DCHGetConfiguration(byte[] commandMessage)
        {
            List<object> reply = new List<object>();
            // The count goes out as a single byte, followed by each ID as a uint.
            reply.Add((byte)transmitters.Count);
            foreach (uint transmitterID in transmitters)
                reply.Add(transmitterID);
            Connector.SendCommandReply(ErrorCode.Success, reply.ToArray());
        }

        private void SetCue(Button button)
        {
            string cue = null;
            if (cues != null)
                cues.TryGetValue((uint)button.Tag, out cue);
            // A null cue, from having no dictionary or from an ID missing from it, leaves the
            // button without a tooltip.
            toolTipCues.SetToolTip(button, cue);
        }

        private void transmitter_Click(object sender, EventArgs e)
        {
            Connector.SendException(DeviceID, ExceptionType.JITrBUDButtonPress, (uint)((Button)sender).Tag);
        }

        private void buttonAddTransmitter_Click(object sender, EventArgs e)
        {
            // The up-down runs from 1 to uint.MaxValue, because a Maximum of -1,0,0,0 is
            // 0xFFFFFFFF, so the cast cannot overflow. An ID already present is ignored.
            uint transmitterID = (uint)numericUpDownTransmitterID.Value;
            if (!HasTransmitter(transmitterID))
                AddTransmitter(transmitterID);
        }

        #region Component Designer generated code

        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip, which is disposed with it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.labelTransmitters = new System.Windows.Forms.Label();
            this.flowLayoutPanelTransmitters = new System.Windows.Forms.FlowLayoutPanel();
            this.numericUpDownTransmitterID = new System.Windows.Forms.NumericUpDown();
            this.buttonAddTransmitter = new System.Windows.Forms.Button();
            this.toolTipCues = new System.Windows.Forms.ToolTip(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransmitterID)).BeginInit();
            this.SuspendLayout();
            // 
            // labelTransmitters
            // 
            this.labelTransmitters.Location = new System.Drawing.Point(8, 80);
            this.labelTransmitters.Name = "labelTransmitters";
            this.labelTransmitters.Size = new System.Drawing.Size(240, 24);
            this.labelTransmitters.TabIndex = 5;
            this.labelTransmitters.Text = "Transmitters (click to press):";
            // 
            // flowLayoutPanelTransmitters
            // 
            this.flowLayoutPanelTransmitters.AutoScroll = true;
            this.flowLayoutPanelTransmitters.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.flowLayoutPanelTransmitters.Location = new System.Drawing.Point(8, 104);
            this.flowLayoutPanelTransmitters.Name = "flowLayoutPanelTransmitters";
            this.flowLayoutPanelTransmitters.Size = new System.Drawing.Size(416, 200);
            this.flowLayoutPanelTransmitters.TabIndex = 6;
            // 
            // numericUpDownTransmitterID
            // 
            this.numericUpDownTransmitterID.Location = new System.Drawing.Point(8, 316);
            this.numericUpDownTransmitterID.Maximum = new decimal(new int[] {
            -1,
            0,
            0,
            0});
            this.numericUpDownTransmitterID.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownTransmitterID.Name = "numericUpDownTransmitterID";
            this.numericUpDownTransmitterID.Size = new System.Drawing.Size(104, 22);
            this.numericUpDownTransmitterID.TabIndex = 7;
            this.numericUpDownTransmitterID.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // buttonAddTransmitter
            // 
            this.buttonAddTransmitter.Location = new System.Drawing.Point(120, 315);
            this.buttonAddTransmitter.Name = "buttonAddTransmitter";
            this.buttonAddTransmitter.Size = new System.Drawing.Size(128, 24);
            this.buttonAddTransmitter.TabIndex = 8;
            this.buttonAddTransmitter.Text = "Add Transmitter";
            this.buttonAddTransmitter.Click += new System.EventHandler(this.buttonAddTransmitter_Click);
            // 
            // toolTipCues
            // 
            this.toolTipCues.AutoPopDelay = 10000;
            this.toolTipCues.InitialDelay = 250;
            this.toolTipCues.ShowAlways = true;
            // 
            // JITrBUDBaseUnitDevice
            // 
            this.Controls.Add(this.buttonAddTransmitter);
            this.Controls.Add(this.numericUpDownTransmitterID);
            this.Controls.Add(this.flowLayoutPanelTransmitters);
            this.Controls.Add(this.labelTransmitters);
            this.Name = "JITrBUDBaseUnitDevice";
            this.Controls.SetChildIndex(this.labelTransmitters, 0);
            this.Controls.SetChildIndex(this.flowLayoutPanelTransmitters, 0);
            this.Controls.SetChildIndex(this.numericUpDownTransmitterID, 0);
            this.Controls.SetChildIndex(this.buttonAddTransmitter, 0);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownTransmitterID)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
