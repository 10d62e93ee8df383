using System;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// The device set's log, shown in the device panel when its tree root is selected.
    /// </summary>
    public class FlightRecorder : TextBox
    {
        public FlightRecorder()
        {
            Multiline = true;
            ReadOnly = true;
            WordWrap = false;
            ScrollBars = ScrollBars.Both;
            Dock = DockStyle.Fill;
            BackColor = System.Drawing.SystemColors.Window;
            Font = new System.Drawing.Font("Courier New", 9F);
        }

        /// <summary>
        /// Appends a time-stamped line; may be called from any thread.
        /// </summary>
        public void WriteLine(string text)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(WriteLine), text);
                return;
            }
            AppendText(DateTime.Now.ToString("HH:mm:ss.fff") + "  " + text + Environment.NewLine);
        }
    }
}
