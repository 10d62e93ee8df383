/*
 * Event arguments that pass a CubieIISerialNumbers value to handlers; the readonly field is
 * assigned only in the constructor.
 */
using System;

namespace TordaNia
{
    public class SerialNumbersChangedEventArgs : EventArgs
    {
        public readonly CubieIISerialNumbers SerialNumbers;

        public SerialNumbersChangedEventArgs(CubieIISerialNumbers serialNumbers)
        {
            SerialNumbers = serialNumbers;
        }
    }
}
