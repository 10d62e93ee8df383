namespace TordaNia {
    /// <summary>
    /// Designed to map the DSAccess Module.Address column's value 
    /// to which PyxiSim cabinet we should be emulating.
    /// </summary>
    public enum CabinetEmulationType : byte
    {
        /// <summary>
        /// Byte values match the Module.Address column values being mapped.
        /// </summary>
        Main = 0,
        CabinetAdapter = 1,
        PyxisMini = 2
    }
}
