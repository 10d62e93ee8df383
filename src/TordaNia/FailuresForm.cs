/*
 * Modal dialog that edits a FailureConditions object. The constructor copies its occurrence and
 * frequency into the controls, and the radio handler tracks the chosen occurrence in a field. Only
 * the OK click writes type, occurrence and frequency back, so Cancel changes nothing. The
 * occurrence group is disabled while the combo's first entry is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace TordaNia
{
    public class FailuresForm : Form
    {
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ComboBox comboBoxType;
        private System.Windows.Forms.GroupBox groupBoxOccurrence;
        private System.Windows.Forms.NumericUpDown numericUpDownFrequency;
        private System.Windows.Forms.RadioButton radioButtonFrequency;
        private System.Windows.Forms.RadioButton radioButtonRandom;
        private System.Windows.Forms.RadioButton radioButtonAlways;
        private System.Windows.Forms.RadioButton radioButtonNext;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label labelType;
        private System.ComponentModel.Container components = null;

        private RadioButton[] radioButtons;
        private FailureOccurrence occurrence;
        private int frequency;

        private FailureConditions conditions;

        public FailuresForm(FailureConditions conditions)
        {
            InitializeComponent();

            this.conditions = conditions;
            this.occurrence = conditions.Occurrence;
            this.frequency = conditions.Frequency;
            // A stored frequency of 0 leaves the designer default of 2 in the spinner, so pressing
            // OK then writes 2 back.
            if (this.frequency != 0)
                this.numericUpDownFrequency.Value = this.frequency;

            int cur;
            this.comboBoxType.DataSource = conditions.GetFailureNames(out cur);
            // Setting SelectedIndex fires comboBoxType_SelectedIndexChanged, which enables the
            // occurrence group unless index 0 is chosen.
            this.comboBoxType.SelectedIndex = cur;

            // The array order must match FailureOccurrence's numeric values, because the enum is
            // cast to an index here and back from an index in radioButton_CheckedChanged.
            radioButtons = new RadioButton[] {radioButtonNext, radioButtonAlways,
                radioButtonRandom, radioButtonFrequency};
            radioButtons[(int)conditions.Occurrence].Checked = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonCancel = new System.Windows.Forms.Button();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.groupBoxOccurrence = new System.Windows.Forms.GroupBox();
            this.numericUpDownFrequency = new System.Windows.Forms.NumericUpDown();
            this.radioButtonFrequency = new System.Windows.Forms.RadioButton();
            this.radioButtonRandom = new System.Windows.Forms.RadioButton();
            this.radioButtonAlways = new System.Windows.Forms.RadioButton();
            this.radioButtonNext = new System.Windows.Forms.RadioButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelType = new System.Windows.Forms.Label();
            this.groupBoxOccurrence.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrequency)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(111, 215);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 30;
            this.buttonCancel.Text = "Cancel";
            // 
            // comboBoxType
            // 
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.Location = new System.Drawing.Point(15, 39);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(184, 21);
            this.comboBoxType.TabIndex = 27;
            this.comboBoxType.SelectedIndexChanged += new System.EventHandler(this.comboBoxType_SelectedIndexChanged);
            // 
            // groupBoxOccurrence
            // 
            this.groupBoxOccurrence.Controls.Add(this.numericUpDownFrequency);
            this.groupBoxOccurrence.Controls.Add(this.radioButtonFrequency);
            this.groupBoxOccurrence.Controls.Add(this.radioButtonRandom);
            this.groupBoxOccurrence.Controls.Add(this.radioButtonAlways);
            this.groupBoxOccurrence.Controls.Add(this.radioButtonNext);
            this.groupBoxOccurrence.Enabled = false;
            this.groupBoxOccurrence.Location = new System.Drawing.Point(15, 79);
            this.groupBoxOccurrence.Name = "groupBoxOccurrence";
            this.groupBoxOccurrence.Size = new System.Drawing.Size(184, 120);
            this.groupBoxOccurrence.TabIndex = 28;
            this.groupBoxOccurrence.TabStop = false;
            this.groupBoxOccurrence.Text = "Occurrence";
            // 
            // numericUpDownFrequency
            // 
            this.numericUpDownFrequency.Enabled = false;
            this.numericUpDownFrequency.Location = new System.Drawing.Point(120, 88);
            this.numericUpDownFrequency.Name = "numericUpDownFrequency";
            this.numericUpDownFrequency.Size = new System.Drawing.Size(48, 20);
            this.numericUpDownFrequency.TabIndex = 4;
            this.numericUpDownFrequency.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            // 
            // radioButtonFrequency
            // 
            this.radioButtonFrequency.Enabled = false;
            this.radioButtonFrequency.Location = new System.Drawing.Point(16, 88);
            this.radioButtonFrequency.Name = "radioButtonFrequency";
            this.radioButtonFrequency.TabIndex = 3;
            this.radioButtonFrequency.Text = "Frequency:";
            this.radioButtonFrequency.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonRandom
            // 
            this.radioButtonRandom.Enabled = false;
            this.radioButtonRandom.Location = new System.Drawing.Point(16, 64);
            this.radioButtonRandom.Name = "radioButtonRandom";
            this.radioButtonRandom.TabIndex = 2;
            this.radioButtonRandom.Text = "Random";
            this.radioButtonRandom.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonAlways
            // 
            this.radioButtonAlways.Location = new System.Drawing.Point(16, 40);
            this.radioButtonAlways.Name = "radioButtonAlways";
            this.radioButtonAlways.TabIndex = 1;
            this.radioButtonAlways.Text = "Always";
            this.radioButtonAlways.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonNext
            // 
            this.radioButtonNext.Checked = true;
            this.radioButtonNext.Location = new System.Drawing.Point(16, 16);
            this.radioButtonNext.Name = "radioButtonNext";
            this.radioButtonNext.TabIndex = 0;
            this.radioButtonNext.TabStop = true;
            this.radioButtonNext.Text = "Next";
            this.radioButtonNext.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new System.Drawing.Point(23, 215);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 29;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelType
            // 
            this.labelType.Location = new System.Drawing.Point(15, 15);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(48, 16);
            this.labelType.TabIndex = 26;
            this.labelType.Text = "Type:";
            // 
            // FailuresForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(214, 253);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.groupBoxOccurrence);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "FailuresForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Failures";
            this.groupBoxOccurrence.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrequency)).EndInit();
            this.ResumeLayout(false);

        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            conditions.SetFailureType((string)comboBoxType.SelectedItem);
            conditions.Occurrence = occurrence;
            conditions.Frequency = Decimal.ToInt32(numericUpDownFrequency.Value);
        }

        private void comboBoxType_SelectedIndexChanged(object sender, EventArgs e)
        {
            //if no failure type is selected, do not let the user change any of the remaining properties:
            groupBoxOccurrence.Enabled = (comboBoxType.SelectedIndex != 0) ? true : false;
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (((RadioButton)sender).Checked)
            {
                // The sender's position in radioButtons becomes the occurrence; for example,
                // radioButtonRandom at index 2 gives (FailureOccurrence)2.
                int i = (new List<RadioButton>(radioButtons)).IndexOf((RadioButton)sender);
                occurrence = (FailureOccurrence)i;
            }

            // This runs on both check and uncheck, so the spinner is disabled again when another
            // option is chosen.
            if (sender.Equals(radioButtonFrequency))
            {
                numericUpDownFrequency.Enabled = radioButtonFrequency.Checked;
            }
        }
    }
}
