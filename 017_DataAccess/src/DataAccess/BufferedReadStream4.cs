/*
 * Decompresses a wrapped ByteStream. FillBuffer reads raw chunks from Inner into Data and feeds
 * them to the Inflater window, and Read serves decoded bytes from Window.Inflate, refilling only
 * when the window has used up its input. When a Tracker exists, every decoded block goes through
 * it, and CloseStream compares its value with ExpectedLength. ReadInt32, SkipByte and ReadBytes
 * read raw bytes straight from Inner, skipping the window's decoding. Position counts raw bytes
 * taken from Inner, not decoded output.
 */
using System;
using System.IO;

namespace DataAccess
{
    internal class BufferedReadStream4 : ByteStream, ILengthProvider
    {
        /// <summary>
        /// Set only by CloseStream; once true, Available and Read throw.
        /// </summary>
        protected internal bool IsClosed;
        protected internal App.Messaging.Inflater Window;
        protected internal byte[] Data;
        /// <summary>
        /// Count returned by the last Inner.Read into Data, which can be negative when the inner
        /// stream reports end.
        /// </summary>
        protected internal int BytesInBuffer;
        /// <summary>
        /// Raw byte count consumed from Inner by FillBuffer and the byte-level readers; GetLength
        /// returns it.
        /// </summary>
        protected internal long Position;
        protected internal IBlockReader Tracker = null;
        /// <summary>
        /// Zero turns off the check in CloseStream; only the verifying constructor can make it
        /// nonzero.
        /// </summary>
        internal int ExpectedLength = 0;
        protected internal bool AtEnd = false;
        protected internal ByteStream Inner;
        private bool isAbandoned;
        /// <summary>
        /// Bytes is a one-byte scratch array for ReadByte; IsValid, set through SetEnded, lets Read
        /// return 0 when a refill yields no bytes instead of looping again.
        /// </summary>
        private nsoftware.IPWorksSSH.DefaultESCPEvents.PayloadBlock singleByte;

        public void SetAtEnd(bool value)
        {
            AtEnd = value;
        }

        /// <summary>
        /// Uses a fresh Inflater and a 4096-byte raw buffer.
        /// </summary>
        public BufferedReadStream4(ByteStream inner)
        {
            Position = 0;
            Tracker = null;
            ExpectedLength = 0;
            singleByte.Bytes = new byte[1];
            AtEnd = false;
            singleByte.IsValid = false;
            isAbandoned = false;
            Inner = inner;
            Window = new App.Messaging.Inflater();
            BytesInBuffer = 0;
            Data = new byte[4096];
            IsClosed = false;
        }

        public BufferedReadStream4(ByteStream inner, App.Messaging.Inflater window, int bufferSize)
        {
            Position = 0;
            Tracker = null;
            ExpectedLength = 0;
            singleByte.Bytes = new byte[1];
            AtEnd = false;
            singleByte.IsValid = false;
            isAbandoned = false;
            Inner = inner;
            Window = window;
            BytesInBuffer = 0;
            Data = new byte[bufferSize];
            ExpectedLength = 0;
            IsClosed = false;
        }

        /// <summary>
        /// Tracker is created only when verify is true; otherwise expectedLength is ignored and
        /// ExpectedLength stays 0.
        /// </summary>
        public BufferedReadStream4(ByteStream inner, App.Messaging.Inflater window, int bufferSize, int expectedLength, bool verify)
        {
            Position = 0;
            Tracker = null;
            ExpectedLength = 0;
            singleByte.Bytes = new byte[1];
            AtEnd = false;
            singleByte.IsValid = false;
            isAbandoned = false;
            Inner = inner;
            Window = window;
            BytesInBuffer = 0;
            Data = new byte[bufferSize];
            if (verify)
            {
                Tracker = new Crc322();
                ExpectedLength = expectedLength;
            }
            IsClosed = false;
        }

        public override int Available()
        {
            if (IsClosed)
            {
                throw new IOException(ReturnValueCommand.DecodeTableEntry(1079428966, 28, 3, 2L));
            }
            // Reports 1 while the window is unfinished, not an actual byte count.
            return Window.IsFinished() ? 0 : 1;
        }

        public override void CloseStream()
        {
            if (IsClosed)
            {
                return;
            }
            // The comparison is unsigned, so an ExpectedLength of -1 matches a tracker value of
            // 4294967295; on a mismatch the exception leaves IsClosed false and Inner open.
            if (ExpectedLength != 0 && Tracker != null && (uint)ExpectedLength != Tracker.GetValue())
            {
                throw new AppException(127, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675232887));
            }
            // The OnClosing hook runs only when decoding finished or SetAtEnd(true) was called.
            if (Window.IsFinished() || AtEnd)
            {
                OnClosing();
            }
            Inner.CloseStream();
            IsClosed = true;
        }

        public void Abandon(bool value)
        {
            isAbandoned = true;
        }

        protected internal int FillBuffer()
        {
            // Position grows by whatever Inner.Read returned.
            BytesInBuffer = Inner.Read(Data, 0, Data.Length);
            Position += BytesInBuffer;
            // When abandoned and no bytes came, the window is told the input ended early and 0 is
            // returned in place of the inner result.
            if (isAbandoned && BytesInBuffer <= 0)
            {
                Window.OnUnexpectedEnd();
                return 0;
            }
            if (BytesInBuffer > -1)
            {
                Window.AppendInput(Data, 0, BytesInBuffer);
            }
            return BytesInBuffer;
        }

        public override int ReadByte()
        {
            int count = Read(singleByte.Bytes, 0, 1);
            if (count <= 0)
            {
                return -1;
            }
            // Masking keeps a 0xFF byte as 255, so only end of stream yields -1.
            return singleByte.Bytes[0] & 255;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (IsClosed)
            {
                throw new IOException(ReturnValueCommand.DecodeTableEntry(1079428965, 2, 0, 4L));
            }
            if (offset < 0 || offset + count > buffer.Length)
            {
                throw new Exception(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 2, 675223605));
            }
            // Each pass tries to decode. Bytes go through the tracker even when the count is 0. A
            // positive count returns at once, a finished window returns -1, and a window that
            // still holds input but produced nothing throws. Only then is raw input refilled.
            while (true)
            {
                int read = Window.Inflate(buffer, offset, count);
                if (Tracker != null)
                {
                    Tracker.Update(buffer, offset, read);
                }
                if (read > 0)
                {
                    return read;
                }
                if (Window.IsFinished())
                {
                    return -1;
                }
                if (!Window.IsEndOfInput())
                {
                    throw new AppException(199, MelmeTro.Formatters.toitalic.Ⴃ(991515674, 'ú', 7));
                }
                int filled = FillBuffer();
                if (filled < 0)
                {
                    throw new EndOfStreamException();
                }
                // A zero-byte refill without IsValid set loops back and reads Inner again.
                if (filled == 0 && singleByte.IsValid)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Skips forward by decoded bytes rather than positioning. With count 2500 it reads 1000,
        /// 1000 and 500 and returns 2500; if Read returns -1 after 1200 bytes, it returns 1200.
        /// </summary>
        public override long Seek(long count)
        {
            if (count <= 0L)
            {
                return 0L;
            }
            byte[] buffer = new byte[1000];
            long requested = count;
            while (true)
            {
                // Each pass asks Read for at most 1000 bytes.
                int read = Read(buffer, 0, (int)(count > 1000L ? 1000L : count));
                if (read <= 0)
                {
                    return requested - count;
                }
                count -= read;
                if (count == 0L)
                {
                    return requested;
                }
            }
        }

        /// <summary>
        /// Raw bytes consumed, which differs from the decoded length.
        /// </summary>
        public long GetLength()
        {
            return Position;
        }

        public void SetEnded(bool value)
        {
            singleByte.IsValid = value;
        }

        /// <summary>
        /// Reads four raw bytes from Inner, bypassing Data and the window; Position is increased
        /// before the end check, so a failed byte is still counted.
        /// </summary>
        protected internal int ReadInt32()
        {
            byte[] bytes = new byte[4];
            for (int i = 0; i < 4; i++)
            {
                int value = Inner.ReadByte();
                Position++;
                if (value == -1)
                {
                    throw new IOException(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlUpdatability), 8, 1094138746));
                }
                bytes[i] = (byte)value;
            }
            return DecodeBigEndian(bytes, 0, 4);
        }

        /// <summary>
        /// The loop runs from the last byte down, so the last byte ends up most significant: bytes
        /// 01 02 03 04 give 0x04030201.
        /// </summary>
        protected internal int DecodeBigEndian(byte[] bytes, int offset, int length)
        {
            int result = 0;
            for (int i = length - 1; i >= 0; i--)
            {
                result = (result << 8) + (bytes[offset + i] & 255);
            }
            return result;
        }

        /// <summary>
        /// Empty hook for subclasses, called from CloseStream.
        /// </summary>
        protected internal virtual void OnClosing()
        {
        }

        /// <summary>
        /// Unlike ReadInt32, Position is increased only after a byte was actually read.
        /// </summary>
        protected internal void SkipByte()
        {
            if (Inner.ReadByte() == -1)
            {
                throw new AppException(102, DaemonDataSourceFactory.ResolveName('(', 6, 1485146822, typeof(EvdeFen.Sql.TransformRow)));
            }
            Position++;
        }

        protected internal byte[] ReadBytes(int length)
        {
            byte[] result = new byte[length];
            // Bytes the window holds but has not consumed come first, up to length; the remainder
            // comes raw from Inner.
            byte[] pending = (byte[])Window.ReadAvailable(length);
            TimeHelper.CopyBlock(pending, 0, result, 0, pending.Length);
            if (pending.Length < length)
            {
                try
                {
                    for (int i = pending.Length; i < length; i++)
                    {
                        int value = Inner.ReadByte();
                        Position++;
                        if (value == -1)
                        {
                            throw new AppException(127, StringResolver.DecodeString(7L, null, 994091274, 5));
                        }
                        result[i] = (byte)value;
                    }
                }
                catch (IOException)
                {
                    // An IOException from the inner stream is rethrown as AppException code 127,
                    // the same code used for early end.
                    throw new AppException(127, StringResolver.DecodeString(10L, null, 994091279, 0));
                }
            }
            return result;
        }

        /// <summary>
        /// Runs once before the type is first used, registering the resource resolver.
        /// </summary>
        static BufferedReadStream4()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Pairs a ServerSession with an event handler reference; it holds fields only.
        /// </summary>
        internal sealed class StateHolder
        {
            internal ServerSession State;
            internal nsoftware.IPWorks.IEIPDaemonEvents Handler;
        }
    }
}
