namespace TordaNia
{
    /// <summary>
    /// The enumeration to decide which LED Chase Cycle we should be using.
    /// </summary>
    public enum ChaseLEDCycle
    {
        /// <summary>
        /// Off is zero, so a default value means no chase cycle.
        /// </summary>
        Off = 0,
        Odd = 1,
        Even = 2
    }
}
