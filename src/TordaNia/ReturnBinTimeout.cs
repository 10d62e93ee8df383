namespace TordaNia
{
    /// <summary>
    /// The possible Return Bin Timeout values with which a bin can be unlocked.
    /// </summary>
    public enum ReturnBinTimeout
    {
        /// <summary>
        /// Codes, not durations: 3 means four minutes and 0 means no timeout.
        /// </summary>
        Infinite = 0,
        OneMinute = 1,
        TwoMinutes = 2,
        FourMinutes = 3,
    }
}
