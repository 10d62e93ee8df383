namespace TordaNia
{
    /// <summary>
    /// The per cell Moab failure conditions specific to MedStation.
    /// </summary>
    public enum MoabCellFailureType
    {
        /// <summary>
        /// Zero means no failure; each other value selects one per-cell failure.
        /// </summary>
        None = 0,
        NotCommunicating = 1,
        GroundFault = 2,
        Open = 3,
        Close = 4,
        Read = 5,
        Write = 6,
        Release = 7
    }
}
