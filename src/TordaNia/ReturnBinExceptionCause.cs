namespace TordaNia
{
    /// <summary>
    /// The possible ReturnBinException cause types used in the Exception Type Exception Params.
    /// </summary>
    public enum ReturnBinExceptionCause
    {
        /// <summary>
        /// CauseMask keeps the low four bits; mask before comparing, since 0x80 may also be set.
        /// </summary>
        CauseMask = 0x0F,
        ItemDepositedOrStuck = 0x0,
        BinDoorOpened,
        BinDoorClosed,
        BinLatchUnexpectedlyOpened,
        BinLatchUnexpectedlyClosed,
        BinIsFull,
        BinNoLongerFull,
        UserTimeout,

        // There is some hardware strangeness that takes place for bin 1 that warrants
        // having exception cause bit flagged for it.
        ExceptionForBin1 = 0x80
    }
}
