using System;
using MelmeTro.core.j2cs;
using static EvdeFen.Functions.LEAST;

namespace DataAccess {
    /// <summary>
    /// Runs one gateway operation as a data feed. The constructor checks the operation's settings
    /// once. Each run then goes through RunPipeline: ParseFeedItem pushes state onto the
    /// FeedContext, records arrive through OnEvent, and the pipeline's outer finally pops that
    /// state again. Per-run fields are reset in ParseFeedItem, so one instance can serve repeated
    /// runs.
    /// </summary>
    internal sealed class FeedParser : IResultTarget, IChannelBinder, IEventSink {
        internal static ConnectionOptions Defaults;
        private string resultText;
        protected internal string sourceUrl;
        protected internal string targetPath;
        protected internal PathTokenizer titleFilter;
        protected internal JavaVector pendingRecords;
        protected internal StatementValidator auxHandler;
        private bool strictMode;
        public string charset;
        protected internal bool hasMorePages;
        protected internal PathTokenizer linkField;
        protected internal IResultTarget nodeHandler;
        protected internal PathTokenizer pageParam;
        protected internal PathTokenizer pageSizeParam;
        protected internal bool isStarted;
        protected internal bool isPaging;
        protected internal string nextPageToken;
        protected internal QueryValidator formatter;
        protected internal MelmeTro.MIRORELFeedFormatter feedFormatter;
        protected internal PathTokenizer formatParam;
        protected internal bool isBuffered;
        protected internal ConfigNode mergedInput;
        protected internal PathTokenizer inputParam;
        protected internal int pageIndex;
        protected internal QueryBuilder3 itemHandler;
        protected internal int batchSize;
        protected internal ConfigNode logWriter;
        public string catalogUrl;
        protected internal ConfigNode outputNode;
        protected internal PathTokenizer outputParam;
        protected internal PathTokenizer linkParam;
        protected internal TreeNode sourceRecord;
        protected internal ConfigNode outputTarget;
        protected internal ConfigNode listTarget;
        protected internal ConfigNode itemNode;
        protected internal PathTokenizer listParam;
        public IPacketSink resultPath;
        protected internal string extraName;
        public PathTokenizer primaryField;
        protected internal PathTokenizer titleParam;
        public string feedKey;
        protected internal int pageSize;
        protected internal int pageStep;
        protected internal bool isFirstPage;
        protected internal PathTokenizer descriptionParam;
        protected internal bool hasStarted;
        protected internal bool hasEnded;
        protected internal bool hasFinished;
        protected internal bool hasFlushed;
        protected internal CoreStream outputStream;
        protected internal JavaVector recordList;
        protected internal string cacheKey;
        protected internal PathTokenizer categoryParam;
        protected internal PathTokenizer guidParam;
        private PathTokenizer extraParam;
        private string basePath;
        private PathTokenizer offsetParam;
        private PathTokenizer sourceParam;
        private ActionHandler beginHandler;
        private ActionHandler endHandler;
        private Callback errorHandler;
        private LeastState state;

        /// <summary>
        /// The shared Defaults builds the result text that every error raised by this class is
        /// tagged with.
        /// </summary>
        static FeedParser() {
            QueryNormalizer2.RegisterResourceResolver();
            Defaults = new ConnectionOptions(ResponseParser.DecodeStringFromTable(8, 851966676, 'Ì'), MelmeTro.core.ConnectionOption.DecodeString(1, 1116040007, 4), MelmeTro.core.MIMEPart.DecodeText(null, 2, 'O', 278986568), MelmeTro.Formatters.toitalic.DecodeText(991537400, '\u0083', 1), new string[0]);
        }

        /// <summary>
        /// Every field gets an explicit value before the settings loop runs. batchSize and pageSize
        /// start at 1 and pageStep at -1; ParseFeedItem later relies on these as the "no paging
        /// configured" state.
        /// </summary>
        public FeedParser(TreeNode a) {
            state = new LeastState();
            resultText = null;
            sourceUrl = null;
            targetPath = null;
            titleFilter = null;
            auxHandler = null;
            strictMode = false;
            charset = null;
            hasMorePages = false;
            nodeHandler = null;
            isPaging = false;
            nextPageToken = null;
            formatter = null;
            feedFormatter = null;
            formatParam = null;
            isBuffered = false;
            pageIndex = 0;
            itemHandler = null;
            batchSize = 1;
            logWriter = new ConfigNode(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.islower), 8, 1094187579), false, false);
            catalogUrl = nsoftware.IPWorks.ECertMgr.DecodeText(12, 7, 675279703);
            resultPath = null;
            extraName = null;
            feedKey = ReturnValueCommand.DecodeTableEntry(1079499120, 8, 6, 7L);
            pageSize = 1;
            pageStep = -1;
            isFirstPage = false;
            outputStream = null;
            recordList = null;
            cacheKey = null;
            state.SchemaName = null;
            state.ColumnInfo = new ParserOptions();
            extraParam = null;
            basePath = null;
            state.AliasName = null;
            state.LeftOperand = null;
            offsetParam = null;
            state.RightOperand = null;
            sourceParam = null;
            state.ResultOperand = null;
            state.MinOperand = null;
            state.MaxOperand = null;
            beginHandler = null;
            state.LeftType = null;
            endHandler = null;
            state.RightType = null;
            errorHandler = null;
            isStarted = false;
            // sourceRecord must be set before any PathTokenizer is created, because each tokenizer
            // is bound to it.
            sourceRecord = a;
            resultText = Defaults.BuildQueryText(a);
            batchSize = sourceRecord.kind;
            basePath = sourceRecord.navigator.BaseDirectory;
            state.AliasName = sourceRecord.navigator.FilePath as string;
            pendingRecords = new JavaVector();
            // outputParam gets a default here, so an output slot is always published unless a
            // setting replaces it.
            outputParam = new PathTokenizer(nsoftware.IPWorks.ECertMgr.DecodeText(7, 8, 675279704), sourceRecord);
            JavaEnumeration settings = (JavaEnumeration)a.values.Elements();
            // Settings with a missing value are skipped, as if absent. Any key that is not
            // recognised stops construction with a QueryException, so a misspelt setting fails
            // early instead of being ignored.
            while (settings.HasMoreElements()) {
                ConnectionSetting setting = (ConnectionSetting)settings.NextElement();
                string key = (string)setting.GetName();
                string value = (string)setting.GetDescription();
                if (ConfigParser.IsMissingValue(value)) {
                    continue;
                }
                if (ConfigParser.ToLowerInvariant(key) == DaemonDataSourceFactory.ResolveName('w', 5, 1485123745, typeof(Community.CsharpSqlite.Sqlite3.VTable))) {
                    primaryField = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, MelmeTro.Formatters.toitalic.DecodeText(991533867, '=', 1)) || Converter.GetEqualsIgnoreCase(key, MelmeTro.Formatters.toitalic.DecodeText(991528091, 'g', 6))) {
                    inputParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(1, 851949026, 'ì')) || Converter.GetEqualsIgnoreCase(key, StringResolver.DecodeString(13L, null, 994180072, 7))) {
                    listParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringAlternate(1, 333534625, '¹'))) {
                    outputParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, MelmeTro.Formatters.toitalic.DecodeText(991532669, '\u0090', 2)) || Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(3, 851949050, '¿'))) {
                    linkField = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(ChannelSetup), 6, 1094187640))) {
                    formatParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, StringResolver.DecodeString(6L, null, 994155915, 2)) || Converter.GetEqualsIgnoreCase(key, MelmeTro.Formatters.toitalic.DecodeText(991532660, 'þ', 2))) {
                    // The handler is looked up when the operation is built, not when it runs. An
                    // unknown, escaped or optional handler is rejected straight away.
                    ConnectionState2 handler = (ConnectionState2)ConfigParser.FindHandler(value);
                    if (handler == null || handler.IsEscaped || handler.IsOptional) {
                        throw new QueryException(this.GetResultText(), MelmeTro.core.MIMEPart.DecodeText(null, 1, 'J', 278985827) + this.GetResultText() + ResponseParser.DecodeStringFromTable(0, 851948942, 'é') + nextPageToken, sourceRecord);
                    }
                    nextPageToken = handler.Target;
                } else if (Converter.GetEqualsIgnoreCase(key, MelmeTro.core.ConnectionOption.DecodeString(10, 1116038925, 4))) {
                    pageParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, StringResolver.DecodeString(11L, null, 994166570, 0))) {
                    state.TableName = value;
                } else if (Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(5, 851953140, 'k'))) {
                    categoryParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, ReturnValueCommand.DecodeTableEntry(1079493985, 19, 2, 1L))) {
                    guidParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, MelmeTro.core.MIMEPart.DecodeText(null, 5, '%', 278985945))) {
                    linkParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ValueResultSet), 8, 1094167512))) {
                    descriptionParam = new PathTokenizer(value, sourceRecord);
                } else if (key == StringResolver.DecodeString(10L, null, 994166700, 5)) {
                    extraParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultListBase), 3, 1094188105))) {
                    titleParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(3, 851948809, '"'))) {
                    titleFilter = new PathTokenizer(value, sourceRecord);
                    // A value that is still an unresolved expression passes this check and is
                    // validated at run time in ParseFeedItem instead.
                    if (!(titleFilter.IsComplete() || Converter.GetEqualsIgnoreCase(value, MelmeTro.core.MIMEPart.DecodeText(null, 1, '"', 278957386)) || !Converter.GetEqualsIgnoreCase(value, StringResolver.DecodeString(5L, null, 994164150, 2)))) {
                        throw new QueryException(MelmeTro.Formatters.toitalic.DecodeText(991532530, '\u008F', 8), MelmeTro.core.MIMEPart.DecodeText(null, 8, '\u0098', 278985987), sourceRecord);
                    }
                } else if (Converter.GetEqualsIgnoreCase(key, MelmeTro.core.MIMEPart.DecodeText(null, 0, 'M', 278986073))) {
                    pageSizeParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, nsoftware.IPWorks.ECertMgr.DecodeText(4, 4, 675264285))) {
                    // This key sets input and list to the same value. It throws only if either was
                    // already set by an earlier setting. If an individual key comes after it, that
                    // key silently overwrites one of the pair, so the outcome depends on setting
                    // order.
                    if (inputParam != null || listParam != null) {
                        throw new QueryException(this.GetResultText(), MelmeTro.core.ConnectionOption.DecodeString(2, 1116038183, 7), sourceRecord);
                    }
                    inputParam = new PathTokenizer(value, sourceRecord);
                    listParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, StringResolver.DecodeString(14L, null, 994166688, 7))) {
                    state.LeftOperand = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, StringResolver.DecodeString(14L, null, 994166750, 5))) {
                    offsetParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.charindex), 1, 1094188154))) {
                    state.RightOperand = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.fm), 6, 1094188145))) {
                    sourceParam = new PathTokenizer(value, sourceRecord);
                } else if (Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(6, 851948825, '\u007F'))) {
                    state.ResultOperand = new PathTokenizer(value, sourceRecord);
                    if (!(state.ResultOperand.IsComplete() || Converter.GetEqualsIgnoreCase(value, MelmeTro.core.MIMEPart.DecodeText(null, 6, '\u009A', 278957389)) || !Converter.GetEqualsIgnoreCase(value, StringResolver.DecodeString(6L, null, 994164147, 7)))) {
                        throw new QueryException(ResponseParser.DecodeStringAlternate(6, 333534373, '¾'), MelmeTro.core.MIMEPart.DecodeText(null, 8, '-', 278985987), sourceRecord);
                    }
                } else if (Converter.GetEqualsIgnoreCase(key, ResponseParser.DecodeStringFromTable(6, 851948841, '('))) {
                    state.MinOperand = new PathTokenizer(value, sourceRecord);
                    // The value is lower-cased before the comparison, so the four accepted words
                    // match in any case. ParseFeedItem lower-cases the same way when the value is
                    // resolved later.
                    value = ConfigParser.ToLowerInvariant(value);
                    if (!(state.MinOperand.IsComplete() || value == MelmeTro.core.ConnectionOption.DecodeString(12, 1116023851, 7) || value == TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.DecimalCompareBase), 2, 1094166905) || value == MelmeTro.core.MIMEPart.DecodeText(null, 0, '&', 278966472) || value == StringResolver.DecodeString(13L, null, 994164531, 6))) {
                        throw new QueryException(DaemonDataSourceFactory.ResolveName('P', 2, 1485124158, typeof(MySQL.Core.MySqlProtocol)), TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ICompilationResult), 3, 1094188488), sourceRecord);
                    }
                } else if (Converter.GetEqualsIgnoreCase(key, TDS.Core.TDS_Token.DecodeCachedString(typeof(AddressResolver), 6, 1094188467))) {
                    state.MaxOperand = new PathTokenizer(value, sourceRecord);
                } else {
                    throw new QueryException(this.GetResultText(), DaemonDataSourceFactory.ResolveName('\u001C', 6, 1485124222, typeof(MelmeTro.Formatters.islower)) + key + TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnConverterBase), 6, 1094158632), sourceRecord);
                }
            }
            // resultPath is always null at this point, so this check in effect makes the primary
            // field mandatory. ParseFeedItem reads primaryField without a null check.
            if (resultPath == null && primaryField == null) {
                throw new QueryException(this.GetResultText(), MelmeTro.core.MIMEPart.DecodeText(null, 3, 'Ç', 278986181), sourceRecord);
            }
            // A link needs an input list to refer to.
            if (linkParam != null && inputParam == null) {
                throw new QueryException(nsoftware.IPWorks.ECertMgr.DecodeText(12, 3, 675269907), StringResolver.DecodeString(5L, null, 994170957, 5), sourceRecord);
            }
            // Category, description and the title filter go together. Either all three are set or
            // none is; a partial set is rejected.
            if (!(categoryParam == null && descriptionParam == null && titleFilter == null || categoryParam != null && descriptionParam != null && titleFilter != null)) {
                throw new QueryException(MelmeTro.Formatters.toitalic.DecodeText(991532540, '}', 6), ResponseParser.DecodeStringAlternate(7, 333535142, 'B'), sourceRecord);
            }
            // The same all-or-none rule applies to the comments, source and start-index settings.
            if (!(state.RightOperand == null && sourceParam == null && state.ResultOperand == null || state.RightOperand != null && sourceParam != null && state.ResultOperand != null)) {
                throw new QueryException(ResponseParser.DecodeStringAlternate(3, 333534368, 'K'), MelmeTro.core.MIMEPart.DecodeText(null, 4, 'µ', 278986300), sourceRecord);
            }
        }

        /// <summary>
        /// Collects incoming operations into recordList for the cache that WriteFooter publishes.
        /// It does nothing when no cache is active: that is, when there is no next-page token and
        /// either paging is off or output is buffered. It also does nothing once hasMorePages has
        /// frozen the list.
        /// </summary>
        protected internal void BuildRecordList(FeedContext a) {
            if (nextPageToken == null && (!isFirstPage || isBuffered)) {
                return;
            }
            if (hasMorePages) {
                return;
            }
            ConfigNode row;
            // The first call puts a header row built from the current pool entry at index 0.
            // Operation rows follow it.
            if (recordList.Size() == 0) {
                row = new ConfigNode(this.GetResultText() + TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.EHttpRequest.BodyBuffer), 2, 1094188373));
                row.CopyChildrenFrom(a.PopPoolEntry(), false);
                recordList.Add(0, row);
            }
            // A failure while copying or adding a row is dropped on purpose. Caching is best
            // effort and must not abort the feed.
            try {
                row = new ConfigNode(this.GetResultText() + MelmeTro.core.ConnectionOption.DecodeString(4, 1116038409, 6));
                row.CopyChildrenFrom(a.PopOperation(), false);
                MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(recordList, row, 305, 256);
            }
            catch (Exception) {
            }
        }

        public void SetStrictMode(bool a) {
            this.strictMode = a;
        }

        /// <summary>
        /// Writes only when a formatter was chosen and a stream is open. Otherwise the feed is
        /// processed without producing output.
        /// </summary>
        protected internal void WriteFeedStart(FeedContext a) {
            if (feedFormatter == null || outputStream == null) {
                return;
            }
            ConfigNode declarationRow = a.PopPoolEntry();
            // The declaration value is attached only for the duration of the FeedStart call. The
            // finally block clears it again, even when the write fails.
            declarationRow.AppendValue(ReturnValueCommand.DecodeTableEntry(1079499682, 31, 7, 8L), logWriter.TryGetValue(MelmeTro.Formatters.toitalic.DecodeText(991537922, '\u0014', 7), true));
            try {
                try {
                    string produced = feedFormatter.FeedStart(new VectorMirorelItem(a.PopPoolEntry()), null);
                    // Formatter output that is empty or missing is not written, so no zero-length
                    // writes reach the stream.
                    if (!ConfigParser.IsMissingValue(produced)) {
                        outputStream.Write(ByteConverter.EncodeUtf8Bytes(produced));
                    }
                }
                catch (System.IO.IOException e) {
                    // IO failures are rethrown as MIRORELException. That way RunPipeline's error
                    // handlers see them like any other feed error.
                    throw new MelmeTro.MIRORELException(this.GetResultText(), MelmeTro.core.ConnectionOption.DecodeString(14, 1116038450, 3) + ProtocolException.FormatException(e));
                }
            }
            finally {
                declarationRow.AppendValues(ReturnValueCommand.DecodeTableEntry(1079499686, 10, 3, 1L), (JavaVector)null);
            }
        }

        protected internal void WriteFeedEnd() {
            if (feedFormatter == null || outputStream == null) {
                return;
            }
            try {
                string produced = feedFormatter.FeedEnd();
                if (!ConfigParser.IsMissingValue(produced)) {
                    outputStream.Write(ByteConverter.EncodeUtf8Bytes(produced));
                }
            }
            catch (System.IO.IOException) {
                throw new MelmeTro.MIRORELException(this.GetResultText(), MelmeTro.core.MIMEPart.DecodeText(null, 0, '\t', 278986332));
            }
        }

        /// <summary>
        /// NotifyStart and NotifyEnd are always paired. NotifyError fires only for
        /// MIRORELException. Plain throw keeps the original stack for the caller.
        /// </summary>
        public void SetSession(FeedContext a) {
            a.SetLevel(batchSize);
            a.NotifyStart(this);
            try {
                try {
                    RunPipeline(this, a);
                }
                catch (MelmeTro.MIRORELException e) {
                    a.NotifyError(this, e);
                    throw;
                }
            }
            finally {
                a.NotifyEnd(this);
            }
        }

        /// <summary>
        /// The step order matters. Setup must push context state before the feed start is written.
        /// The feed end is written even when processing fails. Cleanup in the outer finally pops
        /// exactly what setup pushed.
        /// </summary>
        public static void RunPipeline(FeedParser a, FeedContext b) {
            bool processingError = false;
            try {
                a.ParseFeedItem(b);
                a.WriteFeedStart(b);
                try {
                    try {
                        // With a link field set, records are read from a cached page file rather
                        // than pulled from the connection.
                        if (a.linkField != null) {
                            a.WriteColumns(b);
                        }
                        else {
                            if (a.isFirstPage) {
                                a.OnFlush(b);
                            }
                            // Buffered output skips the acknowledgement.
                            if (!a.isBuffered) {
                                a.resultPath.SetAck(b, false);
                            }
                        }
                    }
                    catch (RetryException) {
                    }
                    catch (MelmeTro.MIRORELException e) {
                        MelmeTro.MIRORELException[] raised = new MelmeTro.MIRORELException[1];
                        // HandleError reports whether some handler dealt with the error. If none
                        // did, processingError is set and the completion handlers are skipped. An
                        // exception raised by a handler replaces the original one.
                        processingError = !a.HandleError(e, b, raised);
                        if (processingError) {
                            if (raised[0] != null) {
                                throw raised[0];
                            }
                            throw;
                        }
                    }
                    catch (Exception e) {
                        string detail = a.logWriter.TryGetValue(MelmeTro.Formatters.toitalic.DecodeText(991537920, 's', 5), true);
                        if (detail == null) {
                            detail = ResponseParser.DecodeStringAlternate(4, 333513046, '\u009F');
                        }
                        else {
                            detail = detail + ReturnValueCommand.DecodeTableEntry(1079453761, 3, 6, 5L);
                        }
                        throw new QueryException(a.GetResultText(), DaemonDataSourceFactory.ResolveName('¤', 4, 1485124258, typeof(MelmeTro.core.SQLBrokerUserInfo)) + detail + StringResolver.DecodeString(3L, null, 994171065, 3) + ProtocolException.FormatException(e), a.sourceRecord);
                    }
                }
                finally {
                    a.WriteFeedEnd();
                    try {
                        try {
                            // OnAfterWrite runs when at least one event arrived in this run;
                            // otherwise OnWriteComplete runs. Neither runs after an unhandled
                            // error.
                            if (!processingError) {
                                if (a.isStarted) {
                                    a.OnAfterWrite(b);
                                }
                                else {
                                    a.OnWriteComplete(b);
                                }
                            }
                        }
                        catch (MelmeTro.MIRORELException e) {
                            MelmeTro.MIRORELException[] raised = new MelmeTro.MIRORELException[1];
                            processingError = !a.HandleError(e, b, raised);
                            if (processingError) {
                                if (raised[0] != null) {
                                    throw raised[0];
                                }
                                throw;
                            }
                        }
                    }
                    finally {
                        // This is the same "cache active" condition that BuildRecordList uses. The
                        // footer publishes the cache only when the run ended without an unhandled
                        // error.
                        if (!processingError && !(a.nextPageToken == null && (!a.isFirstPage || a.isBuffered))) {
                            a.WriteFooter(b);
                        }
                        // With a charset set, the log value is stored under the cache key and
                        // hasMorePages is raised before OnEvent is called. That sends itemNode
                        // through ProcessRecords and freezes recordList against further additions.
                        if (a.charset != null) {
                            a.logWriter.SetValue(a.charset, a.cacheKey);
                            a.hasMorePages = true;
                            a.OnEvent(b, a.itemNode);
                        }
                    }
                }
            }
            finally {
                // Each pop is guarded by the flag that ParseFeedItem set after the matching push.
                // A run that failed midway unwinds only what was actually pushed.
                if (a.hasStarted) {
                    b.TryPopSettings();
                }
                if (a.hasEnded) {
                    b.TryPopEntry();
                }
                if (a.hasFlushed) {
                    b.TryPopOperation();
                }
                if (a.targetPath != null) {
                    b.GetRegistry().Remove(a.targetPath);
                }
                if (a.sourceUrl != null) {
                    b.GetRegistry().Remove(a.sourceUrl);
                }
                if (a.hasFinished) {
                    b.TryPopPoolEntry();
                }
                // Restores the result token that ParseFeedItem saved and then replaced with the
                // guid.
                b.ResultState.Token = a.state.SchemaName;
                if (a.state.ColumnInfo.Author != null) {
                    b.Unregister(a.state.ColumnInfo);
                }
                // During the run the list and output keys point at the container nodes. Here they
                // are re-pointed at the targets themselves, so later operations find the lists
                // this feed filled.
                if (a.listParam != null && a.listTarget != null) {
                    string key = ConfigParser.NormalizeKey(a.listParam.ReadSegment(b));
                    b.GetRegistry().Put(key, a.listTarget);
                }
                if (a.outputParam != null && a.outputTarget != null) {
                    string key = ConfigParser.NormalizeKey(a.outputParam.ReadSegment(b));
                    b.GetRegistry().Put(key, a.outputTarget);
                }
            }
        }

        /// <summary>
        /// A bound begin handler takes precedence over the formatter. At most one of them runs.
        /// </summary>
        protected internal void OnBeforeWrite(FeedContext a) {
            if (beginHandler != null) {
                beginHandler.Invoke(a);
            }
            else if (formatter != null) {
                formatter.SetSession(a);
            }
        }

        protected internal void OnAfterWrite(FeedContext a) {
            if (state.LeftType != null) {
                state.LeftType.Invoke(a);
            }
            else if (itemHandler != null) {
                itemHandler.SetSession(a);
            }
        }

        protected internal void OnWriteComplete(FeedContext a) {
            if (endHandler != null) {
                endHandler.Invoke(a);
            }
            else if (nodeHandler != null) {
                nodeHandler.SetSession(a);
            }
        }

        /// <summary>
        /// Without a RightType handler, every child of the source record that has a target is run
        /// in order. Strict mode then applies the current operation to all settings.
        /// </summary>
        protected internal void OnRecordAdded(FeedContext a) {
            if (state.RightType != null) {
                state.RightType.Invoke(a);
            }
            else if (sourceRecord != null) {
                JavaVector children = (JavaVector)sourceRecord.GetCacheList();
                for (int i = 0; i < children.Size(); i++) {
                    IResultTarget target = (IResultTarget)((TreeNode)children.Get(i)).tag;
                    if (target != null) {
                        target.SetSession(a);
                    }
                }
            }
            if (strictMode) {
                a.ApplyToAllSettings(a.PopOperation());
            }
        }

        /// <summary>
        /// pageIndex is counted before the window check, so it is 1-based. With paging on, only
        /// indexes in ((pageSize-1)*pageStep, pageSize*pageStep] are processed. For example,
        /// pageSize 3 and pageStep 10 keep events 21 to 30. isStarted is set even for skipped
        /// events.
        /// </summary>
        public void OnEvent(FeedContext a, ConfigNode b) {
            pageIndex++;
            isStarted = true;
            if (isFirstPage && (pageIndex <= (pageSize - 1) * pageStep || pageIndex > pageSize * pageStep)) {
                return;
            }
            if (b == null) {
                return;
            }
            // Until the cache is frozen, a charset means events are only cached here. They are
            // written later, in a single pass, from RunPipeline.
            if (charset != null && !hasMorePages) {
                this.BuildRecordList(a);
            }
            else {
                this.ProcessRecords(a, b);
            }
        }

        protected internal void ProcessRecords(FeedContext a, ConfigNode b) {
            // The page index is logged only when that flag is set.
            if (SessionHelper.IsKnownCode(10)) {
                logWriter.SetValue(DaemonDataSourceFactory.ResolveName('\u000E', 8, 1485124243, typeof(ProfileSettings)), pageIndex.ToString());
            }
            try {
                try {
                    // The entry and operation pushed here are popped in the finally block below,
                    // whatever the outcome.
                    a.ReturnEntry(b);
                    a.ReturnOperation(b);
                    // isPaging is reset in ParseFeedItem, so OnBeforeWrite runs once per run, for
                    // the first processed record.
                    if (!isPaging) {
                        OnBeforeWrite(a);
                    }
                    isPaging = true;
                    this.OnRecordAdded(a);
                    if (feedFormatter != null && outputStream != null) {
                        WriteItem(b);
                    }
                    this.BuildRecordList(a);
                }
                catch (ConnectionOpenException) {
                }
                catch (MelmeTro.MIRORELException e) {
                    MelmeTro.MIRORELException[] raised = new MelmeTro.MIRORELException[1];
                    if (!this.HandleError(e, a, raised)) {
                        if (raised[0] != null) {
                            throw raised[0];
                        }
                        throw;
                    }
                }
            }
            finally {
                try {
                    if (auxHandler != null) {
                        auxHandler.SetSession(a);
                    }
                }
                finally {
                    // On a read-only result state, the values are cleared from the record after
                    // each pass unless that flag is set.
                    if (a.ResultState != null && a.ResultState.ReadOnly && !SessionHelper.IsKnownCode(40)) {
                        b.ClearValues(ResponseParser.DecodeStringFromTable(2, 851956682, 'Ô'));
                    }
                    a.TryPopEntry();
                    a.TryPopOperation();
                }
            }
        }

        /// <summary>
        /// The item is formatted from a deep copy, so the formatter cannot change the record that
        /// handlers keep using.
        /// </summary>
        protected internal void WriteItem(ConfigNode a) {
            if (feedFormatter == null || outputStream == null) {
                return;
            }
            try {
                string produced = feedFormatter.FormatItem(new VectorMirorelItem(ConfigNode.DeepCopy(a, false)));
                if (!ConfigParser.IsMissingValue(produced)) {
                    outputStream.Write(ByteConverter.EncodeUtf8Bytes(produced));
                }
            }
            catch (System.IO.IOException e) {
                throw new MelmeTro.MIRORELException(this.GetResultText(), MelmeTro.core.ConnectionOption.DecodeString(6, 1116038452, 5) + ProtocolException.FormatException(e));
            }
        }

        /// <summary>
        /// A bound error callback replaces the runner list completely. Otherwise runners are tried
        /// in binding order until one reports success. If a handler throws, that exception is
        /// stored in c[0] and false is returned, so the caller throws it instead of the original.
        /// </summary>
        private bool HandleError(MelmeTro.MIRORELException a, FeedContext b, MelmeTro.MIRORELException[] c) {
            if (errorHandler != null) {
                try {
                    return errorHandler.Invoke(a, b);
                }
                catch (MelmeTro.MIRORELException e) {
                    c[0] = e;
                    return false;
                }
            }
            bool handled = false;
            try {
                for (int i = 0; i < pendingRecords.Size(); i++) {
                    StatementRunner runner = (StatementRunner)pendingRecords.ElementAt(i);
                    runner.SetException(a);
                    runner.SetSession(b);
                    handled = runner.HasSucceeded();
                    if (handled) {
                        break;
                    }
                }
            }
            catch (MelmeTro.MIRORELException e) {
                c[0] = e;
                return false;
            }
            return handled;
        }

        /// <summary>
        /// Resets per-run state, resolves every configured parameter against the context, and
        /// pushes settings, entry, operation and pool entry. Each push sets the flag that
        /// RunPipeline checks during cleanup.
        /// </summary>
        protected internal void ParseFeedItem(FeedContext a) {
            isPaging = false;
            isStarted = false;
            pageIndex = 0;
            hasFlushed = false;
            hasEnded = false;
            hasFinished = false;
            hasStarted = false;
            string segment = primaryField.ReadSegment(a);
            try {
                logWriter.AppendValue(MelmeTro.Formatters.toitalic.DecodeText(991537926, '\u0003', 3), segment);
                // If the primary connection cannot be resolved, the error is rethrown as a
                // QueryException that names the segment.
                resultPath = ConfigParser.ResolveConnection(a, basePath, segment);
            }
            catch (MelmeTro.MIRORELException e) {
                throw new QueryException(this.GetResultText(), StringResolver.DecodeString(9L, null, 994171099, 7) + segment + TDS.Core.TDS_Token.DecodeCachedString(typeof(SessionConnectorBase), 6, 1094158632) + e.GetMessage(), sourceRecord);
            }
            // A charset without a next-page token falls back to a default token, which keeps
            // caching active for that case.
            if (charset != null && nextPageToken == null) {
                nextPageToken = nsoftware.IPWorks.ECertMgr.DecodeText(11, 5, 675280389);
            }
            state.ColumnInfo.Author = primaryField.ReadSegment(a);
            // Saves the current result token so it can be restored in cleanup. It is then set to
            // the guid, which is null when no guid parameter exists.
            state.SchemaName = a.ResultState.Token;
            if (categoryParam != null) {
                state.ColumnInfo.Category = categoryParam.ReadSegment(a);
            }
            if (descriptionParam != null) {
                state.ColumnInfo.Description = descriptionParam.ReadSegment(a);
            }
            if (guidParam != null) {
                state.ColumnInfo.Guid = guidParam.ReadSegment(a);
            }
            a.ResultState.Token = state.ColumnInfo.Guid;
            if (linkParam != null) {
                state.ColumnInfo.Link = linkParam.ReadSegment(a);
            }
            // The title filter accepts only two words and maps them to priority 0 or 1. Anything
            // else fails at run time.
            if (titleFilter != null) {
                string filter = titleFilter.ReadSegment(a);
                if (Converter.GetEqualsIgnoreCase(filter, MelmeTro.core.MIMEPart.DecodeText(null, 0, 'Ø', 278957387))) {
                    state.ColumnInfo.Priority = 0;
                }
                else if (Converter.GetEqualsIgnoreCase(filter, StringResolver.DecodeString(0L, null, 994164150, 2))) {
                    state.ColumnInfo.Priority = 1;
                }
                else {
                    throw new QueryException(MelmeTro.Formatters.toitalic.DecodeText(991532543, 'r', 5), MelmeTro.core.MIMEPart.DecodeText(null, 7, '\u00A0', 278985996), sourceRecord);
                }
            }
            if (titleParam != null) {
                state.ColumnInfo.Title = titleParam.ReadSegment(a);
            }
            if (state.LeftOperand != null) {
                state.ColumnInfo.Language = state.LeftOperand.ReadSegment(a);
            }
            if (offsetParam != null) {
                state.ColumnInfo.Offset = ConfigParser.SafeIndexOf(offsetParam.ReadSegment(a));
            }
            if (state.RightOperand != null) {
                state.ColumnInfo.Comments = state.RightOperand.ReadSegment(a);
            }
            if (sourceParam != null) {
                state.ColumnInfo.Source = sourceParam.ReadSegment(a);
            }
            if (state.ResultOperand != null) {
                string start = state.ResultOperand.ReadSegment(a);
                if (Converter.GetEqualsIgnoreCase(start, MelmeTro.core.MIMEPart.DecodeText(null, 8, 'Ë', 278957379))) {
                    state.ColumnInfo.StartIndex = 0;
                }
                else if (Converter.GetEqualsIgnoreCase(start, StringResolver.DecodeString(15L, null, 994164156, 8))) {
                    state.ColumnInfo.StartIndex = 1;
                }
                else {
                    throw new QueryException(ResponseParser.DecodeStringAlternate(1, 333534370, '©'), MelmeTro.core.MIMEPart.DecodeText(null, 1, 'ª', 278985994), sourceRecord);
                }
            }
            // The end value maps four lower-cased words to 0 to 3.
            if (state.MinOperand != null) {
                string end = ConfigParser.ToLowerInvariant(state.MinOperand.ReadSegment(a));
                if (end == MelmeTro.core.ConnectionOption.DecodeString(9, 1116023853, 1)) {
                    state.ColumnInfo.EndIndex = 0;
                }
                else if (end == TDS.Core.TDS_Token.DecodeCachedString(typeof(InflateStream), 2, 1094166905)) {
                    state.ColumnInfo.EndIndex = 1;
                }
                else if (end == MelmeTro.core.MIMEPart.DecodeText(null, 0, 'x', 278966472)) {
                    state.ColumnInfo.EndIndex = 2;
                }
                else if (end == StringResolver.DecodeString(8L, null, 994164528, 5)) {
                    state.ColumnInfo.EndIndex = 3;
                }
                else {
                    throw new QueryException(DaemonDataSourceFactory.ResolveName('©', 6, 1485124154, typeof(QueuedTraceListener)), TDS.Core.TDS_Token.DecodeCachedString(typeof(SyslogSession), 0, 1094188491), sourceRecord);
                }
            }
            // The context's retry count is the default limit. An explicit max setting overrides
            // it.
            if (a.ResultState != null) {
                state.ColumnInfo.LimitCount = a.ResultState.RetryCount;
            }
            if (state.MaxOperand != null) {
                state.ColumnInfo.LimitCount = ConfigParser.ParseOptionFlags(state.MaxOperand.ReadSegment(a));
            }
            // ColumnInfo is registered with the context here. Cleanup unregisters it only when
            // Author is set, and Author was set above.
            a.Register(state.ColumnInfo);
            bool pagingSet = false;
            if (pageParam != null) {
                string pageText = pageParam.ReadSegment(a);
                // A page number of 0 or less still turns paging on, but with pageStep left at -1.
                // A positive number uses a step of 10 unless a positive page size is configured.
                if (ConfigParser.CanExecute(pageText)) {
                    pageSize = ConfigParser.SafeIndexOf(pageText);
                    if (pageSize <= 0) {
                        isFirstPage = true;
                    }
                    else {
                        pageStep = 10;
                        if (pageSizeParam != null) {
                            int size = ConfigParser.SafeIndexOf(pageSizeParam.ReadSegment(a));
                            if (size > 0) {
                                pageStep = size;
                            }
                        }
                        isFirstPage = true;
                        pagingSet = true;
                    }
                }
            }
            // A page size alone also turns paging on. If the page text cannot be used, page 1 is
            // assumed, and a size of 0 or less falls back to 10.
            if (!pagingSet && pageSizeParam != null) {
                string pageText = pageParam != null ? pageParam.ReadSegment(a) : ResponseParser.DecodeStringFromTable(7, 851953110, 'Ò');
                if (ConfigParser.CanExecute(pageText)) {
                    pageSize = ConfigParser.SafeIndexOf(pageText);
                }
                else {
                    pageSize = 1;
                }
                int size = ConfigParser.SafeIndexOf(pageSizeParam.ReadSegment(a));
                if (size <= 0) {
                    pageStep = 10;
                }
                else {
                    pageStep = size;
                }
                isFirstPage = true;
            }
            if (formatParam != null) {
                feedFormatter = a.CreateFeedFormatter(formatParam.ReadSegment(a));
            }
            a.ReturnSettings((IEventSink)this);
            hasStarted = true;
            outputStream = a.GetCurrentStream();
            // These names are expanded per run. RunPipeline removes them from the registry at the
            // end.
            targetPath = a.ExpandTemplate(feedKey);
            itemNode = a.GetOrAddEntry(targetPath);
            if (state.TableName != null) {
                JavaVector names = (JavaVector)ConfigParser.SplitList(state.TableName, nsoftware.IPWorks.ECertMgr.DecodeText(2, 0, 675265674));
                if (names.Size() > 0) {
                    itemNode.SetValues(names);
                }
            }
            // itemNode is reused across runs, so its old children are cleared before the log
            // writer is attached again.
            itemNode.ClearChildren();
            itemNode.AddChild(logWriter);
            sourceUrl = a.ExpandTemplate(catalogUrl);
            outputNode = a.GetOrAddEntry(sourceUrl);
            if (inputParam != null) {
                JavaVector sources = (JavaVector)ConfigParser.SplitList(inputParam.ReadSegment(a), null);
                mergedInput = new ConfigNode(this.GetResultText() + MelmeTro.core.ConnectionOption.DecodeString(4, 1116038540, 3));
                // Sources are merged from last to first, so values from later sources are appended
                // ahead of those from earlier ones. A name that does not resolve stops the run.
                for (int k = sources.Size() - 1; k >= 0; k--) {
                    ConfigNode source = a.TryGetEntry((string)sources.ElementAt(k)) as ConfigNode;
                    if (source == null) {
                        throw new QueryException(this.GetResultText(), ReturnValueCommand.DecodeTableEntry(1079499560, 12, 5, 10L) + inputParam.ReadSegment(a) + ReturnValueCommand.DecodeTableEntry(1079499735, 25, 6, 2L), sourceRecord);
                    }
                    JavaVector keys = (JavaVector)source.BuildValueList(ResponseParser.DecodeStringFromTable(3, 851956683, 'ù'), true);
                    for (int n = 0; n < keys.Size(); n++) {
                        string key = (string)keys.ElementAt(n);
                        mergedInput.AppendValues(key, (JavaVector)source.FindNodes(key, true));
                    }
                }
            }
            if (listParam != null) {
                string key = ConfigParser.NormalizeKey(listParam.ReadSegment(a));
                listTarget = a.GetOrAddEntry(key);
                itemNode.AddChild(listTarget);
                // The key points at the container for the duration of the run. RunPipeline swaps
                // it to the target afterwards.
                a.GetRegistry().Put(key, itemNode);
            }
            if (outputParam != null) {
                string key = ConfigParser.NormalizeKey(outputParam.ReadSegment(a));
                outputTarget = a.GetOrAddEntry(key);
                outputNode.AddChild(outputTarget);
                a.GetRegistry().Put(key, outputNode);
            }
            if (nextPageToken != null || isFirstPage) {
                recordList = new JavaVector();
                // cacheKey is built from the token, a separator, the primary field, and then the
                // serialized parameters when there are any. The joiner depends on whether a '?' is
                // already present. The whole key is then converted and prefixed.
                cacheKey = nextPageToken + ResponseParser.DecodeStringAlternate(4, 333515556, 'ê') + primaryField.ReadSegment(a);
                string parameters = ConfigParser.SerializeParams(a.PopEntry());
                if (!(parameters == ResponseParser.DecodeStringAlternate(5, 333513047, ':'))) {
                    int separator = cacheKey.IndexOf('?');
                    cacheKey = cacheKey + (separator == -1 ? ReturnValueCommand.DecodeTableEntry(1079453050, 12, 1, 1L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream2), 6, 1094166769)) + parameters;
                }
                cacheKey = TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedResultSet), 3, 1094187110) + ConfigParser.ConvertToText(cacheKey);
            }
            if (mergedInput != null) {
                a.ReturnEntry(mergedInput);
                hasEnded = true;
            }
            if (itemNode != null) {
                a.ReturnOperation(itemNode);
                hasFlushed = true;
            }
            if (outputNode != null) {
                a.ReturnToPool(outputNode);
                hasFinished = true;
            }
            // The entry added here is a child of itemNode, so it can be seen from the item node
            // during processing.
            itemNode.AddChild(a.PopEntry());
        }

        protected internal void OnFlush(FeedContext a) {
        }

        /// <summary>
        /// Reads cached items from the file named by the link field into itemNode, one at a time.
        /// Index 0 is skipped, so only items from 1 up are applied.
        /// </summary>
        protected internal void WriteColumns(FeedContext a) {
            CachedPage page = new CachedPage(ConfigParser.ReadFile(state.AliasName), primaryField.ReadSegment(a));
            page.CurrentState = CachedPage.StateNone;
            page.Revision = CachedPage.StatePending;
            page.FilePath = ConfigParser.ResolveFilePath(a, linkField.ReadSegment(a));
            page.IsSaved = true;
            page.Load(a);
            for (int i = 1; i < page.GetCount(); i++) {
                itemNode.CopyChildrenFrom(page.GetItemAt(i), false);
                a.ApplySettings(itemNode);
                itemNode.ClearValues(ResponseParser.DecodeStringFromTable(6, 851956686, '\u0091'));
            }
        }

        /// <summary>
        /// Takes bound children out of the source record so they are not also run as ordinary
        /// children. Runners accumulate in order, and the other handler kinds replace one another.
        /// Only a single StatementValidator is allowed.
        /// </summary>
        public void BindChannel(TreeNode a) {
            if (a.tag is StatementRunner) {
                sourceRecord.RemoveNode(a);
                pendingRecords.AddElement(a.tag);
            }
            else if (a.tag is PartNode) {
                sourceRecord.RemoveNode(a);
                nodeHandler = (PartNode)a.tag;
            }
            else if (a.tag is QueryValidator) {
                sourceRecord.RemoveNode(a);
                formatter = (QueryValidator)a.tag;
            }
            else if (a.tag is QueryBuilder3) {
                sourceRecord.RemoveNode(a);
                itemHandler = (QueryBuilder3)a.tag;
            }
            else if (a.tag is StatementValidator) {
                // A second validator is rejected before the node is removed, so the tree stays
                // unchanged on error.
                if (auxHandler != null) {
                    throw new QueryException(ConnectionOptions.BuildPath(this.GetResultText(), ReturnValueCommand.DecodeTableEntry(1079494063, 21, 2, 4L)), ConnectionOptions.BuildPath(this.GetResultText(), MelmeTro.core.MIMEPart.DecodeText(null, 8, 'Á', 278986384)) + MelmeTro.core.MIMEPart.DecodeText(null, 7, 'Ë', 278986385) + ConnectionOptions.BuildPath(this.GetResultText(), ReturnValueCommand.DecodeTableEntry(1079494061, 31, 0, 14L)) + ResponseParser.DecodeStringFromTable(7, 851948753, 'Ë'), sourceRecord);
                }
                auxHandler = (StatementValidator)a.tag;
                sourceRecord.RemoveNode(a);
            }
        }

        /// <summary>
        /// Publishes recordList under cacheKey, indexed by the handler's prefix. The handler was
        /// checked in the constructor, but a token set in ParseFeedItem is not checked there.
        /// </summary>
        protected internal void WriteFooter(FeedContext a) {
            if (nextPageToken != null) {
                ConnectionState2 handler = (ConnectionState2)ConfigParser.FindHandler(nextPageToken);
                ConfigNode entry = a.GetOrAddEntry(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferDecoder), 3, 1094188390));
                entry.TrySetValue(handler.Prefix, cacheKey);
                a.Bindings.Put(cacheKey, recordList);
            }
        }

        public string GetResultText() {
            return resultText;
        }

        /// <summary>
        /// Writers of an unsupported kind are told to fail with this operation's result text.
        /// </summary>
        public void SetContext(BufferedWriter a) {
            if (a is QueryFormatter) {
                this.WriteDefinition((QueryFormatter)a);
            }
            else if (a is RadioButtonConfigurator) {
                this.WriteAttributes((RadioButtonConfigurator)a);
            }
            else if (a is SequenceLabelProvider) {
                this.WriteLabel((SequenceLabelProvider)a);
            }
            else {
                a.Fail(this.GetResultText());
            }
        }

        /// <summary>
        /// Emits this operation as script text. The argument list must stay in the order the format
        /// expects.
        /// </summary>
        private void WriteDefinition(QueryFormatter a) {
            if (sourceRecord != null) {
                a.AppendNode(sourceRecord).AppendNewLine();
                a.Append2(StringResolver.DecodeString(7L, null, 994171108, 3)).Append2(a.Enter(DaemonDataSourceFactory.ResolveName('\u0096', 8, 1485124393, typeof(Remote.Common.RemoteExceptions)))).Append2(ReturnValueCommand.DecodeTableEntry(1079500114, 13, 5, 15L)).BeginLine();
                a.Append2(ReturnValueCommand.DecodeTableEntry(1079500100, 29, 6, 13L)).AppendNewLine();
            }
            a.Append2(MelmeTro.core.ConnectionOption.DecodeString(9, 1116038584, 2));
            a.AppendValues(ReturnValueCommand.DecodeTableEntry(1079499773, 15, 7, 12L), new object[] {
                this.GetResultText(),
                primaryField,
                inputParam,
                listParam,
                outputParam,
                linkField,
                formatParam,
                nextPageToken,
                pageParam,
                state.TableName,
                categoryParam,
                guidParam,
                linkParam,
                descriptionParam,
                extraParam,
                titleParam,
                titleFilter,
                pageSizeParam,
                DaemonDataSourceFactory.ResolveName('~', 5, 1485126898, typeof(UpdateDeleteValidator)),
                MelmeTro.core.MIMEPart.DecodeText(null, 5, ')', 278984391),
                state.LeftOperand,
                offsetParam,
                state.RightOperand,
                sourceParam,
                state.ResultOperand,
                state.MinOperand,
                this.strictMode,
                state.MaxOperand
            });
            JavaVector children = (JavaVector)sourceRecord.GetCacheList();
            // The nested block is emitted only when at least one bound handler or child exists;
            // otherwise the compact form closes the definition.
            bool hasChildren = formatter != null || children.Size() > 0 || itemHandler != null || nodeHandler != null || pendingRecords.Size() > 0;
            if (hasChildren) {
                a.RemoveChars(1).Append2(MelmeTro.core.MIMEPart.DecodeText(null, 3, '\0', 278986484)).AppendNewLine().EndBlock();
                if (formatter != null) {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079499754, 22, 1, 7L)).Append2(a.ReadToken()).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537959, '¥', 6)).AppendNewLine().EndBlock();
                    formatter.SetContext(a);
                    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(4, 333518268, '¹')).AppendNewLine();
                    a.Pop();
                }
                else {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079499817, 12, 6, 11L));
                }
                if (children.Size() > 0) {
                    a.Append2(ResponseParser.DecodeStringFromTable(3, 851948777, 'À')).Append2(a.ReadToken()).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537953, 'S', 0)).AppendNewLine().EndBlock();
                    JavaEnumeration items = (JavaEnumeration)children.Elements();
                    while (items.HasMoreElements()) {
                        IResultTarget target = (IResultTarget)((TreeNode)items.NextElement()).tag;
                        if (target != null) {
                            target.SetContext(a);
                        }
                    }
                    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(5, 333518269, 'ç')).AppendNewLine();
                    a.Pop();
                }
                else {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079499819, 0, 4, 11L));
                }
                if (itemHandler != null) {
                    a.Append2(ResponseParser.DecodeStringAlternate(3, 333534749, 'T')).Append2(a.ReadToken()).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537955, 'à', 2)).AppendNewLine().EndBlock();
                    itemHandler.SetContext(a);
                    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(7, 333518271, 'A')).AppendNewLine();
                    a.Pop();
                }
                else {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079499816, 27, 7, 1L));
                }
                if (nodeHandler != null) {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079500052, 3, 0, 0L)).Append2(a.ReadToken()).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537952, '\u0090', 1)).AppendNewLine().EndBlock();
                    nodeHandler.SetContext(a);
                    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(6, 333518270, '\u0099')).AppendNewLine();
                    a.Pop();
                }
                else {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079499823, 18, 0, 3L));
                }
                if (pendingRecords.Size() > 0) {
                    a.Append2(ResponseParser.DecodeStringAlternate(2, 333534943, 'U') + a.Enter(ResponseParser.DecodeStringFromTable(0, 851948888, '\u009F')) + TDS.Core.TDS_Token.DecodeCachedString(typeof(InflateState), 1, 1094188757)).Append2(a.ReadToken()).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537955, '\u0015', 2)).AppendNewLine().EndBlock();
                    for (int i = 0; i < pendingRecords.Size(); i++) {
                        StatementRunner runner = (StatementRunner)pendingRecords.ElementAt(i);
                        runner.SetContext(a);
                    }
                    a.Append2(MelmeTro.Formatters.toitalic.DecodeText(991537712, 'x', 6)).AppendNewLine();
                    a.Append2(MelmeTro.Formatters.toitalic.DecodeText(991537783, '¡', 6)).BeginLine();
                    a.TrimTrailing().Append2(ResponseParser.DecodeStringAlternate(5, 333518269, '¨')).AppendNewLine().AppendNewLine();
                    a.Leave(DaemonDataSourceFactory.ResolveName('®', 2, 1485124387, typeof(EvdeFen.Functions.CEILING)));
                    a.Leave(ResponseParser.DecodeStringFromTable(1, 851948889, 'H'));
                    a.Pop();
                }
                else {
                    a.Append2(ReturnValueCommand.DecodeTableEntry(1079499817, 17, 6, 5L));
                }
                a.TrimTrailing().Append2(DaemonDataSourceFactory.ResolveName('¿', 2, 1485124756, typeof(Community.CsharpSqlite.Sqlite3.Schema)));
            }
            else {
                a.RemoveChars(1).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537333, 'µ', 3));
            }
            a.Append2(ResponseParser.DecodeStringAlternate(1, 333517663, 'W')).Append2(a.Current()).Append2(MelmeTro.core.ConnectionOption.DecodeString(2, 1116023039, 5)).BeginLine();
        }

        private void WriteAttributes(RadioButtonConfigurator a) {
            // An unresolved primary field is written as its expression. A resolved one is written
            // as a literal.
            if (!primaryField.IsComplete()) {
                a.Append2(a.Current()).Append2(MelmeTro.core.MIMEPart.DecodeText(null, 4, 'h', 278986598)).Append2(primaryField.ReadSegment(null)).Append2(StringConverter2.Normalize<string>(MelmeTro.core.MIMEPart.DecodeText(null, 1, '}', 278986617) + this.strictMode, 'ǥ', 'ǿ')).Append2(MelmeTro.core.ConnectionOption.DecodeString(6, 1116023038, 4)).BeginLine();
            }
            else {
                a.Append2(a.Current()).Append2(MelmeTro.Formatters.toitalic.DecodeText(991537384, '\u0091', 6)).Append2(a.Current()).Append2(ResponseParser.DecodeStringAlternate(0, 333535232, '«')).Append2(ObjectHelper.ToText<object>(primaryField, 194, 'õ')).Append2((TDS.Core.TDS_Token.DecodeCachedString(typeof(DatabaseSession), 2, 1094188595) + this.strictMode).ToLower()).Append2(MelmeTro.core.ConnectionOption.DecodeString(7, 1116023036, 6)).BeginLine();
            }
        }

        private void WriteLabel(SequenceLabelProvider a) {
            if (!primaryField.IsComplete()) {
                a.Append2(a.Current()).Append2(ReturnValueCommand.DecodeTableEntry(1079500344, 13, 6, 15L)).Append2(primaryField.ReadSegment(null)).Append2(StringConverter2.Normalize<string>(MelmeTro.core.MIMEPart.DecodeText(null, 7, 'Û', 278986623) + this.strictMode, '̩', '̳')).Append2(MelmeTro.core.ConnectionOption.DecodeString(14, 1116023034, 0)).BeginLine();
            }
            else {
                a.Append2(a.Current()).Append2(MelmeTro.core.ConnectionOption.DecodeString(11, 1116037773, 1)).Append2(a.Current()).Append2(MelmeTro.core.MIMEPart.DecodeText(null, 3, 'A', 278986609)).Append2(ObjectHelper.ToText<object>(primaryField, 123, 'L')).Append2((TDS.Core.TDS_Token.DecodeCachedString(typeof(RsaSession), 2, 1094188595) + this.strictMode).ToLower()).Append2(MelmeTro.core.ConnectionOption.DecodeString(10, 1116023034, 0)).BeginLine();
            }
        }
    }
}
