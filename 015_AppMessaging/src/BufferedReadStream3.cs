using System.IO;

namespace App.Messaging
{
    /// <summary>
    /// Read-only stream over chunks supplied by source.oe, copied through a fixed 131072-byte
    /// array.
    /// </summary>
    internal sealed class BufferedReadStream3 : Stream
    {
        private ByteBuffer2 buffer;
        private byte[] readBuffer;
        private int readPos;
        private int bufferLength;
        private IPgpSettings source;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="_context"></param>
        internal BufferedReadStream3(IPgpSettings _context)
        {
            buffer = new ByteBuffer2();
            // 131072 bytes is 128 × 1024. FillBuffer caps each copy at the same size, so the two
            // must change together.
            readBuffer = new byte[131072];
            readPos = 0;
            bufferLength = 0;
            source = _context;
        }

        /// <summary>
        /// 1バイト読み込みます。
        /// 終端に達した場合は-1を返します。
        /// </summary>
        /// <returns></returns>
        public int ReadSingleByte()
        {
            // Bytes are masked to 0–255 so that -1 can only mean end of data.
            int ret = -1;
            if (readPos >= bufferLength)
            {
                FillBuffer();
                if (bufferLength == 0) return ret;
            }
            ret = readBuffer[readPos++] & 255;
            return ret;
        }

        /// <summary>
        /// The first byte goes through ReadSingleByte, and at end of data this returns 0.
        /// After that, bytes are copied in blocks, and a read stops short when a refill yields
        /// nothing. With _count 10 and 4 bytes left in the array, those 4 are copied, then a refill
        /// supplies the other 6.
        /// </summary>
        public override int Read(byte[] _buffer, int _offset, int _count)
        {
            int ch = ReadSingleByte();
            if (ch == -1) return 0;
            _buffer[_offset] = (byte)ch;
            int ret = 1; _count--;
            int amt;
            while (_count > 0)
            {
                if (readPos >= bufferLength)
                {
                    FillBuffer();
                    if (bufferLength == 0) return ret;
                }
                amt = _count < bufferLength - readPos ? _count : bufferLength - readPos;
                PgpHelper.CopyBytes(readBuffer, readPos, _buffer, ret + _offset, amt);
                _count -= amt;
                readPos += amt;
                ret += amt;
            }
            return ret;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public int GetLengthValue()
        {
            return 0;
        }
        public override void Flush() { throw new CodedException(508, "Not implemented");  }

        public override long Length { get { return GetLengthValue(); } }

        public override long Position { get { return 0; } set { } }

        /// <summary>
        /// Seekは未実装です。
        /// </summary>
        /// <param name="_offset"></param>
        /// <param name="_origin"></param>
        /// <returns></returns>
        public override long Seek(long _offset, SeekOrigin _origin) { throw new CodedException(508, "Not implemented"); }

        /// <summary>
        /// 未実装。
        /// </summary>
        /// <param name="value"></param>
        public override void SetLength(long value) { throw new CodedException(508, "Not implemented"); }

        /// <summary>
        /// 未実装。
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public override void Write(byte[] buffer, int offset, int count) { throw new CodedException(508, "Not implemented"); }

        /// <summary>
        /// source.oeを内部的に利用して、次のバッファを作成する、内部処理関数。
        /// </summary>
        internal void FillBuffer()
        {
            // Positions are reset first, so bufferLength stays 0, read as end of data, when
            // nothing new arrives. source.oe is called only when buffer.CountBytes() is not positive. At
            // most 131072 bytes are copied per fill, and that amount is then passed to buffer.RemoveHead.
            readPos = 0;
            bufferLength = 0;
            if (buffer.CountBytes() <= 0)
                source.oe(buffer);
            if (buffer.CountBytes() > 0)
            {
                bufferLength = buffer.CountBytes();
                if (bufferLength >= 131072) bufferLength = 131072;
                PgpHelper.CopyBytes(buffer.GetBuffer(), 0, readBuffer, 0, bufferLength);
                buffer.RemoveHead(bufferLength);
            }
        }
    }
}
