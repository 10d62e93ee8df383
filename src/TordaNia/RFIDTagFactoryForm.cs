/*
 * Runs a dialog that collects a starting tag ID and a count and turns them into the set of IDs not
 * yet present in the RFID cabinet device. The constructor seeds the start from
 * RFIDCabinetDevice.NextAvailableTagID and picks hexadecimal or octal display from the global
 * options. The Single/Range radio buttons gate the count input, and the count handler keeps start
 * plus count within MaxRFIDValue. After the dialog closes with OK, the caller reads TagIDList.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Wintellect.PowerCollections;

namespace TordaNia
{
	/// <summary>
	/// Summary description for RFIDTagFactoryForm.
	/// </summary>
	public class RFIDTagFactoryForm : System.Windows.Forms.Form
	{
		private const ulong defaultStartID = 100000;
		private bool createSomeFailed = false;
		/// <summary>
		/// Stays null until Create is clicked, and each click replaces it with a fresh set.
		/// </summary>
		private OrderedSet<ulong> tagIDs = null;
		
		private HexOctNumericUpDown numericUpDownStartingID;
		private System.Windows.Forms.NumericUpDown numericUpDownNumberToCreate;
		private System.Windows.Forms.Label labelNumberToCreate;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.RadioButton radioButtonRange;
		private System.Windows.Forms.RadioButton radioButtonSingle;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonCreate;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public RFIDTagFactoryForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Add 'Hexadecimal' or 'Octal' to the type of number displayed on the form
			string strNumberMode = PyxiSimForm.Options.RFID.tagDisplayFormat == Options.TagDisplayFormat.Hexadecimal ? 
				" (Hexadecimal)" : " (Octal)";
			this.Text += strNumberMode;

			// The search starts at defaultStartID, so the first free ID at or after 100000 is
			// offered.
			this.numericUpDownStartingID.Value = RFIDCabinetDevice.NextAvailableTagID(defaultStartID); 
			this.numericUpDownStartingID.Hexadecimal = PyxiSimForm.Options.RFID.tagDisplayFormat == Options.TagDisplayFormat.Hexadecimal;
		}

		private void radioButtonRange_CheckedChanged(object sender, System.EventArgs e)
		{
			// The count label and input are editable only in range mode.
			this.labelNumberToCreate.Enabled = this.numericUpDownNumberToCreate.Enabled = 
				radioButtonRange.Checked;

			if (!radioButtonRange.Checked)
			{
				// Returning to single mode resets the count so that Create makes exactly one tag.
				numericUpDownNumberToCreate.Value = 1;
			}

		}

		public OrderedSet<ulong> TagIDList
		{
			get
			{
				return tagIDs; 
			}
		}

		private void buttonCreate_Click(object sender, System.EventArgs e)
		{
			createSomeFailed = false;
			uint num = Decimal.ToUInt32(numericUpDownNumberToCreate.Value);
			tagIDs = new OrderedSet<ulong>();
			ulong startingNum = Decimal.ToUInt64(numericUpDownStartingID.Value);
			// The end is exclusive. For example, a start of 100000 and a count of 3 gives the IDs
			// 100000, 100001 and 100002.
			for (ulong tagNum = startingNum; tagNum < startingNum + num; ++tagNum)
			{
				if (!RFIDCabinetDevice.TagExists(tagNum))
				{
					tagIDs.Add(tagNum);
				}
				else
				{
					// IDs that already exist are skipped rather than aborting the loop, so the set
					// may be partial or empty.
					createSomeFailed = true;
				}
			}
			if (createSomeFailed)
			{
				MessageBox.Show("Some RFID Tags could not be created because the tag ID already exists.");
			}
			// OK is returned even when some or all IDs were skipped, so callers must handle an
			// empty set.
			this.DialogResult = DialogResult.OK;
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
		}

		private void numericUpDownNumberToCreate_ValueChanged(object sender, System.EventArgs e)
		{
			uint num = Decimal.ToUInt32(numericUpDownNumberToCreate.Value);
			// On overflow the count drops by one, but never below 1. Assigning Value raises
			// ValueChanged again, so the count steps down until the range fits or it reaches 1.
			if (Decimal.ToUInt64(numericUpDownStartingID.Value) + num > RFIDCabinetDevice.MaxRFIDValue)
			{
				// Fix range
				numericUpDownNumberToCreate.Value = Math.Max((decimal)num - 1, 1);
			}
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
            this.numericUpDownStartingID = new TordaNia.HexOctNumericUpDown();

            this.numericUpDownNumberToCreate = new System.Windows.Forms.NumericUpDown();
			this.labelNumberToCreate = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.radioButtonRange = new System.Windows.Forms.RadioButton();
			this.radioButtonSingle = new System.Windows.Forms.RadioButton();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonCreate = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartingID)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNumberToCreate)).BeginInit();
			this.SuspendLayout();
            this.numericUpDownStartingID.Hexadecimal = true;
            this.numericUpDownStartingID.Location = new System.Drawing.Point(129, 65);
            this.numericUpDownStartingID.Maximum = new decimal(new int[] {
            -1,
            268435455,
            0,
            0});
            this.numericUpDownStartingID.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numericUpDownStartingID.Name = "numericUpDownStartingID";
            this.numericUpDownStartingID.Size = new System.Drawing.Size(149, 20);
            this.numericUpDownStartingID.TabIndex = 28;
            this.numericUpDownStartingID.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// numericUpDownNumberToCreate
			// 
			this.numericUpDownNumberToCreate.Enabled = false;
			this.numericUpDownNumberToCreate.Location = new System.Drawing.Point(129, 95);
			this.numericUpDownNumberToCreate.Maximum = new decimal(new int[] {
																				 2000,
																				 0,
																				 0,
																				 0});
			this.numericUpDownNumberToCreate.Minimum = new decimal(new int[] {
																				 1,
																				 0,
																				 0,
																				 0});
			this.numericUpDownNumberToCreate.Name = "numericUpDownNumberToCreate";
			this.numericUpDownNumberToCreate.Size = new System.Drawing.Size(92, 20);
			this.numericUpDownNumberToCreate.TabIndex = 27;
			this.numericUpDownNumberToCreate.Value = new decimal(new int[] {
																			   1,
																			   0,
																			   0,
																			   0});
			this.numericUpDownNumberToCreate.ValueChanged += new System.EventHandler(this.numericUpDownNumberToCreate_ValueChanged);
			// 
			// labelNumberToCreate
			// 
			this.labelNumberToCreate.AutoSize = true;
			this.labelNumberToCreate.Enabled = false;
			this.labelNumberToCreate.Location = new System.Drawing.Point(8, 97);
			this.labelNumberToCreate.Name = "labelNumberToCreate";
			this.labelNumberToCreate.Size = new System.Drawing.Size(93, 13);
			this.labelNumberToCreate.TabIndex = 26;
			this.labelNumberToCreate.Text = "Number to Create:";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(8, 67);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 13);
			this.label1.TabIndex = 25;
			this.label1.Text = "Starting Tag ID:";
			// 
			// radioButtonRange
			// 
			this.radioButtonRange.AutoSize = true;
			this.radioButtonRange.Location = new System.Drawing.Point(12, 36);
			this.radioButtonRange.Name = "radioButtonRange";
			this.radioButtonRange.Size = new System.Drawing.Size(130, 17);
			this.radioButtonRange.TabIndex = 24;
			this.radioButtonRange.Text = "Create Range of Tags";
			this.radioButtonRange.UseVisualStyleBackColor = true;
			this.radioButtonRange.CheckedChanged += new System.EventHandler(this.radioButtonRange_CheckedChanged);
			// 
			// radioButtonSingle
			// 
			this.radioButtonSingle.AutoSize = true;
			this.radioButtonSingle.Checked = true;
			this.radioButtonSingle.Location = new System.Drawing.Point(12, 12);
			this.radioButtonSingle.Name = "radioButtonSingle";
			this.radioButtonSingle.Size = new System.Drawing.Size(110, 17);
			this.radioButtonSingle.TabIndex = 23;
			this.radioButtonSingle.TabStop = true;
			this.radioButtonSingle.Text = "Create Single Tag";
			this.radioButtonSingle.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(107, 161);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 22;
			this.buttonCancel.Text = "Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// buttonCreate
			// 
			this.buttonCreate.Location = new System.Drawing.Point(11, 161);
			this.buttonCreate.Name = "buttonCreate";
			this.buttonCreate.Size = new System.Drawing.Size(75, 23);
			this.buttonCreate.TabIndex = 21;
			this.buttonCreate.Text = "Create";
			this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
			// 
			// RFIDTagFactoryForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(290, 197);
			this.ControlBox = false;
			this.Controls.Add(this.numericUpDownStartingID);
			this.Controls.Add(this.numericUpDownNumberToCreate);
			this.Controls.Add(this.labelNumberToCreate);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.radioButtonRange);
			this.Controls.Add(this.radioButtonSingle);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCreate);
			this.Name = "RFIDTagFactoryForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create RFID Tags";
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownStartingID)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDownNumberToCreate)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
