namespace nsoftware.IPWorks
{
    /*
     * Provides an interface of EMIME event.
     */
    public interface IEMIMEEvents
    {
        /// <summary>
        /// Callbacks raised by a MIME component.
        /// </summary>
        void FireError(int errorCode, string description);
        /// <summary>
        /// A header of the given part, whose value is passed as bytes.
        /// </summary>
        void FireHeader(int partIndex, string field, byte[] value);
        void FireProgress(int percentDone);
    }
}
