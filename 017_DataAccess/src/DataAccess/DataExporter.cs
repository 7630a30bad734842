/*
 * Keeps an in-memory list of Session objects in state.Lookup, fills it by parsing file or byte
 * content, and writes it back out to files. ExportData and WriteBytes first clear the list, then
 * pass the raw content to LoadKeys. LoadKeys may unwrap the content through PagedStreamBuffer,
 * parses it into SessionHandler5 items and merges them into the list through MergeRecords,
 * matching entries by the key text that FindRow searches on. WriteRecord and WriteRecordBytes add
 * to the list without clearing it, either from one configured Session or from the sessions of a
 * temporary DataExporter, folded in through AddSession. ExportHeader serializes the list through
 * SaveFile using a 1/2/3 bit mask, and all tracing and notification goes to the OpenpgpEngine
 * given to SetOutput, doing nothing while none is set.
 */
using System.IO;
using System.Security.Cryptography;

namespace DataAccess {
    internal sealed class DataExporter : RecordBase {
        /// <summary>
        /// Receiver for every Trace, TraceDetail, Notify and error report; it stays null until
        /// SetOutput is called, and while it is null those calls do nothing.
        /// </summary>
        private OpenpgpEngine engine;
        /// <summary>
        /// Shared state: Lookup is the session list that every public method reads or changes,
        /// Cache is the buffer ToString reuses, and IsReady is the flag passed to the parser in
        /// LoadKeys.
        /// </summary>
        private Md5Hasher.StateHolder state;

        /// <summary>
        /// Starts with an empty list, a fresh cache buffer, no engine and IsReady false, so a new
        /// instance is silent until SetOutput is called.
        /// </summary>
        internal DataExporter() {
            state = new Md5Hasher.StateHolder();
            object records = new ItemList();
            state.Lookup = records as ItemList;
            object cache = new ByteBuffer6();
            state.Cache = cache as ByteBuffer6;
            this.engine = null;
            bool ready = false;
            state.IsReady = ready;
            ResetRecords();
        }

        /// <summary>
        /// Replaces the whole list with what is parsed from the content named by a. When
        /// IsMatchingPattern accepts the three arguments, two derived paths are read in turn, one
        /// built from a and b and one from a and c. Otherwise a itself is read as the single
        /// source.
        /// </summary>
        public void ExportData(string a, string b, string c) {
            ByteBuffer6 path = new ByteBuffer6();
            ByteBuffer6 content = new ByteBuffer6();
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(DaemonDataSourceFactory.ResolveName('\u0083', 0, 1485160046, typeof(MelmeTro.core.AWSSignatureDateTime)));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(14L, null, 994114027, 7));
            message.AppendText(c);
            message.AppendText(ReturnValueCommand.DecodeTableEntry(1079313354, 28, 8, 12L));
            message.AppendText(b);
            message.AppendText(StringResolver.DecodeString(4L, null, 994163255, 1));
            Trace(message.GetText());
            // Clearing happens before any file is read, so a run where neither derived path passes
            // the checks still leaves the list empty.
            ResetRecords();
            if (CryptoHelpers2.IsMatchingPattern(a, b, c)) {
                CryptoHelpers2.WriteNamedValue(a, b, path);
                // A derived path is skipped, with only a trace, when IsStrictlyValid rejects it or
                // IsValidIdentifier accepts it; only the else branch reads a file.
                if (!CryptoHelpers2.IsStrictlyValid(path.GetText()) || CryptoHelpers2.IsValidIdentifier(path.GetText())) {
                    message.SetText(MelmeTro.Formatters.toitalic.DecodeString(991506921, '\u0007', 0));
                    message.AppendText(path.GetText());
                    message.AppendText(ResponseParser.DecodeStringAlternate(5, 333563978, '~'));
                    Trace(message.GetText());
                } else {
                    message.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(12, 7, 675240642));
                    message.AppendText(path.GetText());
                    message.AppendText(StringResolver.DecodeString(2L, null, 994163262, 8));
                    Trace(message.GetText());
                    CryptoHelpers2.CopyStreamToBuffer(path.GetText(), content);
                    // Content from the first path is merged here, so when the second path is
                    // loaded it can update sessions created from the first one through
                    // MergeRecords' FindRow match.
                    LoadKeys(content);
                }
                // The same path buffer is refilled from a and c, and the content buffer is reused;
                // both are overwritten rather than appended to, assuming WriteNamedValue and
                // CopyStreamToBuffer replace their target.
                CryptoHelpers2.WriteNamedValue(a, c, path);
                if (!CryptoHelpers2.IsStrictlyValid(path.GetText()) || CryptoHelpers2.IsValidIdentifier(path.GetText())) {
                    message.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(7, 6, 675240685));
                    message.AppendText(path.GetText());
                    message.AppendText(ResponseParser.DecodeStringAlternate(1, 333563982, 'ê'));
                    Trace(message.GetText());
                } else {
                    message.SetText(ResponseParser.DecodeStringAlternate(8, 333564023, 'ñ'));
                    message.AppendText(path.GetText());
                    message.AppendText(StringResolver.DecodeString(2L, null, 994163252, 2));
                    Trace(message.GetText());
                    CryptoHelpers2.CopyStreamToBuffer(path.GetText(), content);
                    LoadKeys(content);
                }
            } else {
                CryptoHelpers2.CopyStreamToBuffer(a, content);
                LoadKeys(content);
            }
            // An empty result is only reported through TraceDetail and is not treated as an error.
            if (state.Lookup.CountItems() <= 0)
                this.TraceDetail(DaemonDataSourceFactory.ResolveName('j', 4, 1485160009, typeof(MelmeTro.core.InputArgsBuilder)));
        }

        /// <summary>
        /// Loads sessions from the first b bytes of a instead of from a file, after clearing the
        /// list just as ExportData does.
        /// </summary>
        public void WriteBytes(byte[] a, int b) {
            ByteBuffer6 content = new ByteBuffer6();
            Trace(MelmeTro.core.ConnectionOption.DecodeString(0, 1116078035, 3));
            ResetRecords();
            content.SetBytes(a, b);
            LoadKeys(content);
        }

        public ItemList GetRecords() {
            object records = state.Lookup;
            return (ItemList)records;
        }

        public void SetOutput(OpenpgpEngine a) {
            this.engine = a;
        }

        /// <summary>
        /// Returns the flag that SetChanged stores; set it before ExportData or WriteBytes, because
        /// LoadKeys passes it to SessionHandler5.ReadBlock.
        /// </summary>
        public bool GetQuoteString() {
            bool ready = state.IsReady;
            return ready;
        }

        public void SetChanged(bool a) {
            DataExporter exporter = this;
            bool ready = a;
            exporter.state.IsReady = ready;
        }

        /// <summary>
        /// Checks the same two derived paths as ExportData without loading anything or touching the
        /// list. It only throws AppException 115 when both checks fail.
        /// </summary>
        public void ExportSummary(string a, string b, string c) {
            ByteBuffer6 path = new ByteBuffer6();
            ByteBuffer6 message = new ByteBuffer6();
            bool publicMissing = false;
            bool secretMissing = false;
            message.SetText(TDS.Core.TDS_Token.DecodeCachedString(typeof(FormulaColumnRewriter), 6, 1094149114));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(14L, null, 994114020, 8));
            message.AppendText(c);
            message.AppendText(ReturnValueCommand.DecodeTableEntry(1079313347, 8, 1, 13L));
            message.AppendText(b);
            message.AppendText(StringResolver.DecodeString(14L, null, 994163254, 0));
            Trace(message.GetText());
            if (CryptoHelpers2.IsMatchingPattern(a, b, c)) {
                CryptoHelpers2.WriteNamedValue(a, b, path);
                // This uses the same rejection test as ExportData, so a path that ExportData would
                // skip sets publicMissing here.
                if (!CryptoHelpers2.IsStrictlyValid(path.GetText()) || CryptoHelpers2.IsValidIdentifier(path.GetText()))
                    publicMissing = true;
                message.SetText(MelmeTro.Formatters.toitalic.DecodeString(991506927, '@', 6));
                message.AppendText(path.GetText());
                message.AppendText(ResponseParser.DecodeStringFromTable(2, 851947733, '\u0019'));
                message.AppendText(publicMissing ? nsoftware.IPWorks.ECertMgr.DecodeString(0, 3, 675239175) : ReturnValueCommand.DecodeTableEntry(1079453174, 27, 5, 13L));
                this.TraceDetail(message.GetText());
                CryptoHelpers2.WriteNamedValue(a, c, path);
                // This text is overwritten by the next SetText before it is used.
                message.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(2, 7, 675240684));
                message.AppendText(path.GetText());
                if (!CryptoHelpers2.IsStrictlyValid(path.GetText()) || CryptoHelpers2.IsValidIdentifier(path.GetText()))
                    secretMissing = true;
                message.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(12, 2, 675240681));
                message.AppendText(path.GetText());
                message.AppendText(ResponseParser.DecodeStringFromTable(2, 851947733, 'ø'));
                message.AppendText(secretMissing ? nsoftware.IPWorks.ECertMgr.DecodeString(7, 8, 675239180) : ReturnValueCommand.DecodeTableEntry(1079453172, 17, 7, 10L));
                this.TraceDetail(message.GetText());
            } else if (CryptoHelpers2.IsStrictlyValid(a) == false) {
                secretMissing = true;
                publicMissing = true;
            }
            // One missing side is tolerated: for example, publicMissing true and secretMissing
            // false returns normally.
            if (publicMissing && secretMissing)
                throw new AppException(115, ResponseParser.DecodeStringFromTable(4, 851906545, '±'));
        }

        /// <summary>
        /// Writes the current list to disk. The matching layout writes the path from a and b with
        /// mask 1 and the path from a and c with mask 2, and any other layout writes a alone with
        /// mask 3.
        /// </summary>
        public void ExportHeader(string a, string b, string c) {
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(StringResolver.DecodeString(11L, null, 994114070, 6));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(1L, null, 994163248, 6));
            Trace(message.GetText());
            try {
                if (CryptoHelpers2.IsMatchingPattern(a, b, c)) {
                    ByteBuffer6 path = new ByteBuffer6();
                    CryptoHelpers2.WriteNamedValue(a, b, path);
                    this.SaveFile(path.GetText(), 1);
                    CryptoHelpers2.WriteNamedValue(a, c, path);
                    this.SaveFile(path.GetText(), 2);
                } else {
                    this.SaveFile(a, 3);
                }
                Trace(ResponseParser.DecodeStringFromTable(2, 851906459, '0'));
            } catch (IOException ex) {
                // Only IOException is converted, into AppException 116 carrying the original
                // message text; other exceptions from SaveFile pass through unchanged.
                throw new AppException(116, ReturnValueCommand.DecodeTableEntry(1079313407, 27, 1, 4L) + AppException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Adds to the list without clearing it. A single Session is built from a, b, c and d's
        /// text unless e is true and d is either empty or equal to the text decoded on that line.
        /// In that case every session from a freshly loaded temporary exporter is merged instead.
        /// </summary>
        public void WriteRecord(string a, string b, string c, ByteBuffer6 d, bool e) {
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(DaemonDataSourceFactory.ResolveName('Ú', 5, 1485160114, typeof(prirolor.RedShiftDataAccess)));
            message.AppendText(d.GetText());
            message.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(14, 5, 675239219));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(6L, null, 994114031, 3));
            message.AppendText(c);
            message.AppendText(ReturnValueCommand.DecodeTableEntry(1079313350, 2, 4, 10L));
            message.AppendText(b);
            message.AppendText(StringResolver.DecodeString(0L, null, 994163262, 8));
            Trace(message.GetText());
            // Short-circuit order matters: when e is false the contents of d are never inspected.
            if (!e || (d.GetLength() != 0 && !d.EqualsText(ResponseParser.DecodeStringFromTable(4, 851956684, 'i')))) {
                Session session = new Session();
                session.Configure(a, b, c, d.GetText());
                AddSession(session, d);
            } else {
                // The temporary exporter never has SetOutput called on it, so its own traces and
                // parse errors are not reported to this instance's engine.
                DataExporter source = new DataExporter();
                // ExportSummary runs first so that a source with both paths missing throws
                // AppException 115 before any loading is attempted.
                source.ExportSummary(a, b, c);
                source.ExportData(a, b, c);
                ItemList records = source.GetRecords();
                for (int i = 0; i < records.CountItems(); i++) {
                    Session session = (Session)records.GetValueAt(i);
                    // d is the caller's buffer: it is cleared and refilled from the session, so
                    // the caller sees the value left by the last refill. The test runs again on
                    // each pass against whatever the previous pass left in d.
                    if (d.GetLength() == 0 || d.EqualsText(ResponseParser.DecodeStringFromTable(7, 851956687, 'ç'))) {
                        d.Clear();
                        session.PullFrom(d);
                    }
                    AddSession(session, d);
                }
            }
            Trace(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0003', 279025832));
        }

        /// <summary>
        /// Byte-array counterpart of WriteRecord: it configures one Session from the first b bytes
        /// of a, or loads them into a temporary exporter through WriteBytes and merges each
        /// resulting session through AddSession.
        /// </summary>
        public void WriteRecordBytes(byte[] a, int b, ByteBuffer6 c, bool d) {
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(DaemonDataSourceFactory.ResolveName('£', 0, 1485160119, typeof(FormulaColumnTranslator)));
            message.AppendText(c.GetText());
            message.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IESSLFilterEvents), 7, 1094149014));
            message.Append(b);
            message.AppendText(MelmeTro.core.ConnectionOption.DecodeString(b, 1116023033, 3));
            Trace(message.GetText());
            if (!d || (c.GetLength() != 0 && !c.EqualsText(ResponseParser.DecodeStringFromTable(4, 851956684, '\u0083')))) {
                Session session = new Session();
                session.ConfigureFromBytes(a, b, c.GetText());
                AddSession(session, c);
            } else {
                DataExporter source = new DataExporter();
                source.WriteBytes(a, b);
                ItemList records = source.GetRecords();
                for (int i = 0; i < records.CountItems(); i++) {
                    Session session = (Session)records.GetValueAt(i);
                    // As in WriteRecord, c belongs to the caller and may be cleared and refilled
                    // from a session on any pass.
                    if (c.GetLength() == 0 || c.EqualsText(ResponseParser.DecodeStringFromTable(3, 851956683, '\u0085'))) {
                        c.Clear();
                        session.PullFrom(c);
                    }
                    AddSession(session, c);
                }
            }
            Trace(MelmeTro.core.MIMEPart.DecodeString(null, 5, '©', 279025838));
        }

        /// <summary>
        /// Removes the session that FindRow resolves from a. The engine is notified with both flags
        /// before removal, while the session is still in the list.
        /// </summary>
        public void WriteLine(string a) {
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(MelmeTro.Formatters.toitalic.DecodeString(991506942, '2', 2));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(7L, null, 994163251, 5));
            Trace(message.GetText());
            Session session = this.FindRow(a);
            // An unmatched key is an error here, AppException 114, rather than a silent no-op.
            if (session == null)
                throw new AppException(114, CryptoHelpers2.LookupTypeName(114));
            Notify(session, true, true);
            state.Lookup.Remove(session);
            Trace(StringResolver.DecodeString(11L, null, 994114091, 3));
        }

        /// <summary>
        /// Validates every argument before anything is built, so a failed check leaves the list
        /// unchanged. The checks run in order: a, b, the bit in e, then f, g and h through their
        /// parsed codes and lookup tables. Only then is a Session created, announced to the engine
        /// and appended.
        /// </summary>
        public Session CreateRow(string a, string b, int c, int d, int e, string f, string g, string h, int i, bool j) {
            bool useDefault = false;
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(MelmeTro.Formatters.toitalic.DecodeString(991506742, '\u0016', 6));
            message.AppendText(a);
            message.AppendText(ResponseParser.DecodeStringFromTable(3, 851906376, '$'));
            message.Append(c);
            message.AppendText(DaemonDataSourceFactory.ResolveName('é', 0, 1485160169, typeof(ConnectionConfig4)));
            message.Append(d);
            message.AppendText(StringResolver.DecodeString(10L, null, 994114129, 4));
            message.Append(e);
            message.AppendText(ReturnValueCommand.DecodeTableEntry(1079313460, 10, 2, 15L));
            message.AppendText(f);
            message.AppendText(MelmeTro.core.MIMEPart.DecodeString(null, 1, 'ã', 279025841));
            message.AppendText(g);
            message.AppendText(ResponseParser.DecodeStringAlternate(1, 333563950, '\u0013'));
            message.AppendText(h);
            // c is appended to the trace a second time; this affects only the traced text, not the
            // checks.
            message.Append(c);
            message.AppendText(StringResolver.DecodeString(11L, null, 994114117, 1));
            message.Append(i);
            message.AppendText(ReturnValueCommand.DecodeTableEntry(1079313566, 7, 6, 10L));
            this.TraceDetail(message.GetText());
            if (!CryptoHelpers2.IsWellFormedName(a))
                throw new AppException(121, CryptoHelpers2.LookupTypeName(121));
            if (CryptoHelpers2.IsNonEmptyString(b))
                throw new AppException(122, CryptoHelpers2.LookupTypeName(122));
            // Bit 2 of e must be set: for example, e = 3 passes, while e = 1 fails with
            // AppException 124.
            if ((e & 2) == 0)
                throw new AppException(124, ResponseParser.DecodeStringAlternate(5, 333564111, 'a'));
            // The code parsed from f must pass ContainsByte against LookupTables2.ShortTable with
            // count 7, otherwise AppException 126 is thrown with f in the message.
            if (!CryptoHelpers2.ContainsByte(LookupTables2.ShortTable, 7, CryptoHelpers2.ParseStatusCode(f))) {
                message.SetText(MelmeTro.core.ConnectionOption.DecodeString(c, 1116070356, 8));
                message.AppendText(f);
                message.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(Md5Hasher2), 0, 1094158638));
                throw new AppException(126, message.GetText());
            }
            if (!CryptoHelpers2.ContainsByte(LookupTables2.WideTable, 8, CryptoHelpers2.ParseTypeCode(g))) {
                message.SetText(ResponseParser.DecodeStringFromTable(8, 851906400, '¹'));
                message.AppendText(g);
                message.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(CodeTable), 7, 1094158633));
                throw new AppException(125, message.GetText());
            }
            // The message buffer is reused only as a scratch copy for a lower-case comparison; h
            // itself keeps its case unless it is replaced below.
            message.SetText(h);
            message.ToLowerCase();
            // When the lowered h equals the decoded text, h is replaced by another decoded value
            // and useDefault is passed as true to Session.Create.
            if (message.EqualsText(StringResolver.DecodeString(6L, null, 994114168, 8))) {
                h = nsoftware.IPWorks.ECertMgr.DecodeString(14, 1, 675227296);
                useDefault = true;
            }
            if (!CryptoHelpers2.ContainsByte(LookupTables2.TinyTable, 3, CryptoHelpers2.ParseErrorCode(h))) {
                message.SetText(ResponseParser.DecodeStringFromTable(6, 851906306, '~'));
                message.AppendText(h);
                message.AppendText(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSH.EPSClient), 4, 1094158634));
                throw new AppException(109, message.GetText());
            }
            Session created;
            try {
                // The three codes are parsed again from f, g and h, the replaced h included, after
                // the table checks have passed.
                created = Session.Create(a, b, e, CryptoHelpers2.ParseStatusCode(f), CryptoHelpers2.ParseTypeCode(g), CryptoHelpers2.ParseErrorCode(h), c, d, i, useDefault, j);
                Trace(nsoftware.IPWorks.ECertMgr.DecodeString(6, 7, 675239288));
                Notify(created, true, true);
                // The session is appended only after Session.Create and Notify succeed. A
                // CryptographicException is rethrown as AppException 124, the same code as the e
                // bit check.
                state.Lookup.Add(created);
            } catch (CryptographicException ex) {
                throw new AppException(ex, 124, ResponseParser.DecodeStringFromTable(2, 851906337, '2'));
            }
            return created;
        }

        /// <summary>
        /// Empties the shared list in place; GetRecords returns this same ItemList object, so a
        /// list obtained earlier is emptied too.
        /// </summary>
        public void ResetRecords() {
            state.Lookup.Clear();
        }

        /// <summary>
        /// b selects both the label traced and the mask given to SerializeKeys. The values 1 and 2
        /// pick their own labels, and every other value, 3 included, uses the third label.
        /// </summary>
        private void SaveFile(string a, int b) {
            ByteBuffer6 content = new ByteBuffer6();
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(nsoftware.IPWorks.ECertMgr.DecodeString(b, 3, 675239275));
            string kind;
            if (b == 1)
                kind = MelmeTro.core.MIMEPart.DecodeString(null, 7, '»', 279025955);
            else if (b == 2)
                kind = MelmeTro.core.MIMEPart.DecodeString(null, 1, 'û', 278968347);
            else
                kind = MelmeTro.core.MIMEPart.DecodeString(null, 6, '|', 279025878);
            message.AppendText(kind);
            message.AppendText(MelmeTro.Formatters.toitalic.DecodeString(991506802, '\u0012', 1));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(11L, null, 994163254, 0));
            Trace(message.GetText());
            // The whole serialized content is built in memory before the file is opened, so a
            // serialization failure never opens the file.
            SerializeKeys(b, content);
            FileInputStream stream = null;
            try {
                stream = new FileInputStream(a);
                stream.Write(content.GetBytes());
            } finally {
                if (stream != null) {
                    try {
                        // An IOException thrown while closing is swallowed so that it cannot
                        // replace an exception already leaving the try block.
                        stream.CloseStream();
                    } catch (IOException) {
                    }
                }
            }
        }

        /// <summary>
        /// a is a bit mask. Bit 1 collects each session's context (GetContext) and bit 2 its
        /// dispatcher (GetDispatcher), skipping any session that lacks one. For example, a = 3
        /// collects both for every session, and SessionHandler5.CopyItems then writes all collected
        /// items into b.
        /// </summary>
        private void SerializeKeys(int a, ByteBuffer6 b) {
            ItemList items = new ItemList();
            ByteBuffer6 keyId = new ByteBuffer6();
            for (int i = 0; i < state.Lookup.CountItems(); i++) {
                Session session = (Session)state.Lookup.GetValueAt(i);
                // keyId is reset with a decoded prefix for each session, then PullFrom adds that
                // session's data; the result is used only for tracing.
                keyId.SetText(MelmeTro.core.ConnectionOption.DecodeString(a, 1116077255, 4));
                session.PullFrom(keyId);
                Trace(keyId.GetText());
                if ((a & 1) != 0) {
                    Notify(session, true, false);
                    if (session.HasActiveContext())
                        items.Add(session.GetContext());
                }
                if ((a & 2) != 0) {
                    Notify(session, false, true);
                    if (session.HasDispatch())
                        items.Add(session.GetDispatcher());
                }
            }
            SessionHandler5.CopyItems(items, b);
        }

        /// <summary>
        /// Null or empty input returns at once and leaves the list unchanged.
        /// </summary>
        private void LoadKeys(ByteBuffer6 a) {
            if (a == null || a.GetLength() <= 0)
                return;
            // Only the first byte is tested. When IsSevenBitByte accepts it, the whole buffer is
            // run through PagedStreamBuffer first and then replaced by the decoded bytes.
            if (CryptoHelpers2.IsSevenBitByte(a.GetBytes()[0])) {
                this.TraceDetail(MelmeTro.Formatters.toitalic.DecodeString(991506574, 'k', 0));
                PagedStreamBuffer reader = new PagedStreamBuffer();
                ByteBuffer6 decoded = new ByteBuffer6();
                // The loop runs until a's length reaches zero, and each pass appends the reader's
                // output blob to decoded.
                do {
                    reader.WriteRecord(a, true);
                    decoded.CopyFrom(reader.ReadBlob(), reader.ReadLength());
                } while (a.GetLength() > 0);
                a.Assign(decoded);
            }
            ItemList items = new ItemList();
            this.TraceDetail(MelmeTro.Formatters.toitalic.DecodeString(991506617, 'Ç', 7));
            ObjectFormatter errors = new ObjectFormatter();
            // Parse problems are collected in errors rather than thrown, so whatever ReadBlock
            // puts into items is still merged after the errors are reported.
            SessionHandler5.ReadBlock(a.GetBytes(), a.GetLength(), items, state.IsReady, errors);
            if (errors.ReadSize() > 0) {
                for (int i = 0; i < errors.ReadSize(); i++) {
                    // Each collected error is sent as code 117 only when an engine is set;
                    // otherwise the errors are dropped.
                    if (this.engine != null)
                        this.engine.FireError(117, errors.FormatValue(i));
                }
            }
            this.TraceDetail(MelmeTro.Formatters.toitalic.DecodeString(991506651, 'O', 7));
            MergeRecords(items);
        }

        /// <summary>
        /// For each parsed SessionHandler5, decides whether it starts a new session or updates an
        /// existing one. A handler with HasPendingData always becomes a new session holding it as
        /// context. Otherwise its column text is looked up with FindRow: with no match a new
        /// session is added with the handler as primary, a ready handler replaces the matched
        /// session's primary, and any other handler becomes the matched session's context.
        /// </summary>
        private void MergeRecords(ItemList a) {
            if (a == null || a.CountItems() <= 0)
                return;
            ByteBuffer6 keyId = new ByteBuffer6();
            for (int i = 0; i < a.CountItems(); i++) {
                SessionHandler5 handler = (SessionHandler5)a.GetValueAt(i);
                Session session = null;
                if (handler.HasPendingData()) {
                    this.TraceDetail(MelmeTro.core.ConnectionOption.DecodeString(8, 1116077384, 3));
                    session = new Session();
                    // The new session is appended before SetContext, so it is already in the list
                    // when the handler is attached.
                    state.Lookup.Add(session);
                    session.SetContext(handler);
                } else {
                    keyId.Clear();
                    handler.WriteColumns(keyId);
                    session = this.FindRow(keyId.GetText());
                    if (session == null) {
                        session = new Session();
                        state.Lookup.Add(session);
                        session.SetPrimary(handler);
                        Notify(session, false, true);
                    } else if (handler.IsReady()) {
                        session.SetPrimary(handler);
                        Notify(session, false, true);
                    } else {
                        session.SetContext(handler);
                        Notify(session, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// Merges a into the list by the key text produced by ApplyToContext. With no match, a is
        /// appended unless it has a pending value, which raises AppException 114. With a match, a
        /// pending value goes through CopyChildRecord, and otherwise the context and dispatcher of
        /// a replace the existing ones.
        /// </summary>
        private void AddSession(Session a, ByteBuffer6 b) {
            ByteBuffer6 keyId = new ByteBuffer6();
            a.ApplyToContext(keyId);
            Session existing = this.FindRow(keyId.GetText());
            if (existing == null) {
                if (a.HasPendingValue())
                    throw new AppException(114, MelmeTro.core.MIMEPart.DecodeString(null, 0, '.', 279026026));
                state.Lookup.Add(a);
            } else if (a.HasPendingValue()) {
                existing.CopyChildRecord(a);
            } else {
                int flags = 0;
                if (a.HasActiveContext()) {
                    flags |= 1;
                    existing.SetContext(a.GetContext());
                }
                if (a.HasDispatch()) {
                    flags |= 2;
                    existing.SetPrimary(a.GetDispatcher());
                }
                // flags records which parts were copied: for example, only a context gives 1, only
                // a dispatcher gives 2, and both give 3.
                existing.WriteFlag(flags);
            }
        }

        /// <summary>
        /// Trace, TraceDetail and Notify forward to three different engine methods and share one
        /// rule: nothing happens when no engine is set.
        /// </summary>
        private void Trace(string a) {
            if (this.engine != null)
                this.engine.Close(a);
        }

        private void TraceDetail(string a) {
            if (this.engine != null)
                this.engine.Decrypt(a);
        }

        private void Notify(Session a, bool b, bool c) {
            if (this.engine != null)
                this.engine.ImportKey(a, b, c);
        }

        /// <summary>
        /// Searches the list in order and returns the first session whose HasEntry or HasKeyValue
        /// accepts the key, or null. It returns null at once when the list is null or empty.
        /// </summary>
        internal Session FindRow(string a) {
            ByteBuffer6 message = new ByteBuffer6();
            message.SetText(MelmeTro.core.ConnectionOption.DecodeString(5, 1116076573, 2));
            message.AppendText(a);
            message.AppendText(StringResolver.DecodeString(2L, null, 994163248, 6));
            Trace(message.GetText());
            if (state.Lookup == null || state.Lookup.CountItems() <= 0)
                return null;
            // When IsNonEmptyString returns true, the search key is replaced by a fixed decoded
            // value before any comparison.
            if (CryptoHelpers2.IsNonEmptyString(a))
                a = ResponseParser.DecodeStringFromTable(7, 851956687, 'j');
            ByteBuffer6 keyId = new ByteBuffer6();
            keyId.SetText(a);
            // When the key equals the decoded text on this line, the first session is returned
            // without scanning; this is safe only because the empty list was handled above.
            if (keyId.EqualsText(ResponseParser.DecodeStringFromTable(6, 851956686, '.')))
                return (Session)state.Lookup.GetValueAt(0);
            for (int i = 0; i < state.Lookup.CountItems(); i++) {
                Session session = (Session)state.Lookup.GetValueAt(i);
                if (session.HasEntry(a) || session.HasKeyValue(a)) {
                    this.TraceDetail(DaemonDataSourceFactory.ResolveName('¹', 1, 1485156685, typeof(CommandContext2)));
                    return session;
                }
            }
            this.TraceDetail(MelmeTro.Formatters.toitalic.DecodeString(991506488, 'Ï', 6));
            return null;
        }

        /// <summary>
        /// Rebuilds the shared Cache on each call by concatenating every session's ToString; an
        /// empty list yields the text of a cleared buffer.
        /// </summary>
        public override string ToString() {
            state.Cache.Clear();
            for (int i = 0; i < state.Lookup.CountItems(); i++) {
                Session session = (Session)state.Lookup.GetValueAt(i);
                state.Cache.AppendText(session.ToString());
            }
            object text = state.Cache.GetText();
            return (string)text;
        }

        /// <summary>
        /// Runs once before the first use of the type, so the resolver is registered before any
        /// instance decodes its strings.
        /// </summary>
        static DataExporter() {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
