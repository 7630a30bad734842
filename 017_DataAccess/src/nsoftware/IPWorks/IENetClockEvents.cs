namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of ENetClock event.
     */
    public interface IENetClockEvents
    {
        /// <summary>
        /// Callbacks raised by a time client; it reports errors only.
        /// </summary>
        void FireError(int errorCode, string description);
    }
}
