/*
 * Edits which RFID tag IDs belong to one RFIDCabinetDevice, and that device's two scan timings.
 * The left list shows the device's TagList and the right list shows the shared
 * RFIDCabinetDevice.GlobalTagIDList, where tags reported as loaded are greyed and cannot be
 * selected. Add and Remove parse the selected rows' text back into IDs, pass them to the device,
 * then rebuild both lists from scratch. Timings are copied into the masked boxes on open and
 * written back to device.ScanTimings only when OK is pressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using Wintellect.PowerCollections;

namespace TordaNia
{
	public class ManageRFIDCabinetItemsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Supplied by the caller and never replaced; the constructor dereferences it straight
		/// away, so a null device throws there.
		/// </summary>
		private RFIDCabinetDevice device = null;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.ListView listViewCabinetTags;
		private System.Windows.Forms.ColumnHeader columnHeaderID;
		private System.Windows.Forms.ColumnHeader columnHeaderInventoryCue;
		private System.Windows.Forms.ListView listViewGlobalTags;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Button buttonRemove;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.MaskedTextBox maskedTextBoxScanItemInterval;
		private System.Windows.Forms.Label labelAddRemoveMessageInterval;
		private System.Windows.Forms.Button buttonManageTags;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Label labelCabinetItems;
		private System.Windows.Forms.Label labelGlobalItems;
		private System.Windows.Forms.MaskedTextBox maskedTextBoxScanDelay;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.CheckBox checkBoxChangeAll;

		public ManageRFIDCabinetItemsForm(RFIDCabinetDevice device)
		{
			this.device = device;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// A null or empty Designation leaves the suffix empty. For DeviceID 3 and Designation
			// "Front" the title becomes "Manage RFID Cabinet Items for Device 3  (Front)", with
			// two spaces because the format string and the suffix each add one.
			string deviceDesignation = String.Empty;
			if(device.Designation != null && device.Designation.Length > 0)
				deviceDesignation = String.Format(" ({0})", device.Designation);
			string deviceTitle = String.Format("Device {0} {1}",
				device.DeviceID, deviceDesignation);
			this.Text = "Manage RFID Cabinet Items for " + deviceTitle;

			// Set all the column widths properly
			listViewCabinetTags.Columns[0].Width = RFIDCabinetDevice.GetTagIDDisplayWidth(listViewCabinetTags.Font);
			listViewGlobalTags.Columns[0].Width = RFIDCabinetDevice.GetTagIDDisplayWidth(listViewGlobalTags.Font);

			// Update all the listviews
			UpdateGlobalTagListview();
			UpdateCabinetTagListView();
			// Overwrites the designer defaults of 500 and 50 with the device's current values;
			// both boxes are masked to at most five digits, so any entry fits in an int.
			maskedTextBoxScanDelay.Text = device.ScanTimings.scanStartDelay.ToString();
			maskedTextBoxScanItemInterval.Text = device.ScanTimings.scanItemInterval.ToString();								  
			
		}
        #region GUI event Handlers

		/// <summary>
		/// Opens the global tag editor modally. Because it can create, delete or import global
		/// tags, the right-hand list is rebuilt after it closes. Dispose is called explicitly
		/// because a form shown with ShowDialog is not disposed on close.
		/// </summary>
		private void buttonManageTags_Click(object sender, System.EventArgs e)
		{
			ManageRFIDTagsForm form = new ManageRFIDTagsForm();
			form.ShowDialog();
			form.Dispose();

			UpdateGlobalTagListview();
		}

		/// <summary>
		/// Rebuilds the left list from device.TagList and puts the count in its label. The new rows
		/// start unselected, so Remove is disabled until the user selects again.
		/// </summary>
		private void UpdateCabinetTagListView()
		{
			labelCabinetItems.Text = String.Format("Cabinet RFID Items ({0}):", device.TagList.Count);
			buttonRemove.Enabled = false;

			// Clear and update the tag view
			listViewCabinetTags.Items.Clear();

			foreach(UInt64 tag in device.TagList)
			{
				// This first-column text is what buttonRemove_Click parses back into an ID, so it
				// must stay in the GetTagIDDisplayString format.
				ListViewItem item = new ListViewItem(RFIDCabinetDevice.GetTagIDDisplayString(tag));

				// If there is no inventory cue, the item will appear blank, which is desired
				RFIDCabinetDevice.AddTagCue(tag, item);

				listViewCabinetTags.Items.Add(item);
			}
		}

		/// <summary>
		/// Rebuilds the right list from the global tag set; Add is disabled for the same reason as
		/// Remove in the cabinet list.
		/// </summary>
		private void UpdateGlobalTagListview()
		{
			labelGlobalItems.Text = String.Format("Global RFID Items ({0}):", RFIDCabinetDevice.GlobalTagIDList.Count);
			buttonAdd.Enabled = false;

			listViewGlobalTags.Items.Clear();

			foreach(UInt64 tag in RFIDCabinetDevice.GlobalTagIDList)
			{
				ListViewItem item = new ListViewItem(RFIDCabinetDevice.GetTagIDDisplayString(tag));
				
				// The grey colour is also the marker that listViewGlobalTags_ItemSelectionChanged
				// checks to refuse selection, so a change here must be matched there.
				if(RFIDCabinetDevice.IsTagLoaded(tag))
				{
					item.ForeColor = System.Drawing.SystemColors.GrayText;
				}
				RFIDCabinetDevice.AddTagCue(tag, item);

				listViewGlobalTags.Items.Add(item);
			}
		}

		/// <summary>
		/// A box that fails to parse, such as one cleared to blank mask spaces, keeps the device's
		/// previous value instead of writing zero. Setting DialogResult closes the modal dialog.
		/// </summary>
		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Close form

			//update timings here
			int start_delay, inter_item_delay;
			if (!int.TryParse(maskedTextBoxScanDelay.Text, out start_delay))
				start_delay = device.ScanTimings.scanStartDelay;
			if (!int.TryParse(maskedTextBoxScanItemInterval.Text, out inter_item_delay))
				inter_item_delay = device.ScanTimings.scanItemInterval;
			device.ScanTimings.scanStartDelay = start_delay;
			device.ScanTimings.scanItemInterval = inter_item_delay;

			this.DialogResult = DialogResult.OK;
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			// Cancel changes and close

			this.DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Deselects a row that is greyed, or any row once the device's tag count plus the current
		/// global selection exceeds RFIDCabinetDevice.MaxRFIDItems. This keeps a later Add within
		/// that limit.
		/// </summary>
		private void listViewGlobalTags_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			if((e.IsSelected && e.Item.ForeColor == SystemColors.GrayText) // If a loaded item was trying to be selected, cancel the selection
				|| device.TagList.Count + listViewGlobalTags.SelectedItems.Count > RFIDCabinetDevice.MaxRFIDItems) // or if too many tags are being selected
			{
				e.Item.Selected = false;
			}
		}

		/// <summary>
		/// Remove and Add are enabled only while their own list has at least one selected row.
		/// </summary>
		private void listViewCabinetTags_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			buttonRemove.Enabled = listViewCabinetTags.SelectedItems.Count > 0;
		}

		private void listViewGlobalTags_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			buttonAdd.Enabled = listViewGlobalTags.SelectedItems.Count > 0;
		}

		private void buttonAdd_Click(object sender, System.EventArgs e)
		{
			// Add new RFID tag to device listview and datasetobject and update device object...
			
			ListView.SelectedListViewItemCollection items = listViewGlobalTags.SelectedItems;
			// Each selected row's text is parsed back into a tag ID; the OrderedSet drops any
			// duplicate IDs.
			OrderedSet<UInt64> newTags = new OrderedSet<UInt64>();

			foreach(ListViewItem item in items)
			{
				newTags.Add(RFIDCabinetDevice.GetTagIDFromDisplayString(item.Text));
			}

			if(newTags.Count > 0) // It is possible that only loaded tags are being selected, and so nothing is being added
				device.AddTagIDs(newTags);

			// Might as well set it to false. If the user selects items, then deselects one, the selection count will go below 1
			buttonAdd.Enabled = false;
			// Both lists are rebuilt so that their counts and greyed rows reflect the device after
			// the change.
			UpdateGlobalTagListview();
			UpdateCabinetTagListView();
		}

		private void buttonRemove_Click(object sender, System.EventArgs e)
		{
			// Remove selected RFID tags from device list view and from the device object.

			ListView.SelectedListViewItemCollection items = listViewCabinetTags.SelectedItems;
			// Same parsing as in buttonAdd_Click. After device.RemoveTagIDs, the global list is
			// rebuilt too, because its greyed rows come from IsTagLoaded.
			OrderedSet<UInt64> oldTags = new OrderedSet<UInt64>();

			foreach(ListViewItem item in items)
			{
				oldTags.Add(RFIDCabinetDevice.GetTagIDFromDisplayString(item.Text));
			}

			if(oldTags.Count > 0)
				device.RemoveTagIDs(oldTags);

			buttonRemove.Enabled = false;
			UpdateGlobalTagListview();
			UpdateCabinetTagListView();
		}

		#endregion

		#region Dispose, InitializeComponent

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // InitializeComponent never creates components here, so it stays null and the check
            // skips it; base.Dispose releases the form's child controls.
            if (disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification = "Refactoring would be difficult at best.")]
		private void InitializeComponent()
		{
            this.listViewCabinetTags = new System.Windows.Forms.ListView();
            this.columnHeaderID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderInventoryCue = new System.Windows.Forms.ColumnHeader();
            this.listViewGlobalTags = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.maskedTextBoxScanItemInterval = new System.Windows.Forms.MaskedTextBox();
            this.labelAddRemoveMessageInterval = new System.Windows.Forms.Label();
            this.buttonManageTags = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.labelCabinetItems = new System.Windows.Forms.Label();
            this.labelGlobalItems = new System.Windows.Forms.Label();
            this.maskedTextBoxScanDelay = new System.Windows.Forms.MaskedTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkBoxChangeAll = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // listViewCabinetTags
            // 
            this.listViewCabinetTags.Alignment = System.Windows.Forms.ListViewAlignment.Left;
            this.listViewCabinetTags.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderID,
            this.columnHeaderInventoryCue});
            this.listViewCabinetTags.FullRowSelect = true;
            this.listViewCabinetTags.HideSelection = false;
            this.listViewCabinetTags.Location = new System.Drawing.Point(12, 34);
            this.listViewCabinetTags.Name = "listViewCabinetTags";
            this.listViewCabinetTags.Size = new System.Drawing.Size(301, 297);
            this.listViewCabinetTags.TabIndex = 16;
            this.listViewCabinetTags.UseCompatibleStateImageBehavior = false;
            this.listViewCabinetTags.View = System.Windows.Forms.View.Details;
            this.listViewCabinetTags.SelectedIndexChanged += new System.EventHandler(this.listViewCabinetTags_SelectedIndexChanged);
            // 
            // columnHeaderID
            // 
            this.columnHeaderID.Text = "RFID Tag";
            this.columnHeaderID.Width = 120;
            // 
            // columnHeaderInventoryCue
            // 
            this.columnHeaderInventoryCue.Text = "Item Information";
            this.columnHeaderInventoryCue.Width = 308;
            // 
            // listViewGlobalTags
            // 
            this.listViewGlobalTags.Alignment = System.Windows.Forms.ListViewAlignment.Left;
            this.listViewGlobalTags.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2});
            this.listViewGlobalTags.FullRowSelect = true;
            this.listViewGlobalTags.HideSelection = false;
            this.listViewGlobalTags.Location = new System.Drawing.Point(401, 34);
            this.listViewGlobalTags.Name = "listViewGlobalTags";
            this.listViewGlobalTags.Size = new System.Drawing.Size(300, 297);
            this.listViewGlobalTags.TabIndex = 17;
            this.listViewGlobalTags.UseCompatibleStateImageBehavior = false;
            this.listViewGlobalTags.View = System.Windows.Forms.View.Details;
            this.listViewGlobalTags.SelectedIndexChanged += new System.EventHandler(this.listViewGlobalTags_SelectedIndexChanged);
            this.listViewGlobalTags.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewGlobalTags_ItemSelectionChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "RFID Tag";
            this.columnHeader1.Width = 120;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Item Information";
            this.columnHeader2.Width = 308;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Enabled = false;
            this.buttonRemove.Location = new System.Drawing.Point(320, 130);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 23);
            this.buttonRemove.TabIndex = 18;
            this.buttonRemove.Text = "Remove >>";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(319, 182);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 23);
            this.buttonAdd.TabIndex = 19;
            this.buttonAdd.Text = "Add <<";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // maskedTextBoxScanItemInterval
            // 
            this.maskedTextBoxScanItemInterval.Location = new System.Drawing.Point(328, 378);
            this.maskedTextBoxScanItemInterval.Mask = "00000";
            this.maskedTextBoxScanItemInterval.Name = "maskedTextBoxScanItemInterval";
            this.maskedTextBoxScanItemInterval.PromptChar = ' ';
            this.maskedTextBoxScanItemInterval.Size = new System.Drawing.Size(84, 20);
            this.maskedTextBoxScanItemInterval.TabIndex = 24;
            this.maskedTextBoxScanItemInterval.Text = "50";
            this.maskedTextBoxScanItemInterval.ValidatingType = typeof(int);
            // 
            // labelAddRemoveMessageInterval
            // 
            this.labelAddRemoveMessageInterval.AutoSize = true;
            this.labelAddRemoveMessageInterval.Location = new System.Drawing.Point(210, 381);
            this.labelAddRemoveMessageInterval.Name = "labelAddRemoveMessageInterval";
            this.labelAddRemoveMessageInterval.Size = new System.Drawing.Size(118, 13);
            this.labelAddRemoveMessageInterval.TabIndex = 23;
            this.labelAddRemoveMessageInterval.Text = "Scan Item Interval (ms):";
            this.labelAddRemoveMessageInterval.Click += new System.EventHandler(this.labelAddRemoveMessageInterval_Click);
            // 
            // buttonManageTags
            // 
            this.buttonManageTags.BackColor = System.Drawing.SystemColors.Window;
            this.buttonManageTags.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonManageTags.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.buttonManageTags.Location = new System.Drawing.Point(12, 347);
            this.buttonManageTags.Name = "buttonManageTags";
            this.buttonManageTags.Size = new System.Drawing.Size(171, 41);
            this.buttonManageTags.TabIndex = 22;
            this.buttonManageTags.Text = "Manage RFID Tags";
            this.buttonManageTags.UseVisualStyleBackColor = false;
            this.buttonManageTags.Click += new System.EventHandler(this.buttonManageTags_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(12, 408);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 20;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // labelCabinetItems
            // 
            this.labelCabinetItems.AutoSize = true;
            this.labelCabinetItems.Location = new System.Drawing.Point(9, 17);
            this.labelCabinetItems.Name = "labelCabinetItems";
            this.labelCabinetItems.Size = new System.Drawing.Size(102, 13);
            this.labelCabinetItems.TabIndex = 27;
            this.labelCabinetItems.Text = "Cabinet RFID Items:";
            // 
            // labelGlobalItems
            // 
            this.labelGlobalItems.AutoSize = true;
            this.labelGlobalItems.Location = new System.Drawing.Point(398, 17);
            this.labelGlobalItems.Name = "labelGlobalItems";
            this.labelGlobalItems.Size = new System.Drawing.Size(96, 13);
            this.labelGlobalItems.TabIndex = 28;
            this.labelGlobalItems.Text = "Global RFID Items:";
            // 
            // maskedTextBoxScanDelay
            // 
            this.maskedTextBoxScanDelay.Location = new System.Drawing.Point(328, 344);
            this.maskedTextBoxScanDelay.Mask = "00000";
            this.maskedTextBoxScanDelay.Name = "maskedTextBoxScanDelay";
            this.maskedTextBoxScanDelay.PromptChar = ' ';
            this.maskedTextBoxScanDelay.Size = new System.Drawing.Size(84, 20);
            this.maskedTextBoxScanDelay.TabIndex = 30;
            this.maskedTextBoxScanDelay.Text = "500";
            this.maskedTextBoxScanDelay.ValidatingType = typeof(int);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(210, 347);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 13);
            this.label1.TabIndex = 29;
            this.label1.Text = "Scan Start Delay (ms):";
            // 
            // checkBoxChangeAll
            // 
            this.checkBoxChangeAll.AutoSize = true;
            this.checkBoxChangeAll.Location = new System.Drawing.Point(213, 412);
            this.checkBoxChangeAll.Name = "checkBoxChangeAll";
            this.checkBoxChangeAll.Size = new System.Drawing.Size(155, 17);
            this.checkBoxChangeAll.TabIndex = 31;
            this.checkBoxChangeAll.Text = "Change timings for all doors";
            this.checkBoxChangeAll.UseVisualStyleBackColor = true;
            this.checkBoxChangeAll.Visible = false;
            // 
            // ManageRFIDCabinetItemsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(713, 446);
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxChangeAll);
            this.Controls.Add(this.maskedTextBoxScanDelay);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelGlobalItems);
            this.Controls.Add(this.labelCabinetItems);
            this.Controls.Add(this.maskedTextBoxScanItemInterval);
            this.Controls.Add(this.labelAddRemoveMessageInterval);
            this.Controls.Add(this.buttonManageTags);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.listViewGlobalTags);
            this.Controls.Add(this.listViewCabinetTags);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageRFIDCabinetItemsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage RFID Cabinet Items";
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#endregion

		private void labelAddRemoveMessageInterval_Click(object sender, EventArgs e)
		{

		}
	}
}
