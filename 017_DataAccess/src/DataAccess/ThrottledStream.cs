/*
 * Passes reads through to a wrapped byte stream, counts the bytes consumed and turns that count
 * into a percentage within a start-to-end band, which it fires as a progress event on the session.
 * A report fires only after more than an interval of bytes has passed since the last one, and it
 * runs under a shared lock object.
 */
using nsoftware.IPWorks; 
namespace DataAccess
{	
	internal sealed class ThrottledStream : ByteStream 
    {
        private DefaultEHTTPEvents.CallbackHolder inner;
        private long position;
        private long lastReported;
        private long totalLength;
        private int startPercent;
        private int endPercent;
        private MimeSession session;
        private object syncRoot;
        private long reportInterval;

        internal ThrottledStream(ByteStream inner, long length, int startPercent, int endPercent, MimeSession session, object syncRoot)
		{
            position = 0L;
            lastReported = 0L;
            this.inner.Context = inner;
            this.totalLength = length;
            this.startPercent = startPercent;
            this.endPercent = endPercent;
            this.session = session;
            this.syncRoot = syncRoot;
            // This gives about one report per percentage point: a length of 1,000,000 with a band
            // of 10 to 60 gives 20,000 bytes. An empty or inverted band uses a fixed 1,000,000
            // bytes instead.
            this.reportInterval = ((endPercent > startPercent) ? (this.totalLength / (long)(endPercent - startPercent)) : 1000000L);
        }
        private void AddProgress(int count)
        {
            this.position += (long)count;
            if (this.position - this.lastReported > this.reportInterval)
            {
                object syncRoot = this.syncRoot; 
                lock (syncRoot)
                {
                    // A zero length skips the event, which avoids dividing by zero, but the
                    // position is still recorded.
                    if (this.totalLength != 0L)
                    {
                        // Multiplying before dividing, in long, keeps precision: 500,000 of
                        // 1,000,000 bytes in a band of 10 to 60 reports 35.
                        this.session.FireProgressEvent(this.startPercent + (int)(position * ((long)this.endPercent - (long)this.startPercent) / totalLength));
                    }
                    this.lastReported = this.position;
                }
            }
        }

        public override int ReadByte()
        {
            int result = this.inner.Context.ReadByte();
            this.AddProgress(1);
            return result;
        }
        public override int Read(byte[] buffer)
        {
            int num = this.inner.Context.Read(buffer);
            this.AddProgress(num);
            return num;
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            int num = this.inner.Context.Read(buffer, offset, count);
            this.AddProgress(num);
            return num;
        }
        public override long Seek(long offset)
        {
            long result = this.inner.Context.Seek(offset);
            // Seeking moves the counter by the offset without firing a report.
            this.position += offset;
            return result;
        }

        public override void CloseStream()
        {
            this.inner.Context.CloseStream();
        }
    }
}
