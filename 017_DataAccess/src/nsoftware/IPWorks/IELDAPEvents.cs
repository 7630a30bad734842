/*
 * Event callbacks for the ELDAP component: connection, connection status and disconnection,
 * protocol trail lines, operation results, extended responses, search results, references, pages
 * and completion, TLS checks and status, and errors.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of ELDAP event.
     */
    public interface IELDAPEvents
    {
        void FireConnected(int statusCode, string description);
        void FireConnectionStatus(string connectionEvent, int statusCode, string description);
        void FireDisconnected(int statusCode, string description);
        void FireError(int errorCode, string description);
        /// <summary>
        /// Like FireResult, but also returns the response name and the raw response value bytes.
        /// </summary>
        void FireExtendedResponse(int messageId, string DN, int resultCode, string resultDescription, string responseName, byte[] responseValue);
        void FirePITrail(int direction, string description, string message);
        void FireResult(int messageId, string DN, int resultCode, string resultDescription);
        void FireSearchComplete(int messageId, string DN, int resultCode, string resultDescription);
        /// <summary>
        /// The cancelSearch array is shared with the caller, so a value the handler writes into it
        /// is seen as its choice to stop further pages.
        /// </summary>
        void FireSearchPage(int messageId, string DN, int resultCode, string resultDescription, bool[] cancelSearch);
        void FireSearchResult(int messageId, string DN);
        void FireSearchResultReference(int messageId, string ldapUrl);
        void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
        void FireSSLStatus(string message);
    }
}
