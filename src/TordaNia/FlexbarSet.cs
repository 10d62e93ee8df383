using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// The four flexbars of a low-speed push-to-take door or drawer.
    /// LEDs and buttons are numbered across the set: flexbar n (0-3) holds LEDs and buttons
    /// n*16 to n*16+15, as on a single Flexbar; bin b of flexbar n (8 bins per flexbar, a take and
    /// a return button each) is bin n*8+b.
    /// </summary>
    public class FlexbarSet : UserControl
    {
        /// <summary>
        /// Which flexbars are fitted: bits 0x01-0x08 are flexbars 1-4, the same bits as the VN status.
        /// </summary>
        [Flags]
        public enum FlexbarConfigFlags : byte
        {
            None = 0x00,
            Drawer = 0x01,
            /// <summary>
            /// Combined values: Door is flexbars 1 and 2 (0x03), Door3Bars flexbars 1-3, Flextrack
            /// all four, Cath flexbars 1 and 4 (0x01 | 0x08).
            /// </summary>
            Door = 0x03,
            Door3Bars = 0x07,
            Flextrack = 0x0F,
            Cath = 0x09,
            Flexbar4 = 0x08
        }

        public enum LEDMode
        {
            Flash,
            On,
            Off
        }

        public class FlexbarConfigChangedEventArgs : EventArgs
        {
        }

        public delegate void FlexbarConfigChangedEventHandler(object sender, FlexbarConfigChangedEventArgs args);

        private const int flexbarCount = 4;
        private const int ledsPerFlexbar = 16;

        private Flexbar[] flexbars;
        private Label[] labels;
        private FlexbarConfigFlags flexbarConfig;
        private string[][] cues;
        /// <summary>
        /// One mode per LED across the set (64), all off at start; it is kept here so it can be
        /// shown again after a flexbar is enabled or disabled.
        /// </summary>
        private readonly LEDMode[] leds = Enumerable.Repeat(LEDMode.Off, flexbarCount * ledsPerFlexbar).ToArray();
        /// <summary>
        /// One flag per bin across the set, all enabled at start.
        /// </summary>
        private readonly bool[] binsEnabled = Enumerable.Repeat(true, flexbarCount * Flexbar.numBins).ToArray();
        private bool flashPhaseOn;

        public event Flexbar.ButtonPressedEventHandler ButtonPressed;
        public event FlexbarConfigChangedEventHandler FlexbarConfigChangedEvent;

        public FlexbarSet()
        {
            InitializeComponent();
        }

        public FlexbarConfigFlags FlexbarConfig
        {
            get { return flexbarConfig; }
            set
            {
                flexbarConfig = value;
                for (int i = 0; i < flexbarCount; i++)
                    flexbars[i].Enabled = ((byte)value & (1 << i)) != 0;
                // This must come after Enabled is set, because enabling a flexbar enables all its
                // buttons and disabling it turns its LEDs off; the stored state is then applied
                // again.
                ShowState();
                if (FlexbarConfigChangedEvent != null)
                    FlexbarConfigChangedEvent(this, new FlexbarConfigChangedEventArgs());
            }
        }

        public bool Flexbar1Enabled { get { return IsFitted(0); } set { SetFitted(0, value); } }
        public bool Flexbar2Enabled { get { return IsFitted(1); } set { SetFitted(1, value); } }
        public bool Flexbar3Enabled { get { return IsFitted(2); } set { SetFitted(2, value); } }
        public bool Flexbar4Enabled { get { return IsFitted(3); } set { SetFitted(3, value); } }

        /// <summary>
        /// The cue texts of the bins, one array of 8 per flexbar; null shows every bin without cues.
        /// </summary>
        public string[][] Cues
        {
            get { return cues; }
            set
            {
                cues = value;
                for (int i = 0; i < flexbarCount; i++)
                    flexbars[i].Cues = cues == null ? null : cues[i];
            }
        }

        public bool AnyIsFlashing
        {
            // True while any LED is set to flash, in either flash phase.
            get { return leds.Contains(LEDMode.Flash); }
        }

        /// <summary>Lights one LED (0-63).</summary>
        public void SetLED(int led)
        {
            // An index outside 0-63 throws before anything is shown.
            leds[led] = LEDMode.On;
            ShowLEDs();
        }

        /// <summary>
        /// Sets all 64 LEDs: bytes 0-7 are the LEDs that are lit, bytes 8-15 those that flash,
        /// LED n at bit n%8 of byte n/8.
        /// </summary>
        public void SetLEDControl(byte[] ledMask)
        {
            for (int i = 0; i < leds.Length; i++)
            {
                int bit = 1 << (i % 8);
                // Flash wins over on. ledMask needs at least 16 bytes. LED 19 is bit 3 of byte 2
                // (lit) and of byte 10 (flash).
                leds[i] = (ledMask[8 + i / 8] & bit) != 0 ? LEDMode.Flash : (ledMask[i / 8] & bit) != 0 ? LEDMode.On : LEDMode.Off;
            }
            ShowLEDs();
        }

        public void SetLEDs(LEDMode mode)
        {
            for (int i = 0; i < leds.Length; i++)
                leds[i] = mode;
            ShowLEDs();
        }

        /// <summary>Turns the flashing LEDs on or off, in turn.</summary>
        public void LEDsTick()
        {
            flashPhaseOn = !flashPhaseOn;
            ShowLEDs();
        }

        /// <summary>Enables or disables the take and return buttons of a bin (0-31).</summary>
        public void EnableButton(byte index, bool enable)
        {
            // An index outside 0-31 throws before anything is shown.
            binsEnabled[index] = enable;
            ShowBin(index);
        }

        public void SaveState(SerializationInfo info)
        {
            info.AddValue("FlexbarConfig", flexbarConfig);
            info.AddValue("Cues", cues);
        }

        public void LoadState(SerializationInfo info)
        {
            // This goes through the properties, not the fields, so the flexbars are updated and
            // FlexbarConfigChangedEvent fires.
            FlexbarConfig = (FlexbarConfigFlags)info.GetValue("FlexbarConfig", typeof(FlexbarConfigFlags));
            Cues = (string[][])info.GetValue("Cues", typeof(string[][]));
        }

        private bool IsFitted(int flexbar)
        {
            return ((byte)flexbarConfig & (1 << flexbar)) != 0;
        }

        private void SetFitted(int flexbar, bool fitted)
        {
            // Goes through FlexbarConfig so the flexbars and the event follow; clearing flexbar 1
            // of Door (0x03) leaves 0x01, Drawer.
            FlexbarConfig = (FlexbarConfigFlags)(fitted ? (byte)flexbarConfig | (1 << flexbar) : (byte)flexbarConfig & ~(1 << flexbar));
        }

        /// <summary>
        /// A Flexbar that is enabled enables all its buttons, and one that is disabled turns its LEDs
        /// off: this happens when a flexbar is fitted, and under Mono while a modal dialog disables the
        /// main window. The LEDs and buttons are then shown again as the station set them.
        /// </summary>
        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            ShowState();
        }

        private void ShowState()
        {
            for (byte i = 0; i < binsEnabled.Length; i++)
                ShowBin(i);
            ShowLEDs();
        }

        private void ShowBin(byte index)
        {
            Flexbar flexbar = flexbars[index / Flexbar.numBins];
            // Bin b of a flexbar owns its buttons 2b and 2b+1; with 8 bins per flexbar, bin 13 is
            // flexbar 1, buttons 10 and 11.
            flexbar.EnableButton((byte)(2 * (index % Flexbar.numBins)), binsEnabled[index]);
            flexbar.EnableButton((byte)(2 * (index % Flexbar.numBins) + 1), binsEnabled[index]);
        }

        private void ShowLEDs()
        {
            for (int i = 0; i < flexbarCount; i++)
            {
                // Two bytes per flexbar: its LED n is bit n%8 of byte n/8.
                var state = new byte[2];
                for (int led = 0; led < ledsPerFlexbar; led++)
                {
                    LEDMode mode = leds[i * ledsPerFlexbar + led];
                    // Flashing LEDs are lit only in the on phase of LEDsTick.
                    if (mode == LEDMode.On || (mode == LEDMode.Flash && flashPhaseOn))
                        state[led / 8] |= (byte)(1 << (led % 8));
                }
                flexbars[i].SetLEDs(state);
            }
        }

        private void flexbar_ButtonPressed(object sender, Flexbar.ButtonPressedEventArgs args)
        {
            if (ButtonPressed != null)
                ButtonPressed(this, new Flexbar.ButtonPressedEventArgs(Array.IndexOf(flexbars, sender) * Flexbar.numButtons + args.ID));
        }

        private void InitializeComponent()
        {
            this.flexbars = new Flexbar[flexbarCount];
            this.labels = new Label[flexbarCount];
            this.SuspendLayout();
            for (int i = 0; i < flexbarCount; i++)
            {
                // 
                // labelFlexbar1..4
                // 
                this.labels[i] = new System.Windows.Forms.Label();
                this.labels[i].Location = new System.Drawing.Point(4, 4 + i * 58);
                this.labels[i].Name = "labelFlexbar" + (i + 1);
                this.labels[i].Size = new System.Drawing.Size(120, 16);
                this.labels[i].Text = "Flexbar " + (i + 1);
                // 
                // flexbar1..4
                // 
                this.flexbars[i] = new TordaNia.Flexbar();
                this.flexbars[i].Location = new System.Drawing.Point(4, 22 + i * 58);
                this.flexbars[i].Name = "flexbar" + (i + 1);
                this.flexbars[i].ButtonPressed += new Flexbar.ButtonPressedEventHandler(this.flexbar_ButtonPressed);
            }
            // 
            // FlexbarSet
            // 
            this.Controls.AddRange(this.labels);
            this.Controls.AddRange(this.flexbars);
            this.Name = "FlexbarSet";
            this.Size = new System.Drawing.Size(659, 241);
            this.ResumeLayout(false);
        }
    }
}
