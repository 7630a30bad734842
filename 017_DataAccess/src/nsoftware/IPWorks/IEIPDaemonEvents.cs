/*
 * Event callbacks for the EIPDaemon component, where every event except the connection request
 * names a connection id; they cover connects, incoming data, readiness to send, disconnects,
 * errors and TLS client checks and status.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EIPDaemon event.
     */
    public interface IEIPDaemonEvents
    {
        void FireConnected(string connectionId, int statusCode, string description);
        /// <summary>
        /// Arrives before a connection id exists, so it carries address and port; the shared accept
        /// array lets the handler admit or refuse the request.
        /// </summary>
        void FireConnectionRequest(string address, int port, bool[] accept);
        void FireDataIn(string connectionId, byte[] text, bool EOL);
        void FireDisconnected(string connectionId, int statusCode, string description);
        void FireError(string connectionId, int errorCode, string description);
        void FireReadyToSend(string connectionId);
        void FireSSLClientAuthentication(string connectionId, byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string connectionId, string message);
    }
}
