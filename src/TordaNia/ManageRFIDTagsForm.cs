/*
 * Manages the shared RFIDCabinetDevice.GlobalTagIDList. It lists every global tag, creates new
 * ones through RFIDTagFactoryForm, deletes selected ones, and exports or imports the list as XML.
 * Tags that IsTagLoaded reports are shown grey and cannot be selected, so deletion only ever
 * receives free tags. Each action writes straight to the static global list and then calls
 * UpdateTagListView to rebuild the view, so changes take effect immediately rather than on OK.
 * Imports accept either an XmlSerializer dump of an OrderedSet<UInt64> or a bus simulator DataSet
 * file, chosen by its exact file name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Wintellect.PowerCollections;

namespace TordaNia
{
	public class ManageRFIDTagsForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.Button buttonDeleteTags;
		private System.Windows.Forms.Button buttonCreateTags;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.ListView listViewTags;
		private System.Windows.Forms.ColumnHeader columnHeaderID;
		private System.Windows.Forms.ColumnHeader columnHeaderInventoryCue;
		/// <summary>
		/// Shows the global tag count over the list; the text is refreshed on every rebuild.
		/// </summary>
		private System.Windows.Forms.ToolTip toolTip1;
		private Button buttonExportTagIDs;
		private Button buttonImportTagIDs;

		public ManageRFIDTagsForm()
		{
			InitializeComponent();

			// Small fix to make sure the ID column is wide enough for the payload
			listViewTags.Columns[0].Width = RFIDCabinetDevice.GetTagIDDisplayWidth(listViewTags.Font);

			UpdateTagListView();
		}
		
        #region GUI event Handlers

		/// <summary>
		/// Clears and refills the list from GlobalTagIDList, so the rows always mirror the static
		/// set after any change. Loaded tags get the grey colour that
		/// listViewTags_ItemSelectionChanged uses to block selection.
		/// </summary>
		private void UpdateTagListView()
		{
			listViewTags.Items.Clear();

			toolTip1.SetToolTip(listViewTags, String.Format("Tag Count: {0}", RFIDCabinetDevice.GlobalTagIDList.Count));

			foreach(UInt64 tag in RFIDCabinetDevice.GlobalTagIDList)
			{
				ListViewItem item = new ListViewItem(RFIDCabinetDevice.GetTagIDDisplayString(tag));
				
				if(RFIDCabinetDevice.IsTagLoaded(tag))
				{
					item.ForeColor = System.Drawing.SystemColors.GrayText;
				}
				RFIDCabinetDevice.AddTagCue(tag, item);

				listViewTags.Items.Add(item);
			}
		}

		/// <summary>
		/// Only an OK result from the factory dialog adds its TagIDList; any other result leaves
		/// the global list unchanged.
		/// </summary>
		private void buttonCreateTags_Click(object sender, System.EventArgs e)
		{
			// Create RFID tags - open dialog box to create new tags based off of last digits of non-changing IDs
			// such as starting ID, particular EPC bit ranges, etc.
			RFIDTagFactoryForm form = new RFIDTagFactoryForm();
			if(form.ShowDialog() == DialogResult.OK)
			{
				RFIDCabinetDevice.AddToGlobalTagList(form.TagIDList);
				UpdateTagListView();
			}

		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Close form				
			this.DialogResult = DialogResult.OK;
		}

		private void listViewTags_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Delete stays enabled only while at least one row is selected.
			buttonDeleteTags.Enabled = listViewTags.SelectedItems.Count > 0;
		}

		private void buttonDeleteTags_Click(object sender, System.EventArgs e)
		{
			// Delete RFID tags from both listview and global datasetobject
			ListView.SelectedListViewItemCollection items = listViewTags.SelectedItems;
			// Row text is parsed back into IDs with GetTagIDFromDisplayString, so it must match
			// GetTagIDDisplayString; the set drops duplicates.
			OrderedSet<UInt64> tagsToDelete = new OrderedSet<UInt64>();

			foreach(ListViewItem item in items)
			{
				tagsToDelete.Add(RFIDCabinetDevice.GetTagIDFromDisplayString(item.Text));
			}

			if(tagsToDelete.Count > 0) // It is possible to select only loaded tags, and so nothing would be deleted
				RFIDCabinetDevice.RemoveFromGlobalTagList(tagsToDelete);

			UpdateTagListView();
		}

		private void listViewTags_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			// Blocks selecting a loaded tag, so it can never be deleted from here.
			if(e.IsSelected && e.Item.ForeColor == SystemColors.GrayText) // If the item was loaded, then it should not be able to be selected
			{
				e.Item.Selected = false;
			}
		}

		private void ExportTagIDs_Click(object sender, EventArgs e)
		{
			SaveFileDialog sfd = new SaveFileDialog();
			// Suggests "RFIDTagList"; AddExtension appends .xml when the typed name has no
			// extension.
			sfd.FileName = "RFIDTagList";
			sfd.AddExtension = true;
			sfd.Filter = "Xml Files (*.xml)|*.xml";

			if(sfd.ShowDialog() == DialogResult.OK)
				ExportTagList(sfd.FileName);

		}
        
        /// <summary>
        /// File.Create creates the target or truncates an existing one before anything is written.
        /// </summary>
        private void ExportTagList(string filename)
		{
			// Save the current global tag list
			System.IO.Stream stream = System.IO.File.Create(filename);

			// Create an XML serializer object
			System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(OrderedSet<UInt64>));
			// XmlSerializer reports serialization failures as InvalidOperationException, which is
			// shown to the user; the stream is closed on both outcomes.
			try
			{
				xmlSerializer.Serialize(stream, RFIDCabinetDevice.GlobalTagIDList);
			}
			catch(InvalidOperationException e)
			{
				MessageBox.Show(String.Format("The tag list could not be exported due to the following error: {0}", e.Message));
			}
			stream.Close();
		}

		private void buttonImportTagIDs_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			ofd.FileName = "RFIDTagList";
			ofd.InitialDirectory = ".";
			ofd.Filter = "Xml Files (*.xml)|*.xml";
			ofd.FilterIndex = 1;
			ofd.RestoreDirectory = true;

			if(ofd.ShowDialog() == DialogResult.OK)
			{
                // String.Compare here is case-sensitive and looks only at the file name, not its
                // folder. Only a file named exactly BusSimulatorDataSet.xml takes the DataSet
                // path; any other name is read as a serialized tag set.
                if (String.Compare(System.IO.Path.GetFileName(ofd.FileName), "BusSimulatorDataSet.xml") == 0)
                {
                    ImportBusSimulatorTagList(ofd.FileName);
                }
                else
                {
                    // Assume a tag list xml
                    ImportTagList(ofd.FileName);
                }
			}
        }

        /// <summary>
        /// Reads the file into a DataSet through an XmlReader with DTD processing prohibited and no
        /// resolver, so the file cannot pull in external entities. It then takes the "Tag" table's
        /// "RfidTag" column, converting each value with Convert.ToUInt64.
        /// </summary>
        private void ImportBusSimulatorTagList(String filename)
        {
            DataSet busSimulatorDataSet = new DataSet();
            try
            {
                System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
                settings.DtdProcessing = System.Xml.DtdProcessing.Prohibit;
                settings.XmlResolver = null;
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(filename, settings))
                {
                    busSimulatorDataSet.ReadXml(reader);
                }

                // A file with no Tag table yields null here, and the resulting exception lands in
                // the catch below, as does a value that cannot be converted.
                DataTable rfidTable = busSimulatorDataSet.Tables["Tag"];
                if (rfidTable.Rows.Count != 0)
                {
                    OrderedSet<UInt64> busRFIDTagList = new OrderedSet<UInt64>();
                    foreach(DataRow row in rfidTable.Rows)
                    {
                        // add all tags into global tag list
                        busRFIDTagList.Add(Convert.ToUInt64(row["RfidTag"]));
                        RFIDCabinetDevice.GlobalTagIDList.AddMany(busRFIDTagList);
                        UpdateTagListView();
                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("An Error occured importing the tag list.");
            }
        }

        /// <summary>
        /// Merges a serialized OrderedSet&lt;UInt64&gt; into the existing global list with AddMany,
        /// so tags already present stay and duplicates are ignored by the set.
        /// </summary>
        private void ImportTagList(String filename)
		{
			// Import a list of tags from a file
			System.IO.Stream stream;
			
			// If the file cannot be opened, the method returns silently with no message and no
			// change.
			try
			{
				// Open the file
				stream = System.IO.File.Open(filename, System.IO.FileMode.Open);
			}
			catch(Exception)
			{
				// Take no action indicates a cancelled operation
				return;
			}

			// Create an XML serializer object and deserialize the given filename
			System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(OrderedSet<UInt64>));
			// Any deserialization failure, including a file that is not a serialized tag set,
			// shows one generic message and leaves the global list unchanged; the stream is closed
			// afterwards either way.
			try
			{
				OrderedSet<UInt64> tagList = (OrderedSet<UInt64>)xmlSerializer.Deserialize(stream);
				RFIDCabinetDevice.GlobalTagIDList.AddMany(tagList);
				UpdateTagListView();
			}
			catch(Exception)
			{
				MessageBox.Show("An Error occured importing the tag list.");
			}
			stream.Close();
		}
		#endregion

		#region Dispose, InitializeComponent

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // Here components owns toolTip1, so disposing it releases the tooltip; base.Dispose
            // releases the child controls.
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
		[SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", Justification="Too much refactoring required.")]
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.buttonDeleteTags = new System.Windows.Forms.Button();
            this.buttonCreateTags = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.listViewTags = new System.Windows.Forms.ListView();
            this.columnHeaderID = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderInventoryCue = new System.Windows.Forms.ColumnHeader();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.buttonExportTagIDs = new System.Windows.Forms.Button();
            this.buttonImportTagIDs = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonDeleteTags
            // 
            this.buttonDeleteTags.BackColor = System.Drawing.SystemColors.Window;
            this.buttonDeleteTags.Enabled = false;
            this.buttonDeleteTags.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonDeleteTags.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.buttonDeleteTags.Location = new System.Drawing.Point(14, 389);
            this.buttonDeleteTags.Name = "buttonDeleteTags";
            this.buttonDeleteTags.Size = new System.Drawing.Size(164, 41);
            this.buttonDeleteTags.TabIndex = 18;
            this.buttonDeleteTags.Text = "Delete Selected RFID Tags";
            this.buttonDeleteTags.UseVisualStyleBackColor = false;
            this.buttonDeleteTags.Click += new System.EventHandler(this.buttonDeleteTags_Click);
            // 
            // buttonCreateTags
            // 
            this.buttonCreateTags.BackColor = System.Drawing.SystemColors.Window;
            this.buttonCreateTags.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonCreateTags.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.buttonCreateTags.Location = new System.Drawing.Point(14, 333);
            this.buttonCreateTags.Name = "buttonCreateTags";
            this.buttonCreateTags.Size = new System.Drawing.Size(164, 41);
            this.buttonCreateTags.TabIndex = 17;
            this.buttonCreateTags.Text = "Create RFID Tags";
            this.buttonCreateTags.UseVisualStyleBackColor = false;
            this.buttonCreateTags.Click += new System.EventHandler(this.buttonCreateTags_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(14, 450);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 16;
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // listViewTags
            // 
            this.listViewTags.Alignment = System.Windows.Forms.ListViewAlignment.Left;
            this.listViewTags.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderID,
            this.columnHeaderInventoryCue});
            this.listViewTags.FullRowSelect = true;
            this.listViewTags.HideSelection = false;
            this.listViewTags.Location = new System.Drawing.Point(14, 19);
            this.listViewTags.Name = "listViewTags";
            this.listViewTags.Size = new System.Drawing.Size(403, 297);
            this.listViewTags.TabIndex = 15;
            this.listViewTags.UseCompatibleStateImageBehavior = false;
            this.listViewTags.View = System.Windows.Forms.View.Details;
            this.listViewTags.SelectedIndexChanged += new System.EventHandler(this.listViewTags_SelectedIndexChanged);
            this.listViewTags.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.listViewTags_ItemSelectionChanged);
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
            // toolTip1
            // 
            this.toolTip1.ShowAlways = true;
            // 
            // buttonExportTagIDs
            // 
            this.buttonExportTagIDs.BackColor = System.Drawing.SystemColors.Window;
            this.buttonExportTagIDs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonExportTagIDs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.buttonExportTagIDs.Location = new System.Drawing.Point(210, 333);
            this.buttonExportTagIDs.Name = "buttonExportTagIDs";
            this.buttonExportTagIDs.Size = new System.Drawing.Size(164, 41);
            this.buttonExportTagIDs.TabIndex = 19;
            this.buttonExportTagIDs.Text = "Export RFID Tags";
            this.buttonExportTagIDs.UseVisualStyleBackColor = false;
            this.buttonExportTagIDs.Click += new System.EventHandler(this.ExportTagIDs_Click);
            // 
            // buttonImportTagIDs
            // 
            this.buttonImportTagIDs.BackColor = System.Drawing.SystemColors.Window;
            this.buttonImportTagIDs.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.buttonImportTagIDs.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
            this.buttonImportTagIDs.Location = new System.Drawing.Point(210, 389);
            this.buttonImportTagIDs.Name = "buttonImportTagIDs";
            this.buttonImportTagIDs.Size = new System.Drawing.Size(164, 41);
            this.buttonImportTagIDs.TabIndex = 20;
            this.buttonImportTagIDs.Text = "Import RFID Tags";
            this.buttonImportTagIDs.UseVisualStyleBackColor = false;
            this.buttonImportTagIDs.Click += new System.EventHandler(this.buttonImportTagIDs_Click);
            // 
            // ManageRFIDTagsForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(431, 492);
            this.Controls.Add(this.buttonImportTagIDs);
            this.Controls.Add(this.buttonExportTagIDs);
            this.Controls.Add(this.buttonDeleteTags);
            this.Controls.Add(this.buttonCreateTags);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.listViewTags);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManageRFIDTagsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Manage RFID Tags";
            this.ResumeLayout(false);

		}
		#endregion

		#endregion
	}
}
