/*
 * Event callbacks for the EOAuth component: connection, connection status and disconnection, HTTP
 * status and headers, cookies, redirects, TLS checks and status, transfer progress, errors and
 * logs, plus browser launch and return-URL handling.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EOAuth event.
     */
    public interface IEOAuthEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FireHeader(string field, string value);
        /// <summary>
        /// URL and command are arrays shared with the caller, so a value the handler writes into
        /// them is seen by the caller.
        /// </summary>
        void FireLaunchBrowser(string[] URL, string[] command);
        void FireLog(int logLevel, string message, string logType);
        void FireRedirect(string location, bool[] accept);
        /// <summary>
        /// Reports the returned path and query string, while responseHeaders and responseBody are
        /// shared arrays the handler can fill for the reply.
        /// </summary>
        void FireReturnURL(string URLPath, string queryString, string[] responseHeaders, string[] responseBody);
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        void FireStatus(string HTTPVersion, int statusCode, string description);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
