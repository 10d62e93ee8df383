/*
 * Flag byte for allocation entries: top two bits mark page kind, and the low six hold a file
 * number.
 */
using System;

namespace TordaNia {
    [Flags]
    internal enum AllocationTableEntryFlags : byte
    {
        None = 0x00,
        FreePage = 0x40,
        FilePage = 0x80,
        FileFirstPage = 0xC0,
        FileNumberMask = 0x3F
    }
}
