/*
 * Turns values taken from a ConfigNode tree into text, using a named formatter or a shared
 * default, and wraps any failure in a QueryException that carries the writer's source node and
 * label. Each writer holds a LookupState (source, label and an optional JavaVector of
 * PathTokenizer items) and an optional formatter name. Before every public call, ResolveArguments
 * reads each item against the given FeedContext into the shared arguments array. Format2 picks its
 * path by mode, while FormatSingle formats one string and ResolveValue invokes a method through
 * the context. The error builders read the items again so the failure message lists them.
 */
using System;
using MelmeTro;
using MelmeTro.core.j2cs;

namespace DataAccess
{
    internal sealed class FeedItemWriter
    {
        /// <summary>
        /// Fallbacks used by Format2 when formatterName is null; they are created once in the
        /// static constructor, so every unnamed writer shares the same instances.
        /// </summary>
        private static MIRORELFormatter DefaultFormatter;
        private static MIRORELFeedFormatter DefaultFeedFormatter;
        private static MIRORELItemFormatter DefaultItemFormatter;

        /// <summary>
        /// Rebuilt by ResolveArguments on each call; when there are no items it is left untouched,
        /// so it keeps an earlier value or stays null.
        /// </summary>
        private string[] arguments;
        /// <summary>
        /// Null for writers built by the first constructor. Format2 then falls back to the Default*
        /// formatters, but FormatSingle passes the null straight to CreateFormatter.
        /// </summary>
        private string formatterName;
        private WeekEndRange.LookupState state;

        /// <summary>
        /// Builds a writer with no items and no formatter name, so ResolveArguments returns at once
        /// and arguments stays null.
        /// </summary>
        public FeedItemWriter(TreeNode source, string label)
        {
            state = new WeekEndRange.LookupState();
            state.Source = source;
            state.Label = label;
        }

        public FeedItemWriter(string name, JavaVector items, string label, TreeNode source)
        {
            state = new WeekEndRange.LookupState();
            // A null or empty name is rejected here, before source, items and label are stored in
            // the new state.
            if (name == null || name.Length == 0)
            {
                throw new QueryException(
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Mem.union_ip), 0, 1094185339),
                    DaemonDataSourceFactory.ResolveName('0', 7, 1485125270, typeof(MelmeTro.Formatters.degrees)),
                    source);
            }
            state.Source = source;
            formatterName = name;
            state.Items = items;
            state.Label = label;
        }

        /// <summary>
        /// Keeps item order, so arguments[i] is the segment read from item i; an element that is
        /// not a PathTokenizer throws, and every caller catches that and wraps it.
        /// </summary>
        private void ResolveArguments(FeedContext context)
        {
            if (state.Items == null)
                return;

            // A fresh array sized to the current item count, so values from a previous call are
            // replaced rather than merged.
            arguments = new string[state.Items.Size()];
            for (int i = 0; i < state.Items.Size(); i++)
            {
                arguments[i] = ((PathTokenizer)state.Items.ElementAt(i)).ReadSegment(context);
            }
        }

        /// <summary>
        /// mode selects the work: 2 formats what a handler spec found at path, 3 formats node as
        /// one item, and 4 formats a bound list of entries as a feed.
        /// </summary>
        public string Format2(FeedContext context, ConfigNode node, bool select, string path, int mode)
        {
            string result;
            try
            {
                // Starting text, returned unchanged when mode is not 2, 3 or 4.
                result = ResponseParser.DecodeStringAlternate(7, 333513045, 'e');
                ResolveArguments(context);

                if (mode == 2)
                {
                    // A handler that is missing or not a ConnectionState2 is treated the same way
                    // and raises the error below.
                    ConnectionState2 spec = ConfigParser.FindHandler(path) as ConnectionState2;
                    if (spec == null)
                    {
                        throw new QueryException(
                            TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDSWriterExt), 7, 1094185340),
                            ResponseParser.DecodeStringAlternate(6, 333536571, 'Ó') + path,
                            state.Source);
                    }

                    // Optional specs format one whole node through the item formatter instead of a
                    // list of string values.
                    if (spec.IsOptional)
                    {
                        MIRORELItemFormatter itemFormatter = formatterName != null ? context.CreateItemFormatter(formatterName) : DefaultItemFormatter;
                        // node itself is used only when select is set, Suffix is null or equals a
                        // fixed text, and Prefix equals another fixed text; in every other case
                        // node.SelectNode(path, select) picks the target.
                        bool useNode = select
                            && (spec.Suffix == null || spec.Suffix == ResponseParser.DecodeStringFromTable(5, 851956685, 'V'))
                            && spec.Prefix == ResponseParser.DecodeStringFromTable(6, 851956686, 'x');
                        ConfigNode target = useNode ? node : node.SelectNode(path, select);
                        result = itemFormatter.FormatItem(new VectorMirorelItem(target), arguments);
                    }
                    else
                    {
                        MIRORELFormatter formatter = formatterName != null ? context.CreateFormatter(formatterName) : DefaultFormatter;
                        // The lookup key is Suffix, a separator and then Prefix; with no Suffix
                        // the key is Prefix alone.
                        string key = spec.Suffix != null
                            ? spec.Suffix + ResponseParser.DecodeStringFromTable(8, 851956702, 'M') + spec.Prefix
                            : spec.Prefix;
                        JavaVector values = node.FindNodes(key, select);
                        string[] formatArgs;

                        if (spec.IsEscaped)
                        {
                            // Escaped specs yield exactly one argument, and Index counts from 1:
                            // with Index 3 and five values, element 2 is taken. Index -1 passes
                            // this size check for any non-null list.
                            if (values != null && values.Size() >= spec.Index)
                            {
                                formatArgs = new string[1];
                                if (spec.Index != -1)
                                {
                                    formatArgs[0] = (string)values.ElementAt(spec.Index - 1);
                                }
                                else if (spec.Source == null)
                                {
                                    // With Index -1 and no spec.Source, the argument is the count
                                    // itself; four found values give "4".
                                    formatArgs[0] = values.Size().ToString();
                                }
                                else
                                {
                                    throw new QueryException(
                                        TDS.Core.TDS_Token.DecodeCachedString(typeof(BTreeCore), 6, 1094185341),
                                        StringResolver.DecodeString(5L, null, 994171647, 2) + spec.Source,
                                        state.Source);
                                }
                            }
                            else
                            {
                                // Missing or too few values give a single null argument, so the
                                // formatter always receives at least one slot.
                                formatArgs = new string[] { null };
                            }
                        }
                        else if (values != null)
                        {
                            // Non-escaped specs pass every found value, in order, as strings; a
                            // value of another type fails the cast and goes to the catch below.
                            formatArgs = new string[values.Size()];
                            for (int i = 0; i < values.Size(); i++)
                            {
                                formatArgs[i] = (string)values.ElementAt(i);
                            }
                        }
                        else
                        {
                            formatArgs = new string[] { null };
                        }

                        result = formatter.Format(formatArgs, arguments);
                    }
                }
                else if (mode == 3)
                {
                    // Mode 3 ignores path and select and formats the given node directly.
                    MIRORELItemFormatter itemFormatter = formatterName != null ? context.CreateItemFormatter(formatterName) : DefaultItemFormatter;
                    result = itemFormatter.FormatItem(new VectorMirorelItem(node), arguments);
                }
                else if (mode == 4)
                {
                    MIRORELFeedFormatter feedFormatter = formatterName != null ? context.CreateFeedFormatter(formatterName) : DefaultFeedFormatter;
                    // The string stored at path in node is used as a key into context.Bindings,
                    // which must hold a JavaVector of ConfigNode entries; a null or empty list is
                    // an error.
                    JavaVector entries = (JavaVector)context.Bindings.Get(node.GetString(path));
                    if (entries == null || entries.Size() == 0)
                    {
                        throw new QueryException(
                            TDS.Core.TDS_Token.DecodeCachedString(typeof(FileChecker), 6, 1094185341),
                            ResponseParser.DecodeStringAlternate(1, 333536740, 'ö') + path,
                            state.Source);
                    }

                    // The first entry goes through FeedStart with the arguments, later entries
                    // through FormatItem without them, and FeedEnd closes the feed. Three entries
                    // give FeedStart(e0) + FormatItem(e1) + FormatItem(e2) + FeedEnd().
                    result = feedFormatter.FeedStart(new VectorMirorelItem((ConfigNode)entries.ElementAt(0)), arguments);
                    for (int i = 1; i < entries.Size(); i++)
                    {
                        result = result + feedFormatter.FormatItem(new VectorMirorelItem((ConfigNode)entries.ElementAt(i)));
                    }
                    result = result + feedFormatter.FeedEnd();
                }
            }
            catch (Exception ex)
            {
                // Every exception, including the QueryExceptions thrown above, is wrapped again so
                // the message carries path, the formatter name or a fixed note, the item texts,
                // mode, label and the cause.
                bool noFormatter = false;
                string message = DaemonDataSourceFactory.ResolveName('G', 3, 1485125355, typeof(ReverseTunnelClient)) + path;
                // noFormatter suppresses the closing text added after the details when no
                // formatter name was given.
                if (formatterName == null)
                {
                    message = message + TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlMergeUpdateSpec), 6, 1094185328);
                    noFormatter = true;
                }
                else
                {
                    message = message + StringResolver.DecodeString(8L, null, 994164341, 2) + formatterName;
                }

                string details = ResponseParser.DecodeStringAlternate(8, 333513050, '¬');
                if (state.Items != null)
                {
                    details = details + ReturnValueCommand.DecodeTableEntry(1079457829, 13, 8, 8L);
                    for (int i = 0; i < state.Items.Size(); i++)
                    {
                        if (i == 0)
                            details = details + StringResolver.DecodeString(11L, null, 994163248, 6);
                        else
                            details = details + TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.DefaultESysLogEvents), 3, 1094185322);

                        try
                        {
                            // Each item is read again for the message; an item that fails is shown
                            // by its ToString between fixed markers, so one bad item does not hide
                            // the rest.
                            details = details + ((PathTokenizer)state.Items.ElementAt(i)).ReadSegment(context);
                        }
                        catch (Exception)
                        {
                            details = details + ResponseParser.DecodeStringAlternate(0, 333536642, 'P')
                                + state.Items.ElementAt(i).ToString()
                                + TDS.Core.TDS_Token.DecodeCachedString(typeof(CertEventSink), 4, 1094185319);
                        }

                        details = details + StringResolver.DecodeString(4L, null, 994163262, 8);
                    }
                    // mode is passed in here, so the details also reflect which branch was
                    // running.
                    details = details + MelmeTro.core.ConnectionOption.DecodeString(mode, 1116023039, 5);
                }

                message = message + details;
                if (!noFormatter)
                {
                    message = message + TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ScalarSubQuery), 7, 1094185329);
                }

                // The outer text joins a fixed lead, the message, the trimmed label and the
                // formatted cause, and the exception keeps state.Source as its location.
                throw new QueryException(
                    TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ExecModelOptions), 0, 1094185339),
                    string.Concat(new string[]
                    {
                        MelmeTro.core.MIMEPart.DecodeString(null, 4, '\u001B', 278979216),
                        message,
                        ResponseParser.DecodeStringAlternate(3, 333536655, '\u0084'),
                        state.Label.Trim(),
                        ResponseParser.DecodeStringFromTable(5, 851951436, '9'),
                        ProtocolException.FormatException(ex)
                    }),
                    state.Source);
            }
            return result;
        }

        /// <summary>
        /// Unlike Format2, there is no default fallback: formatterName goes to
        /// context.CreateFormatter as it is, and value becomes the only formatted entry.
        /// </summary>
        public string FormatSingle(FeedContext context, string value)
        {
            try
            {
                ResolveArguments(context);
                MIRORELFormatter formatter = context.CreateFormatter(formatterName);
                // Any failure here, including one while reading arguments, is rethrown as the
                // QueryException built by CreateFormatError.
                return formatter.Format(new string[] { value }, arguments);
            }
            catch (Exception ex)
            {
                throw CreateFormatError(context, value, ex);
            }
        }

        /// <summary>
        /// When formatterName is null it is set to a fixed text here, and that value stays on the
        /// writer, so later Format2 calls ask the context for that name instead of using the
        /// defaults.
        /// </summary>
        private QueryException CreateFormatError(FeedContext context, string value, Exception error)
        {
            if (formatterName == null)
            {
                formatterName = StringResolver.DecodeString(8L, null, 994171618, 7);
            }

            string details = ResponseParser.DecodeStringAlternate(6, 333513044, 'à');
            if (state.Items != null)
            {
                for (int i = 0; i < state.Items.Size(); i++)
                {
                    try
                    {
                        // The separator is added before the item is read, so it stays in the text
                        // even when reading fails and the catch appends the item's ToString
                        // instead.
                        details = details + DaemonDataSourceFactory.ResolveName('l', 1, 1485138569, typeof(nsoftware.IPWorksEncrypt.IEPBKDFEvents));
                        details = details + ((PathTokenizer)state.Items.ElementAt(i)).ReadSegment(context);
                    }
                    catch (Exception)
                    {
                        details = details + DaemonDataSourceFactory.ResolveName('\u00A0', 8, 1485113636, typeof(ProtocolHandler))
                            + state.Items.ElementAt(i).ToString();
                    }
                }
            }

            // Unlike the Format2 message, this one also carries the input value followed by the
            // item details.
            return new QueryException(
                TDS.Core.TDS_Token.DecodeCachedString(typeof(NodeFactory.PairConverter), 1, 1094185338),
                string.Concat(new string[]
                {
                    MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u001E', 278979217),
                    formatterName,
                    ResponseParser.DecodeStringAlternate(1, 333536653, 'Ç'),
                    state.Label.Trim(),
                    ResponseParser.DecodeStringFromTable(6, 851951439, 'r'),
                    ProtocolException.FormatException(error),
                    ResponseParser.DecodeStringFromTable(3, 851951446, 'X'),
                    value,
                    DaemonDataSourceFactory.ResolveName('\u0018', 8, 1485113619, typeof(EvdeFen.SQLBroker.PromptCommand)),
                    details
                }),
                state.Source);
        }

        /// <summary>
        /// A null method is replaced by a fixed name; otherwise the name is doubled around a
        /// separator, so a name m becomes m, the separator, then m again.
        /// </summary>
        public string ResolveValue(FeedContext context, string method, string input)
        {
            try
            {
                ResolveArguments(context);
                if (method == null)
                    method = ResponseParser.DecodeStringAlternate(7, 333536293, 'F');
                else
                    method = method + TDS.Core.TDS_Token.DecodeCachedString(typeof(TeeStage), 1, 1094158639) + method;

                // The context receives the rewritten method, the raw input and the resolved
                // arguments; a null result stays null instead of becoming text.
                object value = context.InvokeMethod(method, input, arguments);
                return value != null ? value.ToString() : null;
            }
            catch (Exception ex)
            {
                // method is the rewritten name if the failure happened after that step, so the
                // message shows what was actually invoked.
                throw CreateMethodError(context, method, input, ex);
            }
        }

        /// <summary>
        /// Same layout as the Format2 failure text, but it names method and input instead of path,
        /// and the closing text is always appended.
        /// </summary>
        private QueryException CreateMethodError(FeedContext context, string method, string input, Exception error)
        {
            string message = DaemonDataSourceFactory.ResolveName('x', 2, 1485125354, typeof(CertificateBuilder))
                + method
                + TDS.Core.TDS_Token.DecodeCachedString(typeof(ChannelState), 5, 1094158635)
                + input;

            string details = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0081');
            if (state.Items != null)
            {
                // Item texts are listed only when the writer has items; otherwise the details keep
                // just their fixed opening.
                details = details + ReturnValueCommand.DecodeTableEntry(1079457829, 28, 8, 4L);
                for (int i = 0; i < state.Items.Size(); i++)
                {
                    if (i == 0)
                        details = details + StringResolver.DecodeString(2L, null, 994163255, 1);
                    else
                        details = details + TDS.Core.TDS_Token.DecodeCachedString(typeof(PayloadDecryptor), 0, 1094185321);

                    try
                    {
                        // A failing item is shown by its ToString so the remaining items still
                        // appear.
                        details = details + ((PathTokenizer)state.Items.ElementAt(i)).ReadSegment(context);
                    }
                    catch (Exception)
                    {
                        details = details + ResponseParser.DecodeStringAlternate(8, 333536650, '®')
                            + state.Items.ElementAt(i).ToString()
                            + TDS.Core.TDS_Token.DecodeCachedString(typeof(BatchProcessor), 7, 1094185316);
                    }

                    details = details + StringResolver.DecodeString(10L, null, 994163254, 0);
                }
                details = details + MelmeTro.core.ConnectionOption.DecodeString(1, 1116023026, 8);
            }

            message = message + details;
            message = message + TDS.Core.TDS_Token.DecodeCachedString(typeof(PatternFilter), 6, 1094185328);

            return new QueryException(
                TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryStatement), 8, 1094185331),
                string.Concat(new string[]
                {
                    StringResolver.DecodeString(3L, null, 994171839, 2),
                    message,
                    ResponseParser.DecodeStringAlternate(6, 333536650, 'Ú'),
                    state.Label.Trim(),
                    ResponseParser.DecodeStringFromTable(4, 851951437, '\u0002'),
                    ProtocolException.FormatException(error)
                }),
                state.Source);
        }

        /// <summary>
        /// Runs once before the first use of the class, registering the resource resolver before
        /// the three shared default formatters are created.
        /// </summary>
        static FeedItemWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
            DefaultFormatter = new ValueFormatter();
            DefaultFeedFormatter = new FeedFormatter();
            DefaultItemFormatter = new ItemFormatter();
        }
    }
}
