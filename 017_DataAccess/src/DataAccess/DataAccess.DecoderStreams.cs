/*
 * Holds four cooperating pieces: a buffered byte stream that replays appended bytes one at a time
 * and can drop what has been consumed, an abstract decoder base that tracks an input slice, a
 * state code and an output bit writer, a concrete decoder that pushes each input byte into a
 * MatchFinder and forwards written output to a chained sink, and a growable buffer that packs bits
 * least-significant first into bytes. The decoder's state codes are 0 idle, 1 begun, 2 finished
 * and 3 decoding, and Read advances between them.
 */
namespace DataAccess
{
    internal sealed class BufferedByteStream : ByteStream
    {
        private ByteBuffer7 buffer;
        private int lastReadIndex;
        public BufferedByteStream()
        {
            this.buffer = new ByteBuffer7();
            // lastReadIndex holds the index of the last byte read, or -1 when nothing has been read since the
            // last reset.
            this.lastReadIndex = -1;
        }
        public void WriteBuffer(byte[] a)
        {
            this.buffer.WriteBuffer(a);
        }
        public void Write(byte[] a, int b, int c)
        {
            this.buffer.InsertBytes(a, b, c);
        }
        public void Finish()
        {
            // Returns early when nothing has been read or the buffer is empty; otherwise it drops
            // the consumed range and resets the index so the next ReadByte starts at 0.
            if (this.lastReadIndex < 0 || this.buffer.GetPosition() <= 0)
                return;
            this.buffer.RemoveRange(0, this.lastReadIndex);
            this.lastReadIndex = -1;
        }
        public override int ReadByte()
        {
            // The index is advanced before the bounds check, so from -1 the first read lands on
            // index 0. With three buffered bytes, reads return indices 0, 1 and 2, and the fourth
            // read reaches 3, resets the index to -1 and reports end of data.
            this.lastReadIndex++;
            if (this.lastReadIndex < 0 || this.lastReadIndex >= this.buffer.GetPosition())
            {
                this.lastReadIndex = -1;
                this.buffer.Trim();
                return -1;
            }
            return this.buffer.GetByte(this.lastReadIndex) & 255;
        }
        /// <summary>
        /// Reads byte by byte through ReadByte (it has no base stream for ByteStream to read).
        /// </summary>
        public override int Read(byte[] a, int b, int c)
        {
            int done = 0;
            for (int value; done < c && (value = this.ReadByte()) != -1; done++)
                a[b + done] = (byte)value;
            // An empty request returns 0, but a non-empty request that got no bytes returns -1. A
            // request for 4 bytes with 2 left returns 2.
            return done == 0 && c > 0 ? -1 : done;
        }
        public override int Available()
        {
            // Counts only the bytes after the last one read; with lastReadIndex at -1 the whole buffered
            // length is available.
            if (this.lastReadIndex >= 0)
                return this.buffer.GetPosition() - this.lastReadIndex - 1;
            return this.buffer.GetPosition();
        }
        public override void Close()
        {
            this.buffer.Trim();
            this.lastReadIndex = -1;
        }
        static BufferedByteStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        internal static object ReadColumn<T0>(T0 a, int b, short c, int d) where T0
            : System.Data.Common.DbDataReader
        {
            // Takes column b by ordinal through the reader's indexer; c and d do not affect the
            // result.
            return a[b];
        }
    }
    internal abstract class DecoderBase
    {
        internal static short Sentinel;
        internal byte[] Buffer;
        internal int Mode;
        internal int Step;
        internal byte[] Input;
        internal int InputPos;
        internal int InputEnd;
        internal long TotalRead;
        internal BitWriter Bits;
        internal int State;
        internal App.Messaging.MatchFinder Inner;
        public abstract int Read(byte[] buffer, int offset, int count);
        public virtual void Reset()
        {
            this.State = 0;
            this.TotalRead = 0L;
            this.Bits.ResetCounters();
            this.Mode = 1;
            this.Step = 1;
        }
        public bool InputEmpty()
        {
            // Input counts as empty only when every byte of the current slice has been consumed
            // and the bit writer holds nothing.
            if (this.InputPos != this.InputEnd)
                return false;
            return this.Bits.IsEmpty();
        }
        public bool IsFinished()
        {
            if (this.State != 2)
                return false;
            return this.Bits.IsEmpty();
        }
        public bool IsIdle()
        {
            if (this.State != 0)
                return false;
            return this.Bits.IsEmpty();
        }
        public int ReadBlock(byte[] buffer, int offset, int count)
        {
            int read = this.Bits.DrainTo(buffer, offset, count);
            // Only this path adds drained bytes to TotalRead; ReadAndFlush drains without
            // counting.
            this.TotalRead += read;
            return read;
        }
        public int ReadAndFlush(byte[] buffer, int offset, int count)
        {
            // When bits are pending, appends three zero header bits, aligns to a byte, then writes
            // 0 and its 16-bit complement 65535. This is the layout of an empty DEFLATE stored
            // block, which lets the output end on a byte boundary.
            if (this.Bits.BitCount > 0)
            {
                this.Bits.WriteBits(0, 3);
                this.Bits.Flush();
                this.Bits.WriteBits(0, 16);
                this.Bits.WriteBits(65535, 16);
            }
            return this.Bits.DrainTo(buffer, offset, count);
        }
        public void SetInput(byte[] buffer, int offset, int count)
        {
            this.Input = buffer;
            this.InputPos = offset;
            // InputEnd is exclusive: offset 10 with count 4 makes bytes 10 to 13 readable.
            this.InputEnd = offset + count;
        }
        public void BeginStream()
        {
            this.State = 1;
        }
        public void EndStream()
        {
            this.State = 3;
        }
        internal int ReadSingleByte()
        {
            if (this.InputPos >= this.InputEnd)
                return -1;
            // Returns -1 once the slice is used up, so callers can tell the end apart from a real
            // 0 byte.
            return this.Input[this.InputPos++] & 255;
        }
        protected DecoderBase()
        {
        }
        static DecoderBase()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DecoderBase.Sentinel = -1;
        }
    }
    internal sealed class DecoderStream : DecoderBase, IChainedSink, App.Messaging.IArchiveSink
    {
        private int level;
        private App.Messaging.IArchiveSink sink;
        public DecoderStream(int a)
        {
            this.level = 16;
            base.Inner = null;
            this.sink = null;
            this.level = a;
            base.State = 0;
            base.Bits = new BitWriter();
            this.Reset();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                switch (this.State)
                {
                    case 0:
                        // On the first read the state moves to 3 before decoding, so later reads
                        // skip creation and go straight to Decode. The decoder passes itself as
                        // the MatchFinder's sink argument. A non-positive count falls back to
                        // 4096.
                        this.State = 3;
                        base.Inner = new App.Messaging.MatchFinder(null, this.level, this, count > 0 ? count : 4096);
                        return this.Decode();
                    case 1:
                        // State 1 comes from BeginStream. A MatchFinder is created here if none
                        // exists, so Finish always has a target, and the state then becomes 2,
                        // which IsFinished reports.
                        if (base.Inner == null)
                            base.Inner = new App.Messaging.MatchFinder(null, this.level, this, count);
                        base.Inner.Finish();
                        this.State = 2;
                        return 0;
                    case 3:
                        return this.Decode();
                    default:
                        return 0;
                }
            }
            catch (System.Exception)
            {
                throw new AppException(104, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.LEFT), 5, 1094133284));
            }
        }
        private int Decode()
        {
            // Every path returns 0. All remaining bytes of the current input slice are fed to the
            // MatchFinder one at a time, until ReadSingleByte reports -1.
            if (this.InputEmpty())
                return 0;
            while (true)
            {
                int value = this.ReadSingleByte();
                if (value == -1)
                    return 0;
                base.Inner.WriteByte(value);
            }
        }
        public void ChainSink(App.Messaging.IArchiveSink a)
        {
            this.sink = a;
        }
        public void Write(byte[] buffer, int offset, int count)
        {
            if (this.sink != null)
            {
                this.sink.Write(buffer, offset, count);
            }
            // The byte count grows even when no sink is chained, so TotalRead tracks everything
            // produced.
            this.TotalRead += count;
        }
        static DecoderStream()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
    internal sealed class BitBuffer
    {
        protected internal byte[] Data;
        internal int ReadPos;
        internal int WritePos;
        internal int Accumulator;
        internal int BitCount;
        internal int Limit;
        public BitBuffer()
        {
            this.Data = new byte[33068];
            // Limit stays 20 bytes below the array length, the same margin Grow restores. This
            // leaves room for the two-byte writes made after the check.
            this.Limit = 33048;
        }
        public void Clear()
        {
            this.ReadPos = 0;
            this.WritePos = 0;
            this.BitCount = 0;
        }
        public void Grow()
        {
            // Doubles capacity and keeps every byte written so far, so ReadPos and WritePos stay
            // valid.
            byte[] grown = new byte[this.Data.Length * 2];
            TimeHelper.CopyBlock(this.Data, 0, grown, 0, this.Data.Length);
            this.Data = grown;
            this.Limit = this.Data.Length - 20;
        }
        public void FinishBits()
        {
            if (this.WritePos == this.Data.Length)
                this.Grow();
            if (this.BitCount > 0)
            {
                // Writes one byte of leftover bits, or two when more than 8 remain, then clears
                // the accumulator so the next bits start a fresh byte.
                this.Data[this.WritePos++] = (byte)this.Accumulator;
                if (this.BitCount > 8)
                    this.Data[this.WritePos++] = (byte)(this.Accumulator >> 8);
            }
            this.Accumulator = 0;
            this.BitCount = 0;
        }
        public void WriteBits(int value, int count)
        {
            // Bits are packed least-significant first. WriteBits(5, 3) followed by WriteBits(8191,
            // 13) gives 5 | 65528 = 65533 with 16 bits, emitting bytes 253 then 255. The value
            // must fit in count bits, or its extra bits overlap later writes.
            this.Accumulator |= value << this.BitCount;
            this.BitCount += count;
            if (this.BitCount < 16)
                return;
            if (this.WritePos > this.Limit)
                this.Grow();
            this.Data[this.WritePos++] = (byte)this.Accumulator;
            this.Data[this.WritePos++] = (byte)(this.Accumulator >> 8);
            this.Accumulator >>= 16;
            this.BitCount -= 16;
        }
        public bool IsEmpty()
        {
            // Bits still held in the accumulator are not counted here, only bytes already stored.
            return this.WritePos == 0;
        }
        public int ReadInto(byte[] buffer, int offset, int count)
        {
            if (this.BitCount >= 8)
            {
                // A full pending byte is moved into Data first, so it can be returned in this same
                // call.
                this.Data[this.WritePos++] = (byte)this.Accumulator;
                this.Accumulator >>= 8;
                this.BitCount -= 8;
            }
            count = TableBuilder.ComputeSlot(count, this.WritePos - this.ReadPos, 992, '\u0381');
            TimeHelper.CopyBlock(this.Data, this.ReadPos, buffer, offset, count);
            this.ReadPos += count;
            // Once every stored byte has been read, both positions return to 0 so the array is
            // reused from the start instead of growing.
            if (this.ReadPos == this.WritePos)
            {
                this.WritePos = 0;
                this.ReadPos = 0;
            }
            return count;
        }
        static BitBuffer()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
