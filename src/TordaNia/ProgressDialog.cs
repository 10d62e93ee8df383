using System;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// Shows the progress of a long operation such as creating devices.
    /// </summary>
    public class ProgressDialog : Form
    {
        private Label labelMessage;
        private ProgressBar progressBar;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the message and the percentage done (0-100).
        /// </summary>
        public void ShowProgress(string message, int percent)
        {
            labelMessage.Text = message;
            progressBar.Value = Math.Max(0, Math.Min(100, percent));
            Update();
        }

        private void InitializeComponent()
        {
            this.labelMessage = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(12, 12);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(336, 20);
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(12, 40);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(336, 20);
            // 
            // ProgressDialog
            // 
            this.ClientSize = new System.Drawing.Size(360, 76);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.labelMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "PyxiSim";
            this.ResumeLayout(false);
        }
    }
}
