using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace TordaNia
{
    #region MoabGridControl

    /// <summary>
    /// MoabGridControl is a grid of cubies.
    /// </summary>
    public class MoabGridControl : UserControl
    {
        // MoabGridControl
        private MoabCell[] cells; // cubies
        /// <summary>
        /// Track bar units, equal to pixels of grid height. 0 means closed.
        /// </summary>
        private int openPosition; // open position of door
        private TrackBar trackBarOpen;  // track bar that opens and closes the door
        private byte rows = 5;        // number of rows
        private byte columns = 6;     // number of columns
        private Bitmap[] bitmapCubies; // cubie representations
        private int dragStartPosition = -1; // drag start position index (mouse move)
        private int dragPosition = -1;     // drag position index (dragover)
        /// <summary>
        /// -1 means no target, 0 means notify on every change, and any other value is a one-shot
        /// target in OpenPositionRange units.
        /// </summary>
        private int notifyPosition = -1;
        private Cubie moveCubie;
        private Cubie dragCubie;
        private int dragButton;
        /// <summary>
        /// 0 means no drag cubie has been loaded for the current drag.
        /// </summary>
        private byte dragSize;
        private string dropFile = string.Empty; // media file being dropped (mouse move)
        private readonly ContextMenu cellMenu; // context menu on unoccupied cells
        private readonly ContextMenu cubieMenu; // context menu on occupied cells
        private readonly ContextMenu dropMenu; // context menu shown on a right-button drop
        private readonly MenuItem menuItemPaste; // command to paste cubie
        private readonly MenuItem menuItemCopy;  // command to copy cubie
        private readonly MenuItem menuItemInsert; // insert cubie
        private readonly MenuItem menuItemCloseCubie; // close cubie
        private readonly MenuItem menuItemDelete; // delete cubie
        private readonly MenuItem menuItemForceOpen; // force cubie open
        private readonly MenuItem menuItemForceRelease; // force cubie release
        private readonly ColorMap ReleasedColorMap;
        private readonly ColorMap FailedColorMap;
        private PocketType _pocketType = PocketType.Legacy; // cubie type
        private IList<IList<byte>> _allowedWidths = new List<IList<byte>> { new List<byte> { 1, 2, 3 }, new List<byte> { 1, 2, 3, 5 } }; // allowed cubie widths for the pocket type
        private byte[] _allowedHeights = { 1 };   // allowed cubie heights for the pocket type
        private bool drawOpenPositionShade = true;  // whether door has opened
        private int _selection = -1;          // current selected cell
        private byte deviceOpenPosition;
        /// <summary>
        /// Copied into bytes 2 and 3 of the GetCubieInfo reply.
        /// </summary>
        private readonly byte[] CubieHardwareVersion = new byte[] { 2, 1 };  // cubie hardware version
        /// <summary>
        /// 18 quarter inches is 4.5 inches per row. The facia adds 4, which is 1 inch.
        /// </summary>
        private readonly int FullHeightCubieDepthInQuarterInches = 18;     // full height cubie depth
        private readonly int FaciaDepthInQuarterInches = 4;     // cubie facia depth
        private readonly ToolTip toolTipGrid;  // tooltip for the grid control
        private bool bDropMenuUsed = false;      // whether the drop menu has been used

        /// <summary>
        /// Constructor. Sets up back color, appearance of grid, grid cells, bitmaps, and context menus.
        /// </summary>
        public MoabGridControl()
        {
            // Create cells and define their behavior
            this.InitializeCells();
            // The control paints every pixel in OnPaint, so double buffering with all painting in
            // WM_PAINT avoids flicker.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            // Create bitmaps for each of the cubies (by width)
            this.CreateCubieBitmaps();

            // Set up context menus
            // show if press mouse-right on empty space
            toolTipGrid = new System.Windows.Forms.ToolTip();
            toolTipGrid.AutomaticDelay = 250;
            toolTipGrid.AutoPopDelay = 5000;
            toolTipGrid.InitialDelay = 250;
            toolTipGrid.ReshowDelay = 50;
            toolTipGrid.SetToolTip(this, "Right Click for Menu");

            this.cellMenu = new ContextMenu();
            this.menuItemPaste = new MenuItem("Paste", new EventHandler(this.PasteCubie_Clicked));
            this.menuItemPaste.Enabled = false;
            this.cellMenu.MenuItems.Add(this.menuItemPaste);
            this.cellMenu.MenuItems.Add("-");
            this.cellMenu.MenuItems.Add(new MenuItem("Create Cubie", new EventHandler(this.CreateCubie_Clicked)));
            this.cellMenu.MenuItems.Add(new MenuItem("Failures", new EventHandler(this.Failures_Clicked)));

            // show if press mouse-right on a cubie
            this.cubieMenu = new ContextMenu();
            this.menuItemDelete = new MenuItem("Delete Cubie", new EventHandler(this.DeleteCubie_Clicked));
            this.cubieMenu.MenuItems.Add(this.menuItemDelete);
            this.menuItemInsert = new MenuItem("Latch Cubie", new EventHandler(this.InsertCubie_Clicked));
            this.cubieMenu.MenuItems.Add(this.menuItemInsert);
            this.menuItemInsert.Visible = false;
            this.menuItemCloseCubie = new MenuItem("Close Cubie", new EventHandler(this.CloseCubie_Clicked));
            this.cubieMenu.MenuItems.Add(this.menuItemCloseCubie);
            this.menuItemCloseCubie.Visible = false;
            this.menuItemForceOpen = new MenuItem("Force Open", new EventHandler(this.ForceOpen_Clicked));
            this.cubieMenu.MenuItems.Add(this.menuItemForceOpen);
            this.menuItemForceOpen.Visible = false;
            this.menuItemForceRelease = new MenuItem("Force Release", new EventHandler(this.ForceRelease_Clicked));
            this.cubieMenu.MenuItems.Add(this.menuItemForceRelease);
            this.menuItemForceRelease.Visible = false;
            this.cubieMenu.MenuItems.Add("-");
            this.cubieMenu.MenuItems.Add(new MenuItem("Properties", new EventHandler(this.CubieProperties_Clicked)));
            this.cubieMenu.MenuItems.Add(new MenuItem("Failures", new EventHandler(this.Failures_Clicked)));

            // show for drag-drops
            this.dropMenu = new ContextMenu();
            this.menuItemCopy = new MenuItem("Copy Here", new EventHandler(this.CopyCubie_Clicked));
            this.dropMenu.MenuItems.Add(this.menuItemCopy);
            this.menuItemCopy.Visible = false;
            this.dropMenu.MenuItems.Add("Move Here", new EventHandler(this.MoveCubie_Clicked));
            this.dropMenu.MenuItems.Add("-");
            this.dropMenu.MenuItems.Add("Cancel", new EventHandler(this.CancelDrag_Clicked));

            // Without this the control receives none of the drag events used for moving cubies
            // between grids.
            this.AllowDrop = true;

            // ColorMap for failure and release conditions
            ReleasedColorMap = new ColorMap();
            // Only white pixels are recoloured, so borders and icons keep their colours.
            ReleasedColorMap.OldColor = Color.White;
            ReleasedColorMap.NewColor = Color.Yellow;
            FailedColorMap = new ColorMap();
            FailedColorMap.OldColor = Color.White;
            FailedColorMap.NewColor = Color.Pink;
        }

        /// <summary>
        /// Configure the grid.
        /// </summary>
        public void Configure(byte rows, byte columns, PocketType pocketType, IList<IList<byte>> allowedWidths, byte[] allowedHeights, TrackBar openTrackBar, byte openPositionRange)
        {
            // Rows and columns come first so that the track bar, set last, takes its Maximum from
            // the final grid height. Setting Rows or Columns rebuilds the cells and discards any
            // cubies.
            this.Rows = rows;
            this.Columns = columns;
            this.PocketType = pocketType;
            this.OpenPositionRange = openPositionRange;
            // Width lists are parallel to allowedHeights: entry i holds the ascending widths
            // allowed for height i.
            this._allowedWidths = allowedWidths;
            this._allowedHeights = allowedHeights;
            this.SetOpenTrackBar(openTrackBar);
        }

        /// <summary>
        /// Initialize cells in the grid.
        /// </summary>
        private void InitializeCells()
        {
            int cellCount = this.CellCount;

            cells = new MoabCell[cellCount];
            for (int i = 0; i < cellCount; i++)
                cells[i] = new MoabCell(this, i);
        }

        /// <summary>
        /// Populate grid with decoys.
        /// </summary>
        public void PopulateGrid()
        {
            foreach (MoabCell cell in cells)
                if (!cell.Occupied)
                {
                    // Each free cell gets a width 1 cubie of the first allowed height. Covered
                    // cells count as occupied and are skipped.
                    cell.Cubie = new Cubie(this._pocketType, 1, _allowedHeights[0], Cubie.GetNextSerialNumber(this._pocketType));
                    cell.InsertCubie();
                    this.Invalidate();
                    // Repainting and waiting 200 ms per cubie shows the grid filling one cell at a
                    // time on the UI thread. For example, 30 free cells take about 6 seconds.
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(200);
                }
        }

        /// <summary>
        /// Currently selected cell; raises SelectedCubieChanged when it changes.
        /// </summary>
        private int Selection
        {
            get { return this._selection; }
            set
            {
                int oldSelection = this._selection;
                this._selection = value;
                // The event indexes cells with the new value, so a change must always be to a
                // valid cell index and never to -1.
                if (oldSelection != this._selection)
                    this.OnSelectedCubieChanged(this._selection, this.cells[this._selection].Cubie);
            }
        }

        /// <summary>
        /// What kind of device we are?
        /// </summary>
        public PocketType PocketType
        {
            get { return this._pocketType; }
            set
            {
                this._pocketType = value;
                this.CreateCubieBitmaps();
            }
        }

        /// <summary>
        /// Default size of grid control.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return DefaultGridSize; }
        }

        /// <summary>
        /// Keep the grid at its default size and realign the open track bar.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            // The size is forced back to the grid size, so the control cannot be resized from
            // outside. The track bar is then realigned to the new bounds.
            this.Size = this.DefaultGridSize;
            this.SetOpenTrackBar(this.trackBarOpen);
            this.Invalidate();
        }

        /// <summary>
        /// Number of rows in the grid.
        /// </summary>
        public byte Rows
        {
            get { return this.rows; }
            set
            {
                this.rows = value;
                // Setting Size triggers OnSizeChanged, which realigns the track bar before the
                // cells are rebuilt.
                this.Size = this.DefaultGridSize;
                this.InitializeCells();
            }
        }

        /// <summary>
        /// Number of columns in the grid.
        /// </summary>
        public byte Columns
        {
            get { return this.columns; }
            set
            {
                this.columns = value;
                this.Size = this.DefaultGridSize;
                this.InitializeCells();
            }
        }

        /// <summary>
        /// Number of cubies in the grid.
        /// </summary>
        public int CellCount
        {
            get { return this.rows * this.columns; }
        }

        /// <summary>
        /// Maximum open position of the cover.
        /// </summary>
        public byte OpenPositionRange
        {
            get { return this.openPositionRange; }
            set { this.openPositionRange = value; }
        }
        private byte openPositionRange = 85; // grid's open position range

        /// <summary>
        /// Default size of cubies.
        /// </summary>
        public Size DefaultCellSize
        {
            get { return new Size(46, 68); }
        }

        /// <summary>
        /// Get grid size.
        /// </summary>
        public Size DefaultGridSize
        {
            // The extra pixel lets the right and bottom border lines of the last cells fit. For
            // example, 6 columns by 5 rows gives 277 × 341.
            get { return new Size(DefaultCellSize.Width * this.columns + 1, DefaultCellSize.Height * this.rows + 1); }
        }

        /// <summary>
        /// Occurs when a Cubie is selected or de-selected.
        /// </summary>
        /// <remarks>This event values MoabEvent.Empty for both de-selection and closing a Cubie; be careful that one does not
        /// disable the client control when the client is not really closed.</remarks>
        public event MoabEventHandler SelectedCubieChanged;

        /// <summary>
        /// Occurs when the Door is closed without a specific concerned Cubie.
        /// </summary>
        public event MoabEventHandler Closed;

        /// <summary>
        /// Occurs when the Cubie is latched (electrically connected).
        /// </summary>
        public event MoabEventHandler CubieInserted;

        /// <summary>
        /// Occurs when the Cubie is released (electronically disconnected).
        /// </summary>
        public event MoabEventHandler CubieRemoved;

        /// <summary>
        /// Occurs when the Cubie lid is explicitly opened.
        /// </summary>
        public event MoabEventHandler CubieOpened;

        /// <summary>
        /// Occurs when the Cubie lid is locked closed.
        /// </summary>
        public event MoabEventHandler CubieClosed;

        /// <summary>
        /// Occurs when door opens to target position.
        /// </summary>
        public event MoabEventHandler AtTarget;

        /// <summary>
        /// Add cubie to the grid at position specified.
        /// </summary>
        public void AddCubie(Cubie cubie, int position1)
        {
            // position1 is one-based. No space check is made, and the cubie is latched at once,
            // raising CubieInserted.
            this.cells[position1 - 1].Cubie = cubie;
            this.cells[position1 - 1].InsertCubie();
        }

        /// <summary>
        /// Close all cubies.
        /// </summary>
        public void CloseAllCubies()
        {
            for (int i = 0; i < this.CellCount; i++)
                this.cells[i].CloseCubie();
        }

        /// <summary>
        /// Open the door to the notify position.
        /// </summary>
        public void OpenToNotifyPosition()
        {
            if (this.notifyPosition != -1)
                this.trackBarOpen.Value = Math.Min((int)(this.notifyPosition * ((float)this.trackBarOpen.Maximum / this.OpenPositionRange)) + 1, this.trackBarOpen.Maximum);
        }

        /// <summary>
        /// Paste from clipboard to device. 
        /// </summary>
        public bool OnPaste(bool checkOnly)
        {
            bool paste = false;

            if (this.Selection == -1) return (paste);
            IDataObject d = Clipboard.GetDataObject();
            if (d != null && d.GetDataPresent(DataFormats.FileDrop))
            {
                string[] sa = (string[])d.GetData(DataFormats.FileDrop);
                // Only the first clipboard file is used, and its extension must equal
                // Cubie.Extension exactly.
                if (Path.GetExtension(sa[0]) == Cubie.Extension)
                {
                    Cubie cubie = new Cubie();
                    if (cubie.FromFile(sa[0]) && !this.cells[this.Selection].Occupied && this.CanDropOrPasteCubie(this.Selection, cubie, this.moveCubie))
                    {
                        paste = true;
                        if (!checkOnly)
                            this.InsertCubie(this.Selection, cubie, PyxiSimForm.Options.Cubie.insertOnDrop);
                    }
                }
            }
            return (paste);
        }

        /// <summary>
        /// Scan from clipboard to device.
        /// </summary>
        public bool OnScan(bool checkOnly)
        {
            bool scan = false;

            if (this.Selection == -1) return (scan);
            IDataObject d = Clipboard.GetDataObject();
            if (d != null && d.GetDataPresent(DataFormats.FileDrop))
            {
                string[] sa = (string[])d.GetData(DataFormats.FileDrop);
                if (Path.GetExtension(sa[0]) == Cubie.Extension)
                {
                    Cubie cubie = new Cubie();
                    if (cubie.FromFile(sa[0]))
                    {
                        CubieFormatter fmt = new CubieFormatter(cubie);
                        if (fmt.Deserialize())
                        {
                            scan = true;
                            if (!checkOnly)
                                VirtualScanner.Keys = fmt.BarcodeLabelKeys;
                        }
                    }
                }
            }
            return (scan);
        }

        /// <summary>
        /// Insert a cubie into specified grid position.
        /// </summary>
        private void InsertCubie(int position0, Cubie cubie, bool latch)
        {
            // Allocate a unique serial number for the cubie
            if (!PyxiSimForm.Options.Cubie.AllowDuplicateSerialNumbers(cubie.Type) && SerialNumberManager.SerialNumberIsAllocated(cubie.SerialNumber))
                cubie.SerialNumber = Cubie.GetNextSerialNumber(cubie.Type);

            // Copy the cubie to the position.
            cells[position0].Cubie = cubie;
            // The cell is filled before Selection changes, so SelectedCubieChanged carries the new
            // cubie.
            this.Selection = position0;
            if (latch) cells[this.Selection].InsertCubie();
            this.Invalidate();
        }

        // Raise an event to indicate a cubie has been inserted.
        private void OnCubieInserted(int position0, Cubie cubie)
        {
            if (this.CubieInserted != null)
            {
                MoabEvent e = new MoabEvent(position0 + 1, cubie, this.cells[position0].GetCubieStatus(null));
                this.CubieInserted(this, e);
            }
        }

        // Raise an event to indicate the selected MOAB cubie has changed.
        private void OnSelectedCubieChanged(int position0, Cubie cubie)
        {
            if (this.SelectedCubieChanged != null)
            {
                MoabEvent e = new MoabEvent(position0 + 1, cubie, this.cells[position0].GetCubieStatus(null));
                this.SelectedCubieChanged(this, e);
            }
        }

        // Raise an event to indicate that a cubie has been removed.
        private void OnCubieRemoved(int position0, Cubie cubie)
        {
            if (this.CubieRemoved != null)
            {
                MoabEvent e = new MoabEvent(position0 + 1, cubie, this.cells[position0].GetCubieStatus(null));
                this.CubieRemoved(this, e);
            }
        }

        // Raise an event to indicate a cubie lid was locked closed.
        private void OnCubieClosed(int position0, Cubie cubie)
        {
            if (this.CubieClosed != null)
            {
                MoabEvent e = new MoabEvent(position0 + 1, cubie, this.cells[position0].GetCubieStatus(null));
                this.CubieClosed(this, e);
            }
        }

        // Raise an event to indicate a cubie lid was explicitly opened.
        private void OnCubieOpened(int position0, Cubie cubie)
        {
            if (this.CubieOpened != null)
            {
                MoabEvent e = new MoabEvent(position0 + 1, cubie, this.cells[position0].GetCubieStatus(null));
                this.CubieOpened(this, e);
            }
        }

        #region Context Menu Handlers

        private void PasteCubie_Clicked(object sender, EventArgs e)
        {
            this.OnPaste(false);
        }

        private void CreateCubie_Clicked(object sender, EventArgs e)
        {
            using (CubieFactory dlg = new CubieFactory(this.PocketType, this.GetCubieWidthLists(this.Selection, null), this._allowedHeights))
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    this.cells[this.Selection].Cubie = dlg.Cubie;
                    if (PyxiSimForm.Options.Cubie.insertOnDrop)
                        this.cells[this.Selection].InsertCubie();
                }
            }
        }

        private void DeleteCubie_Clicked(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete the cubie?", "Delete Cubie", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                Cubie cubie = this.cells[this.Selection].Cubie;
                this.cells[this.Selection].Cubie = null;
                this.cells[this.Selection].CellState = CellState.None;
                cubie.ReleaseSerialNumber();
                this.OnCubieRemoved(this.Selection, cubie);
                // Selection does not change here, so the setter would not raise the event. It is
                // raised directly with a null cubie.
                this.OnSelectedCubieChanged(this.Selection, null);
            }
        }

        private void InsertCubie_Clicked(object sender, EventArgs e)
        {
            this.cells[this.Selection].InsertCubie();
        }

        private void CloseCubie_Clicked(object sender, EventArgs e)
        {
            this.cells[this.Selection].CloseCubie();
        }

        private void ForceOpen_Clicked(object sender, EventArgs e)
        {
            Cubie cubie = this.cells[this.Selection].Cubie;
            cubie.Open = true;
            // The lid is opened even when unlatched, but the event is raised only for a latched
            // cubie.
            if ((this.cells[this.Selection].CellState & CellState.LatchedAndComm) != 0)
                this.OnCubieOpened(this.cells[this.Selection].ConnectorPosition, cubie);
            this.Invalidate();
        }

        private void ForceRelease_Clicked(object sender, EventArgs e)
        {
            // The cubie stays in the cell after release, and only the latch flag is cleared.
            this.cells[this.Selection].CellState &= ~CellState.LatchedAndComm;
            this.OnCubieRemoved(this.cells[this.Selection].ConnectorPosition, this.cells[this.Selection].Cubie);
            this.Invalidate();
        }

        private void CubieProperties_Clicked(object sender, EventArgs e)
        {
            PyxiSimForm.Options.GetCubiePropertiesViewer(cells[this.Selection].Cubie).Show();
        }

        private void Failures_Clicked(object sender, EventArgs e)
        {
            MoabCellFailureConditionsForm form = new MoabCellFailureConditionsForm();
            form.FailureConditions = this.cells[this.Selection].FailureConditions;
            if (form.ShowDialog() == DialogResult.OK)
                this.cells[this.Selection].FailureConditions = form.FailureConditions;
        }

        #endregion

        // Check if we can place a cubie at the specified position. Excludes the optionally specified
        // cubie when searching for open positions.

        private bool CanDropOrPasteCubie(int position0, Cubie cubie, Cubie ignoreCubie)
        {
            // The cubie must match the grid's pocket type, have an allowed height and fit the free
            // run of cells from the target rightwards.
            if (cubie.Type != this.PocketType || Enumerable.Any<byte>(this._allowedHeights, h => h == cubie.Height) == false)
                return (false);

            return (cubie.Width <= GetMaxWidth(GetOpenPositions(position0, ignoreCubie), cubie.Height));
        }

        // Calculate the number of open positions starting at position0 and that don' have ignoreCubie there.

        private byte GetOpenPositions(int position0, Cubie ignoreCubie)
        {
            // The starting cell always counts, and counting stops at the first occupied cell or
            // the row end. For example, with 6 columns at cell 8, cells 9 to 11 are checked; if
            // cell 10 is occupied, the result is 2.
            byte openPositions = 1;

            for (int i = 1, spaceCount = this.Columns - (position0 % this.Columns) - 1; i <= spaceCount; i++)
            {
                // Cells covered by ignoreCubie count as free, so a cubie can be moved onto cells
                // it already covers.
                if (this.cells[position0 + i].Occupied && this.cells[position0 + i].Cubie != ignoreCubie)
                    break;

                openPositions++;
            }

            return (openPositions);
        }

        // Return the maximum width of a cubie that can fit with this many open positions ahead.

        public byte GetMaxWidth(int openPositions, byte height)
        {
            byte maxWidth = 0;

            int heightIndex = Array.FindIndex(this._allowedHeights, h => h == height);
            if (heightIndex != -1)
            {
                // Widths are assumed ascending, and the scan stops at the first width that does
                // not fit. For example, {1, 2, 3, 5} with 4 open positions gives 3. An unknown
                // height or no fitting width gives 0.
                foreach (byte w in this._allowedWidths[heightIndex])
                {
                    if (w > openPositions)
                        break;

                    maxWidth = w;
                }
            }

            return (maxWidth);
        }

        // Generate a list of widths that will fit in the empty space at the current location.

        private IList<IList<byte>> GetCubieWidthLists(int position0, Cubie ignoreCubie)
        {
            byte openPositions = this.GetOpenPositions(position0, ignoreCubie);
            List<IList<byte>> list = new List<IList<byte>>();
            foreach (IList<byte> family in this._allowedWidths)
            {
                List<byte> fittingWidths = new List<byte>();
                foreach (byte width in family)
                {
                    // Each family is cut at the first width that does not fit, so a family can
                    // become an empty list. The families stay in their configured order.
                    if (width > openPositions)
                        break;

                    fittingWidths.Add(width);
                }
                list.Add(fittingWidths);
            }

            return (list);
        }

        // Create bitmaps for cubies of widths 1, 2, 3, and 5, to simplify drawing.

        private void CreateCubieBitmaps()
        {
            // This reads cells 0 to 4, so at least five cells must exist before it runs. The
            // 5-wide size is correct only when those five cells share a row.
            Rectangle rect12 = Rectangle.Union(this.cells[0].Rectangle, this.cells[1].Rectangle);
            Rectangle rect123 = Rectangle.Union(rect12, this.cells[2].Rectangle);
            Rectangle rect15 = Rectangle.Union(this.cells[0].Rectangle, this.cells[4].Rectangle);
            this.bitmapCubies = new Bitmap[4];
            this.bitmapCubies[0] = this.CreateCubieBitmap(this.cells[0].Rectangle.Size, 1);
            this.bitmapCubies[1] = this.CreateCubieBitmap(rect12.Size, 2);
            this.bitmapCubies[2] = this.CreateCubieBitmap(rect123.Size, 3);
            this.bitmapCubies[3] = this.CreateCubieBitmap(rect15.Size, 5);
        }

        private Bitmap CreateCubieBitmap(Size size, byte pocketWidth)
        {
            // Removing 3 pixels leaves room for the cell border. Bitmaps are drawn 2 pixels in,
            // leaving 1 pixel before the next border. For example, 46 × 68 becomes 43 × 65.
            Rectangle cubieRect = new Rectangle(0, 0, size.Width - 3, size.Height - 3);
            Bitmap bitmap = new Bitmap(cubieRect.Size.Width, cubieRect.Size.Height);
            Graphics g = Graphics.FromImage(bitmap);

            switch (this.PocketType)
            {
                case PocketType.Legacy: // Render cubie as classic
                    g.Clear(Color.White);
                    Pen borderPen = new Pen(Color.FromArgb(208, 185, 172), 2f);
                    g.DrawRectangle(borderPen, Rectangle.Inflate(cubieRect, -1, -1));
                    g.DrawLine(Pens.DarkGray, 5, 5, 5, cubieRect.Height - 10);
                    g.DrawLine(Pens.DarkGray, 5, 5, cubieRect.Width - 6, 5);
                    g.DrawLine(Pens.LightGray, 5, cubieRect.Height - 10, cubieRect.Width - 6, cubieRect.Height - 10);
                    Icon icon = new Icon(this.GetType(), "Pyxis.ico");
                    g.DrawImage(icon.ToBitmap(), cubieRect.Width / 2 - 5, cubieRect.Height - 15, 10, 10);
                    break;

                default: // Render cubie as DRASTIC
                    g.Clear(Color.Gray);
                    Color borderColor = Color.FromArgb(156, 139, 129);
                    borderPen = new Pen(borderColor, 2f);
                    g.DrawRectangle(borderPen, Rectangle.Inflate(cubieRect, -1, -1));
                    g.FillRectangle(new SolidBrush(Color.White), Rectangle.Inflate(cubieRect, -2, -2));
                    // For width 2 the dark mark sits at a quarter of the width, otherwise at the
                    // centre. For example, width 1 gives 43 / 2 - 10 = 11, and width 2 gives 89 /
                    // 2 / 2 - 10 = 12.
                    g.FillRectangle(new SolidBrush(Color.FromArgb(25, 25, 25)), new Rectangle(cubieRect.Width / 2 / (pocketWidth == 2 ? 2 : 1) - 10, cubieRect.Height - 15, 20, 10));
                    break;
            }
            g.Dispose();

            return (bitmap);
        }

        public byte NotifyPosition
        {
            set
            {
                this.notifyPosition = value;

                // Either the door is moved to the target now, or the current position is checked
                // so that an already-reached target fires at once.
                if (PyxiSimForm.Options.Cubie.autoSetOpenToNotify)
                    this.OpenToNotifyPosition();
                else
                    this.CheckNotifyPosition();
            }
        }

        /// <summary>
        /// Paint the grid.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            // Draw cubies.
            Graphics g = pe.Graphics;
            // Cells are drawn from highest to lowest index, so an owner cell is drawn after the
            // covered cells to its right. Its wider bitmap then lies on top of their borders and
            // numbers.
            for (int i = this.CellCount - 1; i >= 0; i--)
                cells[i].Draw(g);
            // The selection outline and the drag preview are drawn after all cells so that they
            // stay on top.
            if (this.Selection != -1) cells[this.Selection].DrawSelected(g);
            if (this.dragPosition != -1) cells[this.dragPosition].DrawDragCubie(g);

            if (this.drawOpenPositionShade)
            {
                Rectangle shadedRect = this.ClientRectangle;
                // openPosition is in track bar units, and the track bar Maximum equals the grid
                // height in pixels. So the shade covers the part not yet exposed. For example,
                // openPosition 85 on a 341-pixel grid shades the top 256 pixels.
                shadedRect.Height -= this.openPosition;
                HatchBrush brush = new HatchBrush(HatchStyle.Percent50, Color.FromArgb(25, 200, 200, 200));
                g.FillRectangle(brush, shadedRect);
                brush.Dispose();
            }
        }

        /// <summary>
        /// Returns true if door is opened.
        /// </summary>
        public bool IsOpen
        {
            get { return this.openPosition != 0; }
        }

        /// <summary>
        /// Open the door.
        /// </summary>
        public void Open()
        {
            this.trackBarOpen.Enabled = true;
            // A closed door opens to a quarter of its travel. For example, a Maximum of 341 gives
            // 85.
            if (this.trackBarOpen.Value == 0)
                this.trackBarOpen.Value = this.trackBarOpen.Maximum / 4;
        }

        /// <summary>
        /// Close the door.
        /// </summary>
        public void Close()
        {
            this.trackBarOpen.Enabled = false;
            if (this.trackBarOpen.Value != 0)
                this.trackBarOpen.Value = 0;
        }

        /// <summary>
        /// Return status.
        /// </summary>
        public byte Status
        {
            get
            {
                return (byte)(this.openPosition == 0 ? 0 : 1);
            }
        }

        /// <summary>
        /// Return status of each cubie.
        /// </summary>
        public byte[] GetAllCubieStatus()
        {
            byte[] statusArray = new byte[cells.Length];
            foreach (MoabCell cell in cells)
                cell.GetCubieStatus(statusArray);
            return statusArray;
        }

        /// <summary>
        /// Get cubie status.
        /// </summary>
        public byte GetCubieStatus(int position1)
        {
            if (position1 == 0) return 0;
            int position0 = position1 - 1;
            return cells[position0].GetCubieStatus(null);
        }

        /// <summary>
        /// Get cubie height.
        /// </summary>
        public byte GetCubieHeight(int position1)
        {
            int position0 = position1 - 1;
            // Public positions are one-based. A position of 0 is rejected first, so cells[-1] is
            // never read. Only a latched connector cell answers.
            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
                return 0;

            return cells[position0].Cubie.Height;
        }

        /// <summary>
        /// Format the cubie.
        /// </summary>
        public ErrorCode Format(int position1, out ushort maxFileSize)
        {
            int position0 = position1 - 1;
            ErrorCode ec = ErrorCode.Success;
            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
            {
                ec = ErrorCode.CubieCommError;
                maxFileSize = 0;
                return ec;
            }
            Cubie cubie = cells[position0].Cubie;
            maxFileSize = PocketFileSystemManager.Format(cubie);
            return ec;
        }

        /// <summary>
        /// Get cubie file information.
        /// </summary>
        public ErrorCode GetFileInformation(int position1, byte fileNumber, out PocketFileInformation fileInfo)
        {
            int position0 = position1 - 1;
            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
            {
                fileInfo = new PocketFileInformation { FileNumber = fileNumber };
                return ErrorCode.CubieCommError;
            }
            return PocketFileSystemManager.GetFileInformation(cells[position0].Cubie, fileNumber, out fileInfo);
        }

        /// <summary>
        /// Delete cubie file.
        /// </summary>
        public ErrorCode DeleteFile(int position1, byte fileNumber)
        {
            int position0 = position1 - 1;
            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
                return ErrorCode.CubieCommError;
            return PocketFileSystemManager.DeleteFile(cells[position0].Cubie, fileNumber);
        }

        /// <summary>
        /// Read cubie file.
        /// </summary>
        public ErrorCode ReadFile(int position1, byte fileNumber, out byte[] data)
        {
            int position0 = position1 - 1;
            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
            {
                data = null;
                return ErrorCode.CubieCommError;
            }
            return PocketFileSystemManager.ReadFile(cells[position0].Cubie, fileNumber, out data);
        }

        /// <summary>
        /// Write cubie file.
        /// </summary>
        public ErrorCode WriteFile(int position1, byte fileNumber, ushort fileOffset, ushort fileSize, byte[] dataBytes)
        {
            int position0 = position1 - 1;
            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
                return ErrorCode.CubieCommError;
            return PocketFileSystemManager.WriteFile(cells[position0].Cubie, fileNumber, fileOffset, fileSize, dataBytes);
        }

        /// <summary>
        /// Retrieve cubie information. Used for locating cubie.
        /// </summary>
        public ErrorCode GetCubieInfo(int position1, out byte[] info)
        {
            // The reply is always 17 bytes. Hardware version goes at offsets 2 and 3 and the
            // serial number at 6 to 13 in machine byte order; everything else stays 0, including
            // the whole reply on failure.
            info = new byte[17]; // Answer request for information
            int position0 = position1 - 1;
            ErrorCode ec = ErrorCode.Success;

            if (position1 == 0 || cells[position0].IsConnectorPosition == false || (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
            {
                ec = ErrorCode.CubieCommError;
                return ec;
            }
            Cubie cubie = cells[position0].Cubie;
            this.CubieHardwareVersion.CopyTo(info, 2);
            BitConverter.GetBytes((ulong)cubie.SerialNumber).CopyTo(info, 6);
            return ec;
        }

        public bool IsExposed(int position0)
        {
            // For example, positions 0 to 5 need depth 22 (18 + 4) and positions 6 to 11 need
            // depth 40, both in ComputeOpenPosition units.
            int openDepth = ((position0 / 6) + 1) * this.FullHeightCubieDepthInQuarterInches + this.FaciaDepthInQuarterInches; // From the back of the drawer to the front of the facia in quarter inches

            return this.ComputeOpenPosition() >= openDepth;
        }

        /// <summary>
        /// Check if a cubie lid can be popped.
        /// </summary>
        public ErrorCode CanPopCubieLid(int position1, bool ignoreDrawerPosition)
        {
            int position0 = position1 - 1;

            // Is drawer closed?
            ErrorCode ec = ErrorCode.Success;
            // A Legacy grid always requires the door open. Other types may skip the door and depth
            // checks with ignoreDrawerPosition.
            if (this.IsOpen == false && (this.PocketType == PocketType.Legacy || !ignoreDrawerPosition))
            {
                ec = ErrorCode.DeviceClosed;
            }
            // Check that the drawer is exposed to the required depth
            else if (this.PocketType == PocketType.DaVinci && !ignoreDrawerPosition && this.IsExposed(position1 - 1) == false)
            {
                ec = ErrorCode.CubieNotExposed;
            }
            // Is at least one cubie connected?
            else if (position1 == 0 || cells[position0].IsConnectorPosition == false)
            {
                ec = ErrorCode.CubieCommError;
            }
            else if (cells[position0].Cubie.Open)
            {
                ec = ErrorCode.LidAlreadyOpen;
            }

            // Yes, we can so send back the opportunity
            return (ec);
        }

        /// <summary>
        /// Pop cubie lid.
        /// </summary>
        public ErrorCode PopCubieLid(int position1, bool ignoreDrawerPosition)
        {
            int position0 = position1 - 1;

            // Check for fail condition
            ErrorCode ec = ErrorCode.Success;
            // Failure conditions are kept on the owner cell and are checked before any
            // precondition, so a simulated failure wins. ec carries the failure's error.
            if(position1 != 0 && (this.cells[this.cells[position0].LeftMostPosition].FailureConditions.ShouldFail(MoabCellFailureType.Open, out ec) 
            || this.cells[this.cells[position0].LeftMostPosition].FailureConditions.ShouldFail(MoabCellFailureType.GroundFault, out ec)))
                return (ec);

            // Can we? If so, do it.
            if ((ec = this.CanPopCubieLid(position1, ignoreDrawerPosition)) == ErrorCode.Success)
            {
                Cubie cubie = cells[position0].Cubie;

                // Wait for the pop cubie lid to finish
                System.Threading.Thread.Sleep(this._pocketType == PocketType.Legacy ? 2000 : 500);

                // It's popped 'cause this is virtual device.
                cubie.Open = true;
                this.Invalidate();
            }

            // We didn't because one of the preconditions wasn't met. Send back the error condition
            return (ec);
        }

        /// <summary>
        /// Release cubie so it can be removed.
        /// </summary>
        public ErrorCode PopCubie(int position1, bool unconditional)
        {
            int position0 = position1 - 1;

            // Check for fail condition
            ErrorCode ec = ErrorCode.Success;
            if (position1 != 0 && this.cells[this.cells[position0].LeftMostPosition].FailureConditions.ShouldFail(MoabCellFailureType.Release, out ec))
                return (ec);

            // Is there a pocket at this position or to the left if it's a connector position?
            if (position1 != 0 && (unconditional || cells[position0].Cubie != null && (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) != 0))
            {
                this.cells[this.cells[position0].LeftMostPosition].CellState &= ~CellState.LatchedAndComm;
                this.Invalidate();
            }
            else
                ec = ErrorCode.CubieCommError;

            return (ec);
        }

        public ErrorCode ReadCubie(int position1, ushort offset, byte[] data)
        {
            int position0 = position1 - 1;

            // Check for fail condition
            ErrorCode ec = ErrorCode.Success;
            bool lowBattery;
            // A Read failure that leaves ec at Success simulates low battery. The read still goes
            // ahead, but the first byte is inverted so the data arrives corrupt instead of as an
            // error.
            if ((lowBattery = position1 != 0 && this.cells[this.cells[position0].LeftMostPosition].FailureConditions.ShouldFail(MoabCellFailureType.Read, out ec)) && ec != ErrorCode.Success)
                return (ec);

            // Is there a pocket at this position or to the left if it's a connector position?
            if (position1 != 0 && cells[position0].Cubie != null && (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) != 0)
            {
                // Array.Copy throws if offset plus data.Length runs past the cubie memory.
                Array.Copy(cells[position0].Cubie.Memory, offset, data, 0, data.Length);

                // If the "low battery" is being simulated, return a corrupt data response
                if (lowBattery)
                    data[0] = unchecked((byte)~data[0]);
            }
            else
                ec = ErrorCode.CubieCommError;

            return (ec);
        }

        public ErrorCode WriteCubie(int position1, ushort offset, byte[] data)
        {
            int position0 = position1 - 1;

            // Check for fail condition
            ErrorCode ec = ErrorCode.Success;
            if (position1 != 0 && this.cells[this.cells[position0].LeftMostPosition].FailureConditions.ShouldFail(MoabCellFailureType.Write, out ec))
                return (ec);

            // Is there a pocket at this position or to the left if it's a connector position?
            if (position1 != 0 && cells[position0].Cubie != null && (cells[cells[position0].LeftMostPosition].CellState & CellState.LatchedAndComm) != 0)
                data.CopyTo(cells[position0].Cubie.Memory, offset);
            else
                ec = ErrorCode.CubieCommError;

            return (ec);
        }

        #region Open TrackBar Support
        public void SetOpenTrackBar(TrackBar trackBar)
        {
            if (trackBar == null)
            {
                // Without a track bar no shade is drawn, and methods that use trackBarOpen must
                // not be called.
                this.drawOpenPositionShade = false;
                return;
            }

            this.drawOpenPositionShade = true;
            trackBar.Enabled = false;
            trackBar.TickFrequency = 0;
            trackBar.Minimum = 0;
            trackBar.SmallChange = 1;
            trackBar.Orientation = Orientation.Vertical;
            trackBar.TickStyle = TickStyle.TopLeft;
            trackBar.Maximum = this.Size.Height;
            trackBar.SetBounds(this.Location.X + this.Size.Width, this.Location.Y - 12, trackBar.Size.Width, this.Size.Height + 24, BoundsSpecified.All);
            trackBar.ValueChanged += new EventHandler(this.trackBar_ValueChanged);
            // Maximum equals the grid height, so one track bar unit is one pixel of door travel.
            // The bar spans 12 pixels beyond the grid above and below.
            this.trackBarOpen = trackBar;
        }

        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            if (this.openPosition != this.trackBarOpen.Value)
            {
                this.openPosition = this.trackBarOpen.Value;
                this.Invalidate();

                // Reaching 0 raises Closed and disables the bar, so the door stays closed until
                // Open enables it again.
                if (this.openPosition == 0)
                {
                    if (this.Closed != null)
                        this.Closed(this, MoabEvent.Empty);
                    this.trackBarOpen.Enabled = false;
                }
                else
                    this.CheckNotifyPosition();
            }
        }

        private void CheckNotifyPosition()
        {
            byte openPosition = this.ComputeOpenPosition();
            // A notify position of 0 fires AtTarget on every change of the computed position and
            // stays armed. Any other value fires once, when the door reaches or passes it, and is
            // then disarmed to -1.
            if ((this.notifyPosition == 0 && openPosition != this.deviceOpenPosition) || (this.notifyPosition != -1 && openPosition >= this.notifyPosition))
            {
                if (this.AtTarget != null)
                    this.AtTarget(this, MoabEvent.Empty);

                if (this.notifyPosition != 0)
                    this.notifyPosition = -1;
            }

            // The last computed position is remembered so that notify position 0 can detect a
            // change.
            this.deviceOpenPosition = openPosition;
        }

        public byte ComputeOpenPosition()
        {
            if (this.openPosition == 0)
                return 0;

            // Track bar units are scaled to 0..OpenPositionRange and truncated. For example, Value
            // 170 of Maximum 341 with range 85 gives 42.37, which becomes 42.
            return (byte)((float)this.trackBarOpen.Value / (float)this.trackBarOpen.Maximum * this.OpenPositionRange);
        }
        #endregion
        
        #region Drag-Drop Support
        /// <summary>
        /// Return cell grid location based on mouse event e.
        /// </summary>
        protected int MouseEventCell(Point p)
        {
            for (int position0 = 0; position0 < this.CellCount; position0++)
                if (cells[position0].Rectangle.Contains(p))
                    return position0;
            return -1;
        }
        #endregion
        
        #region Mouse Move Event (Initiates Cubie Drag and Drop)
        /// <summary>
        /// Trigger mouse down event.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            int dragFrom = this.MouseEventCell(new Point(e.X, e.Y));
            // A start position is recorded only on an occupied cell, so empty cells never begin a
            // drag.
            if (dragFrom != -1 && cells[dragFrom].Occupied)
                this.dragStartPosition = dragFrom;
        }

        /// <summary>
        /// Trigger mouse move event.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            int dragTo = this.MouseEventCell(new Point(e.X, e.Y));
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                // A drag begins only once the pointer leaves the start cell while a button is
                // held, and only for a cubie that is not latched. The source cubie is written to a
                // temp file, and DoDragDrop blocks until the drop ends.
                if (this.dragStartPosition != -1 && dragStartPosition != dragTo && (cells[cells[this.dragStartPosition].LeftMostPosition].CellState & CellState.LatchedAndComm) == 0)
                {
                    string[] saPasteList = new string[1];
                    // The source cubie is recorded so that the space check at the target treats
                    // the cells it already covers as free.
                    this.moveCubie = this.cells[this.dragStartPosition].Cubie;
                    saPasteList[0] = this.cells[this.dragStartPosition].Cubie.ToFile();
                    DataObject d = new DataObject(DataFormats.FileDrop, saPasteList);
                    this.DoDragDrop(d, DragDropEffects.Copy | DragDropEffects.Move);
                    // A missing drag file means a receiving grid took the cubie as a move and
                    // deleted the file. If this grid still has a start position, the move went
                    // elsewhere, so the source is emptied here. Otherwise the leftover temp file
                    // is removed.
                    if (!File.Exists(saPasteList[0]))
                    {
                        if (this.dragStartPosition != -1)
                        {
                            this.cells[this.dragStartPosition].Cubie.ReleaseSerialNumber();
                            this.cells[this.dragStartPosition].Cubie = null;
                            this.OnSelectedCubieChanged(this.Selection, null);
                        }
                    }
                    else File.Delete(saPasteList[0]);
                    // After a right-button drop, the drop menu's handlers run after DoDragDrop has
                    // returned and still need the start position. So it is kept until EndDrag or
                    // the next mouse-up.
                    if (this.bDropMenuUsed == false)
                        this.dragStartPosition = -1;
                }
            }
        }
        #endregion

        #region Drag Event (Drop)
        /// <summary>
        /// Handle drag-over and drop of a cubie file, that is, drag-drop between devices.
        /// </summary>
        protected void HandleDragEvent(DragEventArgs e, bool drop)
        {
            // Key state is recorded only while dragging over, because the buttons are already up
            // at drop time. A value of 2 means the right button alone, which opens the drop menu;
            // any other value performs a move directly.
            if (!drop) this.dragButton = e.KeyState;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] saPasteList = (string[])e.Data.GetData(DataFormats.FileDrop);
                if (Path.GetExtension(saPasteList[0]) == Cubie.Extension)
                {
                    int dragTo = this.MouseEventCell(this.PointToClient(new Point(e.X, e.Y)));
                    if (dragTo != -1)
                    {
                        // A dragSize of 0 means the dragged cubie has not been loaded yet. It is
                        // read from the file once per drag, and EndDrag resets it to 0.
                        if (this.dragSize == 0)
                        {
                            this.dragCubie = new Cubie();
                            this.dragCubie.FromFile(saPasteList[0]);
                            this.dragSize = this.dragCubie.Width;
                        }
                        if (this.dragPosition != dragTo)
                        {
                            this.dragPosition = dragTo; this.Invalidate();
                        }

                        if (this.dragCubie.Type == this.PocketType && this.dragSize != 0 && this.CanDropOrPasteCubie(dragTo, this.dragCubie, this.moveCubie))
                        {
                            // A target is accepted when it is free or is covered by the cubie
                            // being moved. Otherwise the preview is removed and the drop is
                            // refused.
                            if (!cells[dragTo].Occupied || cells[dragTo].Cubie == this.moveCubie)
                            {
                                if (drop)
                                {
                                    this.dropFile = saPasteList[0];
                                    if (dragButton == 2)
                                    {
                                        // This tests whether the target range overlaps the source
                                        // range, and Copy is hidden when it does. For example, a
                                        // width 3 cubie starting at 6 and dropped at 7 gives 6 + 2
                                        // >= 7, so Copy is hidden. Dropped at 9, it gives 8 < 9,
                                        // so Copy is shown.
                                        if (((this.dragPosition < this.dragStartPosition) && (this.dragPosition + (dragSize - 1) >= this.dragStartPosition)) ||
                                            ((this.dragPosition >= this.dragStartPosition) && (this.dragStartPosition + (dragSize - 1) >= this.dragPosition)))
                                        {
                                            this.menuItemCopy.Visible = false;
                                        }
                                        else this.menuItemCopy.Visible = true;
                                        bDropMenuUsed = true;
                                        this.dropMenu.Show(this, this.PointToClient(new Point(e.X, e.Y)));
                                    }
                                    else
                                        MoveCubie_Clicked(null, null);
                                }
                                else
                                    e.Effect = DragDropEffects.Copy | DragDropEffects.Move;
                                // Returning here keeps the preview at the accepted cell.
                                return;
                            }
                        }
                        this.dragPosition = -1;
                        e.Effect = DragDropEffects.None;
                    }
                }
            }
        }
        #endregion
        
        #region Drag Menu Event Handlers
        private void CopyCubie_Clicked(object sender, EventArgs e)
        {
            // Within this grid the source cubie is cloned. A drop from a file uses the loaded
            // cubie instead, with a new serial number when the file's number is already allocated
            // more than once.
            if (this.dragStartPosition != -1 && this.dragPosition != -1)
                this.cells[this.dragPosition].Cubie = this.cells[dragStartPosition].Cubie.Clone();
            else
            {
                // If copying from a file then reallocate a serial number when the one on the file has been used
                // already to eliminate serial number collisions.
                if (!PyxiSimForm.Options.Cubie.allowCubieDuplicateSerialNumbers && SerialNumberManager.AllocationsWithSerialNumber(this.dragCubie.SerialNumber) > 1)
                {
                    this.dragCubie.ReleaseSerialNumber();
                    this.dragCubie.SerialNumber = Cubie.GetNextSerialNumber(this.dragCubie.Type);
                }

                this.cells[this.dragPosition].Cubie = this.dragCubie;
                // Clearing dragCubie keeps EndDrag from releasing the serial number of the cubie
                // just placed.
                this.dragCubie = null;
            }

            this.Selection = this.dragPosition;
            if (PyxiSimForm.Options.Cubie.insertOnDrop)
                this.cells[this.Selection].InsertCubie();
            this.Invalidate();
            this.EndDrag();
        }

        private void MoveCubie_Clicked(object sender, EventArgs e)
        {
            if (this.dragStartPosition != -1 && this.dragPosition != -1)
            {
                Cubie cubie = this.cells[dragStartPosition].Cubie;
                // The source must be cleared before the destination is set. Clearing resets the
                // links of the source's covered cells. If the destination were set first while it
                // was still a covered cell, the setter would forward to the source owner. For
                // example, moving width 3 from cell 6 to cell 7 would rewrite cell 6 instead of
                // cell 7.
                this.cells[dragStartPosition].Cubie = null;
                this.cells[dragPosition].Cubie = cubie;
                // Resetting the start position keeps OnMouseMove, after DoDragDrop returns, from
                // clearing the source cell a second time.
                this.dragStartPosition = -1;
            }
            else
            {
                // If moving from a file then reallocate a serial number when the one on the file has been used
                // already to eliminate serial number collisions. This makes the file name no longer serve as
                // a serial number, but the same will be true when adopted by the physical device.
                if (!PyxiSimForm.Options.Cubie.allowCubieDuplicateSerialNumbers && SerialNumberManager.AllocationsWithSerialNumber(this.dragCubie.SerialNumber) > 1)
                {
                    this.dragCubie.ReleaseSerialNumber();
                    this.dragCubie.SerialNumber = Cubie.GetNextSerialNumber(this.dragCubie.Type);
                }

                this.cells[this.dragPosition].Cubie = this.dragCubie;
                this.dragCubie = null;
            }
            // Deleting the dropped file tells the grid the drag came from that this was a move.
            // That grid then clears its source cell and releases the serial number.
            if (this.dropFile != string.Empty) File.Delete(this.dropFile);
            this.Selection = this.dragPosition;
            if (PyxiSimForm.Options.Cubie.insertOnDrop)
                this.cells[this.Selection].InsertCubie();
            this.Invalidate();
            this.EndDrag();
        }

        private void CancelDrag_Clicked(object sender, EventArgs e)
        {
            this.dragCubie.ReleaseSerialNumber();
            this.dragCubie = null;
            this.EndDrag();
        }

        private void EndDrag()
        {
            // A cubie still held here was never placed, so its serial number is given back.
            if (this.dragCubie != null)
                this.dragCubie.ReleaseSerialNumber();

            this.bDropMenuUsed = false;
            this.dragPosition = -1;
            // Resetting dragSize makes the next drag load its cubie from the file again.
            this.dragSize = 0;
            this.Invalidate();
        }
        #endregion
        
        #region Overridden Event Handlers
        /// <summary>
        /// Overridden: Drag-drop event handler.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
            this.HandleDragEvent(e, true);
        }

        /// <summary>
        /// Overridden: Drag-drop event handler, enter cell graphical state.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs e)
        {
            this.HandleDragEvent(e, false);
        }

        /// <summary>
        /// Overridden: Drag-drop event handler, leave cell graphical state.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            this.EndDrag();
        }

        /// <summary>
        /// Overridden: Drag-drop event handler, handle drag to cell.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            this.HandleDragEvent(e, false);
        }

        /// <summary>
        /// Trigger mouse up event.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.dragStartPosition = -1;
            int position0 = this.MouseEventCell(new Point(e.X, e.Y));
            if (position0 == -1) return;
            // Selecting the owner cell makes every menu action operate on the cell that holds the
            // cubie and its state.
            this.Selection = this.cells[position0].LeftMostPosition;
            this.Invalidate();

            if (e.Button == MouseButtons.Right)
            {
                if (this.cells[this.Selection].Occupied == false)
                {
                    // A dry run of the paste decides whether Paste is enabled.
                    this.menuItemPaste.Enabled = this.OnPaste(true);
                    cellMenu.Show(this, new Point(e.X, e.Y));
                }
                else
                {
                    // Latch is offered only when unlatched and Force Release only when latched.
                    // Close is shown only when the lid is open, while Delete and Force Open are
                    // shown only when it is closed.
                    menuItemInsert.Visible = (this.cells[this.Selection].CellState & CellState.LatchedAndComm) == 0;
                    menuItemForceRelease.Visible = !menuItemInsert.Visible;
                    menuItemDelete.Visible = menuItemForceOpen.Visible = !(menuItemCloseCubie.Visible = this.cells[this.Selection].Cubie.Open);
                    cubieMenu.Show(this, new Point(e.X, e.Y));
                } 
            }
        }
        #endregion
        
        #region Save and Restore Cell State Support
        ///<summary>
        ///Save cell state support.
        ///</summary>
        public void SaveState(SerializationInfo info)
        {
            info.AddValue("Cells", this.cells);
        }

        /// <summary>
        /// Restore cell state support.
        /// </summary>
        public void LoadState(SerializationInfo info)
        {
            cells = (MoabCell[])info.GetValue("Cells", typeof(MoabCell[]));
        }

        /// <summary>
        /// Fix references in each of the cells to the grid. Serialization nulls these so without this method a save and load of a grid
        /// results in a grid lacking cells.
        /// </summary>
        public void FixupCells()
        {
            foreach (MoabCell cell in this.cells)
            {
                // The grid reference is not serialized, so it must be restored before any cell
                // touches the grid.
                cell.grid = this;
                cell.FailureConditions.Cell = cell;
                
                // Move expensive reserve to here
                Cubie cubie = cell.Cubie;
                if (cubie != null)
                    cubie.ReserveSerialNumber();
            }
        }
        #endregion
        
        #region MoabCell (Nested Class)
        /// <summary>
        /// MoabCell has the properties of a cubie.
        /// </summary>
        [Serializable]
        internal class MoabCell : ISerializable
        {
            #region MoabCell (Properties)
            /// <summary>
            /// The grid reference is excluded from serialization and is restored by FixupCells
            /// after loading.
            /// </summary>
            [NonSerialized] // Avoid changing the version ID since this is always set to the grid besides, the grid refers to the cell.
            public MoabGridControl grid;
            private readonly int position0;
            internal int link;
            private Rectangle rect;
            private bool selected;
            private Cubie cubie;
            private CellState state;
            private static readonly Bitmap bitmapLocked;
            private static readonly Bitmap bitmapUnlocked;

            /// <summary>
            /// Static constructor for initialization
            /// </summary>
            static MoabCell()
            {
                // The icons load from resources scoped to PyxiSimForm's namespace.
                Icon lockedIcon = new Icon(typeof(PyxiSimForm), "locked.ico");
                bitmapLocked = lockedIcon.ToBitmap();
                Icon unlockedIcon = new Icon(typeof(PyxiSimForm), "unlocked.ico");
                bitmapUnlocked = unlockedIcon.ToBitmap();
            }

            /// <summary>
            /// Additional condition of the MoabCell
            /// </summary>
            private MoabCellFailureConditions failureConditions = new MoabCellFailureConditions();
            #endregion

            /// <summary>
            /// Initializes a new instance of the MoabCell class from scratch.
            /// </summary>
            public MoabCell(MoabGridControl grid, int position0)
            {
                this.grid = grid;
                this.position0 = position0;
                this.failureConditions.Cell = this;
                this.CalculateRectangle();
            }

            /// <summary>
            /// Notification that failure conditions changes.
            /// </summary>
            public void FailureConditionsChanged()
            {
                this.grid.Invalidate();
            }

            #region MoabCell (Implementation of ISerializable)
            /// <summary>
            /// Initializes a new instance of the MoabCell class from deserialization.
            /// </summary>
            public MoabCell(SerializationInfo info, StreamingContext context)
            {
                // A deserialized cell has no grid until FixupCells runs. Its rectangle is the
                // stored one, not recalculated.
                this.position0 = (int)info.GetValue("position0", typeof(int));
                this.link = (int)info.GetValue("link", typeof(int));
                this.rect = (Rectangle)info.GetValue("rect", typeof(Rectangle));
                this.selected = (bool)info.GetValue("selected", typeof(bool));
                this.cubie = (Cubie)info.GetValue("cubie", typeof(Cubie));
                this.state = (CellState)info.GetValue("state", typeof(CellState));
                this.failureConditions = (MoabCellFailureConditions)info.GetValue("failureConditions", typeof(MoabCellFailureConditions));
            }

            /// <summary>
            /// Serialize MoabCell.
            /// </summary>
            /// <param name="info">The SerializationInfo to populate with data</param>
            /// <param name="context">The destination for this serialization.</param>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("position0", this.position0);
                info.AddValue("link", this.link);
                info.AddValue("rect", this.rect);
                info.AddValue("selected", this.selected);
                info.AddValue("cubie", this.cubie);
                info.AddValue("state", this.state);
                info.AddValue("failureConditions", this.failureConditions);
            }
            #endregion

            /// <summary>
            /// Get cubie status
            /// </summary>
            public byte GetCubieStatus(byte[] statusArray)
            {
                byte status = 0;
                ErrorCode ec;

                // Only the connector cell of a communicating cubie reports status. Other cells,
                // and cells under a NotCommunicating failure, return 0 without writing to the
                // array, leaving its entry unchanged.
                if (this.IsConnectorPosition == false || this.Cubie == null || this.grid.cells[this.LeftMostPosition].FailureConditions.ShouldFail(MoabCellFailureType.NotCommunicating, out ec))
                    return (status);

                // Status: ____ ____ ____ ____
                //               |    > width
                //              |   > open flag
                //             > status flag

                if ((this.grid.cells[this.LeftMostPosition].CellState & CellState.LatchedAndComm) != 0)
                {
                    // The low bits hold the width, with the communication and lid flags ORed in.
                    // For example, a latched, open width 2 cubie gives 2 | CommunicationStatus |
                    // LidStatus.
                    status = this.Cubie.Width;
                    status |= CubieStatusMask.CommunicationStatus; // Set the status flag.
                    if (this.Cubie.Open) status |= CubieStatusMask.LidStatus;
                }
                // The array is indexed by zero-based position, so entry i describes public
                // position i + 1.
                if (statusArray != null) statusArray[position0] = status;
                return status;
            }

            /// <summary>
            /// Additional condition of the MoabCell
            /// </summary>
            public MoabCellFailureConditions FailureConditions
            {
                get { return this.failureConditions; }
                set
                {
                    this.failureConditions = value;
                    this.FailureConditionsChanged();
                }
            }

            /// <summary>
            /// Get left most position of MoabCell in case it has neighbors
            /// </summary>
            public int LeftMostPosition
            {
                // link is 0 on the owner and negative on covered cells, so this always yields the
                // owner's index.
                get { return this.position0 + this.link; }
            }

            /// <summary>
            /// Get position of the connector (connectors plug into this)
            /// </summary>
            public int ConnectorPosition
            {
                get { return this.LeftMostPosition + (this.Cubie != null ? this.Cubie.ConnectorOffset : 0); }
            }

            /// <summary>
            /// Is this MoabCell a connector position
            /// </summary>
            public bool IsConnectorPosition
            {
                // The connector cell is the one whose link equals minus the connector offset. For
                // example, a cubie at cell 6 with ConnectorOffset 1 has its connector at cell 7,
                // which has link -1.
                get { return this.Cubie != null && this.link == -this.Cubie.ConnectorOffset; }
            }

            /// <summary>
            /// Get the cubie in the MoabCell
            /// </summary>
            public Cubie Cubie
            {
                get
                {
                    if (this.link != 0) return this.grid.cells[this.position0 + this.link].Cubie;
                    return this.cubie;
                }
                set
                {
                    // Only the owner cell, with link 0, stores the cubie. The following width-1
                    // cells get link -1, -2, … back to it. For example, a width 3 cubie at cell 6
                    // sets cell 7 to -1 and cell 8 to -2. When null is assigned, the old cubie's
                    // width is used to reset those links to 0, so null may only be assigned while
                    // this cell holds a cubie.
                    if (this.link == 0)
                    {
                        int oldWidth = (value == null) ? this.cubie.Width : value.Width;
                        this.cubie = value;
                        for (byte offset = 1; offset < oldWidth; offset++)
                            this.grid.cells[this.position0 + offset].link = (cubie != null) ? -offset : 0;
                        this.grid.Invalidate();
                    }
                    else
                        this.grid.cells[this.position0 + this.link].Cubie = value;
                }
            }

            /// <summary>
            /// Is the MoabCell currently occupied?
            /// </summary>
            public bool Occupied
            {
                // Covered cells count as occupied even though their own cubie field is null.
                get { return (this.cubie != null || this.link != 0); }
            }

            /// <summary>
            /// Get and set cell cubie state
            /// </summary>
            public CellState CellState
            {
                get { return this.state; }
                set
                {
                    CellState oldState = this.state;
                    this.state = value;
                    if (oldState != this.state) this.grid.Invalidate();
                }
            }

            /// <summary>
            /// Close the lid of the MoabCell
            /// </summary>
            public void CloseCubie()
            {
                // This reads the cell's own cubie field, so only the owner cell acts.
                // CloseAllCubies can therefore visit every cell without closing a cubie twice.
                if (this.cubie != null && this.cubie.Open)
                {
                    // Check for fail condition on close command
                    ErrorCode ec;
                    bool openCubie = this.failureConditions.ShouldFail(MoabCellFailureType.Close, out ec);

                    // Modify (maybe) the open property until the user clears the failure condition
                    this.cubie.Open = openCubie;
                    
                    // Is there a device connected?
                    if ((this.CellState & CellState.LatchedAndComm) != 0)
                    {
                        // It's closed so notify
                        this.grid.OnCubieClosed(this.ConnectorPosition, this.cubie);

                        if (openCubie) /* Simulate that the cubie couldn't close */
                        {
                            // Fake out an open event
                            this.grid.OnCubieOpened(this.ConnectorPosition, this.cubie);
                        }
                    }
                    this.grid.Invalidate();
                }
            }

            /// <summary>
            /// Insert cubie into the MoabCell (connected = true). 
            /// </summary>
            public void InsertCubie()
            {
                // Put cubie in place before event because event might ask for properties to alloc a new serial number
                this.CellState |= CellState.LatchedAndComm;

                // Events carry the connector position, because only that cell reports a non-zero
                // status. The On… raisers add 1 to it.
                this.grid.OnCubieInserted(this.ConnectorPosition, this.cubie);
            }

            #region MoabCell Drawing and other Support Methods    
            /// <summary>
            /// Returns the rectangle of each cell.
            /// </summary>
            public Rectangle Rectangle
            {
                get { return this.rect; }
            }

            /// <summary>
            /// Calculates the rectangle of each cell.
            /// </summary>
            public void CalculateRectangle()
            {
                int rows = this.grid.Rows;
                int cols = this.grid.Columns;
                int width = this.grid.DefaultCellSize.Width;
                int height = this.grid.DefaultCellSize.Height;
                this.rect.X = (this.position0 % cols) * width;
                // Rows are flipped so that position 0 sits in the bottom row. For example, with 5
                // rows of height 68, position 0 gets Y = 272 and position 6 gets Y = 204.
                this.rect.Y = ((rows - (this.position0 / cols) - 1) * height);
                this.rect.Height = height;
                this.rect.Width = width;
            }

            /// <summary>
            /// Draw the cell.
            /// </summary>
            public void Draw(Graphics g)
            {
                // Draw a border
                if (this.selected)
                {
                    // This cubie is selected. Expand to cover multiple cells.
                    Rectangle rectSelected = this.rect;
                    if (this.cubie != null && this.cubie.Width > 1) rectSelected.Width *= this.cubie.Width;
                    rectSelected.Offset(1, 1);
                    rectSelected.Height--;
                    rectSelected.Width--;
                    g.DrawRectangle(new Pen(Color.Blue, 2f), rectSelected);
                }
                else
                    g.DrawRectangle(Pens.Black, this.rect);

                // Draw the cell also (not on the cubie, though)
                StringFormat stringFormat = new StringFormat();
                stringFormat.LineAlignment = stringFormat.Alignment = StringAlignment.Center;
                if (this.failureConditions.type == MoabCellFailureType.None)
                    g.DrawString(Convert.ToString(this.position0 + 1), this.grid.Font, new SolidBrush(this.grid.ForeColor), this.rect, stringFormat);
                else
                    g.DrawString(Convert.ToString(this.position0 + 1), this.grid.Font, new SolidBrush(Color.Red), this.rect, stringFormat);

                // Draw a cubie
                if (this.cubie != null && this.cubie.Width >= 1)
                {
                    ImageAttributes imageAttributes = new ImageAttributes();
                    // The released tint takes precedence over the failure tint. Both recolour only
                    // the white pixels of the bitmap.
                    if ((this.state & CellState.LatchedAndComm) == 0)
                    {
                        // Released but not ejected
                        imageAttributes.SetRemapTable(new ColorMap[] { this.grid.ReleasedColorMap }, ColorAdjustType.Bitmap);
                    }
                    else if (this.failureConditions.type != MoabCellFailureType.None)
                    {
                        // Failure condition
                        imageAttributes.SetRemapTable(new ColorMap[] { this.grid.FailedColorMap }, ColorAdjustType.Bitmap);
                    }
                    // Widths 1, 2, 3 and 5 map to bitmap indexes 0, 1, 2 and 3. For example, width
                    // 5 gives 5 - 2 = 3.
                    Bitmap bitmapCube = this.grid.bitmapCubies[this.cubie.Width - (this.cubie.Width == 5 ? 2 : 1)];
                    g.DrawImage(bitmapCube, new Rectangle(this.rect.X + 2, this.rect.Y + 2, bitmapCube.Width, bitmapCube.Height), 0, 0, bitmapCube.Width, bitmapCube.Height, GraphicsUnit.Pixel, imageAttributes);
                    g.DrawImage(this.cubie.Open ? bitmapUnlocked : bitmapLocked, this.rect.X + 2 + bitmapCube.Width / 2 - 10, this.rect.Y + 2 + bitmapCube.Height / 2 - 10, 20, 20);
                }
            }

            public void DrawSelected(Graphics g)
            {
                // This cubie is selected. Expand to cover multiple cells.
                Rectangle rectSelected = this.rect;
                // A 2-pixel pen offset by 1 and shrunk by 1 stays inside the cell border. The
                // width is multiplied only on the owner cell, which holds the cubie field.
                if (this.cubie != null && this.cubie.Width > 1) rectSelected.Width *= this.cubie.Width;
                rectSelected.Offset(1, 1);
                rectSelected.Height--;
                rectSelected.Width--;
                g.DrawRectangle(new Pen(Color.Blue, 2f), rectSelected);
            }

            public void DrawDragCubie(Graphics g)
            {
                Bitmap bitmapCube = this.grid.bitmapCubies[this.grid.dragSize - (this.grid.dragSize == 5 ? 2 : 1)];
                ImageAttributes ImgAtt = new ImageAttributes();
                ColorMatrix clrMatrix = new ColorMatrix();
                clrMatrix.Matrix00 = clrMatrix.Matrix11 = clrMatrix.Matrix22 = 1.0f;
                // Half alpha draws the drag preview translucent over the cell.
                clrMatrix.Matrix33 = 0.5f;
                ImgAtt.SetColorMatrix(clrMatrix);
                g.DrawImage(bitmapCube, new Rectangle(rect.X + 2, rect.Y + 2, bitmapCube.Width, bitmapCube.Height),
                    0, 0, bitmapCube.Width, bitmapCube.Height, GraphicsUnit.Pixel, ImgAtt);
                ImgAtt.Dispose();
            }
            #endregion
        }
        #endregion
        
        #region CellState (Enum)
        /// <summary>
        /// CellState enum.
        /// </summary>
        [Flags]
        public enum CellState
        {
            /// <summary>
            /// No cell state set.
            /// </summary>
            None = 0x00,

            /// <summary>
            /// Latched and communicating.
            /// </summary>
            LatchedAndComm = 0x01
        }
        #endregion
    }
    #endregion
}
