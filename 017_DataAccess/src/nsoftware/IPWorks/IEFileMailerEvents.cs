/*
 * Event callbacks for the EFileMailer component: connection status, protocol trail lines, TLS
 * checks and status, transfer start, progress and end, and errors.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EFileMailer event.
     */
    public interface IEFileMailerEvents
    {
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireEndTransfer(int direction);
        void FireError(int errorCode, string description);
        void FirePITrail(int direction, string message);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
        void FireStartTransfer(int direction);
        /// <summary>
        /// Unlike several sibling transfer callbacks, this one carries no text, only direction,
        /// byte count and percent.
        /// </summary>
        void FireTransfer(int direction, long bytesTransferred, int percentDone);
    }
}
