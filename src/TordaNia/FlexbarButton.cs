using System;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;          //This namespace contains types required to design custom controls.
using System.Drawing;
using System.Collections;             //This namespace contains collections such as the well-known Hashtable.
using System.Windows.Forms.VisualStyles;

namespace TordaNia
{
    /// <summary>
    /// Represents one button in the Flexbar (or emulation of it in TordaNia simulator
    /// or in RalteriaTest developer tool).
    /// 
    /// Each button has a unique numeric ID which also links it to an LED that illuminates
    /// when the button is pressed.
    /// </summary>
    public class FlexbarButton : Button
    {
        public enum Mode
        {
            Numeric,
            TakeReturn
        }

        /// <summary>
        /// Unique ID of this destination button. (Also the number that goes into 
        /// the destination bin).
        /// </summary>
        private int buttonId;

        private bool dark = false;          // True if button is grayed out because its bin has no cue

        private Mode mode = Mode.TakeReturn;

        public FlexbarButton(int ID)
        {
            this.ID = ID;
            // Name holds the decimal ID and Text holds the hex ID. For example, ID 10 gives Name
            // "10" and Text "A".
            this.Name = ID.ToString();
        }

        public Mode DisplayMode
        {
            get { return mode; }
            set
            {
                mode = value;
                // Hexadecimal labels shown if Numeric, else 'T' or 'R' if mode is TakeReturn
                this.Text = mode == Mode.Numeric ? this.ID.ToString("X") : (TakeButton ? "T" : "R");
            }
        }

        /// <summary>
        /// Get or set the unique ID number of this destination button (e.g. 0-7)
        /// Also this the number that goes into the corresponding QBBIN
        /// </summary>
        public int ID
        {
            get { return buttonId; }
            set
            {
                buttonId = value;
                // Setting ID always resets Text to hex whatever the display mode, so DisplayMode
                // must be set afterwards for T/R labels.
                this.Text = value.ToString("X");
            }
        }

        protected bool TakeButton
        {
            // Even IDs take and odd IDs return. IDs 4 and 5, for example, form the pair for bin 2.
            get { return ID % 2 == 0; }
        }

        /// <summary>
        /// Where the physical button is masked. i.e. muted color indicates a bin without a cue
        /// </summary>
        public bool DrawDark
        {
            get { return dark; }
            set
            {
                dark = value;
                // Colour is recomputed from the Enabled, take/return and dark states together, so
                // dark has no visible effect while the button is disabled.
                this.ForeColor = this.ButtonColor;
            }
        }

        private Color ButtonColor
        {
            get {
                // no matter what mode we are in, draw the same way if inactive:
                if (!Enabled)
                {
                    return SystemColors.InactiveBorder;
                }

                // Return buttons:
                if (!TakeButton)
                {
                    return dark ? Color.DimGray : Color.Red;
                }

                // Take buttons:
                return dark ? Color.DimGray : Color.LightGreen;
            }
        }

        /// <summary>
        /// Override OnEnabledChanged() from base Control to alter appearance when
        /// destination button is disabled.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // A disabled button gets a white background and the inactive foreground colour,
            // overriding take/return and dark colouring.
            this.BackColor = this.Enabled ? Color.Black : Color.White;

            this.ForeColor = ButtonColor;
        }
    }
}
