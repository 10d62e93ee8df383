/*
 * Failure kinds for a device; None means no failure is selected.
 */
namespace TordaNia {
    public enum DeviceFailureType
    {
        None = 0,
        NotCommunicating = 1,
        Open = 2,
        Close = 3
    }
}
