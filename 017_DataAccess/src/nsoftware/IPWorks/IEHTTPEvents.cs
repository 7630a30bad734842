/*
 * Event callbacks for the EHTTP component: connection, connection status and disconnection, HTTP
 * status line and headers, cookies, redirects, TLS server checks and status, transfer start,
 * progress and end, errors and log lines.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EHTTP event.
     */
    public interface IEHTTPEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FireHeader(string field, string value);
        void FireLog(int logLevel, string message, string logType);
        /// <summary>
        /// The accept array is shared with the caller, so a value the handler writes into it is
        /// seen by the caller as its decision on the redirect.
        /// </summary>
        void FireRedirect(string location, bool[] accept);
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        void FireStatus(string HTTPVersion, int statusCode, string description);
        /// <summary>
        /// Progress arrives as a long byte count and a percent, together with the transferred text
        /// bytes.
        /// </summary>
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
