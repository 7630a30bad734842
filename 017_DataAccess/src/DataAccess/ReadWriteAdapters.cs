/*
 * Adapts an IChunkSource to .NET Stream semantics for forward-only reading and writing, with
 * ReadAdapter and WriteAdapter wrapping the two streams as ByteStream instances. The read side
 * pulls chunks from the source through ႷႨႳ into a pending ByteBuffer6, then copies at most 131072
 * bytes at a time into a fixed array that Read serves from. The write side gathers written bytes
 * in its own pending buffer and hands them to the source's ႷႨႷ. Each of the four classes' static
 * constructors calls QueryNormalizer2.RegisterResourceResolver before the type is first used, and
 * seeking, resizing and the opposite direction throw AppException 508.
 */
using System.IO;
using MelmeTro.core;

namespace DataAccess
{
    internal sealed class ReadAdapter : ByteStream
    {
        public ReadAdapter(IChunkSource client) : base(new BufferedReadStream3(client)) { }
        static ReadAdapter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }

    internal sealed class BufferedReadStream3 : Stream
    {
        /// <summary>
        /// Holds bytes fetched from the source that have not yet been copied into readBuffer, so a
        /// chunk larger than readBuffer carries over to later fills.
        /// </summary>
        private ByteBuffer6 pending;
        private byte[] readBuffer;
        /// <summary>
        /// position is the next unread index in readBuffer and length the count of valid bytes
        /// there; position &gt;= length means the buffer is drained and must be refilled.
        /// </summary>
        private int position;
        private int length;
        private QueryStatement.StateHolder source;
        internal BufferedReadStream3(IChunkSource client)
        {
            this.source = new QueryStatement.StateHolder();
            this.pending = new ByteBuffer6();
            this.readBuffer = new byte[131072];
            this.position = 0;
            this.length = 0;
            this.source.Value = client;
        }
        static BufferedReadStream3()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// Returns the next byte as 0 to 255, refilling when drained; returns -1 when a refill
        /// produces no bytes, which marks end of input.
        /// </summary>
        public int ReadNextByte()
        {
            if (this.position >= this.length)
            {
                this.FillBuffer();
                if (this.length == 0)
                {
                    return -1;
                }
            }
            return this.readBuffer[this.position++] & 255;
        }
        /// <summary>
        /// Takes the first byte through ReadNextByte so an empty source ends with 0, then copies
        /// blocks of min(count, available) and refills as needed. With 4 bytes buffered and count
        /// 10: 1 byte, then 3, a refill, then 6, returning 10. If a refill yields nothing, it
        /// returns the bytes copied so far.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns 0 at end of input, as Stream.Read callers expect.
            int value = this.ReadNextByte();
            if (value == -1)
            {
                return 0;
            }
            buffer[offset] = (byte)value;
            int total = 1;
            count--;
            while (count > 0)
            {
                if (this.position >= this.length)
                {
                    this.FillBuffer();
                    if (this.length == 0)
                    {
                        break;
                    }
                }
                int available = this.length - this.position;
                int chunk = count < available ? count : available;
                // Destination index is offset + total, placing each block right after the bytes
                // already delivered in this call.
                CryptoHelpers2.CopyBytes(this.readBuffer, this.position, buffer, total + offset, chunk);
                count -= chunk;
                this.position += chunk;
                total += chunk;
            }
            return total;
        }
        /// <summary>
        /// Always yields 0, so the Length property reports 0 regardless of buffered data.
        /// </summary>
        public int GetRemaining()
        {
            int num = 0;
            return num;
        }
        public override void Flush()
        {
            throw new AppException(508, ConnectionOption.DecodeString(12, 1116027188, 6));
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new AppException(508, ConnectionOption.DecodeString(5, 1116027187, 1));
        }
        public override void SetLength(long value)
        {
            throw new AppException(508, ConnectionOption.DecodeString(11, 1116027185, 3));
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new AppException(508, ConnectionOption.DecodeString(offset, 1116027188, 6));
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        /// <summary>
        /// Forward-only: the stream reads data in source order and cannot reposition.
        /// </summary>
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }
        public override long Length
        {
            get
            {
                return (long)this.GetRemaining();
            }
        }
        public override long Position
        {
            // Position always reads as 0 and assignments are ignored.
            get
            {
                return 0L;
            }

            set
            {
            }
        }
        /// <summary>
        /// Resets position and length first so that, if the source returns nothing, the buffer
        /// stays empty and callers see end of input. The source is asked only when pending is
        /// empty. Example: 200000 pending bytes copy 131072 and Remove leaves 68928, which the next
        /// fill uses without calling the source.
        /// </summary>
        internal void FillBuffer()
        {
            this.position = 0;
            this.length = 0;
            if (this.pending.GetLength() <= 0)
            {
                this.source.Value.ႷႨႳ(this.pending);
                if (this.pending.GetLength() <= 0)
                {
                    return;
                }
            }
            this.length = this.pending.GetLength();
            if (this.length >= 131072)
            {
                this.length = 131072;
            }
            CryptoHelpers2.CopyBytes(this.pending.GetBytes(), 0, this.readBuffer, 0, this.length);
            this.pending.Remove((long)this.length);
        }
    }

    internal sealed class WriteAdapter : ByteStream
    {
        public WriteAdapter(IChunkSource client) : base(new BufferedWriteStream(client)) { }
        static WriteAdapter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// Plain field bag with no behaviour; the empty constructor leaves every field at its
        /// default (false, 0 or null).
        /// </summary>
        internal sealed class ParseState
        {
            internal bool isHeaderRead;
            internal bool isFinal;
            internal bool hasData;
            internal bool isCompressed;
            internal bool isEncrypted;
            internal bool isClosed;
            internal int offset;
            internal int payloadLength;
            internal int flags;
            internal int version;
            internal string name;
            internal string path;
            internal byte[] keyBytes;
            internal byte[] ivBytes;
            internal ConnectionState3 header;
            internal Certificate cipher;
            internal IMessageSender mode;
            internal ParseState()
            {
            }
        }
        /// <summary>
        /// The empty constructor leaves all four buffers null, so they must be assigned before use.
        /// </summary>
        internal sealed class PacketBuffers
        {
            internal ByteBuffer6 input;
            internal ByteBuffer6 output;
            internal ByteBuffer6 window;
            internal ByteBuffer6 tail;
            internal PacketBuffers()
            {
            }
        }
    }

    internal sealed class BufferedWriteStream : Stream
    {
        /// <summary>
        /// Accumulates written bytes until they are handed to the target source.
        /// </summary>
        private ByteBuffer6 pending;
        private QueryStatement.StateHolder target;
        internal BufferedWriteStream(IChunkSource client)
        {
            this.target = new QueryStatement.StateHolder();
            this.pending = new ByteBuffer6();
            this.target.Value = client;
        }
        static BufferedWriteStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Appends a copy of the requested slice with its count; the bytes from offset to
            // offset+count must lie inside buffer.
            this.pending.Append(StringDecoder.SliceBytes(buffer, offset, count), count);
            // Once 131072 bytes are pending, the same size as the read side's buffer, the stream
            // is passed to ProfileSettings2.FlushStream.
            if (this.pending.GetLength() >= 131072)
            {
                ProfileSettings2.FlushStream<Stream>(this, 112, 63);
            }
        }
        /// <summary>
        /// Hands pending to ႷႨႷ only when it holds data, then clears it in every case, so bytes are
        /// not kept after a flush.
        /// </summary>
        public override void Flush()
        {
            if (this.pending.GetLength() > 0)
            {
                this.target.Value.ႷႨႷ(this.pending);
            }
            this.pending.Clear();
        }
        /// <summary>
        /// After the FlushStream call, pending is cleared and the now-empty buffer is still passed
        /// to ႷႨႷ, so the target receives this final call even when nothing was written.
        /// </summary>
        public override void Close()
        {
            ProfileSettings2.FlushStream<Stream>(this, 162, 237);
            this.pending.Clear();
            this.target.Value.ႷႨႷ(this.pending);
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new AppException(508, ConnectionOption.DecodeString(count, 1116027184, 2));
        }
        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new AppException(508, ConnectionOption.DecodeString(9, 1116027185, 3));
        }
        public override void SetLength(long value)
        {
            throw new AppException(508, ConnectionOption.DecodeString(2, 1116027194, 8));
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override long Length
        {
            get
            {
                // Length and Position are fixed at 0 and the Position setter is ignored, so
                // callers cannot track how much has been written.
                return 0L;
            }
        }
        public override long Position
        {
            get
            {
                return 0L;
            }

            set
            {
            }
        }
    }
}
