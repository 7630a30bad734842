using System;
using System.IO;

namespace DataAccess
{
    /// <summary>
    /// A Java-style input/output stream over a .NET stream. Read returns -1 at the end of input,
    /// Seek(long) skips like java.io.InputStream.skip, and CloseStream closes the stream.
    /// </summary>
    public class ByteStream : Stream
    {
        protected internal Stream stream;
        internal bool Completed;
        internal bool IncludeChain;

        public ByteStream()
        {
        }

        public ByteStream(Stream stream)
        {
            this.stream = stream;
        }

        public Stream BaseStream
        {
            get { return stream; }
            set { stream = value; }
        }

        /// <summary>
        /// The bytes written so far when the base stream is in memory; otherwise null.
        /// </summary>
        public object GetResult()
        {
            MemoryStream memory = stream as MemoryStream;
            return memory != null ? memory.ToArray() : null;
        }

        public virtual int Read(byte[] buffer)
        {
            return Read(buffer, 0, buffer.Length);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = stream.Read(buffer, offset, count);
            return read <= 0 && count > 0 ? -1 : read;
        }

        public override int ReadByte()
        {
            if (stream != null)
            {
                return stream.ReadByte();
            }
            byte[] single = new byte[1];
            return Read(single, 0, 1) > 0 ? single[0] : -1;
        }

        /// <summary>
        /// Bytes that can be read without blocking: what is left of a seekable base stream, else 0.
        /// </summary>
        public virtual int Available()
        {
            if (stream != null && stream.CanSeek)
            {
                return (int)Math.Min(int.MaxValue, stream.Length - stream.Position);
            }
            return 0;
        }

        /// <summary>
        /// Skips up to count bytes and returns how many were skipped.
        /// </summary>
        public virtual long Seek(long count)
        {
            if (count <= 0)
            {
                return 0;
            }
            if (stream != null && stream.CanSeek)
            {
                long skipped = Math.Min(count, stream.Length - stream.Position);
                stream.Position += skipped;
                return skipped;
            }
            byte[] buffer = new byte[(int)Math.Min(count, 8192)];
            long total = 0;
            while (total < count)
            {
                int read = Read(buffer, 0, (int)Math.Min(buffer.Length, count - total));
                if (read <= 0)
                {
                    break;
                }
                total += read;
            }
            return total;
        }

        public virtual bool MarkSupported()
        {
            return false;
        }

        public virtual void WriteByte(int value)
        {
            if (stream != null)
            {
                stream.WriteByte((byte)value);
                return;
            }
            Write(new byte[] { (byte)value }, 0, 1);
        }

        public void Write(int value)
        {
            WriteByte(value);
        }

        public virtual void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            if (stream != null)
            {
                stream.Flush();
            }
        }

        /// <summary>
        /// Closes the stream; subclasses finish their output and close what they wrap.
        /// </summary>
        public virtual void CloseStream()
        {
            if (stream != null)
            {
                stream.Close();
            }
        }

        public override void Close()
        {
            CloseStream();
            base.Close();
        }

        public override bool CanRead
        {
            get { return stream == null || stream.CanRead; }
        }

        public override bool CanWrite
        {
            get { return stream == null || stream.CanWrite; }
        }

        public override bool CanSeek
        {
            get { return stream != null && stream.CanSeek; }
        }

        public override long Length
        {
            get { return stream.Length; }
        }

        public override long Position
        {
            get { return stream.Position; }
            set { stream.Position = value; }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return stream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            stream.SetLength(value);
        }
    }
}
