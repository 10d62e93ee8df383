using System;

namespace TordaNia
{
    /// <summary>
    /// The possible ReturnBinException cause bits used in the Exception Type Exception Params.
    /// </summary>
    [Flags]
    public enum ReturnBinGarmentCause
    {
        /// <summary>
        /// Single-bit flags; left and right deposits can be reported together.
        /// </summary>
        None = 0x0,
        ItemDepositedLeftSide = 0x1,
        ItemDepositedRightSide = 0x2,
        ItemStuck = 0x04,
        ItemInLeftSide = 0x8,
        ItemInRightSide = 0x10
    }
}
