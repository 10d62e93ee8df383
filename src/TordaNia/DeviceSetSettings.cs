/*
 * Provides a settings panel for one device set, with auto-connect and auto-save check boxes, an
 * application sync chooser, a ConnectionManager that picks the connection type, and a panel that
 * hosts the current connection's own settings control. Custom serialization writes the check box
 * states, the connection and an optional sync object. The deserializing constructor first runs the
 * normal constructor and then overwrites those values, and OnDeserialization must run afterwards
 * to hand the restored connection to the manager and swap in its settings control. The Connect
 * button, the connection's StateChange event and the explicitDisconnect flag together decide
 * whether a drop in the connection leads to an automatic reconnect.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Drawing;

namespace TordaNia
{
    [Serializable]
    public class DeviceSetSettings : UserControl, ISerializable, IDeserializationCallback
    {
        CheckBox checkBoxAutoConnect;
        Button buttonConnect;
        /// <summary>
        /// Set true by the Disconnect button and by Dispose, and false by Connect.
        /// connection_StateChange reads it so that a Disconnected state only triggers an auto
        /// reconnect when the user did not ask to disconnect.
        /// </summary>
        bool explicitDisconnect;
        ToolTip toolTipName;
        CheckBox checkBoxAutoSave;
        ComboBox comboBoxDBSync;
        Label labelDBSync;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // These keys must match the ones read in the deserializing constructor. "Database
            // Sync" is written only when a sync object exists, which is why reading it is wrapped
            // in a catch.
            info.AddValue("Auto Connect", checkBoxAutoConnect.Checked);
            info.AddValue("Auto Save", checkBoxAutoSave.Checked);
            info.AddValue("Connection", connection);
            if (databaseSync != null)
                info.AddValue("Database Sync", databaseSync);
        }

        private System.ComponentModel.IContainer components;
        Button buttonDBSSettings;
        Panel panelConnectionSettings;
        IDatabaseSync databaseSync;
        ConnectionManager connectionManager;
        IConnection connection;

        /// <summary>
        /// this() builds the controls and hooks the manager's default connection first. The
        /// Connection setter then unhooks that default and hooks the stored connection. The panel
        /// keeps the default's settings control until OnDeserialization replaces it.
        /// </summary>
        public DeviceSetSettings(SerializationInfo info, StreamingContext context)
            : this()
        {
            checkBoxAutoConnect.Checked = (bool)info.GetValue("Auto Connect", typeof(System.Boolean));
            checkBoxAutoSave.Checked = (bool)info.GetValue("Auto Save", typeof(System.Boolean));
            Connection = (IConnection)info.GetValue("Connection", typeof(IConnection));
            try
            {
                // Assigns the field rather than the DatabaseSync property, so Initialize is not
                // called and the combo box is not updated here. OnDeserialization does that work
                // later.
                databaseSync = (IDatabaseSync)info.GetValue("Database Sync", typeof(IDatabaseSync));

            }
            catch (SerializationException)
            {
                // this can happen if database sync class is not in settings file
                // this will occur the first time the user runs the new version
                // that supports database sync,
            }
        }

        /// <summary>
        /// The steps run in order: the sync object restores itself and selects its combo entry,
        /// then the connection finishes its own restore before it is passed to the manager, and
        /// only then is the panel refilled with that connection's settings control.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (databaseSync != null)
            {
                databaseSync.OnDeserialization();
                // FindString matches the start of an item's text, ignoring case, and returns -1
                // when nothing matches, which leaves the combo with no selection.
                comboBoxDBSync.SelectedIndex = comboBoxDBSync.FindString(databaseSync.Description);
            }

            // When this class is deserialized, we need to order a few things to make the
            // settings work correctly. First, the current connection (only one connection
            // type per class instance) passes through to OnDeserialization.
            connection.OnDeserialization();
            connectionManager.Connection = connection;

            // The controls may or may not be cleared from being added to the settings form
            // If OnDeSerialization is called before serialization/deserialization, the
            // old controls will not be cleared.
            panelConnectionSettings.Controls.Clear();
            panelConnectionSettings.Controls.Add(connection.SettingsControl);
        }

        #region Construction

        public DeviceSetSettings()
        {
            InitializeComponent();

            // Each item is a DatabaseSyncAttribute; comboBoxDBSync_SelectedIndexChanged casts
            // SelectedItem back to that type.
            comboBoxDBSync.DataSource = Options.DBSyncClasses;

            //The user can change the connection type, so we need to respond to it
            connectionManager.ConnectionTypeChanged += new EventHandler(connectionManager_ConnectionTypeChanged);

            // Goes through the property setter so the StateChange handler is attached to the
            // manager's initial connection.
            Connection = connectionManager.Connection;

            panelConnectionSettings.Controls.Add(connection.SettingsControl);
        }

        #endregion

        #region Properties

        public IConnection Connection
        {
            get { return connection; }
            // Detaches the handler from the previous connection so that only the current one can
            // change the button and panels. The setter does not touch the panel or the manager;
            // callers update those themselves.
            set
            {
                if (connection != null)
                    connection.StateChange -= new ConnectionStateChangeEventHandler(connection_StateChange);

                connection = value;
                connection.StateChange += new ConnectionStateChangeEventHandler(connection_StateChange);
            }
        }


        public bool AutoSave { get { return checkBoxAutoSave.Checked; } }
        public bool AutoConnect { get { return checkBoxAutoConnect.Checked; } }

        #endregion

        #region Methods

        /// <summary>
        /// PerformClick runs buttonConnect_Click, so if the button already reads "Disconnect" this
        /// call disconnects rather than connects.
        /// </summary>
        public void PerformAutoConnect()
        {
            if (AutoConnect) buttonConnect.PerformClick();
        }

        /// <summary>
        /// Hides Component.Dispose. It sets explicitDisconnect before Disconnect so that the
        /// resulting Disconnected state change does not start an auto reconnect. It also blanks
        /// both status fields on the active PyxiSimForm.
        /// </summary>
        public new void Dispose()
        {
            if (databaseSync != null)
                databaseSync.Shutdown();
            explicitDisconnect = true;
            Connection.Disconnect();
            Connection.ClearConnectors();
            PyxiSimForm.ActiveForm.SetConnectionStatus(string.Empty, StatusLevel.None);
            PyxiSimForm.ActiveForm.SetApplicationSyncStatus(string.Empty, StatusLevel.None);
        }

        protected override void Dispose(bool disposing)
        {
            // On the disposing path the public Dispose above runs first, to stop sync and
            // disconnect, before the container that owns the tool tip is released.
            if (disposing)
            {
                Dispose();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DeviceSetSettings));
            this.checkBoxAutoConnect = new System.Windows.Forms.CheckBox();
            this.buttonConnect = new System.Windows.Forms.Button();
            this.toolTipName = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxAutoSave = new System.Windows.Forms.CheckBox();
            this.comboBoxDBSync = new System.Windows.Forms.ComboBox();
            this.labelDBSync = new System.Windows.Forms.Label();
            this.buttonDBSSettings = new System.Windows.Forms.Button();
            this.panelConnectionSettings = new System.Windows.Forms.Panel();
            this.connectionManager = new TordaNia.ConnectionManager();
            this.SuspendLayout();
            // 
            // checkBoxAutoConnect
            // 
            this.checkBoxAutoConnect.Checked = true;
            this.checkBoxAutoConnect.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAutoConnect.Location = new System.Drawing.Point(8, 104);
            this.checkBoxAutoConnect.Name = "checkBoxAutoConnect";
            this.checkBoxAutoConnect.Size = new System.Drawing.Size(120, 16);
            this.checkBoxAutoConnect.TabIndex = 1;
            this.checkBoxAutoConnect.Text = "Auto Connect";
            // 
            // buttonConnect
            // 
            this.buttonConnect.Location = new System.Drawing.Point(16, 136);
            this.buttonConnect.Name = "buttonConnect";
            this.buttonConnect.Size = new System.Drawing.Size(160, 23);
            this.buttonConnect.TabIndex = 3;
            this.buttonConnect.TabStop = false;
            this.buttonConnect.Text = "Connect";
            this.buttonConnect.Click += new System.EventHandler(this.buttonConnect_Click);
            // 
            // toolTipName
            // 
            this.toolTipName.AutomaticDelay = 250;
            this.toolTipName.AutoPopDelay = 5000;
            this.toolTipName.InitialDelay = 250;
            this.toolTipName.ReshowDelay = 50;
            // 
            // checkBoxAutoSave
            // 
            this.checkBoxAutoSave.Checked = true;
            this.checkBoxAutoSave.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxAutoSave.Location = new System.Drawing.Point(8, 72);
            this.checkBoxAutoSave.Name = "checkBoxAutoSave";
            this.checkBoxAutoSave.Size = new System.Drawing.Size(104, 24);
            this.checkBoxAutoSave.TabIndex = 5;
            this.checkBoxAutoSave.Text = "Auto Save";
            // 
            // comboBoxDBSync
            // 
            this.comboBoxDBSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxDBSync.Location = new System.Drawing.Point(8, 40);
            this.comboBoxDBSync.Name = "comboBoxDBSync";
            this.comboBoxDBSync.Size = new System.Drawing.Size(136, 21);
            this.comboBoxDBSync.TabIndex = 7;
            this.comboBoxDBSync.SelectedIndexChanged += new System.EventHandler(this.comboBoxDBSync_SelectedIndexChanged);
            // 
            // labelDBSync
            // 
            this.labelDBSync.Location = new System.Drawing.Point(8, 16);
            this.labelDBSync.Name = "labelDBSync";
            this.labelDBSync.Size = new System.Drawing.Size(136, 23);
            this.labelDBSync.TabIndex = 6;
            this.labelDBSync.Text = "Application Sync Class:";
            // 
            // buttonDBSSettings
            // 
            this.buttonDBSSettings.Enabled = false;
            this.buttonDBSSettings.Image = ((System.Drawing.Image)(resources.GetObject("buttonDBSSettings.Image")));
            this.buttonDBSSettings.Location = new System.Drawing.Point(152, 40);
            this.buttonDBSSettings.Name = "buttonDBSSettings";
            this.buttonDBSSettings.Size = new System.Drawing.Size(24, 24);
            this.buttonDBSSettings.TabIndex = 8;
            this.buttonDBSSettings.Click += new System.EventHandler(this.buttonDBSSettings_Click);
            // 
            // panelConnectionSettings
            // 
            this.panelConnectionSettings.Location = new System.Drawing.Point(0, 288);
            this.panelConnectionSettings.Name = "panelConnectionSettings";
            this.panelConnectionSettings.Size = new System.Drawing.Size(192, 200);
            this.panelConnectionSettings.TabIndex = 10;
            // 
            // connectionManager
            // 
            this.connectionManager.Location = new System.Drawing.Point(8, 176);
            this.connectionManager.Name = "connectionManager";
            this.connectionManager.Size = new System.Drawing.Size(176, 96);
            this.connectionManager.TabIndex = 11;
            // 
            // DeviceSetSettings
            // 
            this.Controls.Add(this.connectionManager);
            this.Controls.Add(this.panelConnectionSettings);
            this.Controls.Add(this.buttonDBSSettings);
            this.Controls.Add(this.comboBoxDBSync);
            this.Controls.Add(this.labelDBSync);
            this.Controls.Add(this.checkBoxAutoSave);
            this.Controls.Add(this.buttonConnect);
            this.Controls.Add(this.checkBoxAutoConnect);
            this.Name = "DeviceSetSettings";
            this.Size = new System.Drawing.Size(192, 550);
            this.ResumeLayout(false);
        }

        #endregion

        #region Event Handlers

        private void buttonConnect_Click(object sender, EventArgs e)
        {
            // The button's text doubles as the connection state. "Disconnect" means a connect has
            // been started, and OnDisconnect sets it back to "Connect".
            if (buttonConnect.Text == "Disconnect")
            {
                explicitDisconnect = true;
                Connection.Disconnect();
            }
            else 
            {
                explicitDisconnect = false;
                // Locks the connection type and its settings while connected; OnDisconnect unlocks
                // them again.
                panelConnectionSettings.Enabled = false;
                connectionManager.Enabled = false;

                buttonConnect.Text = "Disconnect";
                Connection.Connect();
            }
        }

        void connection_StateChange(object sender, ConnectionStateChangeEventArgs e)
        {
            // Invoke needs a window handle, so state changes that arrive before the control has
            // one are ignored.
            if (!this.IsHandleCreated)
                return;

            if (e.CurrentState == ConnectionState.Disconnected)
            {
                OnDisconnect();
                // Example: a link drops on its own while Auto Connect is checked and
                // explicitDisconnect is false. OnDisconnect resets the text to "Connect", so the
                // invoked click, with a null sender and null args, takes the connect branch and
                // connects again on the UI thread.
                if (!explicitDisconnect && checkBoxAutoConnect.Checked)
                    this.Invoke(new EventHandler(buttonConnect_Click), new object[2]);
            }
        }

        private delegate void voidVoidDel();

        public void OnDisconnect()
        {
            // StateChange may be raised off the UI thread, so the call re-enters itself through
            // Invoke before it touches any controls.
            if (InvokeRequired)
            {
                Invoke(new voidVoidDel(OnDisconnect));
                return;
            }
            panelConnectionSettings.Enabled = true;
            connectionManager.Enabled = true;

            buttonConnect.Text = "Connect";
        }




        private void comboBoxDBSync_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Looks up a sync instance by the selected attribute's Description. If
            // ShowSettingsOnSelect is set, its options dialog is shown before it is adopted. A
            // null result clears the sync through the property setter.
            IDatabaseSync dbs = Options.GetDatabaseSyncInstance(((DatabaseSyncAttribute)(comboBoxDBSync.SelectedItem)).Description);
            if (dbs != null)
            {
                buttonDBSSettings.Enabled = dbs.HasOptions;
                if (dbs.ShowSettingsOnSelect)
                {
                    dbs.OptionsForm.ShowDialog(this);
                }
                DatabaseSync = dbs;
            }
            else
                DatabaseSync = null;
        }

        private void buttonDBSSettings_Click(object sender, EventArgs e)
        {
            // The button is enabled only while the current sync object reports HasOptions.
            // Pressing OK restarts it (Shutdown, then Initialize) so the new options take effect.
            if (databaseSync.OptionsForm.ShowDialog() == DialogResult.OK)
            {
                databaseSync.Shutdown();
                databaseSync.Initialize();
            }
        }



        private void connectionManager_ConnectionTypeChanged(object sender, EventArgs e)
        {
            //If the connection changes, we need to clear the devices already connection and disconnect
            Connection.ClearConnectors();
            Connection.Disconnect();

            this.panelConnectionSettings.Controls.Clear();

            //Now set the connection to the new type
            this.Connection = connectionManager.Connection;

            //Connect up the connection's devices
            this.Connection.ConnectDevices();

            //Add in the connection settings for this connection type
            this.panelConnectionSettings.Controls.Add(connection.SettingsControl);
        }

        #endregion

        /// <summary>
        /// The setter shuts down the previous object and initializes the new one only when they are
        /// different instances. Assigning the same instance again just refreshes the combo box and
        /// the options button. Assigning null blanks the application sync status and disables the
        /// options button.
        /// </summary>
        public IDatabaseSync DatabaseSync
        {
            get
            {
                return databaseSync;
            }
            set
            {
                IDatabaseSync oldDBSync = databaseSync;
                databaseSync = value;

                if (oldDBSync != null && oldDBSync != databaseSync)
                    oldDBSync.Shutdown();

                if (databaseSync != null)
                {
                    comboBoxDBSync.SelectedIndex = comboBoxDBSync.FindString(databaseSync.Description);
                    buttonDBSSettings.Enabled = databaseSync.HasOptions;

                    //only initialize if new...else it is already initialized
                    if (databaseSync != oldDBSync)
                        databaseSync.Initialize();
                }
                else
                {
                    PyxiSimForm.ActiveForm.SetApplicationSyncStatus(string.Empty, StatusLevel.None);
                    buttonDBSSettings.Enabled = false;
                }
            }
        }
    }
}
