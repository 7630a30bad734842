/*
 * A buffered, abstract stage that sits between an upstream IBufferReader source and a downstream
 * CommandHandle sink, leaving the actual block processing to subclasses through ProcessBlock and
 * FinishBlock. Reads drain Buffer and call ProcessBlock when it runs dry, while writes fill Buffer
 * and flush through FinishBlock and then the sink. ReadData pulls from the source while counting
 * down a remaining length held in state.Count, and it decodes a new length header whenever that
 * count reaches zero. WriteData pushes to the sink: on its first use it emits a header byte, and
 * when base.GetCrLf() is true it stages output in state.Cursor and emits it in 131072-byte pieces,
 * each with a varint prefix. SetSource and SetSink must be called before any path that uses them.
 */
namespace DataAccess
{
    internal abstract class BufferedCipherStream : Envelope2, IBufferReader, CommandHandle
    {
        private bool finished;
        private IBufferReader source;
        private CommandHandle sink;
        /// <summary>
        /// Shared 131072-byte buffer. Bytes from ReadOffset up to WriteOffset are unread, and
        /// WriteOffset is also the fill level for writes; ReadNextByte treats WriteOffset 0 after
        /// ProcessBlock as end of data.
        /// </summary>
        protected internal byte[] Buffer;
        protected internal int ReadOffset;
        protected internal int WriteOffset;
        /// <summary>
        /// Count holds the bytes left in the current source segment (-1 means unbounded), Cursor
        /// stages pending output, and IsComplete true means the next WriteData emits a header
        /// first.
        /// </summary>
        private QueryPseudoTable.ParseState state;
        internal byte Marker;
        internal ByteBuffer6 PendingBuffer;
        internal System.Security.Cryptography.ICryptoTransform Transform;
        internal ByteBuffer6 SpareBuffer;

        public abstract int GetBlockSize();
        protected internal abstract void ProcessBlock();
        protected internal abstract void FinishBlock();

        public BufferedCipherStream()
        {
            state = new QueryPseudoTable.ParseState();
            Buffer = new byte[1 << 17];
            state.Cursor = new ByteBuffer6() as ByteBuffer6;
            // Starting at 0 makes ReadData clamp every request to 0 and return -1 until
            // SetPosition or ReadHeader sets another value.
            state.Count = 0;
            finished = false;
            source = null;
            state.IsComplete = true;
            sink = null;

            ReadOffset = 0;
            WriteOffset = 0;
            state.Cursor.Clear();
        }

        public override bool IsTerminal()
        {
            bool result = true;
            return result;
        }

        /// <summary>
        /// Every negative input collapses to -1, the single unbounded marker that ReadData tests
        /// with &gt;= 0.
        /// </summary>
        public void SetPosition(int position)
        {
            if (position < 0)
            {
                position = -1;
            }
            state.Count = position;
        }

        public void SetFinished(bool value)
        {
            finished = value;
        }

        public void SetSource(IBufferReader value)
        {
            source = value;
        }

        public void SetSink(CommandHandle value)
        {
            sink = value;
        }

        protected internal int GetQuoteString()
        {
            int result = state.Count;
            return result;
        }

        protected internal bool GetHeaderSeparator()
        {
            bool result = finished;
            return result;
        }

        protected internal bool GetOsMajorVersion()
        {
            bool result = (source != null);
            return result;
        }

        protected internal bool Process()
        {
            bool result = (sink != null);
            return result;
        }

        public int GetUnitSize()
        {
            int result = 1;
            return result;
        }

        /// <summary>
        /// Refills through ProcessBlock only when drained, and returns -1 only if that refill
        /// leaves WriteOffset at 0.
        /// </summary>
        public int ReadNextByte()
        {
            int result = -1;

            if (ReadOffset >= WriteOffset)
            {
                this.ProcessBlock();
                if (WriteOffset == 0)
                {
                    return result;
                }
            }

            // Masking returns bytes 128..255 as positive ints, so they never collide with the -1
            // end marker.
            result = Buffer[ReadOffset++] & 255;

            return result;
        }

        /// <summary>
        /// Writes from data[0], so length must be at least 1. Only an empty first byte yields -1;
        /// later, an empty refill returns the partial count. Example: 4 bytes buffered and length
        /// 10 gives 1 byte, then 3 copied, then an empty refill, returning 4.
        /// </summary>
        public int ReadBlock(byte[] data, int length)
        {
            int count;
            int chunk;

            count = this.ReadNextByte();
            if (count == -1)
            {
                return -1;
            }
            data[0] = (byte)count;
            count = 1;
            length--;

            while (length > 0)
            {
                if (ReadOffset >= WriteOffset)
                {
                    this.ProcessBlock();
                    if (WriteOffset == 0)
                    {
                        return count;
                    }
                }

                if (length < WriteOffset - ReadOffset)
                {
                    chunk = length;
                }
                else
                {
                    chunk = WriteOffset - ReadOffset;
                }

                CryptoHelpers2.CopyBytes(Buffer, ReadOffset, data, count, chunk);
                length -= chunk;
                ReadOffset += chunk;
                count += chunk;
            }
            return count;
        }

        /// <summary>
        /// Rewinds only ReadOffset, so the bytes already in Buffer can be read again while
        /// WriteOffset stays put.
        /// </summary>
        public void IsMarked()
        {
            ReadOffset = 0;
        }

        /// <summary>
        /// Copies at most the room left in Buffer per pass and flushes when it is full, relying on
        /// FinishBlock to reset WriteOffset. Example: WriteOffset 131000 and length 200 copies 72,
        /// flushes, then copies 128.
        /// </summary>
        public void WriteBlock(byte[] data, int length)
        {
            int offset = 0;
            int chunk;
            while (length > 0)
            {
                if (WriteOffset >= 131072)
                {
                    this.FlushBuffer();
                }
                chunk = CryptoHelpers2.MinInt(length, (1 << 17) - WriteOffset);
                CryptoHelpers2.CopyBytes(data, offset, Buffer, WriteOffset, chunk);
                WriteOffset += chunk;
                offset += chunk;
                length -= chunk;
            }
        }

        public void AppendByte(int value)
        {
            if (WriteOffset >= 131072)
            {
                this.FlushBuffer();
            }
            Buffer[WriteOffset++] = (byte)(value & 255);
        }

        /// <summary>
        /// FinishBlock runs before the sink flush so the subclass handles buffered bytes first;
        /// sink must be set.
        /// </summary>
        public void FlushBuffer()
        {
            this.FinishBlock();
            sink.FlushBuffer();
        }

        /// <summary>
        /// After flushing and the OnFlushed hook, any staged Cursor bytes are written with a varint
        /// length (flag false, unlike the true used for full chunks). Cursor is cleared either way,
        /// and only a true value propagates the flush to the sink.
        /// </summary>
        public void FlushBuffer(bool value)
        {
            this.FlushBuffer();
            this.OnFlushed();

            if (state.Cursor.GetLength() > 0)
            {
                ByteBuffer6 header = new ByteBuffer6();
                Envelope2.WriteVarInt(header, state.Cursor.GetLength(), false);
                sink.WriteBlock(header.GetBytes(), header.GetLength());
                sink.WriteBlock(state.Cursor.GetBytes(), state.Cursor.GetLength());
            }

            state.Cursor.Clear();
            if (value)
            {
                sink.FlushBuffer(value);
            }
        }

        /// <summary>
        /// Throws error 105 without a source. A non-negative Count clamps the request, and a
        /// clamped length of 0 returns -1 without reading. Example: Count 5 and length 8 reads at
        /// most 5; if 5 arrive, Count becomes 0 and ReadHeader runs.
        /// </summary>
        protected internal int ReadData(byte[] data, int length)
        {
            int count = -1;
            if (source == null)
            {
                throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
            }
            if (this.GetQuoteString() >= 0)
            {
                length = CryptoHelpers2.MinInt(length, this.GetQuoteString());
            }
            if (length <= 0)
            {
                return count;
            }

            count = source.ReadBlock(data, length);
            if (count >= 0 && this.GetQuoteString() >= 0)
            {
                this.SetPosition(this.GetQuoteString() - count);
                if (this.GetQuoteString() == 0)
                {
                    this.ReadHeader();
                }
            }
            return count;
        }

        protected internal virtual void OnFlushed()
        {
        }

        protected internal void WriteData(byte[] data, int length)
        {
            // IsComplete is set only by the constructor, so this header block runs once per
            // instance.
            if (state.IsComplete)
            {
                ByteBuffer6 header = new ByteBuffer6();
                this.WriteHeader(header);
                sink.WriteBlock(header.GetBytes(), header.GetLength());

                state.Cursor.Clear();
                if (base.GetCrLf())
                {
                    state.Cursor.Append(base.GetHeaderSeparator(), base.GetQuoteString());
                }
                else
                {
                    sink.WriteBlock(base.GetHeaderSeparator(), base.GetQuoteString());
                }
                state.IsComplete = false;
            }

            if (base.GetCrLf())
            {
                state.Cursor.Append(data, length);
                // Drains only while more than 131072 bytes are pending, keeping up to 131072 for
                // later calls or FlushBuffer(bool). Example: 300000 pending sends two chunks and
                // leaves 37856.
                while (state.Cursor.GetLength() > 131072)
                {
                    ByteBuffer6 prefix = new ByteBuffer6();
                    Envelope2.WriteVarInt(prefix, 131072, true);
                    sink.WriteBlock(prefix.GetBytes(), prefix.GetLength());
                    sink.WriteBlock(state.Cursor.GetBytes(), 131072);
                    state.Cursor.Remove(131072);
                }
            }
            else
            {
                sink.WriteBlock(data, length);
            }
        }

        /// <summary>
        /// Runs only when base.GetCrLf() is true, finished is set and a source exists. The first
        /// DecodeLength call reports how many extra header bytes follow the lead byte, and the
        /// second decodes the new remaining count. The source ending mid-header throws 105.
        /// </summary>
        private void ReadHeader()
        {
            if (!(base.GetCrLf() && this.GetHeaderSeparator() && this.GetOsMajorVersion()))
            {
                return;
            }

            byte[] header = new byte[5];
            int value = source.ReadNextByte();
            if (value < 0)
            {
                throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
            }
            header[0] = (byte)value;

            int extra = Envelope2.DecodeLength(header, base.GetCrLf(), true);
            for (int index = 0; index < extra; index++)
            {
                value = source.ReadNextByte();
                if (value < 0)
                {
                    throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
                }
                header[index + 1] = (byte)value;
            }

            int length = Envelope2.DecodeLength(header, base.GetCrLf(), false);
            this.SetPosition(length);

            this.SetFinished(Envelope2.IsMultiByteLead(header[0]));
        }

        /// <summary>
        /// Always sets bit 128. With base.GetCrLf() it adds 64 and the low six mode bits; otherwise
        /// it puts the low four mode bits in bits 2 to 5 and sets the low two bits. Example: mode 5
        /// gives 197 or 151.
        /// </summary>
        private void WriteHeader(ByteBuffer6 buffer)
        {
            int header = 128;
            if (base.GetCrLf())
            {
                header |= 64;
                header |= this.GetMode() & 63;
                buffer.AppendByte((byte)(header & 255));
            }
            else
            {
                header |= (this.GetMode() & 15) << 2;
                header |= 3;
                buffer.AppendByte((byte)(header & 255));
            }
        }
    }
}
