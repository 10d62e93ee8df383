using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.ComponentModel;          //This namespace contains types required to design custom controls.
using System.Drawing;

namespace TordaNia
{
    /// <summary>
    /// Flexbar contains all 16 buttons and indicators required to control TordaNia
    /// </summary>
    public class Flexbar : Control
    {
        /// <summary>
        /// With this enum, we can switch between the (unused) fifteen-LED Flexbar,
        /// and the eight-LED version in use, ignoring the LEDs we do not use, which appear
        /// as unlit LEDs (0) in the data from the Flexbar when we are given DataType.Lights
        /// </summary>
        public enum LEDConfiguration
        {
            Eight,
            Fifteen
        }

        /// <summary>
        /// Sixteen buttons form eight take/return pairs, one pair per bin. Bin i uses button 2*i
        /// (take) and 2*i+1 (return).
        /// </summary>
        public const int numLEDs = 15;
        public const int numButtons = 16;
        public const int numBins = 8;
        /// <summary>
        /// The indicator LEDs on the self-test and USB status sub-panel.
        /// </summary>
        private RadioButton[] radioButtonLEDs = new RadioButton[numLEDs];
        /// <summary>
        /// The take and return buttons
        /// </summary>
        private FlexbarButton[] buttonTakeReturn = new FlexbarButton[numButtons];

        /// <summary>
        /// Cue text to be displayed to the user in response to mouseover events
        /// over the take buttons:
        /// </summary>
        string[] cues;

        ToolTip toolTipCues = new ToolTip();

        /// <summary>
        /// Hardware has different conventions for Ver 3 hardware (15 lights) and retail
        ///  (Demo 7a; 8 lights )
        /// </summary>
        private LEDConfiguration ledConfiguration;

        /// <summary>
        /// Represents the method that handles the ButtonPressed event.
        /// </summary>
        public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs args);
        public class ButtonPressedEventArgs : EventArgs
        {
            // ID of the button that was pressed:
            public int ID;

            public ButtonPressedEventArgs(int ID)
            {
                this.ID = ID;
            }
        }

        public event ButtonPressedEventHandler ButtonPressed;

        private void FireButtonPressedEvent(int ID)
        {
            // ID is the button index, 0 to 15, as assigned in the constructor.
            if (ButtonPressed != null) //do not fire event if no handler has been registered
            {
                ButtonPressedEventArgs args = new ButtonPressedEventArgs(ID);
                ButtonPressed(this, args); //fire event to anyone who has registered to listen, via the ButtonPressedEventHandler delegate
            }
        }

        private void buttonTakeReturn_Click(object sender, EventArgs e)
        {
            FlexbarButton b = sender as FlexbarButton;
            FireButtonPressedEvent(b.ID);
        }

        public Flexbar()
        {
            toolTipCues.Active = true;

            // Allocate space for and configure each LED:
            for (int i = 0; i < numLEDs; i++)
            {
                // This is a placeholder design for development (draws a single row of indicators)
                const int LED_SPACING = 21;
                // LEDs sit in the odd slots and buttons in the even slots of one 21-pixel grid.
                // LED 14 lands at 29*21 = 609, and button 15 at 30*21 = 630, ending at 651, the
                // control width.
                int x = 2 * i + 1;
                RadioButton led = new RadioButton();
                led.CheckAlign = ContentAlignment.MiddleCenter;
                led.AutoCheck = false;
                led.FlatStyle = FlatStyle.Flat;
                led.ForeColor = Color.Black;
                led.BackColor = Color.Black;
                led.Location = new Point(x * LED_SPACING, 0);
                led.Size = new Size(LED_SPACING, LED_SPACING);
                led.TabIndex = x;
                led.TabStop = true;
                //if Demo 7a (eight-LED) version in use,
                //  hide 7 of the 15 LEDs (the LED between each LED that we DO use):
                if (ledConfiguration == LEDConfiguration.Eight && i % 2 == 1)
                {
                    led.Visible = false;
                }
                radioButtonLEDs[i] = led;
            }

            // Allocate space for and configure each take/return button:
            for (int i = 0; i < numButtons; i++)
            {
                // This is a placeholder design for development (draws a single row of buttons)
                const int BUTTON_SPACING = 21;
                int x = 2 * i;
                FlexbarButton button = new FlexbarButton(i);
                button.FlatStyle = FlatStyle.Flat;
                button.Location = new Point(x * BUTTON_SPACING, 0);
                button.BackColor = Color.Black;
                // Even IDs are take buttons and odd IDs are return buttons, matching
                // FlexbarButton.TakeButton.
                button.ForeColor = i % 2 == 0 ? Color.LightGreen : Color.Red;  
                button.Size = new Size(BUTTON_SPACING, BUTTON_SPACING);
                button.TabIndex = x;
                button.TabStop = true;
                button.Text = i.ToString("X");
                button.Click += buttonTakeReturn_Click;
                buttonTakeReturn[i] = button;
            }

            Controls.AddRange(buttonTakeReturn);
            Controls.AddRange(radioButtonLEDs);
            BackColor = Color.Black;

            Size = new Size(651, 21);

            // Changing Enabled from its default true raises OnEnabledChanged, which disables every
            // button and turns the LEDs off.
            Enabled = false;

        }

        /// <summary>
        /// number must be 0 to 15. A call made while the panel is disabled is lost, and enabling
        /// the panel later re-enables every button.
        /// </summary>
        public void EnableButton(byte number, bool enable)
        {
            // Don't enable a button unless the entire panel is enabled
            if (!Enabled)
            {
                return;
            }

            buttonTakeReturn[number].Enabled = enable;
        }

        /// <summary>
        /// Get or set the cue text presented to the user for each button.
        /// If null or no entry exists for a given button, the take or return 
        /// button will be disabled.
        /// </summary>
        public string[] Cues
        {
            get
            {
                return cues;
            }
            set
            {
                // Only button colour and tooltips change here; Enabled is left as it is. With cues
                // {"a", null, "c"}, bins 0 and 2 are bright, while bin 1 and bins 3 to 7 are dark.
                // A null array makes all bins bright with no tooltips.
                cues = value;
                for (int i = 0; i < numBins; i++)
                {
                    // && binds tighter than ||, so a non-null array is indexed only when i is
                    // within its length.
                    if (cues == null || i < cues.Length && cues[i] != null)
                    {
                        // Enable if there is an entry for this destination. Color bright
                        buttonTakeReturn[2 * i].DrawDark =
                            buttonTakeReturn[2 * i + 1].DrawDark = false;
                        if (cues != null)
                        {
                            toolTipCues.SetToolTip(buttonTakeReturn[2 * i], cues[i]);
                            toolTipCues.SetToolTip(buttonTakeReturn[2 * i + 1], cues[i]);
                        }
                        else
                        {
                            toolTipCues.SetToolTip(buttonTakeReturn[2 * i], null);
                            toolTipCues.SetToolTip(buttonTakeReturn[2 * i + 1], null);
                        }
                    }
                    else
                    {
                        // Disable if there is no entry for this destination, muting button color appropriately:
                        buttonTakeReturn[2 * i].DrawDark =
                            buttonTakeReturn[2 * i + 1].DrawDark = true;
                        toolTipCues.SetToolTip(buttonTakeReturn[2 * i], null);
                        toolTipCues.SetToolTip(buttonTakeReturn[2 * i + 1], null);
                    }
                }
            }
        }

        /// <summary>
        /// Configure 8-LED (Demo7a) or 15-LED (Flexbar v3) array
        /// </summary>
        public LEDConfiguration LEDConfig
        {
            get
            {
                return ledConfiguration;
            }
            set
            {
                ledConfiguration = value;
                for (int i = 0; i < numLEDs; i++)
                {
                    //if Demo 7a (eight-LED) version in use, hide 7 of the 15 LEDs (the LED between each LED that we DO use):
                    radioButtonLEDs[i].Visible = (ledConfiguration == LEDConfiguration.Fifteen || i % 2 == 0) ? true : false;
                }
            }
        }

        /// <summary>
        /// Configure labels for buttons (numeric) or take/return (T/R)
        /// </summary>
        public FlexbarButton.Mode Mode
        {
            get { return buttonTakeReturn[0].DisplayMode; }
            set
            {
                for (int i = 0; i < numButtons; i++)
                {
                    buttonTakeReturn[i].DisplayMode = value;
                }
            }
        }

        /// <summary>
        /// Enable or disable an LED
        /// </summary>
        /// <param name="led"></param>
        /// <param name="state"></param>
        private void SetLED(int led, bool state)
        {
            if (state)
            {
                radioButtonLEDs[led].ForeColor = System.Drawing.Color.LightGreen;
                radioButtonLEDs[led].Checked = state;
            }
            else
            {
                radioButtonLEDs[led].ForeColor = System.Drawing.Color.Black;
                radioButtonLEDs[led].Checked = state;
            }
        }

        /// <summary>
        /// Set on/off state of the LEDs
        /// </summary>
        /// <param name="ledState">Array of bytes representing the on/off
        /// state of 15 LEDs, eight LEDs per byte, lowest-order bit first.
        /// Byte 0 holds data for LEDS 0 ... 7,
        /// Byte 1 holds data for LEDS 8 ... 14.
        /// A set bit indicates an LED is on.
        /// </param>
        public void SetLEDs(byte[] ledState)
        {
            // Input is ignored while the panel is disabled. ledState needs at least two bytes. For
            // example, {0x05, 0x40} lights LEDs 0, 2 and 14, since 0x40 is bit 6 of byte 1, which
            // is LED 8 + 6. Hidden LEDs are still updated.
            if (!Enabled)
            {
                return;
            }
            for (int i = 0; i < numLEDs; i++)
            {
                int ledByteNo = i / 8;
                byte ledBit = (byte)(1 << i % 8);
                this.SetLED(i, (ledState[ledByteNo] & ledBit) != 0 ? true : false);
            }
        }

        public void LEDsOff()
        {
            for (int i = 0; i < numLEDs; i++)
            {
                this.SetLED(i, false);
            }
        }

        /// <summary>
        /// Override OnEnabledChanged() from base Control to set buttons to match
        /// when all buttons are enabled from the same button that disables
        /// the panel
        /// </summary>
        /// <param name="e"></param>
        protected override void OnEnabledChanged(EventArgs e)
        {
            // Every button follows the panel state, so buttons turned off through EnableButton
            // come back on when the panel is enabled.
            base.OnEnabledChanged(e);
            bool enabled = this.Enabled;
            for (int i = 0; i < numButtons; i++)
            {
                buttonTakeReturn[i].Enabled = enabled;
            }
            if (!enabled)
            {
                // Turn all the LEDs off:
                LEDsOff();
            }
        }
    }
}
