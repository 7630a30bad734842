using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Write-only stream that collects bytes and passes them to sink.oo in chunks.
    /// </summary>
    internal sealed class BufferedWriteStream : Stream
    {
        private ByteBuffer2 buffer;
        private IPgpSettings sink;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="_context"></param>
        internal BufferedWriteStream(IPgpSettings _context)
        {
            buffer = new ByteBuffer2();
            sink = _context;
        }

        /// <summary>
        /// 1バイト追記します。
        /// </summary>
        /// <param name="c"></param>
        public void WriteSingleByte(int c)
        {
            // Flush runs as soon as buffer.CountBytes() reaches 131072.
            buffer.AppendByte((byte)c);
            if (buffer.CountBytes() >= 131072) Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.buffer.SetFromStart(StringUtil2.CopyRange(buffer, offset, count), count);
            if (this.buffer.CountBytes() >= 131072) Flush();
        }

        public override void Flush()
        {
            // sink.oo is skipped when buffer.CountBytes() is not positive, and buffer.Reset() runs only after
            // sink.oo returns.
            if (buffer.CountBytes() > 0) { sink.oo(buffer); buffer.Reset(); }
        }

        /// <summary>
        /// sink.oo is called once more after buffer.Reset(), even when Flush has just called it.
        /// </summary>
        public void FlushAndSend()
        {
            Flush();
            buffer.Reset();
            sink.oo(buffer);
        }

        /// <summary>
        /// 未実装。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count) { throw new CodedException(508, "Not implemented"); }

        /// <summary>
        /// 未実装。
        /// </summary>
        /// <param name="offset"></param>
        /// <param name="origin"></param>
        /// <returns></returns>
        public override long Seek(long offset, SeekOrigin origin) { throw new CodedException(508, "Not implemented"); }

        /// <summary>
        /// 未実装。
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value) { throw new CodedException(508, "Not implemented"); }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        /// <summary>
        /// 書き込み属性を返します。
        /// </summary>
        public override bool CanWrite { get { return true; } }

        public override long Length { get { return 0; } }

        public override long Position { get { return 0; } set { } }
    }
}
