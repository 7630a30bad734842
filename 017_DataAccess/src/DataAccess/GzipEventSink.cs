/*
 * Receives compression progress events and passes only bytes processed and percent done to an
 * optional listener; the other events are accepted and ignored, leaving their array arguments
 * unchanged.
 */
namespace DataAccess
{
    using nsoftware.core;

    internal sealed class GzipEventSink : IGzipEvents, IBaseEvents
    {
        internal IEntryListener tracker;

        public GzipEventSink(IEntryListener listener)
        {
            this.tracker = listener;
        }

        public void FireProgress(byte[] data, string fileName, long bytesProcessed, int percentDone)
        {
            // A null listener is allowed and simply receives nothing.
            if (this.tracker != null)
            {
                this.tracker.ႰႷႳ(bytesProcessed, percentDone);
            }
        }

        public void FireOverwrite(string[] fileName, bool[] overwrite)
        {
        }

        public void FireError(string fileName, int errorCode, int index, string description, bool[] ignore)
        {
        }

        public void FireBeginFile(int index, bool[] skip)
        {
        }

        public void FireEndFile(int index)
        {
        }
    }
}
