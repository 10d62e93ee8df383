#pragma warning disable 1591

namespace TordaNia
{
    using System;

    using BraraZo.Dispensing.DeviceManagement;
    using BraraZo.Dispensing.DeviceManagement.DeviceModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Forms;
    using System.Drawing;

    using PyxiSimLib;
    using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
    using System.Runtime.Serialization;
    using System.Collections.Generic;
    using System.Drawing.Text;


#region SystemBusDeviceInfo

    [Serializable()]
    public class SystemBusDeviceInfo
    {
        /// <summary>
        /// Every argument except formFactor is stored as given. Position is 0 when it is not
        /// passed.
        /// </summary>
        public SystemBusDeviceInfo(Guid key, SystemBusDeviceType deviceType, UInt40 deviceID, byte position = 0, DeviceFormFactor? formFactor = null)
        {
            Key = key;
            DeviceType = deviceType;
            DeviceID = deviceID;
            Position = position;
            // When formFactor is null, FormFactor keeps the default value of DeviceFormFactor.
            if (formFactor.HasValue)
            {
                FormFactor = formFactor.Value;
            }
        }

        /// <summary>
        /// Device key as defined in com.cubiest.schema.
        /// </summary>
        public Guid Key { get; private set; }

        /// <summary>
        /// SystemBus device type as defined by the protocol
        /// </summary>
        public SystemBusDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Unique identifier for the device on a system bus.
        /// </summary>
        public UInt40 DeviceID { get; private set; }

        /// <summary>
        /// Default position for the device.  Will be overridden by position information in the com.brarazo.config file.
        /// </summary>
        public byte Position { get; private set; }

        public DeviceFormFactor FormFactor
        {
            get;
            private set;
        }
    }

#endregion

#region DesktopToolbar
/// <summary>
/// Summary description for DesktopToolbar.
/// </summary>
public class DesktopToolbar : System.Windows.Forms.Form
{
		private System.Windows.Forms.ToolBar toolBarDesktop;
        private System.Windows.Forms.ToolBarButton toolBarButtonBTFG;
        private System.Windows.Forms.ToolBarButton toolBarButtonCloseAll;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolBarButton toolBarButtonOpenToNotify;
        private System.Windows.Forms.ToolBarButton toolBarButtonCloseOpenCubies;
        private System.Windows.Forms.ToolBarButton toolBarButtonOpenUnlockedDevices;
        private System.ComponentModel.IContainer components;
		/// <summary>
		/// Standard Win32 insert-after handles and SWP flags, in the form SetWindowPos takes as its
		/// hWndInsertAfter and uFlags arguments.
		/// </summary>
		const int HWND_TOP = 0;
		const int HWND_BOTTOM = 1;
		const int HWND_TOPMOST = -1;
		const int HWND_NOTOPMOST = -2;
		const uint SWP_NOSIZE = 1;
		const uint SWP_NOMOVE = 2;
		
		[System.Runtime.InteropServices.DllImport("user32.dll",EntryPoint="SetForegroundWindow")]
		public static extern bool SetForegroundWindow(IntPtr hWnd);

        // SetWindowPos Setup
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        private static extern bool SetWindowPos(int hWnd,          // window handle
                                                int hWndInsertAfter,  // placement-order handle
                                                int X,          // horizontal position
                                                int Y,          // vertical position
                                                int cx,         // width
                                                int cy,         // height
                                                uint uFlags);
	    

		/// <summary>
		/// InitializeComponent must run first because it creates imageList1. The images are then
		/// added in the order that matches the ImageIndex values 0 to 4 given to the five buttons.
		/// Each resource name is looked up relative to this type's namespace in its assembly.
		/// </summary>
		public DesktopToolbar()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            //Set images
            this.imageList1.Images.Add(new Icon(this.GetType(), "Pyxis.ico"));
            this.imageList1.Images.Add(new Bitmap(this.GetType(), "Device16.bmp"));
            this.imageList1.Images.Add(new Icon(this.GetType(), "ndrawer.ico"));
            this.imageList1.Images.Add(new Bitmap(this.GetType(), "cubieopen32.bmp"));
            this.imageList1.Images.Add(new Icon(this.GetType(), "unlocked.ico"));

            // Resize Height to just fit the toolbar.
		    Size s = ClientSize;
            // The toolbar is docked to the left, so the form's client height is set to the
            // toolbar's height. With the designer sizes that is 109 pixels, and the width stays
            // 23.
            s.Height = toolBarDesktop.Size.Height;
            ClientSize = s;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here. The base class disposes the form and
			// its controls.
			if(disposing && components != null)
			{
				components.Dispose();
			}
            base.Dispose(disposing);
		}
		

		/// <summary>
		/// This is a write-only property. Setting true gives the form focus and raises it before
		/// TopMost is set. Setting false sends it to the back before clearing TopMost.
		/// </summary>
		public bool AlwaysOnTop
		{
			set
			{
                if(value == true)
                {
                    this.Focus();
                    this.BringToFront();
                }
                else
                {
                    this.SendToBack();
                }

                TopMost = value; 
			}
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolBarDesktop = new System.Windows.Forms.ToolBar();
            this.toolBarButtonBTFG = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonCloseAll = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonOpenToNotify = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonCloseOpenCubies = new System.Windows.Forms.ToolBarButton();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolBarButtonOpenUnlockedDevices = new System.Windows.Forms.ToolBarButton();
            this.SuspendLayout();
            // 
            // toolBarDesktop
            // 
            this.toolBarDesktop.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.toolBarButtonBTFG,
            this.toolBarButtonCloseAll,
            this.toolBarButtonOpenToNotify,
            this.toolBarButtonCloseOpenCubies,
            this.toolBarButtonOpenUnlockedDevices});
            this.toolBarDesktop.ButtonSize = new System.Drawing.Size(23, 22);
            this.toolBarDesktop.Divider = false;
            this.toolBarDesktop.Dock = System.Windows.Forms.DockStyle.Left;
            this.toolBarDesktop.DropDownArrows = true;
            this.toolBarDesktop.ImageList = this.imageList1;
            this.toolBarDesktop.Location = new System.Drawing.Point(0, 0);
            this.toolBarDesktop.Name = "toolBarDesktop";
            this.toolBarDesktop.ShowToolTips = true;
            this.toolBarDesktop.Size = new System.Drawing.Size(23, 109);
            this.toolBarDesktop.TabIndex = 0;
            this.toolBarDesktop.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBarDesktop_ButtonClick);
            // 
            // toolBarButtonBTFG
            // 
            this.toolBarButtonBTFG.ImageIndex = 0;
            this.toolBarButtonBTFG.Name = "toolBarButtonBTFG";
            this.toolBarButtonBTFG.ToolTipText = "Bring Simulator to Foreground";
            // 
            // toolBarButtonCloseAll
            // 
            this.toolBarButtonCloseAll.ImageIndex = 1;
            this.toolBarButtonCloseAll.Name = "toolBarButtonCloseAll";
            this.toolBarButtonCloseAll.ToolTipText = "Close All Open Devices";
            // 
            // toolBarButtonOpenToNotify
            // 
            this.toolBarButtonOpenToNotify.ImageIndex = 2;
            this.toolBarButtonOpenToNotify.Name = "toolBarButtonOpenToNotify";
            this.toolBarButtonOpenToNotify.ToolTipText = "Open Device to Notify Position";
            // 
            // toolBarButtonCloseOpenCubies
            // 
            this.toolBarButtonCloseOpenCubies.ImageIndex = 3;
            this.toolBarButtonCloseOpenCubies.Name = "toolBarButtonCloseOpenCubies";
            this.toolBarButtonCloseOpenCubies.ToolTipText = "Close Open Cubies";
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // toolBarButtonOpenUnlockedDevices
            // 
            this.toolBarButtonOpenUnlockedDevices.ImageIndex = 4;
            this.toolBarButtonOpenUnlockedDevices.Name = "toolBarButtonOpenUnlockedDevices";
            this.toolBarButtonOpenUnlockedDevices.ToolTipText = "Open All Unlocked Devices";
            // 
            // DesktopToolbar
            // 
            this.ClientSize = new System.Drawing.Size(23, 109);
            this.Controls.Add(this.toolBarDesktop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DesktopToolbar";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Closing += new System.ComponentModel.CancelEventHandler(this.DesktopToolbar_Closing);
            this.Load += new System.EventHandler(this.DesktopToolbar_Load);
            this.LocationChanged += new System.EventHandler(this.DesktopToolbar_LocationChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		private void DesktopToolbar_Load(object sender, System.EventArgs e)
		{
			// The toolbar becomes topmost exactly when the alwaysOnTopWhileConnected option is
			// false, and stays below other windows when that option is true.
			AlwaysOnTop = !PyxiSimForm.Options.General.alwaysOnTopWhileConnected;
		}

		/// <summary>
		/// Dispatches on which button was pressed. The foreground button is handled before the
		/// device-set check because it only needs the simulator's main form.
		/// </summary>
		private void toolBarDesktop_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == toolBarButtonBTFG)
			{
				// A minimized form is restored to Normal first, because Activate alone would leave
				// it minimized.
				if (PyxiSimForm.ActiveForm.WindowState == System.Windows.Forms.FormWindowState.Minimized)
				{
					PyxiSimForm.ActiveForm.WindowState = System.Windows.Forms.FormWindowState.Normal;
				}
				PyxiSimForm.ActiveForm.Activate(); 
				return;
			}

			// With no current device set, every device button does nothing. Past this return,
			// DeviceSet.Current is known to be non-null.
			if (DeviceSet.Current == null)
			{
				return;
			}
			else if ((e.Button == toolBarButtonCloseAll) && (DeviceSet.Current != null))
			{
				DeviceSet.Current.CloseAll();
			}
			else if (e.Button == toolBarButtonOpenToNotify)
			{
                if (DeviceSet.Current.CurrentDevice != null)
                {
                    // Only a current device that implements ITargetable can open to its target.
                    // For any other device, or when no device is selected, the click has no
                    // effect.
                    var targetable = DeviceSet.Current.CurrentDevice as ITargetable;
                    if (targetable != null)
                    {
                        targetable.OpenToTarget();
                    }
                }
			}
			else if ((e.Button == toolBarButtonCloseOpenCubies) && (DeviceSet.Current != null))
			{
				DeviceSet.Current.CloseAllCubies();
			}
			else if ((e.Button == toolBarButtonOpenUnlockedDevices) && (DeviceSet.Current != null))
			{
				DeviceSet.Current.OpenUnlockedDevices();
			}
		}
	
		// Don't let the Toolbar actually go through nature's window cleansing process
		// normal Close mechanism.  Just Hide!
		private void DesktopToolbar_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling the close keeps this form instance alive so it can be shown again.
			// Without it the toolbar would be disposed on close.
			this.Hide();
			e.Cancel = true;
		}

        private void DesktopToolbar_LocationChanged(object sender, EventArgs e)
        {
            // Every move stores the new location in the options, so the last position is what
            // remains there.
            PyxiSimForm.Options.toolbarLocation = this.Location;
        }
	}
#endregion

#region Device
    /// <summary>
    /// Summary description for Device.
    /// </summary>
    [Serializable()]
    public class Device : IPyxiSimDevice, IDeviceCommandHandler, ISerializable
    {
        public const ushort LowSpeedDeviceTypeMask = 0x80;

        /// <summary>Device type codes of the devices that have no DeviceTypes entry.</summary>
        public enum DCH : ushort
        {
            RFIDCabinet = 0x21
        }

        #region ISerializable Members

        /// <summary>
        /// Writes the device settings into the serialization data.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These four names must match the keys the deserialization constructor reads.
            // ConnectorProperties is not written.
            info.AddValue("DeviceID", this.deviceID);
            info.AddValue("DeviceType", this.deviceType);
            info.AddValue("Description", this.description);
            info.AddValue("BusType", this.busType);
        }

        /// <summary>
        /// Deserialization constructor for use with the ISerializable interface.
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public Device(SerializationInfo info, StreamingContext context)
        {
            // GetValue throws a SerializationException if a key is absent, so DeviceID, DeviceType
            // and Description must all be present.
            this.DeviceID = (uint) info.GetValue("DeviceID", typeof(uint));
            this.DeviceType = (ushort) info.GetValue("DeviceType", typeof(ushort));
            this.Description = (string)info.GetValue("Description", typeof(string));
            try
            {
                // Data that has no BusType entry falls back to the older boolean "LowSpeed" entry.
                this.BusType = (DeviceBusType)info.GetValue("BusType", typeof(DeviceBusType));
            }
            catch (SerializationException)
            {
                // "LowSpeed" is left here for backward compatibility (same as SerializeImpl()) 
                if ((bool) info.GetValue("LowSpeed", typeof(Boolean)))
                {
                    // If LowSpeed is false, BusType keeps its default enum value. If LowSpeed is
                    // also absent, the exception from GetValue leaves this constructor.
                    this.BusType = DeviceBusType.LowSpeedBus;
                }
            }

            // At present, this value must appear at the end of the deserialization.
            // There's a dependency between the ConnectorProperties and the BusType that need to
            // be able to be enforced.
            this.ConnectorProperties = new ConnectorProperties(0, 0);
        }

    #endregion

        /// <summary> PYXIS PIV DeviceID</summary>
        private uint deviceID;

        /// <summary>Flag to tell us what device type we are</summary>
        private ushort deviceType;

        /// <summary>user description of what Pyxi we are</summary>
        private string description;

        /// <summary>Device Bus type - high-speed, low-speed, system-bus</summary>
        private DeviceBusType busType;


        /// <summary>
        /// This value is not serialized. Both constructors reset it to a ConnectorProperties built
        /// from (0, 0).
        /// </summary>
        public ConnectorProperties ConnectorProperties { get; set; }


        /// <summary>
        /// The parameters are stored as given. The bus type is written straight to its backing
        /// field, and the connector properties start at (0, 0).
        /// </summary>
        public Device(uint DeviceID, ushort DeviceType, string Description, 
            DeviceBusType busType)
        {
            this.DeviceID = DeviceID;
            this.DeviceType = DeviceType;
            this.Description = Description;
            this.busType = busType;
            this.ConnectorProperties = new ConnectorProperties(0, 0);
        }

        /// <summary> PYXIS PIV DeviceID</summary> 
        public uint DeviceID { get { return deviceID; } set { deviceID = value; } }


        /// <summary>Flag to tell us what device type we are</summary>
        public ushort DeviceType { get { return deviceType; } set { deviceType = value; } }

        /// <summary>user description of what Pyxi we are</summary>
        public string Description { get { return description; } set { description = value; } }


        /// <summary>Device Bus Type - high-speed, low-speed, system-bus</summary>
        public DeviceBusType BusType { get { return busType; } set { busType = value; } }


        /// <summary>
        /// One empty array is shared by every instance. It is what the base DispatchEntries
        /// returns.
        /// </summary>
        private static DeviceCommandDispatchEntry[] commandDispatchEntries = new DeviceCommandDispatchEntry[]{};

        /// <summary>
        /// Subclasses override this to supply their own command table. A plain Device reports no
        /// entries.
        /// </summary>
        public virtual DeviceCommandDispatchEntry[] DispatchEntries { get { return commandDispatchEntries; } }

    }

#endregion

    #region DispensingDeviceInfo

    [Serializable()]
    public class DispensingDeviceInfo
    {
        /// <summary>
        /// Name and Key together make up this object's identity for equality and hashing.
        /// </summary>
        public DispensingDeviceInfo(String name, Guid key)
        {
            Name = name;
            Key = key;
        }

        public String Name { get; private set; }
        public Guid Key { get; private set; }
        public override string ToString()
        {
            // Returns the name, so a list or combo box shows the device name.
            return Name;
        }
        public override bool Equals(object obj)
        {
            // If parameter is null return false.
            if (obj == null)
            {
                return false;
            }

            // The cast result is compared as object so the overloaded == below is not called,
            // which would recurse back into Equals.
            DispensingDeviceInfo d = obj as DispensingDeviceInfo;
            // If parameter cannot be cast to DispensingDeviceInfo return false.
            if ((object)d == null)
            {
                return false;
            }
            // Two instances are equal only when both Name, compared as a string, and Key match.
            return (Name == d.Name) && (Key == d.Key);
        }

        public override Int32 GetHashCode()
        {
            // This is built from the same two fields Equals compares, so equal instances hash
            // alike. Name must be non-null here.
            return Name.GetHashCode() ^ Key.GetHashCode();
        }

        public static Boolean operator == (DispensingDeviceInfo a, DispensingDeviceInfo b)
        {
            // This covers the same reference and also the case where both sides are null, which
            // counts as equal.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // Exactly one side is null at this point, which counts as not equal. The object casts
            // keep this check from calling == again.
            if (((object) a == null) || ((object) b == null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static Boolean operator != (DispensingDeviceInfo a, DispensingDeviceInfo b)
        {
            // This is the negation of ==, so the null rules are the same.
            return !(a == b);
        }
    }

    #endregion

    #region DeviceCommandMessageReceivedEventArgs

    /// <summary>
    /// Event data for when a device receives a command message.
    /// </summary>
    public class DeviceCommandMessageReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandMessage">Payload message received by the device.</param>
        public DeviceCommandMessageReceivedEventArgs(byte[] commandMessage)
        {
            // State is left null with this constructor.
            this.CommandMessage = commandMessage;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commandMessage">Payload message received by the device.</param>
        /// <param name="state"></param>
        public DeviceCommandMessageReceivedEventArgs(byte[] commandMessage, Object state)
        {
            this.CommandMessage = commandMessage;
            this.State = state; 
        }


        /// <summary>
        /// Copy of the command message that was sent.
        /// </summary>
        public byte[] CommandMessage { get; private set; }

        /// <summary>
        /// State passed.
        /// </summary>
        public Object State { get; private set; }

    }

    #endregion

    #region LegacyDeviceCommandDispatchEntry

    public struct LegacyDeviceCommandDispatchEntry
    {
        /// <summary>
        /// Both fields are readonly, so an entry cannot change after construction. The handler is
        /// held as a method name string, not as a delegate.
        /// </summary>
        public LegacyDeviceCommandDispatchEntry(LegacyFlashCommandCodes command, String method)
        {
            this.Command = command;
            this.HandlerMethod = method;
        }

        public readonly LegacyFlashCommandCodes Command;

        public readonly String HandlerMethod;
    }

    #endregion
}
