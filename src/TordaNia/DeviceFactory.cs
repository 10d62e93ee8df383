/*
 * Builds a catalogue, once per process, of every DeviceControl subclass in the executing assembly
 * paired with each DeviceAttribute it carries, and uses it both for creating devices from code and
 * for a modal creation dialog. The static CreateDevice overloads look an entry up by device-type
 * number and optional bus type, then construct it through reflection with an ID and the attribute.
 * The dialog fills its device combo with entries filtered by the chosen product domain and by the
 * bus types given to its constructor, sorted by description. On Create it obtains IDs through
 * SerialNumberManager, builds the requested number of instances into Devices and closes with OK.
 * LastUsedDeviceID is static, so the next dialog starts its ID search from the last ID handed out.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
using PyxiSimLib;

namespace TordaNia
{
    /// <summary>
    /// Dialog for creating new simulated devices.
    /// </summary>
    public class DeviceFactory : System.Windows.Forms.Form
    {
        /// <summary>
        /// Internal helper class for easy Device creation.
        /// </summary>
        public class DeviceTypeInfo : IComparable
        {
            /// <summary>
            /// t is the concrete DeviceControl subclass and a is one DeviceAttribute found on it; a
            /// class carrying several attributes yields several entries sharing the same Type.
            /// </summary>
            private Type t;
            private DeviceAttribute a;

            public DeviceTypeInfo(Type t, DeviceAttribute a)
            {
                this.t = t;
                this.a = a;
            }

            public Type Type
            {
                get
                {
                    return t;
                }
            }

            public DeviceAttribute Attribute
            {
                get
                {
                    return a;
                }
            }

            /// <summary>
            /// The description serves as both the combo box display text and the sort key used by
            /// CompareTo.
            /// </summary>
            public override string ToString()
            {
                return a.Description;
            }

            #region IComparable Members

            /// <summary>
            /// Orders entries case-insensitively by description, which lets ArrayList.Sort in
            /// GetFilteredTypesList list them alphabetically; null sorts before any entry.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj == null) return 1;
                if (obj == this) return 0;

                DeviceTypeInfo thatItem = obj as DeviceTypeInfo;
                return string.Compare(this.ToString(), thatItem.ToString(), true);
            }

            #endregion
        }

        /// <summary>
        /// Pairs a display name with the domain flags it filters by; one name may cover several
        /// flags, as "Control Point" does.
        /// </summary>
        private struct DeviceDomainInfo
        {
            public string domainName;
            public DeviceDomainFlags domainFlags;

            public DeviceDomainInfo(string domainName, DeviceDomainFlags domainFlags)
            {
                this.domainName = domainName;
                this.domainFlags = domainFlags;
            }

            public override string ToString()
            {
                return domainName;
            }

        }

        /// <summary>
        /// Filled once from the static constructor and shared by every dialog instance and the
        /// static creation helpers.
        /// </summary>
        private static List<DeviceTypeInfo> _deviceTypesList;
        /// <summary>
        /// An entry whose attribute's BusType is not in this list never appears in this dialog's
        /// device combo.
        /// </summary>
        private readonly List<DeviceBusType> _supportedBusTypes;
        private Label labelDeviceID;
        private NumericUpDown numericUpDownDeviceID;
        private ComboBox comboBoxDeviceType;
        private Label labelDeviceType;
        private Button buttonCreate;
        private Button buttonCancel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private Label labelFilterByDomain;
        private ComboBox comboBoxDomainFilter;
        private CheckBox checkBoxRememberDomain;
        private NumericUpDown numericUpDownInstances;
        private Label label1;
        private Label label2;
        private Button buttonRandomDeviceID;

        /// <summary>
        /// GetDeviceDomainInfo matches the saved preference against these flags by exact equality,
        /// so the preference must equal one row's value.
        /// </summary>
        private static DeviceDomainInfo[] domainInfo = new DeviceDomainInfo[] 
        { 
            new DeviceDomainInfo("All Devices",             DeviceDomainFlags.All),
            new DeviceDomainInfo("Anesthesia System",       DeviceDomainFlags.Anesthesia),
            new DeviceDomainInfo("Anesthesia System ES",    DeviceDomainFlags.AnesthesiaES),
            new DeviceDomainInfo("Control Point",           DeviceDomainFlags.MedStation | DeviceDomainFlags.Supply | DeviceDomainFlags.Scrub | DeviceDomainFlags.ControlPoint),
            new DeviceDomainInfo("MedStation ES",           DeviceDomainFlags.Davinci),
            new DeviceDomainInfo("DuoStation",              DeviceDomainFlags.DuoStation),
            new DeviceDomainInfo("MedStation",              DeviceDomainFlags.MedStation),
            new DeviceDomainInfo("ScrubStation",            DeviceDomainFlags.Scrub),
            new DeviceDomainInfo("SupplyStation",           DeviceDomainFlags.Supply)
        };

        /// <summary>
        /// Running discovery here means the list exists before any static member or instance reads
        /// it.
        /// </summary>
        static DeviceFactory()
        {
            FindDeviceTypes();
        }
        #region Support for createDevices attribute

        /// <summary>
        /// Holds newly created devices after the user has click the Create button on this dialog.
        /// </summary>
        List<DeviceControl> NewDevices = new List<DeviceControl>(); 

        /// <summary>
        /// Zero means no device has yet been created through the dialog in this process; the
        /// constructor then starts its ID search at 1.
        /// </summary>
        private static uint LastUsedDeviceID
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the first entry whose attribute's DeviceType equals dt; with busType None the
        /// bus is ignored, so assembly type order decides which matching entry wins. Returns null
        /// when nothing matches.
        /// </summary>
        public static DeviceTypeInfo GetDeviceTypeInfo(DeviceTypes dt, DeviceBusType busType = DeviceBusType.None)
        {
            foreach (DeviceTypeInfo dti in _deviceTypesList)
            {
                if (dti.Attribute.DeviceType == (int)dt)
                {
                    if(busType == DeviceBusType.None || dti.Attribute.BusType == busType)
                    {
                        return dti;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A deviceID of 0 asks DeviceSet.Current for the next available ID, searching from 1. The
        /// chosen type needs a constructor accepting (uint, DeviceAttribute), because
        /// Activator.CreateInstance selects it by those arguments.
        /// </summary>
        public static DeviceControl CreateDevice(DeviceTypes dt, DeviceBusType busType, uint deviceID)
        {
            if (deviceID == 0)
            {
                deviceID = DeviceSet.Current.NextAvailableDeviceID(1);
            }

            DeviceTypeInfo dti = GetDeviceTypeInfo(dt, busType);

            return (DeviceControl)Activator.CreateInstance(dti.Type, new object[] { deviceID, dti.Attribute });
        }

        /// <summary>
        /// Same as the overload above but takes the first entry for dt regardless of bus type.
        /// </summary>
        public static DeviceControl CreateDevice(DeviceTypes dt, uint deviceID)
        {
            if (deviceID == 0)
            {
                deviceID = DeviceSet.Current.NextAvailableDeviceID(1);
            }

            DeviceTypeInfo dti = GetDeviceTypeInfo(dt);

            return (DeviceControl)Activator.CreateInstance(dti.Type, new object[] { deviceID, dti.Attribute });
        }


        #endregion

        static void FindDeviceTypes()
        {
            // find out what deviceTypes we have

            _deviceTypesList = new List<DeviceTypeInfo>();

            // Only the executing assembly is scanned; device classes in other assemblies are not
            // found.
            foreach (Type t in Assembly.GetExecutingAssembly().GetTypes())
            {

                if (t.IsSubclassOf(typeof(DeviceControl)))
                {
                    // With inherit set to false, attributes declared only on a base class are not
                    // picked up, so each concrete device class must carry its own.
                    object[] attrs = t.GetCustomAttributes(typeof(DeviceAttribute), false);
                    if (attrs.Length > 0)
                    {
                        foreach (DeviceAttribute a in attrs)
                        {
                            _deviceTypesList.Add(new DeviceTypeInfo(t, a));
                        }
                    }
                }
            }

        }

        public static List<DeviceTypeInfo> DeviceTypesList
        {
            get
            {
                return _deviceTypesList;
            }
        }

        public List<DeviceControl> Devices
        {
            get
            {
                return NewDevices;
            }
        }

        public DeviceFactory(List<DeviceBusType> supportedBusTypes)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            _supportedBusTypes = supportedBusTypes;

            // Starts with the same filter the domain combo applies, using the saved preference.
            comboBoxDeviceType.DataSource = GetFilteredTypesList(PyxiSimForm.Options.General.deviceDomainPreference, _supportedBusTypes);

            comboBoxDomainFilter.DataSource = domainInfo;
            comboBoxDomainFilter.SelectedItem = GetDeviceDomainInfo(PyxiSimForm.Options.General.deviceDomainPreference);

            numericUpDownDeviceID.Minimum = 1;
            // UInt32.MaxValue fits in a decimal, so the full uint range can be entered and
            // Decimal.ToUInt32 in buttonCreate_Click cannot overflow.
            numericUpDownDeviceID.Maximum = UInt32.MaxValue;

            uint nextDeviceID = 1;
            if (LastUsedDeviceID != 0)
                nextDeviceID = LastUsedDeviceID;

            // For example, if LastUsedDeviceID is 42 the search for a free ID starts at 42 instead
            // of 1.
            numericUpDownDeviceID.Value = DeviceSet.Current.NextAvailableDeviceID(nextDeviceID);
        }

        /// <summary>
        /// Keeps an entry when its domain flags share at least one bit with ddf and its bus type is
        /// in supportedTypes; an entry flagged MedStation|Scrub passes the ScrubStation filter,
        /// while one flagged only Supply does not.
        /// </summary>
        ArrayList GetFilteredTypesList(DeviceDomainFlags ddf, List<DeviceBusType> supportedTypes)
        {
            ArrayList filteredTypesList = new ArrayList();

            foreach (DeviceTypeInfo dti in _deviceTypesList)
            {
                if ((dti.Attribute.DomainFlags & ddf) != 0 && supportedTypes.IndexOf(dti.Attribute.BusType) != -1)
                    filteredTypesList.Add(dti);
            }

            filteredTypesList.Sort();

            return filteredTypesList;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on explicit disposal, not from a finalizer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelDeviceID = new System.Windows.Forms.Label();
            this.numericUpDownDeviceID = new System.Windows.Forms.NumericUpDown();
            this.comboBoxDeviceType = new System.Windows.Forms.ComboBox();
            this.labelDeviceType = new System.Windows.Forms.Label();
            this.buttonCreate = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelFilterByDomain = new System.Windows.Forms.Label();
            this.comboBoxDomainFilter = new System.Windows.Forms.ComboBox();
            this.checkBoxRememberDomain = new System.Windows.Forms.CheckBox();
            this.numericUpDownInstances = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonRandomDeviceID = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeviceID)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInstances)).BeginInit();
            this.SuspendLayout();
            // 
            // labelDeviceID
            // 
            this.labelDeviceID.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceID.Location = new System.Drawing.Point(5, 80);
            this.labelDeviceID.Name = "labelDeviceID";
            this.labelDeviceID.Size = new System.Drawing.Size(71, 16);
            this.labelDeviceID.TabIndex = 1;
            this.labelDeviceID.Text = "Device ID:";
            this.labelDeviceID.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numericUpDownDeviceID
            // 
            this.numericUpDownDeviceID.Location = new System.Drawing.Point(82, 80);
            this.numericUpDownDeviceID.Maximum = new decimal(new int[] {
            -1,
            0,
            0,
            0});
            this.numericUpDownDeviceID.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownDeviceID.Name = "numericUpDownDeviceID";
            this.numericUpDownDeviceID.Size = new System.Drawing.Size(104, 20);
            this.numericUpDownDeviceID.TabIndex = 2;
            this.numericUpDownDeviceID.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // comboBoxDeviceType
            // 
            this.comboBoxDeviceType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDeviceType.Location = new System.Drawing.Point(82, 111);
            this.comboBoxDeviceType.Name = "comboBoxDeviceType";
            this.comboBoxDeviceType.Size = new System.Drawing.Size(272, 21);
            this.comboBoxDeviceType.TabIndex = 3;
            // 
            // labelDeviceType
            // 
            this.labelDeviceType.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDeviceType.Location = new System.Drawing.Point(5, 112);
            this.labelDeviceType.Name = "labelDeviceType";
            this.labelDeviceType.Size = new System.Drawing.Size(71, 16);
            this.labelDeviceType.TabIndex = 4;
            this.labelDeviceType.Text = "Device:";
            this.labelDeviceType.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // buttonCreate
            // 
            this.buttonCreate.Location = new System.Drawing.Point(15, 185);
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Size = new System.Drawing.Size(75, 23);
            this.buttonCreate.TabIndex = 5;
            this.buttonCreate.Text = "Create";
            this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(111, 185);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            // 
            // labelFilterByDomain
            // 
            this.labelFilterByDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelFilterByDomain.Location = new System.Drawing.Point(16, 16);
            this.labelFilterByDomain.Name = "labelFilterByDomain";
            this.labelFilterByDomain.Size = new System.Drawing.Size(221, 23);
            this.labelFilterByDomain.TabIndex = 7;
            this.labelFilterByDomain.Text = "Filter Devices By Product:";
            // 
            // comboBoxDomainFilter
            // 
            this.comboBoxDomainFilter.Location = new System.Drawing.Point(16, 40);
            this.comboBoxDomainFilter.Name = "comboBoxDomainFilter";
            this.comboBoxDomainFilter.Size = new System.Drawing.Size(184, 21);
            this.comboBoxDomainFilter.Sorted = true;
            this.comboBoxDomainFilter.TabIndex = 8;
            this.comboBoxDomainFilter.SelectedIndexChanged += new System.EventHandler(this.comboBoxDomainFilter_SelectedIndexChanged);
            // 
            // checkBoxRememberDomain
            // 
            this.checkBoxRememberDomain.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.checkBoxRememberDomain.Location = new System.Drawing.Point(216, 32);
            this.checkBoxRememberDomain.Name = "checkBoxRememberDomain";
            this.checkBoxRememberDomain.Size = new System.Drawing.Size(144, 39);
            this.checkBoxRememberDomain.TabIndex = 9;
            this.checkBoxRememberDomain.Text = "Remember My Product Preference";
            // 
            // numericUpDownInstances
            // 
            this.numericUpDownInstances.Location = new System.Drawing.Point(82, 148);
            this.numericUpDownInstances.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownInstances.Name = "numericUpDownInstances";
            this.numericUpDownInstances.Size = new System.Drawing.Size(52, 20);
            this.numericUpDownInstances.TabIndex = 10;
            this.numericUpDownInstances.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(5, 148);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(71, 18);
            this.label1.TabIndex = 11;
            this.label1.Text = "Create";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(140, 148);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(173, 18);
            this.label2.TabIndex = 12;
            this.label2.Text = "Instance(s) of this device";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonRandomDeviceID
            // 
            this.buttonRandomDeviceID.Location = new System.Drawing.Point(203, 77);
            this.buttonRandomDeviceID.Name = "buttonRandomDeviceID";
            this.buttonRandomDeviceID.Size = new System.Drawing.Size(151, 23);
            this.buttonRandomDeviceID.TabIndex = 13;
            this.buttonRandomDeviceID.Text = "Random Device ID";
            this.buttonRandomDeviceID.UseVisualStyleBackColor = true;
            this.buttonRandomDeviceID.Click += new System.EventHandler(this.buttonRandomDeviceID_Click);
            // 
            // DeviceFactory
            // 
            this.AcceptButton = this.buttonCreate;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(367, 225);
            this.Controls.Add(this.buttonRandomDeviceID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numericUpDownInstances);
            this.Controls.Add(this.checkBoxRememberDomain);
            this.Controls.Add(this.comboBoxDomainFilter);
            this.Controls.Add(this.labelFilterByDomain);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonCreate);
            this.Controls.Add(this.labelDeviceType);
            this.Controls.Add(this.comboBoxDeviceType);
            this.Controls.Add(this.numericUpDownDeviceID);
            this.Controls.Add(this.labelDeviceID);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DeviceFactory";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create New Device";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownDeviceID)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownInstances)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void buttonCreate_Click(object sender, System.EventArgs e)
        {
            DeviceTypeInfo dti = (DeviceTypeInfo)comboBoxDeviceType.SelectedItem;
            // The typed ID goes through SerialNumberManager.GetNextAvailableSerialNumber with
            // UInt32.MaxValue as the upper bound; its result, not the typed value, becomes the
            // first device's ID.
            uint deviceID = (uint)SerialNumberManager.GetNextAvailableSerialNumber(Decimal.ToUInt32(numericUpDownDeviceID.Value), UInt32.MaxValue, false);
            // The preference is saved before any check below, so it is stored even when creation
            // fails.
            if (checkBoxRememberDomain.Checked)
            {
                PyxiSimForm.Options.General.deviceDomainPreference = ((DeviceDomainInfo)comboBoxDomainFilter.SelectedItem).domainFlags;
            }

            // On a taken ID the error box is shown, the dialog stays open and Devices is
            // unchanged.
            if (SerialNumberManager.SerialNumberIsAllocated(deviceID))
            {
                MessageBox.Show(String.Format("A Device with device ID {0} already exists.", deviceID),
                                "Creation Error",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Stop);
            }
            else
            {
                // With no selected type, as when the filtered list is empty, nothing is created
                // and the dialog stays open.
                if (dti != null)
                {
                    // Only this first ID is passed to AllocateSerialNumber here; the loop below
                    // obtains further IDs by calling GetNextAvailableSerialNumber with true as its
                    // last argument.
                    SerialNumberManager.AllocateSerialNumber(deviceID);
                    NewDevices.Add((DeviceControl)Activator.CreateInstance(dti.Type, new object[] { deviceID, dti.Attribute }));
                    LastUsedDeviceID = deviceID;
                    // j starts at 1 because the first instance already exists; with Instances set
                    // to 3 the loop adds two more, three in total. Each search restarts from the
                    // typed ID rather than from the previous result.
                    for (int instanceCount = Decimal.ToInt32(numericUpDownInstances.Value), j = 1; j < instanceCount; j++)
                    {
                        deviceID = (uint)SerialNumberManager.GetNextAvailableSerialNumber(Decimal.ToUInt32(numericUpDownDeviceID.Value), UInt32.MaxValue, true);
                        NewDevices.Add((DeviceControl)Activator.CreateInstance(dti.Type, new object[] { deviceID, dti.Attribute }));
                        LastUsedDeviceID = deviceID;
                    }
                    // Setting DialogResult closes the modal dialog; the caller then reads Devices.
                    DialogResult = DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Linear search by exact flag equality; throws when no row equals flags, such as a
        /// combination absent from the table.
        /// </summary>
        private DeviceDomainInfo GetDeviceDomainInfo(DeviceDomainFlags flags)
        {
            for (int i = 0; i < domainInfo.Length; i++)
            {
                if (domainInfo[i].domainFlags == flags)
                    return domainInfo[i];
            }

            // should never get here
            throw (new Exception("Should never get here"));
        }

        /// <summary>
        /// Replaces the device combo's data source with a list filtered by the new domain;
        /// BeginUpdate and EndUpdate suppress redrawing during the swap.
        /// </summary>
        private void comboBoxDomainFilter_SelectedIndexChanged(object sender, EventArgs e)
        {
            DeviceDomainFlags theNewFlags = ((DeviceDomainInfo)comboBoxDomainFilter.SelectedItem).domainFlags;
            comboBoxDeviceType.BeginUpdate();
            comboBoxDeviceType.DataSource = GetFilteredTypesList(theNewFlags, _supportedBusTypes);
            comboBoxDeviceType.EndUpdate();
        }

        private void buttonRandomDeviceID_Click(object sender, EventArgs e)
        {
            // Random.Next returns a non-negative int, so Convert.ToUInt32 cannot overflow and the
            // value is at most Int32.MaxValue; whether the ID is free is decided later in
            // buttonCreate_Click.
            uint next = Convert.ToUInt32(new Random().Next());
            numericUpDownDeviceID.Value = next;
        }

    }

}
