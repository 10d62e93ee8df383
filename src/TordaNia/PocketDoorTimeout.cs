namespace TordaNia
{
    /// <summary>
    /// The possible Pocket Door Timeout values (in seconds) with which a pocket can be unlocked.
    /// </summary>
    public enum PocketDoorTimeout
    {
        /// <summary>
        /// Values are codes, not durations; zero is Infinite and 3 is four minutes.
        /// </summary>
        Infinite = 0,
        OneMinute = 1,
        TwoMinutes = 2,
        FourMinutes = 3,
    }
}
