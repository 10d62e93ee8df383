using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// The simulator's main window: the device set's Settings and Devices tabs on the left,
    /// the selected device on the right, the File/Device/Edit/Tools menus and the status bar.
    /// </summary>
    public class PyxiSimForm : Form
    {
        private const string Title = "PyxiSim";
        private const string FileFilter = "PyxiSim Device Sets (*.pds)|*.pds|All files (*.*)|*.*";

        private static PyxiSimForm instance;
        private static readonly DeviceSetTemplateCollection deviceSetTemplates = new DeviceSetTemplateCollection();

        /// <summary>
        /// The folder of the user's options and status files.
        /// </summary>
        public static readonly string UserFilePath =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PyxiSim");

        internal Panel panelDevice;
        internal TabControl tabControlDeviceSet;
        internal ToolStripMenuItem menuItemNewDevice;
        internal DesktopToolbar desktopToolbar;

        private DeviceSet deviceSet;
        private VirtualScanner virtualScanner;
        private MenuStrip menuStrip;
        private ToolStripMenuItem menuItemFile;
        private ToolStripMenuItem menuItemNewDeviceSet;
        private ToolStripMenuItem menuItemOpen;
        private ToolStripMenuItem menuItemSave;
        private ToolStripMenuItem menuItemSaveAs;
        private ToolStripMenuItem menuItemClose;
        private ToolStripMenuItem menuItemExit;
        private ToolStripMenuItem menuItemDevice;
        private ToolStripMenuItem menuItemDeleteDevice;
        private ToolStripMenuItem menuItemEdit;
        private ToolStripMenuItem menuItemPaste;
        private ToolStripMenuItem menuItemScan;
        private ToolStripMenuItem menuItemTools;
        private ToolStripMenuItem menuItemOptions;
        private ToolStripMenuItem menuItemShowDesktopToolbar;
        private Splitter splitter;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel statusLabelConnection;
        private ToolStripStatusLabel statusLabelApplicationSync;

        public PyxiSimForm()
        {
            instance = this;
            InitializeComponent();
            // The folder must exist before Options.Load reads from it.
            Directory.CreateDirectory(UserFilePath);
            desktopToolbar = new DesktopToolbar();
            Options = new Options();
            desktopToolbar.Location = new Point(Right + 8, Top);
            Options.Load();
            // Manual placement makes the form use the saved Location instead of a system-chosen
            // one.
            StartPosition = FormStartPosition.Manual;
            Location = Options.appFormLocation;
            Size = Options.appFormSize;
            // Replaces the position beside the form set above with the saved toolbar location.
            desktopToolbar.Location = Options.toolbarLocation;
            UpdateMenus();
        }

        /// <summary>
        /// The main form, whichever window is active.
        /// </summary>
        public static new PyxiSimForm ActiveForm
        {
            get { return instance; }
        }

        public static Options Options { get; set; }

        public static DeviceSetTemplateCollection DeviceSetTemplates
        {
            get { return deviceSetTemplates; }
        }

        /// <summary>
        /// Shows the connection status; may be called from any thread.
        /// </summary>
        public static void UpdateConnectionStatus(string text, StatusLevel level)
        {
            // Calls made before the form exists are dropped.
            if (instance != null)
                instance.SetConnectionStatus(text, level);
        }

        /// <summary>
        /// The open device set, or null.
        /// </summary>
        public DeviceSet DeviceSet
        {
            get { return deviceSet; }
        }

        public void SetConnectionStatus(string text, StatusLevel level)
        {
            // Re-posted to the UI thread without waiting, so a caller on another thread never
            // blocks on the UI.
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, StatusLevel>(SetConnectionStatus), text, level);
                return;
            }
            SetStatus(statusLabelConnection, text, level);
            // With this option the toolbar is on top only while the set is connected; otherwise
            // this call leaves it alone.
            if (Options.General.alwaysOnTopWhileConnected)
                desktopToolbar.AlwaysOnTop = deviceSet != null && deviceSet.Connected;
        }

        public void SetApplicationSyncStatus(string text, StatusLevel level)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, StatusLevel>(SetApplicationSyncStatus), text, level);
                return;
            }
            SetStatus(statusLabelApplicationSync, text, level);
        }

        public void OnDeviceStatusChange()
        {
            if (!Options.General.bringToForegroundOnStatusChange)
                return;
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;
            Activate();
        }

        private static void SetStatus(ToolStripStatusLabel label, string text, StatusLevel level)
        {
            label.Text = text;
            // The label gets a new bitmap on every call, so the one it drops is disposed here,
            // after it is no longer shown.
            var oldImage = label.Image;
            label.Image = StatusImage(level);
            if (oldImage != null)
                oldImage.Dispose();
        }

        private static Image StatusImage(StatusLevel level)
        {
            // Indexed by the StatusLevel value, so this order must follow the enum's order; a
            // value beyond the fifth entry throws.
            Color[] colors = { Color.Empty, Color.Gray, Color.Green, Color.Orange, Color.Red };
            if (level == StatusLevel.None)
                return null;
            // A 10 by 10 circle inset by 1 pixel in a 12 by 12 image.
            var bitmap = new Bitmap(12, 12);
            using (var g = Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(colors[(int)level]))
                g.FillEllipse(brush, 1, 1, 10, 10);
            return bitmap;
        }

        #region Device sets

        /// <summary>
        /// Creates a new device set with the New Device Set dialog.
        /// </summary>
        public void NewDeviceSet()
        {
            // A new set replaces the open one, and a refused close leaves everything as it was.
            if (!CloseDeviceSet())
                return;
            using (var dialog = new DeviceSetFactory())
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                deviceSet = dialog.NewSet;
                deviceSet.DatabaseSync = dialog.DatabaseSync;
                deviceSet.InitializeControls();
                if (dialog.CreateDevicesFromDBSync || dialog.CreateFromTemplate)
                {
                    using (var progress = new ProgressDialog())
                    {
                        // Database sync wins when both creation choices are set.
                        if (dialog.CreateDevicesFromDBSync)
                            deviceSet.CreateDevicesFromDBSync(progress);
                        else
                            deviceSet.CreateDevicesFromTemplate(DeviceSetTemplates[dialog.DeviceSetTemplateIndex], progress);
                        progress.Close();
                    }
                }
            }
            UpdateMenus();
        }

        /// <summary>
        /// Opens a device set file (.pds) and connects it if its settings say so.
        /// </summary>
        public void OpenDeviceSet(string fileName)
        {
            if (!CloseDeviceSet())
                return;
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    // The device set and then the static persisted state are read from one stream,
                    // so this order must match SaveDeviceSet's writes exactly.
                    deviceSet = (DeviceSet)new BinaryFormatter { Binder = new DeviceSetBinder() }.Deserialize(stream);
                    DeviceSetPersistStatic.Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                // The previous set is already closed at this point, so a failed read leaves no set
                // open rather than a half-read one.
                deviceSet = null;
                UpdateMenus();
                MessageBox.Show(this, "Could not open " + fileName + ": " + e.Message, Title, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The file name is not part of the stream and is set after reading, so the next save
            // goes back to the same file.
            deviceSet.FileName = fileName;
            Options.LastDeviceSet = fileName;
            deviceSet.InitializeControls();
            deviceSet.OnLoaded();
            UpdateMenus();
            // Auto-connect runs last, once the controls are built and the menus show the open set.
            deviceSet.settings.PerformAutoConnect();
        }

        /// <summary>
        /// Saves the device set to a file (.pds).
        /// </summary>
        public void SaveDeviceSet(string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                new BinaryFormatter().Serialize(stream, deviceSet);
                DeviceSetPersistStatic.Serialize(stream);
            }
            deviceSet.FileName = fileName;
            Options.LastDeviceSet = fileName;
            UpdateMenus();
        }

        /// <summary>
        /// Closes the device set, saving it first when Auto Save is on and it has a file.
        /// Returns false when the user cancels.
        /// </summary>
        public bool CloseDeviceSet()
        {
            if (deviceSet == null)
                return true;
            // A set without a file is not auto-saved, so its changes are lost on close.
            if (deviceSet.settings.AutoSave && deviceSet.FileName != string.Empty)
                SaveDeviceSet(deviceSet.FileName);
            deviceSet.Dispose();
            // Fired after the set is disposed and before deviceSet is cleared.
            DeviceSet.FireDeviceSetClosedEvent();
            SerialNumberManager.Clear();
            deviceSet = null;
            UpdateMenus();
            return true;
        }

        private bool SaveDeviceSetAs()
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Filter = FileFilter;
                dialog.InitialDirectory = UserFilePath;
                dialog.DefaultExt = DeviceSet.Extension;
                dialog.FileName = deviceSet.Name + DeviceSet.Extension;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return false;
                SaveDeviceSet(dialog.FileName);
                return true;
            }
        }

        private void UpdateMenus()
        {
            bool open = deviceSet != null;
            // Save, Save As, Close and the device items need an open set.
            menuItemSave.Enabled = menuItemSaveAs.Enabled = menuItemClose.Enabled = open;
            menuItemNewDevice.Enabled = menuItemDeleteDevice.Enabled = open;
            Text = open ? Title + " - " + deviceSet.Name : Title;
        }

        #endregion

        #region Menu handlers

        private void menuItemNewDeviceSet_Click(object sender, EventArgs e)
        {
            NewDeviceSet();
        }

        private void menuItemOpen_Click(object sender, EventArgs e)
        {
            using (var dialog = new OpenFileDialog())
            {
                dialog.Filter = FileFilter;
                dialog.InitialDirectory = UserFilePath;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    OpenDeviceSet(dialog.FileName);
            }
        }

        private void menuItemSave_Click(object sender, EventArgs e)
        {
            // A set that has never been saved goes through Save As to get a file name.
            if (deviceSet.FileName == string.Empty)
                SaveDeviceSetAs();
            else
                SaveDeviceSet(deviceSet.FileName);
        }

        private void menuItemSaveAs_Click(object sender, EventArgs e)
        {
            SaveDeviceSetAs();
        }

        private void menuItemClose_Click(object sender, EventArgs e)
        {
            CloseDeviceSet();
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void menuItemNewDevice_Click(object sender, EventArgs e)
        {
            if (deviceSet == null)
                return;
            using (var factory = new DeviceFactory(deviceSet.settings.Connection.SupportedBusTypes))
            {
                if (factory.ShowDialog(this) != DialogResult.OK)
                    return;
                foreach (var device in factory.Devices)
                    deviceSet.AddDevice(device);
            }
        }

        private void menuItemDeleteDevice_Click(object sender, EventArgs e)
        {
            if (deviceSet != null && deviceSet.CurrentDevice != null)
                deviceSet.DeleteDevice();
        }

        /// <summary>
        /// Paste and Scan depend on the current device, so they are enabled each time the menu
        /// opens.
        /// </summary>
        private void menuItemEdit_DropDownOpening(object sender, EventArgs e)
        {
            var device = deviceSet != null ? deviceSet.CurrentDevice : null;
            menuItemPaste.Enabled = device != null && device.CanPaste();
            menuItemScan.Enabled = device != null && device.CanScan();
        }

        private void menuItemPaste_Click(object sender, EventArgs e)
        {
            var device = deviceSet != null ? deviceSet.CurrentDevice : null;
            if (device != null && device.CanPaste())
                device.OnPaste();
        }

        private void menuItemScan_Click(object sender, EventArgs e)
        {
            var device = deviceSet != null ? deviceSet.CurrentDevice : null;
            if (device != null && device.CanScan())
                device.OnScan();
        }

        private void menuItemOptions_Click(object sender, EventArgs e)
        {
            using (var form = new OptionsForm(Options))
            {
                if (form.ShowDialog(this) != DialogResult.OK)
                    return;
            }
            desktopToolbar.Visible = Options.General.showDesktopToolbar;
            // The same rule as SetConnectionStatus: always on top when the option is off, only
            // while connected when it is on.
            desktopToolbar.AlwaysOnTop = !Options.General.alwaysOnTopWhileConnected || (deviceSet != null && deviceSet.Connected);
        }

        private void menuItemShowDesktopToolbar_Click(object sender, EventArgs e)
        {
            desktopToolbar.Show();
        }

        #endregion

        /// <summary>
        /// The scanner hook (where it exists) tells this window when to type the scanned keys.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // Runs again whenever the handle is recreated, so the scanner always holds the current
            // handle.
            virtualScanner = new VirtualScanner(Handle.ToInt32());
        }

        protected override void WndProc(ref Message m)
        {
            // A zero message is skipped because message 0 is WM_NULL, which every window can
            // receive.
            if (virtualScanner != null && virtualScanner.Message != 0 && m.Msg == virtualScanner.Message)
                VirtualScanner.SendKeys();
            base.WndProc(ref m);
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            if (Options.General.showDesktopToolbar)
                desktopToolbar.Show();
            // Reopened only if the last file still exists, so a moved or deleted file shows no
            // error at start.
            if (Options.General.loadLastDeviceSet && File.Exists(Options.LastDeviceSet))
                OpenDeviceSet(Options.LastDeviceSet);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call runs first so that Closing handlers can cancel; a cancelled close
            // saves nothing.
            base.OnFormClosing(e);
            if (e.Cancel)
                return;
            // Read before CloseDeviceSet, which nulls deviceSet. A set that was never saved gives
            // an empty name here.
            string lastDeviceSet = deviceSet != null ? deviceSet.FileName : Options.LastDeviceSet;
            CloseDeviceSet();
            // Assigned after closing so the recorded value is the file open at exit, or the
            // earlier one when no set was open, whatever an auto-save did meanwhile.
            Options.LastDeviceSet = lastDeviceSet;
            // Bounds are kept only in the normal state, so minimized or maximized bounds never
            // become the next start's size.
            if (WindowState == FormWindowState.Normal)
            {
                Options.appFormLocation = Location;
                Options.appFormSize = Size;
            }
            Options.Save();
        }

        private void InitializeComponent()
        {
            this.menuStrip = new System.Windows.Forms.MenuStrip();
            this.menuItemFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemNewDeviceSet = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSave = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemClose = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemExit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemNewDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeleteDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemScan = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemTools = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemOptions = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemShowDesktopToolbar = new System.Windows.Forms.ToolStripMenuItem();
            this.tabControlDeviceSet = new System.Windows.Forms.TabControl();
            this.splitter = new System.Windows.Forms.Splitter();
            this.panelDevice = new System.Windows.Forms.Panel();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.statusLabelConnection = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelApplicationSync = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip.SuspendLayout();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip
            // 
            this.menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemFile,
            this.menuItemDevice,
            this.menuItemEdit,
            this.menuItemTools});
            this.menuStrip.Name = "menuStrip";
            // 
            // menuItemFile
            // 
            this.menuItemFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemNewDeviceSet,
            this.menuItemOpen,
            this.menuItemSave,
            this.menuItemSaveAs,
            this.menuItemClose,
            new System.Windows.Forms.ToolStripSeparator(),
            this.menuItemExit});
            this.menuItemFile.Name = "menuItemFile";
            this.menuItemFile.Text = "&File";
            this.menuItemNewDeviceSet.Name = "menuItemNewDeviceSet";
            this.menuItemNewDeviceSet.Text = "&New Device Set...";
            this.menuItemNewDeviceSet.Click += new System.EventHandler(this.menuItemNewDeviceSet_Click);
            this.menuItemOpen.Name = "menuItemOpen";
            this.menuItemOpen.Text = "&Open...";
            this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
            this.menuItemSave.Name = "menuItemSave";
            this.menuItemSave.Text = "&Save";
            this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
            this.menuItemSaveAs.Name = "menuItemSaveAs";
            this.menuItemSaveAs.Text = "Save &As...";
            this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
            this.menuItemClose.Name = "menuItemClose";
            this.menuItemClose.Text = "&Close";
            this.menuItemClose.Click += new System.EventHandler(this.menuItemClose_Click);
            this.menuItemExit.Name = "menuItemExit";
            this.menuItemExit.Text = "E&xit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemDevice
            // 
            this.menuItemDevice.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemNewDevice,
            this.menuItemDeleteDevice});
            this.menuItemDevice.Name = "menuItemDevice";
            this.menuItemDevice.Text = "&Device";
            this.menuItemNewDevice.Name = "menuItemNewDevice";
            this.menuItemNewDevice.Text = "&New Device...";
            this.menuItemNewDevice.Click += new System.EventHandler(this.menuItemNewDevice_Click);
            this.menuItemDeleteDevice.Name = "menuItemDeleteDevice";
            this.menuItemDeleteDevice.Text = "&Delete Device";
            this.menuItemDeleteDevice.Click += new System.EventHandler(this.menuItemDeleteDevice_Click);
            // 
            // menuItemEdit
            // 
            this.menuItemEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemPaste,
            this.menuItemScan});
            this.menuItemEdit.Name = "menuItemEdit";
            this.menuItemEdit.Text = "&Edit";
            this.menuItemEdit.DropDownOpening += new System.EventHandler(this.menuItemEdit_DropDownOpening);
            this.menuItemPaste.Name = "menuItemPaste";
            this.menuItemPaste.Text = "&Paste";
            this.menuItemPaste.Click += new System.EventHandler(this.menuItemPaste_Click);
            this.menuItemScan.Name = "menuItemScan";
            this.menuItemScan.Text = "S&can";
            this.menuItemScan.Click += new System.EventHandler(this.menuItemScan_Click);
            // 
            // menuItemTools
            // 
            this.menuItemTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemOptions,
            this.menuItemShowDesktopToolbar});
            this.menuItemTools.Name = "menuItemTools";
            this.menuItemTools.Text = "&Tools";
            this.menuItemOptions.Name = "menuItemOptions";
            this.menuItemOptions.Text = "&Options...";
            this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
            this.menuItemShowDesktopToolbar.Name = "menuItemShowDesktopToolbar";
            this.menuItemShowDesktopToolbar.Text = "Show &Desktop Toolbar";
            this.menuItemShowDesktopToolbar.Click += new System.EventHandler(this.menuItemShowDesktopToolbar_Click);
            // 
            // tabControlDeviceSet
            // 
            this.tabControlDeviceSet.Dock = System.Windows.Forms.DockStyle.Left;
            this.tabControlDeviceSet.Name = "tabControlDeviceSet";
            this.tabControlDeviceSet.Size = new System.Drawing.Size(220, 600);
            // 
            // splitter
            // 
            this.splitter.Dock = System.Windows.Forms.DockStyle.Left;
            this.splitter.Name = "splitter";
            // 
            // panelDevice
            // 
            this.panelDevice.AutoScroll = true;
            this.panelDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelDevice.Name = "panelDevice";
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.statusLabelConnection,
            this.statusLabelApplicationSync});
            this.statusStrip.Name = "statusStrip";
            this.statusLabelConnection.Name = "statusLabelConnection";
            this.statusLabelConnection.Spring = true;
            this.statusLabelConnection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.statusLabelApplicationSync.Name = "statusLabelApplicationSync";
            this.statusLabelApplicationSync.Spring = true;
            this.statusLabelApplicationSync.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // PyxiSimForm
            // 
            this.ClientSize = new System.Drawing.Size(1160, 640);
            this.Controls.Add(this.panelDevice);
            this.Controls.Add(this.splitter);
            this.Controls.Add(this.tabControlDeviceSet);
            this.Controls.Add(this.statusStrip);
            this.Controls.Add(this.menuStrip);
            this.MainMenuStrip = this.menuStrip;
            this.Name = "PyxiSimForm";
            this.Text = Title;
            this.menuStrip.ResumeLayout(false);
            this.menuStrip.PerformLayout();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
