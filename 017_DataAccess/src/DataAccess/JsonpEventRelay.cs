/*
 * Serializes JSON one token at a time, parses JSON input, and relays parser events to an optional
 * listener. The writing calls (EmitName, EmitToken, EmitPair, EmitDefault and the four container
 * methods) all pass through WriteToken. WriteToken checks each step against a state machine held
 * in the writer, adds separators and optional indentation, and hands the text to WriteOutput. The
 * first token opens the output target, and the token that completes the top-level value closes it.
 * Output goes to a file if one is named, else to a caller-supplied stream, else to an internal
 * buffer. Finish feeds input into the parser from a file, a stream or stored text, and ReadValue
 * exposes parser and writer options as named settings.
 */
namespace DataAccess {
    internal sealed class JsonpEventRelay : ConnectionHandler2, nsoftware.core.IJsonpEvents {
        /// <summary>
        /// Text that Finish parses when neither an input stream nor an input file is set.
        /// </summary>
        private string inputData;
        /// <summary>
        /// Receives output only when OpenOutput finds neither an output stream nor an output file;
        /// OpenOutput empties it at the start of each document.
        /// </summary>
        private System.Text.StringBuilder outputBuffer;
        /// <summary>
        /// Input file path; when non-empty, Finish reads it in preference to any supplied input
        /// stream.
        /// </summary>
        private string inputFile;
        /// <summary>
        /// Stored and returned by its accessors only; nothing here reads it otherwise.
        /// </summary>
        private bool flagB;
        /// <summary>
        /// Set by Finish just before reading, to decide whether its finally block closes and drops
        /// the input stream.
        /// </summary>
        private bool closeInput;
        /// <summary>
        /// Close-after-write choice for a caller-supplied output stream; a file opened by
        /// OpenOutput is always closed.
        /// </summary>
        private bool closeOutputStream;
        /// <summary>
        /// Path applied to the parser after input is loaded; Finish skips that step when it is
        /// empty.
        /// </summary>
        private string xPath;
        /// <summary>
        /// Passed to QuoteString for names and quoted values.
        /// </summary>
        private bool escapeStrings;
        /// <summary>
        /// Null when the constructor's events object does not implement IJsonEvents; every Fire
        /// method then drops its event.
        /// </summary>
        private nsoftware.core.IJsonEvents eventSink;
        /// <summary>
        /// Holds the parser, the writer, the stream references and the shared flags that both the
        /// reading and writing paths use.
        /// </summary>
        private NumberBase.ConnectionState2 state;

        /// <summary>
        /// Sets defaults, creates the writer and parser, sets the charset, then runs Initialize. An
        /// AppException from Initialize is swallowed, so construction always completes.
        /// </summary>
        public JsonpEventRelay(object events, object owner) : base(owner) {
            inputData = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0087');
            this.outputBuffer = new System.Text.StringBuilder();
            inputFile = ResponseParser.DecodeStringAlternate(0, 333513042, 'p');
            state.OutputFile = ResponseParser.DecodeStringAlternate(1, 333513043, 'Þ');
            closeInput = false;
            state.CloseOutput = false;
            state.InputStream = null;
            state.OutputStream = null;
            state.CloseInputStream = true;
            closeOutputStream = true;
            state.PrettyPrint = false;
            xPath = ResponseParser.DecodeStringAlternate(4, 333513046, '¨');
            state.Validate = true;
            escapeStrings = true;
            state.Writer = new EscapingWriter();
            if (events is nsoftware.core.IJsonEvents) {
                eventSink = (nsoftware.core.IJsonEvents)events;
            }
            // The parser gets this instance, so its events come back through the Fire methods
            // below.
            state.Parser = new ColumnReader3(this, Payload);
            Cursor.SetCharset(DaemonDataSourceFactory.ResolveName('ß', 2, 1485140389, typeof(execmodel.VariableRange)));
            try {
                this.Initialize();
            } catch (AppException) {
            }
        }

        /// <summary>
        /// Finish refuses to parse when this is true and the parser's packet length is non-zero.
        /// </summary>
        public bool GetStatusDetail() {
            return state.Parser.IsEncrypted4();
        }

        public void SetSuspended(bool value) {
            state.Parser.SetEncrypted(value);
        }

        public string GetStatusText() {
            return inputData;
        }

        public void SetCallbackName(string value) {
            inputData = value;
        }

        /// <summary>
        /// Returns the text accumulated in the buffer, which is the written JSON when no stream or
        /// file was used.
        /// </summary>
        public string GetStatusMessage() {
            return (string)ObjectHelper.GetText<object>(this.outputBuffer, 83, 'd');
        }

        /// <summary>
        /// Replaces the buffer with a fresh builder holding value, discarding any earlier output.
        /// </summary>
        public void SetBufferedText(string value) {
            this.outputBuffer = new System.Text.StringBuilder();
            execmodel.ScalarListSubQuery.Append<System.Text.StringBuilder, string>(this.outputBuffer, value, 907, 1022);
        }

        public string GetKeepAlive() {
            return inputFile;
        }

        public void SetPrefix(string value) {
            inputFile = value;
        }

        public string PumpWorker() {
            return state.OutputFile;
        }

        public void SetDataName(string value) {
            state.OutputFile = value;
        }

        public bool GetWorkerThread() {
            return flagB;
        }

        public void SetFlagB(bool value) {
            flagB = value;
        }

        public bool StopThreads() {
            return state.Validate;
        }

        public void SetFlagC(bool value) {
            state.Validate = value;
        }

        public ItemList GetActive() {
            return state.Parser.GetCurrentCursor() as ItemList;
        }

        /// <summary>
        /// Returns a new, empty list on every call and never reads parser state.
        /// </summary>
        public ItemList GetStopRequested() {
            return new ItemList();
        }

        public string GetCounter() {
            return state.Parser.ReadQueryText();
        }

        /// <summary>
        /// Throws 702 for any non-empty value; null or empty is accepted and ignored.
        /// </summary>
        public void RequireNonEmpty(string value) {
            if (!StringDecoder.IsNullOrEmpty(value)) {
                throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(10, 4, 675237244));
            }
        }

        public int GetCount() {
            return state.Parser.ReadColumnValue();
        }

        public string GetTag() {
            return xPath;
        }

        public void SetTag(string value) {
            xPath = value;
        }

        public string GetAlias() {
            return state.Parser.ReadServerText();
        }

        public string GetLabel() {
            return state.Parser.GetHeaderText();
        }

        public void SetLabel(string value) {
            state.Parser.ValidateQuery(value);
        }

        public string GetTitle() {
            return state.Parser.ExtractText();
        }

        public string GetSource() {
            return state.Parser.ReadCurrentText();
        }

        /// <summary>
        /// Like RequireNonEmpty, this only rejects non-empty input and stores nothing.
        /// </summary>
        public void SetSource(string value) {
            if (!StringDecoder.IsNullOrEmpty(value)) {
                throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(6, 8, 675237232));
            }
        }

        public int GetLength() {
            return state.Parser.GetMode();
        }

        public void SetMaxLength(int value) {
            state.Parser.SetMode(value);
        }

        public void SetFlagD(bool value) {
            state.Parser.SetCompressed(value);
        }

        /// <summary>
        /// Restores the text, path and flag fields, restarts the parser session and resets the
        /// writer cursor. The stream references, the close-on-finish choices, PrettyPrint and
        /// escapeStrings are left as they are.
        /// </summary>
        public void Initialize() {
            xPath = ResponseParser.DecodeStringAlternate(1, 333513043, '/');
            inputData = ResponseParser.DecodeStringAlternate(2, 333513040, '+');
            this.outputBuffer = new System.Text.StringBuilder();
            inputFile = ResponseParser.DecodeStringAlternate(2, 333513040, '\u0001');
            state.OutputFile = ResponseParser.DecodeStringAlternate(6, 333513044, '`');
            flagB = false;
            state.Validate = true;
            closeInput = false;
            state.CloseOutput = false;
            state.Parser.InitializeSession();
            state.Writer.ResetCursor();
        }

        /// <summary>
        /// Loads input into the parser, then optionally applies xPath. The input comes from
        /// inputFile if it is non-empty, else from the input stream, else from inputData.
        /// </summary>
        public void Finish() {
            if (state.Parser.GetPacketLength() != 0 && GetStatusDetail()) {
                throw new AppException(202, StringResolver.DecodeString(6L, null, 994087183, 5));
            }
            // The input file takes precedence here even when a stream is also set.
            if (state.InputStream != null || GetValueLength(inputFile) > 0) {
                try {
                    try {
                        state.Parser.InitializeSession();
                        if (GetValueLength(inputFile) > 0) {
                            state.InputStream = new FileBuffer(inputFile);
                            // A stream opened here is owned by this method, so it is always
                            // closed; a supplied stream is closed only if CloseInputStream is set.
                            closeInput = true;
                        } else {
                            closeInput = state.CloseInputStream;
                        }
                        System.IO.TextReader reader = NetworkUtilities.OpenTextReader(state.InputStream, Cursor.GetCharset());
                        // Input is read in chunks of 131072 characters until the reader returns
                        // zero.
                        char[] buffer = new char[131072];
                        int count;
                        while ((count = nsoftware.IPWorksEncrypt.EPBKDF.ReadChars<System.IO.TextReader>(reader, buffer, 0, buffer.Length, '9', 76)) > 0) {
                            state.Parser.AppendChars(buffer, 0, count);
                        }
                    } catch (System.IO.IOException ex) {
                        // Failures are reported as code 305 together with the file name and the
                        // underlying message.
                        throw new AppException(305, EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(nsoftware.IPWorks.ECertMgr.DecodeString(4, 6, 675237269), inputFile, MelmeTro.core.ConnectionOption.DecodeString(15, 1116039204, 5), AppException.GetMessage(ex), 'ɚ', 'Ɇ'));
                    }
                } finally {
                    // Runs on success and on failure alike, so an owned stream never stays open.
                    // Errors while closing are ignored, and the reference is cleared so a later
                    // call does not reuse a closed stream.
                    if (closeInput && state.InputStream != null) {
                        try {
                            state.InputStream.CloseStream();
                        } catch (System.IO.IOException) {
                        }
                        state.InputStream = null;
                    }
                }
            } else {
                state.Parser.AppendText(inputData);
            }
            // When xPath is non-empty and the parser accepts it, the parser is moved to that path.
            // The text found there is then raised as an AppException with code 0.
            if (execmodel.ExistsExecutor.GetLength<string>(xPath, 'Έ', 'μ') > 0 && state.Parser.IsValidQuery(xPath)) {
                state.Parser.ValidateQuery(xPath);
                throw new AppException(0, state.Parser.ReadCurrentText());
            }
        }

        /// <summary>
        /// Throws 10232 when writing has started but the top-level value is not yet complete
        /// (writer state 4), then flushes any output stream. Flush errors are reported as code 304.
        /// </summary>
        public void Flush() {
            state.Parser.CheckHeaderState();
            if (!state.Writer.IsCursorAtStart() && state.Writer.GetCurrentValue() != 4) {
                throw new AppException(10232, MelmeTro.Formatters.toitalic.DecodeString(991504932, '\u0005', 6));
            }
            if (state.OutputStream != null) {
                try {
                    state.OutputStream.Flush();
                } catch (System.IO.IOException ex) {
                    throw new AppException(304, AppException.GetMessage(ex));
                }
            }
        }

        public void AppendChars(char[] buffer, int offset, int count) {
            state.Parser.AppendChars(buffer, offset, count);
        }

        /// <summary>
        /// Throws 702 unconditionally.
        /// </summary>
        public void RejectNullValue() {
            throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(14, 0, 675237240));
        }

        /// <summary>
        /// Writes kind 0, which pushes a container that only accepts names (kind 4) or its closer
        /// (kind 1).
        /// </summary>
        public void RejectOpenArray() {
            WriteToken(nsoftware.IPWorks.ECertMgr.DecodeString(2, 1, 675264716), 0);
        }

        /// <summary>
        /// Writes kind 1, which closes the container opened by kind 0.
        /// </summary>
        public void RejectCloseArray() {
            WriteToken(ResponseParser.DecodeStringAlternate(7, 333518271, '\u008D'), 1);
        }

        /// <summary>
        /// Writes kind 2, which pushes a container that holds values without names, closed by kind
        /// 3.
        /// </summary>
        public void RejectOpenObject() {
            WriteToken(MelmeTro.Formatters.toitalic.DecodeString(991545752, '\u0087', 2), 2);
        }

        public void RejectCloseObject() {
            WriteToken(StringResolver.DecodeString(2L, null, 994157583, 2), 3);
        }

        /// <summary>
        /// Names are kind 4 and are accepted only while the writer is in state 1.
        /// </summary>
        public void EmitName(string name) {
            WriteToken(name, 4);
        }

        /// <summary>
        /// Maps valueType to a value kind from 5 to 9. For example, EmitToken("x", 2) becomes kind
        /// 5 and is written quoted, and an unrecognized valueType such as 6 becomes kind 9 and is
        /// written unchanged.
        /// </summary>
        public void EmitToken(string text, int valueType) {
            int kind;
            switch (valueType) {
            case 2:
                kind = 5;
                break;
            case 3:
                kind = 6;
                break;
            case 4:
                kind = 7;
                // Kind 7 text is normalized and upper-cased here, and WriteToken later checks it
                // against two fixed literals.
                text = EvdeFen.Functions.UPPER.Apply<string>(StringConverter2.Normalize<string>(text, 'ȧ', 'Ƚ'), 244, 180);
                break;
            case 5:
                kind = 8;
                break;
            default:
                kind = 9;
                break;
            }
            WriteToken(text, kind);
        }

        /// <summary>
        /// Writes a name followed by its value. Both calls go through the state machine, so this is
        /// valid only inside a kind 0 container.
        /// </summary>
        public void EmitPair(string name, string text, int valueType) {
            this.EmitName(name);
            this.EmitToken(text, valueType);
        }

        /// <summary>
        /// Passes valueType 6, which falls to the default case, so the text is written raw as kind
        /// 9.
        /// </summary>
        public void EmitDefault(string text) {
            this.EmitToken(text, 6);
        }

        /// <summary>
        /// Throws 702 whatever value is passed.
        /// </summary>
        public void RaiseNotSupported(string value) {
            throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(12, 1, 675237241));
        }

        public void RejectBoolean() {
            throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(13, 3, 675237243));
        }

        public void RejectNumber(string value) {
            throw new AppException(702, nsoftware.IPWorks.ECertMgr.DecodeString(4, 7, 675237247));
        }

        /// <summary>
        /// Supplies the stream Finish reads from when inputFile is empty.
        /// </summary>
        public void SetSecondaryNode(ByteStream stream) {
            state.InputStream = stream;
        }

        /// <summary>
        /// Supplies the stream OpenOutput uses when no output file is named.
        /// </summary>
        public void SetPrimaryNode(ByteStream stream) {
            state.OutputStream = stream;
        }

        public bool IsValidName(string value) {
            return state.Parser.IsValidQuery(value);
        }

        public bool HasKey(string value) {
            return state.Parser.CheckQuery(value);
        }

        public int GetIntAt(int index) {
            return state.Parser.GetFieldValue().GetInt(index);
        }

        public string GetStringAt(int index) {
            return state.Parser.GetFieldValue().GetString(index);
        }

        public int GetDepth() {
            return state.Parser.GetFieldValue().GetDepth();
        }

        /// <summary>
        /// Handles each recognized setting the same way. When HasNoSeparator is true, the current
        /// value is returned as text. Otherwise the parsed value (boolean, count or string) is
        /// stored and a fixed reply is returned. Unrecognized settings go to the base class.
        /// </summary>
        protected internal override string ReadValue(QueryParser setting) {
            if (setting.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(1, 4, 675273982))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsEndOfData(), 'ə', 538);
                }
                state.Parser.SetKeepAlive5(setting.ValidateTokens());
            } else if (setting.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ICounterSource), 2, 1094146929))) {
                if (setting.HasNoSeparator()) {
                    // This setting is stored and reported as the inverse of the parser's command
                    // mode, so both directions negate.
                    return SubExpressionWrapper.ToText<object>(!state.Parser.IsCommandMode(), '˞', 669);
                }
                state.Parser.SetCommandMode(!setting.ValidateTokens());
            } else if (setting.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079328415, 21, 8, 6L))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsPending3(), 'Ȇ', 581);
                }
                state.Parser.SetPending(setting.ValidateTokens());
            } else if (setting.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 1, '3', 278953236))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsLastPacket(), 'ʞ', 733);
                }
                state.Parser.SetLastPacket(setting.ValidateTokens());
            } else if (setting.ContainsValue(ResponseParser.DecodeStringAlternate(1, 333559602, '\\'))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsResultAvailable(), 'ɾ', 573);
                }
                state.Parser.SetResultAvailable(setting.ValidateTokens());
            } else if (setting.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.IdList_item), 0, 1094146913))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsBaseActive(), '\u008E', 205);
                }
                state.Parser.SetBaseActive(setting.ValidateTokens());
            } else if (setting.ContainsValue(nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675237258))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsClosed(), '͒', 785);
                }
                state.Parser.SetClosed(setting.ValidateTokens());
            } else if (setting.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(10, 1116066362, 6))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(this.GetLength(), '̖', 853);
                }
                // Routed through GetLength and SetMaxLength, which read and write the parser mode.
                SetMaxLength(setting.GetCharCount());
            } else if (setting.ContainsValue(DaemonDataSourceFactory.ResolveName('I', 7, 1485154494, typeof(EncoderFactory.PairEncoder)))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.GetBufferSize(), 'ȸ', 635);
                }
                state.Parser.SetBufferSize(setting.GetCharCount());
            } else if (setting.ContainsValue(StringResolver.DecodeString(12L, null, 994087236, 4))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.CloseInputStream, 'ʋ', 712);
                }
                // Affects only supplied input streams; Finish always closes a stream it opened
                // from inputFile.
                state.CloseInputStream = setting.ValidateTokens();
            } else if (setting.ContainsValue(TDS.Core.TDS_Token.DecodeCachedString(typeof(ProxyFormula), 5, 1094146828))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(closeOutputStream, 'ˮ', 685);
                }
                closeOutputStream = setting.ValidateTokens();
            } else if (setting.ContainsValue(ResponseParser.DecodeStringFromTable(8, 851909467, '½'))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.IsCompressed3(), 'ɠ', 547);
                }
                state.Parser.SetCompressed(setting.ValidateTokens());
            } else if (setting.ContainsValue(DaemonDataSourceFactory.ResolveName(',', 7, 1485154478, typeof(TokenLoader)))) {
                if (setting.HasNoSeparator()) {
                    return state.Parser.GetCommandText();
                }
                state.Parser.SetCommandText(setting.GetSourceValue());
            } else if (setting.ContainsValue(StringResolver.DecodeString(0L, null, 994087279, 8))) {
                if (setting.HasNoSeparator()) {
                    return state.Parser.GetServerName5();
                }
                state.Parser.SetServerName3(setting.GetSourceValue());
            } else if (setting.ContainsValue(ReturnValueCommand.DecodeTableEntry(1079328397, 15, 7, 7L))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.Parser.GetPacketLength(), '÷', 180);
                }
                // A non-zero value, combined with GetStatusDetail, makes Finish throw 202.
                state.Parser.SetPacketLength(setting.GetCharCount());
            } else if (setting.ContainsValue(MelmeTro.core.MIMEPart.DecodeString(null, 6, '}', 278953338))) {
                if (setting.HasNoSeparator()) {
                    return SubExpressionWrapper.ToText<object>(state.PrettyPrint, '\u0095', 214);
                }
                // Read by WriteToken for every token written after this point.
                state.PrettyPrint = setting.ValidateTokens();
            } else if (setting.ContainsValue(MelmeTro.core.ConnectionOption.DecodeString(2, 1116066388, 6))) {
                if (setting.HasNoSeparator()) {
                    // The query reports only IsReady, while an assignment sets both the
                    // last-packet flag and the ready flag to the same value.
                    return string.Concat(state.Parser.IsReady());
                }
                state.Parser.SetLastPacket(setting.ValidateTokens());
                state.Parser.SetReady4(setting.ValidateTokens());
            } else {
                return base.ReadValue(setting);
            }
            return ResponseParser.DecodeStringAlternate(0, 333513042, 'V');
        }

        /// <summary>
        /// Disposes the parser, if one was created, before the base class cleans up.
        /// </summary>
        public override void OnDisposing(bool disposing) {
            if (state.Parser != null) {
                state.Parser.Dispose();
            }
            base.OnDisposing(disposing);
        }

        public override void FireError(int code, string description) {
            if (eventSink != null) {
                eventSink.FireError(code, description);
            }
        }

        public void FireCharacters(string text) {
            if (eventSink != null) {
                eventSink.FireCharacters(text);
            }
        }

        public void FireEndElement(string element) {
            if (eventSink != null) {
                eventSink.FireEndElement(element);
            }
        }

        public void FireIgnorableWhitespace(string text) {
            if (eventSink != null) {
                eventSink.FireIgnorableWhitespace(text);
            }
        }

        public void FireStartElement(string element) {
            if (eventSink != null) {
                eventSink.FireStartElement(element);
            }
        }

        /// <summary>
        /// Called by WriteOutput for each written piece before the piece reaches the stream or
        /// buffer, so a listener sees the text even if the write then fails.
        /// </summary>
        public void EmitJson(string text) {
            if (eventSink != null) {
                eventSink.FireJSON(text);
            }
        }

        /// <summary>
        /// Writes one token. Writer states are 0 (nothing written), 1 (expecting a name or kind 1),
        /// 2 (after a name), 3 (inside a kind 2 container) and 4 (complete). Kinds 0 to 3 are
        /// container openers and closers, 4 is a name, and 5 to 9 are values.
        /// </summary>
        private void WriteToken(string text, int kind) {
            bool isValue = kind >= 5 && kind <= 9;
            int current = state.Writer.GetCurrentValue();
            // Throws 10232 before anything is written, so a rejected token leaves the output
            // unchanged.
            this.ValidateTransition(current, kind);
            if (current == 0) {
                // The first token of a document selects and prepares the output target.
                this.OpenOutput();
            }
            bool needsSeparator = false;
            // The cursor counts the values or containers already written at this level. For
            // example, in an object holding a:1 then b, the second name sees position 1 and gets a
            // separator, while the first sees 0.
            if (current == 1 && kind == 4) {
                needsSeparator = state.Writer.GetCursorPosition() > 0;
            } else if (current == 3 && (isValue || kind == 0 || kind == 2)) {
                needsSeparator = state.Writer.GetCursorPosition() > 0;
            }
            if (needsSeparator) {
                this.WriteOutput(nsoftware.IPWorks.ECertMgr.DecodeString(14, 4, 675265678));
            }
            switch (kind) {
            case 0:
                // A nested container counts as one entry of its parent, so the parent cursor
                // advances before the push.
                if (state.Writer.HasCurrentState()) {
                    state.Writer.AdvanceCursor();
                }
                state.Writer.PushState(0);
                state.Writer.SetCurrentValue(1);
                break;
            case 1:
                // After popping, the current value is the parent's, which the code after the write
                // adjusts.
                state.Writer.UnwindStates();
                break;
            case 2:
                if (state.Writer.HasCurrentState()) {
                    state.Writer.AdvanceCursor();
                }
                state.Writer.PushState(1);
                break;
            case 3:
                state.Writer.UnwindStates();
                break;
            case 4:
                // Names are quoted and wrapped with fixed text on both sides.
                text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(3L, null, 994163251, 5), state.Writer.QuoteString(text, escapeStrings), StringResolver.DecodeString(1L, null, 994160951, 1), '̭', 839);
                break;
            case 5:
                text = ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(3L, null, 994163248, 6), state.Writer.QuoteString(text, escapeStrings), StringResolver.DecodeString(1L, null, 994163250, 4), 'ɩ', 515);
                break;
            case 6:
                text = state.Writer.EscapeString(text);
                break;
            case 7:
                // Kind 7 accepts only two fixed literals and throws 10232 for anything else.
                if (!SmpSessionTable.KeysEqual<string, string>(text, ReturnValueCommand.DecodeTableEntry(1079452925, 17, 4, 5L), 'Ź', 'ė')
                    && !SmpSessionTable.KeysEqual<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerForm.RendererBase), 6, 1094166853), '̫', 'ͅ')) {
                    throw new AppException(10232, TDS.Core.TDS_Token.DecodeCachedString(typeof(ReturnValueCommand), 4, 1094146861));
                }
                break;
            case 8:
                // Kind 8 ignores the incoming text and writes a fixed literal instead.
                text = ResponseParser.DecodeStringFromTable(5, 851952765, '2');
                break;
            }
            if (state.PrettyPrint) {
                // A value or container that follows a name gets only a short prefix and no
                // indentation.
                if (current == 2) {
                    text = QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079453766, 17, 1, 8L), text, 308, 290);
                } else {
                    string indent = ResponseParser.DecodeStringAlternate(7, 333513045, '@');
                    int depth = state.Writer.GetStateCount();
                    // By now an opener's push has already raised the state count, so one level is
                    // removed to keep the opener at its parent's depth. Closers were already
                    // popped, so they need no change.
                    if (kind == 0 || kind == 2) {
                        depth--;
                    }
                    for (int level = 0; level < depth; level++) {
                        indent = QueryPreparationStatement.ConcatenateValues<string, string>(indent, ResponseParser.DecodeStringAlternate(3, 333518271, '6'), 606, 584);
                    }
                    text = QueryPreparationStatement.ConcatenateValues<string, string>(indent, text, 629, 611);
                    // Only the very first token of a document gets no leading prefix.
                    if (current != 0) {
                        text = QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('Ø', 8, 1485138182, typeof(MatchFormatter)), text, 77, 91);
                    }
                }
            }
            this.WriteOutput(text);
            if (isValue || kind == 1 || kind == 3) {
                // Completing a value or a container with no enclosing state finishes the document
                // (state 4). Inside a named container, state 2 returns to 1 so another name can
                // follow.
                if (!state.Writer.HasCurrentState()) {
                    state.Writer.SetCurrentValue(4);
                } else if (state.Writer.GetCurrentValue() == 2) {
                    state.Writer.SetCurrentValue(1);
                }
            } else if (kind == 4) {
                // After a name only a value or an opener is allowed, which ValidateTransition
                // enforces through state 2.
                state.Writer.SetCurrentValue(2);
            }
            if (isValue) {
                state.Writer.AdvanceCursor();
            }
            // Closing happens as soon as the top-level value is complete; any further token then
            // fails validation in state 4.
            if (state.Writer.GetCurrentValue() == 4) {
                this.CloseOutput();
            }
        }

        /// <summary>
        /// Rejects any kind not allowed in the current state with 10232. State 0 takes only openers
        /// or values, state 1 only names or kind 1, state 2 only values or openers, and state 3
        /// anything except kind 1 and names. State 4 takes nothing.
        /// </summary>
        private void ValidateTransition(int current, int kind) {
            switch (current) {
            case 0:
                if (kind == 1 || kind == 3 || kind == 4) {
                    throw new AppException(10232, MelmeTro.core.MIMEPart.DecodeString(null, 8, '|', 278953286));
                }
                break;
            case 1:
                if (kind != 4 && kind != 1) {
                    throw new AppException(10232, ResponseParser.DecodeStringAlternate(6, 333559590, 'ó'));
                }
                break;
            case 2:
                if (kind == 1 || kind == 3 || kind == 4) {
                    throw new AppException(10232, ResponseParser.DecodeStringAlternate(0, 333559787, '\u0099'));
                }
                break;
            case 3:
                if (kind == 1 || kind == 4) {
                    throw new AppException(10232, MelmeTro.Formatters.toitalic.DecodeString(991505018, 'ü', 7));
                }
                break;
            case 4:
                throw new AppException(10232, MelmeTro.core.ConnectionOption.DecodeString(10, 1116066370, 3));
            }
        }

        /// <summary>
        /// A named output file takes precedence over a supplied stream. With neither, the buffer is
        /// emptied so each document starts clean.
        /// </summary>
        private void OpenOutput() {
            if (state.OutputStream != null || GetValueLength(state.OutputFile) > 0) {
                try {
                    if (GetValueLength(state.OutputFile) > 0) {
                        state.OutputStream = new FileInputStream(state.OutputFile);
                        // A stream opened here is always closed by CloseOutput; a supplied one is
                        // closed only if closeOutputStream is set.
                        state.CloseOutput = true;
                    } else {
                        state.CloseOutput = closeOutputStream;
                    }
                } catch (System.IO.IOException ex) {
                    throw new AppException(305, EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(ResponseParser.DecodeStringAlternate(1, 333549362, 'ø'), state.OutputFile, MelmeTro.core.ConnectionOption.DecodeString(13, 1116039203, 2), AppException.GetMessage(ex), 'š', 'Ž'));
                }
            } else {
                MetadataQueryStatement.SetLength<System.Text.StringBuilder>(this.outputBuffer, 0, 629, 'ȱ');
            }
        }

        private void WriteOutput(string text) {
            this.EmitJson(text);
            if (state.OutputStream != null) {
                try {
                    // Text is encoded with the cursor's encoding before being written to the
                    // stream.
                    state.OutputStream.Write(StringDecoder.EncodeWithCharset(text, Cursor.GetEncodingName()));
                } catch (System.IO.IOException ex) {
                    throw new AppException(305, EvdeFen.Functions.MINUTE.Concat<string, string, string, string>(ResponseParser.DecodeStringAlternate(4, 333549367, 'G'), state.OutputFile, MelmeTro.core.ConnectionOption.DecodeString(11, 1116039200, 1), AppException.GetMessage(ex), 'Ĉ', 'Ĕ'));
                }
            } else {
                execmodel.ScalarListSubQuery.Append<System.Text.StringBuilder, string>(this.outputBuffer, text, 508, 393);
            }
        }

        /// <summary>
        /// Flushes the stream and closes it only when this relay owns it, ignoring I/O errors in
        /// both steps. Clearing the reference then sends any later output to the buffer unless a
        /// new stream or file is set.
        /// </summary>
        private void CloseOutput() {
            if (state.OutputStream != null) {
                try {
                    state.OutputStream.Flush();
                } catch (System.IO.IOException) {
                }
            }
            if (state.CloseOutput && state.OutputStream != null) {
                try {
                    state.OutputStream.CloseStream();
                } catch (System.IO.IOException) {
                }
                state.OutputStream = null;
            }
        }

        /// <summary>
        /// Registers the resource resolver once, before any instance is constructed.
        /// </summary>
        static JsonpEventRelay() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
