/*
 * Presents a stream as a ByteStream by forwarding every member to the wrapped inner stream. It
 * adds no buffering or state of its own beyond that reference.
 */
using System.IO;

namespace App.Messaging
{
    internal sealed class BufferedOutput : ByteStream
    {
        private Stream inner;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="_stream"></param>
        public BufferedOutput(Stream _stream)
        {
            // The stream is stored without a check, so a null argument only fails when a member is
            // first used.
            inner = _stream;
        }

        /// <summary>
        /// 読み取り可能な場合のみtrueを返します。
        /// </summary>
        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        /// <summary>
        /// 書き込みが可能な場合のみtrueを返します。
        /// </summary>
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override void Flush()
        {
            inner.Flush();
        }
        public override long Length
        {
            get
            {
                return inner.Length;
            }
        }
        public override long Position
        {
            get
            {
                return inner.Position;
            }
            set
            {
                inner.Position = value ;
            }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }
        public override void Close()
        {
            base.Close();
            // base.Close runs first, then inner is closed. The reference is kept, so every later
            // Close call closes inner again.
            if (inner != null)
            {
                inner.Close();
            }
        }
    }
}
