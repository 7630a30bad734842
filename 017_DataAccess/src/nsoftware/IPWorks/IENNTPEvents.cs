/*
 * Event callbacks for the ENNTP component: connection status, group lists, overviews and searches,
 * headers, protocol trail lines, TLS checks and status, transfer start, progress and end, and
 * errors.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of ENNTP event.
     */
    public interface IENNTPEvents
    {
         void FireConnectionStatus(string connectionEvent, int statusCode, string description);
         void FireEndTransfer(int direction);
         void FireError(int errorCode, string description);
         void FireGroupList(string group, long firstArticle, long lastArticle, bool canPost);
         /// <summary>
         /// Gives one article's number, subject, sender, date, message id, references, long size,
         /// line count and other headers.
         /// </summary>
         void FireGroupOverview(long articleNumber, string subject, string from, string articleDate, string messageId, string references, long articleSize, long articleLines, string otherHeaders);
         void FireGroupSearch(long articleNumber, string header);
         void FireHeader(string field, string value);
         void FirePITrail(int direction, string message);
         void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
         void FireSSLStatus(string message);
         void FireStartTransfer(int direction);
         /// <summary>
         /// Besides byte count and percent, carries the text bytes and an end-of-line flag.
         /// </summary>
         void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
    }
}
