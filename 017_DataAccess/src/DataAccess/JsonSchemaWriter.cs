/*
 * Builds JSON documents from configuration nodes that list columns and writes the finished text to
 * the context's stream. Prepare starts MainBuilder with a header object and an optional location
 * array, then opens OutputBuilder and SummaryBuilder. WriteRecordsJson and WriteDetailedJson each
 * add entries for one node to OutputBuilder and SummaryBuilder. WriteClosing closes the open
 * levels, nests the text of the other two builders into MainBuilder, sends it as ASCII bytes and
 * resets all three builders. The calls must come in that order, because Prepare leaves levels open
 * that only WriteClosing closes, and the three static strings feed reference values into every
 * generated document.
 */
using System;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using MelmeTro.Formatters;

namespace DataAccess
{
    /// <summary>
    /// Derives from FeedJsonWriter, whose MainBuilder, OutputBuilder, SummaryBuilder, Weight,
    /// HasFeed and helpers such as GetStringAt, SplitPair, EncodeString, WriteEmptyObject,
    /// WriteNamedString, GetEmptyValue and WriteStreamBytes hold or use all per-instance state.
    /// This class adds only the three static strings below. One instance serves one cycle of
    /// Prepare, any number of node writes, then WriteClosing, and can start a new cycle afterwards.
    /// </summary>
    internal sealed class JsonSchemaWriter : FeedJsonWriter
    {
        /// <summary>
        /// Assigned once in the static constructor and shared by all instances. It is the first
        /// part of every reference value the writers build, and it is passed to WriteNamedString in
        /// the single-section documents.
        /// </summary>
        private static string SchemaBase;
        /// <summary>
        /// Built from SchemaBase in the static constructor. It is written under the GetEmptyValue()
        /// name near the end of the records document and of each member in the first and third
        /// section passes of WriteDetailedJson.
        /// </summary>
        private static string SchemaReference;
        /// <summary>
        /// Also built from SchemaBase. It takes the place of SchemaReference only in the standalone
        /// documents of the second and fourth section passes.
        /// </summary>
        private static string AlternateReference;

        /// <summary>
        /// Must run first for each document. It opens the outermost MainBuilder level, which only
        /// WriteClosing closes. It writes the header and location parts, records HasFeed and Weight
        /// for later calls, and opens OutputBuilder and SummaryBuilder so that node writes have a
        /// level to add properties into.
        /// </summary>
        public override void Prepare(FeedContext context)
        {
            // HasFeed is set on every call, true or false, from whether context.ResultState
            // contains the string from StringResolver.
            HasFeed = ConfigParser.ContainsValue(StringResolver.DecodeString(11L, null, 994169080, 8), context.ResultState);
            // SetValue is applied to the result of a second GetEntry call. That call uses
            // different ConnectionOption arguments than the null test on this line, and it runs
            // only when the tested entry exists.
            if (context.GetEntry(ConnectionOption.DecodeString(4, 1116040065, 0)) != null)
            {
                context.GetEntry(ConnectionOption.DecodeString(4, 1116040070, 7)).SetValue(ResponseParser.DecodeStringFromTable(8, 851952675, ')'), nsoftware.IPWorks.ECertMgr.Ⴍ(12, 5, 675280870));
            }
            // Weight changes only when the first entry has a non-empty value for this key.
            // Otherwise it keeps whatever it held before, including a value left from an earlier
            // document on the same instance, because WriteClosing does not reset it.
            if (!Utilities.IsNullOrEmpty(context.GetFirstEntry().TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 6, 675280588), true)))
            {
                // The value is parsed with the invariant culture, so a text such as 2.5 is read
                // the same way under every machine locale. ProtocolHandlerBase.ThresholdFour is
                // passed as the extra argument to the parse.
                this.Weight = Utilities.GetValueAsDouble(context.GetFirstEntry().TryGetValue(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 7, 675280589), true), ProtocolHandlerBase.ThresholdFour, Utilities.INVARIANT_CULTURE);
            }

            // token starts from a MIMEPart value. This gives the header a value for its first
            // property even when the feed lookup below finds nothing or throws.
            object token = MIMEPart.Ⴃ(null, 2, '¹', 278980433);
            // Any exception while building FeedContext2 or reading the feed is swallowed and token
            // keeps its starting value. The header is written either way.
            try
            {
                FeedContext2 feed = new FeedContext2(context);
                // The as-cast gives null when GetFeed returns anything other than a
                // MelmeTro.MIRORELItem array. The guard below also rejects an empty array and a
                // first item whose attribute is empty, so items[0] is the only item ever
                // consulted.
                MelmeTro.MIRORELItem[] items = feed.GetFeed(toitalic.Ⴃ(991535562, '\u008F', 3), (MelmeTro.MIRORELItem)null) as MelmeTro.MIRORELItem[];
                if (items != null && items.Length > 0 && !Utilities.IsNullOrEmpty(items[0].GetAttr(MIMEPart.Ⴃ(null, 7, '\u0013', 278974005))))
                {
                    // The previous token is passed as the third argument. The new value is
                    // therefore computed from the first item's attribute, a ReturnValueCommand
                    // string and the starting value, in that argument order.
                    token = ConditionNormalizer2.ConcatOrReplace<string, string, string>(items[0].GetAttr(MIMEPart.Ⴃ(null, 7, 'K', 278974005)), ReturnValueCommand.DecodeTableEntry(1079453765, 7, 2, 6L), token as string, 'ƪ', 448);
                }
            }
            catch (Exception)
            {
            }

            // Opens the outermost MainBuilder level. It stays open across all node writes and is
            // the last of the three levels closed at the end of WriteClosing.
            base.MainBuilder.ObjS().WriteProperty(MIMEPart.Ⴃ(null, 6, '¶', 278980527), toitalic.Ⴃ(991535364, '\u0092', 6));
            // The header is built in its own JsonBuilder with one balanced ObjS/ObjE pair. Only
            // its finished text goes into MainBuilder, and the header builder is not used after
            // this method.
            JsonBuilder header = new JsonBuilder();
            header.ObjS();
            header.WriteProperty(DaemonDataSourceFactory.ResolveName('e', 8, 1485114245, typeof(NotSupportedRpc)), token as string);
            header.WriteProperty(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 1, 675267766), StringResolver.DecodeString(4L, null, 994169119, 6));
            header.ObjE();
            // The header text is stored as a property value with false as the third argument. This
            // is the same form used wherever one builder's text is nested into another in this
            // class.
            base.MainBuilder.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnListStatement), 6, 1094182809), ObjectHelper.ToText<object>(header, 701, 'ʊ'), false);

            // The location block depends on two as-casts. If NullFactory.CreateNullValue() does
            // not give an IProviderContext, or its GetConfig() does not give an IConfigReader, no
            // location is written and the method goes straight to opening OutputBuilder and
            // SummaryBuilder.
            IProviderContext provider = NullFactory.CreateNullValue() as IProviderContext;
            if (provider != null)
            {
                IConfigReader config = provider.GetConfig() as IConfigReader;
                if (config != null)
                {
                    // A location stored on the first entry is used as it is. The value is computed
                    // from the schema only when that lookup is null or empty.
                    string location = context.GetFirstEntry().GetString(ResponseParser.DecodeStringFromTable(7, 851947803, 'Ö'));
                    if (Utilities.IsNullOrEmpty(location))
                    {
                        // The schema comes from the config reader and is trimmed in up to two
                        // steps before it becomes the last part of the location.
                        string schema = config.GetSchema();
                        // The search runs on a lowercased copy of the schema, but the cut below is
                        // applied to the original string, which keeps its letter case.
                        int index = BufferEncoder.FindLastIndex<string, string>(Utilities.ToLowerCaseInvariant(schema), ConnectionOption.DecodeString(15, 1116043748, 7), 969, 1002);
                        // Only a positive index triggers the cut. A result of 0 or less leaves the
                        // schema whole.
                        if (index > 0)
                        {
                            // The schema is cut down to the part before the found position.
                            schema = MelmeTro.core.j2cs.Converter.GetSubstring(schema, 0, index);
                        }
                        // If the schema passes the StringMatcher3 test, it is shortened a second
                        // time. The end of that cut is one less than the position ParseOrLength
                        // returns, so one more character is dropped than a cut at that position
                        // would drop.
                        if (StringMatcher3.Matches<string, string>(schema, ResponseParser.DecodeStringAlternate(0, 333515552, '\u0014'), 'Ǖ', 'ƴ'))
                        {
                            schema = MelmeTro.core.j2cs.Converter.GetSubstring(schema, 0, execmodel.ExistsExecutor.ParseOrLength<string>(schema, '$', '\u0010') - 1);
                        }
                        string prefix;
                        // The prefix is picked by a case-insensitive comparison of a config alias.
                        // Alias values that differ only in letter case therefore choose the same
                        // prefix.
                        if (Utilities.EqualIgnoreCaseInvariant(config.GetAlias(ResponseParser.DecodeStringFromTable(2, 851944238, '¶')), toitalic.Ⴃ(991533902, '*', 3)))
                        {
                            prefix = ResponseParser.DecodeStringFromTable(5, 851944233, '\u0094');
                        }
                        else
                        {
                            prefix = ConnectionOption.DecodeString(6, 1116032135, 2);
                        }
                        // The location is assembled from four parts in this order: the chosen
                        // prefix, a MIMEPart string, a config setting and the trimmed schema.
                        location = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(prefix, MIMEPart.Ⴃ(null, 7, '¾', 278958140), config.GetSetting(StringResolver.DecodeString(10L, null, 994152264, 7)), schema, 'ǝ', 'ǁ');
                    }
                    // Written whenever a config reader exists, whether the location came from the
                    // entry or was computed. The location is the only property of the only object
                    // in a one-element array, and the ArrS/ArrE and ObjS/ObjE pairs balance within
                    // this line.
                    base.MainBuilder.WriteName(ConnectionOption.DecodeString(12, 1116042798, 3)).ArrS().ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ValueComparer2), 8, 1094166563), location).ObjE().ArrE();
                }
            }

            // These two ObjS calls open the levels that WriteClosing later closes, one for
            // OutputBuilder and one for SummaryBuilder. Node writes add properties between them.
            OutputBuilder.ObjS();
            SummaryBuilder.ObjS();
            // WriteEmptyArray goes into SummaryBuilder before any node output, so it is always the
            // first member there.
            this.WriteEmptyArray(SummaryBuilder);
        }

        /// <summary>
        /// Finishes the document started by Prepare and must run after every node write. It takes
        /// the text of OutputBuilder and SummaryBuilder at this point, and anything written to them
        /// afterwards is lost at the Reset calls below.
        /// </summary>
        public override void WriteClosing(FeedContext context)
        {
            // Closes the OutputBuilder level opened in Prepare before the builder's text is
            // nested. The nested value therefore contains every node entry written so far.
            OutputBuilder.ObjE();
            // The complete OutputBuilder text becomes one property of the outermost MainBuilder
            // level, stored in the same form as the header.
            base.MainBuilder.WriteProperty(ReturnValueCommand.DecodeTableEntry(1079498317, 7, 5, 9L), ObjectHelper.ToText<object>(OutputBuilder, 152, '¯'), false);

            // After all node entries, two node-independent members are appended to SummaryBuilder.
            // This first one nests three levels deep and carries the SchemaBase-based value. Its
            // three ObjS calls are matched by the three ObjE calls that follow.
            SummaryBuilder.WriteName(MIMEPart.Ⴃ(null, 6, 'b', 278980416)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(IFormHost), 0, 1094170407), DaemonDataSourceFactory.ResolveName('ü', 3, 1485128812, typeof(nsoftware.IPWorksSSL.EHTMLMailerS))).WriteName(MIMEPart.Ⴃ(null, 0, 'Ì', 278980519)).ObjS().WriteName(DaemonDataSourceFactory.ResolveName('ô', 6, 1485127259, typeof(EvdeFen.Functions.SYSUTCDATETIME))).ObjS();
            // The value combines SchemaBase with a MIMEPart string through ConcatenateValues. This
            // is the only use of SchemaBase in WriteClosing.
            SummaryBuilder.WriteProperty(MIMEPart.Ⴃ(null, 7, '6', 278980483), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, MIMEPart.Ⴃ(null, 2, 'ÿ', 278980509), 611, 629));
            SummaryBuilder.ObjE().ObjE().ObjE();
            // The nesting goes three levels deep, closes one inner object, opens a sibling next to
            // it, then closes all three. This returns SummaryBuilder to the level opened in
            // Prepare.
            SummaryBuilder.WriteName(MIMEPart.Ⴃ(null, 6, 'Z', 278980505)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Module), 4, 1094170403), DaemonDataSourceFactory.ResolveName('M', 1, 1485128814, typeof(DataConnection2))).WriteName(MIMEPart.Ⴃ(null, 7, 'o', 278980512)).ObjS().WriteName(DaemonDataSourceFactory.ResolveName('\u001E', 5, 1485127309, typeof(nsoftware.core.IImapEvents))).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ReverseTunnelClient), 8, 1094170415), toitalic.Ⴃ(991554493, 'E', 6)).ObjE().WriteName(ReturnValueCommand.DecodeTableEntry(1079494473, 12, 5, 6L)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ExtendedDbFactory2), 6, 1094170401), toitalic.Ⴃ(991554490, 'û', 1)).ObjE().ObjE().ObjE();
            // Closes the SummaryBuilder level from Prepare. SummaryBuilder is complete after this
            // call and its text can be placed into MainBuilder.
            SummaryBuilder.ObjE();
            // The WriteName/ObjS here opens a MainBuilder level that stays open across the next
            // lines. That level holds the complete SummaryBuilder text and is closed by the ObjE
            // chain further down.
            base.MainBuilder.WriteName(ResponseParser.DecodeStringFromTable(1, 851944180, 'L')).ObjS().WriteProperty(ResponseParser.DecodeStringAlternate(3, 333537910, 'Ó'), ObjectHelper.ToText<object>(SummaryBuilder, 646, 'ʱ'), false);

            // Opens one more MainBuilder level that holds three node-independent objects, each
            // opened and closed on its own line. The first two take their third property from
            // ResourceStrings constants.
            base.MainBuilder.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(ShellEventRelay), 7, 1094186822)).ObjS();
            base.MainBuilder.WriteName(ResponseParser.DecodeStringFromTable(4, 851944139, '\u0011')).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConstantColumnNormalizer), 3, 1094170404), ResponseParser.DecodeStringFromTable(6, 851944158, 'B')).WriteProperty(toitalic.Ⴃ(991533868, '\u0004', 6), ConnectionOption.DecodeString(6, 1116038008, 7)).WriteProperty(ResponseParser.DecodeStringFromTable(3, 851954561, '\u0091'), ResourceStrings.ConstantText06).ObjE();
            base.MainBuilder.WriteName(ConnectionOption.DecodeString(1, 1116042759, 2)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ReadCommandStage), 7, 1094170400), ResponseParser.DecodeStringFromTable(1, 851944153, '\u0014')).WriteProperty(toitalic.Ⴃ(991533867, 'ù', 1), TDS.Core.TDS_Token.DecodeCachedString(typeof(SqlBaseStatement), 6, 1094175987)).WriteProperty(ResponseParser.DecodeStringFromTable(3, 851954561, 'Ñ'), QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675265714), ResourceStrings.ConstantText05, 808, 830)).ObjE();
            base.MainBuilder.WriteName(MIMEPart.Ⴃ(null, 4, '_', 278957391)).ObjS().WriteProperty(ResponseParser.DecodeStringAlternate(3, 333537888, '\u001D'), MIMEPart.Ⴃ(null, 6, 'y', 278957389)).WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(TokenType2), 8, 1094170415), ConnectionOption.DecodeString(8, 1116032141, 8)).ObjE();
            // The three ObjE calls close, innermost first, the level holding the three objects,
            // the level holding the summary text, and the outermost level opened in Prepare.
            // MainBuilder is balanced when its text is taken.
            base.MainBuilder.ObjE().ObjE().ObjE();
            // The whole document goes to the context's stream in one call, as the bytes
            // ByteConverter.EncodeAsciiBytes produces from MainBuilder's text.
            WriteStreamBytes(context, ByteConverter.EncodeAsciiBytes(ObjectHelper.ToText<object>(base.MainBuilder, 519, 'Ȱ')));

            // Reset is called on all three builders so that the next Prepare on this instance
            // starts them afresh. HasFeed and Weight are not reset here.
            OutputBuilder.Reset();
            SummaryBuilder.Reset();
            base.MainBuilder.Reset();
        }

        /// <summary>
        /// Writes one document for a node into OutputBuilder. When the node has columns of the two
        /// recognised kinds, it also writes the matching definitions into SummaryBuilder.
        /// Per-column values are read through GetStringAt by column index, so the node's per-column
        /// lists must line up with the column list by position. Must be called between Prepare and
        /// WriteClosing, while both builders are open.
        /// </summary>
        protected internal override void WriteRecordsJson(ConfigNode node)
        {
            object columnNodes = node.FindNodes(DaemonDataSourceFactory.ResolveName('¨', 6, 1485124234, typeof(EvdeFen.Sql.SqlMetaQueryStatement)), false);
            // columns is null when FindNodes returns anything other than a JavaVector. In that
            // case the column loop is skipped and the document is written without properties or
            // extras blocks.
            JavaVector columns = columnNodes as JavaVector;
            string name = node.GetString(ConnectionOption.DecodeString(0, 1116038614, 3));
            // schema stands at two open levels once the header members are written. Every later
            // block opens and closes its own levels on top of these two, and the final ObjE calls
            // bring it back to zero.
            JsonBuilder schema = new JsonBuilder();
            schema.ObjS().WriteName(ResponseParser.DecodeStringAlternate(2, 333515689, 'Ì')).ObjS();
            schema.WriteProperty(ConnectionOption.DecodeString(0, 1116034335, 8), node.GetString(toitalic.Ⴃ(991535401, '\0', 1)));
            schema.WriteProperty(ResponseParser.DecodeStringFromTable(0, 851960554, '('), node.GetString(toitalic.Ⴃ(991535402, '#', 2)));
            // The node name is written as the only element of a one-item array.
            schema.WriteName(toitalic.Ⴃ(991535422, '´', 2)).ArrS().WriteValue(name).ArrE();

            // These three builders stay null unless a column of the matching kind exists. Their
            // null state later decides which blocks are written, so a node whose columns are all
            // of other kinds gets a document with neither block.
            JsonBuilder properties = null;
            JsonBuilder requiredList = null;
            JsonBuilder extras = null;
            if (columns != null && columns.Size() > 0)
            {
                for (int index = 0; index < columns.Size(); index++)
                {
                    string column = (string)columns.Get(index);
                    // isRequired defaults to false when the value is missing or does not parse. It
                    // is used only for columns of the first kind, and required flags on other
                    // kinds are ignored.
                    bool isRequired = Utilities.GetValueAsBool(GetStringAt(node, ReturnValueCommand.DecodeTableEntry(1079499903, 7, 7, 14L), index), false);
                    string text = GetStringAt(node, ResponseParser.DecodeStringFromTable(5, 851944080, '\u0098'), index);
                    string kind = GetStringAt(node, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksSSL.EPOPS), 5, 1094188313), index);
                    string extraValue = GetStringAt(node, ResponseParser.DecodeStringFromTable(6, 851944102, '^'), index);
                    // Kinds are compared case-insensitively against two strings. A column whose
                    // kind matches neither is skipped entirely.
                    if (Utilities.EqualIgnoreCaseInvariant(kind, toitalic.Ⴃ(991528088, '³', 5)))
                    {
                        if (properties == null)
                        {
                            properties = new JsonBuilder();
                        }
                        // properties is built without an outer ObjS, as a sequence of name/object
                        // members. It gets its enclosing level only when SummaryBuilder wraps its
                        // raw text in ObjS/ObjE.
                        properties.WriteName(column).ObjS();
                        properties.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ReadAdapter), 5, 1094170402), toitalic.Ⴃ(991554494, '_', 5));
                        properties.WriteProperty(ResponseParser.DecodeStringFromTable(1, 851960555, 'Q'), text);
                        if (isRequired)
                        {
                            if (requiredList == null)
                            {
                                requiredList = new JsonBuilder();
                            }
                            // requiredList has no ArrS/ArrE of its own either. The brackets come
                            // from the SummaryBuilder array it is inserted into, and column names
                            // keep the order in which the columns appear.
                            requiredList.WriteValue(column);
                        }
                        // The extra property is added only for a non-empty value. Columns without
                        // one get an object with just the two members written above.
                        if (!Utilities.IsNullOrEmpty(extraValue))
                        {
                            properties.WriteProperty(StringResolver.DecodeString(8L, null, 994165515, 1), extraValue);
                        }
                        properties.ObjE();
                    }
                    else if (Utilities.EqualIgnoreCaseInvariant(kind, StringResolver.DecodeString(11L, null, 994180071, 8)))
                    {
                        if (extras == null)
                        {
                            extras = new JsonBuilder();
                        }
                        // extras has the same name/object sequence shape as properties. Each entry
                        // carries only a node-independent member and the column text, with no
                        // required flag or extra value.
                        extras.WriteName(column).ObjS();
                        extras.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.VdbeFunc), 8, 1094170415), toitalic.Ⴃ(991554492, 'v', 7));
                        extras.WriteProperty(ResponseParser.DecodeStringFromTable(7, 851960557, 'j'), text).ObjE();
                    }
                }
            }

            // Both names are combined with a suffix and then passed through EncodeString. The same
            // encoded string is joined onto SchemaBase for the reference inside schema and used as
            // the definition's name in SummaryBuilder, so the reference and its definition always
            // match.
            string recordsName = this.EncodeString(QueryPreparationStatement.ConcatenateValues<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079497914, 12, 6, 3L), 732, 714));
            string extrasName = this.EncodeString(QueryPreparationStatement.ConcatenateValues<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079497893, 31, 0, 7L), 81, 71));
            if (properties != null)
            {
                // The properties block opens four levels, writes the reference to the records
                // definition and closes three. That leaves one level open for the optional
                // required member, and the ObjE after it closes that level.
                schema.WriteName(DaemonDataSourceFactory.ResolveName('\u0011', 6, 1485114796, typeof(SqlParserModifier))).ObjS().WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(PrimaryRouter), 0, 1094186871)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(1, 333538237, '\u0003')).ObjS();
                schema.WriteName(toitalic.Ⴃ(991551873, '¦', 1)).ObjS();
                schema.WriteProperty(MIMEPart.Ⴃ(null, 5, '\u009C', 278980481), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, recordsName, 780, 794));
                schema.ObjE().ObjE().ObjE();
                if (requiredList != null)
                {
                    // When any required column exists, a node-independent ReturnValueCommand value
                    // is written here with false. The actual list of required column names goes
                    // only into the SummaryBuilder definition.
                    schema.WriteProperty(StringResolver.DecodeString(4L, null, 994180094, 0), ReturnValueCommand.DecodeTableEntry(1079452921, 16, 0, 10L), false);
                }
                schema.ObjE();
                // The records definition in SummaryBuilder is keyed by recordsName. It supplies
                // the outer brackets that neither builder has: ArrS/ArrE around requiredList and
                // ObjS/ObjE around properties.
                SummaryBuilder.WriteName(recordsName).ObjS();
                SummaryBuilder.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.ICaldavEvents), 8, 1094170415), DaemonDataSourceFactory.ResolveName('¢', 1, 1485128814, typeof(Community.CsharpSqlite.Sqlite3.dxSelectCallback)));
                if (requiredList != null)
                {
                    SummaryBuilder.WriteName(StringResolver.DecodeString(14L, null, 994180094, 0)).ArrS().Raw(ObjectHelper.ToText<object>(requiredList, 444, 'Ƌ')).ArrE();
                }
                SummaryBuilder.WriteName(MIMEPart.Ⴃ(null, 7, '\u0019', 278980512)).ObjS().Raw(ObjectHelper.ToText<object>(properties, 736, '˗')).ObjE();
                SummaryBuilder.ObjE();
            }
            // This block is written for every node, with or without columns. Its two levels stay
            // open until the closing chain that follows the extras block.
            schema.WriteName(MIMEPart.Ⴃ(null, 1, 'É', 278980563)).ObjS().WriteName(DaemonDataSourceFactory.ResolveName('=', 2, 1485127375, typeof(Community.CsharpSqlite.Sqlite3.Bitvec))).ObjS();
            schema.WriteProperty(ResponseParser.DecodeStringFromTable(1, 851960555, '\u0095'), nsoftware.IPWorks.ECertMgr.Ⴍ(3, 6, 675268492));
            // The extras block follows the properties pattern. It writes a reference from
            // SchemaBase and extrasName inside schema and a definition keyed by extrasName in
            // SummaryBuilder.
            if (extras != null)
            {
                schema.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferEncoder), 1, 1094186870)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(6, 333538234, '*')).ObjS().WriteName(toitalic.Ⴃ(991551876, '\u000B', 4)).ObjS();
                schema.WriteProperty(MIMEPart.Ⴃ(null, 4, 'À', 278980480), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, extrasName, 392, 414));
                schema.ObjE().ObjE().ObjE();
                SummaryBuilder.WriteName(extrasName).ObjS();
                // This definition nests three levels and inserts the raw extras text in the
                // innermost one. The ObjE chain after the Raw call closes all three, leaving
                // SummaryBuilder at the level from Prepare.
                SummaryBuilder.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyValueFilter), 0, 1094170407), ResponseParser.DecodeStringAlternate(7, 333523612, 'µ')).WriteName(ResponseParser.DecodeStringAlternate(1, 333537340, '¶')).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(SimpleQueryStatement), 8, 1094170415), DaemonDataSourceFactory.ResolveName('_', 4, 1485128811, typeof(StatefulTextFormatter))).WriteName(MIMEPart.Ⴃ(null, 3, '\u0011', 278980516)).ObjS();
                SummaryBuilder.Raw(ObjectHelper.ToText<object>(extras, 759, 'ˀ')).ObjE().ObjE().ObjE();
            }
            // This closing chain starts with an ObjE that ends the block written for every node.
            // SchemaReference is then written under GetEmptyValue(), and one more ObjE leaves
            // schema at two levels.
            schema.ObjE().WriteProperty(GetEmptyValue(), SchemaReference, false).ObjE();
            // WriteEmptyObject writes into the first-level member before the last two ObjE calls
            // bring schema to zero.
            WriteEmptyObject(schema);
            schema.ObjE().ObjE();
            // The OutputBuilder key joins a ResponseParser string with the node name as it is, not
            // its EncodeString form. The key and the encoded SummaryBuilder names can therefore
            // differ for the same node.
            OutputBuilder.WriteProperty(ResponseParser.DecodeStringAlternate(6, 333515558, '\'') + name, schema.ToString(), false);
        }

        /// <summary>
        /// Writes a column definition for the node into SummaryBuilder, then several documents into
        /// OutputBuilder. These are a combined document, a standalone document for each match of a
        /// single-section entry and, when includeKeys is set and key columns exist, a keyed
        /// combined document plus keyed standalone ones. Sections are matched case-insensitively in
        /// the order the node lists them, and entries that match nothing are ignored.
        /// </summary>
        protected internal override void WriteDetailedJson(ConfigNode node, bool includeKeys)
        {
            object columnNodes = node.FindNodes(MIMEPart.Ⴃ(null, 7, 'é', 278985780), false);
            JavaVector columnList = columnNodes as JavaVector;
            string name = node.GetString(DaemonDataSourceFactory.ResolveName('S', 6, 1485123760, typeof(EncryptedSession)));
            // The section list comes from one node string split by Utilities.SplitString. A null
            // result from the as-cast counts as no sections.
            object splitSections = Utilities.SplitString(node.GetString(StringResolver.DecodeString(4L, null, 994169701, 8)), true, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 4, 675265678), true);
            string[] sections = splitSections as string[];
            // The method returns before writing anything when there are no columns, no sections or
            // no name. SummaryBuilder and OutputBuilder get nothing for such a node.
            if (columnList == null || columnList.Size() <= 0 || sections == null || sections.Length <= 0 || name == null)
            {
                return;
            }

            // keyColumns and keyTypes are filled in step, one entry each per key column. Index i
            // of both therefore refers to the same column, and the keyed documents below rely on
            // this pairing.
            JavaVector<string> keyColumns = new JavaVector<string>();
            JavaVector<string> keyTypes = new JavaVector<string>();
            // columns holds the full definition with its own outer ObjS, unlike the properties
            // builder in the records writer. It stands at two open levels before the loop.
            JsonBuilder columns = new JsonBuilder();
            JsonBuilder required = null;
            columns.ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(QuarterStartRange), 3, 1094170404), DaemonDataSourceFactory.ResolveName('õ', 8, 1485128807, typeof(DualBufferStream)));
            columns.WriteName(MIMEPart.Ⴃ(null, 6, 'a', 278980513)).ObjS();
            // typeParts is reused for every column and every key. The typeParts[1] checks depend
            // on SplitPair writing both slots each time, so that a second part from one column
            // cannot carry over to the next.
            string[] typeParts = new string[2];
            for (int index = 0; index < columnList.Size(); index++)
            {
                // The column name is the part ConfigParser.ExtractAfterDelimiter returns. This
                // shortened name is used everywhere below, including in keyColumns and the
                // required list.
                string column = ConfigParser.ExtractAfterDelimiter((string)columnList.Get(index));
                bool isKey = Utilities.GetValueAsBool(GetStringAt(node, StringResolver.DecodeString(2L, null, 994166546, 0), index), false);
                // Defaults apply when a value is missing or does not parse: isKey is false,
                // allowNull is true and length is -1. A column with no flags is therefore optional
                // and has no length member.
                bool allowNull = Utilities.GetValueAsBool(GetStringAt(node, ResponseParser.DecodeStringAlternate(5, 333534276, 'ô'), index), true);
                string dataType = GetStringAt(node, ConnectionOption.DecodeString(0, 1116038942, 5), index);
                int length = Utilities.GetValueAsInt(GetStringAt(node, DaemonDataSourceFactory.ResolveName('\u0007', 3, 1485123810, typeof(KillStatement)), index), -1);
                string description = GetStringAt(node, nsoftware.IPWorks.ECertMgr.Ⴍ(1, 2, 675268561), index);
                // Each column becomes a name with its own object, opened here and closed after the
                // required check.
                columns.WriteName(column).ObjS();
                columns.WriteProperty(ResponseParser.DecodeStringFromTable(7, 851960557, 'É'), description);
                // dataType is split into two parts. The first part is always written; the second
                // only when SplitPair sets it to non-null.
                SplitPair(dataType, typeParts);
                columns.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxTruncate), 6, 1094170401), typeParts[0]);
                if (typeParts[1] != null)
                {
                    columns.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxFunc), 1, 1094187647), typeParts[1]);
                }
                // Only lengths above -1 are written, so 0 is kept while a missing length is left
                // out. The number is written with false as the third argument, the same form used
                // for other raw values.
                if (length > -1)
                {
                    columns.WriteProperty(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 3, 675268601), Utilities.ToString(length), false);
                }
                // A column is required when it does not allow null or is a key, so a key column is
                // listed even if allowNull is true. required gets its ArrS when it is first
                // created.
                if (!allowNull || isKey)
                {
                    if (required == null)
                    {
                        required = new JsonBuilder();
                        required.ArrS();
                    }
                    required.WriteValue(column);
                }
                columns.ObjE();
                // keyTypes keeps the unsplit dataType. SplitPair runs on it again when the key
                // objects are built.
                if (isKey)
                {
                    ValueResultSet.AddToList<object, System.Collections.ArrayList>(keyColumns, column, 620, 605);
                    ValueResultSet.AddToList<object, System.Collections.ArrayList>(keyTypes, dataType, 674, 659);
                }
            }
            columns.ObjE();
            // The required member is added only if at least one column qualified. ArrE closes the
            // array opened at creation before its text is inserted.
            if (required != null)
            {
                required.ArrE();
                columns.WriteName(StringResolver.DecodeString(12L, null, 994180092, 2)).Raw(ObjectHelper.ToText<object>(required, 339, 'Ť'));
            }
            columns.ObjE();
            // The definition is stored in SummaryBuilder under EncodeString(name). The references
            // in the section documents join the same encoded name onto SchemaBase.
            SummaryBuilder.WriteProperty(this.EncodeString(name), ObjectHelper.ToText<object>(columns, 585, 'ɾ'), false);

            // result is reused for every document of this node. Each document's text must be
            // copied into OutputBuilder before the next Reset.
            JsonBuilder result = new JsonBuilder();
            result.ObjS();
            // In the first pass, each section that matches one of four strings adds one member to
            // result. The last two count only when includeKeys is true, and a section listed twice
            // adds its member twice.
            for (int index = 0; index < sections.Length; index++)
            {
                if (Utilities.EqualIgnoreCaseInvariant(sections[index], TDS.Core.TDS_Token.DecodeCachedString(typeof(KeyIvPair), 6, 1094166740)))
                {
                    // This member writes an array of six node-independent objects, each opened and
                    // closed within two lines, then a nested reference block built from SchemaBase
                    // and EncodeString(name).
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(HandleRecord), 7, 1094166741)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(12, 1116034320, 7), QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(3, 333537946, '\u0006'), name, 959, 937));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(6, 851960556, 'ò'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('¿', 2, 1485114459, typeof(LookupTables.FixedBlock121)), name, ResponseParser.DecodeStringAlternate(7, 333537920, '2'), 'ǒ', 440));
                    result.WriteName(toitalic.Ⴃ(991535423, 'Î', 3)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(12, 1116042991, 5), QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079498681, 20, 4, 4L), name, 572, 554));
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675256664)).ArrS();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(3, 851954561, '°'), TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock192), 3, 1094125737)).WriteProperty(toitalic.Ⴃ(991533866, '\u0094', 0), TDS.Core.TDS_Token.DecodeCachedString(typeof(ClusterChannel), 5, 1094175984)).WriteName(toitalic.Ⴃ(991551876, '\u009A', 4)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.getfilemtime), 3, 1094170404), toitalic.Ⴃ(991554492, '/', 7)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(6, 851960556, '6'), DaemonDataSourceFactory.ResolveName('\0', 0, 1485114576, typeof(FormulaWindowFunction.WindowFrame))).ObjE();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(3, 851954561, 'Ù'), ReturnValueCommand.DecodeTableEntry(1079498671, 25, 1, 14L)).WriteProperty(toitalic.Ⴃ(991533867, '²', 1), TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedReadStream), 5, 1094175984)).WriteName(toitalic.Ⴃ(991551873, '¼', 1)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.todate), 1, 1094170406), toitalic.Ⴃ(991554489, '\u0005', 2)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(3, 851960553, '-'), ConnectionOption.DecodeString(5, 1116043046, 3)).ObjE();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(0, 851954562, '+'), ResponseParser.DecodeStringFromTable(3, 851943807, 'U')).WriteProperty(toitalic.Ⴃ(991533864, 'b', 2), TDS.Core.TDS_Token.DecodeCachedString(typeof(ResultType), 3, 1094175990)).WriteName(toitalic.Ⴃ(991551877, '\u009F', 5)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlCell), 7, 1094170400), DaemonDataSourceFactory.ResolveName('¦', 4, 1485141685, typeof(ProgressRelay))).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(0, 851960554, 'ö'), ResponseParser.DecodeStringAlternate(2, 333538326, 'ä')).ObjE();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(4, 851954566, 'Ï'), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.HTTPErrorHandler), 2, 1094187410)).WriteProperty(toitalic.Ⴃ(991533868, 'Å', 6), TDS.Core.TDS_Token.DecodeCachedString(typeof(AesAlgorithm), 6, 1094175987)).WriteName(toitalic.Ⴃ(991551880, '8', 8)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(PacketBuffer), 7, 1094170400), DaemonDataSourceFactory.ResolveName('Å', 4, 1485141685, typeof(CustomSymmetricAlgorithm))).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(8, 851960546, '&'), StringResolver.DecodeString(8L, null, 994170085, 8)).ObjE();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(7, 851954565, 'h'), MIMEPart.Ⴃ(null, 4, 'o', 278980915)).WriteProperty(toitalic.Ⴃ(991533866, 'ò', 0), TDS.Core.TDS_Token.DecodeCachedString(typeof(BigNumber4), 8, 1094175997)).WriteName(toitalic.Ⴃ(991551874, 'x', 2)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ProviderKnownFormatters), 4, 1094170403), StringResolver.DecodeString(1L, null, 994161670, 0)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(2, 851960552, 'ú'), TDS.Core.TDS_Token.DecodeCachedString(typeof(BlockDecryptor), 4, 1094126010)).ObjE();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(1, 851954563, '¡'), ConnectionOption.DecodeString(8, 1116042402, 5)).WriteProperty(toitalic.Ⴃ(991533858, '}', 8), TDS.Core.TDS_Token.DecodeCachedString(typeof(PacketWriter2), 4, 1094175985)).WriteName(toitalic.Ⴃ(991551879, 'W', 7)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ႭႣႼႨ), 7, 1094170400), toitalic.Ⴃ(991554493, 'Ç', 6)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(0, 851960554, 'q'), ResponseParser.DecodeStringFromTable(3, 851943585, '{')).ObjE();
                    result.ArrE();
                    result.WriteName(MIMEPart.Ⴃ(null, 8, '`', 278980570)).ObjS();
                    result.WriteName(DaemonDataSourceFactory.ResolveName('\u0010', 2, 1485127375, typeof(ProgressTracker))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(1, 851960555, 'z'), QueryPreparationStatement.ConcatenateValues<string, string>(name, StringResolver.DecodeString(6L, null, 994170205, 0), 695, 673)).WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(BigNumber), 0, 1094186871)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(6, 333538234, '?')).ObjS().WriteName(toitalic.Ⴃ(991551879, '/', 7)).ObjS();
                    result.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(LookupTables.FixedBlock2520), 2, 1094170405), DaemonDataSourceFactory.ResolveName('ô', 3, 1485128812, typeof(ResultExporter))).WriteName(MIMEPart.Ⴃ(null, 4, 'û', 278980515)).ObjS();
                    // When Weight is at most ProtocolHandlerBase.ThresholdTwo, a property and two
                    // extra levels open around the reference object; otherwise a single name is
                    // written instead. The matching check after the reference closes those two
                    // levels, so the two checks must stay alike. With Weight equal to
                    // ThresholdTwo, the reference sits two levels deeper than with any larger
                    // Weight.
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.WriteName(MIMEPart.Ⴃ(null, 8, 'A', 278967482)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureStreamWrapper.DecryptReceiver), 1, 1094170406), DaemonDataSourceFactory.ResolveName('\u0084', 6, 1485128809, typeof(QueryCommand2))).WriteName(MIMEPart.Ⴃ(null, 6, '\u0005', 278980513)).ObjS().WriteName(DaemonDataSourceFactory.ResolveName('±', 5, 1485115000, typeof(CertEventSink)));
                    }
                    else
                    {
                        result.WriteName(ConnectionOption.DecodeString(2, 1116022940, 8));
                    }
                    result.ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.Formulas), 4, 1094170403), ResponseParser.DecodeStringAlternate(7, 333523612, 'Z')).WriteName(ResponseParser.DecodeStringAlternate(0, 333537341, 'ä')).ObjS();
                    result.WriteProperty(MIMEPart.Ⴃ(null, 1, 'o', 278980485), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 591, 601));
                    result.ObjE().ObjE();
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.ObjE().ObjE();
                    }
                    // After these ObjE calls result is one level inside this member, where
                    // SchemaReference is written. The next ObjE leaves result at the member's own
                    // level, and WriteEmptyObject writes there before the last ObjE closes the
                    // member.
                    result.ObjE().ObjE().ObjE().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
                else if (Utilities.EqualIgnoreCaseInvariant(sections[index], ResponseParser.DecodeStringAlternate(0, 333515691, '\u0019')))
                {
                    // This member puts its first SchemaBase reference inside a named object
                    // together with a node-independent ReturnValueCommand value. A second block
                    // then carries the same Weight-dependent levels as the first member.
                    result.WriteName(ResponseParser.DecodeStringAlternate(0, 333515691, '\u0005')).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(6, 1116034322, 5), QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 7, 675266907), name, 604, 586));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(4, 851960558, '\u000E'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388360, 0, 8, 7L), name, nsoftware.IPWorks.ECertMgr.Ⴍ(14, 8, 675266962), 'ſ', 277));
                    result.WriteName(toitalic.Ⴃ(991535421, 'u', 1)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(3, 1116042978, 8), QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.Ⴃ(null, 5, '\u0012', 278973982), name, 821, 803));
                    result.WriteName(DaemonDataSourceFactory.ResolveName('\u0004', 0, 1485114794, typeof(MelmeTro.Formatters.fromfiletime))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(7, 851960557, '\u0008'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388407, 28, 6, 8L), name, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675266982), '0', 90));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(BufferedSocketBase), 5, 1094186866)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(4, 333538232, '(')).ObjS().WriteName(toitalic.Ⴃ(991551872, '\u0082', 0)).ObjS().WriteProperty(MIMEPart.Ⴃ(null, 6, 'ô', 278980482), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 227, 245)).ObjE().ObjE().ObjE();
                    result.WriteProperty(StringResolver.DecodeString(15L, null, 994180093, 3), ReturnValueCommand.DecodeTableEntry(1079452923, 4, 2, 10L), false).ObjE();
                    result.WriteName(MIMEPart.Ⴃ(null, 7, 'û', 278980565)).ObjS();
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 6, 675266639)).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(1, 851960555, '\u009D'), QueryPreparationStatement.ConcatenateValues<string, string>(name, ReturnValueCommand.DecodeTableEntry(1079388524, 2, 8, 10L), 456, 478));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.j2cs.JavaHashtable), 4, 1094186867)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(8, 333538228, '\u0014')).ObjS();
                    result.WriteName(toitalic.Ⴃ(991551877, '8', 5)).ObjS();
                    // Same ThresholdTwo rule as the first member: the extra property and two
                    // levels appear only for small Weight, and the check after the reference
                    // closes them.
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MySQLSysSchemaQueryEvaluation), 4, 1094170403), DaemonDataSourceFactory.ResolveName('5', 8, 1485128807, typeof(nsoftware.core.IIdeaEvents))).WriteName(MIMEPart.Ⴃ(null, 6, '\\', 278980513)).ObjS().WriteName(MIMEPart.Ⴃ(null, 1, 'ÿ', 278967475)).ObjS();
                    }
                    result.WriteProperty(MIMEPart.Ⴃ(null, 7, 'ã', 278980483), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 896, 918));
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.ObjE().ObjE();
                    }
                    result.ObjE().ObjE().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
                else if (includeKeys && Utilities.EqualIgnoreCaseInvariant(sections[index], StringResolver.DecodeString(11L, null, 994164085, 6)))
                {
                    // Written only with includeKeys. This member has an empty array and no
                    // reference built from SchemaBase.
                    result.WriteName(StringResolver.DecodeString(12L, null, 994164083, 0)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(12, 1116034322, 5), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(6L, null, 994170330, 8), name, 375, 353));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(5, 851960559, 'Ñ'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionOption.DecodeString(3, 1116042673, 3), name, StringResolver.DecodeString(14L, null, 994170306, 6), 'ɂ', 552));
                    result.WriteName(toitalic.Ⴃ(991535418, '=', 6)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(6, 1116042978, 8), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(2L, null, 994164083, 0), name, 891, 877));
                    // The array is always written empty here, whatever key columns the node has.
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675256660)).ArrS().ArrE();
                    result.WriteName(MIMEPart.Ⴃ(null, 4, 'l', 278980566)).ObjS();
                    result.WriteName(MIMEPart.Ⴃ(null, 6, '\u0015', 278984939)).ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(0, 851960554, '<'), QueryPreparationStatement.ConcatenateValues<string, string>(name, toitalic.Ⴃ(991536877, 'v', 8), 82, 68));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(LiteralExpression), 3, 1094186868)).ObjS().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
                else if (includeKeys && Utilities.EqualIgnoreCaseInvariant(sections[index], MIMEPart.Ⴃ(null, 7, '®', 278957430)))
                {
                    // Written only with includeKeys. This member adds a reference built from
                    // SchemaBase and EncodeString(name) next to a node-independent value written
                    // with false.
                    result.WriteName(MIMEPart.Ⴃ(null, 6, 'F', 278957431)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(2, 1116034335, 8), QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079388582, 28, 0, 13L), name, 660, 642));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(5, 851960559, '\u0002'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(toitalic.Ⴃ(991536651, '\u0003', 6), name, StringResolver.DecodeString(2L, null, 994170311, 3), 'Ƣ', 456));
                    result.WriteName(toitalic.Ⴃ(991535423, '(', 3)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(2, 1116042984, 2), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(6L, null, 994155869, 4), name, 501, 483));
                    result.WriteName(DaemonDataSourceFactory.ResolveName('ã', 6, 1485114796, typeof(TDS.Core.TDS_SQLBatch))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(8, 851960546, 'Ó'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388403, 18, 2, 0L), name, ReturnValueCommand.DecodeTableEntry(1079388646, 23, 5, 11L), '͔', 830));
                    result.WriteProperty(StringResolver.DecodeString(2L, null, 994180090, 4), ReturnValueCommand.DecodeTableEntry(1079452913, 21, 8, 8L), false);
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorks.IEIPPortEvents), 4, 1094186867)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(4, 333538232, ',')).ObjS();
                    result.WriteName(toitalic.Ⴃ(991551872, '\u0088', 0)).ObjS().WriteProperty(MIMEPart.Ⴃ(null, 4, '(', 278980480), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 626, 612));
                    result.ObjE().ObjE().ObjE().ObjE();
                    result.WriteName(MIMEPart.Ⴃ(null, 2, 'Û', 278980560)).ObjS();
                    result.WriteName(MIMEPart.Ⴃ(null, 0, '>', 278984941)).ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(3, 851960553, 'ì'), QueryPreparationStatement.ConcatenateValues<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbDataContextFactory), 7, 1094126512), 696, 686));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(LiteralExpression), 3, 1094186868)).ObjS().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
            }
            // Closes result's outer level. The combined document is written even if no section
            // matched, in which case it holds only that empty outer level.
            result.ObjE();
            // The key joins a ResponseParser string with the node name as it is, through
            // ConcatenateValues.
            OutputBuilder.WriteProperty(QueryPreparationStatement.ConcatenateValues<string, string>(ResponseParser.DecodeStringAlternate(0, 333515552, 'Ë'), name, 746, 764), ObjectHelper.ToText<object>(result, 998, 'ϑ'), false);

            // In the second pass, each section matching this string resets result and writes a
            // standalone document to OutputBuilder. It uses AlternateReference instead of
            // SchemaReference, and it passes SchemaBase to WriteNamedString rather than building
            // an EncodeString reference.
            for (int index = 0; index < sections.Length; index++)
            {
                if (Utilities.EqualIgnoreCaseInvariant(sections[index], TDS.Core.TDS_Token.DecodeCachedString(typeof(CachedPage), 0, 1094166738)))
                {
                    // Reset discards the combined document, whose text was already copied into
                    // OutputBuilder. The new document ends with two ObjE calls that close its
                    // member and its outer level.
                    result.Reset().ObjS().WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(FormSizing), 0, 1094166738)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(13, 1116034323, 4), QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.Ⴃ(null, 2, 'Ó', 278981374), name, 78, 88));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(2, 851960552, '4'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(7, 851945113, 'm'), name, MIMEPart.Ⴃ(null, 4, 'Û', 278981319), '¡', 203));
                    result.WriteName(toitalic.Ⴃ(991535418, 'F', 6)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(5, 1116042991, 5), ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.SYSUTCDATETIME), 3, 1094166737), name, TDS.Core.TDS_Token.DecodeCachedString(typeof(DataReaderProxies), 3, 1094126428), 'ȣ', 585));
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675256666)).ArrS();
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(1, 851954563, 'V'), ConnectionOption.DecodeString(10, 1116042402, 5)).WriteProperty(toitalic.Ⴃ(991533858, '³', 8), TDS.Core.TDS_Token.DecodeCachedString(typeof(MirorelItemReader.ReaderSnapshot), 0, 1094175989));
                    result.WriteName(toitalic.Ⴃ(991551880, 'ß', 8)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MemoryDbBatchOperationMgr.ႥႠ), 4, 1094170403), toitalic.Ⴃ(991554483, '\u009D', 8)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(6, 851960556, '1'), ResponseParser.DecodeStringFromTable(2, 851943584, '¹')).ObjE();
                    result.ArrE();
                    result.WriteName(MIMEPart.Ⴃ(null, 8, '\r', 278980570)).ObjS();
                    result.WriteName(DaemonDataSourceFactory.ResolveName('\u00AD', 0, 1485127373, typeof(ConnectionContext))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(4, 851960558, '7'), StringResolver.DecodeString(6L, null, 994125921, 4));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(TDS.Core.TDS_COLLATION), 0, 1094186871)).ObjS().WriteName(MIMEPart.Ⴃ(null, 7, 's', 278981877)).ObjS().WriteName(toitalic.Ⴃ(991551877, 'ª', 5)).ObjS();
                    WriteNamedString(result, SchemaBase);
                    result.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(NameValueEntry), 1, 1094187647), StringResolver.DecodeString(3L, null, 994161721, 1)).ObjE().ObjE().ObjE();
                    result.ObjE().WriteProperty(GetEmptyValue(), AlternateReference, false).ObjE();
                    WriteEmptyObject(result);
                    result.ObjE().ObjE();
                    // Every match writes a property under the same key, because the key depends
                    // only on name. A section listed twice therefore gives two OutputBuilder
                    // properties with equal keys.
                    OutputBuilder.WriteProperty(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(5, 333515557, 'ß'), name, ReturnValueCommand.DecodeTableEntry(1079389079, 3, 5, 11L), 'ʎ', 740), ObjectHelper.ToText<object>(result, 293, 'Ē'), false);
                }
            }

            // Keyed output needs both includeKeys and at least one key column. Otherwise the
            // method ends after the standalone documents.
            if (!includeKeys || keyColumns.Size() <= 0)
            {
                return;
            }

            // keyPath starts from a string built around the node name and is extended once per key
            // column in the loop below.
            string keyPath = ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringAlternate(4, 333515556, '¢'), name, ReturnValueCommand.DecodeTableEntry(1079457838, 19, 3, 5L), '̃', 873);
            // keys holds one object per key column with no enclosing array. Its raw text is
            // inserted into arrays opened in the keyed documents, and each object closes its inner
            // type object and then itself.
            JsonBuilder keys = new JsonBuilder();
            for (int index = 0; index < keyColumns.Size(); index++)
            {
                string keyColumn = keyColumns.Get(index);
                keys.ObjS();
                keys.WriteProperty(ResponseParser.DecodeStringFromTable(0, 851954562, '¥'), keyColumn).WriteProperty(toitalic.Ⴃ(991533867, 'ø', 1), TDS.Core.TDS_Token.DecodeCachedString(typeof(MySQL.Core.MySqlOKPacket), 5, 1094181990)).WriteProperty(ResponseParser.DecodeStringFromTable(5, 851960559, 'õ'), QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u009B', 4, 1485112121, typeof(MelmeTro.core.InMemoryMetaCacheContext.CacheState)), keyColumn, 712, 734)).WriteProperty(StringResolver.DecodeString(7L, null, 994180093, 3), ReturnValueCommand.DecodeTableEntry(1079452923, 1, 2, 7L), false);
                // The stored unsplit type is split again here; the second part is written only
                // when SplitPair sets it.
                SplitPair(keyTypes.Get(index), typeParts);
                keys.WriteName(toitalic.Ⴃ(991551872, 'l', 0)).ObjS();
                keys.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.Decimal), 7, 1094170400), typeParts[0]);
                if (typeParts[1] != null)
                {
                    keys.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(QueryParser4), 7, 1094187641), typeParts[1]);
                }
                keys.ObjE().ObjE();
                // The branch depends on the total key count, not on the position in the loop. With
                // one key the ConcatOrReplace form runs once. With two keys, both columns go
                // through the Concat4 form, each call taking the previous keyPath as its first
                // argument.
                if (keyColumns.Size() <= 1)
                {
                    keyPath = ConditionNormalizer2.ConcatOrReplace<string, string, string>(keyPath, keyColumn, ResponseParser.DecodeStringAlternate(4, 333513751, 'ú'), 'ê', 128);
                }
                else
                {
                    keyPath = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(keyPath, StringResolver.DecodeString(13L, null, 994125956, 5), keyColumn, ResponseParser.DecodeStringAlternate(3, 333539574, 'ô'), '͂', '͞');
                }
            }
            // This final trim runs for one key and for many. keyPath is cut to end one before the
            // position ParseOrLength returns, then joined with a ConnectionOption string.
            keyPath = QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.j2cs.Converter.GetSubstring(keyPath, 0, execmodel.ExistsExecutor.ParseOrLength<string>(keyPath, 'Ͷ', '͂') - 1), ConnectionOption.DecodeString(2, 1116023032, 2), 773, 787);

            // result is reset once for the whole third pass and collects one member per matching
            // section, as in the first pass. includeKeys is known to be true here, so all three
            // members can appear.
            result.Reset().ObjS();
            for (int index = 0; index < sections.Length; index++)
            {
                if (Utilities.EqualIgnoreCaseInvariant(sections[index], TDS.Core.TDS_Token.DecodeCachedString(typeof(PassthroughQueryHandler), 0, 1094166738)))
                {
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.ComparisonType), 5, 1094166743)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(6, 1116034324, 3), QueryPreparationStatement.ConcatenateValues<string, string>(MIMEPart.Ⴃ(null, 3, 'ã', 278981846), name, 519, 529));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(7, 851960557, 'ÿ'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(0, 851944901, ')'), name, MIMEPart.Ⴃ(null, 3, '\u0089', 278981947), 'Ɛ', 506));
                    result.WriteName(toitalic.Ⴃ(991535421, '4', 1)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(4, 1116042985, 3), QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.FLOOR), 0, 1094166738), name, 772, 786));
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 4, 675256664)).ArrS();
                    // The keys text is followed in the same array by one node-independent object,
                    // so the key objects come first and that object comes last.
                    result.Raw(ObjectHelper.ToText<object>(keys, 899, 'δ'));
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(4, 851954566, '&'), TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.GETUTCDATE), 5, 1094125743)).WriteProperty(toitalic.Ⴃ(991533866, '8', 0), TDS.Core.TDS_Token.DecodeCachedString(typeof(HandlerRegistry.MenuHandler), 3, 1094175990));
                    result.WriteName(toitalic.Ⴃ(991551874, '«', 2)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(ColumnPushOptimizer), 5, 1094170402), toitalic.Ⴃ(991554495, 'ø', 4)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(7, 851960557, 'J'), toitalic.Ⴃ(991536180, '¤', 8)).ObjE();
                    result.ArrE();
                    result.WriteName(MIMEPart.Ⴃ(null, 0, '$', 278980562)).ObjS();
                    result.WriteName(DaemonDataSourceFactory.ResolveName('Þ', 5, 1485127368, typeof(Community.CsharpSqlite.Sqlite3.HashElem))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(5, 851960559, 'u'), QueryPreparationStatement.ConcatenateValues<string, string>(name, StringResolver.DecodeString(13L, null, 994170205, 0), 600, 590));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Parse), 3, 1094186868)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(0, 333538236, 'è')).ObjS();
                    result.WriteName(toitalic.Ⴃ(991551872, '¡', 0)).ObjS();
                    // Same ThresholdTwo rule: the extra levels open only for small Weight and are
                    // closed by the matching check after the reference.
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(DaemonDataSourceProvider), 7, 1094170400), DaemonDataSourceFactory.ResolveName('\u0094', 4, 1485128811, typeof(EvdeFen.Sql.SqlSelectStatement))).WriteName(MIMEPart.Ⴃ(null, 2, '8', 278980517)).ObjS().WriteName(MIMEPart.Ⴃ(null, 4, '\u0012', 278967478)).ObjS();
                    }
                    result.WriteProperty(MIMEPart.Ⴃ(null, 6, '_', 278980482), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 329, 351));
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.ObjE().ObjE();
                    }
                    result.ObjE().ObjE().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
                else if (Utilities.EqualIgnoreCaseInvariant(sections[index], StringResolver.DecodeString(0L, null, 994164087, 4)))
                {
                    result.WriteName(StringResolver.DecodeString(2L, null, 994164083, 0)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(2, 1116034324, 3), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(6L, null, 994170321, 3), name, 884, 866));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(1, 851960555, ']'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionOption.DecodeString(10, 1116042679, 5), name, StringResolver.DecodeString(15L, null, 994170306, 6), 'ʉ', 739));
                    result.WriteName(toitalic.Ⴃ(991535418, '\u0018', 6)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(14, 1116042985, 3), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(3L, null, 994164080, 3), name, 260, 274));
                    // This member's array holds only the keys text, with no object after it.
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675256666)).ArrS();
                    result.Raw(ObjectHelper.ToText<object>(keys, 236, 'Û'));
                    result.ArrE();
                    result.WriteName(MIMEPart.Ⴃ(null, 6, '\u00A0', 278980564)).ObjS();
                    result.WriteName(MIMEPart.Ⴃ(null, 3, 'W', 278984942)).ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(6, 851960556, '½'), QueryPreparationStatement.ConcatenateValues<string, string>(name, toitalic.Ⴃ(991536870, 'Ö', 3), 166, 176));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(ႰႭႣ), 5, 1094186866)).ObjS().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
                else if (Utilities.EqualIgnoreCaseInvariant(sections[index], MIMEPart.Ⴃ(null, 1, '\u0006', 278957424)))
                {
                    result.WriteName(MIMEPart.Ⴃ(null, 1, 'k', 278957424)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(11, 1116034335, 8), QueryPreparationStatement.ConcatenateValues<string, string>(ReturnValueCommand.DecodeTableEntry(1079388582, 9, 0, 11L), name, 430, 440));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(4, 851960558, 'î'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(toitalic.Ⴃ(991536655, '@', 2), name, StringResolver.DecodeString(11L, null, 994170316, 8), 'Ͼ', 916));
                    result.WriteName(toitalic.Ⴃ(991535417, 'j', 5)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(13, 1116042987, 1), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(11L, null, 994155868, 5), name, 869, 883));
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 4, 675256664)).ArrS();
                    // The keys array is followed by a reference block with a value written with
                    // false, a Weight-dependent block and a final named object.
                    result.Raw(ObjectHelper.ToText<object>(keys, 346, 'ŭ')).ArrE();
                    result.WriteName(DaemonDataSourceFactory.ResolveName('\\', 8, 1485114786, typeof(Community.CsharpSqlite.Sqlite3.dxPC_Pagecount))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(6, 851960556, '\u000E'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ReturnValueCommand.DecodeTableEntry(1079388402, 19, 3, 1L), name, ReturnValueCommand.DecodeTableEntry(1079388641, 24, 2, 1L), '\u001F', 117));
                    result.WriteProperty(StringResolver.DecodeString(11L, null, 994180090, 4), ReturnValueCommand.DecodeTableEntry(1079452926, 10, 7, 1L), false);
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(KerberosClient), 5, 1094186866)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(0, 333538236, 'z')).ObjS();
                    result.WriteName(toitalic.Ⴃ(991551874, '¦', 2)).ObjS().WriteProperty(MIMEPart.Ⴃ(null, 3, '`', 278980487), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 130, 148));
                    result.ObjE().ObjE().ObjE().ObjE();
                    result.WriteName(MIMEPart.Ⴃ(null, 4, '\u009F', 278980566)).ObjS();
                    result.WriteName(DaemonDataSourceFactory.ResolveName('S', 0, 1485127373, typeof(QuarterStartRange))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(8, 851960546, '\u0001'), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(9L, null, 994126003, 7), name, 166, 176));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DATEFROMPARTS), 3, 1094186868)).ObjS().WriteName(ResponseParser.DecodeStringAlternate(0, 333538236, '\u0094')).ObjS();
                    result.WriteName(toitalic.Ⴃ(991551880, 'ô', 8)).ObjS();
                    // As in the other members, the two conditional blocks must stay alike so that
                    // result closes exactly the levels it opened.
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(TableInfoMapper), 7, 1094170400), DaemonDataSourceFactory.ResolveName('\u009D', 3, 1485128812, typeof(EncryptedReadStream))).WriteName(MIMEPart.Ⴃ(null, 1, '_', 278980518)).ObjS().WriteName(MIMEPart.Ⴃ(null, 8, 'Ò', 278967482)).ObjS();
                    }
                    result.WriteProperty(MIMEPart.Ⴃ(null, 0, '\u0018', 278980484), QueryPreparationStatement.ConcatenateValues<string, string>(SchemaBase, this.EncodeString(name), 515, 533));
                    if (this.Weight <= ProtocolHandlerBase.ThresholdTwo)
                    {
                        result.ObjE().ObjE();
                    }
                    result.ObjE().ObjE().ObjE().ObjE();
                    result.WriteName(MIMEPart.Ⴃ(null, 2, '\u00AD', 278984943)).ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(6, 851960556, '\u0013'), QueryPreparationStatement.ConcatenateValues<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.FloatOperand2), 3, 1094126516), 1011, 997));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.XmlStreamIndexed), 8, 1094186879)).ObjS().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), SchemaReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                }
            }
            // The keyed combined document is stored under keyPath. As in the first pass, it is
            // written even when no section matched.
            result.ObjE();
            OutputBuilder.WriteProperty(keyPath, ObjectHelper.ToText<object>(result, 250, 'Í'), false);

            // In the fourth pass, each match writes a standalone keyed document, starting with
            // Reset, under keyPath joined with a ResponseParser string. Its text is taken with
            // result.ToString() rather than ObjectHelper.ToText.
            for (int index = 0; index < sections.Length; index++)
            {
                if (Utilities.EqualIgnoreCaseInvariant(sections[index], TDS.Core.TDS_Token.DecodeCachedString(typeof(TreeNode), 2, 1094166736)))
                {
                    result.Reset().ObjS().WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.ExecModelOptions), 3, 1094166737)).ObjS();
                    result.WriteProperty(ConnectionOption.DecodeString(5, 1116034335, 8), QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(5L, null, 994126025, 6), name, 685, 699));
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(8, 851960546, 'O'), ConditionNormalizer2.ConcatOrReplace<string, string, string>(ConnectionOption.DecodeString(4, 1116042004, 5), name, StringResolver.DecodeString(10L, null, 994126107, 4), 'ȩ', 579));
                    result.WriteName(toitalic.Ⴃ(991535412, '2', 8)).ArrS().WriteValue(name).ArrE();
                    result.WriteProperty(ConnectionOption.DecodeString(12, 1116042985, 3), ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureChannel3), 0, 1094166738), name, MIMEPart.Ⴃ(null, 2, '\u0015', 278981981), 'Ȣ', 584));
                    result.WriteName(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 5, 675256665)).ArrS();
                    // The array holds the keys text followed by one node-independent object that
                    // also carries a value written with false.
                    result.Raw(ObjectHelper.ToText<object>(keys, 398, 'ƹ'));
                    result.ObjS().WriteProperty(ResponseParser.DecodeStringFromTable(2, 851954560, '\u0007'), ReturnValueCommand.DecodeTableEntry(1079389168, 10, 6, 1L)).WriteProperty(toitalic.Ⴃ(991533870, '\u000E', 4), TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.MetadataUtil), 8, 1094181995));
                    result.WriteName(toitalic.Ⴃ(991551877, '¨', 5)).ObjS().WriteProperty(TDS.Core.TDS_Token.DecodeCachedString(typeof(IMessageSender), 4, 1094170403), toitalic.Ⴃ(991554492, '\u0080', 7)).ObjE();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(2, 851960552, 'Á'), StringResolver.DecodeString(6L, null, 994126115, 7)).WriteProperty(StringResolver.DecodeString(3L, null, 994180088, 6), ReturnValueCommand.DecodeTableEntry(1079452926, 17, 7, 9L), false).ObjE();
                    result.ArrE();
                    result.WriteName(MIMEPart.Ⴃ(null, 6, 'y', 278980564)).ObjS();
                    result.WriteName(DaemonDataSourceFactory.ResolveName('\u008C', 6, 1485127371, typeof(UpgradeStep))).ObjS();
                    result.WriteProperty(ResponseParser.DecodeStringFromTable(0, 851960554, 'È'), toitalic.Ⴃ(991542218, 'Í', 2));
                    result.WriteName(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.ICoreConnection), 0, 1094186871)).ObjS().WriteName(MIMEPart.Ⴃ(null, 8, '\u009F', 278981882)).ObjS();
                    result.WriteName(toitalic.Ⴃ(991551875, ':', 3)).ObjS();
                    // As in the second pass, WriteNamedString receives SchemaBase, and
                    // AlternateReference is used in place of SchemaReference.
                    WriteNamedString(result, SchemaBase);
                    result.ObjE().ObjE().ObjE().ObjE();
                    result.WriteProperty(GetEmptyValue(), AlternateReference, false);
                    result.ObjE();
                    WriteEmptyObject(result);
                    result.ObjE();
                    // The last ObjE closes the outer level opened by the Reset chain, leaving
                    // result at zero levels before its text is taken.
                    result.ObjE();
                    OutputBuilder.WriteProperty(string.Concat(keyPath, ResponseParser.DecodeStringFromTable(4, 851944861, 'A')), result.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Adds no setup of its own; all per-instance state comes from the base class.
        /// </summary>
        public JsonSchemaWriter()
        {
        }

        /// <summary>
        /// Runs once, before the type is first used. QueryNormalizer2.RegisterResourceResolver is
        /// called before any field is assigned, and SchemaBase is assigned before the two
        /// references, since both of them include it.
        /// </summary>
        static JsonSchemaWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
            SchemaBase = toitalic.Ⴃ(991542233, '(', 6);
            // Built from a toitalic string, SchemaBase and a second toitalic string, in that
            // argument order.
            SchemaReference = ConditionNormalizer2.ConcatOrReplace<string, string, string>(toitalic.Ⴃ(991542255, '\u0001', 8), SchemaBase, toitalic.Ⴃ(991542094, '±', 3), 'j', 0);
            // Joined with plain string concatenation from a MIMEPart string, SchemaBase and a
            // toitalic string. Any change to SchemaBase changes both references.
            AlternateReference = MIMEPart.Ⴃ(null, 5, 'N', 278982063) + SchemaBase + toitalic.Ⴃ(991542091, '%', 6);
        }
    }
}
