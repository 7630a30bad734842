/*
 * Builds command text in byte buffers and writes it as ASCII to the feed context's stream. Prepare
 * picks a name and writes a header, and each OnEvent writes one numbered statement from the event
 * node's values. OnEvent also appends a second section for that event to the Ⴐ buffer of state,
 * and that section is held back until WriteClosing. WriteError only buffers error text. If any
 * error text was buffered, WriteClosing writes it in place of the Ⴐ content. Every writing method
 * except WriteError ends with Flush, which writes and then resets output.
 */
namespace DataAccess {
    using MelmeTro.core.j2cs;
    sealed class SqlCommandWriter2 : IOperationListener, IEventSink {
        /// <summary>
        /// Text waiting for the next Flush; a successful Flush replaces it with a fresh buffer, so
        /// nothing is written twice.
        /// </summary>
        private ByteBuffer output;
        /// <summary>
        /// Filled only by WriteError and never cleared here; once it holds any text, every later
        /// WriteClosing writes it instead of the Ⴐ buffer of state.
        /// </summary>
        private ByteBuffer errors;
        /// <summary>
        /// Set by Prepare either from a named query or from the top scope; if neither lookup
        /// succeeds it keeps its previous value, which starts as null.
        /// </summary>
        private QueryBuilder query;
        /// <summary>
        /// Starts at 1 and is post-incremented once per OnEvent, so the first event's table label
        /// uses 1, the second uses 2, and so on.
        /// </summary>
        private int tableCounter;
        /// <summary>
        /// Becomes true in Prepare and is never reset; while true, columns with the special suffix
        /// stop counting as direct in OnEvent.
        /// </summary>
        private bool beg;
        /// <summary>
        /// Its Ⴐ member is assigned a ByteBuffer in the constructor and collects the per-event
        /// sections that WriteClosing emits.
        /// </summary>
        private StringConverter2.nz state;

        public void Prepare(FeedContext a)
        {
            // Once a matching value is seen in the result state this sticks, because no later
            // Prepare call can set it back to false.
            if (ConfigParser.ContainsValue(DaemonDataSourceFactory.ResolveName('Ó', 7, 1485124113, typeof(CommandContext)), a.ResultState))
                beg = true;
            // The config node is taken from the first entry only on the first call; later calls
            // reuse it.
            if (this.state.Ⴃ == null)
                this.state.Ⴃ = (ConfigNode)a.GetFirstEntry();
            // Default name, later replaced by the config key or by the query prefix when either is
            // present.
            string name = ResponseParser.DecodeStringAlternate(1, 333513043, '£');
            // With no scopes the query is looked up by a key from the config node; otherwise the
            // top scope is read with Peek, which leaves the scope stack unchanged.
            if (a.ResultState.Scopes.Count() <= 0)
            {
                string key = this.state.Ⴃ.TryGetValue(DaemonDataSourceFactory.ResolveName('û', 6, 1485127329, typeof(NullFunction)), false);
                // A missing key keeps the default name and leaves query untouched.
                if (key != null)
                {
                    name = key;
                    // The cast throws if the stored entry is some other type; a null entry just
                    // sets query to null.
                    query = (QueryBuilder)a.ResultState.Queries.Get(name);
                }
            }
            else
            {
                // The cast throws if the top scope is not a PageNode.
                PageNode page = (PageNode)a.ResultState.Scopes.Peek();
                if (page != null)
                    query = page.GetPage();
            }
            // The prefix overrides both earlier choices, but only when it is not a missing value.
            if (query != null && !ConfigParser.IsMissingValue(query.Prefix))
                name = query.Prefix;
            // The name goes out escaped through FormatIdentifier here, but it is appended raw
            // between the fragments on the line after next.
            output.Append(FormatIdentifier(name));
            output.Append(StringResolver.DecodeString(0L, null, 994169093, 1));
            output.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(RoutingFileService), 2, 1094186106)).Append(name).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 8, 675269568));
            output.Append(ReturnValueCommand.DecodeTableEntry(1079498354, 19, 2, 3L));
            // The header is written at once, before any event arrives.
            Flush(a);
        }

        public void OnEvent(FeedContext a, ConfigNode b)
        {
            // The counter's value before increment goes into the label; on the third event the
            // label is built with 3 and the counter becomes 4.
            string table = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675264284), (object)tableCounter++, 'ʆ', 724) as string;
            // Columns found in the node are joined with escaping; when none are found (null or
            // empty), Join returns the fallback text, which is built from the table label.
            string columns = Join(b.FindNodes(ResponseParser.DecodeStringAlternate(4, 333518776, 'S'), true), QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '8', 278980535), table, 547, 565), true);
            output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 4, 675267751));
            // The target section is optional and is skipped when the joined text counts as
            // missing.
            string target = JoinQuoted(b.FindNodes(StringResolver.DecodeString(7L, null, 994169155, 7), true));
            if (!ConfigParser.IsMissingValue(target))
                output.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(NativeApi.DisposeHandleDelegate), 6, 1094186986)).Append(target).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 3, 675267798)).Append(columns).Append(MelmeTro.core.ConnectionOption.DecodeString(2, 1116043759, 5));
            // This section is written on every event, whether or not a target or condition exists.
            output.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 2, 675267779)).Append(table).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'G', 278965847)).Append(columns).Append(MelmeTro.core.ConnectionOption.DecodeString(15, 1116043746, 8));
            // The condition is optional in the same way as the target.
            string condition = JoinQuoted(b.FindNodes(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '·', 278980595), true));
            if (!ConfigParser.IsMissingValue(condition))
                output.Append(MelmeTro.core.ConnectionOption.DecodeString(13, 1116042838, 5)).Append(condition).Append(ReturnValueCommand.DecodeTableEntry(1079497916, 30, 8, 13L));
            output.Append(MelmeTro.core.ConnectionOption.DecodeString(4, 1116042872, 8));
            // This event's statement is written now, while the state section built below waits for
            // WriteClosing.
            Flush(a);

            // Each event opens its own section in the Ⴐ buffer, labelled with the same table text
            // as the statement above.
            this.state.Ⴐ.Append(MelmeTro.core.ConnectionOption.DecodeString(7, 1116042854, 5)).Append(table).Append(ReturnValueCommand.DecodeTableEntry(1079449748, 9, 4, 0L));
            this.state.Ⴐ.Append(ReturnValueCommand.DecodeTableEntry(1079498434, 20, 3, 15L));
            this.state.Ⴐ.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(RightJoinNormalizer), 5, 1094186109)).Append(columns).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 6, 675269582));
            this.state.Ⴐ.Append(StringResolver.DecodeString(4L, null, 994169208, 2));

            JavaVector values = b.BuildValueList(null, false);
            if (values.Size() > 0)
                EvdeFen.Sql.SqlMemoryQueryStatement.Ⴐ<System.Collections.ArrayList>(values, 285, 315);
            // Entries for non-direct columns are collected here and appended after all direct
            // ones, so values a (direct), b (non-direct), c (direct) come out in the order a, c,
            // b.
            ByteBuffer pending = new ByteBuffer();
            for (int i = 0; i < values.Size(); i++)
            {
                string name = (string)values.ElementAt(i);
                // Names with no handler are skipped and produce no entry at all.
                ConnectionState2 column = (ConnectionState2)ConfigParser.FindHandler(name);
                if (column == null)
                    continue;
                // A column is direct when it has no suffix, or when it has the one matching suffix
                // and beg is still false; after beg turns true, only suffix-less columns stay
                // direct.
                bool direct = column.Suffix == null || (SmpSessionTable.KeysEqual<string, string>(column.Suffix, TDS.Core.TDS_Token.DecodeCachedString(typeof(HandleRecord), 2, 1094182887), '1', '_') && !beg);
                ByteBuffer buffer;
                if (direct)
                {
                    buffer = this.state.Ⴐ;
                }
                else
                {
                    buffer = pending;
                    // Non-direct columns whose target equals either of these two texts are dropped
                    // rather than deferred.
                    if (SmpSessionTable.KeysEqual<string, string>(column.Target, ResponseParser.DecodeStringAlternate(2, 333518782, '¬'), 'Ʀ', 'ǈ')
                        || SmpSessionTable.KeysEqual<string, string>(column.Target, MelmeTro.Formatters.toitalic.Ⴃ(991548576, 'ª', 1), '»', 'Õ'))
                        continue;
                }
                // Each entry starts with the column target, followed by its value in one of two
                // forms.
                buffer.Append(ResponseParser.DecodeStringFromTable(7, 851944091, '\0')).Append(column.Target).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(FormulaWindowFunction), 2, 1094186835));
                // The value is escaped unless the target equals one particular text.
                string value = JoinList(b.FindNodes(name, true), !SmpSessionTable.KeysEqual<string, string>(column.Target, MelmeTro.Formatters.toitalic.Ⴃ(991548583, '\r', 6), 'Ą', 'Ū'));
                // The lowercased value is checked against two texts. If it matches neither, it is
                // written once with a terminator; if it matches either, it goes through the other
                // branch, which writes the value twice.
                if (!StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(value, 'À', 'Ú'), ResponseParser.DecodeStringFromTable(7, 851953132, '¶'), 'Ϊ', 'ϊ')
                    && !StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(value, '͚', '̀'), DaemonDataSourceFactory.ResolveName('<', 0, 1485143125, typeof(MelmeTro.core.DaemonDSManager)), 'ɒ', 'Ȳ'))
                    buffer.Append(value).Append(DaemonDataSourceFactory.ResolveName('\u008B', 4, 1485138572, typeof(CursorStateHolder)));
                else
                    buffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 4, 'ä', 278980546)).Append(value).Append(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 1, 675267796)).Append(value).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IIdeaEvents), 2, 1094186826));
            }
            // The deferred entries are appended after the loop, and the closing fragment follows
            // them.
            this.state.Ⴐ.Append(pending);
            this.state.Ⴐ.Append(ResponseParser.DecodeStringFromTable(5, 851944118, 'Z'));
        }

        public void WriteClosing(FeedContext a)
        {
            output.Append(StringResolver.DecodeString(1L, null, 994169272, 6));
            // Any buffered error text replaces the whole Ⴐ content; the two never appear together.
            if (errors.Length > 0)
            {
                output.Append(errors);
            }
            else
            {
                output.Append(MelmeTro.core.ConnectionOption.DecodeString(1, 1116044116, 1));
                output.Append(this.state.Ⴐ);
                // The closing text comes from GetEmptyString.
                output.Append(GetEmptyString());
            }
            // Nothing reaches the stream until this Flush.
            Flush(a);
        }

        public void WriteError(FeedContext a, MelmeTro.MIRORELException b)
        {
            // No Flush happens here, so error text only appears when WriteClosing later runs.
            errors.Append(DaemonDataSourceFactory.ResolveName('m', 1, 1485114777, typeof(execmodel.ScalarListSubQuery)));
            errors.Append(DaemonDataSourceFactory.ResolveName('¾', 0, 1485114860, typeof(execmodel.IDataAccessExt)));
            // The error code is escaped before it is embedded.
            errors.Append(DaemonDataSourceFactory.ResolveName('>', 6, 1485114845, typeof(MelmeTro.Formatters.abs))).Append(ConfigParser.EscapeText(b.GetCode())).Append(ReturnValueCommand.DecodeTableEntry(1079497905, 4, 5, 2L));
            errors.Append(StringResolver.DecodeString(15L, null, 994169249, 5));
            string message = b.GetMessage();
            // A null message is replaced by a default, so EscapeText always receives a string from
            // this path.
            if (message == null)
                message = ResponseParser.DecodeStringAlternate(5, 333513047, 'ê');
            errors.Append(DaemonDataSourceFactory.ResolveName('_', 8, 1485114835, typeof(DaemonSession.NullListener))).Append(ConfigParser.EscapeText(message)).Append(ReturnValueCommand.DecodeTableEntry(1079497910, 30, 2, 1L));
            errors.Append(MelmeTro.core.ConnectionOption.DecodeString(15, 1116044116, 1));
        }

        /// <summary>
        /// Static and uses its own buffer, so it never touches an instance's output; only the
        /// argument is escaped.
        /// </summary>
        public static string FormatIdentifier(string a)
        {
            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ႭႳႣႤ), 7, 1094186858));
            buffer.Append(DaemonDataSourceFactory.ResolveName('a', 1, 1485114832, typeof(ControlMarginFunction))).Append(ConfigParser.EscapeText(a)).Append(MelmeTro.core.ConnectionOption.DecodeString(4, 1116039306, 4));
            buffer.Append(StringResolver.DecodeString(2L, null, 994169291, 1));
            buffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(14, 5, 675268356));
            buffer.Append(StringResolver.DecodeString(6L, null, 994169553, 3));
            return ObjectHelper.ToText<object>(buffer, 431, 'Ƙ') as string;
        }

        public static string GetEmptyString()
        {
            return MelmeTro.core.ConnectionOption.DecodeString(7, 1116042937, 8);
        }

        /// <summary>
        /// Static text builder. When f holds items, each item gets an entry. When f is empty or
        /// null, the text depends on a and c.
        /// </summary>
        public static string BuildCommandText(string a, string b, string c, string d, string e, JavaVector f)
        {
            // Null c, d and e get defaults, so the branches below never see a null in these three.
            if (c == null)
                c = ResponseParser.DecodeStringAlternate(2, 333513040, 'Ð');
            if (d == null)
                d = ResponseParser.DecodeStringAlternate(5, 333513047, '¾');
            if (e == null)
                e = ResponseParser.DecodeStringAlternate(4, 333513046, '.');
            var obj = new ByteBuffer();
            obj.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(CounterFilter), 6, 1094186791));
            // Here a is escaped, but it is appended raw elsewhere in this method, and b is never
            // escaped.
            obj.Append(DaemonDataSourceFactory.ResolveName(';', 4, 1485114488, typeof(QueuedTraceListener))).Append(b).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 3, 'X', 278965846)).Append(ConfigParser.EscapeText(a)).Append(MelmeTro.core.ConnectionOption.DecodeString(13, 1116042963, 4));
            if (f != null && f.Size() > 0)
            {
                obj.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675268519)).Append(a).Append(MelmeTro.core.ConnectionOption.DecodeString(5, 1116042970, 2)).Append(b).Append(ReturnValueCommand.DecodeTableEntry(1079449745, 30, 1, 2L));
                for (int index = 0; index < f.Size(); index++)
                {
                    obj.Append(MelmeTro.Formatters.toitalic.Ⴃ(991535439, '/', 2)).Append(f.Get(index)).Append(StringResolver.DecodeString(4L, null, 994163262, 8));
                    // Only an item equal to d gets the extra marker fragment.
                    if (CbcCipher.ObjectsEqual<object, object>(d, f.Get(index), 542, 564))
                        obj.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '\u0002', 278980630));
                    obj.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(OperationRegistry), 0, 1094168027)).Append(ConfigParser.EscapeText((string)f.Get(index))).Append(DaemonDataSourceFactory.ResolveName('\u0084', 1, 1485114556, typeof(nsoftware.IPWorksSSH.DefaultEPSClientEvents)));
                }
                obj.Append(ReturnValueCommand.DecodeTableEntry(1079498651, 10, 7, 7L));
            }
            else
            {
                // If the lowercased a contains a particular text, c is overridden regardless of
                // what the caller passed.
                if (IndexEncoder.IndexOfSequence<string, string>(StringConverter2.ToLowerOrFullPath<string>(a, 'ǩ', 'ǳ'), TDS.Core.TDS_Token.DecodeCachedString(typeof(ScriptGenerator), 2, 1094167506), 38, 57) >= 0)
                    c = TDS.Core.TDS_Token.DecodeCachedString(typeof(ByteArrayState), 5, 1094167509);
                // The lowercased c is matched against two texts to choose between the two layouts
                // below.
                if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(c, '\u009C', '\u0086'), TDS.Core.TDS_Token.DecodeCachedString(typeof(ParseException), 1, 1094125818), '\u0019', 'w')
                    || SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(c, 'É', 'Ó'), StringResolver.DecodeString(2L, null, 994169740, 5), 'Ȥ', 'Ɋ'))
                {
                    obj.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 3, 675268155)).Append(a);
                    obj.Append(MelmeTro.core.ConnectionOption.DecodeString(11, 1116042960, 8)).Append(b).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 2, 'r', 278965847));
                    obj.Append(d);
                    obj.Append(ResponseParser.DecodeStringAlternate(7, 333538591, '\u001C'));
                }
                else
                {
                    obj.Append(ReturnValueCommand.DecodeTableEntry(1079498637, 24, 0, 8L)).Append(c);
                    obj.Append(MelmeTro.Formatters.toitalic.Ⴃ(991535323, '\u0083', 1)).Append(a);
                    obj.Append(MelmeTro.core.ConnectionOption.DecodeString(12, 1116042972, 4)).Append(b);
                    obj.Append(ResponseParser.DecodeStringAlternate(2, 333523490, 'F')).Append(d).Append(MelmeTro.Formatters.toitalic.Ⴃ(991533051, 'Ü', 6));
                }
            }
            // e is escaped and appended last in every branch.
            obj.Append(DaemonDataSourceFactory.ResolveName('\u0007', 3, 1485114840, typeof(EvdeFen.Sql.SqlValueExpression))).Append(ConfigParser.EscapeText(e)).Append(ReturnValueCommand.DecodeTableEntry(1079497904, 14, 4, 2L));
            obj.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IWebdavEvents), 3, 1094125812));
            return obj.ToString();
        }

        private void Flush(FeedContext a)
        {
            try
            {
                // The buffer is converted to text and encoded as ASCII before writing.
                byte[] data = ByteConverter.EncodeAsciiBytes(ObjectHelper.ToText<object>(output, 489, 'Ǟ'));
                // With no stream, the data is dropped but output is still reset below.
                if (a.InputStream != null)
                {
                    a.InputStream.Write(data);
                    a.InputStream.Flush();
                }
                // The reset happens only after writing succeeded; a failure skips it.
                output = new ByteBuffer();
            }
            catch (System.Exception ex)
            {
                // Any write failure is rethrown as an MIRORELException carrying the formatted inner
                // exception; output is then left unreset.
                throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(StatementCloseHandler), 6, 1094125799), QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u0006', 4, 1485114550, typeof(prirolor.RealDbMetadataUtils)), ProtocolException.FormatException(ex), 569, 559));
            }
        }

        private static string JoinQuoted(JavaVector a)
        {
            // Items are always escaped here.
            return Join(a, ResponseParser.DecodeStringAlternate(5, 333513047, '\''), true);
        }

        private static string JoinList(JavaVector a, bool b)
        {
            // The caller decides whether items are escaped.
            return Join(a, ResponseParser.DecodeStringAlternate(7, 333513045, 'à'), b);
        }

        private static string Join(JavaVector a, string b, bool c)
        {
            // A null or empty vector returns the fallback b unchanged and unescaped.
            string text = b;
            if (a != null)
            {
                // A single item is returned by itself, with no joiner.
                if (a.Size() == 1)
                {
                    text = c ? ConfigParser.EscapeText((string)a.ElementAt(0)) : (string)a.ElementAt(0);
                }
                else
                {
                    for (int index = 0; index < a.Size(); index++)
                    {
                        // With two or more items the text starts empty, so the separator argument
                        // is not part of the result. For items x and y the result is x, then the
                        // joiner, then y.
                        if (index != 0)
                            text = QueryPreparationStatement.ConcatenateValues<string, string>(text, nsoftware.IPWorks.ECertMgr.Ⴍ(2, 3, 675269208), 903, 913);
                        else
                            text = string.Empty;
                        text = QueryPreparationStatement.ConcatenateValues<string, string>(text, c ? ConfigParser.EscapeText((string)a.ElementAt(index)) : (string)a.ElementAt(index), 638, 616);
                    }
                }
            }
            return text;
        }

        public SqlCommandWriter2()
        {
            // state must exist before its Ⴐ buffer is assigned on the next lines.
            this.state = new StringConverter2.nz();
            output = new ByteBuffer();
            this.state.Ⴐ = new ByteBuffer();
            errors = new ByteBuffer();
            this.state.Ⴃ = null;
            query = null;
            tableCounter = 1;
            beg = false;
        }

        static SqlCommandWriter2()
        {
            // Runs once, before the type is first used.
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
