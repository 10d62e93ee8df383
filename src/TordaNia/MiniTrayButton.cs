/*
 * Simulates one drawer tray as a clickable button whose embedded pocket counter shows how far the
 * tray is open, and reports state changes to an IMiniDrawerControlListener. GotoPocket starts a
 * move. It sets the target, turns the solenoid on and opens the tray, or defers while the button
 * is held down until tray_MouseUp resumes it. Every change to the counter's value goes through
 * nudPocket_ValueChanged, which updates currentPocket and decides whether the tray closes, has
 * reached its target or keeps the solenoid on. The private Open and SolenoidOn setters write their
 * field first and notify the listener only on a change, so listeners read the new state. A second
 * counter lets the user edit the pocket count.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TordaNia {

    public class MiniTrayButton : Button {

        /// <summary>
        /// Pocket positions per tray in physical units; CurrentPhysicalPocket scales the simulated
        /// pocket count up to this, e.g. 4 pockets give a factor of 12 / 4 = 3.
        /// </summary>
        public const int PHYSICAL_POCKETS = 12;

        #region [---------[ fields ]---------]

        /// <summary>
        /// Zero-based; the button text and TrayNumber show it plus one.
        /// </summary>
        private int trayIndex;

        private int trayWidth = 1;     // note that 0 means tray not physically present
        private int pockets;           // this will simulate debossed trays with 2, 3, 4, or 6 pockets

        /// <summary>
        /// Pocket the current move should stop at; 0 means no target, which SetNudPocketToolTip
        /// shows as an error text and which skips the target-reached branch in
        /// nudPocket_ValueChanged.
        /// </summary>
        private int targetPocket;
        /// <summary>
        /// Mirrors nudPocket.Value and is written by nudPocket_ValueChanged; 0 means closed.
        /// </summary>
        private int currentPocket;

        private bool open;
        private bool pushedIn;

        /// <summary>
        /// Set when GotoPocket starts and cleared only when the tray closes, so IsOpen stays true
        /// for the whole command.
        /// </summary>
        private bool gpExecuting;
        private bool solenoidOn;
        private bool targetReached;
        /// <summary>
        /// Keeps GotoPocket's toTarget while the button is pressed, so tray_MouseUp can resume the
        /// same move.
        /// </summary>
        private bool openToTarget;

        /// <summary>
        /// Accumulated with OR by SetGPErrors and cleared when GotoPocket starts a move.
        /// </summary>
        private GPErrorTypes errors;

        /// <summary>
        /// Counter shown over the button while the tray is open; its value is the tray's current
        /// pocket.
        /// </summary>
        private readonly NumericUpDown nudPocket = new NumericUpDown();
        /// <summary>
        /// One tooltip shared by all trays.
        /// </summary>
        private static readonly ToolTip toolTip;

        private IMiniDrawerControlListener listener;

        /// <summary>
        /// Pocket-count editor, shown by ShowNudPocketCount and hidden again once a value is
        /// accepted or a move starts.
        /// </summary>
        private readonly PocketNumericUpDown nudPocketCount = new PocketNumericUpDown();
        /// <summary>
        /// Text-box parts of the two counters, found by InitializeNud and used to hit-test clicks;
        /// they stay null if no text box is found.
        /// </summary>
        private Control nudPocketEdit;
        private Control nudPocketCountEdit;

        #endregion

        #region [---------[ construction ]---------]

        /// <summary>
        /// Tooltips appear immediately and stay up about 32.8 seconds (32767 ms), even when the
        /// form is inactive.
        /// </summary>
        static MiniTrayButton() {
            toolTip = new ToolTip();
            toolTip.InitialDelay = 0;
            toolTip.ReshowDelay = 0;
            toolTip.AutoPopDelay = 32767;
            toolTip.ShowAlways = true;
        }
        public MiniTrayButton(int trayIndex) {

            this.Text = (trayIndex + 1).ToString();
            this.BackColor = Color.FromArgb(208, 185, 172);
            this.FlatStyle = FlatStyle.Flat;

            // Both counters sit at (1,1), one pixel inside the button, and start hidden and
            // read-only, so their values change only through code and the up/down buttons.
            nudPocketCount.Location = nudPocket.Location = new Point(1, 1);
            nudPocketCount.Visible = nudPocket.Visible = false;
            nudPocketCount.ReadOnly = nudPocket.ReadOnly = true;

            Cursor = nudPocket.Cursor = nudPocketCount.Cursor = Cursors.Hand;

            nudPocket.ValueChanged += nudPocket_ValueChanged;

            InitializeNud(nudPocket,      "Click to close tray",         nudPocketClick,      out nudPocketEdit);
            InitializeNud(nudPocketCount, "Click to set pocket count",   nudPocketCountClick, out nudPocketCountEdit);

            Controls.AddRange(new Control[] { nudPocket, nudPocketCount });

            // TrayWidth sizes the button and both counters, and PhysicalPosition places it on the
            // grid; Pockets = 4 also sets the button's tooltip.
            TrayWidth = 1;
            PhysicalPosition = trayIndex;
            this.trayIndex = trayIndex;
            MouseDown += tray_MouseDown;
            MouseUp += tray_MouseUp;
            Pockets = 4;
        }

        #endregion

        #region [---------[ public methods ]---------]

        /// <summary>
        /// Loads the pocket count in use into the editor before showing it.
        /// </summary>
        public void ShowNudPocketCount() {
            nudPocketCount.Value = Pockets;
            nudPocketCount.Visible = true;
        }

        /// <summary>
        /// When the tray is open and a target is set but not yet reached, this jumps the counter
        /// straight to the target; the value change then takes the target-reached branch in
        /// nudPocket_ValueChanged.
        /// </summary>
        public void OpenToTarget() {

            if (open && targetPocket != 0 && !targetReached) {
                nudPocket.Value = targetPocket;
            }
        }

        /// <summary>
        /// toTarget makes the open step set the counter straight to the target instead of starting
        /// at pocket 1 or leaving the current pocket.
        /// </summary>
        public void GotoPocket(int pocket, bool toTarget) {

            nudPocketCount.Visible = false;

            TargetPocket = pocket;

            if (!pushedIn) {
                nudPocket.Visible = true;
            }

            // Marked as executing even when the target is already reached below, so IsOpen reports
            // true.
            gpExecuting = true;

            // Already at or past the target, e.g. current 5 and target 3: the counter is capped at
            // 5 and target reached is raised, with no solenoid or open step.
            if (currentPocket >= targetPocket) {
                nudPocket.Maximum = currentPocket;
                OnTargetPocketReached();
                return;
            }

            // Caps the counter at the target so the up/down buttons stop there.
            nudPocket.Maximum = targetPocket;

            // Turning the solenoid on raises OnSensorStatusChanged only if it was off.
            SolenoidOn = true;

            errors = GPErrorTypes.None;
            targetReached = false;

            openToTarget = false;

            // While the button is held the tray is not opened. The listener gets a sensor update
            // and toTarget is kept, and tray_MouseUp calls GotoPocket again because the solenoid
            // is on.
            if (pushedIn) {
                OnSensorStatusChanged();
                openToTarget = toTarget;
                return;
            }

            SetOpen(true, toTarget);
        }

        /// <summary>
        /// Opens without starting a move; if the current pocket is 0 the counter starts at 1.
        /// </summary>
        public void ForceOpen() {
            SetOpen(true, false);
        }

        /// <summary>
        /// Does nothing on a closed tray, so no second close notification is raised.
        /// </summary>
        public void Close() {
            if (open) {
                SetOpen(false, false);
            }
        }

        public void SetGPErrors(GPErrorTypes types) {

            // Error bits are OR-ed in, so earlier errors of the same move stay until GotoPocket
            // clears them.
            errors |= types;

            // A timeout or speed error aborts the move. The solenoid goes off, the counter is
            // capped at the current pocket and the target is cleared, which turns the counter
            // tooltip into the error text.
            if ((types & GPErrorTypes.TimeoutError) != 0 || (types & GPErrorTypes.SpeedError) != 0) {
                SolenoidOn = false;
                nudPocket.Maximum = currentPocket;
                TargetPocket = 0;
            }

            // The listener receives only the newly reported types, not the accumulated set.
            OnGPError(types);
        }
        #endregion

        #region [---------[ public properties ]---------]

        /// <summary>
        /// Setting goes through the TrayWidth and Pockets setters, so layout and tooltip update
        /// too.
        /// </summary>
        public TrayConfigValue ConfigValue {
            get { return new TrayConfigValue(trayWidth, pockets); }
            set {
                TrayWidth = value.width;
                Pockets = value.pockets;
            }
        }
        public IMiniDrawerControlListener Listener {
            set { listener = value; }
        }

        public int TrayNumber {
            get { return trayIndex + 1; }
        }
        public int TrayIndex {
            get { return trayIndex; }
        }
        public bool IsPushedIn {
            get { return pushedIn; }
        }
        /// <summary>
        /// Also true while a GP command runs, even before the tray has opened.
        /// </summary>
        public bool IsOpen {
            get { return GPCommandExecuting || open; }
        }

        public int CurrentPocket {
            get { return currentPocket; }
        }
        /// <summary>
        /// Integer division; e.g. 4 pockets at current pocket 2 give 2 * (12 / 4) = 6.
        /// </summary>
        public int CurrentPhysicalPocket {
            get { return currentPocket * (PHYSICAL_POCKETS / pockets); }
        }
        /// <summary>
        /// Setting the target also refreshes the counter's tooltip.
        /// </summary>
        public int TargetPocket {

            get { return targetPocket; }
            set {
                targetPocket = value;
                SetNudPocketToolTip();
            }
        }

        public bool GPCommandExecuting {
            get { return gpExecuting; }
        }
        public bool IsSolenoidOn {
            get { return solenoidOn; }
        }
        public bool TargetReached {
            get { return targetReached; }
        }

        /// <summary>
        /// Lays trays out six per row on a 40 x 24 pixel grid; e.g. index 7 gives row 1, column 1,
        /// location (40, 24).
        /// </summary>
        public int PhysicalPosition {
            set {

                int row = value / 6;
                int col = value % 6;

                this.Location = new Point(col * 40, row * 24);
            }
        }

        /// <summary>
        /// Width is in 40-pixel grid units; 0 hides and disables the button.
        /// </summary>
        public int TrayWidth {
            set {

                trayWidth = value;

                if (value != 0) {

                    this.Size = new Size(value * 40, 24);

                    // Counters are 2 pixels narrower than the button so they fit inside it at x =
                    // 1.
                    nudPocket.Size = nudPocketCount.Size = new Size(this.Size.Width - 2, nudPocket.Size.Height);

                    Visible = Enabled = true;
                }
                else {
                    Visible = Enabled = false;
                }
            }
        }
        public int Pockets {
            get { return pockets; }
            set {
                pockets = value;
                SetToolTip();
            }
        }

        public GPErrorTypes GPErrors {
            get { return errors; }
        }
        public ScanStatus0 ScanStatus {
            // Closed is reported whenever the tray is not open, and pressed while the mouse button
            // is down; both flags can be set at once.
            get { return (open ? ScanStatus0.None : ScanStatus0.TrayClosed) | (pushedIn ? ScanStatus0.TrayPressed : ScanStatus0.None); }
        }

        #endregion

        #region [---------[ private methods ]---------]

        /// <summary>
        /// Finds the text-box part of a NumericUpDown and wires the tooltip, hand cursor and
        /// clickHandler to it; clickHandler is also attached to the counter itself.
        /// </summary>
        private void InitializeNud(NumericUpDown nud, string toolTipText, System.EventHandler clickHandler, out Control editBox) {

            editBox = null;

            foreach (Control c in nud.Controls) {
                if (c is TextBox) {
                    toolTip.SetToolTip(c, toolTipText);
                    nud.Click += clickHandler;
                    c.Click += clickHandler;
                    c.Cursor = Cursors.Hand;
                    editBox = c;
                }
            }
        }

        /// <summary>
        /// Closes the tray only when the mouse position, converted to the edit box's client
        /// coordinates, lies inside the edit box's Bounds.
        /// </summary>
        private void nudPocketClick(object sender, System.EventArgs e) {

            Point point = nudPocketEdit.PointToClient(Control.MousePosition);
            bool contains = nudPocketEdit.Bounds.Contains(point);

            if (contains) {
                Close();
            }
        }
        /// <summary>
        /// Uses the same hit test, then accepts the displayed count as the new pocket count and
        /// hides the editor.
        /// </summary>
        private void nudPocketCountClick(object sender, System.EventArgs e) {

            Point point = nudPocketCountEdit.PointToClient(Control.MousePosition);
            bool contains = nudPocketCountEdit.Bounds.Contains(point);

            if (contains) {
                Pockets = (int)nudPocketCount.Value;
                nudPocketCount.Visible = false;
            }
        }

        /// <summary>
        /// Opening shows the counter and picks its start value. Closing resets the state fields
        /// directly, clears the counter and notifies the listener through Open.
        /// </summary>
        private void SetOpen(bool open, bool toTarget) {

            if (open) {
                SetNudPocketToolTip();
                nudPocket.Visible = true;

                // Setting Value runs nudPocket_ValueChanged, which updates currentPocket and may
                // raise target reached.
                if (toTarget && targetPocket != 0) {
                    nudPocket.Value = targetPocket;
                }
                else if (currentPocket == 0) {
                    // A closed tray opens at pocket 1, because 0 means close in
                    // nudPocket_ValueChanged.
                    nudPocket.Value = 1;
                }

                Open = true;
            }
            else {
                // Fields are written directly, so the SolenoidOn setter and its sensor
                // notification are skipped.
                solenoidOn = gpExecuting = nudPocket.Visible = false;
                // When the value was not already 0 and open is still true, this re-enters Close
                // through nudPocket_ValueChanged. The inner call finishes the reset and raises the
                // open/closed change, so the outer Open = false raises nothing.
                nudPocket.Value = 0;
                currentPocket = TargetPocket = 0;
                Open = false;
            }
        }

        private void OnGPError(GPErrorTypes types) {
            if (listener != null)
                listener.OnGPError(this, types);
        }
        private void OnPushedIn() {
            if (listener != null) {
                listener.OnTrayPushedIn(this);
            }
        }
        /// <summary>
        /// Sets targetReached before the listener is called, and turns the solenoid off.
        /// </summary>
        private void OnTargetPocketReached() {
            targetReached = true;
            SolenoidOn = false;
            if (listener != null) {
                listener.OnTargetPocketReached(this);
            }
        }
        private void OnSensorStatusChanged() {
            if (listener != null) {
                listener.OnSensorStatusChanged(this);
            }
        }
        private void OnOpenClosedChanged() {
            if (listener != null) {
                listener.OnOpenClosedChanged(this);
            }
        }

        private void SetToolTip() {
            toolTip.SetToolTip(this, pockets + " Pockets");
        }
        /// <summary>
        /// The tooltip goes on the counter's non-text parts, its up/down buttons; the text box
        /// keeps its click-to-close tip.
        /// </summary>
        private void SetNudPocketToolTip() {

            string toolTipText = targetPocket != 0 ? "Target Pocket is " + targetPocket : "Error - tray must be closed";

            foreach (Control c in nudPocket.Controls) {
                if (!(c is TextBox)) {
                    toolTip.SetToolTip(c, toolTipText);
                }
            }
        }

        #endregion

        #region [---------[ more properties ]---------]

        private bool Open {
            set {

                bool oldVal = open;

                // yes these must be in the same order -
                // the event must be raised AFTER the field was changed
                // so access must be through the field

                if ((open = value) != oldVal) {
                    OnOpenClosedChanged();
                }
            }
        }
        private bool SolenoidOn {
            get { return solenoidOn; }
            set {

                bool oldVal = solenoidOn;

                // yes these must be in the same order -
                // the event must be raised AFTER the field was changed
                // so access must be through the field

                if ((solenoidOn = value) != oldVal) {
                    OnSensorStatusChanged();
                }
            }
        }
        /// <summary>
        /// Notifies on every set to true, even if already pushed in; setting false raises nothing.
        /// </summary>
        private bool PushedIn {
            get { return pushedIn; }
            set {
                if (pushedIn = value) {
                    OnPushedIn();
                }
            }
        }

        #endregion

        #region [---------[ event handlers ]---------]

        private void tray_MouseDown(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) {
                PushedIn = true;
            }
        }
        /// <summary>
        /// Releasing always clears PushedIn and restores the pocket-count tooltip.
        /// </summary>
        private void tray_MouseUp(object sender, MouseEventArgs e) {

            PushedIn = false;
            SetToolTip();

             // set to false on mouse up no matter what;
             // ONLY run the GO if SolenoidOn, otherwise just fire the event

            if (solenoidOn) {
                // A move requested while pressed left the solenoid on; it resumes with the saved
                // openToTarget.
                GotoPocket(targetPocket, openToTarget);
            }
            else {
                OnSensorStatusChanged();
            }
        }

        /// <summary>
        /// Handles every counter change, from code or the up/down buttons. The new value becomes
        /// currentPocket, and the order of the branches decides the outcome.
        /// </summary>
        private void nudPocket_ValueChanged(object sender, System.EventArgs e) {

            // Zero while open means the tray was stepped back to closed.
            if ((currentPocket = (int)nudPocket.Value) == 0 && open) {
                Close();
            }
            else if (targetPocket != 0 && currentPocket == targetPocket) {

                // Reaching the target caps the counter there and stops the solenoid. The listener
                // hears target reached once per move, because only GotoPocket clears
                // targetReached.
                nudPocket.Maximum = targetPocket;

                SolenoidOn = false;

                if (!targetReached) {
                    OnTargetPocketReached();
                }
            }
            else if (currentPocket > targetPocket) {
                // Past the target, or any nonzero value with no target set, this only raises the
                // cap to the current value.
                nudPocket.Maximum = currentPocket;
            }
            else {
                // Still below the target, so the solenoid stays on.
                SolenoidOn = true;
            }
        }

        #endregion
    }
}
