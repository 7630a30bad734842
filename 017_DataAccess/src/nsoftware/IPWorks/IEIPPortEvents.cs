/*
 * Event callbacks for the EIPPort component: connection, connection status and disconnection,
 * incoming data with an end-of-line flag, readiness to send, errors and TLS server checks and
 * status.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EIPPort event.
     */
    public interface IEIPPortEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDataIn(byte[] text, bool EOL);
        void FireDisconnected(int statusCode, string description);
        void FireError(int errorCode, string description);
        void FireReadyToSend();
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
    }
}
