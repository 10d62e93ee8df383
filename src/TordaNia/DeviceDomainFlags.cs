using System;

namespace TordaNia {
    [Flags]
    public enum DeviceDomainFlags
    {
        None = 0,
        /// <summary>
        /// All covers every single-bit domain through CubieMobileDock.
        /// </summary>
        All = 0xFF,
        MedStation = 0x01,
        Anesthesia = 0x02,
        Supply = 0x04,
        /// <summary>
        /// DuoStation is MedStation | Supply, not its own bit, so HasFlag matches both domains.
        /// </summary>
        DuoStation = 0x05,
        Scrub = 0x08,
        ControlPoint = 0x10,
        Davinci = 0x20,
        AnesthesiaES = 0x40,

        /// <summary>
        /// The CubieMobileDock, though Alaris, is not backwards compatible
        /// with any Alaris hardware, hence the new domain, instead of making
        /// the All domain more generic.
        /// </summary>
        CubieMobileDock = 0x80,
    }
}
