/*
 * Event callbacks for the EMX component: errors and per-request responses listing a mail server
 * with precedence, time to live and status.
 */
namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EMX event.
     */
    public interface IEMXEvents
    {
        void FireError(int errorCode, string description);
        void FireResponse(int requestId, string domain, string mailServer, int precedence, int timeToLive, int statusCode, string description, bool authoritative);
    }
}
