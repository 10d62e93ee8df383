/*
 * Lets the user choose between the two connection types with radio buttons and holds the chosen
 * connection. Each button maps to a type in radioButtonTypes, and GetConnection turns a type into
 * that type's single shared instance. Setting Connection only checks the matching button. A click
 * by the user raises ConnectionTypeChanged; the setter does not, because the handler sees that the
 * type already matches.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace TordaNia
{
    /// <summary>
    /// Chooses the device set's connection type; each type has one connection instance.
    /// </summary>
    public class ConnectionManager : UserControl
    {
        private GroupBox groupBoxConnectionType;
        private RadioButton radioButtonPccp;
        private RadioButton radioButtonScateboard;
        private readonly Dictionary<RadioButton, ConnectionType> radioButtonTypes = new Dictionary<RadioButton, ConnectionType>();
        private IConnection connection;

        public event EventHandler ConnectionTypeChanged;

        public ConnectionManager()
        {
            InitializeComponent();
            radioButtonTypes.Add(radioButtonPccp, ConnectionType.Pccp);
            radioButtonTypes.Add(radioButtonScateboard, ConnectionType.NamedPipe);
            // An unknown default type in the options falls back to the cabinet controller
            // connection.
            connection = GetConnection(PyxiSimForm.Options.General.defaultConnectionType) ?? PccpConnection.Instance;
            Select(connection.ConnectionType);
        }

        /// <summary>
        /// The connection of the chosen type.
        /// </summary>
        public IConnection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                Select(connection.ConnectionType);
            }
        }

        private static IConnection GetConnection(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Pccp:
                    return PccpConnection.Instance;
                case ConnectionType.NamedPipe:
                    return ScateboardConnection.Instance;
                default:
                    return null;
            }
        }

        private void Select(ConnectionType connectionType)
        {
            foreach (var pair in radioButtonTypes)
                pair.Key.Checked = pair.Value == connectionType;
        }

        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            var radioButton = (RadioButton)sender;
            // Switching buttons raises CheckedChanged on both of them; the one being unchecked
            // returns here, so the event fires only once.
            if (!radioButton.Checked || connection.ConnectionType == radioButtonTypes[radioButton])
                return;
            // This cannot be null, since every button maps to a type that GetConnection handles.
            connection = GetConnection(radioButtonTypes[radioButton]);
            if (ConnectionTypeChanged != null)
                ConnectionTypeChanged(this, EventArgs.Empty);
        }

        private void InitializeComponent()
        {
            this.groupBoxConnectionType = new System.Windows.Forms.GroupBox();
            this.radioButtonPccp = new System.Windows.Forms.RadioButton();
            this.radioButtonScateboard = new System.Windows.Forms.RadioButton();
            this.groupBoxConnectionType.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBoxConnectionType
            // 
            this.groupBoxConnectionType.Controls.Add(this.radioButtonPccp);
            this.groupBoxConnectionType.Controls.Add(this.radioButtonScateboard);
            this.groupBoxConnectionType.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBoxConnectionType.Name = "groupBoxConnectionType";
            this.groupBoxConnectionType.Text = "Connection Type";
            // 
            // radioButtonPccp
            // 
            this.radioButtonPccp.Location = new System.Drawing.Point(8, 20);
            this.radioButtonPccp.Name = "radioButtonPccp";
            this.radioButtonPccp.Size = new System.Drawing.Size(160, 24);
            this.radioButtonPccp.Text = "Cabinet Controller";
            this.radioButtonPccp.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // radioButtonScateboard
            // 
            this.radioButtonScateboard.Location = new System.Drawing.Point(8, 48);
            this.radioButtonScateboard.Name = "radioButtonScateboard";
            this.radioButtonScateboard.Size = new System.Drawing.Size(160, 24);
            this.radioButtonScateboard.Text = "USB Scateboard";
            this.radioButtonScateboard.CheckedChanged += new System.EventHandler(this.radioButton_CheckedChanged);
            // 
            // ConnectionManager
            // 
            this.Controls.Add(this.groupBoxConnectionType);
            this.Name = "ConnectionManager";
            this.Size = new System.Drawing.Size(176, 96);
            this.groupBoxConnectionType.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
