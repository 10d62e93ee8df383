/*
 * Dialog for editing a connection string and a refresh interval in milliseconds. The two
 * properties read and write the text boxes directly, so their values reflect whatever the user has
 * typed when they are read. Pressing Enter or the OK button closes the dialog with
 * DialogResult.OK. Pressing Escape or Cancel closes it with DialogResult.Cancel.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace TordaNia
{
	public class MSDatabaseSyncOptionsForm : System.Windows.Forms.Form
	{
		private readonly System.ComponentModel.Container components;

		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label labelConnectionString;
		private System.Windows.Forms.Label labelRefreshInterval;
		private System.Windows.Forms.TextBox textBoxConnectionString;
		private System.Windows.Forms.TextBox textBoxRefreshInterval;
		
		public MSDatabaseSyncOptionsForm()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Exposes the OK button control itself rather than a value, so a caller can reach its
		/// events and properties.
		/// </summary>
		public System.Windows.Forms.Button OKButton
		{
			get
			{
				return buttonOK;
			}
		}
		
		public string ConnectionString
		{
			get
			{
				return textBoxConnectionString.Text;
			}

			set
			{
				textBoxConnectionString.Text = value;
			}
		}

		public int RefreshInterval
		{
			get
			{
				int refreshInterval;
				// Falls back to 5000, the same value the text box starts with, whenever the text
				// is not a valid Int32; for example "5s", "" or "99999999999" all read as 5000.
				return int.TryParse(textBoxRefreshInterval.Text, out refreshInterval) ? refreshInterval : 5000;
			}

			set
			{
				textBoxRefreshInterval.Text = value.ToString();
			}
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent() {
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.labelConnectionString = new System.Windows.Forms.Label();
			this.textBoxConnectionString = new System.Windows.Forms.TextBox();
			this.textBoxRefreshInterval = new System.Windows.Forms.TextBox();
			this.labelRefreshInterval = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(16, 136);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 4;
			this.buttonOK.Text = "OK";
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(96, 136);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = "Cancel";
			// 
			// labelConnectionString
			// 
			this.labelConnectionString.Location = new System.Drawing.Point(16, 16);
			this.labelConnectionString.Name = "labelConnectionString";
			this.labelConnectionString.Size = new System.Drawing.Size(100, 16);
			this.labelConnectionString.TabIndex = 5;
			this.labelConnectionString.Text = "Connection String:";
			// 
			// textBoxConnectionString
			// 
			this.textBoxConnectionString.Location = new System.Drawing.Point(16, 40);
			this.textBoxConnectionString.Name = "textBoxConnectionString";
			this.textBoxConnectionString.Size = new System.Drawing.Size(232, 20);
			this.textBoxConnectionString.TabIndex = 6;
			this.textBoxConnectionString.Text = "DSN=Station";
			// 
			// textBoxRefreshInterval
			// 
			this.textBoxRefreshInterval.Location = new System.Drawing.Point(16, 96);
			this.textBoxRefreshInterval.Name = "textBoxRefreshInterval";
			this.textBoxRefreshInterval.Size = new System.Drawing.Size(100, 20);
			this.textBoxRefreshInterval.TabIndex = 8;
			this.textBoxRefreshInterval.Text = "5000";
			// 
			// labelRefreshInterval
			// 
			this.labelRefreshInterval.Location = new System.Drawing.Point(16, 72);
			this.labelRefreshInterval.Name = "labelRefreshInterval";
			this.labelRefreshInterval.Size = new System.Drawing.Size(120, 16);
			this.labelRefreshInterval.TabIndex = 7;
			this.labelRefreshInterval.Text = "Refresh Interval (ms):";
			// 
			// MSDatabaseSyncOptionsForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(264, 173);
			this.Controls.Add(this.textBoxRefreshInterval);
			this.Controls.Add(this.textBoxConnectionString);
			this.Controls.Add(this.labelRefreshInterval);
			this.Controls.Add(this.labelConnectionString);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MSDatabaseSyncOptionsForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "MedStation Application Sync";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
