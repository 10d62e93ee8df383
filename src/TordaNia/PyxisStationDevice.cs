/*
 * Simulates a four-door controller as a WinForms control, registered for device types 14 and 131.
 * Each door's open state is held only in its button caption ("Open" or "Closed"). Incoming
 * commands go to the DCH handlers, which read that state as a flag byte or pop doors open, and
 * every reply goes through Connector. Closing happens only through the UI: clicking an open button
 * closes it and sends a DoorClosed exception. If a close failure is configured, the door is then
 * reopened asynchronously. For type 131, four "Installed" check boxes are stored in the device set
 * file and reported by the door-configuration command.
 */
using System;
using System.Linq;
using BraraZo.Dispensing.DeviceManagement;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.Drawing;
using BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux;

namespace TordaNia
{
    /// <summary>
    /// The two attributes register this class under type numbers 14 and 131, and CommonInit and
    /// DCHGetDoorConfiguration branch on DeviceType against those same two values.
    /// </summary>
    [Serializable()]
    [DeviceAttribute(DeviceDomainFlags.MedStation | DeviceDomainFlags.Davinci, 14, "Pyxis Station Door Controller", DeviceBusType.PyxiBus)]
    [DeviceAttribute((DeviceDomainFlags.Davinci), 131, "MedCart Tall Aux Door Controller", DeviceBusType.MedCart)]
    public class PyxisStationDevice : DeviceControl
    {


        private Label labelDoor1;
        private Label labelDoor2;
        private Label labelDoor3;
        private Label labelDoor4;

        /// <summary>
        /// Each button's Text is the door state read by IsOpen and written by SetOpen; a button is
        /// enabled only while its door is open, so clicking it can close a door but never open one.
        /// </summary>
        protected Button buttonDoor1OpenClosed;
        protected Button buttonDoor2OpenClosed;
        protected Button buttonDoor3OpenClosed;
        protected Button buttonDoor4OpenClosed;

        /// <summary>
        /// Set on right mouse-up to the door button under the cursor, or null if there is none;
        /// ForceOpen then pops only that door, or all doors when it is null.
        /// </summary>
        protected Button buttonForceOpen;
        private ToolTip toolTipOpenClosed;


        /// <summary>
        /// This constructor is used when reading the device from a device set file.
        /// </summary>
        public PyxisStationDevice(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            // CommonInit must run first because InitializeComponent creates the check boxes read
            // below; without it these lines would dereference null fields.
            CommonInit();

            // All four reads share one try, so a missing key stops the rest: if "Door3Installed"
            // is absent, doors 1 and 2 are read while 3 and 4 keep the designer default of
            // checked.
            try {
                checkBoxInstalled1.Checked = info.GetBoolean("Door1Installed");
                checkBoxInstalled2.Checked = info.GetBoolean("Door2Installed");
                checkBoxInstalled3.Checked = info.GetBoolean("Door3Installed");
                checkBoxInstalled4.Checked = info.GetBoolean("Door4Installed");
            }
            catch (SerializationException) { // this is what happens when the value doesn't exist in the set file
            }
        }

        /// <summary>
        /// This constructor is used by the serialization utility to create the device.
        /// </summary>
        public PyxisStationDevice()
            : base()
        {
            CommonInit();
        }

        /// <summary>
        /// Like the other constructors, this one builds and wires the controls through CommonInit.
        /// </summary>
        public PyxisStationDevice(uint DeviceID, DeviceAttribute attr) 
            : base(DeviceID, attr)
        {
            CommonInit();
        }


        /// <summary>
        /// The keys written here must match those read by the deserialization constructor, or saved
        /// values are silently ignored on load.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            info.AddValue("Door1Installed", checkBoxInstalled1.Checked);
            info.AddValue("Door2Installed", checkBoxInstalled2.Checked);
            info.AddValue("Door3Installed", checkBoxInstalled3.Checked);
            info.AddValue("Door4Installed", checkBoxInstalled4.Checked);
        }

        
        /// <summary>
        /// Checked means the door is reported as installed by DCHGetDoorConfiguration; all four
        /// start checked by default.
        /// </summary>
        private CheckBox checkBoxInstalled1;
        private CheckBox checkBoxInstalled2;
        private CheckBox checkBoxInstalled3;
        private CheckBox checkBoxInstalled4;
        /// <summary>
        /// Owns the tooltip created in InitializeComponent and is disposed in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;


        /// <summary>
        /// Initializes the door control. The "Installed" check boxes are only shown for the MedCart Tall Aux
        /// door controller, and the open/closed buttons are wired to the close handler.
        /// </summary>
        private void CommonInit()
        {
            // Must come before the lines below, which use controls this call creates.
            InitializeComponent();

            // For type 14 the boxes are hidden, but they are still saved and loaded with the rest
            // of the device.
            checkBoxInstalled1.Visible = DeviceType == 131; //Tall Auxiliary MedCart door
            checkBoxInstalled2.Visible = DeviceType == 131;
            checkBoxInstalled3.Visible = DeviceType == 131;
            checkBoxInstalled4.Visible = DeviceType == 131;

            // set open/close button click events
            buttonDoor1OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
            buttonDoor2OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
            buttonDoor3OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
            buttonDoor4OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);

        }

        /// <summary>
        /// Allows the device to have it's doors "clicked" closed before PyxiSim closes.
        /// </summary>
        public override void CloseAll()
        {
            // Each click goes through buttonOpenClosed_Click, which acts only on open doors, so
            // only doors that are open get closed and send DoorClosed.
            buttonDoor1OpenClosed.PerformClick();
            buttonDoor2OpenClosed.PerformClick();
            buttonDoor3OpenClosed.PerformClick();
            buttonDoor4OpenClosed.PerformClick();
        }

        #region Command Handling

        /// <summary>
        /// This is used to handle an open door command for any type of door.
        /// </summary>
        /// <param name="commandMessage">output parameter list is (StatusMask)</param>
        public virtual void DCHOpenDoor(byte[] commandMessage)
        {
            ErrorCode status = ErrorCode.Success;
            // Byte 2 is the door bitmask; for example, 0x05 selects Door1 and Door3.
            Doors doorsToOpen = (Doors)commandMessage[2];

            // ShouldFail writes the status through its out parameter. On a configured open failure
            // no door pops, but a reply is still sent with the failure status and the unchanged
            // flags.
            failureConditions.ShouldFail(DeviceFailureType.Open, out status);
            if (status == ErrorCode.Success)
            {
                // No DoorOpened exceptions are sent here because the command reply already carries
                // the new door status.
                PopDoors(doorsToOpen, false);
            }

            // The status byte is read after popping, so it includes the doors just opened.
            Connector.SendCommandReply(status, new object[] { 
                GetDoorStatus() 
            });
        }

        /// <summary>
        /// Pops open the doors specified.
        /// </summary>
        protected void PopDoors(Doors doors, bool sendException)
        {
            // Each bit is tested on its own: All (0x0F) pops all four doors, and bits above 0x08
            // are ignored.
            if ((doors & Doors.Door1) != 0) PopDevice(buttonDoor1OpenClosed, sendException);
            if ((doors & Doors.Door2) != 0) PopDevice(buttonDoor2OpenClosed, sendException);
            if ((doors & Doors.Door3) != 0) PopDevice(buttonDoor3OpenClosed, sendException);
            if ((doors & Doors.Door4) != 0) PopDevice(buttonDoor4OpenClosed, sendException);
        }

        /// <summary>
        /// Pops open the device, setting the state if it is currently closed.
        /// </summary>
        protected void PopDevice(Button button, bool sendException)
        {
            // A door that is already open is not touched and sends no exception, but
            // OnStatusChange still runs.
            if (!IsOpen(button))
            {
                SetOpen(button, true);
                if (sendException) Connector.SendException(DeviceID, ExceptionType.DoorOpened, GetDoorNumber(button));
            }
            OnStatusChange();
        }

        /// <summary>
        /// Given the location of the current mouse cursor, this function returns the first button
        /// for which the current mouse cursor is within its bounds.
        /// </summary>
        protected Button GetClickButton()
        {
            Button button = null;
            // Control.MousePosition is in screen coordinates, so it is converted to this control's
            // client coordinates to compare with the buttons' Bounds.
            Point cursor = this.PointToClient(Control.MousePosition);

            if (buttonDoor1OpenClosed.Bounds.Contains(cursor)) button = buttonDoor1OpenClosed;
            else if (buttonDoor2OpenClosed.Bounds.Contains(cursor)) button = buttonDoor2OpenClosed;
            else if (buttonDoor3OpenClosed.Bounds.Contains(cursor)) button = buttonDoor3OpenClosed;
            else if (buttonDoor4OpenClosed.Bounds.Contains(cursor)) button = buttonDoor4OpenClosed;
            
            // Null when the cursor is over none of the four buttons; the first match wins in door
            // order.
            return button;
        }

        /// <summary>
        /// Returns the door number (1-based index) associated with the given door button.
        /// </summary>
        protected byte GetDoorNumber(Button button)
        {
            // Returns 0 for any button other than the four door buttons.
            byte doorNum = 0;
            if (button == buttonDoor1OpenClosed) doorNum = 1;
            else if (button == buttonDoor2OpenClosed) doorNum = 2;
            else if (button == buttonDoor3OpenClosed) doorNum = 3;
            else if (button == buttonDoor4OpenClosed) doorNum = 4;
            
            return doorNum;
        }

        /// <summary>
        /// Given the passed door value, this function returns the proper open/closed button that will represent and control the device.
        /// </summary>
        /// <param name="door">Device number to find button for.</param>
        protected Button GetDoorButton(Doors door)
        {
            Button button = null;
            // Matches exact values only, so None or a combination such as Door1 | Door2 returns
            // null.
            switch (door)
            {
                case Doors.Door1:
                    button = this.buttonDoor1OpenClosed;
                    break;
                case Doors.Door2:
                    button = this.buttonDoor2OpenClosed;
                    break;
                case Doors.Door3:
                    button = this.buttonDoor3OpenClosed;
                    break;
                case Doors.Door4:
                    button = this.buttonDoor4OpenClosed;
                    break;
            }

            return button;
        }

        /// <summary>
        /// Door n uses bit n-1; the same layout is used by the open-command mask and by the flag
        /// byte from GetDoorStatus.
        /// </summary>
        [Flags]
        public enum Doors : byte
        {
            None = 0,

            Door1 = (1 << 0),
            Door2 = (1 << 1),
            Door3 = (1 << 2),
            Door4 = (1 << 3),

            /// <summary>
            /// Evaluates to 0x0F, since None adds no bits.
            /// </summary>
            All = None | Door1 | Door2 | Door3 | Door4
        }

        #endregion

        #region Helper Routines

        /// <summary>
        /// Indicates if the device is open.
        /// </summary>
        protected bool IsOpen(Button button)
        {
            // State is read back from the caption text, so this literal must stay identical to the
            // one SetOpen writes.
            return button.Text == "Open";
        }

        /// <summary>
        /// Sets the current open state of the device.
        /// </summary>
        protected void SetOpen(Button button, bool open)
        {
            button.Text = open ? "Open" : "Closed";
            // A closed door's button is disabled, so the user can only close doors, never open
            // them.
            button.Enabled = open; // enabled = able to click to close
            button.ForeColor = open ? Color.Green : Color.Red;
            toolTipOpenClosed.SetToolTip(button, open ? "Click to Close" : "Device is Closed");
        }

        /// <summary>
        /// Returns flags indicating the current door status.
        /// </summary>
        protected byte GetDoorStatus()
        {
            // For example, with doors 2 and 4 open this gives 0x02 | 0x08 = 0x0A.
            Doors doorFlags = Doors.None;
            if (IsOpen(buttonDoor1OpenClosed)) doorFlags |= Doors.Door1;
            if (IsOpen(buttonDoor2OpenClosed)) doorFlags |= Doors.Door2;
            if (IsOpen(buttonDoor3OpenClosed)) doorFlags |= Doors.Door3;
            if (IsOpen(buttonDoor4OpenClosed)) doorFlags |= Doors.Door4;
            
            return (byte)doorFlags;
        }

        #endregion

        #region COMMAND HANDLERS

        /// <summary>
        /// This is the handler for a "get door configuration" command for a door device.
        /// 
        /// This command supports devices with more than one door.  For such devices, the response message
        /// contains data indicating the presence or absence of each door.  For devices with only one door,
        /// the flags indicate whether the door is present.
        /// </summary>
        /// <param name="commandMessage">Parameters (none)</param>
        public virtual void DCHGetDoorConfiguration(byte[] commandMessage)
        {
            // Type 14 does not support this command and gets InvalidCommand with no payload.
            if (DeviceType == 14) { // Pyxis Station Door Controller is invalid command. Return invalid command.
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
                return;
            }

            // Uses the TallAux DoorFlags enum rather than Doors; with all four boxes checked the
            // reply byte is 0x0F.
            BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux.DoorFlags installedDoors = 0;

            if (checkBoxInstalled1.Checked) {
                installedDoors |= BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux.DoorFlags.Door1; // 00000001 - 1
            }

            if (checkBoxInstalled2.Checked) {
                installedDoors |= BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux.DoorFlags.Door2; // 00000010 - 2
            }

            if (checkBoxInstalled3.Checked) {
                installedDoors |= BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux.DoorFlags.Door3; // 00000100 - 4
            }

            if (checkBoxInstalled4.Checked) {
                installedDoors |= BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux.DoorFlags.Door4; // 00001000 - 8
            }

            // success response
            Connector.SendCommandReply(ErrorCode.Success, new object[] {
                (byte)installedDoors
            });
        }


        /// <summary>
        /// This is the handler for a "get status" command for a door device.
        /// 
        /// The response contains the open door flags followed by a zero byte.
        /// </summary>
        public virtual void DCHGetStatus(byte[] commandMessage)
        {
            // The reply payload is the open-door flags followed by a literal zero byte.
            byte doorFlags = GetDoorStatus();

            Connector.SendCommandReply(ErrorCode.Success, new object[] {
                doorFlags, (byte)0
            });
        }
        #endregion


        /// <summary>
        /// Test routine.
        /// </summary>
        protected override void ForceOpen()
        {

            // sendException is true, so each door that actually changes to open reports
            // DoorOpened. buttonForceOpen is not cleared here, so later calls reuse the last
            // right-clicked door.
            if (buttonForceOpen != null) PopDevice(buttonForceOpen, true);
            else PopDoors(Doors.All, true);
        }

        /// <summary>
        /// Handles the button 'OPEN - CLOSED' click event.
        /// </summary>
        private void buttonOpenClosed_Click(object sender, EventArgs e)
        {

            // Only the four door buttons are wired to this handler. A click on a closed door does
            // nothing because of the IsOpen check.
            Button button = (Button)sender;
            if (IsOpen(button)) OnDeviceClosed(button);
        }

        /// <summary>
        /// Raises the DEVICE CLOSED event.
        /// </summary>
        protected virtual void OnDeviceClosed(Button button) {

            // The door is shown closed and DoorClosed is sent first; a configured failure then
            // reopens it.
            SetOpen(button, false);
            Connector.SendException(DeviceID, ExceptionType.DoorClosed, GetDoorNumber(button));

            ErrorCode status = ErrorCode.Success; // if a close failure is configured, force the door open again

            if (failureConditions.ShouldFail(DeviceFailureType.Close, out status)) {
                // BeginInvoke queues PopDevice on the UI thread to run after this click handler
                // returns, so the host sees DoorClosed followed by DoorOpened.
                BeginInvoke(new Action<Button, bool>(PopDevice), button, true);
            }
            
        }

        #region Component Designer generated code

        /// <summary>
        /// Disposing components also disposes the tooltip it contains.
        /// </summary>
        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.labelDoor1 = new System.Windows.Forms.Label();
            this.labelDoor2 = new System.Windows.Forms.Label();
            this.labelDoor3 = new System.Windows.Forms.Label();
            this.labelDoor4 = new System.Windows.Forms.Label();
            this.buttonDoor1OpenClosed = new System.Windows.Forms.Button();
            this.buttonDoor2OpenClosed = new System.Windows.Forms.Button();
            this.buttonDoor3OpenClosed = new System.Windows.Forms.Button();
            this.buttonDoor4OpenClosed = new System.Windows.Forms.Button();
            this.toolTipOpenClosed = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxInstalled1 = new System.Windows.Forms.CheckBox();
            this.checkBoxInstalled2 = new System.Windows.Forms.CheckBox();
            this.checkBoxInstalled3 = new System.Windows.Forms.CheckBox();
            this.checkBoxInstalled4 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelDoor1
            // 
            this.labelDoor1.Location = new System.Drawing.Point(16, 80);
            this.labelDoor1.Name = "labelDoor1";
            this.labelDoor1.Size = new System.Drawing.Size(56, 23);
            this.labelDoor1.TabIndex = 5;
            this.labelDoor1.Text = "Door 1:";
            // 
            // labelDoor2
            // 
            this.labelDoor2.Location = new System.Drawing.Point(16, 120);
            this.labelDoor2.Name = "labelDoor2";
            this.labelDoor2.Size = new System.Drawing.Size(56, 23);
            this.labelDoor2.TabIndex = 6;
            this.labelDoor2.Text = "Door 2:";
            // 
            // labelDoor3
            // 
            this.labelDoor3.Location = new System.Drawing.Point(16, 160);
            this.labelDoor3.Name = "labelDoor3";
            this.labelDoor3.Size = new System.Drawing.Size(56, 23);
            this.labelDoor3.TabIndex = 7;
            this.labelDoor3.Text = "Door 3:";
            // 
            // labelDoor4
            // 
            this.labelDoor4.Location = new System.Drawing.Point(16, 200);
            this.labelDoor4.Name = "labelDoor4";
            this.labelDoor4.Size = new System.Drawing.Size(56, 23);
            this.labelDoor4.TabIndex = 8;
            this.labelDoor4.Text = "Door 4:";
            // 
            // buttonDoor1OpenClosed
            // 
            this.buttonDoor1OpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonDoor1OpenClosed.Enabled = false;
            this.buttonDoor1OpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDoor1OpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonDoor1OpenClosed.Location = new System.Drawing.Point(80, 80);
            this.buttonDoor1OpenClosed.Name = "buttonDoor1OpenClosed";
            this.buttonDoor1OpenClosed.Size = new System.Drawing.Size(75, 23);
            this.buttonDoor1OpenClosed.TabIndex = 9;
            this.buttonDoor1OpenClosed.Text = "Closed";
            this.buttonDoor1OpenClosed.UseVisualStyleBackColor = false;
            // 
            // buttonDoor2OpenClosed
            // 
            this.buttonDoor2OpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonDoor2OpenClosed.Enabled = false;
            this.buttonDoor2OpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDoor2OpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonDoor2OpenClosed.Location = new System.Drawing.Point(80, 120);
            this.buttonDoor2OpenClosed.Name = "buttonDoor2OpenClosed";
            this.buttonDoor2OpenClosed.Size = new System.Drawing.Size(75, 23);
            this.buttonDoor2OpenClosed.TabIndex = 10;
            this.buttonDoor2OpenClosed.Text = "Closed";
            this.buttonDoor2OpenClosed.UseVisualStyleBackColor = false;
            //
            // buttonDoor3OpenClosed
            // 
            this.buttonDoor3OpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonDoor3OpenClosed.Enabled = false;
            this.buttonDoor3OpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDoor3OpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonDoor3OpenClosed.Location = new System.Drawing.Point(80, 160);
            this.buttonDoor3OpenClosed.Name = "buttonDoor3OpenClosed";
            this.buttonDoor3OpenClosed.Size = new System.Drawing.Size(75, 23);
            this.buttonDoor3OpenClosed.TabIndex = 11;
            this.buttonDoor3OpenClosed.Text = "Closed";
            this.buttonDoor3OpenClosed.UseVisualStyleBackColor = false;
            // 
            // buttonDoor4OpenClosed
            // 
            this.buttonDoor4OpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.buttonDoor4OpenClosed.Enabled = false;
            this.buttonDoor4OpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDoor4OpenClosed.ForeColor = System.Drawing.Color.Red;
            this.buttonDoor4OpenClosed.Location = new System.Drawing.Point(80, 200);
            this.buttonDoor4OpenClosed.Name = "buttonDoor4OpenClosed";
            this.buttonDoor4OpenClosed.Size = new System.Drawing.Size(75, 23);
            this.buttonDoor4OpenClosed.TabIndex = 12;
            this.buttonDoor4OpenClosed.Text = "Closed";
            this.buttonDoor4OpenClosed.UseVisualStyleBackColor = false;
            // 
            // toolTipOpenClosed
            // 
            this.toolTipOpenClosed.AutomaticDelay = 250;
            this.toolTipOpenClosed.AutoPopDelay = 5000;
            this.toolTipOpenClosed.InitialDelay = 250;
            this.toolTipOpenClosed.ReshowDelay = 50;
            // 
            // checkBoxInstalled1
            // 
            this.checkBoxInstalled1.AutoSize = true;
            this.checkBoxInstalled1.Checked = true;
            this.checkBoxInstalled1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxInstalled1.Location = new System.Drawing.Point(172, 83);
            this.checkBoxInstalled1.Name = "checkBoxInstalled1";
            this.checkBoxInstalled1.Size = new System.Drawing.Size(77, 20);
            this.checkBoxInstalled1.TabIndex = 13;
            this.checkBoxInstalled1.Text = "Installed";
            this.checkBoxInstalled1.UseVisualStyleBackColor = true;
            // 
            // checkBoxInstalled2
            // 
            this.checkBoxInstalled2.AutoSize = true;
            this.checkBoxInstalled2.Checked = true;
            this.checkBoxInstalled2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxInstalled2.Location = new System.Drawing.Point(172, 123);
            this.checkBoxInstalled2.Name = "checkBoxInstalled2";
            this.checkBoxInstalled2.Size = new System.Drawing.Size(77, 20);
            this.checkBoxInstalled2.TabIndex = 14;
            this.checkBoxInstalled2.Text = "Installed";
            this.checkBoxInstalled2.UseVisualStyleBackColor = true;
            // 
            // checkBoxInstalled3
            // 
            this.checkBoxInstalled3.AutoSize = true;
            this.checkBoxInstalled3.Checked = true;
            this.checkBoxInstalled3.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxInstalled3.Location = new System.Drawing.Point(172, 163);
            this.checkBoxInstalled3.Name = "checkBoxInstalled3";
            this.checkBoxInstalled3.Size = new System.Drawing.Size(77, 20);
            this.checkBoxInstalled3.TabIndex = 15;
            this.checkBoxInstalled3.Text = "Installed";
            this.checkBoxInstalled3.UseVisualStyleBackColor = true;
            // 
            // checkBoxInstalled4
            // 
            this.checkBoxInstalled4.AutoSize = true;
            this.checkBoxInstalled4.Checked = true;
            this.checkBoxInstalled4.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxInstalled4.Location = new System.Drawing.Point(172, 203);
            this.checkBoxInstalled4.Name = "checkBoxInstalled4";
            this.checkBoxInstalled4.Size = new System.Drawing.Size(77, 20);
            this.checkBoxInstalled4.TabIndex = 16;
            this.checkBoxInstalled4.Text = "Installed";
            this.checkBoxInstalled4.UseVisualStyleBackColor = true;
            // 
            // PyxisStationDevice
            // 
            this.Controls.Add(this.checkBoxInstalled4);
            this.Controls.Add(this.checkBoxInstalled3);
            this.Controls.Add(this.checkBoxInstalled2);
            this.Controls.Add(this.checkBoxInstalled1);
            this.Controls.Add(this.buttonDoor4OpenClosed);
            this.Controls.Add(this.buttonDoor3OpenClosed);
            this.Controls.Add(this.buttonDoor2OpenClosed);
            this.Controls.Add(this.buttonDoor1OpenClosed);
            this.Controls.Add(this.labelDoor4);
            this.Controls.Add(this.labelDoor3);
            this.Controls.Add(this.labelDoor2);
            this.Controls.Add(this.labelDoor1);
            this.Name = "PyxisStationDevice";
            this.Size = new System.Drawing.Size(709, 471);
            this.Controls.SetChildIndex(this.labelDoor1, 0);
            this.Controls.SetChildIndex(this.labelDoor2, 0);
            this.Controls.SetChildIndex(this.labelDoor3, 0);
            this.Controls.SetChildIndex(this.labelDoor4, 0);
            this.Controls.SetChildIndex(this.buttonDoor1OpenClosed, 0);
            this.Controls.SetChildIndex(this.buttonDoor2OpenClosed, 0);
            this.Controls.SetChildIndex(this.buttonDoor3OpenClosed, 0);
            this.Controls.SetChildIndex(this.buttonDoor4OpenClosed, 0);
            this.Controls.SetChildIndex(this.checkBoxInstalled1, 0);
            this.Controls.SetChildIndex(this.checkBoxInstalled2, 0);
            this.Controls.SetChildIndex(this.checkBoxInstalled3, 0);
            this.Controls.SetChildIndex(this.checkBoxInstalled4, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        /// <summary>
        /// Only a right click updates buttonForceOpen, and it stores null if no door button is
        /// under the cursor; left clicks leave the previous choice in place.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                buttonForceOpen = GetClickButton();
            }
            base.OnMouseUp(e);
        }
        #endregion

    }
}
