namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EDNS event.
     */
    public interface IEDNSEvents
    {
        /// <summary>
        /// Callbacks raised by a DNS client.
        /// </summary>
        void FireError(int errorCode, string description);
        /// <summary>
        /// The requestId ties the response to its request.
        /// </summary>
        void FireResponse(int requestId, string domain, int statusCode, string description, bool authoritative);
    }
}
