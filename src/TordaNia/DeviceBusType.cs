/*
 * The buses a device can sit on, as listed by IConnection.SupportedBusTypes.
 */
namespace TordaNia {
    public enum DeviceBusType
    {
        None = 0,
        MedCart = 1,
        LowSpeedBus = 2,
        PyxiBus = 3,
    }
}
