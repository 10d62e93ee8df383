namespace TordaNia
{
    /// <summary>
    /// Assigns a status level to an action: no action, idle, good, warn, or error condition.
    /// </summary>
    public enum StatusLevel
    {
        /// <summary>
        /// Values increase from None to Error in declaration order.
        /// </summary>
        None = 0,
        Idle = 1,
        Good = 2,
        Warn = 3,
        Error = 4
    }
}
