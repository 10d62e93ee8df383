namespace TordaNia
{
    /// <summary>
    /// The per cell ScrubIC failure conditions specific to Scrub.
    /// </summary>
    public enum ScrubICCellFailureType
    {
        /// <summary>
        /// Zero means no failure; Unlock and Lock each select one failure.
        /// </summary>
        None = 0,
        Unlock = 1,
        Lock = 2
    }
}
