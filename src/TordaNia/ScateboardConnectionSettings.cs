/*
 * A WinForms control that holds the pipe name. PipeName reads and writes the text box directly, so
 * its value is whatever the user typed.
 */
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// Settings of the USB Scateboard connection: the name of the pipe the driver opens.
    /// </summary>
    public class ScateboardConnectionSettings : UserControl
    {
        private Label labelPipeName;
        private TextBox textBoxPipeName;

        public ScateboardConnectionSettings()
        {
            InitializeComponent();
            // The default is set after InitializeComponent, because the text box exists only from
            // then on.
            textBoxPipeName.Text = "PyxiSim";
        }

        public string PipeName
        {
            get { return textBoxPipeName.Text; }
            set { textBoxPipeName.Text = value; }
        }

        private void InitializeComponent()
        {
            this.labelPipeName = new System.Windows.Forms.Label();
            this.textBoxPipeName = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // labelPipeName
            // 
            this.labelPipeName.Location = new System.Drawing.Point(8, 8);
            this.labelPipeName.Name = "labelPipeName";
            this.labelPipeName.Size = new System.Drawing.Size(176, 16);
            this.labelPipeName.Text = "Pipe name:";
            // 
            // textBoxPipeName
            // 
            this.textBoxPipeName.Location = new System.Drawing.Point(8, 28);
            this.textBoxPipeName.Name = "textBoxPipeName";
            this.textBoxPipeName.Size = new System.Drawing.Size(176, 20);
            // 
            // ScateboardConnectionSettings
            // 
            this.Controls.Add(this.textBoxPipeName);
            this.Controls.Add(this.labelPipeName);
            this.Name = "ScateboardConnectionSettings";
            this.Size = new System.Drawing.Size(192, 200);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
