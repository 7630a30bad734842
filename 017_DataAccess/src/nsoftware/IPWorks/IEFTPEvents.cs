/*
 * Event callbacks for the EFTP component: connection status, directory listing entries, protocol
 * trail lines, TLS checks and status, transfer start, progress and end, and errors.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EFTP event.
     */
    public interface IEFTPEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        /// <summary>
        /// Each directory entry arrives as its raw text plus name, directory flag, long size and
        /// time string.
        /// </summary>
        void FireDirList(string dirEntry, string fileName, bool isDir, long fileSize, string fileTime);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FirePITrail(int direction, string message);
        /// <summary>
        /// The accept array is shared with the caller, so a value written into it is the handler's
        /// verdict on the certificate.
        /// </summary>
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
    }
}
