/*
 * A ByteStream that forwards writes, Flush and Close to an optional inner stream and passes every
 * written byte range to debugLog.N under a fixed category. Either target may be null, and Flush
 * and Close reach only the inner stream.
 */
namespace App.Messaging
{
    internal sealed class TeeByteStream
        : ByteStream
    {
        private DigestSink debugLog;
        private string category;
        private ByteStream inner;
        private byte[] singleByte = new byte[1];

        public TeeByteStream(ByteStream inner, DigestSink debugLog, string category)
        {
            this.debugLog = debugLog;
            this.category = category;
            this.inner = inner;
        }

        public override void WriteByte(int value)
        {
            if (inner != null)
            {
                inner.WriteByte(value);
            }

            if (debugLog != null)
            {
                // Only the low eight bits are kept, and one reused array carries the byte to the
                // sink.
                singleByte[0] = (byte)(value & 0xff);
                debugLog.N(category, singleByte, 0, 1);
            }
        }

        public override void WriteBytes(byte[] data)
        {
            Write(data, 0, data.Length);
        }

        public override void Write(byte[] data, int offset, int length)
        {
            if (inner != null)
            {
                inner.Write(data, offset, length);
            }

            if (debugLog != null)
            {
                debugLog.N(category, data, offset, length);
            }
        }

        public override void Flush()
        {
            if (inner != null)
            {
                inner.Flush();
            }
        }

        public override void Close()
        {
            if (inner != null)
            {
                inner.Close();
            }
        }
    }

}
