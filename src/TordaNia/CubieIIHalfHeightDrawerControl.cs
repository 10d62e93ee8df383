  /*
   * Simulates a drawer of pocket rows on a device bus, as a Windows Forms control that shows the
   * drawer's IDs and open state and holds a grid control modelling the pockets and the cubies in
   * them. Each public DCH method takes a raw command message, checks its drawer, row and pocket
   * against this drawer, calls into the grid, and answers through Connector. Longer actions first
   * reply CommandInProgress and later report completion as an exception message. Grid events flow
   * the other way and are forwarded as exception messages. ParentDeviceType must be set before
   * CommonInit, because it fixes NumRows and sizes the row ID array that grid setup, serialization
   * and serial-number bookkeeping all share.
   */
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.Serialization;
  using System.Threading.Tasks;
  using System.Windows.Forms;
  using BraraZo.Dispensing.DeviceManagement;
  using BraraZo.Dispensing.DeviceManagement.DeviceCommunication;
  using BraraZo.Dispensing.DeviceManagement.DeviceMessages.CubieII;
  using PyxiSimLib;


  namespace TordaNia
  {
     /// <summary>
     /// Summary description for CubieIIHalfHeightDrawerControl.
     /// </summary>
     [Serializable]
    public class CubieIIHalfHeightDrawerControl : UserControl, ISerializable, IDeserializationCallback, ITargetable
    {
      protected MenuItem menuItemFailures;
      private TextBox textBoxDeviceID;
      private Label labelDeviceID;
      private Label labelDescription;
      protected MenuItem menuItemForceOpen;
      private MenuItem menuItem1;
      protected MenuItem menuItemProperties;
      private Label labelDesignation;
      private Button buttonFailures;
      private ToolTip toolTipFailures;
      protected ContextMenu contextMenu;
      protected Button buttonOpenClosed;
      private ToolTip toolTipOpenClosed;
      private TrackBar trackBarOpen;
      private MoabGridControl moabGridControl;
      private System.ComponentModel.IContainer components;

      /// <summary>
      /// Backing field for Description; the setter also copies it into labelDescription.
      /// </summary>
      private string description;
      private string designation;
      /// <summary>
      /// Drawer controller serial number; it is allocated with SerialNumberManager when created or
      /// loaded and freed in Dispose.
      /// </summary>
      private UInt40 deviceID;
      /// <summary>
      /// Fixed 256-byte memory image that the Properties menu shows and that is saved and restored
      /// under the "Memory" key.
      /// </summary>
      private readonly byte[] memory = new byte[256];
      /// <summary>
      /// Failure settings edited through FailuresForm; their Changed event drives the failure
      /// button's visibility, and ShouldFail is checked on pop and close.
      /// </summary>
      protected DeviceFailureConditions failureConditions = new DeviceFailureConditions();
      /// <summary>
      /// Raw device type; compared as DeviceTypes through DeviceTypeAsEnum to choose the row count
      /// and the grid's open range.
      /// </summary>
      private ushort _parentDeviceType;
      /// <summary>
      /// Every reply and exception goes out through this connector; it starts as a DummyConnector
      /// until a caller assigns another.
      /// </summary>
      private IDeviceConnector _connector = new DummyConnector();

      public uint ParentDeviceID { get; set; }
      public byte _drawerNumber;
      /// <summary>
      /// One serial number per row board, indexed from zero, so row 1 is element 0; its length
      /// always equals NumRows because the ParentDeviceType setter rebuilds it.
      /// </summary>
      private UInt40[] _rowDeviceIDs;

      /// <summary>
      /// Derived in the ParentDeviceType setter: 3 for the quarter-height 8-drawer type, 5 for
      /// every other type.
      /// </summary>
      private byte NumRows;
      /// <summary>
      /// Pockets per row, used both for range checks and in the position formula pocket + (row - 1)
      /// * 6.
      /// </summary>
      private const byte NumPocketsPerRow = 6;

      /// <summary>
      /// Chunk size for file-read uploads: a 250-byte file goes out as 110, 110 and 30 bytes.
      /// </summary>
      private readonly ushort MaxReadFileSegmentByteCount = 110;
      /// <summary>
      /// Chunk size for memory-read uploads: 300 bytes go out as 120, 120 and 60 bytes.
      /// </summary>
      private readonly ushort MaxSegmentByteCount = 120;

      /// <summary>
      /// Mirrors the Open/Closed button state set by SetOpen; DCHPopDevice, CloseAll, ForceOpen and
      /// the button click all branch on it.
      /// </summary>
      protected bool open;

      [System.ComponentModel.Browsable(false)]
      public IDeviceConnector Connector
      {
         get { return _connector; }
         set { _connector = value; }
      }

      // Deserialization constructor.
      public CubieIIHalfHeightDrawerControl(SerializationInfo info, StreamingContext context)
      {
         // The type is read first so that NumRows and the row ID array are sized before CommonInit
         // configures the grid and before the row keys below are read. At this point the grid does
         // not exist yet, so the setter skips its Configure call.
         ParentDeviceType = (ushort)info.GetValue("ParentDeviceType", typeof(ushort));

         CommonInit();

         // Setting DrawerNumber also overwrites Description with "Drawer N"; the saved Description
         // read next then replaces it.
         this.DrawerNumber = (byte)info.GetValue("DrawerNumber", typeof(byte));
         this.DeviceID = (UInt40)(ulong)info.GetValue("DeviceID", typeof(ulong));
         // The loaded ID is registered as in use so that later automatic numbering will not hand
         // it out again.
         SerialNumberManager.AllocateSerialNumber(DeviceID);
         this.Description = (string)info.GetValue("Description", typeof(string));

         // Replaces the 256-byte array created by the field initializer with the saved one; a
         // readonly field may still be assigned inside a constructor.
         this.memory = (byte[])info.GetValue("Memory", typeof(byte[]));
         this.failureConditions = (DeviceFailureConditions)info.GetValue("Failures", typeof(DeviceFailureConditions));
         // The handler is attached to the loaded failure object, because the one created by the
         // field initializer has just been replaced.
         failureConditions.Changed += new FailureConditionsChangedHandler(FailureConditionsChanged);
         // Called once by hand so the failure button matches the loaded failure type without
         // waiting for a change.
         FailureConditionsChanged(null);

         // The grid restores its own entries from the same SerializationInfo, after CommonInit has
         // created and configured it.
         moabGridControl.LoadState(info);

         // The number of "rowNDeviceID" keys read follows NumRows from the loaded type, so it
         // matches what GetObjectData wrote for a drawer of the same type.
         if (_rowDeviceIDs != null)
         {
            for (int i = 0; i < _rowDeviceIDs.Length; i++)
            {
               string name = string.Format("row{0}DeviceID", i + 1);
               _rowDeviceIDs[i] = (UInt40)(ulong) info.GetValue(name, typeof (ulong));
               SerialNumberManager.AllocateSerialNumber(_rowDeviceIDs[i]);
            }
         }
      }

      // Serialize this module.
      public void GetObjectData(SerializationInfo info, StreamingContext context)
      {
         info.AddValue("DrawerNumber", this.DrawerNumber);
         // UInt40 is stored as ulong and converted back to UInt40 when loaded.
         info.AddValue("DeviceID", (ulong)deviceID);
         info.AddValue("ParentDeviceType", _parentDeviceType);

         info.AddValue("Description", this.description);
         info.AddValue("Memory", this.memory);
         info.AddValue("Failures", this.failureConditions);

         moabGridControl.SaveState(info);

         // Save off the rows
         if (_rowDeviceIDs != null)
         {
            // Keys are numbered from 1, so a 5-row drawer writes row1DeviceID to row5DeviceID.
            for (int i = 0; i < _rowDeviceIDs.Length; i++)
            {
               string name = string.Format("row{0}DeviceID", i + 1);
               info.AddValue(name, (ulong)_rowDeviceIDs[i]);
            }
         }
      }

      // Construct a default module.
      public CubieIIHalfHeightDrawerControl()
      {
         // The default type gives 5 rows and an open range of 96.
         ParentDeviceType = (ushort) DeviceTypes.CubieIIHalfHeight15Drawer;
         CommonInit();
         // Only this constructor attaches the handler to the field-initialized failure object; the
         // deserialization constructor attaches it to the loaded one.
         failureConditions.Changed += new FailureConditionsChangedHandler(FailureConditionsChanged);

         // DeviceID is still its default value here, so it acts as the starting point of the
         // search, up to UInt32.MaxValue.
         DeviceID = SerialNumberManager.GetNextAvailableSerialNumber(DeviceID, UInt32.MaxValue, true);
         for (int i = 0; i < NumRows; i++)
         {
            // Each row board asks the manager for a number, starting from the drawer's new ID.
            _rowDeviceIDs[i] = SerialNumberManager.GetNextAvailableSerialNumber(DeviceID, UInt32.MaxValue, true);
         }
      }

      // Common initialization for the above.
      private void CommonInit()
      {
         // Resets the connector to a fresh DummyConnector, so any connector must be assigned after
         // construction.
         Connector = new DummyConnector();
         InitializeComponent();

         // A new menu holding "Populate Drawer" has the designer's items merged in and then
         // replaces the field, so OnMouseUp shows the combined menu.
         var popDrawerMenu = new MenuItem("Populate Drawer", PopulateDrawer_Clicked);
         var newContextMenu = new ContextMenu(new[] {popDrawerMenu});
         newContextMenu.MergeMenu(contextMenu);
         contextMenu = newContextMenu;
         
         // The same merge is repeated, so "Edit Serial Numbers" ends up ahead of "Populate Drawer"
         // in the final menu.
         var editNumbersMenu = new MenuItem("Edit Serial Numbers", EditSerialNumbers_Clicked);
         var newContextMenu2 = new ContextMenu(new[] {editNumbersMenu});
         newContextMenu2.MergeMenu(contextMenu);
         contextMenu = newContextMenu2;


         // Configures the grid for NumRows by 6 pockets. The quarter-height 8-drawer type gets an
         // open-position range of 62, and every other type gets 96.
         moabGridControl.Configure(NumRows, NumPocketsPerRow, PocketType.DaVinci, new[] { new byte[] { 1, 2, 3 } }, new byte[] { 1 }, trackBarOpen, (byte)(DeviceTypeAsEnum == DeviceTypes.CubieIIQuarterHeight8Drawer ? 62 : 96));

         // These handlers turn grid changes into exception messages on the connector. Closed also
         // updates the button state.
         moabGridControl.Closed += OnClosed;
         moabGridControl.CubieInserted += OnCubieInserted;
         moabGridControl.CubieRemoved += OnCubieRemoved;
         moabGridControl.CubieOpened += OnCubieOpened;
         moabGridControl.CubieClosed += OnCubieClosed;
         moabGridControl.AtTarget += OnAtTarget;
      }

      DeviceTypes DeviceTypeAsEnum
      {
         get { return (DeviceTypes)ParentDeviceType; }
      }

      /// <summary>
      /// The dialog edits a CubieIISerialNumbers copy. Only on OK are the old numbers freed and the
      /// new ones allocated: the drawer first, then each row. A module-controller change goes
      /// through DeviceSet using the parent control, so the parent must be a DeviceControl.
      /// </summary>
      private void EditSerialNumbers_Clicked(object sender, EventArgs args)
      {
         var serialNumbers = new CubieIISerialNumbers() { ModuleController = this.ParentDeviceID, DrawerController = DeviceID };
         // The row board array is sized to NumRows, so the copy takes every current row ID.
         serialNumbers.RowBoards = new UInt40[NumRows];
         Array.Copy(_rowDeviceIDs, serialNumbers.RowBoards, serialNumbers.RowBoards.Length);
         var dialog = new EditCubieIISerialNumbers(serialNumbers);
         if (dialog.ShowDialog(this) == DialogResult.OK)
         {
            SerialNumberManager.FreeSerialNumber(DeviceID);
            DeviceID = serialNumbers.DrawerController;
            SerialNumberManager.AllocateSerialNumber(DeviceID);
            for (int i = 0; i < _rowDeviceIDs.Length; i++)
            {
               SerialNumberManager.FreeSerialNumber(_rowDeviceIDs[i]);
               _rowDeviceIDs[i] = serialNumbers.RowBoards[i];
               SerialNumberManager.AllocateSerialNumber(_rowDeviceIDs[i]);
            }

            // Only a changed module number is sent to DeviceSet; the drawer and row numbers are
            // already stored on this control.
            if (serialNumbers.ModuleController != ParentDeviceID)
               DeviceSet.Current.ChangeDeviceID((DeviceControl)this.Parent, serialNumbers.ModuleController);

            OnSerialNumbersChanged(serialNumbers);
         }
        dialog.Dispose();
      }

      public event EventHandler<SerialNumbersChangedEventArgs> SerialNumbersChanged;
      /// <summary>
      /// Raised only after the dialog returns OK and the new numbers are stored.
      /// </summary>
      private void OnSerialNumbersChanged(CubieIISerialNumbers serialNumbers)
      {
         if (SerialNumbersChanged != null)
            SerialNumbersChanged(this, new SerialNumbersChangedEventArgs(serialNumbers));
      }

      /// <summary>
      /// The failure button appears for any failure type other than None; clicking it sets the type
      /// back to None, which hides it again through this handler.
      /// </summary>
      public void FailureConditionsChanged(FailureConditions sender)
      {
         buttonFailures.Visible = failureConditions.FailureType != DeviceFailureType.None;
      }

      public MoabGridControl MoabGridControl { get { return moabGridControl; } }

      [System.ComponentModel.Browsable(false)]
      public UInt40[] RowDeviceIDs { get { return _rowDeviceIDs; } }

      public byte DrawerNumber
      {
         get { return _drawerNumber; }
         set
         {
            // The description label follows the number, so drawer 3 shows "Drawer 3".
            _drawerNumber = value;
            this.Description = "Drawer " + _drawerNumber;
         }
      }

      public string Designation
      {
         get { return designation; }
         set
         {
            designation = value;
            labelDesignation.Text = designation;
         }
      }

      [System.ComponentModel.Browsable(false)]
      public UInt40 DeviceID
      {
         get { return deviceID; }
         set
         {
            deviceID = value;
            // The guard allows the ID to be set before InitializeComponent has created the text
            // box.
            if (textBoxDeviceID != null)
               textBoxDeviceID.Text = Convert.ToString((ulong)deviceID);
         }
      }

      [System.ComponentModel.Browsable(false)]
      public ushort ParentDeviceType
      {
         get { return _parentDeviceType; }
         set
         {
            // Changing the type can change NumRows; the row ID array is rebuilt and keeps a prefix
            // of the old IDs. For example, going from 5 rows to 3 keeps rows 1 to 3, and going
            // from 3 to 5 leaves rows 4 and 5 at their default value.
            _parentDeviceType = value;

            NumRows = (byte)(DeviceTypeAsEnum == DeviceTypes.CubieIIQuarterHeight8Drawer ? 3 : 5);

            var originalIDs = _rowDeviceIDs;
            _rowDeviceIDs = new UInt40[NumRows];
            if (originalIDs != null)
               Array.Copy(originalIDs, _rowDeviceIDs, Math.Min(originalIDs.Length, _rowDeviceIDs.Length));

            // Reconfigures the grid only once it exists; during the constructors, CommonInit
            // performs this configuration instead.
            if (moabGridControl != null)
               moabGridControl.Configure(NumRows, NumPocketsPerRow, PocketType.DaVinci,  new[] { new byte[] { 1, 2, 3 } }, new byte[] { 1 }, trackBarOpen, (byte)(DeviceTypeAsEnum == DeviceTypes.CubieIIQuarterHeight8Drawer ? 62 : 96));
         }
      }

      public string Description
      {
         get { return description; }
         set
         {
            description = value;
            if (labelDescription != null)
               labelDescription.Text = description;
         }
      }

      /// <summary>
      /// Called after the whole object graph is deserialized, so the grid can fix up cells whose
      /// referenced objects were not ready during LoadState.
      /// </summary>
      public void OnDeserialization(object sender)
      {
         moabGridControl.FixupCells();
      }

      public event EventHandler StatusChange;
      protected void OnStatusChange()
      {
         if (StatusChange != null)
            StatusChange(this, EventArgs.Empty);
      }

      /// <summary>
      /// Marks the drawer open and raises StatusChange. Callers such as DCHPopDevice open the grid
      /// themselves afterwards.
      /// </summary>
      protected void PopDevice()
      {
         SetOpen(true);
         OnStatusChange();
      }

      /// <summary>
      /// The button is enabled only while open, so a user can click it only to close the drawer;
      /// the colour and tooltip follow the same flag.
      /// </summary>
      protected void SetOpen(bool open)
      {
         buttonOpenClosed.Text = open ? "Open" : "Closed";
         buttonOpenClosed.Enabled = open;
         buttonOpenClosed.ForeColor = open ? Color.Green : Color.Red;
         this.open = open;
         toolTipOpenClosed.SetToolTip(this.buttonOpenClosed, open ? "Click to Close" : "Device is Closed");
      }

      public void SetDrawerDeviceID(UInt40 deviceID)
      {
         DeviceID = deviceID;
      }

      /// <summary>
      /// The position is 1-based: position 1 writes element 0. A position outside 1 to NumRows
      /// throws IndexOutOfRangeException.
      /// </summary>
      public void SetRowDeviceID(int position, UInt40 deviceID)
      {
         _rowDeviceIDs[position - 1] = deviceID;
      }

      private void PopulateDrawer_Clicked(object sender, EventArgs args)
      {
         moabGridControl.PopulateGrid();
      }

      /// <summary>
      /// Serial numbers are released on both the disposing and the finalizer paths, before the
      /// child components are disposed.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         SerialNumberManager.FreeSerialNumber(DeviceID);
         if (_rowDeviceIDs != null)
         {
            for (int i = 0; i < _rowDeviceIDs.Length; i++)
            {
               SerialNumberManager.FreeSerialNumber(_rowDeviceIDs[i]);
            }
         }

         if (disposing && (components != null))
         {
            components.Dispose();
         }
         base.Dispose(disposing);
      }

      protected override void OnMouseUp(MouseEventArgs e)
      {
         // Shows the merged menu built in CommonInit at the click point, in this control's
         // coordinates.
         if (e.Button == MouseButtons.Right)
         {
            contextMenu.Show(this, new Point(e.X, e.Y));
         }
      }

      private void menuItemProperties_Click(object sender, EventArgs e)
      {
         var propDisplay = new MemoryProperties(memory);
         propDisplay.Show();
      }

      /// <summary>
      /// Hides and disables Properties every time the menu opens.
      /// </summary>
      private void contextMenu_Popup(object sender, EventArgs e)
      {
         menuItemProperties.Enabled = menuItemProperties.Visible = false;
      }

      private void menuItemFailures_Click(object sender, EventArgs e)
      {
         new FailuresForm(this.failureConditions).ShowDialog();
      }

      /// <summary>
      /// Setting None fires Changed, which hides this button through FailureConditionsChanged.
      /// </summary>
      private void buttonFailures_Click(object sender, EventArgs e)
      {
         // Clicking on this failed button turns it off.
         failureConditions.FailureType = DeviceFailureType.None;
      }

      /// <summary>
      /// Closing goes through the grid, whose Closed event calls OnClosed to update the button and
      /// notify the connector.
      /// </summary>
      private void buttonOpenClosed_Click(object sender, EventArgs e)
      {
         // Ignore if closed.
         if (open)
         {
            OnDeviceClosed();
         }
      }

      private void menuItemForceOpen_Click(object sender, EventArgs e)
      {
         ForceOpen();
      }

      /// <summary>
      /// Builds the child controls and the original context menu. The grid's designer defaults of 5
      /// rows and an open range of 96 are replaced by the Configure call in CommonInit.
      /// </summary>
      private void InitializeComponent()
      {
         this.components = new System.ComponentModel.Container();
         ComponentResourceManager resources = new ComponentResourceManager(typeof(CubieIIHalfHeightDrawerControl));
         this.labelDeviceID = new Label();
         this.textBoxDeviceID = new TextBox();
         this.labelDescription = new Label();
         this.contextMenu = new ContextMenu();
         this.menuItemForceOpen = new MenuItem();
         this.menuItem1 = new MenuItem();
         this.menuItemProperties = new MenuItem();
         this.menuItemFailures = new MenuItem();
         this.labelDesignation = new Label();
         this.buttonFailures = new Button();
         this.toolTipFailures = new ToolTip(this.components);
         this.trackBarOpen = new TrackBar();
         this.buttonOpenClosed = new Button();
         this.toolTipOpenClosed = new ToolTip(this.components);
         this.moabGridControl = new MoabGridControl();
         ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).BeginInit();
         this.SuspendLayout();
         // 
         // labelDeviceID
         // 
         this.labelDeviceID.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelDeviceID.Location = new System.Drawing.Point(8, 40);
         this.labelDeviceID.Name = "labelDeviceID";
         this.labelDeviceID.Size = new System.Drawing.Size(73, 24);
         this.labelDeviceID.TabIndex = 0;
         this.labelDeviceID.Text = "Device ID:";
         this.labelDeviceID.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
         // 
         // textBoxDeviceID
         // 
         this.textBoxDeviceID.Cursor = System.Windows.Forms.Cursors.No;
         this.textBoxDeviceID.Location = new System.Drawing.Point(87, 42);
         this.textBoxDeviceID.Name = "textBoxDeviceID";
         this.textBoxDeviceID.ReadOnly = true;
         this.textBoxDeviceID.Size = new System.Drawing.Size(88, 22);
         this.textBoxDeviceID.TabIndex = 1;
         this.textBoxDeviceID.TabStop = false;
         this.textBoxDeviceID.Text = "0";
         // 
         // labelDescription
         // 
         this.labelDescription.Font = new System.Drawing.Font("Arial Black", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelDescription.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(128)))), ((int)(((byte)(64)))), ((int)(((byte)(64)))));
         this.labelDescription.Location = new System.Drawing.Point(8, 8);
         this.labelDescription.Name = "labelDescription";
         this.labelDescription.Size = new System.Drawing.Size(376, 24);
         this.labelDescription.TabIndex = 2;
         this.labelDescription.Text = "PyxiBus Device";
         // 
         // contextMenu
         // 
         this.contextMenu.MenuItems.AddRange(new MenuItem[] {
            this.menuItemForceOpen,
            this.menuItem1,
            this.menuItemProperties,
            this.menuItemFailures});
         this.contextMenu.Popup += new System.EventHandler(this.contextMenu_Popup);
         // 
         // menuItemForceOpen
         // 
         this.menuItemForceOpen.Index = 0;
         this.menuItemForceOpen.Text = "Force Open";
         this.menuItemForceOpen.Click += new System.EventHandler(this.menuItemForceOpen_Click);
         // 
         // menuItem1
         // 
         this.menuItem1.Index = 1;
         this.menuItem1.Text = "-";
         // 
         // menuItemProperties
         // 
         this.menuItemProperties.Index = 2;
         this.menuItemProperties.Text = "Properties";
         this.menuItemProperties.Click += new System.EventHandler(this.menuItemProperties_Click);
         // 
         // menuItemFailures
         // 
         this.menuItemFailures.Index = 3;
         this.menuItemFailures.Text = "Failures";
         this.menuItemFailures.Click += new System.EventHandler(this.menuItemFailures_Click);
         // 
         // labelDesignation
         // 
         this.labelDesignation.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.labelDesignation.Location = new System.Drawing.Point(181, 41);
         this.labelDesignation.Name = "labelDesignation";
         this.labelDesignation.Size = new System.Drawing.Size(160, 23);
         this.labelDesignation.TabIndex = 3;
         // 
         // buttonFailures
         // 
         this.buttonFailures.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
         this.buttonFailures.Image = ((System.Drawing.Image)(resources.GetObject("buttonFailures.Image")));
         this.buttonFailures.Location = new System.Drawing.Point(392, 8);
         this.buttonFailures.Name = "buttonFailures";
         this.buttonFailures.Size = new System.Drawing.Size(25, 25);
         this.buttonFailures.TabIndex = 4;
         this.toolTipFailures.SetToolTip(this.buttonFailures, "This device is failed, Click to clear");
         this.buttonFailures.Visible = false;
         this.buttonFailures.Click += new System.EventHandler(this.buttonFailures_Click);
         // 
         // toolTipFailures
         // 
         this.toolTipFailures.AutomaticDelay = 250;
         // 
         // trackBarOpen
         // 
         this.trackBarOpen.AutoSize = false;
         this.trackBarOpen.Location = new System.Drawing.Point(292, 113);
         this.trackBarOpen.Name = "trackBarOpen";
         this.trackBarOpen.Orientation = System.Windows.Forms.Orientation.Vertical;
         this.trackBarOpen.RightToLeft = System.Windows.Forms.RightToLeft.No;
         this.trackBarOpen.Size = new System.Drawing.Size(32, 352);
         this.trackBarOpen.TabIndex = 9;
         this.trackBarOpen.TickFrequency = 0;
         this.trackBarOpen.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
         // 
         // buttonOpenClosed
         // 
         this.buttonOpenClosed.BackColor = System.Drawing.SystemColors.ControlLightLight;
         this.buttonOpenClosed.Enabled = false;
         this.buttonOpenClosed.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
         this.buttonOpenClosed.ForeColor = System.Drawing.Color.Red;
         this.buttonOpenClosed.Location = new System.Drawing.Point(8, 80);
         this.buttonOpenClosed.Name = "buttonOpenClosed";
         this.buttonOpenClosed.Size = new System.Drawing.Size(75, 23);
         this.buttonOpenClosed.TabIndex = 7;
         this.buttonOpenClosed.Text = "Closed";
         this.buttonOpenClosed.UseVisualStyleBackColor = false;
         this.buttonOpenClosed.Click += new System.EventHandler(this.buttonOpenClosed_Click);
         // 
         // toolTipOpenClosed
         // 
         this.toolTipOpenClosed.AutomaticDelay = 250;
         this.toolTipOpenClosed.AutoPopDelay = 5000;
         this.toolTipOpenClosed.InitialDelay = 250;
         this.toolTipOpenClosed.ReshowDelay = 50;
         // 
         // moabGridControl
         // 
         this.moabGridControl.AllowDrop = true;
         this.moabGridControl.BackColor = System.Drawing.Color.Linen;
         this.moabGridControl.Columns = 6;
         this.moabGridControl.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.moabGridControl.Location = new System.Drawing.Point(8, 121);
         this.moabGridControl.Name = "moabGridControl";
         this.moabGridControl.OpenPositionRange = 96;
         this.moabGridControl.PocketType = PocketType.DaVinci;
         this.moabGridControl.Rows = 5;
         this.moabGridControl.Size = new System.Drawing.Size(231, 341);
         this.moabGridControl.TabIndex = 8;
         // 
         // CubieIIHalfHeightDrawerControl
         // 
         this.BackColor = System.Drawing.SystemColors.Control;
         this.Controls.Add(this.trackBarOpen);
         this.Controls.Add(this.moabGridControl);
         this.Controls.Add(this.buttonOpenClosed);
         this.Controls.Add(this.buttonFailures);
         this.Controls.Add(this.labelDesignation);
         this.Controls.Add(this.labelDescription);
         this.Controls.Add(this.textBoxDeviceID);
         this.Controls.Add(this.labelDeviceID);
         this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this.Name = "CubieIIHalfHeightDrawerControl";
         this.Size = new System.Drawing.Size(427, 499);
         ((System.ComponentModel.ISupportInitialize)(this.trackBarOpen)).EndInit();
         this.ResumeLayout(false);
         this.PerformLayout();
      }

      /************************** Automation Methods ***********************/

      public void AddCubie(Cubie cubie, int position1)
      {
         // position1 is a 1-based pocket index across the whole grid, in the same form as the DCH
         // position formula.
         moabGridControl.AddCubie(cubie, position1);
      }

      public void CloseAll()
      {
         // PerformClick goes through the button, which is enabled only while open, so a closed
         // drawer is left as is.
         if (open)
         {
            buttonOpenClosed.PerformClick();
         }
      }

      public void CloseAllCubies()
      {
         moabGridControl.CloseAllCubies();
      }

      public void OpenToTarget()
      {
         // Opens the grid up to its NotifyPosition, which DCHSetDrawerTarget sets.
         moabGridControl.OpenToNotifyPosition();
      }

      public bool CanPaste()
      {
         // Passing true asks the grid only whether a paste is possible; OnPaste passes false to
         // perform it.
         return moabGridControl.OnPaste(true);
      }

      public void OnPaste()
      {
         moabGridControl.OnPaste(false);
      }

      public bool CanScan()
      {
         return moabGridControl.OnScan(true);
      }

      public void OnScan()
      {
         moabGridControl.OnScan(false);
      }

      /// <summary>
      /// An incoming success code becomes DrawerOpen when the grid is already open; otherwise the
      /// grid is opened. A failure code leaves the grid alone. The reply, with grid status and open
      /// position, is sent only when forCommand is true.
      /// </summary>
      public void SendPopCommandResponse(bool forCommand, ErrorCode ec)
      {
         if (ec == 0)
         {
            if (moabGridControl.IsOpen)
            {
               ec = ErrorCode.DrawerOpen;
            }
            else
            {
               moabGridControl.Open();
            }
         }
         if (forCommand)
         {
            Connector.SendCommandReply(ec, moabGridControl.Status, moabGridControl.ComputeOpenPosition());
         }
      }

      /// <summary>
      /// Does nothing if already open; otherwise it opens the button state and the grid, then
      /// reports DeviceOpened with the drawer number.
      /// </summary>
      protected void ForceOpen()
      {
         if (!open)
         {
            SetOpen(true);
            moabGridControl.Open();

            // Send the event
            Connector.SendException(ParentDeviceID, ExceptionType.DeviceOpened, DrawerNumber);

            OnStatusChange();
         }
      }

      /************************** Simulated Device Commands ***********************/

      public void DCHFileSystemRead(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length < 6)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         byte file = commandMessage[5];
         // Row and pocket are 1-based. For example, row 2 and pocket 3 give position 3 + 6 = 9
         // below.
         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow))
            ec = ErrorCode.IllegalValue;

         int position = pocket + (row - 1)*NumPocketsPerRow;
         byte[] data = null;
         // The grid is consulted only if validation passed, so an invalid address never reaches
         // ReadFile.
         if (ec == 0)
            ec = moabGridControl.ReadFile(position, file, out data);

         Connector.SendCommandReply(ec, (ec == ErrorCode.Success) ? new object[]{(ushort)data.Length} : null);

         if (ec == ErrorCode.Success)
         {
            // The upload runs on a worker task after the reply has been sent, so the caller
            // receives the length before any data. With 250 bytes the chunks are 110 at offset 0,
            // 110 at offset 110, and 30 at offset 220, which is flagged as the last segment.
            Task.Factory.StartNew(() =>
                                  {
                                     // Break it up into chunks just like the DCH-501 would
                                     ushort count = 0;
                                     ushort offset = 0;
                                     int left = data.Length;
                                     while(left > 0)
                                     {
                                        count = (ushort) Math.Min(left, MaxReadFileSegmentByteCount);
                                        var msg = new byte[count];
                                        Array.Copy(data, offset, msg, 0, count);
                                        bool lastSegment = (left - count) == 0;

                                        var returnMessage = new ReadFileUploadEventMessageArgs(drawer, row, pocket, DeviceReplyCode.Ok, file, lastSegment, offset, msg);
                                        Connector.SendException(ParentDeviceID, ExceptionType.ReadFileDataUpload, returnMessage.GetBytes());

                                        offset += count;
                                        left -= count;
                                     }
                                  });
         }
      }

      /// <summary>
      /// Layout: bytes 2 to 5 as for a read, file size at 6 to 7, write offset at 8 to 9
      /// (BitConverter, host byte order), byte count at 10, and data from 11. The whole write is
      /// answered with one reply.
      /// </summary>
      public void DCHFileSystemWrite(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length < 11)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         byte file = commandMessage[5];
         UInt16 fileSize = BitConverter.ToUInt16(commandMessage, 6);
         UInt16 offset = BitConverter.ToUInt16(commandMessage, 8);

         byte byteCount = commandMessage[10];
         // The payload must be at least byteCount long; extra trailing bytes are ignored. A short
         // payload is rejected before any address check.
         if (commandMessage.Length - 11 < byteCount)
         {
            Connector.SendCommandReply(ErrorCode.IllegalValue);
            return;
         }

         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow))
            ec = ErrorCode.IllegalValue;

         int position = pocket + (row - 1)*NumPocketsPerRow;
         var data = new byte[byteCount];
         // The data is copied even when the address is invalid, but WriteFile is reached only if
         // ec is still success.
         Array.Copy(commandMessage, 11, data, 0, byteCount);

         if (ec == 0)
            ec = moabGridControl.WriteFile(position, file, offset, fileSize, data);

         Connector.SendCommandReply(ec);
      }

      /// <summary>
      /// Same 6-byte header as a read; the grid deletes the file at the computed position and the
      /// result code is the whole reply.
      /// </summary>
      public void DCHFileSystemDelete(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length < 6)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         byte file = commandMessage[5];
         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow))
            ec = ErrorCode.IllegalValue;

         int position = pocket + (row - 1)*NumPocketsPerRow;

         if (ec == 0)
            ec = moabGridControl.DeleteFile(position, file);

         Connector.SendCommandReply(ec);
      }

      /// <summary>
      /// Needs only 5 bytes because a format targets the whole pocket, not a file. On success the
      /// reply also carries the number of files the grid reports as formatted.
      /// </summary>
      public void DCHFileSystemFormat(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length < 5)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow))
            ec = ErrorCode.IllegalValue;

         int position = pocket + (row - 1)*NumPocketsPerRow;

         if (ec == 0)
         {
            ushort filesFormatted;
            ec = moabGridControl.Format(position, out filesFormatted);
            Connector.SendCommandReply(ec, filesFormatted);
         }
         else
         {
            Connector.SendCommandReply(ec);
         }
      }

      /// <summary>
      /// Acknowledges at once without changing any simulated state.
      /// </summary>
      public void DCHDeviceReset(byte[] commandMessage)
      {
         Connector.SendCommandReply(ErrorCode.Success);
      }

      /// <summary>
      /// On success the reply carries the serialized file information from the grid; on failure
      /// only the code is sent.
      /// </summary>
      public void DCHFileSystemGetInfo(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length < 6)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         byte file = commandMessage[5];
         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow))
            ec = ErrorCode.IllegalValue;
         int position = pocket + (row - 1)*NumPocketsPerRow;

         if (ec == 0)
         {
            PocketFileInformation pfi;
            ec = moabGridControl.GetFileInformation(position, file, out pfi);
            Connector.SendCommandReply(ec, pfi.GetBytes());
         }
         else
         {
            Connector.SendCommandReply(ec);
         }
      }

      /// <summary>
      /// The message must be exactly 4 bytes: drawer at 2, direction flag at 3 (any nonzero value
      /// is true). A drawer that is already open rejects the pop with DrawerOpen unless the flag is
      /// set, and this check runs even when the length was wrong.
      /// </summary>
      public void DCHPopDevice(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         bool dir = false;
         if (commandMessage.Length == 4)
         {
            if (commandMessage[2] != this.DrawerNumber)
            {
               ec = ErrorCode.IllegalValue;
            }
            dir = Convert.ToBoolean(commandMessage[3]);
         }
         else
         {
            ec = ErrorCode.IllegalNumberArgs;
         }
         if (open && !dir)
         {
            ec = ErrorCode.DrawerOpen;
         }

         if (ec == 0)
         {
            // The reply goes out before the 300 ms pause, which blocks the calling thread. The
            // final result arrives as a CommandCompleted exception carrying the error code that
            // ShouldFail left in ec.
            Connector.SendCommandReply(ErrorCode.CommandInProgress);

            // Simulate the time to pop.
            System.Threading.Thread.Sleep(300);
            if (!failureConditions.ShouldFail(DeviceFailureType.Open, out ec))
            {
               // PopDevice raises StatusChange, and the explicit call after opening the grid
               // raises it a second time.
               PopDevice();
               moabGridControl.Open();
               OnStatusChange();
            }

            // Send the event
            Connector.SendException(ParentDeviceID, ExceptionType.CommandCompleted, (ushort) ec);

         }
         else
         {
            Connector.SendCommandReply(ec);
         }
      }

      /// <summary>
      /// The first zero field selects the level: drawer 0 gives module status, row 0 drawer status,
      /// pocket 0 row status, and otherwise a single pocket status.
      /// </summary>
      public void DCHGetStatus(byte[] commandMessage)
      {
         byte drawer   = commandMessage[2];
         byte row      = commandMessage[3];
         byte pocket   = commandMessage[4];

         byte[] status   = null;

         if (drawer == 0)
            status = GetModuleStatus();
         else if (row == 0)
            status = GetDrawerStatus(drawer);
         else if (pocket == 0)
            status = GetRowStatus(drawer, row);
         else
            status = GetPocketStatus(drawer, row, pocket);


         Connector.SendCommandReply(ErrorCode.Success, status);
      }

      /// <summary>
      /// Needs at least 6 bytes: drawer, row and two pockets. A pocket2 of 0 releases one hook
      /// only. Equal pocket numbers, or a zero drawer, row or pocket1, are rejected with
      /// IllegalValue.
      /// </summary>
      public void DCHReleaseHooks(byte[] commandMessage)
      {
         if (((commandMessage != null) && (commandMessage.Length < 6)))
         {
            Connector.SendCommandReply(ErrorCode.IllegalNumberArgs);
            return;
         }

         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket1 = commandMessage[4];
         byte pocket2 = commandMessage[5];

         if (drawer != 0 && row != 0 && pocket1 != 0 && pocket2 != pocket1)
         {
            Connector.SendCommandReply(ErrorCode.CommandInProgress);

            // Simulate the muscle wire time for two wires...
            System.Threading.Thread.Sleep(1000);

            // The second pocket is popped only if the first one succeeded, and the completion code
            // is that of the last pop attempted.
            ErrorCode ec = moabGridControl.PopCubie(pocket1 + (row-1)*NumPocketsPerRow,  true);
            if (ec == 0 && pocket2 != 0)
               ec = moabGridControl.PopCubie(pocket2 + (row-1)*NumPocketsPerRow, true);

            Connector.SendException(ParentDeviceID, ExceptionType.CommandCompleted, (ushort)ec);
         }
         else
         {
            Connector.SendCommandReply(ErrorCode.IllegalValue);
         }
      }

      /// <summary>
      /// Module status is three zero bytes.
      /// </summary>
      private byte[] GetModuleStatus()
      {
         return new byte[3];
      }

      /// <summary>
      /// Returns four bytes: open position, status flags, and two zero heater bytes. The flags are
      /// 0x01 when closed and 0x03 in any other grid state.
      /// </summary>
      private byte[] GetDrawerStatus(byte drawer)
      {
         List<byte> bytes = new List<byte>();

         bytes.Add(moabGridControl.ComputeOpenPosition());

         byte autoId = moabGridControl.Status == DrawerStatus.Closed ? (byte)0 : (byte)0x02;
         byte driverStatus = 0x01; // Open done should always be set and we are simulating open as already status change complete.
         byte drawerStatus = (byte)(autoId | driverStatus);
         
         bytes.Add(drawerStatus);

         // Heater overflow.
         bytes.Add((byte)0);

         // Heater active
         bytes.Add((byte)0);

         return bytes.ToArray();
      }

      /// <summary>
      /// Returns a zero byte, the communication bitmask, the lid bitmask, two zero bytes, and then
      /// 3 bytes for each of the 6 pockets: 23 bytes in all.
      /// </summary>
      private byte[] GetRowStatus(byte drawer, byte row)
      {
         List<byte> bytes = new List<byte>();

         bytes.Add(0);
         byte communicationStatus, lidStatus;
         GetPocketStatusBytes(row, out communicationStatus, out lidStatus);

         bytes.Add(communicationStatus);
         bytes.Add(lidStatus);
         bytes.Add((byte)0);
         bytes.Add((byte)0);

         for (int i = 0; i < NumPocketsPerRow; i++)
         {
            bytes.AddRange(GetPocketStatus(drawer, row, (byte)(i+1)));
         }

         return bytes.ToArray();
      }

      /// <summary>
      /// Bit i describes the pocket at index i + (row - 1) * 6 of the grid's status array; for row
      /// 2 that covers indices 6 to 11. Both masks start at zero, so a pocket without the flag
      /// reads as a clear bit.
      /// </summary>
      private void GetPocketStatusBytes(byte row, out byte communicationStatus, out byte lidStatus)
      {
         communicationStatus = lidStatus = 0;
         var statuses = moabGridControl.GetAllCubieStatus();
         for (int i = 0; i < NumPocketsPerRow; i++)
         {
            int position = i + (row - 1)*NumPocketsPerRow;
            if ((statuses[position] & CubieStatusMask.CommunicationStatus) != 0) // Communicating
               communicationStatus |= (byte)(1 << i);

            if ((statuses[position] & CubieStatusMask.LidStatus) != 0) // Opened
               lidStatus |= (byte)(1 << i);
         }
      }

      /// <summary>
      /// Recomputes the whole row's bitmasks and keeps only this pocket's lid bit; pocket 3 tests
      /// bit 2, value 4. The result is 3 bytes: the lid flag value or 0, then two zeros.
      /// </summary>
      private byte[] GetPocketStatus(byte drawer, byte row, byte pocket)
      {
         List<byte> bytes = new List<byte>();

         byte communicationStatus, lidStatus;
         GetPocketStatusBytes(row, out communicationStatus, out lidStatus);

         bool opened = (lidStatus & ((int) 1 << (pocket - 1))) != 0;
         bytes.Add((byte) (opened ? CubieStatusMask.LidStatus : 0x00));
         bytes.Add((byte)0);
         bytes.Add((byte)0);

         return bytes.ToArray();
      }

      /// <summary>
      /// Maps size 3 to offset 1, size 5 to offset 2, and any other size to 0.
      /// </summary>
      private byte GetCubieOffset(byte size)
      {
         byte offset = 0;
         if (size == 3)
         {
            offset = 1;
         }
         else if (size == 5)
         {
            offset = 2;
         }
         return offset;
      }

      /// <summary>
      /// Byte 3 becomes the grid's notify position; once the grid passes it, AtTarget fires and
      /// OnAtTarget sends PastNotifyPosition.
      /// </summary>
      public void DCHSetDrawerTarget(byte[] commandMessage)
      {
         moabGridControl.NotifyPosition = commandMessage[3];
         Connector.SendCommandReply(ErrorCode.Success);
      }

      public void DCHGetAllCubieStatus(byte[] commandMessage)
      {
      }

      public void DCHGetCubieInfo(byte[] commandMessage)
      {
      }


      /// <summary>
      /// Needs exactly 6 bytes: drawer, row, pocket, and a spring-off flag at byte 5.
      /// </summary>
      public void DCHPopCubieLid(byte[] commandMessage)
      {
        // Check message.
        if (commandMessage.Length != 6)
        {
          Connector.SendCommandReply(ErrorCode.IllegalNumberArgs);
          return;
        }
        byte drawerNumber = commandMessage[2];
        byte rowNumber = commandMessage[3];
        byte pocketNumber = commandMessage[4];
        bool SpringOff = Convert.ToBoolean(commandMessage[5]);

        if ((drawerNumber != this.DrawerNumber) || (rowNumber == 0) || (rowNumber > NumRows) || (pocketNumber == 0) || (pocketNumber > NumPocketsPerRow))
        {
          Connector.SendCommandReply(ErrorCode.IllegalValue);
          return;
        }
        int position = pocketNumber + (rowNumber - 1) * NumPocketsPerRow;

        ErrorCode ec;
        // The pre-check lets a refusal go out as the direct reply, without a CommandInProgress
        // first.
        if ((ec = moabGridControl.CanPopCubieLid(position, SpringOff)) != ErrorCode.Success)
        {
          Connector.SendCommandReply(ec);
          return;
        }

        Connector.SendCommandReply(ErrorCode.CommandInProgress);

        // We leave the lid open with the cubie still inserted...
        ec = moabGridControl.PopCubieLid(position, SpringOff);

        // Completion is sent with fixed lid-wire timing, followed by the latch-closed exception,
        // so a receiver sees CommandCompleted before LatchClosedAfterLidOpened.
        var muscleWireTimingMessage = new LIDOpeningMuscleWireTimingInformationReplyArgs((byte) 0, 277, 329, 0, 0, 1290);

        Connector.SendException(ParentDeviceID,
                              ExceptionType.CommandCompleted,
                              (ushort)ec,
                              muscleWireTimingMessage.GetBytes());

        var latchClosedMessage = new PocketLatchClosedAfterLidOpenedMessageArgs(DrawerNumber, rowNumber, pocketNumber,
                                                                          0, 277, 324, 1167,
                                                                          0, 1290);

        Connector.SendException(ParentDeviceID, ExceptionType.LatchClosedAfterLidOpened, latchClosedMessage.GetBytes());

        OnStatusChange();
      }

      /// <summary>
      /// The reply depends only on byte 4: PocketReleaseHook gets the fixed release-wire timing,
      /// and any other value gets the fixed lid-wire timing.
      /// </summary>
      public void DCHMuscleWireTiming(byte[] commandMessage)
      {
        byte drawerNumber = commandMessage[2];
        byte rowNumber = commandMessage[3];
        byte muscleWireToWorryAbout = commandMessage[4];

        LIDOpeningMuscleWireTimingInformationReplyArgs lidTiming = new LIDOpeningMuscleWireTimingInformationReplyArgs(0, 290, 345, 1140, 0, 0);
        ReleaseMuscleWireTimingInformationReplyArgs pocketTiming = new ReleaseMuscleWireTimingInformationReplyArgs
            {
                CoolDown = 3000,
                ErrorCode = MuscleWireErrorCode.Success,
                PocketHookPosition = 0xa,
                ReleaseTime = 895,
                TimeoutTime = 2000
            };
        byte[] messageToSend = muscleWireToWorryAbout == (byte)MuscleWireType.PocketReleaseHook ? pocketTiming.GetBytes() : lidTiming.GetBytes();
        Connector.SendCommandReply(ErrorCode.Success, messageToSend);
      }

      /// <summary>
      /// Validates the address, replies CommandInProgress, blocks for 1 s, pops the cubie, and
      /// reports completion together with the pocket number and fixed release timing.
      /// </summary>
      public void DCHPopCubie(byte[] commandMessage)
      {
          byte drawer = commandMessage[2];
          byte row = commandMessage[3];
          byte pocket = commandMessage[4];

          if (drawer != DrawerNumber || row == 0 || row > NumRows || pocket == 0 || pocket > NumPocketsPerRow)
          {
              Connector.SendCommandReply(ErrorCode.IllegalValue);
              return;
          }

          int position = pocket + (row - 1) * NumPocketsPerRow;

          Connector.SendCommandReply(ErrorCode.CommandInProgress);
        
          // Simulate the muscle wire time.
          System.Threading.Thread.Sleep(1000);
          
          ErrorCode ec = moabGridControl.PopCubie(position, false);

          var timing = new ReleaseMuscleWireTimingInformationReplyArgs
                       {
                          CoolDown = 3000,
                          ErrorCode = MuscleWireErrorCode.Success,
                          PocketHookPosition = 0xa,
                          ReleaseTime = 895,
                          TimeoutTime = 2000
                       };

          Connector.SendException(ParentDeviceID, ExceptionType.CommandCompleted, (ushort)ec, pocket, timing.GetBytes());

          OnStatusChange();
      }

      /// <summary>
      /// Needs exactly 9 bytes: offset at 5 to 6 and count at 7 to 8. Each later check overwrites
      /// ec, so when several fail the last failing check sets the code.
      /// </summary>
      public void DCHReadMemory(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length != 9)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         int position = 0;
         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         UInt16 offset = BitConverter.ToUInt16(commandMessage, 5);
         UInt16 count = BitConverter.ToUInt16(commandMessage, 7);

         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow))
            ec = ErrorCode.IllegalValue;
         position = pocket + (row - 1)*NumPocketsPerRow;
         if ((moabGridControl.GetCubieStatus(position) & CubieStatusMask.CommunicationStatus) == 0)
         {
            ec = ErrorCode.CubieCommError;
         }

         // offset + count is added as int, so it cannot wrap around as a ushort would.
         if ((offset >= NVMContainer.MemorySize) || ((offset + count) > NVMContainer.MemorySize)) // Cubie I Memory is 2048 bytes in size.
            ec = ErrorCode.IllegalValue;

         Connector.SendCommandReply(ec);
         
         if (ec == ErrorCode.Success)
         {
             // Data is sent on a worker task after the reply, in 120-byte chunks read from the
             // cubie at the advancing offset. For offset 100 and count 300, the chunks start at
             // 100, 220 and 340. A count of 0 succeeds and sends no data.
             Task.Factory.StartNew(() =>
                                   {
                                      // Break it up into chunks just like the Dch-501 would
                                      ushort count2 = 0;
                                      var offset2 = offset;
                                      var left = count;
                                      while(left > 0)
                                      {
                                         count2 = Math.Min(left, MaxSegmentByteCount);
                                         byte[] msg = new byte[count2];
                                         moabGridControl.ReadCubie(position, offset2, msg);
                                         var args = new ReadMemoryEventMessageArgs(drawer, row, pocket, (byte)0, offset2, msg);
                                         Connector.SendException(ParentDeviceID, ExceptionType.IncomingData, args.GetBytes());

                                         offset2 += count2;
                                         left -= count2;
                                      }
                                   });
         }
      }

      /// <summary>
      /// Offset at 5 to 6, a one-byte count at 7, and the data from 8, which must be exactly count
      /// bytes long; a single write is therefore at most 255 bytes.
      /// </summary>
      public void DCHWriteMemory(byte[] commandMessage)
      {
         ErrorCode ec = ErrorCode.Success;
         if (commandMessage.Length < 8)
         {
            ec = ErrorCode.IllegalNumberArgs;
            Connector.SendCommandReply(ec);
            return;
         }

         int position = 0;
         byte drawer = commandMessage[2];
         byte row = commandMessage[3];
         byte pocket = commandMessage[4];
         UInt16 offset = BitConverter.ToUInt16(commandMessage, 5);
         byte count = commandMessage[7];
         int recieved = commandMessage.Length - 8;

         if ((drawer != DrawerNumber) || (row < 1) || (row > NumRows) || (pocket < 1) || (pocket > NumPocketsPerRow) || (recieved != count))
            ec = ErrorCode.IllegalValue;

         position = pocket + (row - 1)*NumPocketsPerRow;
         if ((moabGridControl.GetCubieStatus(position) & CubieStatusMask.CommunicationStatus) == 0)
         {
            ec = ErrorCode.CubieCommError;
         }

         if ((offset >= NVMContainer.MemorySize) || ((offset + count) > NVMContainer.MemorySize)) // Cubie I Memory is 2048 bytes in size.
            ec = ErrorCode.IllegalValue;

         if (ec == 0)
         {
            byte[] msg = new byte[count];
            Array.Copy(commandMessage, 8, msg, 0, msg.Length);
            // The cubie is written only when every check passed; the reply follows in either case.
            moabGridControl.WriteCubie(position, offset, msg);
         }

         Connector.SendCommandReply(ec);
      }


      protected void OnDeviceClosed()
      {
         moabGridControl.Close();  // Will trigger "onClosed" below.
      }

      /// <summary>
      /// Runs when the grid reports that it has closed. A close failure injected through ShouldFail
      /// reopens the drawer: BeginInvoke queues ForceOpen to run after this handler returns, which
      /// sends DeviceOpened after DeviceClosed.
      /// </summary>
      protected void OnClosed(object sender, MoabEvent e)
      {
         SetOpen(false);

         // Send the event
         Connector.SendException(ParentDeviceID, ExceptionType.DeviceClosed, DrawerNumber);

         // Fail it ?
         ErrorCode ec = ErrorCode.Success;
         if (failureConditions.ShouldFail(DeviceFailureType.Close, out ec))
            BeginInvoke(new Action(ForceOpen));
      }

      /// <summary>
      /// Sends the drawer number and the current open position once the grid passes the notify
      /// position.
      /// </summary>
      protected void OnAtTarget(object sender, MoabEvent e)
      {
          Connector.SendException(ParentDeviceID, ExceptionType.PastNotifyPosition, DrawerNumber, moabGridControl.ComputeOpenPosition());
      }

      /// <summary>
      /// Converts a 1-based pocket index into 1-based row and column using the grid's column count.
      /// For example, with 6 columns, position 8 gives row 2, column 2.
      /// </summary>
      private void RowColumnFromPosition(int pos1, out byte row, out byte col)
      {
         row = (byte)(((pos1 - 1) / moabGridControl.Columns) + 1);
         col = (byte)(((pos1 - 1) % moabGridControl.Columns) + 1);
      }

      /// <summary>
      /// The cubie insert, remove, lid-open and lid-close handlers each send the drawer number with
      /// the row and column derived from the event's position.
      /// </summary>
      protected void OnCubieInserted(object sender, MoabEvent e)
      {
         byte row, col;
         RowColumnFromPosition(e.position1, out row, out col);

         Connector.SendException(ParentDeviceID, ExceptionType.CubieInserted, DrawerNumber, row, col);
      }

      protected void OnCubieRemoved(object sender, MoabEvent e)
      {
         byte row, col;
         RowColumnFromPosition(e.position1, out row, out col);

         Connector.SendException(ParentDeviceID, ExceptionType.CubieRemoved, DrawerNumber, row, col);
      }

      protected void OnCubieOpened(object sender, MoabEvent e)
      {
         byte row, col;
         RowColumnFromPosition(e.position1, out row, out col);

         Connector.SendException(ParentDeviceID, ExceptionType.CubieLidOpened, DrawerNumber, row, col);
      }

      protected void OnCubieClosed(object sender, MoabEvent e)
      {
         byte row, col;
         RowColumnFromPosition(e.position1, out row, out col);

         Connector.SendException(ParentDeviceID, ExceptionType.CubieLidClosed, DrawerNumber, row, col);
      }
   }
}
