/*
 * Simulates a four-door controller as a WinForms control, keeping each door's open state in its
 * button text and its installed and coupling settings in check boxes. Command handlers read a door
 * mask from byte 2 of an incoming message, change those controls, and reply through Connector with
 * masks rebuilt from the same controls, so the controls hold all of the device's state. Coupling
 * check boxes link neighbouring doors into chains that GetCouplingStack walks, so forcing open or
 * closing one door acts on its whole chain and reports it once, by its lowest-numbered door. Every
 * constructor must run CommonInit before any control is touched. Settings persist through the
 * serialization constructor and GetObjectData, using seven matching keys.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization;

using BraraZo.Dispensing.DeviceManagement.DeviceMessages.TallAux;

namespace TordaNia {
    /// <summary>
    /// The graphical representation of the Enhanced Tall Aux door controller.
    /// Its four doors support door couplings.
    /// </summary>
    [Serializable]
    [Device(DeviceDomainFlags.Davinci, 62, "Enhanced Tall Aux Door Controller", DeviceBusType.PyxiBus)]
	public class EnhancedTallAuxDevice : DeviceControl {
        private Label labelDoor1;
        private Label labelDoor2;
        private Label labelDoor3;
        private Label labelDoor4;
        /// <summary>
        /// Each door button doubles as that door's state: its Text is "Open" or "Closed", and it is
        /// enabled only while open, so a click can close a door but never open one.
        /// </summary>
        protected Button buttonDoor1OpenClosed;
        protected Button buttonDoor2OpenClosed;
        protected Button buttonDoor3OpenClosed;
        protected Button buttonDoor4OpenClosed;
        /// <summary>
        /// Holds the door button found under the pointer at the last right-button release, or null
        /// when none was hit; ForceOpen uses it to choose between one coupled chain and all four
        /// doors.
        /// </summary>
        protected Button buttonForceOpen;
        private ToolTip toolTipOpenClosed;
        private CheckBox checkBoxInstalled1;
        private CheckBox checkBoxInstalled2;
        private CheckBox checkBoxInstalled3;
        private CheckBox checkBoxInstalled4;
        /// <summary>
        /// Each box couples two neighbouring doors, so the three boxes together can join doors 1 to
        /// 4 into a single chain.
        /// </summary>
        private CheckBox checkBoxDoor1And2Coupled;
        private CheckBox checkBoxDoor2And3Coupled;
        private CheckBox checkBoxDoor3And4Coupled;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Constructor for Deserialization. This is called by the underlying framework to read in the serialized data
        /// </summary>
        /// <param name="info">Input Buffer</param>
        /// <param name="context">Target Context</param>
        public EnhancedTallAuxDevice(SerializationInfo info, StreamingContext context):base(info, context) {
            
            // The controls must exist before saved values are written into them, so the designer
            // setup runs first.
            CommonInit();

            // The seven reads stop at the first missing key; values read before it stay, and the
            // rest keep the designer defaults (all installed, none coupled).
            try {
                checkBoxInstalled1.Checked = info.GetBoolean("Door1Installed");
                checkBoxInstalled2.Checked = info.GetBoolean("Door2Installed");
                checkBoxInstalled3.Checked = info.GetBoolean("Door3Installed");
                checkBoxInstalled4.Checked = info.GetBoolean("Door4Installed");
                checkBoxDoor1And2Coupled.Checked = info.GetBoolean("Door1And2Coupled");
                checkBoxDoor2And3Coupled.Checked = info.GetBoolean("Door2And3Coupled");
                checkBoxDoor3And4Coupled.Checked = info.GetBoolean("Door3And4Coupled");
            }
            catch (SerializationException) {
                // do nothing, the settings were not saved with the serialization
            }
        }

        public EnhancedTallAuxDevice() : base() {
            CommonInit();
        }
        /// <summary>
        /// Each constructor calls CommonInit exactly once, so the click handlers are attached only
        /// once.
        /// </summary>
        public EnhancedTallAuxDevice(uint DeviceID, DeviceAttribute attr) : base(DeviceID, attr) {
            CommonInit();
        }

        /// <summary>
        /// Populates the SerializationInfo with the data needed to serialize the device
        /// </summary>
        /// <param name="info">Output Buffer</param>
        /// <param name="context">Source Context</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            // The keys written here must match the ones read in the serialization constructor, or
            // the catch there silently drops the settings.
            base.GetObjectData(info, context);

            info.AddValue("Door1Installed", checkBoxInstalled1.Checked);
            info.AddValue("Door2Installed", checkBoxInstalled2.Checked);
            info.AddValue("Door3Installed", checkBoxInstalled3.Checked);
            info.AddValue("Door4Installed", checkBoxInstalled4.Checked);
            info.AddValue("Door1And2Coupled", checkBoxDoor1And2Coupled.Checked);
            info.AddValue("Door2And3Coupled", checkBoxDoor2And3Coupled.Checked);                                                
            info.AddValue("Door3And4Coupled", checkBoxDoor3And4Coupled.Checked);                
        }

        private void CommonInit() {
            InitializeComponent();
            
            // All four buttons share one handler, which tells them apart by sender.
            buttonDoor1OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
            buttonDoor2OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
            buttonDoor3OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
            buttonDoor4OpenClosed.Click += new EventHandler(buttonOpenClosed_Click);
        }

        /// <summary>
        /// Goes through the click handler, so an open door closes its whole coupled chain and sends
        /// one DoorClosed report; doors that are already closed, including those closed by an
        /// earlier chain, fail the handler's IsOpen check and are skipped.
        /// </summary>
        public override void CloseAll() {
            // Close all the doors on the device
            buttonDoor1OpenClosed.PerformClick();
            buttonDoor2OpenClosed.PerformClick();
            buttonDoor3OpenClosed.PerformClick();
            buttonDoor4OpenClosed.PerformClick();
        }

        #region Command Handlers

        /// <summary>
        /// This command sets the door coupling mask.
        /// </summary>
        public virtual void DCHConfigWrite(byte[] commandMessage) {
            // Byte 2 carries the coupling mask; the installed check boxes are left untouched, and
            // the reply is always Success.
            DoorFlags couplingMask = (DoorFlags)commandMessage[2];
            checkBoxDoor1And2Coupled.Checked = couplingMask.HasFlag(DoorFlags.Door1ConnectsDoor2);
            checkBoxDoor2And3Coupled.Checked = couplingMask.HasFlag(DoorFlags.Door2ConnectsDoor3);
            checkBoxDoor3And4Coupled.Checked = couplingMask.HasFlag(DoorFlags.Door3ConnectsDoor4);

            Connector.SendCommandReply(ErrorCode.Success);  
        }

        /// <summary>
        /// This command determines how to open the device.
        /// </summary>
        public virtual void DCHOpenDoor(byte[] commandMessage) {
            ErrorCode errorCode = ErrorCode.Success;
            DoorFlags openMask = (DoorFlags)commandMessage[2];
            // ShouldFail sets errorCode through its out parameter, replacing the Success default;
            // any other code skips the opening but still sends the reply with the current status.
            failureConditions.ShouldFail(DeviceFailureType.Open, out errorCode);

            if (errorCode == ErrorCode.Success) {
                // Opens only the doors named in the mask, without following couplings and without
                // a DoorOpened exception per door; for example, a mask with Door1 and Door3 set
                // opens exactly those two.
                PopDoors(openMask, false);
            }

            // The reply carries the open-door mask as it stands after opening, followed by a zero
            // byte.
            Connector.SendCommandReply(errorCode, 
                (byte)GetDoorStatusMask(), 
                (byte)0);
        }

        /// <summary>
        /// With a right-clicked door on record, opens its coupled chain without per-door reports
        /// and sends one DoorOpened exception naming the chain's lowest door; otherwise opens all
        /// four doors, and each door that was closed sends its own exception.
        /// </summary>
        protected override void ForceOpen() {
            if (buttonForceOpen != null) {
                var couplingStack = GetCouplingStack(buttonForceOpen);
                foreach (var coupledDoor in couplingStack) {
                    PopDevice(coupledDoor, false);
                }
                // Element 0 is the lowest-numbered door of the chain, because GetCouplingStack
                // returns the chain in ascending order.
                Connector.SendException(this.DeviceID, ExceptionType.DoorOpened, GetDoorNumber(couplingStack[0]), (byte)0);
            } else {
                // pop all the doors
                PopDoors(DoorFlags.Door1 | DoorFlags.Door2 | DoorFlags.Door3 | DoorFlags.Door4, true);
            }
        }

        /// <summary>
        /// takes a mask that specifes one or more doors to open and pops them all.
        /// </summary>
        /// <param name="doorFlags"></param>
        protected void PopDoors(DoorFlags doorFlags, bool sendException) {
            // Each flag is tested on its own, so any combination of the four doors opens in one
            // call, in order 1 to 4; other bits are ignored.
            if ((doorFlags & DoorFlags.Door1) != 0) {
                PopDevice(buttonDoor1OpenClosed, sendException); 
            }

            if ((doorFlags & DoorFlags.Door2) != 0) {
                PopDevice(buttonDoor2OpenClosed, sendException);
            }

            if ((doorFlags & DoorFlags.Door3) != 0) {
                PopDevice(buttonDoor3OpenClosed, sendException);
            }

            if ((doorFlags & DoorFlags.Door4) != 0) {
                PopDevice(buttonDoor4OpenClosed, sendException);
            }
        }

        /// <summary>
        /// Marks the door of the button as open, optionally reporting the opening
        /// </summary>
        /// <param name="button"></param>
        /// <param name="sendException"></param>
        protected void PopDevice(Button button, bool sendException) {
            // A door that is already open is left alone and reports nothing, so repeated opens
            // don't send duplicate DoorOpened exceptions; OnStatusChange still runs every time.
            if (!IsOpen(button)) {
                SetOpen(button, true);
                if (sendException) {
                    Connector.SendException(this.DeviceID, ExceptionType.DoorOpened, GetDoorNumber(button));
                }
            }
            OnStatusChange();
        }

        /// <summary>
        /// gets the button control associated with a the current mouse buttons location
        /// </summary>
        /// <returns></returns>
        protected Button GetClickButton() {
            Button clickButton = null;
            // Control.MousePosition is in screen coordinates; converting it to this control's
            // client space puts it in the same space as the child buttons' Bounds.
            Point mousePosition = this.PointToClient(Control.MousePosition);

            // Returns null when the pointer is over none of the door buttons.
            if (buttonDoor1OpenClosed.Bounds.Contains(mousePosition)) {
                clickButton = buttonDoor1OpenClosed;
            }
            else if (buttonDoor2OpenClosed.Bounds.Contains(mousePosition)) {
                clickButton = buttonDoor2OpenClosed;
            }
            else if (buttonDoor3OpenClosed.Bounds.Contains(mousePosition)) {
                clickButton = buttonDoor3OpenClosed;
            }
            else if (buttonDoor4OpenClosed.Bounds.Contains(mousePosition)) {
                clickButton = buttonDoor4OpenClosed;
            }

            return clickButton;
        }

        protected byte GetDoorNumber(Button button) {
            // Any button that is not one of the four door buttons yields 0.
            byte doorNumber = 0;

            if (button == buttonDoor1OpenClosed) {
                doorNumber = 1;
            }
            else if (button == buttonDoor2OpenClosed) {
                doorNumber = 2;
            }
            else if (button == buttonDoor3OpenClosed) {
                doorNumber = 3;
            }
            else if (button == buttonDoor4OpenClosed) {
                doorNumber = 4;
            }

            return doorNumber;
        }
        /// <summary>
        /// Returns a button for a door from a supplied door flag
        /// </summary>
        /// <param name="doorFlag"></param>
        /// <returns></returns>
        protected Button GetDoorButton(DoorFlags doorFlag) {
            Button doorButton = null;
            // Matches exact values only, so a mask with two or more door flags, or with a coupling
            // flag, returns null.
            switch (doorFlag) {
                case DoorFlags.Door1:
                    doorButton = buttonDoor1OpenClosed;
                    break;
                case DoorFlags.Door2:
                    doorButton = buttonDoor2OpenClosed;
                    break;
                case DoorFlags.Door3:
                    doorButton = buttonDoor3OpenClosed;
                    break;
                case DoorFlags.Door4:
                    doorButton = buttonDoor4OpenClosed;
                    break;
                default:
                    break;
            }
            return doorButton;
        }

        /// <summary>
        /// returns whether a door control represents an open device.  
        /// </summary>
        /// <param name="button"></param>
        protected bool IsOpen(Button button) {
            // The open state is read from the text that SetOpen writes, so both must use the same
            // strings.
            return button.Text == "Open";
        }
        /// <summary>
        /// sets a door control that represents an open device.  
        /// </summary>
        /// <param name="button"></param>
        /// <param name="open"></param>
        protected void SetOpen(Button button, bool open) {
            button.Text = open ? "Open" : "Closed";

            // Disabling closed buttons means a user can click a door only to close it.
            button.Enabled = open;

            button.ForeColor = open ? System.Drawing.Color.Green : System.Drawing.Color.Red;

            toolTipOpenClosed.SetToolTip(button, open ? "Click to Close" : "Device is Closed");
        }

        /// <summary>
        /// Evaluates the door control to create a mask that represents the open state of each door
        /// </summary>
        /// <returns></returns>
        protected DoorFlags GetDoorStatusMask() {
            // For example, doors 1 and 3 open gives Door1 | Door3, with no coupling bits.
            DoorFlags openDoorMask = 0
                | (IsOpen(buttonDoor1OpenClosed) ? DoorFlags.Door1 : 0)
                | (IsOpen(buttonDoor2OpenClosed) ? DoorFlags.Door2 : 0)
                | (IsOpen(buttonDoor3OpenClosed) ? DoorFlags.Door3 : 0) 
                | (IsOpen(buttonDoor4OpenClosed) ? DoorFlags.Door4 : 0);
            return openDoorMask;
        }

        /// <summary>
        /// Evaluates the configuration controls for each doors to determine the door coupling mask
        /// </summary>
        /// <returns></returns>
        private DoorFlags GetDoorCouplingMask() {
            // Only coupling bits appear here; door bits come from GetDoorConfigurationMask and
            // GetDoorStatusMask.
            DoorFlags doorCouplingMask = 0
                | (checkBoxDoor1And2Coupled.Checked ? DoorFlags.Door1ConnectsDoor2 : 0)
                | (checkBoxDoor2And3Coupled.Checked ? DoorFlags.Door2ConnectsDoor3 : 0)
                | (checkBoxDoor3And4Coupled.Checked ? DoorFlags.Door3ConnectsDoor4 : 0);

            return doorCouplingMask;
        }

        /// <summary>
        /// Evaluates the door cofiguration check boxes to determine the door
        /// installation mask
        /// </summary>
        /// <returns></returns>
        private DoorFlags GetDoorConfigurationMask() {
            DoorFlags configurationMask = 0
                | (checkBoxInstalled1.Checked ? DoorFlags.Door1 : 0)
                | (checkBoxInstalled2.Checked ? DoorFlags.Door2 : 0)
                | (checkBoxInstalled3.Checked ? DoorFlags.Door3 : 0)
                | (checkBoxInstalled4.Checked ? DoorFlags.Door4 : 0);
            
            return configurationMask;
        }

        /// <summary>
        /// This command returns the configuration masks for this pocket.
        /// </summary>
        /// <param name="commandMessage"></param>
        public virtual void DCHGetDoorConfiguration(byte[] commandMessage) {

            // Device type 14 rejects this command with InvalidCommand and no data; other types get
            // the installed-doors mask.
            if (this.DeviceType == 14) {
                Connector.SendCommandReply(ErrorCode.InvalidCommand, null);
                return;
            }

            DoorFlags configurationMask = GetDoorConfigurationMask();
                
            Connector.SendCommandReply(ErrorCode.Success, (byte)configurationMask);
        }

        /// <summary>
        /// This command returns the status of the Tall Aux Pocket.
        /// </summary>
        /// <param name="commandMessage"></param>
        public virtual void DCHGetStatus(byte[] commandMessage) {
            DoorFlags doorStatusMask = GetDoorStatusMask();
            DoorFlags doorConfigurationMask = GetDoorConfigurationMask();
            DoorFlags doorCouplingMask = GetDoorCouplingMask();

            // Replies with three bytes in a fixed order: open doors, installed doors, couplings;
            // the unchecked casts keep only the low eight bits of each mask.
            Connector.SendCommandReply(ErrorCode.Success, unchecked((byte)doorStatusMask), unchecked((byte)doorConfigurationMask), unchecked((byte)doorCouplingMask));
        }
        #endregion

        private void buttonOpenClosed_Click(object sender, EventArgs e) {
            Button clickedButton = (Button)sender;
            // The button is enabled only when open, but the state is checked again, so a click on
            // a door that isn't open changes nothing and sends no report.
            if(IsOpen(clickedButton)) {
                // Close this door
                OnDeviceClosed(clickedButton);
            }
        }

        /// <summary>
        /// Closes the clicked door together with every door coupled to it, then sends one
        /// DoorClosed exception with the chain's lowest door number and the open-door mask taken
        /// after closing.
        /// </summary>
        protected virtual void OnDeviceClosed(Button button) {
            var couplingStack = GetCouplingStack(button);
            foreach (var coupledDoor in couplingStack) {
                SetOpen(coupledDoor, false);
            }
            // Reading couplingStack[0] requires the button to be one of the four doors; for any
            // other button the stack is empty.
            Connector.SendException(this.DeviceID, ExceptionType.DoorClosed, GetDoorNumber(couplingStack[0]), (byte)GetDoorStatusMask());
        }
        /// <summary>
        /// Collects the given door plus the neighbours reachable through consecutive checked
        /// couplings, stopping at the first unchecked link in each direction. Each branch adds
        /// doors from high to low, and the final Reverse makes the result ascending. For example,
        /// door 3 with 3-4 and 2-3 coupled but 1-2 not builds [4, 3, 2] and returns [2, 3, 4]; with
        /// no couplings it returns only door 3.
        /// </summary>
        private IList<Button> GetCouplingStack(Button button) {
            List<Button> couplingStack = new List<Button>();
            if (button == buttonDoor4OpenClosed) {
                couplingStack.Add(buttonDoor4OpenClosed);
                if (checkBoxDoor3And4Coupled.Checked) {
                    couplingStack.Add(buttonDoor3OpenClosed);
                    if (checkBoxDoor2And3Coupled.Checked) {
                        couplingStack.Add(buttonDoor2OpenClosed);
                        if (checkBoxDoor1And2Coupled.Checked) {
                            couplingStack.Add(buttonDoor1OpenClosed);
                        }
                    }
                }
            }
            else if (button == buttonDoor3OpenClosed) {
                if (checkBoxDoor3And4Coupled.Checked) {
                    couplingStack.Add(buttonDoor4OpenClosed);
                }
                couplingStack.Add(buttonDoor3OpenClosed);
                if (checkBoxDoor2And3Coupled.Checked) {
                    couplingStack.Add(buttonDoor2OpenClosed);
                    if (checkBoxDoor1And2Coupled.Checked) {
                        couplingStack.Add(buttonDoor1OpenClosed);
                    }
                }
            }
            else if (button == buttonDoor2OpenClosed) {
                if (checkBoxDoor2And3Coupled.Checked) {
                    if (checkBoxDoor3And4Coupled.Checked) {
                        couplingStack.Add(buttonDoor4OpenClosed);
                    }
                    couplingStack.Add(buttonDoor3OpenClosed);
                }
                couplingStack.Add(buttonDoor2OpenClosed);
                if (checkBoxDoor1And2Coupled.Checked) {
                    couplingStack.Add(buttonDoor1OpenClosed);
                }
            }
            else if (button == buttonDoor1OpenClosed) {
                if (checkBoxDoor1And2Coupled.Checked) {
                    if (checkBoxDoor2And3Coupled.Checked) {
                        if (checkBoxDoor3And4Coupled.Checked) {
                            couplingStack.Add(buttonDoor4OpenClosed);
                        }
                        couplingStack.Add(buttonDoor3OpenClosed);
                    }
                    couplingStack.Add(buttonDoor2OpenClosed);
                }
                couplingStack.Add(buttonDoor1OpenClosed);
            }
            // After reversing, element 0 is the lowest-numbered door, which callers report as the
            // door for the whole chain.
            couplingStack.Reverse();
            return couplingStack;
        }

        #region Enhanced Tall Aux
        
        /// <summary>
        /// components owns the tooltip, so disposing it here releases the tooltip along with the
        /// control.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the starting state: every door Closed, disabled and red, every door installed, and
        /// every coupling box unchecked and disabled, so users can't tick them and couplings come
        /// only from DCHConfigWrite or saved settings.
        /// </summary>
        private void InitializeComponent() {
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
            this.checkBoxDoor1And2Coupled = new System.Windows.Forms.CheckBox();
            this.checkBoxDoor2And3Coupled = new System.Windows.Forms.CheckBox();
            this.checkBoxDoor3And4Coupled = new System.Windows.Forms.CheckBox();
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
            this.labelDoor2.Location = new System.Drawing.Point(16, 135);
            this.labelDoor2.Name = "labelDoor2";
            this.labelDoor2.Size = new System.Drawing.Size(56, 23);
            this.labelDoor2.TabIndex = 6;
            this.labelDoor2.Text = "Door 2:";
            // 
            // labelDoor3
            // 
            this.labelDoor3.Location = new System.Drawing.Point(16, 190);
            this.labelDoor3.Name = "labelDoor3";
            this.labelDoor3.Size = new System.Drawing.Size(56, 23);
            this.labelDoor3.TabIndex = 7;
            this.labelDoor3.Text = "Door 3:";
            // 
            // labelDoor4
            // 
            this.labelDoor4.Location = new System.Drawing.Point(16, 245);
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
            this.buttonDoor2OpenClosed.Location = new System.Drawing.Point(80, 135);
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
            this.buttonDoor3OpenClosed.Location = new System.Drawing.Point(80, 190);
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
            this.buttonDoor4OpenClosed.Location = new System.Drawing.Point(80, 245);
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
            this.checkBoxInstalled2.Location = new System.Drawing.Point(172, 138);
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
            this.checkBoxInstalled3.Location = new System.Drawing.Point(172, 193);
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
            this.checkBoxInstalled4.Location = new System.Drawing.Point(172, 248);
            this.checkBoxInstalled4.Name = "checkBoxInstalled4";
            this.checkBoxInstalled4.Size = new System.Drawing.Size(77, 20);
            this.checkBoxInstalled4.TabIndex = 16;
            this.checkBoxInstalled4.Text = "Installed";
            this.checkBoxInstalled4.UseVisualStyleBackColor = true;
            // 
            // checkBoxDoor1And2Coupled
            // 
            this.checkBoxDoor1And2Coupled.AutoSize = true;
            this.checkBoxDoor1And2Coupled.Enabled = false;
            this.checkBoxDoor1And2Coupled.Location = new System.Drawing.Point(80, 109);
            this.checkBoxDoor1And2Coupled.Name = "checkBoxDoor1And2Coupled";
            this.checkBoxDoor1And2Coupled.Size = new System.Drawing.Size(78, 20);
            this.checkBoxDoor1And2Coupled.TabIndex = 17;
            this.checkBoxDoor1And2Coupled.Text = "Coupled";
            this.checkBoxDoor1And2Coupled.UseVisualStyleBackColor = true;
            // 
            // checkBoxDoor2And3Coupled
            // 
            this.checkBoxDoor2And3Coupled.AutoSize = true;
            this.checkBoxDoor2And3Coupled.Enabled = false;
            this.checkBoxDoor2And3Coupled.Location = new System.Drawing.Point(80, 164);
            this.checkBoxDoor2And3Coupled.Name = "checkBoxDoor2And3Coupled";
            this.checkBoxDoor2And3Coupled.Size = new System.Drawing.Size(78, 20);
            this.checkBoxDoor2And3Coupled.TabIndex = 18;
            this.checkBoxDoor2And3Coupled.Text = "Coupled";
            this.checkBoxDoor2And3Coupled.UseVisualStyleBackColor = true;
            // 
            // checkBoxDoor3And4Coupled
            // 
            this.checkBoxDoor3And4Coupled.AutoSize = true;
            this.checkBoxDoor3And4Coupled.Enabled = false;
            this.checkBoxDoor3And4Coupled.Location = new System.Drawing.Point(80, 219);
            this.checkBoxDoor3And4Coupled.Name = "checkBoxDoor3And4Coupled";
            this.checkBoxDoor3And4Coupled.Size = new System.Drawing.Size(78, 20);
            this.checkBoxDoor3And4Coupled.TabIndex = 19;
            this.checkBoxDoor3And4Coupled.Text = "Coupled";
            this.checkBoxDoor3And4Coupled.UseVisualStyleBackColor = true;
            // 
            // EnhancedTallAuxDevice
            // 
            this.Controls.Add(this.checkBoxDoor3And4Coupled);
            this.Controls.Add(this.checkBoxDoor2And3Coupled);
            this.Controls.Add(this.checkBoxDoor1And2Coupled);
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
            this.Name = "EnhancedTallAuxDevice";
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
            this.Controls.SetChildIndex(this.checkBoxDoor1And2Coupled, 0);
            this.Controls.SetChildIndex(this.checkBoxDoor2And3Coupled, 0);
            this.Controls.SetChildIndex(this.checkBoxDoor3And4Coupled, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        /// <summary>
        /// A right-button release records the door under the pointer for ForceOpen, replacing any
        /// earlier choice; releasing over no door records null, so ForceOpen then opens all four.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e) {
            if (e.Button == MouseButtons.Right) {
                this.buttonForceOpen = GetClickButton();
            }
            base.OnMouseUp(e);
        }
        #endregion
    }
}
