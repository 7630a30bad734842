/*
 * Callbacks for an HTTP request: connection and disconnection with status codes, response status
 * and headers, cookies, redirects, TLS server checks and status, transfer start, data and end,
 * errors and log lines.
 */
namespace MelmeTro.core
{
    public interface IHttpRequestEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireError(int errorCode, string description);
        void FireHeader(string field, string value);
        void FireLog(int logLevel, string message, string logType);
        /// <summary>
        /// The accept array is shared with the caller, so a value the handler writes into it is
        /// seen by the caller as its answer to the redirect.
        /// </summary>
        void FireRedirect(string location, bool[] accept);
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        void FireEndTransfer(int direction);
        void FireStatus(string HTTPVersion, int statusCode, string description);
        /// <summary>
        /// Transferred bytes arrive as a slice: length bytes of text starting at offset.
        /// </summary>
        void FireTransfer(int direction, byte[] text, int offset, int length);
    }
}
