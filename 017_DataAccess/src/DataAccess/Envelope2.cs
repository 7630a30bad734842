/*
 * Holds one record as a byte buffer with a read cursor, and offers helpers to read fields from it
 * and to encode fields into other buffers. Incoming bytes go in through AppendBytes2, which sets
 * the phase to 2; Process then rewinds the cursor, runs the OnStart override to parse, and returns
 * the phase to 0. SetMode or Activate set the phase to 1 instead, so the next GetHeaderSeparator
 * clears the buffer and has OnBufferReady refill it once before returning the bytes. BuildText
 * turns the mode, flags and current buffer length into text, which also serves as ToString.
 */
using System.Collections;

namespace DataAccess
{
    #region Envelope2

    internal partial class Envelope2 : RecordBase
    {
        #region поля

        /// <summary>
        /// Reused by every BuildText call, which clears it first, so its text only lasts until the
        /// next call.
        /// </summary>
        protected internal ByteBuffer6 Output;
        /// <summary>
        /// Read cursor into buffer; each Read/Copy helper advances it by the bytes consumed, and
        /// EnsureAvailable checks against it.
        /// </summary>
        protected internal int Position;

        /// <summary>
        /// The record's bytes: parsed input after AppendBytes2, or regenerated output after
        /// OnBufferReady.
        /// </summary>
        private ByteBuffer6 buffer;
        /// <summary>
        /// 0 is idle; 1 (SetMode, BeginRead) means the buffer must be rebuilt on the next
        /// GetHeaderSeparator; 2 (AppendBytes2) means Process must parse it.
        /// </summary>
        private int phase;
        /// <summary>
        /// Set only by Activate; it selects which branch BuildText takes for its prefix, marker and
        /// lookup name.
        /// </summary>
        private bool activated;
        /// <summary>
        /// Only its Enabled flag is used here, which starts true and is read and written through
        /// GetCrLf and SetConfigFlag.
        /// </summary>
        private SessionState state;

        internal ByteBuffer6 Scratch;
        internal ByteBuffer6 Staging;
        internal int Offset8;

        #endregion

        #region метод - Envelope2()

        /// <summary>
        /// Starts idle with an empty buffer, cursor 0, mode 0, both flags false and state enabled.
        /// </summary>
        public Envelope2()
        {
            state = new SessionState();
            Output = new ByteBuffer6();
            buffer = new ByteBuffer6();
            state.Enabled = true;
            mode = 0;
            buffer.Clear();
            phase = 0;
            Position = 0;
            activated = false;
            marked = false;
        }

        #endregion

        #region метод - SetMode(int)

        /// <summary>
        /// Besides storing the mode, it sets phase 1 so the next GetHeaderSeparator or BuildText
        /// rebuilds the buffer for the new mode.
        /// </summary>
        public void SetMode(int value)
        {
            mode = value;
            phase = 1;
        }

        #endregion

        #region метод - GetHeaderSeparator()

        /// <summary>
        /// Lazily regenerates: only in phase 1 is the buffer rebuilt; in any other phase the
        /// existing bytes are returned as they are.
        /// </summary>
        public byte[] GetHeaderSeparator()
        {
            if (IsReading())
            {
                // Clearing first means OnBufferReady always writes into an empty buffer rather
                // than appending to stale bytes.
                buffer.Clear();
                OnBufferReady(buffer);
                // Returning to phase 0 makes later calls return the same bytes without running
                // OnBufferReady again.
                ResetPhase();
            }
            return buffer.GetBytes();
        }

        #endregion

        #region метод - GetQuoteString()

        /// <summary>
        /// Calls GetHeaderSeparator first so the length reflects any pending rebuild, not the stale
        /// buffer.
        /// </summary>
        public int GetQuoteString()
        {
            GetHeaderSeparator();
            return buffer.GetLength();
        }

        #endregion

        #region метод - AppendBytes2(byte[], int)

        /// <summary>
        /// Appends without clearing, so several chunks accumulate before Process; phase 2 also
        /// replaces a pending phase 1, so no rebuild happens afterwards.
        /// </summary>
        public void AppendBytes2(byte[] bytes, int length)
        {
            buffer.Append(bytes, length);
            BeginWrite();
        }

        #endregion

        #region метод - SetConfigFlag(bool)

        public void SetConfigFlag(bool value)
        {
            state.Enabled = value;
        }

        #endregion

        #region метод - GetMode()

        public int GetMode()
        {
            return (mode);
        }

        #endregion

        #region метод - GetCrLf()

        public bool GetCrLf()
        {
            return (state.Enabled);
        }

        #endregion

        #region метод - GetOsMajorVersion()

        public bool GetOsMajorVersion()
        {
            return (activated);
        }

        #endregion

        #region метод - Activate(int, bool)

        /// <summary>
        /// Sets the flags before SetMode, so an activated record also enters phase 1 and is rebuilt
        /// on the next read of its bytes.
        /// </summary>
        public void Activate(int value, bool mark)
        {
            marked = mark;
            activated = true;
            SetMode(value);
        }

        #endregion

        #region метод - IsMarked()

        public bool IsMarked()
        {
            return (marked);
        }

        #endregion

        #region метод - IsTerminal()

        /// <summary>
        /// The base returns false; subclasses may override it.
        /// </summary>
        public virtual bool IsTerminal()
        {
            return (false);
        }

        #endregion

        #region метод - Reset()

        /// <summary>
        /// Clears the bytes, phase and cursor, but keeps mode, activated, marked and the state
        /// flag.
        /// </summary>
        public void Reset()
        {
            buffer.Clear();
            ResetPhase();
            ResetPosition();
        }

        #endregion

        #region метод - OnStart()

        /// <summary>
        /// Called by Process with Position at 0; an override reads the buffer through ReadValue,
        /// CopyTo and the other cursor helpers.
        /// </summary>
        protected internal virtual void OnStart()
        {
            // virtual method - implementations can override, but don't have to
        }

        #endregion

        #region метод - OnBufferReady(ByteBuffer6)

        /// <summary>
        /// Receives the record's own buffer, just cleared by GetHeaderSeparator, to write the
        /// record's bytes into.
        /// </summary>
        protected internal virtual void OnBufferReady(ByteBuffer6 target)
        {
            // virtual method - implementations can override, but don't have to
        }

        #endregion

        #region метод - Process()

        /// <summary>
        /// Does nothing unless phase is 2, so a second call after a successful parse is a no-op.
        /// </summary>
        protected internal void Process()
        {
            if (IsWriting())
            {
                // Rewinding before OnStart makes parsing start at byte 0 even if the cursor was
                // moved earlier.
                ResetPosition();
                OnStart();
                // Reached only if OnStart returns normally; if it throws, the phase stays 2 and a
                // later Process call parses again.
                ResetPhase();
            }
        }

        #endregion

        #region метод - BeginRead()

        /// <summary>
        /// Unlike SetMode it also clears the bytes at once, but it leaves the cursor where it was.
        /// </summary>
        protected internal void BeginRead()
        {
            buffer.Clear();
            phase = 1;
        }

        #endregion

        #region метод - BeginWrite()

        protected internal void BeginWrite()
        {
            phase = 2;
        }

        #endregion

        #region метод - ResetPhase()

        protected internal void ResetPhase()
        {
            phase = 0;
        }

        #endregion

        #region метод - IsReading()

        protected internal bool IsReading()
        {
            return (phase == 1);
        }

        #endregion

        #region метод - IsWriting()

        protected internal bool IsWriting()
        {
            return (phase == 2);
        }

        #endregion

        #region метод - GetPosition()

        protected internal int GetPosition()
        {
            return (Position);
        }

        #endregion

        #region метод - ResetPosition()

        protected internal void ResetPosition()
        {
            Position = 0;
        }

        #endregion

        #region метод - HasMoreData()

        /// <summary>
        /// True while the cursor is before the end of the buffer; at the end, or past it, this is
        /// false.
        /// </summary>
        protected internal bool HasMoreData()
        {
            return (Position < buffer.GetLength());
        }

        #endregion

        #region метод - ReadValue(int)

        /// <summary>
        /// Accepts sizes 1 to 4 only (AppException 105 otherwise) and checks the bytes exist before
        /// reading; for example Position 3 with size 2 reads bytes 3 and 4 and leaves Position at
        /// 5.
        /// </summary>
        protected internal int ReadValue(int size)
        {
            int result;
            if (size < 1 || size > 4)
            {
                throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
            }
            EnsureAvailable(size);
            if (size == 1)
            {
                // Masking yields 0 to 255, so a byte such as 0xF0 gives 240 rather than a negative
                // number.
                result = (buffer.GetBytes()[Position] & 0xFF);
            }
            else
            {
                result = CryptoHelpers2.ReadBufferChunk(buffer.GetBytes(), Position, size);
            }
            Position += size;
            return result;
        }

        #endregion

        #region метод - WriteInt(ByteBuffer6, int, int)

        /// <summary>
        /// Same 1 to 4 size rule as ReadValue but raises code 106; for size 1 only the low 8 bits
        /// survive, so 300 is written as 44.
        /// </summary>
        protected internal static void WriteInt(ByteBuffer6 target, int value, int size)
        {
            if (size < 1 || size > 4)
            {
                throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
            }
            if (size == 1)
            {
                target.AppendByte((byte)(value & 0xFF));
            }
            else
            {
                CryptoHelpers2.WriteRandomBytes(target, (long)value, size);
            }
        }

        #endregion

        #region метод - ReadMilliseconds()

        /// <summary>
        /// Reads a 4-byte count of seconds and returns milliseconds; multiplying as long keeps, for
        /// example, 3,000,000 seconds from overflowing int.
        /// </summary>
        protected internal long ReadMilliseconds()
        {
            EnsureAvailable(4);
            long seconds = CryptoHelpers2.ReadBufferChunk(buffer.GetBytes(), Position, 4);
            Position += 4;

            long milliseconds = seconds * 1000L;

            return (milliseconds);
        }

        #endregion

        #region метод - WriteMilliseconds(ByteBuffer6, long)

        /// <summary>
        /// Integer division drops the sub-second part, so 1999 ms is written as 1 and reads back as
        /// 1000.
        /// </summary>
        protected internal static void WriteMilliseconds(ByteBuffer6 target, long milliseconds)
        {
            WriteInt(target, (int)(milliseconds / 1000L), 4);
        }

        #endregion

        #region метод - WriteTo(ByteBuffer6)

        protected internal void WriteTo(ByteBuffer6 target)
        {
            WriteValue(target, true);
        }

        #endregion

        #region метод - WriteValue(ByteBuffer6, bool)

        /// <summary>
        /// Reads a 2-byte bit count, rounds it up to whole bytes and copies that many; for example
        /// 1024 bits gives (1024 + 7) / 8 = 128 bytes and 1025 bits gives 129.
        /// </summary>
        protected internal void WriteValue(ByteBuffer6 target, bool trimZeros)
        {
            int length = 0;
            ByteBuffer6 value;
            EnsureAvailable(2);
            length = ReadValue(2) + 7;
            length = length / 8;
            // Checked before copying so a count larger than the remaining bytes throws 105 instead
            // of copying past the end.
            EnsureAvailable(length);
            value = new ByteBuffer6();
            value.Append(buffer.GetBytesFrom(Position), length);
            if (trimZeros == true)
            {
                // Leading zero bytes are removed one at a time; an all-zero value ends up empty.
                while (value.GetLength() > 0 && value.GetBytes()[0] == (byte)0)
                {
                    value.Remove(1);
                }
            }
            target.Append(value.GetBytes(), value.GetLength());
            // The cursor moves by the full encoded length even when zeros were trimmed, so the
            // next field still lines up.
            Position += length;
        }

        #endregion

        #region метод - WriteBitString(ByteBuffer6, byte[], int)

        /// <summary>
        /// Writes only the 2-byte significant-bit count of the value, not its bytes: it starts at
        /// length * 8 and subtracts one for each clear bit scanned from bit 7 down, byte by byte,
        /// until a set bit is found.
        /// </summary>
        protected internal static void WriteBitString(ByteBuffer6 target, byte[] bytes, int length)
        {
            int bitCount;
            int index;
            int bit;
            if (bytes == null)
            {
                throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
            }
            bitCount = length * 8;
            index = 0;

            while (index < length)
            {
                bit = 7;
                // A byte with no set bit subtracts all 8 and the scan moves to the next byte; for
                // example length 2 with a zero first byte leaves the count at 8 before bytes[1] is
                // scanned.
                while (bit >= 0 && !CryptoHelpers2.TestBit(bytes[index], bit))
                {
                    bit--;
                    bitCount--;
                }

                if (bit >= 0)
                {
                    break;
                }
                ++index;
            }
            // If no byte has a set bit, the count written is 0.
            WriteInt(target, bitCount, 2);
        }

        #endregion

        #region метод - WritePaddedBits(ByteBuffer6, byte[], int)

        /// <summary>
        /// Writes the same significant-bit count as WriteBitString and then appends a slice of the
        /// input bytes.
        /// </summary>
        protected internal static void WritePaddedBits(ByteBuffer6 target, byte[] bytes, int length)
        {
            int bitCount;
            int index;
            int bit;
            if (bytes == null)
            {
                throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
            }

            bitCount = length * 8;
            index = 0;

            while (index < length)
            {
                bit = 7;
                while (bit >= 0 && !CryptoHelpers2.TestBit(bytes[index], bit))
                {
                    bit--;
                    bitCount--;
                }
                if (bit >= 0)
                {
                    break;
                }
                ++index;
            }
            WriteInt(target, bitCount, 2);
            // After the scan, index is the first byte with a set bit; the slice is taken from one
            // byte before it, with a count of length minus that start.
            index--;
            target.AppendBytes(StringDecoder.SliceBytes(bytes, index, length - index));
        }

        #endregion

        #region метод - CopyTo(ByteBuffer6, int)

        /// <summary>
        /// A negative length means the rest of the buffer; for example a 10-byte buffer with
        /// Position 4 copies 6 bytes.
        /// </summary>
        protected internal void CopyTo(ByteBuffer6 target, int length)
        {
            if (length < 0)
            {
                length = buffer.GetLength() - Position;
            }
            EnsureAvailable(length);
            target.Append(buffer.GetBytesFrom(Position), length);
            Position += length;
        }

        #endregion

        #region метод - ReadInto(ByteBuffer6, int)

        /// <summary>
        /// Same length rule and cursor advance as CopyTo, but the bytes go through WriteSlice
        /// instead of a plain append.
        /// </summary>
        protected internal void ReadInto(ByteBuffer6 target, int length)
        {
            if (length < 0)
            {
                length = buffer.GetLength() - Position;
            }
            EnsureAvailable(length);
            CryptoHelpers2.WriteSlice(target, buffer.GetBytes(), Position, length);
            Position += length;
        }

        #endregion

        #region метод - WriteString(ByteBuffer6, string)

        protected internal static void WriteString(ByteBuffer6 target, string text)
        {
            CryptoHelpers2.WriteStringBytes(target, text);
        }

        #endregion

        #region метод - CopyEightBytes(ByteBuffer6)

        /// <summary>
        /// Reads exactly 8 bytes, matching the 8-byte size that WriteBytesChecked enforces on the
        /// writing side.
        /// </summary>
        protected internal void CopyEightBytes(ByteBuffer6 target)
        {
            CopyTo(target, 8);
        }

        #endregion

        #region метод - WriteBytesChecked(ByteBuffer6, byte[], int)

        /// <summary>
        /// Null input or any length other than 8 raises code 106 before anything is appended.
        /// </summary>
        protected internal static void WriteBytesChecked(ByteBuffer6 target, byte[] bytes, int length)
        {
            if (bytes == null)
            {
                throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
            }
            if (length != 8)
            {
                throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
            }
            target.Append(bytes, length);
        }

        #endregion

        #region метод - ReadFrom(HashedStreamWriter)

        /// <summary>
        /// Requires at least 2 bytes, then advances the cursor by whatever count ReadHeader returns
        /// for the bytes at Position.
        /// </summary>
        protected internal void ReadFrom(HashedStreamWriter writer)
        {
            EnsureAvailable(2);
            Position += writer.ReadHeader(buffer.GetBytes(), Position);
        }

        #endregion

        #region метод - Serialize(ByteBuffer6, HashedStreamWriter)

        /// <summary>
        /// A null writer raises code 106; otherwise the writer appends its own payload.
        /// </summary>
        protected internal static void Serialize(ByteBuffer6 target, HashedStreamWriter writer)
        {
            if (writer == null)
            {
                throw new AppException(106, CryptoHelpers2.LookupTypeName(106));
            }
            writer.WritePayload(target);
        }

        #endregion

        #region метод - EnsureAvailable(int)

        /// <summary>
        /// Throws 105 when the request runs past the end; for example Position 6, length 4 and an
        /// 8-byte buffer give 10 &gt; 8. A zero length passes even at the end.
        /// </summary>
        protected internal void EnsureAvailable(int length)
        {
            if (Position + length > buffer.GetLength())
            {
                throw new AppException(105, CryptoHelpers2.LookupTypeName(105));
            }
        }

        #endregion

        #region метод - WriteList(ByteBuffer6, ItemList, bool)

        /// <summary>
        /// Writes nothing for a null list; each entry must be an Envelope2 or the cast throws, and
        /// a separator string follows every entry, including the last.
        /// </summary>
        public static void WriteList(ByteBuffer6 target, ItemList items, bool useValue)
        {
            int index = 0;
            Envelope2 item;
            if (items != null)
            {
                for (index = 0; index < items.CountItems(); index++)
                {
                    item = (Envelope2)items.GetValueAt(index);
                    target.AppendText(useValue ? ValueConverter.GetValueOr<object>(item, 318, 'ĉ') : item.BuildText());
                    target.AppendText(DaemonDataSourceFactory.ResolveName('_', 7, 1485138185, typeof(EvdeFen.Sql.SqlSubQueryExpression)));
                }
            }
        }

        #endregion

        #region метод - IsMultiByteLead(byte)

        /// <summary>
        /// True only for 224 to 254; 255 and the 192 to 223 range are separate cases in
        /// DecodeLength.
        /// </summary>
        public static bool IsMultiByteLead(byte lead)
        {
            int value;
            bool result;

            value = ((int)lead) & 0xFF;
            result = value > 223 && value < 255;

            return (result);
        }

        #endregion

        #region метод - DecodeLength(byte[], bool, bool)

        /// <summary>
        /// With countOnly it returns how many length bytes follow the first one; otherwise it
        /// returns the length. Input must hold at least that many bytes.
        /// </summary>
        public static int DecodeLength(byte[] header, bool newFormat, bool countOnly)
        {
            int result;
            int lead;
            int lengthType;
            lead = ((int)header[0]) & 0xFF;

            if (newFormat)
            {
                if (IsMultiByteLead(header[0]))
                {
                    // The lead's low 5 bits give a power of two; for example 225 gives 1 << 1 = 2.
                    result = countOnly ? 0 : 1 << (lead & 31);
                }
                else if (lead >= 192 && lead <= 223)
                {
                    // Two-byte form: lead 193 followed by 0x10 gives (1 << 8) + 16 + 192 = 464.
                    result = countOnly ? 1 : ((lead - 192) << 8) + (header[1] & 0xFF) + 192;
                }
                else if (lead == 255)
                {
                    result = countOnly ? 4 : CryptoHelpers2.ReadBufferChunk(header, 1, 4);
                }
                else
                {
                    result = countOnly ? 0 : lead;
                }
            }
            else
            {
                // Old format uses the low 2 bits: 0 means 1 length byte, 1 means 2, 2 means 4, and
                // 3 yields -1.
                lengthType = header[0] & 0xFF & 3;
                if (lengthType >= 3)
                {
                    result = -1;
                }
                else
                {
                    lengthType += lengthType == 2 ? 2 : 1;
                    result = countOnly ? lengthType : CryptoHelpers2.ReadBufferChunk(header, 1, lengthType);
                }
            }
            return result;
        }

        #endregion

        #region метод - WriteVarInt(ByteBuffer6, int, bool)

        /// <summary>
        /// Mirrors the new-format branch of DecodeLength: below 192 one byte; 192 to 8383 two
        /// bytes, where 8383 becomes 223 then 255; larger values 255 followed by 4 bytes.
        /// </summary>
        public static void WriteVarInt(ByteBuffer6 target, int value, bool partial)
        {
            int rest;

            // A partial value of 131072 or more takes the 241 form instead; 241 & 31 is 17, which
            // DecodeLength reads as 1 << 17 = 131072.
            if (!partial || value < 131072)
            {
                if (value <= 8383)
                {
                    if (value < 192)
                    {
                        target.AppendByte((byte)(value & 0xFF));
                        return;
                    }
                    rest = value - 192;
                    target.AppendByte((byte)((rest >> 8) + 192));
                    target.AppendByte((byte)(rest & 0xFF));
                    return;
                }
                target.AppendByte((byte)255);
                CryptoHelpers2.WriteRandomBytes(target, (long)value, 4);
            }
            else
            {
                target.AppendByte((byte)241);
                target.AppendByte((byte)(value & 0xFF));
            }
        }

        #endregion

        #region метод - WriteNamedList(string, ItemList, ByteBuffer6)

        /// <summary>
        /// Writes nothing when the list is null or empty; otherwise a prefix, the name, a second
        /// string, then for each entry a separator before its converted text.
        /// </summary>
        protected internal static void WriteNamedList(string name, ItemList items, ByteBuffer6 target)
        {
            int index = 0;
            Envelope2 item;
            if (items != null && items.CountItems() > 0)
            {
                target.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991507339, 'I', 2));
                target.AppendText(name);
                target.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 7, ')', 278957397));
                for (index = 0; index < items.CountItems(); index++)
                {
                    item = (Envelope2)items.GetValueAt(index);
                    target.AppendText(MelmeTro.core.ConnectionOption.DecodeString(10, 1116070358, 3));
                    target.AppendText(ValueConverter.GetValueOr<object>(item, 238, 'Ù'));
                }
            }
        }

        #endregion

        #region метод - BuildText()

        /// <summary>
        /// Calling it can run OnBufferReady, since GetHeaderSeparator rebuilds the buffer in phase
        /// 1; the later GetQuoteString call finds phase 0 and does not rebuild again.
        /// </summary>
        public string BuildText()
        {
            IEnumerable text;
            ByteBuffer6 content;
            content = new ByteBuffer6();
            // The copy is only used for its length, which is the last value appended to the text.
            content.Append(GetHeaderSeparator(), GetQuoteString());
            Output.Clear();
            Output.SetText(activated ? ReturnValueCommand.DecodeTableEntry(1079313089, 5, 7, 1L) : ReturnValueCommand.DecodeTableEntry(1079313106, 21, 5, 3L));
            Output.AppendNumber(mode);
            Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991507339, '\n', 4));
            if (activated)
            {
                Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991507328, '8', 2));
                Output.AppendText(marked ? nsoftware.IPWorks.ECertMgr.DecodeString(0, 6, 675263336) : MelmeTro.core.MIMEPart.DecodeString(null, 7, 'Ð', 278968233));
                Output.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991507338, 'R', 5));
            }
            // The mode is looked up in one of two name tables, chosen by whether the record was
            // activated.
            Output.AppendText(activated ? CryptoHelpers2.LookupFieldTypeName(mode) : CryptoHelpers2.LookupColumnName(mode));
            Output.AppendText(StringResolver.DecodeString(12L, null, 994109424, 7));
            Output.AppendNumber(content.GetLength());
            text = Output.GetText();
            return (string)text;
        }

        #endregion

        #region метод - ToString()

        /// <summary>
        /// Shares BuildText's side effect, so formatting a record in phase 1 regenerates its
        /// buffer.
        /// </summary>
        public override string ToString()
        {
            object text;
            text = BuildText();
            return text as string;
        }

        #endregion

        #region метод - Envelope2() static

        /// <summary>
        /// Runs once, before the type is first used, to register the resource resolver.
        /// </summary>
        static Envelope2()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        #endregion

        /// <summary>
        /// 0 after construction; set by SetMode and Activate, and printed and looked up by
        /// BuildText.
        /// </summary>
        private int mode;
        /// <summary>
        /// Cleared by the constructor and set only by Activate; it picks the marker text in
        /// BuildText.
        /// </summary>
        private bool marked;
    }

    #endregion
}
