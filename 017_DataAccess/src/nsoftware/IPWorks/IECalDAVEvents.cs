/*
 * Event callbacks for the ECalDAV component: connection, connection status and disconnection, HTTP
 * status and headers, cookies, redirects, TLS checks and status, transfer start, progress and end,
 * errors and logs, plus calendar results.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of ECalDAV event.
     */
    public interface IECalDAVEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        /// <summary>
        /// Delivers one resource's URI, response status, ETag and calendar data, all as strings.
        /// </summary>
        void FireEventDetails(string resourceURI, string responseStatus, string ETag, string calendarData);
        /// <summary>
        /// Reports a busy type with its busy range as strings.
        /// </summary>
        void FireFreeBusy(string busyType, string busyRange);
        void FireHeader(string field, string value);
        void FireLog(int logLevel, string message, string logType);
        void FireRedirect(string location, bool[] accept);
        void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure);
        /// <summary>
        /// The accept array is shared with the caller, so a value the handler writes into it is
        /// seen as its verdict on the server certificate.
        /// </summary>
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        void FireStatus(string HTTPVersion, int statusCode, string description);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
