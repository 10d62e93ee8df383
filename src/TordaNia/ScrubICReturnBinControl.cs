/*
 * A flat button that simulates a return bin with a lock, a door and left and right garment
 * troughs. A left click toggles the door, and a right click shows a context menu whose items are
 * rebuilt from the current state each time it pops up. Every assignment to Open raises
 * ReturnBinException events. Closing the door also reports the door closing, can relock the bin,
 * and reports and clears any garments. GetStatus packs the same state into one status byte.
 * OnPaint draws an open bin as a split white box with the lock icon and garment icons instead of
 * the normal button face.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

namespace TordaNia
{
    public class ScrubICReturnBinControl : Button
    {
        private bool unlocked;
        private MenuItem miForceOpen;
        private MenuItem miInsertRemoveLeft;
        private MenuItem miInsertRemoveRight;
        private bool open;
        private MenuItem miClose;
        private MenuItem miOpen;
        private bool itemLeft;
        private bool itemRight;
        private ReturnBinTimeout binTimeout;

        private Bitmap lockedIcon = Properties.Resources.locked;
        private Bitmap unlockedIcon = Properties.Resources.unlocked;
        /// <summary>
        /// Converted from the icon resource once per control, so painting reuses the same bitmap.
        /// </summary>
        private Bitmap garmentIcon = Properties.Resources.GarmentSet.ToBitmap();
        private ContextMenu rbMenu = new ContextMenu();
        /// <summary>
        /// Defaults to true, so closing the door relocks the bin until SetControl says otherwise.
        /// </summary>
        private bool autoLockOnClose = true;

        /// <summary>
        /// Starts locked with a silver face; once Unlocked is assigned, the face switches to green
        /// or dark gray and never returns to silver.
        /// </summary>
        public ScrubICReturnBinControl()
        {
            FlatStyle = FlatStyle.Flat;
            BackColor = Color.Silver;
            Text = "Return Bin";
            Image = lockedIcon;
            ImageAlign = ContentAlignment.BottomCenter;

            Click += new EventHandler(ScrubICReturnBinControl_Click);

            // set up the return bin menu
            rbMenu.Popup += new EventHandler(rbMenu_Popup);

            // The popup handler shows Force Open only while the bin is closed and locked, and Open
            // only while it is closed and unlocked.
            miForceOpen = new MenuItem("Force Open");
            miForceOpen.Click += new EventHandler(miForceOpen_Click);

            miOpen = new MenuItem("Open");
            miOpen.Click += new EventHandler(miOpen_Click);

            miClose = new MenuItem("Close");
            miClose.Click += new EventHandler(miClose_Click);

            miInsertRemoveLeft = new MenuItem("Insert garment left side");
            miInsertRemoveLeft.Click += new EventHandler(miInsertRemoveLeft_Click);

            miInsertRemoveRight = new MenuItem("Insert garment right side");
            miInsertRemoveRight.Click += new EventHandler(miInsertRemoveRight_Click);

            rbMenu.MenuItems.Add(miOpen);
            rbMenu.MenuItems.Add(miClose);
            rbMenu.MenuItems.Add(miForceOpen);
            rbMenu.MenuItems.Add(miInsertRemoveLeft);
            rbMenu.MenuItems.Add(miInsertRemoveRight);
        }

        /// <summary>
        /// Goes through the private Open setter so the door events fire, the same as a left click.
        /// </summary>
        void miOpen_Click(object sender, EventArgs e)
        {
            Open = true;
        }

        void miClose_Click(object sender, EventArgs e)
        {
            Open = false;
        }

        /// <summary>
        /// Handle the user setting the autoLockOnClose and return bin timeout settings
        /// </summary>
        /// <param name="autoLockOnClose"></param>
        /// <param name="timeout"></param>
        public void SetControl(bool autoLockOnClose, ReturnBinTimeout timeout)
        {
            this.autoLockOnClose = autoLockOnClose;
            this.binTimeout = timeout;
        }

        /// <summary>
        /// Only the right button is handled here; the left button reaches the Click handler
        /// instead. The menu is placed at the mouse position, relative to this control.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // check for right click and show context menu
            if (e.Button == MouseButtons.Right)
            {
                rbMenu.Show(this, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// The popup hides both garment items while the door is closed, so garments can only be
        /// inserted or removed with the door open.
        /// </summary>
        void miInsertRemoveRight_Click(object sender, EventArgs e)
        {
            ItemRight = !ItemRight;
        }

        void miInsertRemoveLeft_Click(object sender, EventArgs e)
        {
            ItemLeft = !ItemLeft;
        }


        /// <summary>
        /// Opens the door without touching Unlocked, so the bin can be open while still locked.
        /// </summary>
        void miForceOpen_Click(object sender, EventArgs e)
        {
            Open = true;
        }

        /// <summary>
        /// Runs just before the menu appears, so each item's visibility and wording always match
        /// the current open, unlocked and trough state.
        /// </summary>
        void rbMenu_Popup(object sender, EventArgs e)
        {
            if (open)
            {
                miClose.Visible = true;
                miForceOpen.Visible = miOpen.Visible = false;
                miInsertRemoveLeft.Visible = miInsertRemoveRight.Visible = true;

                if (itemLeft) { miInsertRemoveLeft.Text = "Remove garment left side"; }
                else { miInsertRemoveLeft.Text = "Insert garment left side"; }

                if (itemRight) { miInsertRemoveRight.Text = "Remove garment right side"; }
                else { miInsertRemoveRight.Text = "Insert garment right side"; }
            }
            else
            {
                miClose.Visible = false;
                // While the door is closed, exactly one of Open and Force Open is visible, chosen
                // by the lock state.
                miOpen.Visible = Unlocked;
                miForceOpen.Visible = !Unlocked;
                miInsertRemoveLeft.Visible = miInsertRemoveRight.Visible = false;
            }
        }

        public event ReturnBinExceptionEventHandler ReturnBinException;
        /// <summary>
        /// Fire the ReturnBinException event.
        /// </summary>
        /// <param name="cause"></param>
        /// <param name="garmentCause"></param>
        private void OnReturnBinException(ReturnBinExceptionCause cause, ReturnBinGarmentCause garmentCause)
        {
            if (ReturnBinException != null)
            {
                ReturnBinException(this, new ReturnBinExceptionEventArgs(cause, garmentCause));
            }
        }

        /// <summary>
        /// Return whether anything is in the left trough
        /// </summary>
        public bool ItemLeft 
        {
            get { return itemLeft; }
            // The private setter repaints because OnPaint draws a garment icon for each full
            // trough while the door is open.
            private set { itemLeft = value; Invalidate(); }
        }

        /// <summary>
        /// Return whether anything is in the right trough
        /// </summary>
        public bool ItemRight
        {
            get { return itemRight; }
            private set { itemRight = value; Invalidate(); }
        }

        /// <summary>
        /// The setter runs its full logic on every assignment, even when the value does not change.
        /// On close, it raises events in this order: door closed; then, with autoLockOnClose, it
        /// relocks and reports that the latch closed; then it reports any deposited garments. For
        /// example, closing with both troughs full raises ItemDepositedOrStuck once, with both side
        /// flags set, and empties both troughs.
        /// </summary>
        public bool Open
        {
            get { return open; }
            private set
            {
                open = value;
                if (!open)
                {
                    // The literal 0 converts to any enum, giving a garment cause with no flags.
                    OnReturnBinException(ReturnBinExceptionCause.BinDoorClosed, 0);
                    if (autoLockOnClose)
                    {
                        Unlocked = false;
                        OnReturnBinException(ReturnBinExceptionCause.BinLatchUnexpectedlyClosed, 0);
                    }

                    ReturnBinGarmentCause garmentCause = ReturnBinGarmentCause.None;
                    if (ItemLeft)
                    {
                        ItemLeft = false;
                        garmentCause |= ReturnBinGarmentCause.ItemDepositedLeftSide;
                    }
                    if (ItemRight)
                    {
                        ItemRight = false;
                        garmentCause |= ReturnBinGarmentCause.ItemDepositedRightSide;
                    }

                    // Raised only when at least one trough held a garment when the door closed.
                    if (garmentCause != ReturnBinGarmentCause.None)
                    {
                        OnReturnBinException(ReturnBinExceptionCause.ItemDepositedOrStuck, garmentCause);
                    }
                }
                else
                {
                    OnReturnBinException(ReturnBinExceptionCause.BinDoorOpened, 0);
                }
                Invalidate();
            }
        }
        /// <summary>
        /// The setter is public and raises no event; it only changes the icon and the face color,
        /// then repaints.
        /// </summary>
        public bool Unlocked
        {
            get { return unlocked; }
            set
            {
                unlocked = value;
                Image = unlocked ? unlockedIcon : lockedIcon;
                BackColor = unlocked ? Color.Green : Color.DarkGray;
                Invalidate();
            }
        }

        public void Unlock()
        {
            Unlocked = true;
        }

        public void Lock()
        {
            Unlocked = false;
        }

        /// <summary>
        /// BinPresent is always set. An open door sets both BinOpen and BinLatchUnlocked, whatever
        /// the lock state. For example, an unlocked, closed bin with a garment on the left gives
        /// BinPresent, BinLatchEnergized and ItemInLeftBin.
        /// </summary>
        public byte GetStatus()
        {
            ReturnBinStatus rbStatus = ReturnBinStatus.BinPresent;

            if (Unlocked) { rbStatus = rbStatus | ReturnBinStatus.BinLatchEnergized; }
            if (Open)
            {
                rbStatus = rbStatus | ReturnBinStatus.BinOpen | ReturnBinStatus.BinLatchUnlocked;
            }

            if (ItemLeft) { rbStatus = rbStatus | ReturnBinStatus.ItemInLeftBin; }
            if (ItemRight) { rbStatus = rbStatus | ReturnBinStatus.ItemInRightBin; }
            
            return (byte)rbStatus;
        }

        /// <summary>
        /// A closed, locked bin ignores clicks. An open bin can always be closed, even while locked
        /// after Force Open.
        /// </summary>
        private void ScrubICReturnBinControl_Click(object sender, EventArgs e)
        {
            if (open || unlocked)
                Open = !open;
        }

        /// <summary>
        /// Hidden from the designer's property grid; the get and set just pass through to the base
        /// Text.
        /// </summary>
        [
        Browsable(false)
        ]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #region PaintStuff
        /// <summary>
        /// An open bin is drawn entirely here. A closed bin falls back to the normal button
        /// painting, which shows Text and the lock image.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            if (open)
            {
                Rectangle area = new Rectangle(new Point(0,0), this.Size);

                Graphics g = pe.Graphics;

                g.FillRectangle(Brushes.White, area);

                // Shrinks the box by one pixel in each direction, because DrawRectangle covers
                // Width+1 by Height+1 pixels and would otherwise lose its right and bottom edges.
                area.Height--;
                area.Width--;

                g.DrawRectangle(Pens.Black, area);

                // A vertical divider splits the box into left and right troughs, inset 3 pixels
                // from the top and bottom.
                int x = area.X + (area.Width / 2);
                int y1 = area.Y + 3;
                int y2 = area.Y + area.Height - 3; 

                g.DrawLine(Pens.Black, x, y1, x, y2);

                Bitmap bmp = unlocked ? unlockedIcon : lockedIcon;
                x = area.X + (area.Width/2) - (bmp.Width/2);
                int y = area.Y + (area.Height/2) - (bmp.Height/2);

                g.DrawImage(bmp, x, y);

                if (itemLeft)
                {
                    // Each garment icon is centered in its half of the box. For a 100x60 control,
                    // the area is 99x59, width is 49 and height is 29. The left icon is centered
                    // at x 24, y 29, and the right one at x 73.
                    int width = area.Width / 2;
                    int height = area.Height / 2;

                    x = area.X + (width / 2) - (garmentIcon.Width / 2); 
                    y = area.Y + height - (garmentIcon.Height / 2);

                    g.DrawImage(garmentIcon, x, y);
                }

                if (itemRight)
                {
                    int width = area.Width / 2;
                    int height = area.Height / 2;

                    x = area.X + width + (width / 2) - (garmentIcon.Width / 2);
                    y = area.Y + height - (garmentIcon.Height / 2);

                    g.DrawImage(garmentIcon, x, y);
                }
            }
            else
            {
                base.OnPaint(pe);
            }
        }
        #endregion

    }
}
