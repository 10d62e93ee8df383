/*
 * Shows a byte array as a hex dump in a read-only dialog. Clear zeroes the array and redraws it,
 * and OK or Escape closes the dialog.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace TordaNia
{
	public class MemoryProperties : Form
	{
		private TextBox textBoxMemory;
		private Button buttonOK;
		private Label labelTextMemoryContents;
		Button buttonClear;

		byte[] memory;

		private Container components;

		public MemoryProperties(byte[] memory)
		{
			InitializeComponent();
			this.memory = memory;
			textBoxMemory.BackColor = System.Drawing.SystemColors.Window;
			Refresh();
			buttonOK.Focus();
		}

		private void Refresh()
		{	
			textBoxMemory.Text = Utils.HexDump(memory);
			textBoxMemory.SelectionStart = textBoxMemory.SelectionLength = 0;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			this.textBoxMemory = new System.Windows.Forms.TextBox();
			this.labelTextMemoryContents = new System.Windows.Forms.Label();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonClear = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBoxMemory
			// 
			this.textBoxMemory.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.textBoxMemory.Location = new System.Drawing.Point(16, 32);
			this.textBoxMemory.Multiline = true;
			this.textBoxMemory.Name = "textBoxMemory";
			this.textBoxMemory.ReadOnly = true;
			this.textBoxMemory.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxMemory.Size = new System.Drawing.Size(336, 232);
			this.textBoxMemory.TabIndex = 3;
			this.textBoxMemory.Text = "";
			this.textBoxMemory.WordWrap = false;
			// 
			// labelTextMemoryContents
			// 
			this.labelTextMemoryContents.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.labelTextMemoryContents.Location = new System.Drawing.Point(16, 8);
			this.labelTextMemoryContents.Name = "labelTextMemoryContents";
			this.labelTextMemoryContents.Size = new System.Drawing.Size(120, 23);
			this.labelTextMemoryContents.TabIndex = 5;
			this.labelTextMemoryContents.Text = "Memory Contents:";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonOK.Location = new System.Drawing.Point(16, 280);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.TabIndex = 6;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonClear
			// 
			this.buttonClear.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.buttonClear.Location = new System.Drawing.Point(112, 280);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.TabIndex = 7;
			this.buttonClear.Text = "Clear";
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			// 
			// MemoryProperties
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(370, 319);
			this.Controls.Add(this.buttonClear);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.labelTextMemoryContents);
			this.Controls.Add(this.textBoxMemory);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MemoryProperties";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Properties";
			this.ResumeLayout(false);
		}

		private void buttonOK_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void buttonClear_Click(object sender, System.EventArgs e)
		{
			// Zeroes the same array the caller passed in, so the caller sees the cleared bytes
			// after the dialog closes.
			Array.Clear(memory, 0, memory.Length);
			Refresh();
		}
	}
}
