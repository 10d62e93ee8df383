namespace TordaNia
{
    /// <summary>
    /// Open types used with the Device Open command.
    /// </summary>
    public enum OpenType
    {
        /// <summary>
        /// None is zero, the default when no open type is set.
        /// </summary>
        None = 0,
        Pop = 1,
        Unlock = 2
    }
}
