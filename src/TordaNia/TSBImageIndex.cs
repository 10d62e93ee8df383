namespace TordaNia
{
    /// <summary>
    /// Represents the temperature state button image index values.
    /// </summary>
    internal enum TSBImageIndex
    {
        /// <summary>
        /// Values are image list indices, so they must match the image order.
        /// </summary>
        InRange = 0,
        OutOfRangeTiming = 1,
        OutOfRange = 2
    }
}
