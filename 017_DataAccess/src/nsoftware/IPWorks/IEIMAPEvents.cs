/*
 * Event callbacks for the EIMAP component: connection status, headers, idle notices, mailbox
 * rights and listings, message info and parts, protocol trail lines, TLS checks and status,
 * transfer start, progress and end, and errors.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EIMAP event.
     */
    public interface IEIMAPEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FireHeader(string field, string value);
        /// <summary>
        /// The cancel array is shared with the caller, so a value written into it lets the handler
        /// answer the idle notice.
        /// </summary>
        void FireIdleInfo(string message, bool[] cancel);
        void FireMailboxACL(string mailbox, string user, string rights);
        void FireMailboxList(string mailbox, string separator, string flags);
        void FireMessageInfo(string messageId, string subject, string messageDate, string from, string flags, long size);
        /// <summary>
        /// Describes one message part by id, long size, content type, file name, encoding,
        /// parameters, multipart mode, content id and disposition.
        /// </summary>
        void FireMessagePart(string partId, long size, string contentType, string filename, string contentEncoding, string parameters, string multipartMode, string contentId, string contentDisposition);
        void FirePITrail(int direction, string message);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        /// <summary>
        /// Unlike the byte-array variants elsewhere, transferred text here arrives as a string.
        /// </summary>
        void FireTransfer(int direction, long bytesTransferred, int percentDone, string text);
    }
}
