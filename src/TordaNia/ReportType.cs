/*
 * Combinable report trigger flags: out of range, a one-degree change, or periodic.
 */
using System;

namespace TordaNia {
    [Flags]
    internal enum ReportType : byte
    {
        None = 0x00,
        OutOfRange = 0x01,
        ChangeByOneDegree = 0x02,
        PeriodicReport = 0x04
    }
}
