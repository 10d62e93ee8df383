namespace TordaNia
{
    /// <summary>
    /// Direction of the carousel control (which way to rotate).
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// IN is zero and therefore the default direction.
        /// </summary>
        IN = 0x00,
        OUT = 0x01
    }
}
