/*
 * A settings panel for a PCCP connection: host, port, hexadecimal serial number and cabinet
 * emulation type. Each property reads or writes its text box or combo box directly, so values are
 * parsed only when a caller reads them. The constructor fills defaults and binds the combo box to
 * the CabinetEmulationType values.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;


namespace TordaNia
{
    public class PccpConnectionSettings : UserControl
    {
        private Label labelComputerName;
        private Label labelPort;
        private TextBox textBoxHost;
        private TextBox textBoxSerialNumber;
        private Label labelSerialNumber;
        private Button buttonRandomDeviceID;
        private ComboBox comboBoxCabinetEmulationType;
        private Label label1;
        private TextBox textBoxPort;
        private EnumComboBoxBinder<CabinetEmulationType> _cetComboBoxBinder;

        /// <summary>
        /// Constructor for PCCP Connection Settings user control
        /// </summary>
        public PccpConnectionSettings()
        {
            this.InitializeComponent();
            this.textBoxHost.Text = "localhost";
            // Same default as the one given on the Port property.
            this.textBoxPort.Text = 4321.ToString();

            // combo box to support cabinet types
            _cetComboBoxBinder = new EnumComboBoxBinder<CabinetEmulationType>(this.comboBoxCabinetEmulationType);
            // The binder is created before DataSource is set, and CurrentValue later reads and
            // writes through it.
            this.comboBoxCabinetEmulationType.DataSource = Enum.GetValues(typeof(CabinetEmulationType));
        }

        /// <summary>
        /// IP address or DNS address
        /// </summary>
        public string Host
        {
            get
            {
                return this.textBoxHost.Text;
            }

            set
            {
                this.textBoxHost.Text = value;
            }
        }

        /// <summary>
        /// Port number to connect to, 4321 by default
        /// </summary>
        public int Port
        {
            get
            {
                // Typing is limited to digits, but an empty box makes Convert.ToInt32 throw a
                // FormatException.
                return Convert.ToInt32(this.textBoxPort.Text);
            }

            set
            {
                this.textBoxPort.Text = value.ToString();
            }
        }

        /// <summary>
        /// Serial number of instance to connect to, in hexadecimal
        /// </summary>
        public UInt40 SerialNumber
        {
            get
            {
                // Parsed as base-16, so "1A" gives 26; an empty box or non-hex text makes the
                // getter throw.
                return (UInt40)Convert.ToUInt64(this.textBoxSerialNumber.Text, 16);
            }

            set
            {
                // "X" writes uppercase hex, the same form the getter parses.
                this.textBoxSerialNumber.Text = value.ToString("X");
            }
        }

        public CabinetEmulationType CabinetEmulationType
        {
            get
            {
                return _cetComboBoxBinder.CurrentValue;
            }

            set
            {
                _cetComboBoxBinder.CurrentValue = value;
            }
        }

        /// <summary>
        /// Dispose the display
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Allow only digits and control keys
        /// </summary>
        private void textBoxPort_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Setting Handled drops the keystroke; control keys such as Backspace still get
            // through.
            if ((Char.IsDigit(e.KeyChar) || Char.IsControl(e.KeyChar)) == false)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Layout code for the panel; SuspendLayout and ResumeLayout batch the placement of all
        /// child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelComputerName = new System.Windows.Forms.Label();
            this.textBoxHost = new System.Windows.Forms.TextBox();
            this.labelPort = new System.Windows.Forms.Label();
            this.textBoxPort = new System.Windows.Forms.TextBox();
            this.textBoxSerialNumber = new System.Windows.Forms.TextBox();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.buttonRandomDeviceID = new System.Windows.Forms.Button();
            this.comboBoxCabinetEmulationType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // labelComputerName
            // 
            this.labelComputerName.Location = new System.Drawing.Point(12, 8);
            this.labelComputerName.Name = "labelComputerName";
            this.labelComputerName.Size = new System.Drawing.Size(152, 16);
            this.labelComputerName.TabIndex = 6;
            this.labelComputerName.Text = "Host or IP address:";
            // 
            // textBoxHost
            // 
            this.textBoxHost.Location = new System.Drawing.Point(12, 24);
            this.textBoxHost.Name = "textBoxHost";
            this.textBoxHost.Size = new System.Drawing.Size(168, 22);
            this.textBoxHost.TabIndex = 5;
            // 
            // labelPort
            // 
            this.labelPort.Location = new System.Drawing.Point(12, 47);
            this.labelPort.Name = "labelPort";
            this.labelPort.Size = new System.Drawing.Size(100, 16);
            this.labelPort.TabIndex = 7;
            this.labelPort.Text = "Port:";
            // 
            // textBoxPort
            // 
            this.textBoxPort.Location = new System.Drawing.Point(12, 63);
            this.textBoxPort.Name = "textBoxPort";
            this.textBoxPort.Size = new System.Drawing.Size(168, 22);
            this.textBoxPort.TabIndex = 8;
            this.textBoxPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxPort_KeyPress);
            // 
            // textBoxSerialNumber
            // 
            this.textBoxSerialNumber.Location = new System.Drawing.Point(12, 102);
            this.textBoxSerialNumber.Name = "textBoxSerialNumber";
            this.textBoxSerialNumber.Size = new System.Drawing.Size(168, 22);
            this.textBoxSerialNumber.TabIndex = 10;
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.Location = new System.Drawing.Point(12, 86);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(134, 16);
            this.labelSerialNumber.TabIndex = 9;
            this.labelSerialNumber.Text = "Serial Number:";
            // 
            // buttonRandomDeviceID
            // 
            this.buttonRandomDeviceID.Location = new System.Drawing.Point(12, 128);
            this.buttonRandomDeviceID.Name = "buttonRandomDeviceID";
            this.buttonRandomDeviceID.Size = new System.Drawing.Size(168, 23);
            this.buttonRandomDeviceID.TabIndex = 11;
            this.buttonRandomDeviceID.Text = "Random DeviceID";
            this.buttonRandomDeviceID.UseVisualStyleBackColor = true;
            this.buttonRandomDeviceID.Click += new System.EventHandler(this.buttonRandomDeviceID_Click);
            // 
            // comboBoxCabinetEmulationType
            // 
            this.comboBoxCabinetEmulationType.FormattingEnabled = true;
            this.comboBoxCabinetEmulationType.Location = new System.Drawing.Point(12, 172);
            this.comboBoxCabinetEmulationType.Name = "comboBoxCabinetEmulationType";
            this.comboBoxCabinetEmulationType.Size = new System.Drawing.Size(168, 24);
            this.comboBoxCabinetEmulationType.TabIndex = 12;
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 153);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(134, 16);
            this.label1.TabIndex = 13;
            this.label1.Text = "Cabinet Type:";
            // 
            // PccpConnectionSettings
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBoxCabinetEmulationType);
            this.Controls.Add(this.buttonRandomDeviceID);
            this.Controls.Add(this.textBoxSerialNumber);
            this.Controls.Add(this.labelSerialNumber);
            this.Controls.Add(this.textBoxPort);
            this.Controls.Add(this.labelPort);
            this.Controls.Add(this.labelComputerName);
            this.Controls.Add(this.textBoxHost);
            this.Name = "PccpConnectionSettings";
            this.Size = new System.Drawing.Size(192, 200);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Generates a random serial number
        /// </summary>
        private void buttonRandomDeviceID_Click(object sender, EventArgs e)
        {
            // Written in the same uppercase hex form, so the SerialNumber getter can read it back.
            this.textBoxSerialNumber.Text = PccpConnection.GetRandomSerialNumber(true).ToString("X");
        }
    }
}
