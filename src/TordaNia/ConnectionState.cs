/*
 * The values reported by IConnection.State: disconnected, connecting or connected.
 */
namespace TordaNia {
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected
    }
}
