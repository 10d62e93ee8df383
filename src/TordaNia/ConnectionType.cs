/*
 * The kind of connection an IConnection reports; None means no specific kind.
 */
namespace TordaNia {
    public enum ConnectionType
    {
        None = 0,
        NamedPipe = 1,
        Pccp = 2
    }
}
