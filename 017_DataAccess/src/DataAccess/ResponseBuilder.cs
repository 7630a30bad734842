namespace DataAccess
{
    /// <summary>
    /// Each instance reads its option values once, in the constructor. All later calls only report
    /// or write what the constructor built.
    /// </summary>
    internal sealed class ResponseBuilder : IResultTarget {
        internal static ConnectionOptions Settings;
        private TreeNode node;
        private EvdeFen.Functions.LOG.dr holder;
        private string resultText;
        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseBuilder" /> class.
        /// </summary>
        public ResponseBuilder(TreeNode cstate) {
            holder = new EvdeFen.Functions.LOG.dr();
            resultText = null;
            holder.Ⴃ = null;
            node = cstate;
            // The result text must be set before the loop because the exception for an unknown
            // option and the request text both read it through GetResultText.
            resultText = Settings.BuildQueryText(cstate);
            // These are defaults. Each one stays in the request text unless a matching option in
            // the node's values replaces it.
            string jdldbName = ResponseParser.DecodeStringAlternate(6, 333513044, 'N');
            string jdlvalue1 = ResponseParser.DecodeStringAlternate(1, 333513043, '[');
            string jdldbSchema = ResponseParser.DecodeStringAlternate(3, 333513041, ']');
            string jdldbAlias = MelmeTro.core.ConnectionOption.DecodeString(10, 1116044823, 2);
            string jdltableName = ResponseParser.DecodeStringAlternate(4, 333513046, '\'');
            string jdlvalue2 = ResponseParser.DecodeStringAlternate(4, 333513046, '·');
            // -1 means the option never appeared. The option sets 1 when its value matches one
            // fixed string and 0 for any other value, and only 0 or 1 adds the optional clause
            // further down.
            int jdlflag = -1;
            string jdlvalue3 = ResponseParser.DecodeStringAlternate(4, 333513046, 'J');
            string jdlvalue4 = ResponseParser.DecodeStringAlternate(8, 333513050, '9');
            string jdlvalue5 = ResponseParser.DecodeStringAlternate(3, 333513041, 'î');
            string jdlvalue6 = ResponseParser.DecodeStringAlternate(7, 333513045, ' ');
            var jdlcolumns = new MelmeTro.core.j2cs.JavaHashtable<string, string>();
            ExpressionParser.Parse(node.GetParent());
            MelmeTro.core.j2cs.JavaEnumeration jdlelements = (MelmeTro.core.j2cs.JavaEnumeration)node.values.Elements();
            while (jdlelements.HasMoreElements()) {
                ConnectionSetting attributeTag = (ConnectionSetting)jdlelements.NextElement();
                string name = attributeTag.GetName();
                string value = attributeTag.GetDescription();
                // Each option matches at most one branch and the first match wins, so reordering
                // these tests changes which variable takes a value. If a name repeats, the later
                // element's value replaces the earlier one.
                if (StringMatcher3.Matches<string, string>(name, MelmeTro.core.ConnectionOption.DecodeString(3, 1116044071, 4), '\u034C', '\u032C')) {
                    jdldbName = value;
                } else if (StringMatcher3.Matches<string, string>(name, DaemonDataSourceFactory.ResolveName('\u0083', 2, 1485114255, typeof(NativeApi.ReadBufferDelegate)), 'Ǡ', 'ƀ')) {
                    jdldbSchema = value;
                } else if (StringMatcher3.Matches<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(ChaCha20Algorithm), 3, 1094166568), 'ɡ', 'ȁ')) {
                    jdltableName = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, 'ʇ', 'ʝ'), StringResolver.DecodeString(8L, null, 994172510, 3), 'ʻ', '˕')) {
                    jdldbAlias = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, 'ē', 'ĉ'), ResponseParser.DecodeStringFromTable(7, 851950800, 'S'), 'ǡ', 'Ə')) {
                    jdlvalue1 = value;
                } else if (StringMatcher3.Matches<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, '\u000F', '\u0015'), MelmeTro.core.ConnectionOption.DecodeString(12, 1116044073, 3), 'Ö', '¶')) {
                    jdlvalue2 = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, '\u008B', '\u0091'), TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.dxMutexLeave), 6, 1094186047), 'ώ', 'Π')) {
                    jdlflag = SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(value, 'ɐ', 'Ɋ'), ReturnValueCommand.DecodeTableEntry(1079452922, 28, 3, 0L), '\u034B', '\u0325') ? 1 : 0;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, '\u0018', '\u0002'), MelmeTro.Formatters.toitalic.Ⴃ(991536032, 'ù', 1), '\u0341', '\u032F')) {
                    jdlvalue3 = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, '\u000E', '\u0014'), ResponseParser.DecodeStringFromTable(4, 851967327, 'í'), 'B', ',')) {
                    jdlvalue4 = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, 'f', '|'), ResponseParser.DecodeStringAlternate(4, 333537654, '\u0002'), 'ä', '\u008A')) {
                    jdlvalue5 = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(StringConverter2.ToLowerOrFullPath<string>(name, 'ȟ', 'ȅ'), ReturnValueCommand.DecodeTableEntry(1079497926, 8, 6, 13L), 'ƈ', 'Ǧ')) {
                    jdlvalue6 = value;
                } else if (SmpSessionTable.KeysEqual<string, string>(attributeTag.GetLabel(), DaemonDataSourceFactory.ResolveName('2', 4, 1485135116, typeof(EntryStruct)), 'ƌ', 'Ǣ')) {
                    jdlcolumns.Put(QueryPreparationStatement.ConcatenateValues<string, string>(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 5, 675258319), name, 313, 303), value);
                } else {
                    throw new QueryException(GetResultText(), ConditionNormalizer2.ConcatOrReplace<string, string, string>(DaemonDataSourceFactory.ResolveName('\u001B', 0, 1485124107, typeof(PlugOperandColumnList)), name, ResponseParser.DecodeStringFromTable(4, 851950846, '\u0012'), 'Ͻ', 919), node);
                }
            }
            MelmeTro.core.j2cs.ByteBuffer jdlbuffer = new MelmeTro.core.j2cs.ByteBuffer();
            jdlbuffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 6, 675264711)).Append(GetResultText()).Append(ResponseParser.DecodeStringAlternate(8, 333537789, 'á')).Append(jdldbName);
            jdlbuffer.Append(DaemonDataSourceFactory.ResolveName('\u001D', 8, 1485114318, typeof(MelmeTro.core.LoggingOptionsPanel.ႠႳႨ))).Append(jdlvalue1);
            jdlbuffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 7, 675269270)).Append(jdldbSchema);
            jdlbuffer.Append(ReturnValueCommand.DecodeTableEntry(1079498106, 25, 8, 14L)).Append(jdldbAlias);
            jdlbuffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991536071, 'U', 4)).Append(jdltableName);
            jdlbuffer.Append(ResponseParser.DecodeStringAlternate(2, 333537364, 'Á')).Append(jdlvalue2);
            jdlbuffer.Append(DaemonDataSourceFactory.ResolveName('\u0099', 7, 1485113886, typeof(JoinStatement))).Append(jdlvalue3);
            jdlbuffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(3, 7, 675269342)).Append(jdlvalue4);
            jdlbuffer.Append(ReturnValueCommand.DecodeTableEntry(1079498091, 15, 6, 8L)).Append(jdlvalue5);
            jdlbuffer.Append(MelmeTro.Formatters.toitalic.Ⴃ(991536124, ')', 0)).Append(jdlvalue6);
            MelmeTro.core.j2cs.JavaEnumeration jdlkeys = (MelmeTro.core.j2cs.JavaEnumeration)jdlcolumns.Keys();
            while (jdlkeys.HasMoreElements()) {
                string attribute = (string)jdlkeys.NextElement();
                jdlbuffer.Append(ResponseParser.DecodeStringFromTable(6, 851947729, '.')).Append(attribute).Append(ResponseParser.DecodeStringFromTable(1, 851954675, '[')).Append(jdlcolumns.Get(attribute));
            }
            jdlbuffer.Append(ResponseParser.DecodeStringFromTable(6, 851947729, 'k'));
            // The clause appears only when the flag option was present. With no flag option, the
            // request has no such clause at all.
            if (jdlflag != -1) {
                jdlbuffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'T', 278979842)).Append(jdlflag == 1 ? ReturnValueCommand.DecodeTableEntry(1079452920, 3, 1, 9L) : TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.Module), 1, 1094166850)).Append(ResponseParser.DecodeStringFromTable(7, 851947728, 'Ä'));
            }
            jdlbuffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(RawPayloadResponse), 1, 1094168026));
            CommandBase2 retVal = new QueryBuilder(GetResultText(), ConfigParser.NormalizeName2(node.navigator.tableName));
            // The builder is kept in the holder so that GetEntry returns this same instance later.
            holder.Ⴃ = (QueryBuilder)retVal;
            QueryBuilder builder = holder.Ⴃ;
            // An empty or missing node buffer goes to the builder as null, not as an empty string.
            builder.AddArguments(new string[] {
                jdlbuffer.ToString(),
                (node.buffer != null && node.buffer.Length > 0) ? node.buffer.ToString() : null,
                ReturnValueCommand.DecodeTableEntry(1079453568, 0, 3, 8L),
                GetResultText(),
                TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.currency), 6, 1094168029) });
        }
        /// <summary>
        /// Start and end are signalled back to back with nothing in between. The level is set from
        /// the node kind before either signal.
        /// </summary>
        public void SetSession(FeedContext action) {
            action.SetLevel(node.kind);
            action.NotifyStart(this);
            action.NotifyEnd(this);
        }
        public QueryBuilder GetEntry() {
            return (QueryBuilder)holder.Ⴃ;
        }
        public string GetResultText() {
            return resultText;
        }
        /// <summary>
        /// Only a QueryFormatter receives the node. Any other writer is told to fail and gets the
        /// result text.
        /// </summary>
        public void SetContext(BufferedWriter queueOp) {
            if (queueOp is QueryFormatter) {
                WriteFormatter((QueryFormatter)queueOp);
            } else {
                queueOp.Fail(GetResultText());
            }
        }
        private void WriteFormatter(QueryFormatter dbOp) {
            if (node != null) {
                dbOp.AppendNode(node).AppendNewLine();
            }
            dbOp.AppendQuoted(
                ResponseParser.DecodeStringAlternate(2, 333537349, '`')
            ).AppendNewLine();
        }
        /// <summary>
        /// The resource resolver is registered before Settings is built. The constructor depends on
        /// Settings, so this static setup runs before any instance is made.
        /// </summary>
        static ResponseBuilder() {
            QueryNormalizer2.RegisterResourceResolver();
            Settings = new ConnectionOptions(
                TDS.Core.TDS_Token.DecodeCachedString(typeof(SecureSession), 1, 1094182814),
                MelmeTro.core.ConnectionOption.DecodeString(11, 1116044270, 6),
                ReturnValueCommand.DecodeTableEntry(1079498119, 29, 7, 2L),
                MelmeTro.core.ConnectionOption.DecodeString(13, 1116043292, 3),
                new string[0]);
        }
    }
}
