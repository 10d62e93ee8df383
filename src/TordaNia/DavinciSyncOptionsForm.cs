/*
 * Adds a dispensing device picker to the Supply sync options. On load and on List, the combo box
 * is filled from Sync for the current connection string, and the stored device is reselected.
 */
using System;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// Options of the MedStation ES sync: the Supply sync's settings, and the dispensing device whose
    /// devices the set follows, chosen from those the database lists.
    /// </summary>
    public class DavinciSyncOptionsForm : SupplySyncOptionsForm
    {
        private Label labelDispensingDevice;
        private ComboBox comboBoxDispensingDevice;
        private Button buttonListDevices;
        private DispensingDeviceInfo deviceInfo;

        public DavinciSyncOptionsForm()
        {
            InitializeComponent();
        }

        public DavinciDatabaseSync Sync { get; set; }

        /// <summary>
        /// The chosen dispensing device.
        /// </summary>
        public DispensingDeviceInfo DeviceInfo
        {
            // Falls back to the value last set when nothing is selected, such as before the form
            // loads or when the list is empty.
            get { return comboBoxDispensingDevice.SelectedItem as DispensingDeviceInfo ?? deviceInfo; }
            set { deviceInfo = value; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Sync must be set before the form is shown, because the device list is read from it
            // here.
            ListDevices();
        }

        private void ListDevices()
        {
            comboBoxDispensingDevice.DataSource = Sync.GetDispensingDeviceInfo(ConnectionString);
            if (deviceInfo != null)
                comboBoxDispensingDevice.SelectedItem = deviceInfo;
        }

        private void buttonListDevices_Click(object sender, EventArgs e)
        {
            ListDevices();
        }

        private void InitializeComponent()
        {
            this.labelDispensingDevice = new System.Windows.Forms.Label();
            this.comboBoxDispensingDevice = new System.Windows.Forms.ComboBox();
            this.buttonListDevices = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelDispensingDevice
            // 
            this.labelDispensingDevice.Location = new System.Drawing.Point(16, 208);
            this.labelDispensingDevice.Name = "labelDispensingDevice";
            this.labelDispensingDevice.Size = new System.Drawing.Size(232, 16);
            this.labelDispensingDevice.Text = "Dispensing Device:";
            // 
            // comboBoxDispensingDevice
            // 
            this.comboBoxDispensingDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDispensingDevice.Location = new System.Drawing.Point(16, 228);
            this.comboBoxDispensingDevice.Name = "comboBoxDispensingDevice";
            this.comboBoxDispensingDevice.Size = new System.Drawing.Size(152, 21);
            // 
            // buttonListDevices
            // 
            this.buttonListDevices.Location = new System.Drawing.Point(176, 227);
            this.buttonListDevices.Name = "buttonListDevices";
            this.buttonListDevices.Size = new System.Drawing.Size(72, 23);
            this.buttonListDevices.Text = "List";
            this.buttonListDevices.Click += new System.EventHandler(this.buttonListDevices_Click);
            // 
            // DavinciSyncOptionsForm
            // 
            this.ClientSize = new System.Drawing.Size(264, 264);
            this.Controls.Add(this.buttonListDevices);
            this.Controls.Add(this.comboBoxDispensingDevice);
            this.Controls.Add(this.labelDispensingDevice);
            this.Name = "DavinciSyncOptionsForm";
            this.Text = "MedStation ES Application Sync";
            this.ResumeLayout(false);
        }
    }
}
