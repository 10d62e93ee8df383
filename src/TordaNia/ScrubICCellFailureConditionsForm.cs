/*
 * Runs a dialog that edits a cell's failure conditions: a type chosen from the enum names, and an
 * occurrence of Next, Always, Random or Frequency with a count. The combo box and radio handlers
 * keep the failureType and occurrence fields in sync, and FailureConditions packs or unpacks them
 * as one object. ScrubICCellFailureConditions holds the settings, and ShouldFail decides whether
 * an operation of a given type fails. A Next condition clears itself after firing and notifies its
 * cell.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TordaNia
{
	public class ScrubICCellFailureConditionsForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label labelType;
		private System.Windows.Forms.RadioButton radioButtonNext;
		private System.Windows.Forms.RadioButton radioButtonAlways;
		private System.Windows.Forms.RadioButton radioButtonRandom;
		private System.Windows.Forms.RadioButton radioButtonFrequency;
		private System.Windows.Forms.NumericUpDown numericUpDownFrequency;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ComboBox comboBoxType;
		private System.Windows.Forms.GroupBox groupBoxOccurrence;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private ScrubICCellFailureType failureType;
		private FailureOccurrence occurrence;
		/// <summary>
		/// The array order matches the numeric FailureOccurrence values, because the index is cast
		/// to an occurrence and back.
		/// </summary>
		private System.Windows.Forms.RadioButton[] radioButtons;
		private int frequency = 2;

		public ScrubICCellFailureType FailureType
		{
			// Assigning SelectedIndex raises SelectedIndexChanged, which re-parses the type and
			// enables or disables the occurrence group. This relies on enum values matching the
			// name positions.
			set { failureType = value; comboBoxType.SelectedIndex = (int) value; }
			get { return failureType; }
		}

		public FailureOccurrence Occurrence
		{
			// Checking the button raises CheckedChanged, which stores the occurrence again and
			// updates the frequency input.
			set { occurrence = value; this.radioButtons[(int) occurrence].Checked = true; }
			get { return occurrence; }
		}

		public int Frequency
		{
			set { numericUpDownFrequency.Value = value; }
			get { return Decimal.ToInt32(numericUpDownFrequency.Value); }
		}

		public ScrubICCellFailureConditions FailureConditions
		{
			// Frequency is read live from the control, not from a stored field.
			get { return new ScrubICCellFailureConditions(this.failureType, this.occurrence, this.Frequency); }
			set
			{
				this.FailureType = value.type;
				this.Occurrence = value.occurrence;
				this.Frequency = value.frequency;
			}
		}

		public ScrubICCellFailureConditionsForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			comboBoxType.Items.AddRange(Enum.GetNames(typeof(ScrubICCellFailureType)));
			// Selecting the first name runs the combo handler, so the occurrence group's enabled
			// state matches the initial type.
			comboBoxType.SelectedIndex = 0;
			this.radioButtons = new RadioButton[] { this.radioButtonNext, this.radioButtonAlways,
													  this.radioButtonRandom, this.radioButtonFrequency };
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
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
            // ScrubICCellFailureConditionsForm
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
            this.Name = "ScrubICCellFailureConditionsForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Cell Failure Conditions";
            this.groupBoxOccurrence.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownFrequency)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	
		private void comboBoxType_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The occurrence settings are editable only when a type other than None is selected.
			this.groupBoxOccurrence.Enabled = !ScrubICCellFailureType.None.
				Equals(Enum.Parse(typeof(ScrubICCellFailureType), comboBoxType.Text, false));
			failureType = (ScrubICCellFailureType) Enum.Parse(typeof(ScrubICCellFailureType), comboBoxType.Text);
		}

		private void radioButton_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton rb = (RadioButton) sender;
			if (rb.Checked) 
			{
				// The button's position in radioButtons becomes the occurrence value.
				int index = Array.IndexOf(radioButtons, sender);
				occurrence = (FailureOccurrence) index;
			}
			// This runs for both the button being unchecked and the one being checked, so the
			// frequency input tracks the Frequency button either way.
			if (sender.Equals(radioButtonFrequency)) 
			{
				numericUpDownFrequency.Enabled = radioButtonFrequency.Checked;
			}
		}
	}

	[Serializable]
	public class ScrubICCellFailureConditions 
	{ 
		public ScrubICCellFailureType type;
		public FailureOccurrence occurrence;
		public int frequency;

		/// <summary>
		/// The cell is not serialized, so after loading it must be reattached through Cell, or
		/// change notifications are skipped.
		/// </summary>
		[NonSerialized] private ScrubICGridControl.ScrubICCell cell;


		public ScrubICCellFailureConditions() { }

		public ScrubICCellFailureConditions(ScrubICCellFailureType type, FailureOccurrence occurrence, int frequency) 
		{
			this.type = type;
			this.occurrence = occurrence;
			this.frequency = frequency;
		}

		internal ScrubICGridControl.ScrubICCell Cell { set { cell = value; } }

		public bool ShouldFail(ScrubICCellFailureType type, out ErrorCode errorCode)
		{
			bool result = false;
			errorCode = ErrorCode.Success;
			// With a type of None, the result is always false and errorCode is Success.
			if (ScrubICCellFailureType.None == this.type)
			{
				return result;
			}

			if (this.type == type) 
			{
				errorCode = GetErrorCode();
				result = true;
				// A Next condition fires on the first matching call and then resets to None. For
				// any other occurrence value, each matching call returns true.
				if (occurrence == FailureOccurrence.Next)
				{
					this.type = ScrubICCellFailureType.None;
					if (cell != null) 
					{
						cell.FailureConditionsChanged();
					}
				}
			}
			return result;

		}
		public ErrorCode GetErrorCode()
		{
			// Every triggered failure reports Timeout.
			return ErrorCode.Timeout;
		}
	}
}
