namespace TordaNia
{
    /// <summary>
    /// Supplies the database synchronization connection needed to connect PyxiSim to the database.
    /// </summary>
    public interface IDatabaseSync
    {
        /// <summary>
        /// Gets or sets the description of what this database provider does. Used for menu activation.
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// PostSerialization callback for the connection.
        /// </summary>
        void OnDeserialization();

        /// <summary>
        /// Gets a value indicating whether object has property options.
        /// </summary>
        bool HasOptions { get; }

        /// <summary>
        /// Gets a reference to a form that contains properties of this object.
        /// </summary>
        System.Windows.Forms.Form OptionsForm { get; }

        /// <summary>
        /// Gets a value indicating whether this sync connection can create devices.
        /// </summary>
        bool CanCreateDevices { get; }

        /// <summary>
        /// Gets a value indicating whether the settings form should be shown when the menu is selected.
        /// </summary>
        bool ShowSettingsOnSelect { get; }

        /// <summary>
        /// Creates devices that are to live on the connector.
        /// </summary>
        /// <param name="deviceSet">The deviceset that will live on the device.</param>
        /// <param name="pd">Progress dialog to use for feedback on this operation.</param>
        void CreateDevices(DeviceSet deviceSet, ProgressDialog pd);

        /// <summary>
        /// Initializes the database provider. The database provider is responsible for
        /// connecting to the database and should do so upon initialization to prevent
        /// connection time-outs.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Refreshes the device, i.e. reload their values, call any method available on the devices.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Provides a hook for this database connection to shutdown its services upon PyxiSim closing.
        /// </summary>
        void Shutdown();
        
        /// <summary>
        /// Updates the PyxiSim status bar: number of devices, number of device today, etc.
        /// </summary>
        void UpdateStatusBar();

        /// <summary>
        /// Loads known PyxiSim devices from the database and returns a Hashtable
        /// that can be parsed by the caller to re-load the PyxiSim devices.
        /// NOTE: This is used when changing protocol versions in the menu UI.
        /// </summary>
        /// <returns>A HashTable containing the known PyxiSim devices loaded from the database.</returns>
        System.Collections.Hashtable RefreshDevices();
    }
}
