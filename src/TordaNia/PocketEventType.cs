namespace TordaNia
{
    /// <summary>
    /// Types of events that can happen to a Pocket.
    /// </summary>
    public enum PocketEventType
    {
        /// <summary>
        /// Unlocked is zero, so a default value reads as Unlocked.
        /// </summary>
        Unlocked = 0,
        Locked = 1,
        Opened = 2,
        Closed = 3
    }
}
