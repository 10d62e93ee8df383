/*
 * Builds a Cubie from the user's choice of height, width and hexadecimal serial number. The height
 * list drives the width list: allowedWidthLists is indexed by the height's position, so it needs
 * one list for each entry in allowedHeights. OK checks the serial number against the pocket type's
 * range and, unless duplicates are allowed, against the numbers already allocated. It then creates
 * the cubie, formats it if the options say so, and closes the dialog; after Cancel, Cubie stays
 * null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
    /// <summary>
    /// The Create Cubie dialog: the height and width of a new cubie of the grid's pocket type, and
    /// its serial number (the next free one, following the cubie options).
    /// </summary>
    public class CubieFactory : Form
    {
        private readonly PocketType pocketType;
        private readonly IList<IList<byte>> allowedWidthLists;
        private Cubie cubie;

        private Label labelType;
        private Label labelHeight;
        private ComboBox comboBoxHeight;
        private Label labelWidth;
        private ComboBox comboBoxWidth;
        private Label labelSerialNumber;
        private TextBox textBoxSerialNumber;
        private Button buttonOK;
        private Button buttonCancel;

        public CubieFactory(PocketType pocketType, IList<IList<byte>> allowedWidthLists, byte[] allowedHeights)
        {
            this.pocketType = pocketType;
            this.allowedWidthLists = allowedWidthLists;
            InitializeComponent();

            labelType.Text = "Pocket type: " + pocketType;
            foreach (byte height in allowedHeights)
                comboBoxHeight.Items.Add(height);
            // Selecting index 0 fires comboBoxHeight_SelectedIndexChanged, which fills the width
            // list; allowedHeights must not be empty, or this throws.
            comboBoxHeight.SelectedIndex = 0;
            textBoxSerialNumber.Text = Cubie.GetNextSerialNumber(pocketType).ToString(SerialNumberFormat);
        }

        /// <summary>
        /// The cubie created when the dialog is accepted.
        /// </summary>
        public Cubie Cubie
        {
            get { return cubie; }
        }

        private string SerialNumberFormat
        {
            // Legacy numbers are shown as 8 hex digits and all others as 10, matching the 32-bit
            // and 40-bit limits in buttonOK_Click; the text box takes at most 10 characters.
            get { return pocketType == PocketType.Legacy ? "X8" : "X10"; }
        }

        private void comboBoxHeight_SelectedIndexChanged(object sender, EventArgs e)
        {
            comboBoxWidth.Items.Clear();
            foreach (byte width in allowedWidthLists[comboBoxHeight.SelectedIndex])
                comboBoxWidth.Items.Add(width);
            // Each width list must have at least one entry, or this selection throws.
            comboBoxWidth.SelectedIndex = 0;
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            ulong serialNumber;
            ulong maxSerialNumber = pocketType == PocketType.Legacy ? UInt32.MaxValue : (ulong)UInt40.MaxValue;
            // HexNumber takes no 0x prefix. For example, a Legacy cubie with the text 1FFFFFFFF
            // parses to 8589934591, which is above UInt32.MaxValue, so it is rejected; zero is
            // also rejected.
            if (!ulong.TryParse(textBoxSerialNumber.Text, NumberStyles.HexNumber, null, out serialNumber) || serialNumber == 0 || serialNumber > maxSerialNumber)
            {
                MessageBox.Show(this, "The serial number must be a hexadecimal number from 1 to " + maxSerialNumber.ToString("X") + ".", Text);
                return;
            }
            // The value is within 40 bits by this point, so the cast to UInt40 keeps it whole.
            if (!PyxiSimForm.Options.Cubie.AllowDuplicateSerialNumbers(pocketType) && SerialNumberManager.SerialNumberIsAllocated((UInt40)serialNumber))
            {
                MessageBox.Show(this, "Serial number " + serialNumber.ToString(SerialNumberFormat) + " is already in use.", Text);
                return;
            }

            // Both lists were filled with byte values, so SelectedItem holds a boxed byte and
            // these unboxing casts succeed.
            cubie = new Cubie(pocketType, (byte)comboBoxWidth.SelectedItem, (byte)comboBoxHeight.SelectedItem, (UInt40)serialNumber);
            if (PyxiSimForm.Options.Cubie.autoFormatCubies)
                PyxiSimForm.Options.FormatCubie(cubie);
            // Setting DialogResult closes the modal dialog; each failed check returns before this
            // line, so the dialog stays open for another try.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.labelType = new System.Windows.Forms.Label();
            this.labelHeight = new System.Windows.Forms.Label();
            this.comboBoxHeight = new System.Windows.Forms.ComboBox();
            this.labelWidth = new System.Windows.Forms.Label();
            this.comboBoxWidth = new System.Windows.Forms.ComboBox();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.textBoxSerialNumber = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelType
            // 
            this.labelType.Location = new System.Drawing.Point(16, 16);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(216, 20);
            this.labelType.TabIndex = 0;
            // 
            // labelHeight
            // 
            this.labelHeight.Location = new System.Drawing.Point(16, 48);
            this.labelHeight.Name = "labelHeight";
            this.labelHeight.Size = new System.Drawing.Size(96, 20);
            this.labelHeight.TabIndex = 1;
            this.labelHeight.Text = "Height:";
            // 
            // comboBoxHeight
            // 
            this.comboBoxHeight.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHeight.Location = new System.Drawing.Point(120, 45);
            this.comboBoxHeight.Name = "comboBoxHeight";
            this.comboBoxHeight.Size = new System.Drawing.Size(112, 21);
            this.comboBoxHeight.TabIndex = 2;
            this.comboBoxHeight.SelectedIndexChanged += new System.EventHandler(this.comboBoxHeight_SelectedIndexChanged);
            // 
            // labelWidth
            // 
            this.labelWidth.Location = new System.Drawing.Point(16, 80);
            this.labelWidth.Name = "labelWidth";
            this.labelWidth.Size = new System.Drawing.Size(96, 20);
            this.labelWidth.TabIndex = 3;
            this.labelWidth.Text = "Width:";
            // 
            // comboBoxWidth
            // 
            this.comboBoxWidth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxWidth.Location = new System.Drawing.Point(120, 77);
            this.comboBoxWidth.Name = "comboBoxWidth";
            this.comboBoxWidth.Size = new System.Drawing.Size(112, 21);
            this.comboBoxWidth.TabIndex = 4;
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.Location = new System.Drawing.Point(16, 112);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(96, 20);
            this.labelSerialNumber.TabIndex = 5;
            this.labelSerialNumber.Text = "Serial number:";
            // 
            // textBoxSerialNumber
            // 
            this.textBoxSerialNumber.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.textBoxSerialNumber.Location = new System.Drawing.Point(120, 109);
            this.textBoxSerialNumber.MaxLength = 10;
            this.textBoxSerialNumber.Name = "textBoxSerialNumber";
            this.textBoxSerialNumber.Size = new System.Drawing.Size(112, 20);
            this.textBoxSerialNumber.TabIndex = 6;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(72, 148);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 24);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(157, 148);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 24);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "Cancel";
            // 
            // CubieFactory
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(248, 188);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxSerialNumber);
            this.Controls.Add(this.labelSerialNumber);
            this.Controls.Add(this.comboBoxWidth);
            this.Controls.Add(this.labelWidth);
            this.Controls.Add(this.comboBoxHeight);
            this.Controls.Add(this.labelHeight);
            this.Controls.Add(this.labelType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CubieFactory";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Cubie";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
