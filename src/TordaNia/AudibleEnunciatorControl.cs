/*
 * Draws a round lamp for a device's beeper and times its short sounds with one Windows Forms
 * timer. On keeps the lamp orange until it is cleared. Beep and Alarm both go through Sound, which
 * restarts the shared timer, and the timer's Tick stops it, clears the alarm flag and repaints.
 * Because Sound always sets the alarm flag, a Beep during an Alarm turns the lamp from red to
 * orange at once.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// The beeper of a device, shown as a lamp: orange while it sounds (On, or a short Beep),
    /// red while it sounds the alarm.
    /// </summary>
    public class AudibleEnunciatorControl : Control
    {
        /// <summary>
        /// Both values are in milliseconds, the unit of the timer's Interval.
        /// </summary>
        private const int beepDuration = 250, alarmDuration = 1500;

        private bool on;
        private bool alarm;
        private Timer timerSound;

        public AudibleEnunciatorControl()
        {
            InitializeComponent();
        }

        public bool On
        {
            get { return on; }
            set { on = value; Invalidate(); }
        }

        public void Beep()
        {
            Sound(false, beepDuration);
        }

        public void Alarm()
        {
            Sound(true, alarmDuration);
        }

        private void Sound(bool alarm, int duration)
        {
            this.alarm = alarm;
            // Stopping before Start restarts the count, so a second Beep 100 ms after the first
            // sounds a full 250 ms from the second call.
            timerSound.Stop();
            timerSound.Interval = duration;
            timerSound.Start();
            Invalidate();
        }

        private void timerSound_Tick(object sender, EventArgs e)
        {
            timerSound.Stop();
            alarm = false;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The timer's Enabled flag is what makes a sound visible: it is true only between
            // Sound and the Tick, so a Beep shows orange for 250 ms even when On is false, and the
            // alarm flag wins over both.
            Color color = alarm ? Color.Red : (on || timerSound.Enabled) ? Color.Orange : Color.DimGray;
            using (Brush brush = new SolidBrush(color))
                e.Graphics.FillEllipse(brush, 1, 1, Width - 3, Height - 3);
            // This uses the same rectangle as the fill, inset so that the one-pixel outline is not
            // clipped at the right and bottom edges.
            e.Graphics.DrawEllipse(Pens.Black, 1, 1, Width - 3, Height - 3);
            base.OnPaint(e);
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is created in InitializeComponent without a components container, so it is
            // disposed here directly.
            if (disposing)
                timerSound.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.timerSound = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // timerSound
            // 
            this.timerSound.Tick += new System.EventHandler(this.timerSound_Tick);
            // 
            // AudibleEnunciatorControl
            // 
            this.Name = "AudibleEnunciatorControl";
            this.Size = new System.Drawing.Size(16, 16);
            this.ResumeLayout(false);
        }
    }
}
