/*
 * Lets the user pick a simulated cell failure type and how often it occurs, and holds that choice
 * in a serializable object that can be asked whether an operation should fail. The form keeps
 * failureType and occurrence in step with the combo box and radio buttons, and FailureConditions
 * copies them to or from a MoabCellFailureConditions. ShouldFail decides whether a requested
 * operation type fails and with which ErrorCode, and a one-shot condition clears itself and tells
 * its cell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PyxiSimLib;

namespace TordaNia {
    #region [---------[ MoabCellFailureConditionsForm ]---------]

    public class MoabCellFailureConditionsForm : Form {

        #region [---------[ designer fields ]---------]

        private System.Windows.Forms.Label      labelType;

        private System.Windows.Forms.ComboBox   comboBoxType;

        private System.Windows.Forms.GroupBox   groupBoxOccurrence;
        private System.Windows.Forms.RadioButton radioButtonNext;
        private System.Windows.Forms.RadioButton radioButtonAlways;
        private System.Windows.Forms.RadioButton radioButtonRandom;
        private System.Windows.Forms.RadioButton radioButtonFrequency;

        private System.Windows.Forms.NumericUpDown numericUpDownFrequency;

        private System.Windows.Forms.Button     buttonCancel;
        private System.Windows.Forms.Button     buttonOK;

        private System.ComponentModel.Container components;

        #endregion

        #region [---------[ fields ]---------]

        private MoabCellFailureType failureType = MoabCellFailureType.None;
        private FailureOccurrence occurrence = FailureOccurrence.Next;

        private int frequency = 2;

        /// <summary>
        /// Ordered to match FailureOccurrence values, so a value indexes its button and a button's
        /// index is its value.
        /// </summary>
        private readonly RadioButton[] radioButtons;

        #endregion

        #region [---------[ construction ]---------]

        public MoabCellFailureConditionsForm() {
            
            InitializeComponent();

            // Items are the enum names in declaration order. Selecting index 0 raises
            // SelectedIndexChanged, which sets failureType and enables or disables the occurrence
            // group.
            comboBoxType.Items.AddRange(Enum.GetNames(typeof(MoabCellFailureType)));
            comboBoxType.SelectedIndex = 0;

            radioButtons = new RadioButton[] { radioButtonNext, radioButtonAlways, radioButtonRandom, radioButtonFrequency };
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        private void InitializeComponent() {

            this.labelType = new System.Windows.Forms.Label();
            this.comboBoxType = new System.Windows.Forms.ComboBox();
            this.groupBoxOccurrence = new System.Windows.Forms.GroupBox();
            this.numericUpDownFrequency = new System.Windows.Forms.NumericUpDown();
            this.radioButtonFrequency = new System.Windows.Forms.RadioButton();
            this.radioButtonRandom = new System.Windows.Forms.RadioButton();
            this.radioButtonAlways = new System.Windows.Forms.RadioButton();
            this.radioButtonNext = new System.Windows.Forms.RadioButton();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.groupBoxOccurrence.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrequency)).BeginInit();
            this.SuspendLayout();
            // 
            // labelType
            // 
            this.labelType.Location = new System.Drawing.Point(16, 16);
            this.labelType.Name = "labelType";
            this.labelType.Size = new System.Drawing.Size(48, 16);
            this.labelType.TabIndex = 0;
            this.labelType.Text = "Type:";
            // 
            // comboBoxType
            // 
            this.comboBoxType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxType.Location = new System.Drawing.Point(16, 40);
            this.comboBoxType.Name = "comboBoxType";
            this.comboBoxType.Size = new System.Drawing.Size(184, 21);
            this.comboBoxType.TabIndex = 1;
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
            this.groupBoxOccurrence.Location = new System.Drawing.Point(16, 80);
            this.groupBoxOccurrence.Name = "groupBoxOccurrence";
            this.groupBoxOccurrence.Size = new System.Drawing.Size(184, 120);
            this.groupBoxOccurrence.TabIndex = 2;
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
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(112, 216);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 25;
            this.buttonCancel.Text = "Cancel";
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonOK.Location = new System.Drawing.Point(24, 216);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.TabIndex = 24;
            this.buttonOK.Text = "OK";
            // 
            // MoabCellFailureConditionsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(216, 255);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.groupBoxOccurrence);
            this.Controls.Add(this.comboBoxType);
            this.Controls.Add(this.labelType);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "MoabCellFailureConditionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cell Failure Conditions";
            this.groupBoxOccurrence.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrequency)).EndInit();
            this.ResumeLayout(false);
        }

        #region [---------[ public properties ]---------]

        public MoabCellFailureType FailureType {
            get { return failureType; }
            set {
                failureType = value;
                // Relies on each enum value being equal to its position among the names.
                comboBoxType.SelectedIndex = (int)value;
            }
        }
        public FailureOccurrence Occurrence {
            get { return occurrence; }
            set {
                occurrence = value;
                // Checking a button raises radioButton_CheckedChanged, which sets occurrence again
                // from the button's index.
                radioButtons[(int)occurrence].Checked = true;
            }
        }
        /// <summary>
        /// Reads the counter, not a field; setting a value outside the counter's Minimum to Maximum
        /// range throws ArgumentOutOfRangeException.
        /// </summary>
        public int Frequency {
            get { return decimal.ToInt32(numericUpDownFrequency.Value); }
            set { numericUpDownFrequency.Value = value; }
        }
        /// <summary>
        /// Each get builds a new object, so changing the returned object does not change the form.
        /// </summary>
        public MoabCellFailureConditions FailureConditions {
            get { return new MoabCellFailureConditions(failureType, occurrence, Frequency); }
            set {
                FailureType = value.type;
                Occurrence = value.occurrence;
                Frequency = value.frequency;
            }
        }

        #endregion

        #region [---------[ event handlers ]---------]

        private void comboBoxType_SelectedIndexChanged(object sender, System.EventArgs e) {
            // Occurrence choices stay disabled while the type is None.
            groupBoxOccurrence.Enabled = MoabCellFailureType.None.Equals((MoabCellFailureType)Enum.Parse(typeof(MoabCellFailureType), comboBoxType.Text, false)) == false;
            failureType = (MoabCellFailureType)Enum.Parse(typeof(MoabCellFailureType), comboBoxType.Text);
        }

        private void radioButton_CheckedChanged(object sender, System.EventArgs e) {

            // CheckedChanged also fires for the button being unchecked; only the newly checked one
            // updates occurrence.
            if (((RadioButton)sender).Checked) {
                int i = ((IList)radioButtons).IndexOf(sender);
                occurrence = (FailureOccurrence)i;
            }

            // The frequency counter is usable only while Frequency is checked.
            if (sender.Equals(radioButtonFrequency)) {
                numericUpDownFrequency.Enabled = radioButtonFrequency.Checked;
            }
        }

        #endregion
    }

    #endregion

    [Serializable()]
    public class MoabCellFailureConditions {

        /// <summary>
        /// Owning cell, excluded from serialization and null until Cell is set; used only to report
        /// that a one-shot failure has cleared itself.
        /// </summary>
        [NonSerialized()]
        private MoabGridControl.MoabCell cell;

        #region [---------[ public fields ]---------]

        public MoabCellFailureType type = MoabCellFailureType.None;
        public FailureOccurrence occurrence = FailureOccurrence.Next;
        public int frequency = 0;

        #endregion

        #region [---------[ construction ]---------]

        //Nullary constructor for serialization
        public MoabCellFailureConditions() { }

        public MoabCellFailureConditions(MoabCellFailureType type, FailureOccurrence occurrence, int frequency) {
            this.type = type;
            this.occurrence = occurrence;
            this.frequency = frequency;
        }

        internal MoabGridControl.MoabCell Cell {
            set {
                cell = value;
            }
        }

        #endregion

        #region [---------[ public methods ]---------]

        /// <summary>
        /// errorCode is Success whenever this returns false.
        /// </summary>
        public bool ShouldFail(MoabCellFailureType type, out ErrorCode errorCode) {

            bool retVal = false;

            errorCode = ErrorCode.Success;
            // None never fails.
            if (this.type == MoabCellFailureType.None) {
                return retVal;
            }

            // NotCommunicating fails every operation except Close and Release; any other type
            // fails only the same operation type. E.g. NotCommunicating fails Open with
            // CubieCommError but does not fail Close.
            if ((this.type == MoabCellFailureType.NotCommunicating &&
                  type != MoabCellFailureType.Close && type != MoabCellFailureType.Release)
                  ||
                type == this.type) {

                errorCode = GetErrorCode();
                retVal = true;
                // Next is one-shot: after the first failure the condition resets to None and the
                // cell, if set, is told. Other occurrence values leave the condition in place.
                if (occurrence == FailureOccurrence.Next) {
                    this.type = MoabCellFailureType.None;
                    if (cell != null) {
                        cell.FailureConditionsChanged();
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Maps the configured type, not the requested one. Types with no case, such as Close, give
        /// Success, so ShouldFail can return true with Success.
        /// </summary>
        public ErrorCode GetErrorCode() {

            ErrorCode errorCode = ErrorCode.Success;

            switch (type) {
            case MoabCellFailureType.NotCommunicating:
            case MoabCellFailureType.GroundFault:
                errorCode = ErrorCode.CubieCommError;
                break;
            case MoabCellFailureType.Open:
            case MoabCellFailureType.Release:
                errorCode = ErrorCode.Timeout;
                break;
            case MoabCellFailureType.Write:
                errorCode = ErrorCode.CubieWriteError;
                break;
            }

            return errorCode;
        }

        #endregion
    }
}
