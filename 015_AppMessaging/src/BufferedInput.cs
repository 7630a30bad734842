/*
 * Wraps a stream and, after SetPrefixSize, keeps a prefix buffer of the next bytes read from it,
 * so a reader can look ahead and then rewind. It rewinds with ResetPrefix, or by setting Position
 * back inside the buffered range. refill tops up the prefix from inner. Read serves bytes from the
 * prefix first, and drops it once it is full and used up, reading straight from inner after that.
 * While a prefix exists, Position is computed from the buffered bytes; writes, seeks, length and
 * flushing always go straight to inner.
 */
using System;
using System.IO;

namespace App.Messaging
{
    internal sealed class BufferedInput : ByteStream
    {
        /// <summary>
        /// Wrapped stream; set to null by Close.
        /// </summary>
        private Stream inner;
        /// <summary>
        /// Look-ahead bytes. Null means no prefix is active, and every member then goes straight to
        /// inner.
        /// </summary>
        private byte[] prefix;
        /// <summary>
        /// prefixFilled is how many prefix bytes have been fetched from inner, and prefixPos is how
        /// many of those the reader has consumed.
        /// </summary>
        private int prefixFilled;
        private int prefixPos;

        /// <summary>
        /// Streamを抱えているコンストラクタです。
        /// </summary>
        /// <param name="_stream"></param>
        public BufferedInput(Stream _stream)
        {
            inner = _stream;
        }

        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return inner.CanSeek; } }
        /// <summary>
        /// 書き込みの可能性がある場合はtrueを返します。
        /// </summary>
        public override bool CanWrite { get { return inner.CanWrite; } }
        public override void Flush()
        {
            inner.Flush();
        }
        /// <summary>
        /// ストリーム長を返します。
        /// </summary>
        public override long Length
        {
            get
            {
                return inner.Length;
            }
        }
        /// <summary>
        /// ストリーム現在位置を返します。
        /// </summary>
        public override long Position
        {
            get
            {
                // inner has already been read prefixFilled bytes past the prefix start, so the
                // logical position is inner.Position - prefixFilled + prefixPos. For example,
                // inner at 120 with 20 bytes fetched and 5 consumed gives 105.
                if (prefix != null) return inner.Position - prefixFilled + prefixPos;
                return inner.Position;
            }
            set
            {
                if (prefix != null)
                {
                    // o is where the prefix starts in inner. A target between o and o +
                    // prefix.Length - 1 is served by moving prefixPos after a refill, for example
                    // o = 100 and value 104 gives prefixPos 4. If inner ends before that byte was
                    // fetched, it throws. Any target outside that window drops the prefix and
                    // positions inner directly.
                    long o = inner.Position - prefixFilled;
                    if (value >= o && value < o + prefix.Length)
                    {
                        refill();
                        if (value < o + prefixFilled)
                        {
                            prefixPos = (int)(value - o);
                            return;
                        }
                        throw new Exception("Can not set position");
                    }
                    else
                    {
                        prefix = null;
                    }
                }
                inner.Position = value;
            }
        }
        /// <summary>
        /// ストリームを読み込みます。
        /// 先頭バッファがあればそこから、なければ基本ストリームから行います。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (prefix != null)
            {
                refill();
                // a is the number of bytes taken from the prefix. For example, with a 16-byte
                // prefix filled and prefixPos 10, a request for 20 takes 6 here and asks inner for
                // the other 14.
                int a = Math.Min(count, prefixFilled - prefixPos);
                Array.Copy(prefix, prefixPos, buffer, offset, a);
                prefixPos += a;
                offset += a;
                count -= a;
                // A prefix shorter than its array means inner already came up short, so only the
                // prefix bytes are returned. Otherwise the prefix is used up and dropped, and the
                // remainder comes from inner, with both counts summed.
                if (prefixFilled < prefix.Length || count == 0) return a;
                prefix = null;
                return inner.Read(buffer, offset, count) + a;
            }
            else
            {
                return inner.Read(buffer, offset, count);
            }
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

        public void SetPrefixSize(int _len)
        {
            // Zero or negative sizes are ignored, leaving any current prefix. A new prefix
            // discards earlier buffered bytes. Nothing is fetched here; the first refill reads
            // from wherever inner is at that moment.
            if (_len <= 0) return;
            prefix = new byte[_len];
            prefixPos = prefixFilled = 0;
        }
        public void ResetPrefix()
        {
            // Moves back to the first buffered byte. Once Read has dropped the prefix, this has no
            // effect on reading.
            prefixPos = 0;
        }

        void refill()
        {
            // Makes a single read into the unfilled tail. A short read leaves prefixFilled below
            // prefix.Length, and a later call reads again.
            if (prefix != null && prefixFilled < prefix.Length)
            {
                int l = inner.Read(prefix, prefixFilled, prefix.Length - prefixFilled);
                prefixFilled += l;
            }
        }

        public override void Close()
        {
            base.Close();
            // inner is set to null after closing, so a second Close does not close it again.
            if (inner != null)
            {
                inner.Close();
                inner = null;
            }
        }
    }
}
