/*
 * Holds a set of device controls keyed by device ID, builds the Windows Forms tree, toolbar and
 * property grid that show them, and serializes its name, settings and device dictionary. Each
 * instance, when constructed, becomes the static Current set. InitializeControls must run before
 * devices are added, selected or deleted, because the tree and its root node are created there.
 * Adding, renumbering and deleting a device keep the dictionary, the settings' connection and the
 * active main form's tree and device panel in step. Renumbering and deleting also free or claim
 * serial numbers. The node comparer at the end orders the tree.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using PyxiSimLib;
using System.Linq;
using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;

namespace TordaNia
{
	/// <summary>
	/// Serialized through ISerializable, so only the values GetObjectData adds reach the stream.
	/// The UI fields and FlightRecorder are not saved; InitializeControls creates them.
	/// </summary>
	[SerializableAttribute]
	public class DeviceSet : ISerializable, IDeserializationCallback
	{
		#region delegates

		public delegate void deviceSetClosedHandler();

		#endregion

		/// <summary>
		/// The top bit of a 32-bit ID marks a low-speed bus address; AdjustLowSpeedID sets or
		/// strips it.
		/// </summary>
		public const uint LowSpeedIDMask= 0x80000000;
		public const string Extension=".pds";
		[NonSerialized]
		public string FileName=String.Empty;
		private ToolBarButton			toolBarButtonDelete;
		private ToolBar					toolBarDevices;
		private TreeView				treeViewDevices;
		private PropertyGrid			propertyGridConnectorProperties;
		private string name=String.Empty;
		private static DeviceSet		current;
		/// <summary>
		/// The key must equal the control's current DeviceID. ChangeDeviceID keeps this true by
		/// removing the entry before renumbering.
		/// </summary>
		private readonly Dictionary<uint,DeviceControl>	_devices;
		public FlightRecorder FlightRecorder;
		internal DeviceSetSettings		settings;

		/// <summary>
		/// Deserialization constructor. It reads the same three keys GetObjectData writes, so a key
		/// renamed in one must be renamed in the other. Like the default constructor, it makes this
		/// set Current.
		/// </summary>
		public DeviceSet(SerializationInfo info, StreamingContext context)
		{
			name						= (string)info.GetValue("Name",typeof(string));
			settings					= (DeviceSetSettings)info.GetValue("Settings",typeof(DeviceSetSettings));
			_devices					= (Dictionary<uint,DeviceControl>)info.GetValue("Devices",typeof(Dictionary<uint,DeviceControl>));
			CommonInit();
		}

		public DeviceSet()
		{
			settings	= new DeviceSetSettings();
			_devices	= new Dictionary<UInt32,DeviceControl>();
			CommonInit();
		}

		public bool Connected
		{
			get { return settings.Connection.State == ConnectionState.Connected; }
		}

		/// <summary>
		/// Renumbers a device by removing it completely under its old ID and re-adding it under the
		/// new one. Returns false, changing nothing, when the device's current ID is not in this
		/// set.
		/// </summary>
		public bool ChangeDeviceID(DeviceControl device, UInt32 newDeviceID)
		{
			if( _devices.ContainsKey(device.DeviceID) )
			{
				TreeNode currentNode = FindNode(device);
				TreeNode parentNode = currentNode.Parent;
				settings.Connection.DisconnectDevice(device);
				_devices.Remove(device.DeviceID);
				SerialNumberManager.FreeSerialNumber(device.DeviceID);
				PyxiSimForm.ActiveForm.panelDevice.Controls.Remove(device);
				// Unsubscribed here because AddDevice subscribes again; without this, the handler
				// would run twice per status change.
				device.StatusChange -= new DeviceEventHandler(OnDeviceStatusChange);
				currentNode.Parent.Nodes.Remove(currentNode);
				// A description group left with no devices is removed, so the tree shows no empty
				// groups.
				if (parentNode.Nodes.Count == 0)
				{
					parentNode.Parent.Nodes.Remove(parentNode);
				}
				device.DeviceID = newDeviceID;
				AddDevice(device);
				// The old ID's serial was freed above; the new one is claimed only after the
				// device is back in the set.
				SerialNumberManager.AllocateSerialNumber(newDeviceID);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the control tagged on the selected node, or null when nothing is selected or the
		/// selection is the root or a description group.
		/// </summary>
		public DeviceControl CurrentDevice
		{
			get
			{
				DeviceControl currentDevice = null;
				if (treeViewDevices.SelectedNode != null)
				{
					currentDevice = treeViewDevices.SelectedNode.Tag as DeviceControl;
				}
				return currentDevice;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name=value;
				// Before InitializeControls builds the tree, only the field changes; afterwards
				// the root node's text follows the name.
				if(treeViewDevices!=null)
				{
					treeViewDevices.Nodes[0].Text=name;
				}
			}
		}

		public static string DefaultName
		{
			get { return "DeviceSet"; }
		}

		public IDatabaseSync DatabaseSync
		{
			get { return settings.DatabaseSync; }
			set { settings.DatabaseSync=value; }
		}

		public static event deviceSetClosedHandler DeviceSetClosedEvent;

		public static void FireDeviceSetClosedEvent()
		{
			if (DeviceSetClosedEvent != null)
			{
				DeviceSetClosedEvent();
			}
		}


		public static DeviceSet Current
		{
			get
			{
				return current;
			}
		}

		public Dictionary<uint,DeviceControl> Devices
		{
			get
			{
				return _devices;
			}
		}

		#region ISerializable Members

		public void OnDeserialization(object sender)
		{
			// don't need to do anything, but it implements a required interface
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name",name);
			info.AddValue("Settings",settings);
			info.AddValue("Devices",_devices);
		}

		#endregion

		/// <summary>
		/// Connects the set's devices through the settings' connection.
		/// </summary>
		public void OnLoaded()
		{
			settings.Connection.ConnectDevices();
		}

		/// <summary>
		/// Asks the serial number manager for the next free serial from startID up to
		/// UInt32.MaxValue. The 40-bit result is narrowed through ulong to uint.
		/// </summary>
		public uint NextAvailableDeviceID(uint startID)
		{
			UInt40 nextAvailableSerialNumber =
				SerialNumberManager.GetNextAvailableSerialNumber(startID, UInt32.MaxValue, false);
			return (uint)(ulong)nextAvailableSerialNumber;
		}

		public void CreateDevicesFromDBSync(ProgressDialog pd)
		{
			settings.DatabaseSync.CreateDevices(this,pd);
		}

		/// <summary>
		/// Creates each template device through DeviceFactory while updating the progress dialog.
		/// Steps use integer division, so three devices give 33, 66 and 99 before the final 100.
		/// Devices of Undefined type are skipped and add no step.
		/// </summary>
		public void CreateDevicesFromTemplate(DeviceSetTemplate template, ProgressDialog pd)
		{
			pd.Show();
			pd.ShowProgress("Creating devices...",0);
			int numberOfDevices = template.Devices.Count;
			int increment;
			
			// An empty template would divide by zero, so the step is set to 100 instead.
			if(numberOfDevices!=0)
			{
				increment = 100/numberOfDevices;
			}else{
				increment = 100;
			}

			int percentage = 0;

			foreach(DeviceSetTemplateItem dev in template.Devices)
			{
				if(dev.DeviceType!=DeviceTypes.Undefined)
				{
					DeviceControl device = DeviceFactory.CreateDevice(dev.DeviceType,dev.DeviceID);
					AddDevice(device);
					percentage+=increment;
					pd.ShowProgress("Creating devices...",percentage);
				}
				
			}

			pd.ShowProgress("Device creation complete.",100);
		}

		/// <summary>
		/// Tears down the settings, connectors, device panel and tab pages of the active main form,
		/// then disposes each device that is IDisposable and empties the dictionary.
		/// </summary>
		public void Dispose()
		{
			PyxiSimForm parentForm = PyxiSimForm.ActiveForm;

			settings.Dispose();
			settings.Connection.ClearConnectors();

			parentForm.panelDevice.Controls.Clear();
			parentForm.tabControlDeviceSet.Focus();
			parentForm.tabControlDeviceSet.Controls.Clear();
			foreach(KeyValuePair<UInt32,DeviceControl> kvp in _devices)
			{
				object item = kvp.Value;
				if (item is IDisposable)
				{
					((IDisposable)item).Dispose();
				}
			}
			_devices.Clear();
		}

		public void CloseAll()
		{
			foreach(KeyValuePair<UInt32,DeviceControl> kvp in _devices)
			{
				if(kvp.Value!=null)
				{
					kvp.Value.CloseAll();
				}
			}
		}

		/// <summary>
		/// Only devices implementing ICubieDevice are asked; the others are passed over.
		/// </summary>
		public void CloseAllCubies()
		{
			foreach(KeyValuePair<UInt32,DeviceControl> kvp in _devices)
			{
				if(kvp.Value is ICubieDevice)
				{
					(kvp.Value as ICubieDevice).CloseAllCubies();
				}
			}
		}

		/// <summary>
		/// Only devices implementing ILockDevice take part, and each decides for itself whether it
		/// is unlocked.
		/// </summary>
		public void OpenUnlockedDevices()
		{
			foreach(KeyValuePair<UInt32,DeviceControl> kvp in _devices)
			{
				if(kvp.Value is ILockDevice)
				{
					(kvp.Value as ILockDevice).OpenIfUnlocked();
				}
			}
		}

		#region private methods

		/// <summary>
		/// Shared by both constructors, so Current returns whichever set was constructed last.
		/// </summary>
		private void CommonInit()
		{
			current=this;
		}

		/// <summary>
		/// Builds the Settings and Devices tab pages in the active main form. The root node is
		/// named after the set and tagged with the flight recorder. Under it, one group node per
		/// device description holds one leaf per device ID. Existing devices are then placed in the
		/// tree and panel, and the database sync, if any, is refreshed.
		/// </summary>
		public void InitializeControls()
		{
			PyxiSimForm parentForm = PyxiSimForm.ActiveForm;
			TabControl tabControlDeviceSet = parentForm.tabControlDeviceSet;
			// create and init tree view for devices within this device set
			TabPage tabPageSettings	= new TabPage("Settings");
			settings.Dock			= DockStyle.Fill;
			tabPageSettings.Controls.Add(settings);

			TabPage tabPageDevices	= new TabPage("Devices");
			
			// The toolbar images come from one embedded bitmap strip; image 0 serves the add
			// button and image 1 the delete button.
			Bitmap bmp				= new Bitmap(GetType(),"DeviceSettingsMenu.bmp");
			ImageList imageList		= new ImageList();
			
			imageList.Images.AddStrip(bmp);
			
			toolBarDevices			= new ToolBar();
			toolBarDevices.ImageList= imageList;
			toolBarDevices.ShowToolTips=true;
			toolBarDevices.Dock		= DockStyle.Top;
			toolBarDevices.Appearance=ToolBarAppearance.Flat;
			toolBarDevices.ButtonClick+=new ToolBarButtonClickEventHandler(ToolBarOnClick);
			
			ToolBarButton toolBarButtonAdd	= new ToolBarButton();
			toolBarButtonAdd.ImageIndex		= 0;
			toolBarButtonAdd.ToolTipText	= "Create New Device";
			// The add button carries the form's new-device menu item in its Tag; ToolBarOnClick
			// replays that item's click.
			toolBarButtonAdd.Tag			= PyxiSimForm.ActiveForm.menuItemNewDevice;

			toolBarButtonDelete				= new ToolBarButton();
			toolBarButtonDelete.ImageIndex	= 1;
			toolBarButtonDelete.ToolTipText = "Delete Device";
			// Stays disabled until a device leaf is selected; see deviceTree_Select.
			toolBarButtonDelete.Enabled		= false;

			toolBarDevices.Buttons.AddRange(new ToolBarButton[]{toolBarButtonAdd,toolBarButtonDelete});

			FlightRecorder = new FlightRecorder();
			parentForm.panelDevice.Controls.Add(FlightRecorder);
			
			treeViewDevices=new TreeView();
			// With this comparer, device leaves sort by numeric ID instead of by text.
			treeViewDevices.TreeViewNodeSorter = new TreeViewDevicesNodeComparer();
			treeViewDevices.AllowDrop=true;
			treeViewDevices.Sorted = true;
			treeViewDevices.HideSelection=false;
			treeViewDevices.Dock=DockStyle.Fill;
			TreeNode newNode		 = new TreeNode(name);
			newNode.Tag=FlightRecorder;
			treeViewDevices.Nodes.Add(newNode);
			treeViewDevices.AfterSelect+=new TreeViewEventHandler(deviceTree_Select);
			propertyGridConnectorProperties = new PropertyGrid();
			propertyGridConnectorProperties.ToolbarVisible=false;
			propertyGridConnectorProperties.Dock=DockStyle.Bottom;

			tabPageDevices.Controls.AddRange(new Control[]{
															propertyGridConnectorProperties,
															treeViewDevices,
															toolBarDevices});
			
			tabControlDeviceSet.Controls.AddRange(new Control[]{tabPageSettings,tabPageDevices});
			
			foreach(KeyValuePair<UInt32,DeviceControl> kvp in _devices)
			{
				DeviceControl control = kvp.Value;
				if(control != null)
				{
					// UpdateControls only places the device in the tree and panel. The dictionary
					// already holds it, and connecting is left to OnLoaded.
					UpdateControls(control);
				}
			}

			if (settings.DatabaseSync != null)
			{
				settings.DatabaseSync.Refresh();
			}
		}

		/// <summary>
		/// After a Yes/No confirmation, removes the selected device from the connection,
		/// dictionary, serial numbers, panel and tree. It then runs the device's OnDelete and
		/// disposes it.
		/// </summary>
		public void DeleteDevice()
		{
			DialogResult result = MessageBox.Show("Are you sure you want to delete the device?","Delete Device",
				MessageBoxButtons.YesNo,	MessageBoxIcon.Warning);
			if(result==DialogResult.Yes)
			{
				// remove from device panel
				TreeNode currentNode = treeViewDevices.SelectedNode;
				TreeNode parentNode = currentNode.Parent;
				DeviceControl deviceControl = (DeviceControl)(currentNode).Tag;
				settings.Connection.DisconnectDevice(deviceControl);
				// remove from our private structure
				_devices.Remove(deviceControl.DeviceID);
				SerialNumberManager.FreeSerialNumber(deviceControl.DeviceID);
				PyxiSimForm.ActiveForm.panelDevice.Controls.Remove(deviceControl);
				deviceControl.OnDelete();
				deviceControl.Dispose();
				currentNode.Parent.Nodes.Remove(currentNode);
				if (parentNode.Nodes.Count == 0)
				{
					parentNode.Parent.Nodes.Remove(parentNode);
				}
			}
		}

		/// <summary>
		/// The delete button deletes the selected device; any other button whose Tag is a menu item
		/// clicks that item.
		/// </summary>
		private void ToolBarOnClick(object sender, ToolBarButtonClickEventArgs ea)
		{
			ToolBarButton tbb = ea.Button;
			if(tbb == toolBarButtonDelete)
			{
				DeleteDevice();
				return;
			}
			// checking for tag = null is not really necessary, but just to be safe
			if((tbb.Tag != null) && (tbb.Tag is ToolStripMenuItem))
			{
				ToolStripMenuItem tsmi = (ToolStripMenuItem)tbb.Tag;
				tsmi.PerformClick();
			}
		}

		/// <summary>
		/// Resets the delete button and property grid on every selection. The flight recorder is
		/// shown only when the root is selected. The tagged control is brought to the front, and a
		/// device leaf also enables delete and shows its connector properties.
		/// </summary>
		private void deviceTree_Select(object source, TreeViewEventArgs e)
		{
			toolBarButtonDelete.Enabled=false;
			propertyGridConnectorProperties.SelectedObject=null;
			object o = e.Node.Tag;
			if(o != null)
			{
				if (o.Equals(FlightRecorder))
				{
					FlightRecorder.Visible = true;
					FlightRecorder.ScrollToCaret();
				}
				else
				{
					FlightRecorder.Visible = false;
				}
				if (o is Control)
				{
					((Control)o).BringToFront();
					if (o is DeviceControl)
					{
						toolBarButtonDelete.Enabled=true;
						ConnectorProperties cp = ((DeviceControl)o).ConnectorProperties;
						if(cp!=null)
						{
							propertyGridConnectorProperties.SelectedObject=cp;
						}
					}
				}
			}

		}
		
		/// <summary>
		/// Searches the two levels below the root, group then device leaf, for the leaf tagged with
		/// control; returns null when there is none.
		/// </summary>
		private TreeNode FindNode(DeviceControl control)
		{
			for (int x=0; x<treeViewDevices.Nodes[0].Nodes.Count; x++)
			{
				for (int y=0; y<treeViewDevices.Nodes[0].Nodes[x].Nodes.Count; y++)
				{
					if (treeViewDevices.Nodes[0].Nodes[x].Nodes[y].Tag == control)
					{
						return treeViewDevices.Nodes[0].Nodes[x].Nodes[y];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the index of the group node whose text equals text, or -1 when there is none.
		/// </summary>
		private int FindNode(string text)
		{
			for (int x=0; x<treeViewDevices.Nodes[0].Nodes.Count; x++)
			{
				if (treeViewDevices.Nodes[0].Nodes[x].Text == text)
				{
					return x;
				}
			}

			return -1;
		}

		/// <summary>
		/// Subscribes to the device's status changes, puts it on the device panel, creates its
		/// description group if needed and adds a leaf labelled with its ID. The leaf and the
		/// device tag each other, which OnDeviceStatusChange and the comparer rely on. The new leaf
		/// becomes selected.
		/// </summary>
		private void UpdateControls(DeviceControl device)
		{
			TreeNodeCollection nc = treeViewDevices.Nodes[0].Nodes;
			PyxiSimForm parentForm = PyxiSimForm.ActiveForm;
			device.StatusChange += new DeviceEventHandler(OnDeviceStatusChange);
			parentForm.panelDevice.Controls.Add(device);
			int index;
			if ((index=FindNode(device.Description)) == -1)
			{
				nc.Add(new TreeNode(device.Description));
				// Searched again because the tree is sorted, so the new group need not be last.
				index = FindNode(device.Description);
			}
			TreeNode tn = new TreeNode(Convert.ToString(device.DeviceID));
			tn.Tag = device;
			device.Tag = tn;
			nc[index].Nodes.Add(tn);
			treeViewDevices.SelectedNode=tn;
		}

		#endregion

		///<summary>
		/// A hashtable that maps deviceIDs to arbitrary strings (designations)
		/// for display in the device tree.
		/// the key is the deviceID and the value is a string containing the designation.
		///</summary>
		public void UpdateDeviceDesignations(Hashtable devices)
		{
			// Does nothing before InitializeControls has built the tree.
			if(treeViewDevices==null || treeViewDevices.GetNodeCount(true)==0)
			{
				return;
			}
			for (int x = 0; x<treeViewDevices.Nodes[0].Nodes.Count; x++)
			{
				for (int y=0; y<treeViewDevices.Nodes[0].Nodes[x].Nodes.Count; y++)
				{
					TreeNode t = treeViewDevices.Nodes[0].Nodes[x].Nodes[y];
					DeviceControl dc = t.Tag as DeviceControl;
					// A null table clears every designation and shows bare IDs. Keys must be boxed
					// uint values, because a Hashtable key of another numeric type never equals a
					// uint. For example, an entry 12 → A1 shows "12 (A1)", and an ID with no entry
					// shows "12 (Not Configured)".
					if (devices != null)
					{
						if (devices.ContainsKey(dc.DeviceID))
						{
							t.Text=String.Format("{0} ({1})",dc.DeviceID,devices[dc.DeviceID]);
							dc.Designation=devices[dc.DeviceID].ToString();
						}
						else
						{
							t.Text=Convert.ToString(dc.DeviceID)+" (Not Configured)";
							dc.Designation="Not Configured";
						}
					}
					else
					{
						t.Text=dc.DeviceID.ToString();
						dc.Designation="";
					}
				}
			}
		}

		/// <summary>
		/// Stores the device by ID, replacing any control already under that ID, after adding it to
		/// the tree and panel and connecting it.
		/// </summary>
		public void AddDevice(DeviceControl device)
		{
			UpdateControls(device);
			settings.Connection.ConnectDevice(device);
			// add to our private structure
			_devices[device.DeviceID]=device;
			device.BringToFront();
		}

		/// <summary>
		/// Selects the device's own leaf, stored in its Tag by UpdateControls, then lets the main
		/// form react.
		/// </summary>
		private void OnDeviceStatusChange(DeviceControl sender, EventArgs args)
		{
			treeViewDevices.SelectedNode=(TreeNode)sender.Tag;
			PyxiSimForm parentForm = PyxiSimForm.ActiveForm;
			parentForm.OnDeviceStatusChange();
		}

		public bool HasDevice(UInt32 deviceID)
		{
			return _devices.ContainsKey(deviceID);
		}

		/// <summary>
		/// Returns the device type narrowed to a byte, or 0 when the ID is not in this set.
		/// </summary>
		public byte GetMajorDeviceType(UInt32 deviceID)
		{
			byte returnValue=0;
			if (_devices.ContainsKey(deviceID))
			{
				returnValue=(byte)_devices[deviceID].DeviceType;
			}
			return returnValue;
		}

		/// <summary>
		/// With adjustLowSpeedID set, the ID goes through the Current set's AdjustLowSpeedID before
		/// lookup, so a masked ID is stripped to its lower 31 bits. Returns null when no device has
		/// the resulting ID.
		/// </summary>
		public DeviceControl GetDevice(UInt32 deviceID, bool adjustLowSpeedID=true)
		{
			DeviceControl returnValue = null;
			if (adjustLowSpeedID)
			{
				deviceID = Current.AdjustLowSpeedID(deviceID);
			}
			if(_devices.ContainsKey(deviceID))
			{
				returnValue = _devices[deviceID];
			}
			return returnValue;
		}

		/// <summary>
		/// For an ID carrying the mask, returns the lower 31 bits, so 0x80000005 gives 5. For an
		/// unmasked ID of a device in this set, returns that device's adjusted ID; otherwise the ID
		/// is returned unchanged.
		/// </summary>
		public uint AdjustLowSpeedID(uint deviceID)
		{
			uint returnValue = deviceID;
			// has mask, need to return lower 31 bits
			if((deviceID & LowSpeedIDMask)==LowSpeedIDMask)
			{
				returnValue = deviceID & ~LowSpeedIDMask;
			}
			else if (_devices.ContainsKey(deviceID))
			{
				returnValue = AdjustLowSpeedID((IPyxiSimDevice)_devices[deviceID]);
			}
			return returnValue;
		}

		/// <summary>
		/// Sets the mask on a low-speed-bus device's ID, so ID 5 becomes 0x80000005; other bus
		/// types keep their ID.
		/// </summary>
		public static uint AdjustLowSpeedID(IPyxiSimDevice device)
		{
			uint returnValue = device.DeviceID;
			if(device.BusType == DeviceBusType.LowSpeedBus)
			{
				returnValue = device.DeviceID | LowSpeedIDMask;
			}
			return returnValue;
		}
	}

	#region class TreeViewDevicesNodeComparer

	/// <summary>
	/// Orders nodes by text, except that two tagged nodes are ordered by device ID, so leaves 9 and
	/// 10 sort numerically rather than as text. Group nodes have no tag and sort by description.
	/// </summary>
	internal class TreeViewDevicesNodeComparer : IComparer
	{

		#region IComparer Members

		public int Compare(object x, object y)
		{
			TreeNode tn1 = x as TreeNode;
			TreeNode tn2 = y as TreeNode;
			int returnValue = tn1.Text.CompareTo(tn2.Text);
			if (tn1.Tag != null && tn2.Tag != null)
			{
				uint deviceID1 = (tn1.Tag as DeviceControl).DeviceID;
				uint deviceID2 = (tn2.Tag as DeviceControl).DeviceID;
				returnValue = deviceID1.CompareTo(deviceID2);
			}
			return returnValue;
		}
		#endregion
	}

	#endregion

}
