/*
 * Writes records as an HTML-encoded table into the context's output stream, collecting text in a
 * byte buffer that is flushed and replaced after every render call. RenderBody, RenderFooter and
 * RenderError each write the document head first if it is still missing, so it appears once
 * whichever is called first. The first RenderBody builds the header row from that record and fixes
 * the column list that every later data row follows. RenderParameters can set flags.ExcludeMarked,
 * which header building reads, so it only affects output when called before the first RenderBody.
 */
namespace DataAccess {
    internal sealed partial class HtmlDetailFormatter : FormatterBase {
        /// <summary>
        /// True after the table's opening text has been written and until RenderFooter writes its
        /// closing text.
        /// </summary>
        private bool tableOpen;
        /// <summary>
        /// Ensures WriteDocumentHead runs only once per instance.
        /// </summary>
        private bool headerWritten;
        /// <summary>
        /// Candidate names from the most recent header build, taken either from GetColumnList or
        /// from the first record.
        /// </summary>
        private MelmeTro.core.j2cs.JavaVector columnNames;
        /// <summary>
        /// Pending output; FlushToStream writes it and replaces it with an empty buffer.
        /// </summary>
        private MelmeTro.core.j2cs.ByteBuffer bbs;
        private FormatterStateHolder.ConnectionStateFlags flags;

        /// <summary>
        /// Needs Columns to be non-null, which RenderBody ensures; each accepted candidate is added
        /// to Columns in candidate order, and that order drives BuildDataRow.
        /// </summary>
        private string BuildHeaderRow(ConfigNode a) {
            MelmeTro.core.j2cs.ByteBuffer b = new MelmeTro.core.j2cs.ByteBuffer();
            b.Append(ResponseParser.DecodeStringFromTable(0, 851951402, 'J'));
            if (UseColumnList)
                columnNames = this.GetColumnList();
            else
                columnNames = a.BuildValueList(null, false);
            // For example, with candidates [x, y, z] where y has no handler, Columns becomes [x,
            // z] and two header cells are written.
            for (int c = 0; c < columnNames.Size(); c++) {
                string d = (string)columnNames.ElementAt(c);
                ConnectionState2 e = (ConnectionState2)ConfigParser.FindHandler(d);
                if (e == null)
                    continue;
                // Handlers with this suffix are dropped only while ExcludeMarked is set.
                if (e.Suffix != null
                    && SmpSessionTable.KeysEqual<string, string>(e.Suffix, TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.XML_EXTRACT), 8, 1094182893), 'ˡ', 'ʏ')
                    && flags.ExcludeMarked)
                    continue;
                // An empty ColumnFilter includes every candidate that has a handler; otherwise
                // either the handler's prefix or a fixed key must be in the filter.
                bool include = ColumnFilter.Size() <= 0
                    || ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(ColumnFilter, e.Prefix, 459, 473)
                    || ShellChannel.ContainsKeyOf<System.Collections.Hashtable, object>(ColumnFilter, ResponseParser.DecodeStringFromTable(7, 851956687, '\u001B'), 361, 379);
                if (!include)
                    continue;
                // The candidate name is stored rather than the prefix, because GetCellValue looks
                // nodes up by this name.
                MelmeTro.core.ValueResultSet.AddItem<object, System.Collections.ArrayList>(Columns, d, 304, 257);
                this.AppendHeaderCell(b, e);
            }
            b.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.Sqlite3.WherePlan), 0, 1094185809));
            return b.ToString();
        }

        /// <summary>
        /// The label is the handler prefix unless UseRawNames is off, in which case
        /// GetDisplayName's result is passed through GetValueAsString together with the prefix; the
        /// label is HTML-encoded either way.
        /// </summary>
        private void AppendHeaderCell(MelmeTro.core.j2cs.ByteBuffer a, ConnectionState2 b) {
            string c = b.Prefix;
            if (!UseRawNames)
                c = MelmeTro.core.Utilities.GetValueAsString(GetDisplayName(b.Prefix), c);
            a.Append(ResponseParser.DecodeStringFromTable(2, 851951339, '\u001A')).Append(MelmeTro.core.Utilities.HtmlEncode(c)).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(TextCodec), 1, 1094185835));
        }

        /// <summary>
        /// Writes one cell per Columns entry, in the same order as the header; if Columns is null
        /// the row has no cells.
        /// </summary>
        private string BuildDataRow(ConfigNode a) {
            MelmeTro.core.j2cs.ByteBuffer b = new MelmeTro.core.j2cs.ByteBuffer();
            b.Append(ResponseParser.DecodeStringFromTable(3, 851951401, '\u008E'));
            for (int c = 0; Columns != null && c < Columns.Size(); c++) {
                string d = (string)Columns.ElementAt(c);
                string e = this.GetCellValue(a, d);
                b.Append(ResponseParser.DecodeStringFromTable(3, 851951333, '<')).Append(MelmeTro.core.Utilities.HtmlEncode(e)).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.RADIANS), 4, 1094185830));
            }
            b.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EntryList), 2, 1094185811));
            return ObjectHelper.GetValueOr<object>(b, 591, 'ɸ');
        }

        /// <summary>
        /// All nodes matching the column name are joined into one string; a column format is
        /// applied only when both the format and the value are present.
        /// </summary>
        private string GetCellValue(ConfigNode a, string b) {
            string c = this.GetColumnFormat(b);
            string d = JoinValues(a.FindNodes(b, true));
            if (!ConfigParser.IsMissingValue(c) && !ConfigParser.IsMissingValue(d))
                d = FormatterBase.FormatValue(d, c);
            return d;
        }

        /// <summary>
        /// The local c records whether the default text is still needed; it is cleared only when a
        /// string is found in the context's entry.
        /// </summary>
        private void WriteDocumentHead(FeedContext a) {
            bool c;
            bbs.Append(ResponseParser.DecodeStringAlternate(0, 333537269, '«'));
            bbs.Append(ResponseParser.DecodeStringAlternate(3, 333537248, ','));
            c = true;
            if (a != null) {
                ConfigNode d = (ConfigNode)a.LookupEntry(ReturnValueCommand.DecodeTableEntry(1079500696, 25, 2, 1L));
                if (d != null) {
                    // Any exception while reading the entry is ignored; if it happens before the
                    // value is found, c stays true and the default text is written.
                    try {
                        string b = ConfigParser.EscapeText(d.GetString(ResponseParser.DecodeStringFromTable(7, 851951352, '9')));
                        if (b != null) {
                            c = false;
                            bbs.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(StringResolver.DecodeString(11L, null, 994172057, 1), b, ReturnValueCommand.DecodeTableEntry(1079497141, 16, 0, 0L), 'ƻ', 465));
                        }
                    } catch (System.Exception) {
                    }
                }
            }
            if (c)
                bbs.Append(StringResolver.DecodeString(7L, null, 994172042, 5));
            bbs.Append(DaemonDataSourceFactory.ResolveName('3', 2, 1485113347, typeof(MySqlValueConverter)));
            bbs.Append(DaemonDataSourceFactory.ResolveName('P', 3, 1485113463, typeof(EncryptorEventHandler)));
        }

        /// <summary>
        /// The order is head, table opening, header row on the first record only, then the data
        /// row, then flush.
        /// </summary>
        public override void RenderBody(FeedContext a, ConfigNode b) {
            if (!this.headerWritten) {
                this.WriteDocumentHead(a);
                this.headerWritten = true;
            }
            if (!tableOpen) {
                bbs.Append(DaemonDataSourceFactory.ResolveName('r', 6, 1485127231, typeof(IPositionSetter)));
                tableOpen = true;
            }
            // Columns is null only before the first record, so later records with other node names
            // do not add columns.
            if (Columns == null) {
                Columns = new MelmeTro.core.j2cs.JavaVector();
                bbs.Append(this.BuildHeaderRow(b));
            }
            bbs.Append(BuildDataRow(b));
            // Flushing per record lets the stream receive output as records arrive.
            FlushToStream(a);
        }

        /// <summary>
        /// The head is written even when no record was rendered, and closing table text is added
        /// only if a table was opened.
        /// </summary>
        public override void RenderFooter(FeedContext a) {
            if (!this.headerWritten) {
                this.WriteDocumentHead(a);
                this.headerWritten = true;
            }
            if (tableOpen)
                bbs.Append(MelmeTro.core.MIMEPart.DecodeString(null, 5, '\u000C', 278984641));
            // Resetting tableOpen lets a later RenderBody or RenderError open a new table.
            tableOpen = false;
            bbs.Append(ReturnValueCommand.DecodeTableEntry(1079497152, 25, 2, 7L));
            bbs.Append(ReturnValueCommand.DecodeTableEntry(1079497161, 5, 4, 6L));
            FlushToStream(a);
        }

        /// <summary>
        /// The buffer is ASCII-encoded; when the stream is null the text is discarded, because the
        /// buffer is still replaced.
        /// </summary>
        protected internal void FlushToStream(FeedContext a) {
            try {
                byte[] b = ByteConverter.EncodeAsciiBytes(ObjectHelper.GetValueOr<object>(bbs, 219, 'ì'));
                if (a.InputStream != null) {
                    a.InputStream.Write(b);
                    a.InputStream.Flush();
                }
                bbs = new MelmeTro.core.j2cs.ByteBuffer();
            } catch (System.Exception i) {
                throw new MelmeTro.MIRORELException(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.TDSSqlModifier), 0, 1094185754), QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('à', 3, 1485113453, typeof(nsoftware.core.IOpmlEvents)), ProtocolException.FormatException(i), 584, 606));
            }
        }

        /// <summary>
        /// A null vector returns the initial string b, a single value is returned escaped, and
        /// several values are comma-joined after b.
        /// </summary>
        private string JoinValues(MelmeTro.core.j2cs.JavaVector a) {
            string b = ResponseParser.DecodeStringAlternate(8, 333513050, '\u0003');
            if (a == null)
                return b;
            if (a.Size() == 1)
                return ConfigParser.EscapeText((string)a.ElementAt(0));
            for (int c = 0; c < a.Size(); c++) {
                if (c != 0)
                    b = MelmeTro.core.SQLBrokerSettingsBuilder.AppendValue<object, object>(b, (object)',', 'ǐ', 386) as string;
                // For example, two elements "a" and "b" give b + "a" + "," + "b", each element
                // first passed through ReplaceDelimited with ',' and '/'.
                b = QueryPreparationStatement.ConcatenateValues<string, string>(b, ConfigParser.ReplaceDelimited((string)a.ElementAt(c), new char[] { ',' }, '/'), 126, 104);
            }
            return b;
        }

        /// <summary>
        /// The exception's message is added to a fixed prefix, and both its code and the combined
        /// message are escaped; the table is left open for RenderFooter to close.
        /// </summary>
        public override void RenderError(FeedContext a, MelmeTro.MIRORELException b) {
            string c = ResponseParser.DecodeStringAlternate(0, 333513042, '6');
            c = QueryPreparationStatement.ConcatenateValues<string, string>(c, b.GetMessage(), 677, 691);
            if (!this.headerWritten) {
                this.WriteDocumentHead(a);
                this.headerWritten = true;
            }
            if (!tableOpen) {
                bbs.Append(MelmeTro.Formatters.toitalic.DecodeString(991538197, '\u000E', 1));
                tableOpen = true;
            }
            bbs.Append(MelmeTro.core.MIMEPart.DecodeString(null, 3, '\u0017', 278979485));
            bbs.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.UnionRowset), 2, 1094182755), ConfigParser.EscapeText(b.GetCode()), TDS.Core.TDS_Token.DecodeCachedString(typeof(SmimeSession), 8, 1094185834), '˫', 641));
            bbs.Append(ConditionNormalizer2.ConcatOrReplace<string, string, string>(ResponseParser.DecodeStringFromTable(8, 851951342, 'E'), ConfigParser.EscapeText(c), TDS.Core.TDS_Token.DecodeCachedString(typeof(ReaderSession), 5, 1094182683), '/', 69));
            FlushToStream(a);
        }

        /// <summary>
        /// The base handling runs first; the entry's value is set only when that entry exists.
        /// </summary>
        public override void RenderParameters(FeedContext a) {
            base.RenderParameters(a);
            if (a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(3, 1116040069, 4)) != null)
                a.GetEntry(MelmeTro.core.ConnectionOption.DecodeString(15, 1116040073, 8)).SetValue(ResponseParser.DecodeStringFromTable(0, 851952683, '¥'), ReturnValueCommand.DecodeTableEntry(1079494339, 26, 6, 1L));
            // ExcludeMarked is only ever switched on here, never back off.
            if (ConfigParser.ContainsValue(DaemonDataSourceFactory.ResolveName('¼', 6, 1485124112, typeof(EncryptedReadStream2)), a.ResultState))
                flags.ExcludeMarked = true;
        }

        /// <summary>
        /// Every flag starts false and Columns starts null, so the first RenderBody writes the
        /// head, the table opening and the header row.
        /// </summary>
        public HtmlDetailFormatter() {
            flags = new FormatterStateHolder.ConnectionStateFlags();
            tableOpen = false;
            bool a = false;
            flags.ExcludeMarked = a;
            this.headerWritten = false;
            base.Columns = null;
            columnNames = null;
            bbs = new MelmeTro.core.j2cs.ByteBuffer();
        }

        /// <summary>
        /// Runs once, before the type is first used.
        /// </summary>
        static HtmlDetailFormatter() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Returns null unless h XOR i equals 39, for example h = 0 and i = 39; otherwise b is cast
        /// to string and passed to Type.GetMethod with the remaining arguments.
        /// </summary>
        internal static System.Reflection.MethodInfo FindMethod<T0, T1, T2>(T0 a, T2 b, System.Reflection.BindingFlags c, T1 d, System.Reflection.CallingConventions e, System.Type[] f, System.Reflection.ParameterModifier[] g, short h, int i) where T0 : System.Type where T1 : System.Reflection.Binder where T2 : class {
            if (((h ^ i) - 39) != 0)
                return null;
            return a.GetMethod((string)(object)b, c, d, e, f, g);
        }
    }
}
