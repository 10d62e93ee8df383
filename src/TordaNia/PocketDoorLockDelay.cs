namespace TordaNia
{
    /// <summary>
    /// Possible lock delay times after a pocket's lid is opened.
    /// </summary>
    public enum PocketDoorLockDelay
    {
        /// <summary>
        /// Values are codes, not seconds: longer delays have smaller values, and None is 3.
        /// </summary>
        FiveSeconds = 0,
        TwoSeconds = 1,
        OneSecond = 2,
        None = 3,
    }
}
