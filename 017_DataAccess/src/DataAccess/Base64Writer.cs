/*
 * Holds a set of encoder and connection settings, partly in private fields and partly in a shared
 * options record, and resets them to defaults through Drain. The constructor assigns defaults,
 * keeps an optional status notifier and then calls Drain. Drain assigns defaults again, allocates
 * the work buffers, builds the tables and sets the text. Callers change the state through typed
 * getters and setters, or by name through ReadSettingValue, which routes each recognized name to
 * one of those accessors. ReadBlock is a separate path that refills a 63-byte work block from
 * inputStream and decodes it as text.
 */
using System;

namespace DataAccess {
    internal sealed partial class Base64Writer: ConnectionBuffer {
        /// <summary>
        /// Bytes set by SetLabel, empty by default; CanUseFastPath turns them back into a string.
        /// </summary>
        private byte[] buffer;
        private int bufferPosition = 0;
        internal MelmeTro.core.j2cs.CoreStream inputStream = null;
        internal MelmeTro.core.j2cs.CoreStream outputStream = null;
        private bool isOpen = true;
        protected internal int mode = 0;
        private string charset = "";
        private string footer = "";
        private string destinationPath = "";
        private bool endOfData = false;
        private bool ended = false;
        private long position = 0L;
        internal int activeBuffer = 0;
        internal int currentBlock = -1;
        internal int MaxLength = -1;
        /// <summary>
        /// Two buffers allocated by Drain; currentBuffer points at the one chosen by activeBuffer.
        /// </summary>
        internal byte[] [] blocks;
        /// <summary>
        /// 63-byte work area that ReadBlock shifts, refills and decodes.
        /// </summary>
        internal byte[] block;
        internal byte[] currentBuffer;
        private long offset = 0L;
        private int bufferCapacity = 128;
        private int bufferMultiplier = 2;
        private bool isStrict = false;
        private bool isStrict2 = false;
        private bool isReadable = true;
        private static char[] alphabetTable;
        private static char[] encodeTable;
        private static sbyte[] decodeTable;
        private static sbyte[] decodeTable2;
        private static int decodeTableLength;
        private static int decodeLimit;
        /// <summary>
        /// Flag table filled in the constructor; Drain does not reassign it, so it survives resets.
        /// </summary>
        internal bool[] needsEscape;
        private bool hasError = false;
        private static char[] UpperHexDigits;
        private static char[] LowerHexDigits;
        /// <summary>
        /// Record shared by the accessors below and by ReadSettingValue; the buffers, line length,
        /// setting text and notifier live here.
        /// </summary>
        private ClientContext.HeaderRecord options = new ClientContext.HeaderRecord();

        /// <summary>
        /// Argument b goes to the base class; a is kept only if it is a status notifier. Drain runs
        /// at the end, so for every field Drain assigns, its value replaces the one set here.
        /// </summary>
        public Base64Writer(Object a, Object b) : base(b) {
            this.buffer = DeferredResult.EmptyBytes;
                this.options.SettingText = (String) ReturnValueCommand.DecodeTableEntry(1079448484, 26, 7, 9L);
                this.bufferPosition = 0;
                inputStream = null;
                outputStream = null;
                this.options.Count = 1;
                this.options.Step = 1;
                this.options.Skip = 0;
                isOpen = true;
                this.options.Enabled = false;
                mode = 0;
                charset = ResponseParser.DecodeStringAlternate(6, 333513044, '\u008b');
                footer = ResponseParser.DecodeStringFromTable(2, 851946360, '/');
                this.options.SecondaryBuffer = (byte [])DeferredResult.EmptyBytes;
                this.options.Buffer = (byte [])DeferredResult.EmptyBytes;
                destinationPath = ResponseParser.DecodeStringAlternate(1, 333513043, 'Ì');
                Hostname = ResponseParser.DecodeStringAlternate(7, 333513045, 'E');
                Stream = null;
                this.options.Stream = (MelmeTro.core.j2cs.CoreStream) null;
                endOfData = false;
                this.options.IsFinished = false;
                this.options.IsClosed = false;
                this.options.LineLength = 76;
                ended = false;
                position = 0L;
                activeBuffer = 0;
                currentBlock = -1;
                MaxLength = -1;
                blocks = null;
                block = null;
                currentBuffer = null;
                offset = 0L;
                bufferCapacity = 128;
                bufferMultiplier = 2;
                this.options.Counter = 0;
                isStrict = false;
                isStrict2 = false;
                isReadable = true;
                Connected = true;
                this.options.Suffix = (String) ResponseParser.DecodeStringAlternate(3, 333513041, '\r');
                this.options.Notifier = null;
                Busy = true;
                needsEscape = new bool[]{false, false, false, false, false, false, false, false, false, false, false, false, false, true, true, false, true, true, true, true, true, true, true, true, true, true, false, false, false, false, false, false, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, false, true, false, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, true, false, false, false, true, false};
                hasError = false;
                // Any other kind of a leaves Notifier null.
                if (a is IStatusNotifier) {
                    this.options.Notifier = (IStatusNotifier) a;
                }
                // Runs last so buffers and tables exist before the object is used; Connected,
                // Busy, Notifier and needsEscape keep the values set above, because Drain does not
                // touch them.
                this.Drain();
            }

        /// <summary>
        /// Resets parsing state and buffers without touching Connected, Busy, the notifier or
        /// needsEscape, so it can be called later to start over on the same connection.
        /// </summary>
        public void Drain() {
            this.buffer = DeferredResult.EmptyBytes;
            this.options.SettingText = (String) ReturnValueCommand.DecodeTableEntry(1079448486, 16, 5, 6L);
            this.bufferPosition = 0;
            inputStream = null;
            outputStream = null;
            this.options.Count = 1;
            this.options.Step = 1;
            this.options.Skip = 0;
            isOpen = true;
            this.options.Enabled = false;
            mode = 0;
            charset = ResponseParser.DecodeStringAlternate(1, 333513043, '¶');
            footer = ResponseParser.DecodeStringFromTable(1, 851946363, '\u0003');
            this.options.SecondaryBuffer = (byte[]) DeferredResult.EmptyBytes;
            this.options.Buffer = (byte[]) DeferredResult.EmptyBytes;
            destinationPath = ResponseParser.DecodeStringAlternate(2, 333513040, 'X');
            Hostname = ResponseParser.DecodeStringAlternate(8, 333513050, '\u001C');
            Stream = null;
            this.options.Stream = (MelmeTro.core.j2cs.CoreStream) null;
            endOfData = false;
            this.options.IsFinished = false;
            this.options.IsClosed = false;
            this.options.LineLength = 76;
            ended = false;
            position = 0L;
            activeBuffer = 0;
            currentBlock = -1;
            MaxLength = -1;
            blocks = (byte[][]) null;
            block = (byte[]) null;
            currentBuffer = (byte[]) null;
            offset = 0L;
            bufferCapacity = 128;
            bufferMultiplier = 2;
            this.options.Counter = 0;
            isStrict = false;
            isStrict2 = false;
            isReadable = true;
            this.options.Suffix = (String) ResponseParser.DecodeStringAlternate(8, 333513050, '\u009D');
            // Two 100-byte buffers are allocated; activeBuffer was just reset to 0, so
            // currentBuffer becomes blocks[0].
            blocks = new byte[2][];
            blocks[0] = new byte[100];
            blocks[1] = new byte[100];
            block = new byte[63];
            this.currentBuffer = this.blocks[this.activeBuffer];
            // Tables are built after the buffers exist and before SetText runs.
            this.InitializeTables();
            SetText(ResponseParser.DecodeStringFromTable(3, 851956683, 'a'));
        }

        /// <summary>
        /// Only re-runs Drain.
        /// </summary>
        public void IsBusy2() {
            this.Drain();
        }

        /// <summary>
        /// Name-matched setting dispatch: each branch tests one setting name, answers a query with
        /// the current value as text, or else applies the supplied value through the matching
        /// setter.
        /// </summary>
        protected internal override String ReadSettingValue(MelmeTro.core.ConfigSetting a) {
            if (a.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseRow), 3, 1094123767))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) this.GetPosition3(), 'ά', 1007);
                }
                // A non-query falls through to the shared return value below.
                this.SetPosition(a.GetValueAsLong());
            } else if (a.Matches(MelmeTro.core.ConnectionOption.DecodeString(6, 1116041413, 3))) {
                if (a.IsQuery()) {
                    // Returns the SetLabel bytes as a string, not a position.
                    return this.CanUseFastPath();
                }
                this.SetLabel(a.GetValue());
            } else if (a.Matches(ResponseParser.DecodeStringFromTable(1, 851946353, '\u001F'))) {
                if (a.IsQuery()) {
                    return this.GetIsInitialized();
                }
                this.SetSettingText(a.GetValue());
            } else if (a.Matches(StringResolver.DecodeString(15L, null, 994126743, 4))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) this.GetLineLength(), 'ȷ', 628);
                }
                this.SetLineLength(a.GetValueAsInteger());
            } else if (a.Matches(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0015', 278925316))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) this.IsEndOfInput(), '*', 105);
                }
                SetEndOfInput(a.GetValueAsBoolean());
            } else if (a.Matches(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.StatementType), 5, 1094123747))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) this.IsTrimmed(), '\u0005', 70);
                }
                // IsTrimmed and SetLegacyMode read and write the same isStrict field.
                this.SetLegacyMode(a.GetValueAsBoolean());
            } else if (a.Matches(MelmeTro.core.ConnectionOption.DecodeString(10, 1116041422, 2))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) this.IsStrict(), 'ť', 294);
                }
                this.SetStrict(a.GetValueAsBoolean());
            } else if (a.Matches(ResponseParser.DecodeStringFromTable(0, 851946240, 'È'))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) this.IsReadable(), 'Ė', 341);
                }
                this.SetReadable(a.GetValueAsBoolean());
            } else if (a.Matches(StringResolver.DecodeString(2L, null, 994126781, 3))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) isOpen, 'Ϫ', 937);
                }
                // The same field SetEnabled2 writes.
                isOpen = a.GetValueAsBoolean();
            } else if (a.Matches(ResponseParser.DecodeStringAlternate(0, 333540820, '\u0002'))) {
                if (a.IsQuery()) {
                    return (String) this.GetPosition();
                }
                this.SetText(a.GetValue());
            } else if (a.Matches(nsoftware.IPWorks.ECertMgr.DecodeString(7, 1, 675273964))) {
                if (a.IsQuery()) {
                    return (String) SubExpressionWrapper.ToText<object>((object) Connected, '˕', 662);
                }
                // The same property SetEnabled writes.
                Connected = a.GetValueAsBoolean();
            } else {
                // Unmatched names go to the base class, so its own settings still resolve here.
                return base.ReadSettingValue(a);
            }
            // Every successful set in this method returns this one fixed string.
            return ResponseParser.DecodeStringAlternate(2, 333513040, 'R');
        }

        /// <summary>
        /// Advances by one step; IsLegacyPlatform below advances by two.
        /// </summary>
        public void PopThread() {
            this.Advance(1);
        }

        public void IsLegacyPlatform() {
            this.Advance(2);
        }

        public void SetEnabled2(bool a) {
            isOpen = a;
        }

        /// <summary>
        /// The input is normalized first, then passed whole to WriteRange.
        /// </summary>
        public void WriteEncoded(byte[] a) {
            a = ByteConverter.EnsureBytes(a);
            this.WriteRange(a, 0, a.Length);
        }

        /// <summary>
        /// Replaces options.Buffer with a slice of c bytes starting at b; GetBuffer returns that
        /// slice.
        /// </summary>
        public void WriteRange(byte[] a, int b, int c) {
            this.options.Buffer = ByteConverter.SliceBytes(a, b, c) as byte[];
        }

        public byte[] GetBuffer() {
            byte[] result = (byte[]) this.options.Buffer;
            return result;
        }

        /// <summary>
        /// Writes SecondaryBuffer, not Buffer; GetSecondaryBuffer reads it back.
        /// </summary>
        public void SetBuffer(byte[] a, int b, int c) {
            this.options.SecondaryBuffer = (byte[]) ByteConverter.SliceBytes(a, b, c);
        }

        public byte[] GetSecondaryBuffer() {
            byte[] result = (byte[]) this.options.SecondaryBuffer;
            return result;
        }

        public void SetMode(int a) {
            mode = a;
        }

        public int GetLineLength() {
            return this.options.LineLength;
        }

        public void SetLineLength(int a) {
            this.options.LineLength = a;
        }

        public long GetPosition3() {
            long result = position;
            return result;
        }

        public void SetPosition(long a) {
            position = a;
        }

        public String CanUseFastPath() {
            return (String) (object) ByteConverter.BytesToString(this.buffer);
        }

        /// <summary>
        /// Null or zero-length input clears the bytes. Any other input is stored as UTF-8.
        /// </summary>
        public void SetLabel(String a) {
            if (a == null || execmodel.ExistsExecutor.GetLength<string>(a, 'ϝ', 'ϩ') == 0) {
                this.buffer = DeferredResult.EmptyBytes;
                return;
            }
            this.buffer = ByteConverter.EncodeUtf8Bytes(a);
            // A leading '0' followed by 'x' or 'X' (bytes 48, 120 and 88) marks a prefixed form:
            // for "0x41" the four bytes are replaced by DecodeBytes over index 2, length 2. "0x"
            // alone is not longer than 2, so it stays as two raw bytes.
            if (this.buffer.Length > 2 && this.buffer[0] == 48 && (this.buffer[1] == 120 || this.buffer[1] == 88)) {
                this.buffer = DecodeBytes(this.buffer, 2, this.buffer.Length - 2);
            }
        }

        public String GetIsInitialized() {
            return (String) (this.options.SettingText);
        }

        public void SetSettingText(String a) {
            this.options.SettingText = a;
        }

        /// <summary>
        /// Reports the flag set by SetLegacyMode, exposed under its own setting name.
        /// </summary>
        public bool IsTrimmed() {
            bool result = isStrict;
            return result;
        }

        public void SetLegacyMode(bool a) {
            isStrict = a;
        }

        /// <summary>
        /// Reports isStrict2, which is separate from the isStrict flag above.
        /// </summary>
        public bool IsStrict() {
            bool result = isStrict2;
            return result;
        }

        public void SetStrict(bool a) {
            isStrict2 = a;
        }

        public bool IsReadable() {
            bool result = isReadable;
            return result;
        }

        public void SetReadable(bool a) {
            isReadable = a;
        }

        /// <summary>
        /// Sets the Connected property on the base, the same one the matching setting writes.
        /// </summary>
        public void SetEnabled(bool a) {
            Connected = a;
        }

        /// <summary>
        /// Moves b carried-over bytes from offset a to the front of block, reads up to 63 - b new
        /// bytes after them and decodes everything. Example: a = 60, b = 3 moves bytes 60 to 62 to
        /// 0 to 2; if the read returns 10, the text is decoded from 13 bytes. inputStream must be
        /// set, because Drain leaves it null.
        /// </summary>
        private String ReadBlock(int a, int b) {
            TimeHelper.CopyBlock(this.block, a, this.block, 0, b);
            // Reading at most 63 - b bytes keeps the read inside the 63-byte block.
            int count = this.inputStream.Read(this.block, b, 63 - b);
            // -1 marks end of stream; treating it as 0 makes only the carried-over bytes get
            // decoded.
            if (count == -1) {
                count = 0;
            }
            return (object) ByteConverter.DecodeTextRange(this.block, 0, count + b) as string;
        }
    }
}
