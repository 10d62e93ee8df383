namespace TordaNia {
    /// <summary>
    /// The types used with the GetAllPocketStatus commands.
    /// </summary>
    public enum AllPocketStatusType
    {
        /// <summary>
        /// Values are set explicitly, so reordering members does not change them.
        /// </summary>
        PocketContents = 0,
        DoorStatus = 1,
        LatchStatus = 2
    }
}
