/*
 * Carries why a return bin event was raised, plus an optional garment cause; the one-argument
 * constructor leaves garmentCause at its enum default.
 */
using System;

namespace TordaNia
{
    public class ReturnBinExceptionEventArgs : EventArgs
    {
        public readonly ReturnBinExceptionCause cause;
        public readonly ReturnBinGarmentCause garmentCause;

        public ReturnBinExceptionEventArgs(ReturnBinExceptionCause cause)
        {
            this.cause = cause;
        }

        public ReturnBinExceptionEventArgs(ReturnBinExceptionCause cause, ReturnBinGarmentCause garmentCause)
            : this(cause)
        {
            this.garmentCause = garmentCause;
        }
    }
}
