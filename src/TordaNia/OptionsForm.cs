/*
 * Shows a modal options dialog that edits a shared Options object across General, Cubie and RFID
 * tabs. The constructor builds the controls and then copies each stored setting into its control.
 * OK copies the controls back into that same object and sets DialogResult.OK. Cancel only sets
 * DialogResult.Cancel, so the object is left as it was. Change handlers keep dependent controls in
 * step: each increment checkbox enables its number box, the viewer choice enables or clears
 * auto-format, and opening the Cubie tab hides the Cubie II group when Scateboard is selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    public class OptionsForm : Form
    {
        /// <summary>
        /// The same instance the caller passed in. buttonOK_Click writes into it directly, so the
        /// caller sees the edits without any copy being returned.
        /// </summary>
        private readonly Options options;
        private Button buttonCancel;
        private Button buttonOK;
        private CheckBox checkBoxAllowDuplicateCubieIISNs;
        private CheckBox checkBoxAllowDuplicateCubieSNs;
        private CheckBox checkBoxAutoFormat;
        private CheckBox checkBoxAutoSetToNotify;
        private CheckBox checkBoxBTFG;
        private CheckBox checkBoxDesktopToolbar;
        private CheckBox checkBoxIncrementCubieFromLast;
        private CheckBox checkBoxIncrementCubieIIFromLast;
        private CheckBox checkBoxInsertOnDrop;
        private CheckBox checkBoxLoadLastDeviceSet;
        private CheckBox checkBoxMoveToBack;
        private ComboBox comboBoxCubiePropertiesViewer;
        private IContainer components;
        private GroupBox cubieGroupBox;
        private GroupBox cubieIIGroupBox;
        private GroupBox groupBoxConnectionType;
        private GroupBox groupBoxTagDisplayFormat;
        private Label labelCubiePropertiesViewer;
        private NumericUpDown numericUpDownCubieIILastUsed;
        private NumericUpDown numericUpDownCubieLastUsed;
        private RadioButton radioButtonHex;
        private RadioButton radioButtonOctal;
        private RadioButton radioButtonPccp;
        private RadioButton radioButtonScateboard;
        private TabControl tabControlOptions;
        private TabPage tabPageCubie;
        private TabPage tabPageGeneral;
        private TabPage tabPageRFID;
        private ToolTip toolTip1;

        /// <summary>
        /// InitializeComponent must run first because every assignment below reads or writes
        /// controls it creates.
        /// </summary>
        public OptionsForm(Options options)
        {
            this.InitializeComponent();
            this.options = options;
            this.checkBoxBTFG.Checked = options.General.bringToForegroundOnStatusChange;
            this.checkBoxDesktopToolbar.Checked = options.General.showDesktopToolbar;
            this.checkBoxMoveToBack.Checked = options.General.alwaysOnTopWhileConnected;
            this.checkBoxLoadLastDeviceSet.Checked = options.General.loadLastDeviceSet;
            // Only NamedPipe maps to the Scateboard radio button. Any other stored connection type
            // shows as Cabinet Controller, and after OK it is saved back as Pccp.
            if (options.General.defaultConnectionType == ConnectionType.NamedPipe)
            {
                this.radioButtonScateboard.Checked = true;
            }
            else
            {
                this.radioButtonPccp.Checked = true;
            }
            this.checkBoxInsertOnDrop.Checked = options.Cubie.insertOnDrop;
            this.checkBoxAutoSetToNotify.Checked = options.Cubie.autoSetOpenToNotify;
            // The ranges are set before Value on purpose. NumericUpDown throws
            // ArgumentOutOfRangeException when a value falls outside Minimum..Maximum, so a stored
            // value of 0 still throws here.
            this.numericUpDownCubieLastUsed.Minimum = 1M;
            this.numericUpDownCubieLastUsed.Maximum = UInt32.MaxValue;
            this.numericUpDownCubieIILastUsed.Minimum = 1M;
            this.numericUpDownCubieIILastUsed.Maximum = UInt40.MaxValue;
            // Enabled is assigned explicitly because CheckedChanged fires only when Checked
            // actually changes. A stored false on an already unchecked box would otherwise leave
            // the number box enabled.
            this.numericUpDownCubieLastUsed.Enabled = this.checkBoxIncrementCubieFromLast.Checked = options.Cubie.incrementCubieFromLastUsed;
            this.numericUpDownCubieIILastUsed.Enabled = this.checkBoxIncrementCubieIIFromLast.Checked = options.Cubie.incrementCubieIIFromLastUsed;
            this.numericUpDownCubieLastUsed.Value = options.Cubie.cubieLastUsed;
            this.numericUpDownCubieIILastUsed.Value = options.Cubie.cubieIILastUsed;
            this.checkBoxAllowDuplicateCubieSNs.Checked = options.Cubie.allowCubieDuplicateSerialNumbers;
            this.checkBoxAllowDuplicateCubieIISNs.Checked = options.Cubie.allowCubieIIDuplicateSerialNumbers;
            // Binding the data source selects an item and raises SelectedIndexChanged, which sets
            // whether auto-format is enabled.
            this.comboBoxCubiePropertiesViewer.DataSource = Options.cubiePropertiesViewers;
            // An empty stored viewer keeps whatever item the binding selected. FindString matches
            // by prefix and returns -1 when nothing matches, and in that case the selection is
            // also left alone.
            if (options.Cubie.propertiesViewer != string.Empty)
            {
                int index;
                if ((index = this.comboBoxCubiePropertiesViewer.FindString(options.Cubie.propertiesViewer)) != -1)
                {
                    this.comboBoxCubiePropertiesViewer.SelectedIndex = index;
                }
            }
            // This runs after the combo box is bound, so the stored flag is applied after the
            // selection handler may already have cleared the box.
            this.checkBoxAutoFormat.Checked = options.Cubie.autoFormatCubies;
            // Any format other than Hexadecimal is shown, and after OK saved, as Octal.
            if (options.RFID.tagDisplayFormat == Options.TagDisplayFormat.Hexadecimal)
            {
                this.radioButtonHex.Checked = true;
            }
            else
            {
                this.radioButtonOctal.Checked = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog once this handler returns. The copies that
        /// follow still complete first, so the caller reads the updated options after ShowDialog
        /// returns.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.options.General.bringToForegroundOnStatusChange = this.checkBoxBTFG.Checked;
            this.options.General.showDesktopToolbar = this.checkBoxDesktopToolbar.Checked;
            this.options.General.alwaysOnTopWhileConnected = this.checkBoxMoveToBack.Checked;
            this.options.General.loadLastDeviceSet = this.checkBoxLoadLastDeviceSet.Checked;
            this.options.General.defaultConnectionType = this.radioButtonScateboard.Checked
                                                             ? ConnectionType.NamedPipe
                                                             : ConnectionType.Pccp;
            this.options.Cubie.insertOnDrop = this.checkBoxInsertOnDrop.Checked;
            this.options.Cubie.autoSetOpenToNotify = this.checkBoxAutoSetToNotify.Checked;
            this.options.Cubie.propertiesViewer = this.comboBoxCubiePropertiesViewer.SelectedItem.ToString();
            this.options.Cubie.autoFormatCubies = this.checkBoxAutoFormat.Checked;
            this.options.Cubie.incrementCubieFromLastUsed = this.checkBoxIncrementCubieFromLast.Checked;
            // NumericUpDown holds whole numbers here (the designer sets no DecimalPlaces), so
            // ToUInt64 drops no fraction.
            this.options.Cubie.cubieLastUsed = decimal.ToUInt64(this.numericUpDownCubieLastUsed.Value);
            this.options.Cubie.allowCubieDuplicateSerialNumbers = this.checkBoxAllowDuplicateCubieSNs.Checked;
            this.options.Cubie.incrementCubieIIFromLastUsed = this.checkBoxIncrementCubieIIFromLast.Checked;
            this.options.Cubie.cubieIILastUsed = decimal.ToUInt64(this.numericUpDownCubieIILastUsed.Value);
            this.options.Cubie.allowCubieIIDuplicateSerialNumbers = this.checkBoxAllowDuplicateCubieIISNs.Checked;
            if (this.radioButtonHex.Checked)
            {
                this.options.RFID.tagDisplayFormat = Options.TagDisplayFormat.Hexadecimal;
            }
            else
            {
                this.options.RFID.tagDisplayFormat = Options.TagDisplayFormat.Octal;
            }
        }

        /// <summary>
        /// Only the result is set, so the shared options object is not modified.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// A last-used number can only be edited while incrementing from it is turned on.
        /// </summary>
        private void checkBoxIncrementCubieFromLast_CheckedChanged(object sender, EventArgs e)
        {
            this.numericUpDownCubieLastUsed.Enabled = this.checkBoxIncrementCubieFromLast.Checked;
        }

        private void checkBoxIncrementCubieIIFromLast_CheckedChanged(object sender, EventArgs e)
        {
            this.numericUpDownCubieIILastUsed.Enabled = this.checkBoxIncrementCubieIIFromLast.Checked;
        }

        /// <summary>
        /// The condition assigns Enabled from CubiePropertiesViewerCanFormat. When the chosen
        /// viewer cannot format, the box is also unchecked, so a disabled box cannot carry true
        /// into OK.
        /// </summary>
        private void comboBoxCubiePropertiesViewer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (
                !(this.checkBoxAutoFormat.Enabled =
                  Options.CubiePropertiesViewerCanFormat(this.comboBoxCubiePropertiesViewer.SelectedItem.ToString())))
            {
                this.checkBoxAutoFormat.Checked = false;
            }
        }

        /// <summary>
        /// This reads the live radio button rather than the saved option. Switching to Scateboard
        /// on General and then opening Cubie hides the Cubie II group even before OK is pressed.
        /// </summary>
        private void tabControlOptions_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.tabControlOptions.SelectedTab == this.tabPageCubie)
            {
                this.cubieIIGroupBox.Visible = !this.radioButtonScateboard.Checked;
            }
        }

        /// <summary>
        /// Designer-style layout code that builds the three tabs and wires the event handlers. It
        /// starts both serial-number boxes in hexadecimal with minimum 1, and starts auto-format
        /// disabled until a viewer that can format is selected. Layout is suspended while controls
        /// are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.toolTip1 = new ToolTip(this.components);
            this.tabPageGeneral = new TabPage();
            this.groupBoxConnectionType = new GroupBox();
            this.radioButtonPccp = new RadioButton();
            this.radioButtonScateboard = new RadioButton();
            this.checkBoxMoveToBack = new CheckBox();
            this.checkBoxLoadLastDeviceSet = new CheckBox();
            this.checkBoxDesktopToolbar = new CheckBox();
            this.checkBoxBTFG = new CheckBox();
            this.tabPageCubie = new TabPage();
            this.cubieGroupBox = new GroupBox();
            this.checkBoxAllowDuplicateCubieSNs = new CheckBox();
            this.checkBoxIncrementCubieFromLast = new CheckBox();
            this.numericUpDownCubieLastUsed = new NumericUpDown();
            this.cubieIIGroupBox = new GroupBox();
            this.checkBoxAllowDuplicateCubieIISNs = new CheckBox();
            this.checkBoxIncrementCubieIIFromLast = new CheckBox();
            this.numericUpDownCubieIILastUsed = new NumericUpDown();
            this.checkBoxAutoFormat = new CheckBox();
            this.comboBoxCubiePropertiesViewer = new ComboBox();
            this.labelCubiePropertiesViewer = new Label();
            this.checkBoxAutoSetToNotify = new CheckBox();
            this.checkBoxInsertOnDrop = new CheckBox();
            this.tabControlOptions = new TabControl();
            this.tabPageRFID = new TabPage();
            this.groupBoxTagDisplayFormat = new GroupBox();
            this.radioButtonOctal = new RadioButton();
            this.radioButtonHex = new RadioButton();
            this.tabPageGeneral.SuspendLayout();
            this.groupBoxConnectionType.SuspendLayout();
            this.tabPageCubie.SuspendLayout();
            this.cubieGroupBox.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownCubieLastUsed)).BeginInit();
            this.cubieIIGroupBox.SuspendLayout();
            ((ISupportInitialize)(this.numericUpDownCubieIILastUsed)).BeginInit();
            this.tabControlOptions.SuspendLayout();
            this.tabPageRFID.SuspendLayout();
            this.groupBoxTagDisplayFormat.SuspendLayout();
            base.SuspendLayout();
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(0x130, 0x157);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(0x4b, 0x17);
            this.buttonCancel.TabIndex = 1;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            this.buttonOK.Location = new System.Drawing.Point(0xe0, 0x157);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(0x4b, 0x17);
            this.buttonOK.TabIndex = 2;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            this.tabPageGeneral.Controls.Add(this.groupBoxConnectionType);
            this.tabPageGeneral.Controls.Add(this.checkBoxMoveToBack);
            this.tabPageGeneral.Controls.Add(this.checkBoxLoadLastDeviceSet);
            this.tabPageGeneral.Controls.Add(this.checkBoxDesktopToolbar);
            this.tabPageGeneral.Controls.Add(this.checkBoxBTFG);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 0x16);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Size = new Size(0x170, 0x12f);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            this.groupBoxConnectionType.Controls.Add(this.radioButtonPccp);
            this.groupBoxConnectionType.Controls.Add(this.radioButtonScateboard);
            this.groupBoxConnectionType.Location = new System.Drawing.Point(0x10, 0x80);
            this.groupBoxConnectionType.Name = "groupBoxConnectionType";
            this.groupBoxConnectionType.Size = new Size(0xb0, 0x60);
            this.groupBoxConnectionType.TabIndex = 11;
            this.groupBoxConnectionType.TabStop = false;
            this.groupBoxConnectionType.Text = "Default Emulation Type";
            this.radioButtonPccp.Checked = true;
            this.radioButtonPccp.Location = new System.Drawing.Point(6, 0x36);
            this.radioButtonPccp.Name = "radioButtonPccp";
            this.radioButtonPccp.Size = new Size(0xa4, 0x18);
            this.radioButtonPccp.TabIndex = 1;
            this.radioButtonPccp.TabStop = true;
            this.radioButtonPccp.Text = "Cabinet Controller";
            this.radioButtonScateboard.Location = new System.Drawing.Point(6, 0x18);
            this.radioButtonScateboard.Name = "radioButtonScateboard";
            this.radioButtonScateboard.Size = new Size(0xa4, 0x18);
            this.radioButtonScateboard.TabIndex = 0;
            this.radioButtonScateboard.Text = "USB Scateboard";
            this.checkBoxMoveToBack.Location = new System.Drawing.Point(0x10, 0x40);
            this.checkBoxMoveToBack.Name = "checkBoxMoveToBack";
            this.checkBoxMoveToBack.Size = new Size(0x158, 0x18);
            this.checkBoxMoveToBack.TabIndex = 3;
            this.checkBoxMoveToBack.Text = "Desktop toolbar always-on-top only when client connected";
            this.checkBoxLoadLastDeviceSet.Location = new System.Drawing.Point(0x10, 0x58);
            this.checkBoxLoadLastDeviceSet.Name = "checkBoxLoadLastDeviceSet";
            this.checkBoxLoadLastDeviceSet.Size = new Size(0x158, 0x18);
            this.checkBoxLoadLastDeviceSet.TabIndex = 2;
            this.checkBoxLoadLastDeviceSet.Text = "Load last device set at startup";
            this.checkBoxDesktopToolbar.Location = new System.Drawing.Point(0x10, 40);
            this.checkBoxDesktopToolbar.Name = "checkBoxDesktopToolbar";
            this.checkBoxDesktopToolbar.Size = new Size(0x158, 0x18);
            this.checkBoxDesktopToolbar.TabIndex = 1;
            this.checkBoxDesktopToolbar.Text = "Show desktop toolbar";
            this.checkBoxBTFG.Location = new System.Drawing.Point(0x10, 0x10);
            this.checkBoxBTFG.Name = "checkBoxBTFG";
            this.checkBoxBTFG.Size = new Size(0x158, 0x18);
            this.checkBoxBTFG.TabIndex = 0;
            this.checkBoxBTFG.Text = "Bring Simulator to foreground on device status change";
            this.tabPageCubie.Controls.Add(this.cubieGroupBox);
            this.tabPageCubie.Controls.Add(this.cubieIIGroupBox);
            this.tabPageCubie.Controls.Add(this.checkBoxAutoFormat);
            this.tabPageCubie.Controls.Add(this.comboBoxCubiePropertiesViewer);
            this.tabPageCubie.Controls.Add(this.labelCubiePropertiesViewer);
            this.tabPageCubie.Controls.Add(this.checkBoxAutoSetToNotify);
            this.tabPageCubie.Controls.Add(this.checkBoxInsertOnDrop);
            this.tabPageCubie.Location = new System.Drawing.Point(4, 0x16);
            this.tabPageCubie.Name = "tabPageCubie";
            this.tabPageCubie.Size = new Size(0x170, 0x12f);
            this.tabPageCubie.TabIndex = 1;
            this.tabPageCubie.Text = "Cubie";
            this.tabPageCubie.UseVisualStyleBackColor = true;
            this.cubieGroupBox.Controls.Add(this.checkBoxAllowDuplicateCubieSNs);
            this.cubieGroupBox.Controls.Add(this.checkBoxIncrementCubieFromLast);
            this.cubieGroupBox.Controls.Add(this.numericUpDownCubieLastUsed);
            this.cubieGroupBox.Location = new System.Drawing.Point(6, 0x43);
            this.cubieGroupBox.Name = "cubieGroupBox";
            this.cubieGroupBox.Size = new Size(0x165, 0x46);
            this.cubieGroupBox.TabIndex = 0x10;
            this.cubieGroupBox.TabStop = false;
            this.cubieGroupBox.Text = "Cubie Serial Number Properties";
            this.checkBoxAllowDuplicateCubieSNs.Location = new System.Drawing.Point(6, 0x2a);
            this.checkBoxAllowDuplicateCubieSNs.Name = "checkBoxAllowDuplicateCubieSNs";
            this.checkBoxAllowDuplicateCubieSNs.Size = new Size(0x158, 0x18);
            this.checkBoxAllowDuplicateCubieSNs.TabIndex = 15;
            this.checkBoxAllowDuplicateCubieSNs.Text = "Allow duplicate serial numbers";
            this.checkBoxIncrementCubieFromLast.Location = new System.Drawing.Point(6, 0x10);
            this.checkBoxIncrementCubieFromLast.Name = "checkBoxIncrementCubieFromLast";
            this.checkBoxIncrementCubieFromLast.Size = new Size(0xe8, 0x18);
            this.checkBoxIncrementCubieFromLast.TabIndex = 14;
            this.checkBoxIncrementCubieFromLast.Text = "Increment serial numbers from last used";
            this.checkBoxIncrementCubieFromLast.CheckedChanged += new EventHandler(this.checkBoxIncrementCubieFromLast_CheckedChanged);
            this.numericUpDownCubieLastUsed.Hexadecimal = true;
            this.numericUpDownCubieLastUsed.Location = new System.Drawing.Point(0xee, 0x10);
            this.numericUpDownCubieLastUsed.Maximum = new decimal(new [] {-1, 0, 0, 0});
            this.numericUpDownCubieLastUsed.Minimum = new decimal(new [] {1, 0, 0, 0});
            this.numericUpDownCubieLastUsed.Name = "numericUpDownCubieLastUsed";
            this.numericUpDownCubieLastUsed.Size = new Size(0x68, 20);
            this.numericUpDownCubieLastUsed.TabIndex = 13;
            this.numericUpDownCubieLastUsed.Value = new decimal(new [] {1, 0, 0, 0});
            this.cubieIIGroupBox.Controls.Add(this.checkBoxAllowDuplicateCubieIISNs);
            this.cubieIIGroupBox.Controls.Add(this.checkBoxIncrementCubieIIFromLast);
            this.cubieIIGroupBox.Controls.Add(this.numericUpDownCubieIILastUsed);
            this.cubieIIGroupBox.Location = new System.Drawing.Point(6, 0x8f);
            this.cubieIIGroupBox.Name = "cubieIIGroupBox";
            this.cubieIIGroupBox.Size = new Size(0x165, 0x46);
            this.cubieIIGroupBox.TabIndex = 15;
            this.cubieIIGroupBox.TabStop = false;
            this.cubieIIGroupBox.Text = "Cubie II Serial Number Properties";
            this.checkBoxAllowDuplicateCubieIISNs.Location = new System.Drawing.Point(6, 0x2a);
            this.checkBoxAllowDuplicateCubieIISNs.Name = "checkBoxAllowDuplicateCubieIISNs";
            this.checkBoxAllowDuplicateCubieIISNs.Size = new Size(0x158, 0x18);
            this.checkBoxAllowDuplicateCubieIISNs.TabIndex = 15;
            this.checkBoxAllowDuplicateCubieIISNs.Text = "Allow duplicate serial numbers";
            this.checkBoxIncrementCubieIIFromLast.Location = new System.Drawing.Point(6, 0x10);
            this.checkBoxIncrementCubieIIFromLast.Name = "checkBoxIncrementCubieIIFromLast";
            this.checkBoxIncrementCubieIIFromLast.Size = new Size(0xe8, 0x18);
            this.checkBoxIncrementCubieIIFromLast.TabIndex = 14;
            this.checkBoxIncrementCubieIIFromLast.Text = "Increment serial numbers from last used";
            this.checkBoxIncrementCubieIIFromLast.CheckedChanged += new EventHandler(this.checkBoxIncrementCubieIIFromLast_CheckedChanged);
            this.numericUpDownCubieIILastUsed.Hexadecimal = true;
            this.numericUpDownCubieIILastUsed.Location = new System.Drawing.Point(0xee, 0x10);
            this.numericUpDownCubieIILastUsed.Maximum = new decimal(new [] {-1, 0, 0, 0});
            this.numericUpDownCubieIILastUsed.Minimum = new decimal(new [] {1, 0, 0, 0});
            this.numericUpDownCubieIILastUsed.Name = "numericUpDownCubieIILastUsed";
            this.numericUpDownCubieIILastUsed.Size = new Size(0x68, 20);
            this.numericUpDownCubieIILastUsed.TabIndex = 13;
            this.numericUpDownCubieIILastUsed.Value = new decimal(new [] {1, 0, 0, 0});
            this.checkBoxAutoFormat.Enabled = false;
            this.checkBoxAutoFormat.Location = new System.Drawing.Point(0x10, 0x111);
            this.checkBoxAutoFormat.Name = "checkBoxAutoFormat";
            this.checkBoxAutoFormat.Size = new Size(0x158, 0x18);
            this.checkBoxAutoFormat.TabIndex = 0xb;
            this.checkBoxAutoFormat.Text = "Format cubies upon creation ";
            this.comboBoxCubiePropertiesViewer.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxCubiePropertiesViewer.Location = new System.Drawing.Point(0x10, 0xf8);
            this.comboBoxCubiePropertiesViewer.Name = "comboBoxCubiePropertiesViewer";
            this.comboBoxCubiePropertiesViewer.Size = new Size(320, 0x15);
            this.comboBoxCubiePropertiesViewer.TabIndex = 3;
            this.comboBoxCubiePropertiesViewer.SelectedIndexChanged += new EventHandler(this.comboBoxCubiePropertiesViewer_SelectedIndexChanged);
            this.labelCubiePropertiesViewer.Location = new System.Drawing.Point(0x10, 0xe2);
            this.labelCubiePropertiesViewer.Name = "labelCubiePropertiesViewer";
            this.labelCubiePropertiesViewer.Size = new Size(0xf4, 0x11);
            this.labelCubiePropertiesViewer.TabIndex = 2;
            this.labelCubiePropertiesViewer.Text = "Properties Viewer:";
            this.checkBoxAutoSetToNotify.Location = new System.Drawing.Point(0x10, 40);
            this.checkBoxAutoSetToNotify.Name = "checkBoxAutoSetToNotify";
            this.checkBoxAutoSetToNotify.Size = new Size(0x158, 0x18);
            this.checkBoxAutoSetToNotify.TabIndex = 1;
            this.checkBoxAutoSetToNotify.Text = "Automatically set device open position to notify position";
            this.checkBoxInsertOnDrop.Location = new System.Drawing.Point(0x10, 0x10);
            this.checkBoxInsertOnDrop.Name = "checkBoxInsertOnDrop";
            this.checkBoxInsertOnDrop.Size = new Size(0x158, 0x18);
            this.checkBoxInsertOnDrop.TabIndex = 0;
            this.checkBoxInsertOnDrop.Text = "Latch cubie on create, drop or paste";
            this.tabControlOptions.Controls.Add(this.tabPageGeneral);
            this.tabControlOptions.Controls.Add(this.tabPageCubie);
            this.tabControlOptions.Controls.Add(this.tabPageRFID);
            this.tabControlOptions.ItemSize = new Size(0x31, 0x12);
            this.tabControlOptions.Location = new System.Drawing.Point(8, 8);
            this.tabControlOptions.Name = "tabControlOptions";
            this.tabControlOptions.SelectedIndex = 0;
            this.tabControlOptions.Size = new Size(0x178, 0x149);
            this.tabControlOptions.TabIndex = 0;
            this.tabControlOptions.SelectedIndexChanged += new EventHandler(this.tabControlOptions_SelectedIndexChanged);
            this.tabPageRFID.Controls.Add(this.groupBoxTagDisplayFormat);
            this.tabPageRFID.Location = new System.Drawing.Point(4, 0x16);
            this.tabPageRFID.Name = "tabPageRFID";
            this.tabPageRFID.Size = new Size(0x170, 0x12f);
            this.tabPageRFID.TabIndex = 2;
            this.tabPageRFID.Text = "RFID";
            this.tabPageRFID.UseVisualStyleBackColor = true;
            this.groupBoxTagDisplayFormat.Controls.Add(this.radioButtonOctal);
            this.groupBoxTagDisplayFormat.Controls.Add(this.radioButtonHex);
            this.groupBoxTagDisplayFormat.Location = new System.Drawing.Point(14, 15);
            this.groupBoxTagDisplayFormat.Name = "groupBoxTagDisplayFormat";
            this.groupBoxTagDisplayFormat.Size = new Size(0x8e, 0x46);
            this.groupBoxTagDisplayFormat.TabIndex = 0;
            this.groupBoxTagDisplayFormat.TabStop = false;
            this.groupBoxTagDisplayFormat.Text = "RFID Tag Display Format";
            this.radioButtonOctal.AutoSize = true;
            this.radioButtonOctal.Location = new System.Drawing.Point(7, 0x2b);
            this.radioButtonOctal.Name = "radioButtonOctal";
            this.radioButtonOctal.Size = new Size(50, 0x11);
            this.radioButtonOctal.TabIndex = 1;
            this.radioButtonOctal.Text = "Octal";
            this.radioButtonOctal.UseVisualStyleBackColor = true;
            this.radioButtonHex.AutoSize = true;
            this.radioButtonHex.Checked = true;
            this.radioButtonHex.Location = new System.Drawing.Point(6, 0x13);
            this.radioButtonHex.Name = "radioButtonHex";
            this.radioButtonHex.Size = new Size(0x56, 0x11);
            this.radioButtonHex.TabIndex = 0;
            this.radioButtonHex.TabStop = true;
            this.radioButtonHex.Text = "Hexadecimal";
            this.radioButtonHex.UseVisualStyleBackColor = true;
            this.AutoScaleBaseSize = new Size(5, 13);
            this.ClientSize = new Size(0x188, 370);
            base.Controls.Add(this.buttonOK);
            base.Controls.Add(this.buttonCancel);
            base.Controls.Add(this.tabControlOptions);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "OptionsForm";
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Options";
            this.tabPageGeneral.ResumeLayout(false);
            this.groupBoxConnectionType.ResumeLayout(false);
            this.tabPageCubie.ResumeLayout(false);
            this.cubieGroupBox.ResumeLayout(false);
            ((ISupportInitialize)(this.numericUpDownCubieLastUsed)).EndInit();
            this.cubieIIGroupBox.ResumeLayout(false);
            ((ISupportInitialize)(this.numericUpDownCubieIILastUsed)).EndInit();
            this.tabControlOptions.ResumeLayout(false);
            this.tabPageRFID.ResumeLayout(false);
            this.groupBoxTagDisplayFormat.ResumeLayout(false);
            this.groupBoxTagDisplayFormat.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
