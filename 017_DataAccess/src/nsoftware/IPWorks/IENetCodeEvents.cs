namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of ENetCode event.
     */
    public interface IENetCodeEvents
    {
        /// <summary>
        /// Callbacks raised by an encoder, with errors and progress in percent.
        /// </summary>
        void FireError(int errorCode, string description);
        void FireProgress(int percentDone);
    }
}
