/*
 * Shows one cubie in a fixed dialog: its type, size and serial number in a label, and its memory
 * as a read-only hex dump. The Format button asks for confirmation, rewrites the memory through
 * FormatCubie and then shows the cubie again.
 */
using System;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// The default cubie properties viewer: the cubie's type, size and serial number, and its
    /// memory in hex. Format prepares the memory for the host: the "QBMem" header (with the CRC of
    /// each 32-byte block) of a Cubie, the empty file system of a Cubie II.
    /// </summary>
    public class CubieProperties : Form
    {
        private readonly Cubie cubie;
        private Label labelCubie;
        private TextBox textBoxMemory;
        private Button buttonFormat;
        private Button buttonOK;

        public CubieProperties(Cubie cubie)
        {
            this.cubie = cubie;
            InitializeComponent();
            ShowCubie();
        }

        private void ShowCubie()
        {
            // The serial number is shown as ten hex digits, zero-padded.
            Text = "Cubie " + cubie.SerialNumber.ToString("X10");
            labelCubie.Text = String.Format("{0} cubie, {1} wide x {2} high, serial number {3}",
                cubie.Type, cubie.Width, cubie.Height, cubie.SerialNumber.ToString("X10"));
            textBoxMemory.Text = Utils.HexDump(cubie.Memory);
            // Places the caret at the start with nothing selected, so the dump is not shown
            // highlighted.
            textBoxMemory.SelectionStart = textBoxMemory.SelectionLength = 0;
        }

        public static bool CanFormat
        {
            get { return true; }
        }

        public static void FormatCubie(Cubie cubie)
        {
            // Legacy cubies get the header format with CRCs enabled; every other type gets the
            // pocket file system.
            if (cubie.Type == PocketType.Legacy)
                new MemoryFormatter(new CubieMemoryFormatDescriptor()) { EnableCRC = true }.Serialize(cubie.Memory, true);
            else
                PocketFileSystemManager.Format(cubie);
        }

        private void buttonFormat_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(this, "Formatting erases the cubie's memory. Format it?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.Yes)
            {
                FormatCubie(cubie);
                // The cubie is shown again so that the dump reflects the formatted memory.
                ShowCubie();
            }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.labelCubie = new System.Windows.Forms.Label();
            this.textBoxMemory = new System.Windows.Forms.TextBox();
            this.buttonFormat = new System.Windows.Forms.Button();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelCubie
            // 
            this.labelCubie.Location = new System.Drawing.Point(12, 12);
            this.labelCubie.Name = "labelCubie";
            this.labelCubie.Size = new System.Drawing.Size(480, 20);
            // 
            // textBoxMemory
            // 
            this.textBoxMemory.Font = new System.Drawing.Font("Courier New", 9.75F);
            this.textBoxMemory.Location = new System.Drawing.Point(12, 36);
            this.textBoxMemory.Multiline = true;
            this.textBoxMemory.Name = "textBoxMemory";
            this.textBoxMemory.ReadOnly = true;
            this.textBoxMemory.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxMemory.Size = new System.Drawing.Size(480, 320);
            // 
            // buttonFormat
            // 
            this.buttonFormat.Location = new System.Drawing.Point(12, 364);
            this.buttonFormat.Name = "buttonFormat";
            this.buttonFormat.Size = new System.Drawing.Size(75, 24);
            this.buttonFormat.Text = "Format";
            this.buttonFormat.Click += new System.EventHandler(this.buttonFormat_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(417, 364);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 24);
            this.buttonOK.Text = "OK";
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // CubieProperties
            // 
            this.AcceptButton = this.buttonOK;
            this.ClientSize = new System.Drawing.Size(504, 400);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonFormat);
            this.Controls.Add(this.textBoxMemory);
            this.Controls.Add(this.labelCubie);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CubieProperties";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
