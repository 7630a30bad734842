/*
 * Callbacks for an SSH reverse tunnel: connection, connection-status changes, disconnection,
 * errors and SSH status messages, with codes as ints and descriptions as strings.
 */
namespace MelmeTro.core
{
    /*
     * Provides the interface of SSHReverseTunnel events.
     */
    public interface ISSHReverseTunnelEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireError(int statusCode, string description);
        void FireSSHStatus(string message);
    }
}
