/*
 * Simulates a grid of lockable pockets as a Windows Forms control, painting each pocket as a cell
 * and exposing its lock, door and item state to the rest of the program. The grid owns an array of
 * nested cell objects, one per row and column, and each cell holds its own flags plus a
 * back-reference to the grid so that its changes can repaint the control. Outside code locks and
 * unlocks pockets and reads their status as bit-packed bytes, while mouse clicks and a context
 * menu open, close and fill pockets and raise PocketEvent. A one-second timer merges three LED
 * control byte arrays with latch and door status to light or blink each cell's LED. After
 * LoadState the caller must run FixupCells before the cells are drawn or changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace TordaNia
{
    /// <summary>
    /// Keeps its size pinned to a grid computed from rows and columns, so cell geometry always
    /// comes from DefaultGridSize rather than from layout.
    /// </summary>
    public class ScrubICGridControl : Control
    {
        /// <summary>
        /// Serialized through ISerializable, writing only position, rectangle, selection flag, item
        /// flag and failure conditions, so a restored cell starts locked, closed and with its LED
        /// off.
        /// </summary>
        [Serializable]
        internal class ScrubICCell : ISerializable
        {
            /// <summary>
            /// Left null by deserialization until FixupCells sets it; every repaint path in the
            /// cell calls grid.Invalidate and needs it.
            /// </summary>
            [NonSerialized]
            public ScrubICGridControl grid;
            /// <summary>
            /// Zero-based index into the grid's cells array; it also fixes the cell's row and
            /// column in CalculateRectangle and its bit in the status bytes.
            /// </summary>
            private Int32 position0;
            private static Bitmap bitmapLocked;
            private static Bitmap bitmapUnlocked;

            /// <summary>
            /// Loads the two lock icons once, from resources found through the PyxiSimForm type, so
            /// every cell draws the same shared bitmaps.
            /// </summary>
            static ScrubICCell()
            {
                Icon icon = new Icon(typeof(PyxiSimForm), "locked.ico");
                bitmapLocked = icon.ToBitmap();
                icon = new Icon(typeof(PyxiSimForm), "unlocked.ico");
                bitmapUnlocked = icon.ToBitmap();
            }

            private Rectangle rect;
            private Boolean selected;
            private Boolean unlocked;
            private Boolean open;
            private Boolean hasItem;
            /// <summary>
            /// Its Cell back-reference is set in the constructor so that changes to the conditions
            /// can reach this cell.
            /// </summary>
            private ScrubICCellFailureConditions failureConditions = new ScrubICCellFailureConditions();
            private Boolean ledOn;

            /// <summary>
            /// grid must be stored before CalculateRectangle runs, because the rectangle is derived
            /// from the grid's size, rows and columns.
            /// </summary>
            public ScrubICCell(ScrubICGridControl grid, Int32 position0)
            {
                this.grid = grid;
                this.position0 = position0;
                failureConditions.Cell = this;
                CalculateRectangle();
            }

            public void FailureConditionsChanged()
            {
                grid.Invalidate();
            }

            #region Serialization
            /// <summary>
            /// Reads the keys written by GetObjectData; grid and failureConditions.Cell are not
            /// restored here, which is what FixupCells does later.
            /// </summary>
            public ScrubICCell(SerializationInfo info, StreamingContext context)
            {
                position0 = (Int32)info.GetValue("position0", typeof(Int32));
                rect = (Rectangle)info.GetValue("rect", typeof(Rectangle));
                selected = (Boolean)info.GetValue("selected", typeof(Boolean));
                hasItem = (Boolean)info.GetValue("hasitem", typeof(Boolean));
                failureConditions = (ScrubICCellFailureConditions)info.GetValue("failureConditions", typeof(ScrubICCellFailureConditions));
            }


            /// <summary>
            /// Key names must match those read by the deserialization constructor exactly,
            /// including the lowercase "hasitem".
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("position0", position0);
                info.AddValue("rect", rect);
                info.AddValue("selected", selected);
                info.AddValue("hasitem", hasItem);
                info.AddValue("failureConditions", failureConditions);
            }
            #endregion

            #region properties
            public Int32 PocketNumber
            {
                get { return position0; }
            }

            public ScrubICCellFailureConditions FailureConditions
            {
                get { return failureConditions; }
                // Assigning repaints the grid through FailureConditionsChanged; the new object's
                // Cell back-reference is not set here.
                set
                {
                    failureConditions = value;
                    FailureConditionsChanged();
                }
            }

            /// <summary>
            /// These setters do not repaint; callers such as the menu handlers call Invalidate
            /// themselves.
            /// </summary>
            public Boolean Unlocked
            {
                get { return unlocked; }
                set { unlocked = value; }
            }

            public Boolean Open
            {
                get { return open; }
                set { open = value; }
            }

            public Boolean HasItem
            {
                get { return hasItem; }
                set { hasItem = value; }
            }

            /// <summary>
            /// Write-only; each assignment invalidates the grid, and since UpdateLEDs sets every
            /// cell each tick, Windows merges these requests into one repaint.
            /// </summary>
            public Boolean LEDOn
            {
                set
                {
                    ledOn = value;
                    grid.Invalidate();
                }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Invalidates only when the door really changes, and it leaves the lock state as it
            /// is.
            /// </summary>
            public void CloseDoor()
            {
                if (Open)
                {
                    Open = false;
                    grid.Invalidate();
                }
            }

            /// <summary>
            /// Keeps at most one selected cell: selecting this cell first clears the previous one.
            /// Example: selection is 3 and cell 7 is selected, so cell 3 drops its flag, cell 7
            /// sets its own, and grid.selection becomes 7. Deselecting leaves grid.selection
            /// unchanged.
            /// </summary>
            public void Selected(Boolean selected)
            {
                if ((grid.selection != -1) && (grid.selection != position0) && selected)
                {
                    grid.cells[grid.selection].Selected(false);
                }

                this.selected = selected;

                if (selected)
                {
                    grid.selection = position0;
                }

                grid.Invalidate();
            }

            #endregion

            #region Graphics
            public Rectangle Rectangle
            {
                get { return rect; }
            }

            /// <summary>
            /// Integer division drops leftover pixels. Example: a 277 by 793 grid with 6 columns
            /// and 12 rows gives 46 by 66 cells, and position 13 lands in column 1, row 2, at (46,
            /// 132). Zero rows or columns would divide by zero.
            /// </summary>
            public void CalculateRectangle()
            {
                Int32 rows = grid.Rows;
                Int32 columns = grid.Columns;
                Int32 Width = grid.Size.Width / columns;
                Int32 Height = grid.Size.Height / rows;

                rect.X = (position0 % columns) * Width;
                rect.Y = (position0 / columns) * Height;
                rect.Height = Height;
                rect.Width = Width;
            }

            /// <summary>
            /// Paints in layers, each covering the one before: border, door or grey interior,
            /// garment, LED, then lock icon.
            /// </summary>
            public void Draw(Graphics g)
            {
                if (selected)
                {
                    // After the one-pixel offset the size shrinks by one so the 2-pixel blue pen
                    // stays inside this cell.
                    Rectangle rectDraw = rect;
                    rectDraw.Offset(1, 1);
                    rectDraw.Height--;
                    rectDraw.Width--;
                    g.DrawRectangle(new Pen(Color.Blue, 2f), rectDraw);
                }
                else
                {
                    g.DrawRectangle(Pens.Black, rect);
                }

                var format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                ImageAttributes attr = new ImageAttributes();
                // For any failure type, white pixels of the door bitmap are drawn pink.
                if (failureConditions.type != ScrubICCellFailureType.None)
                {
                    attr.SetRemapTable(new ColorMap[] { grid.failedColorMap }, ColorAdjustType.Bitmap);
                }

                Bitmap bmp = grid.bitmapDoor;

                // A door is drawn only for a closed pocket outside all-access mode, inset 2
                // pixels; the door bitmap is 3 pixels smaller than the cell.
                if (!open && !grid.allAccess)
                {
                    g.DrawImage(bmp, new Rectangle(rect.X + 2, rect.Y + 2, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, attr);

                    // if closed and has item, show item on door
                    if (hasItem)
                    {
                        Bitmap bmpGarmentSet = grid.bitmapGarmentSet;
                        // This replaces the failure remap on the same attributes, so on a closed
                        // door the garment's 0,220,146 colour becomes CornflowerBlue instead of
                        // pink.
                        attr.SetRemapTable(new ColorMap[] { grid.closedGarmentColorMap }, ColorAdjustType.Bitmap);
                        // Example with a 43 by 63 door: the 25 by 25 garment sits at X+10 and
                        // Y+13, from 2+21-13 and 2+31-20.
                        g.DrawImage(bmpGarmentSet, new Rectangle(rect.X + 2 + bmp.Width / 2 - 13, rect.Y + 2 + bmp.Height / 2 - 20, 25, 25),
                            0, 0, bmpGarmentSet.Width, bmpGarmentSet.Height, GraphicsUnit.Pixel, attr);
                    }
                }
                else
                {
                    // An open pocket, or any pocket in all-access mode, shows a dark grey
                    // interior, and its garment is drawn without colour remapping at the same
                    // spot.
                    Rectangle rectDraw = rect;
                    rectDraw.Offset(1, 1);
                    rectDraw.Height--;
                    rectDraw.Width--;
                    g.FillRectangle(Brushes.DarkGray, rectDraw);

                    // if open or all open have item, show it in cell
                    if (hasItem)
                    {
                        Bitmap bmpGarmentSet = grid.bitmapGarmentSet;
                        g.DrawImage(bmpGarmentSet, rect.X + 2 + bmp.Width / 2 - 13, rect.Y + 2 + bmp.Height / 2 - 20, 25, 25);
                    }
                }


                // LED and lock icons are hidden in all-access mode, where doors are not drawn.
                if (ledOn && !grid.allAccess)
                {
                    g.DrawImage(grid.bitmapLed, rect.X + 2, rect.Y + bmp.Height - grid.bitmapLed.Height);
                }

                if (!grid.allAccess)
                {
                    // Example with a 43 by 63 door: the 15 by 15 icon sits at X+28 and Y+48, in
                    // the door's lower right corner.
                    g.DrawImage(unlocked ? bitmapUnlocked : bitmapLocked, 
                        rect.X + 2 + bmp.Width - 17, rect.Y + 2 + bmp.Height - 17, 15, 15);
                }
            }

            /// <summary>
            /// OnPaint calls this after every cell is drawn, so the selected frame lies over the
            /// neighbours' black borders.
            /// </summary>
            public void DrawSelected(Graphics g)
            {
                Rectangle rectDraw = rect;
                rectDraw.Offset(1, 1);
                rectDraw.Height--;
                rectDraw.Width--;
                g.DrawRectangle(new Pen(Color.Blue, 2f), rectDraw);
            }
            #endregion
        }

        /// <summary>
        /// Byte value LockPocketDoor reads as "every pocket"; it is above every index of the
        /// default 72 cells.
        /// </summary>
        public const byte LockAllDoorsValue = 255;

        private ScrubICCell[] cells;
        private ContextMenu cellMenu;
        private MenuItem menuItemForceOpen;
        private MenuItem menuItemOpen;
        private MenuItem menuItemInsert;
        private MenuItem menuItemClose;
        private MenuItem menuItemRemove;
        private ColorMap failedColorMap;
        private ColorMap closedGarmentColorMap;
        private ToolTip toolTipGrid;
        private Bitmap bitmapDoor;
        private Bitmap bitmapGarmentSet;
        private Bitmap bitmapLed;
        private Boolean allAccess;
        private PocketDoorTimeout doorTimeout;
        private PocketDoorLockDelay lockDelay;
        /// <summary>
        /// Flips on every timer tick and chooses which of the two LED formulas applies.
        /// </summary>
        private Boolean blinkOff;
        /// <summary>
        /// Limits the Opened event to once per open and close cycle; only Close_Clicked clears it.
        /// </summary>
        private Boolean bOpenedSinceUnlock;
        private byte rows = 12;
        private byte columns = 6;
        /// <summary>
        /// -1 means nothing is selected; OnMouseUp sets it and the menu handlers index cells with
        /// it.
        /// </summary>
        private Int32 selection = -1;
        private Boolean handleCompleteTx = true;
        /// <summary>
        /// Nine bytes of 8 bits each cover the 72 pockets of the default grid; the three LED
        /// control arrays use the same layout.
        /// </summary>
        private byte[] leds = new byte[9];
        private byte[] LEDControlOn = new byte[9];
        private byte[] LEDControlFlash = new byte[9];
        private byte[] LEDControlRemote = new byte[9];
        private System.Windows.Forms.Timer LEDsTimer = new System.Windows.Forms.Timer();

        /// <summary>
        /// Cells are built before the door bitmap because its size comes from the first cell's
        /// rectangle, which the base constructor has already sized from DefaultSize.
        /// </summary>
        public ScrubICGridControl()
        {
            int cellCount = CellCount;
            cells = new ScrubICCell[cellCount];

            for (Int32 i = 0; i < cellCount; i++)
            {
                cells[i] = new ScrubICCell(this, i);
            }

            // Double buffering keeps the once-a-second LED repaints from flickering.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.DoubleBuffer, true);


            // create bitmaps
            bitmapDoor = CreateDoorBitmap(cells[0].Rectangle.Size);
            Icon icon = new Icon(this.GetType(), "GreenLed.ico");
            bitmapLed = icon.ToBitmap();
            icon.Dispose();
            icon = new Icon(this.GetType(), "GarmentSet.ico");
            bitmapGarmentSet = icon.ToBitmap();
            icon.Dispose();

            // create ToolTip
            toolTipGrid = new ToolTip();
            // Set up the delays for the ToolTip.
            toolTipGrid.AutoPopDelay = 5000;
            toolTipGrid.InitialDelay = 500;
            toolTipGrid.ReshowDelay = 0;
            // Force the ToolTip text to be displayed whether or not the form is active.
            toolTipGrid.ShowAlways = true;

            toolTipGrid.SetToolTip(this, "Right Click for Menu");


            // create cell menu
            cellMenu = new ContextMenu();

            menuItemForceOpen = new MenuItem("Force Open", new EventHandler(ForceOpen_Clicked));
            menuItemForceOpen.Enabled = false;
            cellMenu.MenuItems.Add(menuItemForceOpen);

            menuItemOpen = new MenuItem("Open", new EventHandler(Open_Clicked));
            cellMenu.MenuItems.Add(menuItemOpen);
            menuItemOpen.Visible = false;

            menuItemInsert = new MenuItem("Insert Garment", new EventHandler(Insert_Clicked));
            cellMenu.MenuItems.Add(menuItemInsert);
            menuItemInsert.Visible = false;

            menuItemRemove = new MenuItem("Remove Garment", new EventHandler(Remove_Clicked));
            cellMenu.MenuItems.Add(menuItemRemove);
            menuItemRemove.Visible = false;

            menuItemClose = new MenuItem("Close", new EventHandler(Close_Clicked));
            cellMenu.MenuItems.Add(menuItemClose);
            menuItemClose.Visible = false;

            // A "-" caption adds a separator line.
            cellMenu.MenuItems.Add("-");
            cellMenu.MenuItems.Add(new MenuItem("Failures", new EventHandler(Failures_Clicked)));

            // Visibility of the items is set in cellMenu_Popup each time the menu opens.
            cellMenu.Popup += new EventHandler(cellMenu_Popup);

            // colormap
            failedColorMap = new ColorMap();
            failedColorMap.OldColor = Color.White;
            failedColorMap.NewColor = Color.Pink;
            closedGarmentColorMap = new ColorMap();
            closedGarmentColorMap.OldColor = Color.FromArgb(0, 220, 146);
            closedGarmentColorMap.NewColor = Color.CornflowerBlue;

            // One-second ticks; a blinking LED takes two ticks for one on and off cycle.
            LEDsTimer.Interval = 1000;
            LEDsTimer.Tick += new EventHandler(LEDsTimer_Tick);
            LEDsTimer.Start();

            MouseHover += new EventHandler(ScrubICGridControl_MouseHover);
        }

        void ScrubICGridControl_MouseHover(object sender, EventArgs e)
        {
            DisplayToolTip();
        }

        private void DisplayToolTip()
        {
            // determine what cell the pointer is over and display the appropriate string
            Point pt = PointToClient(Control.MousePosition);
            // The tooltip text changes only if the pointer is over a cell.
            Int32 iCell = MouseEventCell(pt);

            if (iCell == -1)
            {
                // not on any cell
                return;
            }

            // Index 0 is labelled "Pocket 1".
            string str = String.Format("Pocket {0}\r\nRight Click for Menu", iCell + 1);
            toolTipGrid.SetToolTip(this, str);
            toolTipGrid.Active = true;
        }

        private void LEDsTimer_Tick(object sender, EventArgs e)
        {
            // Both arrays have 18 bytes, and only the first 9 are read.
            byte[] latchStatus = GetAllPocketStatus(AllPocketStatusType.LatchStatus);
            byte[] doorStatus = GetAllPocketStatus(AllPocketStatusType.DoorStatus);

            for (int i = 0; i < 9; i++)
            {
                // toggle state and combine with current state
                if (blinkOff)
                {
                    // Blink phase: pockets whose Remote bit is clear light when unlocked or open,
                    // and remote pockets show On XOR Flash. Example: On 1 with Flash 0 lights in
                    // both phases, so it is steady; On 1 with Flash 1 lights only in the other
                    // phase; On 0 with Flash 1 lights only here.
                    leds[i] = (byte)(((~LEDControlRemote[i]) & (latchStatus[i] | doorStatus[i])) |
                        ((LEDControlRemote[i]) & (LEDControlOn[i] ^ LEDControlFlash[i])));
                }
                else
                {
                    // Other phase: only remote pockets with On set light, so locally driven LEDs
                    // go dark and blink once every two seconds.
                    leds[i] = (byte)((LEDControlRemote[i]) & (LEDControlOn[i]));
                }
            }

            UpdateLEDs();

            // The flag flips after the LEDs are pushed to the cells, so the phases alternate tick
            // by tick.
            blinkOff = !blinkOff;
        }

        private void UpdateLEDs()
        {
            foreach (ScrubICCell cell in cells)
            {
                cell.LEDOn = LEDIsOn(cell.PocketNumber);
            }
        }

        void cellMenu_Popup(object sender, EventArgs e)
        {
            // Relies on OnMouseUp having set selection before Show. Open or all-access pockets
            // offer Insert or Remove according to the item, with Close only outside all-access
            // mode; closed pockets offer Open when unlocked and Force Open when locked.
            if ((cells[selection].Open) || (allAccess))
            {
                menuItemInsert.Visible = !cells[selection].HasItem;
                menuItemRemove.Visible = cells[selection].HasItem;
                menuItemForceOpen.Visible = false;
                menuItemOpen.Visible = false;
                menuItemClose.Visible = !allAccess;
            }
            else
            {
                menuItemInsert.Visible = menuItemRemove.Visible = false;
                menuItemOpen.Visible = cells[selection].Unlocked;
                menuItemForceOpen.Visible = !cells[selection].Unlocked;
                menuItemClose.Visible = false;
            }
        }

        /// <summary>
        /// Turning this on draws every pocket as open and hides doors, LEDs and lock icons.
        /// </summary>
        public Boolean AllAccess
        {
            get { return allAccess; }
            set
            {
                allAccess = value;
                Invalidate();
            }
        }

        #region LEDs
        /// <summary>
        /// Copies exactly 9 bytes, so Array.Copy throws ArgumentException for a shorter source and
        /// ignores the tail of a longer one. Control 0 is On, 1 is Flash and 2 is Remote.
        /// </summary>
        public byte[] LEDControl0
        {
            set { Array.Copy(value, LEDControlOn, LEDControlOn.Length); }
        }

        public byte[] LEDControl1
        {
            set { Array.Copy(value, LEDControlFlash, LEDControlFlash.Length); }
        }

        public byte[] LEDControl2
        {
            set { Array.Copy(value, LEDControlRemote, LEDControlRemote.Length); }
        }

        /// <summary>
        /// Example: pocket 13 reads byte 1 with mask 1 &lt;&lt; 5, which is 0x20.
        /// </summary>
        private Boolean LEDIsOn(Int32 pocketNumber0)
        {
            byte b = leds[pocketNumber0 / 8]; // 8 bits per byte
            return (b & (1 << pocketNumber0 % 8)) != 0; // evaluate bit
        }
        #endregion

        public Boolean AnyIsUnlocked
        {
            get
            {
                foreach (ScrubICCell cell in cells)
                {
                    if (cell.Unlocked)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The cells array is sized from rows and columns only in the constructor, while CellCount
        /// follows these values at once.
        /// </summary>
        public byte Rows
        {
            get { return rows; }
            set { rows = value; }
        }

        public byte Columns
        {
            get { return columns; }
            set { columns = value; }
        }

        public int CellCount
        {
            get { return rows * columns; }
        }

        public Size DefaultCellSize
        {
            get { return new Size(46, 66); }
        }

        /// <summary>
        /// Example: 46*6+1 by 66*12+1 gives 277 by 793; the extra pixel holds the right and bottom
        /// border lines.
        /// </summary>
        public Size DefaultGridSize
        {
            get
            {
                return new Size(DefaultCellSize.Width * columns + 1, DefaultCellSize.Height * rows + 1);
            }
        }

        /// <summary>
        /// UnlockPocketDoor calls this to enforce its single-unlock rule.
        /// </summary>
        public Boolean AnyPocketDoorIsUnlocked()
        {
            foreach (ScrubICCell cell in cells)
            {
                if (cell.Unlocked)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetControl(
            Boolean handleCompleteTx,
            PocketDoorTimeout doorTimeout,
            PocketDoorLockDelay lockDelay)
        {
            this.handleCompleteTx = handleCompleteTx;
            this.doorTimeout = doorTimeout;
            this.lockDelay = lockDelay;
        }

        /// <summary>
        /// Index must be below CellCount. Example: an unlocked, open and empty pocket returns
        /// Unlocked | Open.
        /// </summary>
        public PocketStatusFlags GetPocketStatus(byte pocketNumber0)
        {
            PocketStatusFlags status = PocketStatusFlags.None;

            if (cells[pocketNumber0].Unlocked)
            {
                status |= PocketStatusFlags.Unlocked;
            }

            if (cells[pocketNumber0].Open)
            {
                status |= PocketStatusFlags.Open;
            }

            if (cells[pocketNumber0].HasItem)
            {
                status |= PocketStatusFlags.ItemPresent;
            }

            return status;
        }

        /// <summary>
        /// Pocket n sets bit n % 8 of byte n / 8. Example: pocket 10 sets 0x04 in byte 1. With 72
        /// cells only bytes 0 to 8 can hold bits, and any type other than door or latch reports
        /// items.
        /// </summary>
        public byte[] GetAllPocketStatus(AllPocketStatusType type)
        {
            byte[] data = new byte[18]; // next 18 bytes of data, 8 pockets per byte

            foreach (ScrubICCell cell in cells)
            {
                Int32 byteNumber = cell.PocketNumber / 8; // 8 bits per byte
                Boolean state = false;
                if (type == AllPocketStatusType.DoorStatus)
                {
                    state = cell.Open;
                }
                else if (type == AllPocketStatusType.LatchStatus)
                {
                    state = cell.Unlocked;
                }
                else // item status
                {
                    state = cell.HasItem;
                }
                if (state)
                {
                    data[byteNumber] |= (byte)(1 << (cell.PocketNumber % 8));
                }
            }

            return data;
        }

        /// <summary>
        /// Locking does not close an open door and does not reset bOpenedSinceUnlock; any value
        /// other than 255 must be below CellCount.
        /// </summary>
        public void LockPocketDoor(byte pocketNumber0)
        {
            if (pocketNumber0 == LockAllDoorsValue)
            {
                foreach (ScrubICCell cell in cells)
                {
                    cell.Unlocked = false;
                }
            }
            else
            {
                cells[pocketNumber0].Unlocked = false;
            }

            Invalidate();
        }

        /// <summary>
        /// At most one pocket can be unlocked at a time: if any pocket, the same one included, is
        /// already unlocked, nothing changes and false comes back.
        /// </summary>
        public Boolean UnlockPocketDoor(byte pocketNumber0)
        {
            Boolean success = true;
            // see if anythings unlocked already, if so, return false
            if (!AnyPocketDoorIsUnlocked())
            {
                cells[pocketNumber0].Unlocked = true;
                Invalidate();
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Raised with Opened by Open_Clicked and with Closed by Close_Clicked, carrying the
        /// zero-based pocket index.
        /// </summary>
        public event ScrubICPocketEventHandler PocketEvent;

        #region PocketMenuEvents
        public void CloseAllDoors()
        {
            for (int i = 0; i < CellCount; i++)
            {
                cells[i].CloseDoor();
            }
        }

        /// <summary>
        /// The null check skips raising when nothing is subscribed.
        /// </summary>
        private void OnPocketEvent(ScrubICPocketEventArgs args)
        {
            if (PocketEvent != null)
            {
                PocketEvent(this, args);
            }
        }

        /// <summary>
        /// Also reached by a left click on an unlocked closed pocket; Opened is raised only on the
        /// first open since the last close.
        /// </summary>
        void Open_Clicked(object sender, EventArgs e)
        {
            cells[selection].Open = true;
            if (!bOpenedSinceUnlock)
            {
                OnPocketEvent(new ScrubICPocketEventArgs(selection, PocketEventType.Opened));
                bOpenedSinceUnlock = true;
            }
            this.Invalidate();
        }

        /// <summary>
        /// Close also relocks the pocket and raises Closed every time, so opening it again through
        /// Open needs another UnlockPocketDoor.
        /// </summary>
        void Close_Clicked(object sender, EventArgs e)
        {
            bOpenedSinceUnlock = false;
            cells[selection].Open = false;
            cells[selection].Unlocked = false;
            OnPocketEvent(new ScrubICPocketEventArgs(selection, PocketEventType.Closed));
            this.Invalidate();
        }

        void Insert_Clicked(object sender, EventArgs e)
        {
            cells[selection].HasItem = true;
            this.Invalidate();
        }

        void Remove_Clicked(object sender, EventArgs e)
        {
            cells[selection].HasItem = false;
            this.Invalidate();
        }

        /// <summary>
        /// The form edits the conditions object; the cell takes the form's result only on OK, and
        /// the property setter repaints.
        /// </summary>
        void Failures_Clicked(object sender, EventArgs e)
        {
            ScrubICCellFailureConditionsForm form = new ScrubICCellFailureConditionsForm();
            form.FailureConditions = cells[selection].FailureConditions;

            if (form.ShowDialog() == DialogResult.OK)
            {
                cells[selection].FailureConditions = form.FailureConditions;
            }
        }

        /// <summary>
        /// Opens regardless of the lock, raises no event and leaves bOpenedSinceUnlock as it is.
        /// </summary>
        void ForceOpen_Clicked(object sender, EventArgs e)
        {
            cells[selection].Open = true;
            this.Invalidate();
        }
        #endregion

        /// <summary>
        /// Example: a 46 by 66 cell gives a 43 by 63 bitmap with an inset frame, panel lines, a
        /// curve and a small logo.
        /// </summary>
        private Bitmap CreateDoorBitmap(Size size)
        {
            Rectangle rect = new Rectangle(0, 0, size.Width - 3, size.Height - 3); // drawing fencepost

            Bitmap bmp = new Bitmap(rect.Size.Width, rect.Size.Height);
            Graphics g = Graphics.FromImage(bmp);

            g.Clear(Color.CornflowerBlue);

            Pen pen = new Pen(Color.FromArgb(208, 185, 172), 2);
            g.DrawRectangle(pen, Rectangle.Inflate(rect, -1, -1));

            ColorMap backColorMap = new ColorMap();
            backColorMap.OldColor = Color.White;
            backColorMap.NewColor = Color.CornflowerBlue;

            // The remap turns the logo's white pixels into the door's background colour.
            ImageAttributes attr = new ImageAttributes();
            attr.SetRemapTable(new ColorMap[] { backColorMap }, ColorAdjustType.Bitmap);

            // draw lines
            g.DrawLine(Pens.DarkGray, 5, 5, 5, rect.Height - 15);
            g.DrawLine(Pens.DarkGray, 5, 5, rect.Width - 6, 5);
            g.DrawLine(Pens.LightGray, rect.Width - 6, 5, rect.Width - 6, rect.Height - 25);

            // The curve joins the lower end of the left line to the lower end of the right line,
            // closing the panel outline.
            g.DrawBezier(Pens.LightGray, new Point(5, rect.Height - 15), new Point(10, rect.Height - 25), new Point(rect.Width - 20, rect.Height - 25), new Point(rect.Width - 6, rect.Height - 25));

            // add logo
            Icon icon = new Icon(this.GetType(), "Pelvorix.ico");
            // The logo is drawn 10 by 10, centred horizontally 15 pixels above the bottom.
            g.DrawImage(icon.ToBitmap(), new Rectangle(rect.Width / 2 - 5, rect.Height - 15, 10, 10),
                0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, attr);

            g.Dispose();
            return bmp;
        }

        protected override System.Drawing.Size DefaultSize
        {
            get { return DefaultGridSize; }
        }

        /// <summary>
        /// Any resize snaps back to DefaultGridSize, which depends only on rows and columns; then
        /// every rectangle and the door bitmap are rebuilt, because the door size follows the cell
        /// size.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            Size = DefaultGridSize;

            for (Int32 i = 0; i < CellCount; i++)
            {
                cells[i].CalculateRectangle();
            }

            bitmapDoor = CreateDoorBitmap(cells[0].Rectangle.Size);

            Invalidate();
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            Graphics g = pe.Graphics;

            // draw all the cells then draw selected one so that surrounding blue is right
            for (int i = CellCount - 1; i >= 0; i--)
            {
                cells[i].Draw(g);
            }

            if (selection != -1)
            {
                cells[selection].DrawSelected(g);
            }
        }

        /// <summary>
        /// Scans every cell and returns -1 when none holds the point. Example: x = 276 in a
        /// 277-wide grid misses column 5, which covers 230 to 275 because Contains excludes the
        /// right edge.
        /// </summary>
        protected Int32 MouseEventCell(Point p)
        {
            for (int i = 0; i < CellCount; i++)
            {
                if (cells[i].Rectangle.Contains(p))
                {
                    return i;
                }
            }

            return -1;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int position0;
            if ((position0 = MouseEventCell(new Point(e.X, e.Y))) == -1)
            {
                // event not over a cell
                return;
            }

            // Selection is set before the buttons are handled so the open, close and menu handlers
            // act on the clicked cell.
            selection = position0;
            Invalidate();

            if (e.Button == MouseButtons.Left)
            {
                // Left click in all-access mode toggles the item; otherwise an open pocket closes
                // and relocks, an unlocked closed one opens, and a locked closed one is left
                // alone.
                if (allAccess)
                {
                    cells[position0].HasItem = !cells[position0].HasItem;
                }
                else
                {
                    if (cells[position0].Open)
                    {
                        Close_Clicked(null, null);
                    }
                    else if (cells[position0].Unlocked)
                    {
                        Open_Clicked(null, null);
                    }
                }

                DisplayToolTip();
            }

            if (e.Button == MouseButtons.Right)
            {
                // Force Open is disabled for an open pocket; cellMenu_Popup then chooses which
                // items are visible.
                menuItemForceOpen.Enabled = !cells[position0].Open;
                cellMenu.Show(this, new Point(e.X, e.Y));
            }
        }

        #region Serialization
        public void SaveState(SerializationInfo info)
        {
            // Each cell writes itself through its own GetObjectData.
            info.AddValue("Cells", cells);
        }

        public void LoadState(SerializationInfo info)
        {
            // Replaces the whole array; the new cells have no grid reference until FixupCells
            // runs.
            cells = (ScrubICCell[])info.GetValue("Cells", typeof(ScrubICCell[]));
        }

        /// <summary>
        /// Must run after LoadState and before the next timer tick or repaint, because LEDOn and
        /// other setters call grid.Invalidate through the restored back-references.
        /// </summary>
        public void FixupCells()
        {
            foreach(ScrubICCell cell in cells)
            {
                cell.grid = this;
                cell.FailureConditions.Cell = cell;
            }
        }
        #endregion
    }

    // Event Handler
    public class ScrubICPocketEventArgs : EventArgs
    {
        /// <summary>
        /// Zero-based index of the pocket that raised the event.
        /// </summary>
        public readonly int position0;
        public PocketEventType eventType;

        public ScrubICPocketEventArgs(int position0, PocketEventType eventType)
        {
            this.position0 = position0;
            this.eventType = eventType;
        }
    }
}
