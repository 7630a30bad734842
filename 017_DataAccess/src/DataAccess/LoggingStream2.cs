/*
 * A pass-through write stream that forwards each write to the wrapped ByteStream and copies the
 * same bytes to the logger under the given label. Each side is skipped when its reference is null,
 * so the stream can log with no target or forward with no logging. Flush and CloseStream reach
 * only the wrapped stream and write nothing to the log.
 */
using nsoftware.core;
using nsoftware.IPWorks;

namespace DataAccess
{
    internal sealed class LoggingStream2 : ByteStream
    {
        private ICMSLogger logger;

        private string label;

        /// <summary>
        /// A reused one-byte array for WriteByte, so concurrent WriteByte calls on one instance
        /// would share it.
        /// </summary>
        private byte[] singleByte = new byte[1];

        private DefaultEHTTPEvents.CallbackHolder inner;

        public LoggingStream2(ByteStream stream, ICMSLogger logger, string label)
        {
            inner.Context = null;
            this.logger = logger;
            this.label = label;
            inner.Context = stream;
        }

        public override void WriteByte(int value)
        {
            if (inner.Context != null)
            {
                inner.Context.WriteByte(value);
            }

            if (logger != null)
            {
                // Only the low 8 bits of value are logged; e.g. 0x1FF is logged as 0xFF.
                singleByte[0] = (byte)(value & 0xFF);
                logger.AppendLog(label, singleByte, 0, 1);
            }
        }

        public override void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public override void Write(byte[] data, int offset, int count)
        {
            if (inner.Context != null)
            {
                inner.Context.Write(data, offset, count);
            }

            if (logger != null)
            {
                logger.AppendLog(label, data, offset, count);
            }
        }

        public override void Flush()
        {
            if (inner.Context != null)
            {
                inner.Context.Flush();
            }
        }

        public override void CloseStream()
        {
            if (inner.Context != null)
            {
                inner.Context.CloseStream();
            }
        }

        static LoggingStream2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
