/*
 * Two one-way Stream views over a ByteStream. ReaderStream allows only reading and WriterStream
 * allows only writing. Each passes its allowed operations to the pipe. Each throws
 * NotSupportedException for Length, Position, Seek, SetLength and the opposite direction. Close
 * and Flush pass through on both views, so either view can close the pipe.
 */
using System;
using System.IO;

namespace App.Messaging
{
    internal sealed class ReaderStream : Stream
    {
        /// <summary>
        /// The ByteStream is handed in and kept as it is. This class never creates or replaces it.
        /// </summary>
        private ByteStream pipe;

        internal ReaderStream(ByteStream _buffer)
        {
            pipe = _buffer;
        }

        /// <summary>
        /// Capabilities are constants and never ask the pipe, so they stay the same even after
        /// Close.
        /// </summary>
        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        /// <summary>
        /// Length throws instead of reporting how many bytes are buffered, in line with CanSeek
        /// being false.
        /// </summary>
        public override long Length
        {
            get
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException("Position property not supported.");
            }
            set
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }

        /// <summary>
        /// Stream.Dispose calls Close, so a using block around this view also closes the pipe.
        /// </summary>
        public override void Close()
        {
            // Only pipe.Close runs; base.Close is not called.
            pipe.Close();
        }

        public override void Flush()
        {
            pipe.Flush();
        }

        public override int Read(byte[] bytes, int offset, int len)
        {
            // pipe.ReadOrMinusOne reports end as -1, which is mapped to 0 as Stream.Read expects.
            int b = pipe.ReadOrMinusOne(bytes, offset, len);

            // Only -1 is translated. For example, a pipe result of 5 returns 5, and -1 returns 0.
            if (b == -1)
            {
                return 0;
            }

            return b;
        }

        public override int ReadByte()
        {
            // Passed through unchanged, so the value range is whatever pipe.ReadByte returns.
            return pipe.ReadByte();
        }

        public override long Seek(long pos, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking not supported.");
        }

        public override void SetLength(long len)
        {
            throw new NotSupportedException("SetLength not supported.");
        }

        public override void Write(byte[] bytes, int offset, int size)
        {
            throw new NotSupportedException("Write not supported.");
        }

        public override void WriteByte(byte b)
        {
            throw new NotSupportedException("Write not supported.");
        }
    }

    internal sealed class WriterStream : Stream
    {
        private ByteStream pipe;

        internal WriterStream(ByteStream _buffer)
        {
            pipe = _buffer;
        }

        /// <summary>
        /// Fixed values, as on ReaderStream, unaffected by the state of the pipe.
        /// </summary>
        public override bool CanRead
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException("Position property not supported.");
            }
            set
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }

        /// <summary>
        /// Disposing this view through using also reaches pipe.Close by way of Stream.Dispose.
        /// </summary>
        public override void Close()
        {
            // Same call as ReaderStream.Close, so closing either view ends in pipe.Close.
            pipe.Close();
        }

        public override void Flush()
        {
            pipe.Flush();
        }

        public override int Read(byte[] bytes, int offset, int len)
        {
            throw new NotSupportedException("Reading not supported.");
        }

        public override int ReadByte()
        {
            throw new NotSupportedException("Reading not supported.");
        }

        public override long Seek(long pos, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking not supported.");
        }

        public override void SetLength(long len)
        {
            throw new NotSupportedException("SetLength not supported.");
        }

        /// <summary>
        /// Bytes go straight into the pipe with no buffering in this class. A ReaderStream built on
        /// the same ByteStream reads them from there.
        /// </summary>
        public override void Write(byte[] bytes, int offset, int size)
        {
            pipe.Write(bytes, offset, size);
        }

        public override void WriteByte(byte b)
        {
            pipe.WriteByte(b);
        }
    }
}
