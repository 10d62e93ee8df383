/*
 * Modal dialog that asks for a new device set's name and a database sync class. On Create it
 * checks the name; if the name is valid, it builds the DeviceSet in NewSet and closes with
 * DialogResult.OK. The caller then reads NewSet, DatabaseSync and the creation choices from the
 * public properties. Choosing a sync class creates its instance, which decides whether its
 * settings button and the create-from-database option are enabled. The two creation checkboxes
 * exclude each other.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace TordaNia
{
	public class DeviceSetFactory : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Button buttonCreate;
		private System.ComponentModel.Container components=null;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Button buttonDBSSettings;
		private System.Windows.Forms.ComboBox comboBoxDBSync;
		private System.Windows.Forms.Label labelDBSync;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.CheckBox checkBoxCreateFromDBSync;
		private IDatabaseSync	dbs=null;
		public DeviceSet NewSet;

		private System.Windows.Forms.CheckBox checkBoxFromTemplate;
		private System.Windows.Forms.ComboBox comboBoxTemplates;

		private const string title="Create New Device Set";

		public DeviceSetFactory()
		{
			InitializeComponent();
			textBoxName.Text=DeviceSet.DefaultName;
			comboBoxDBSync.DataSource=Options.DBSyncClasses;
			comboBoxTemplates.DataSource=PyxiSimForm.DeviceSetTemplates;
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceSetFactory));
			this.buttonCancel = new System.Windows.Forms.Button();
			this.buttonCreate = new System.Windows.Forms.Button();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.buttonDBSSettings = new System.Windows.Forms.Button();
			this.comboBoxDBSync = new System.Windows.Forms.ComboBox();
			this.labelDBSync = new System.Windows.Forms.Label();
			this.checkBoxCreateFromDBSync = new System.Windows.Forms.CheckBox();
			this.checkBoxFromTemplate = new System.Windows.Forms.CheckBox();
			this.comboBoxTemplates = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(109, 209);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 8;
			this.buttonCancel.Text = "Cancel";
			// 
			// buttonCreate
			// 
			this.buttonCreate.Location = new System.Drawing.Point(13, 209);
			this.buttonCreate.Name = "buttonCreate";
			this.buttonCreate.Size = new System.Drawing.Size(75, 23);
			this.buttonCreate.TabIndex = 7;
			this.buttonCreate.Text = "Create";
			this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
			// 
			// labelName
			// 
			this.labelName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.labelName.Location = new System.Drawing.Point(13, 169);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(48, 16);
			this.labelName.TabIndex = 10;
			this.labelName.Text = "Name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(61, 169);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(280, 20);
			this.textBoxName.TabIndex = 11;
			this.textBoxName.Text = "DeviceSet";
			// 
			// buttonDBSSettings
			// 
			this.buttonDBSSettings.Enabled = false;
			this.buttonDBSSettings.Image = ((System.Drawing.Image)(resources.GetObject("buttonDBSSettings.Image")));
			this.buttonDBSSettings.Location = new System.Drawing.Point(320, 40);
			this.buttonDBSSettings.Name = "buttonDBSSettings";
			this.buttonDBSSettings.Size = new System.Drawing.Size(24, 24);
			this.buttonDBSSettings.TabIndex = 14;
			this.buttonDBSSettings.Click += new System.EventHandler(this.buttonDBSSettings_Click);
			// 
			// comboBoxDBSync
			// 
			this.comboBoxDBSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxDBSync.Location = new System.Drawing.Point(176, 40);
			this.comboBoxDBSync.Name = "comboBoxDBSync";
			this.comboBoxDBSync.Size = new System.Drawing.Size(136, 21);
			this.comboBoxDBSync.TabIndex = 13;
			this.comboBoxDBSync.SelectedIndexChanged += new System.EventHandler(this.comboBoxDBSync_SelectedIndexChanged);
			// 
			// labelDBSync
			// 
			this.labelDBSync.Location = new System.Drawing.Point(176, 16);
			this.labelDBSync.Name = "labelDBSync";
			this.labelDBSync.Size = new System.Drawing.Size(136, 23);
			this.labelDBSync.TabIndex = 12;
			this.labelDBSync.Text = "Application Sync Class:";
			// 
			// checkBoxCreateFromDBSync
			// 
			this.checkBoxCreateFromDBSync.Enabled = false;
			this.checkBoxCreateFromDBSync.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxCreateFromDBSync.Location = new System.Drawing.Point(16, 32);
			this.checkBoxCreateFromDBSync.Name = "checkBoxCreateFromDBSync";
			this.checkBoxCreateFromDBSync.Size = new System.Drawing.Size(160, 40);
			this.checkBoxCreateFromDBSync.TabIndex = 15;
			this.checkBoxCreateFromDBSync.Text = "Create devices from application database";
			this.checkBoxCreateFromDBSync.CheckedChanged += new System.EventHandler(this.checkBoxCreateFromDBSync_CheckedChanged);
			// 
			// checkBoxFromTemplate
			// 
			this.checkBoxFromTemplate.AutoSize = true;
			this.checkBoxFromTemplate.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxFromTemplate.Location = new System.Drawing.Point(16, 93);
			this.checkBoxFromTemplate.Name = "checkBoxFromTemplate";
			this.checkBoxFromTemplate.Size = new System.Drawing.Size(211, 20);
			this.checkBoxFromTemplate.TabIndex = 16;
			this.checkBoxFromTemplate.Text = "Create devices from Template:";
			this.checkBoxFromTemplate.UseVisualStyleBackColor = true;
			this.checkBoxFromTemplate.Visible = false;
			this.checkBoxFromTemplate.CheckedChanged += new System.EventHandler(this.checkBoxFromTemplate_CheckedChanged);
			// 
			// comboBoxTemplates
			// 
			this.comboBoxTemplates.Enabled = false;
			this.comboBoxTemplates.FormattingEnabled = true;
			this.comboBoxTemplates.Location = new System.Drawing.Point(16, 119);
			this.comboBoxTemplates.Name = "comboBoxTemplates";
			this.comboBoxTemplates.Size = new System.Drawing.Size(296, 21);
			this.comboBoxTemplates.TabIndex = 17;
			this.comboBoxTemplates.Visible = false;
			// 
			// DeviceSetFactory
			// 
			this.AcceptButton = this.buttonCreate;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(362, 246);
			this.Controls.Add(this.comboBoxTemplates);
			this.Controls.Add(this.checkBoxFromTemplate);
			this.Controls.Add(this.checkBoxCreateFromDBSync);
			this.Controls.Add(this.buttonDBSSettings);
			this.Controls.Add(this.comboBoxDBSync);
			this.Controls.Add(this.labelDBSync);
			this.Controls.Add(this.textBoxName);
			this.Controls.Add(this.labelName);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonCreate);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DeviceSetFactory";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create New Device Set";
			this.Activated += new System.EventHandler(this.DeviceSetFactory_Activated);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Rejects an empty name, or one containing any character Path.GetInvalidFileNameChars
		/// reports, and leaves the dialog open. Only a valid name sets NewSet and DialogResult.
		/// </summary>
		private void buttonCreate_Click(object sender, System.EventArgs e)
		{
			if(textBoxName.Text.Length==0)
			{
				MessageBox.Show("You must specify a name for the device set.",title,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			if(textBoxName.Text.IndexOfAny(Path.GetInvalidFileNameChars())!=-1)
			{
				MessageBox.Show("The name must not contain invalid file name characters.",title,MessageBoxButtons.OK,MessageBoxIcon.Warning);
				return;
			}
			NewSet=new DeviceSet();
			NewSet.Name=textBoxName.Text;
			DialogResult=DialogResult.OK;
		}

		private void DeviceSetFactory_Load(object sender, System.EventArgs e)
		{
			textBoxName.Focus();
		}

		private void DeviceSetFactory_Activated(object sender, System.EventArgs e)
		{
			textBoxName.Focus();
		}

		/// <summary>
		/// Creates the selected sync instance from its attribute description. With no instance, the
		/// settings button is disabled and the create-from-database option is unchecked and
		/// disabled. Otherwise the instance's HasOptions and CanCreateDevices decide, and it may
		/// show its options at once.
		/// </summary>
		private void comboBoxDBSync_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			string description=((DatabaseSyncAttribute)comboBoxDBSync.SelectedItem).Description;
			dbs=Options.GetDatabaseSyncInstance(description);
			if(dbs!=null)
			{
				buttonDBSSettings.Enabled=dbs.HasOptions;
				if(dbs.ShowSettingsOnSelect)
				{
					dbs.OptionsForm.ShowDialog(this);
				}
			}
			else
			{
				buttonDBSSettings.Enabled=false;
				checkBoxCreateFromDBSync.Checked=false;
			}
			checkBoxCreateFromDBSync.Enabled = (dbs!=null)?dbs.CanCreateDevices:false;
		}

		/// <summary>
		/// The button is enabled only when a sync instance with options is selected, so dbs is set
		/// here.
		/// </summary>
		private void buttonDBSSettings_Click(object sender, System.EventArgs e)
		{
			dbs.OptionsForm.ShowDialog();
		}
		public bool CreateDevicesFromDBSync
		{
			get {return checkBoxCreateFromDBSync.Checked;}
		}

		public bool CreateFromTemplate
		{
			get{return checkBoxFromTemplate.Checked;}
		}

		public int DeviceSetTemplateIndex
		{
			get{return comboBoxTemplates.SelectedIndex;}
		}
		
		public IDatabaseSync DatabaseSync
		{
			get { return dbs; }
		}

		private void checkBoxCreateFromDBSync_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBoxFromTemplate.Checked && checkBoxCreateFromDBSync.Checked)
				checkBoxFromTemplate.Checked = false;
		}

		/// <summary>
		/// Checking one creation source unchecks the other; the template list is usable only while
		/// this box is checked.
		/// </summary>
		private void checkBoxFromTemplate_CheckedChanged(object sender, System.EventArgs e)
		{
			if(checkBoxFromTemplate.Checked && checkBoxCreateFromDBSync.Checked)
				checkBoxCreateFromDBSync.Checked = false;
			comboBoxTemplates.Enabled = checkBoxFromTemplate.Checked;
		}

	}
}
