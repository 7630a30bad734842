namespace DataAccess
{
    using System;
    using System.Collections;
    using MelmeTro;
    using MelmeTro.core.j2cs;

    /// <summary>
    /// Collects records as they arrive and writes the whole reply only in WriteClosing, so nothing
    /// reaches the stream until then.
    /// </summary>
    internal sealed class ReportWriter : IOperationListener, IEventSink
    {
        private MIRORELException error;
        private ByteBuffer buffer;
        public ConfigNode Session;
        private nsoftware.IPWorks.EOAuth.Ⴅ state;

        public ReportWriter()
        {
            this.state = new nsoftware.IPWorks.EOAuth.Ⴅ();
            this.state.Ⴗ = new JavaVector();
            this.buffer = new ByteBuffer();
            this.state.Ⴐ = new CommandBuilder();
            this.state.Ⴃ = new JavaHashtable();
            this.state.Ⴈ = null;
            this.Session = null;
        }

        /// <summary>
        /// Registration runs once per type, before any instance is created or used.
        /// </summary>
        static ReportWriter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        private void WriteOpenTag(string name)
        {
            this.buffer.Append('<').Append(name).Append(ResponseParser.DecodeStringFromTable(4, 851954656, '¡')).Append(MelmeTro.Formatters.toitalic.Ⴃ(991535825, 'y', 6)).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '¸', 278979740));
        }

        private void WriteHeader(FeedContext context)
        {
            this.buffer.Append(ResponseParser.DecodeStringFromTable(2, 851947669, '\u001A'));
            this.buffer.Append(ReturnValueCommand.DecodeTableEntry(1079388701, 7, 5, 7L)).Append(StringResolver.DecodeString(6L, null, 994161613, 5)).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 7, '\u0012', 278979731)).Append(ReturnValueCommand.DecodeTableEntry(1079388734, 22, 8, 12L));
        }

        private void WriteCloseTag(string name)
        {
            this.buffer.Append(ReturnValueCommand.DecodeTableEntry(1079453568, 20, 3, 15L)).Append(name).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.JoinFormatter), 6, 1094168029));
        }

        private void WriteFooter()
        {
            this.buffer.Append(DaemonDataSourceFactory.ResolveName('>', 2, 1485111352, typeof(PayloadDecryptor)));
        }

        public void OnEvent(FeedContext context, ConfigNode entry)
        {
            // Stores a deep copy so later changes to the entry by the caller cannot alter a record
            // that is already queued.
            this.state.Ⴗ.Add(ConfigNode.DeepCopy(entry, false));
        }

        public void WriteClosing(FeedContext context)
        {
            this.WriteHeader(context);
            // A recorded error replaces the record list entirely, even if records were queued
            // before the error arrived.
            if (this.error != null)
            {
                this.WriteErrorBody();
            }
            else
            {
                string elementName = QueryPreparationStatement.ConcatenateValues<string, string>(MessageBuilder.StripExtension(), TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.INetcodeEvents), 6, 1094126583), 655, 665);
                this.WriteOpenTag(elementName);
                for (int index = 0; index < this.state.Ⴗ.Size(); index++)
                {
                    this.WriteItem((ConfigNode)this.state.Ⴗ.Get(index));
                }
                this.WriteCloseTag(elementName);
            }
            // The footer and the flush run on both the error and the record paths.
            this.WriteFooter();
            this.Flush(context);
        }

        private void Flush(FeedContext context)
        {
            try
            {
                // The whole buffer is encoded and written in one call, so the caller gets either
                // the full reply or an MIRORELException.
                byte[] data = ByteConverter.EncodeAsciiBytes(ValueConverter.GetValueOr<object>(this.buffer, 196, 'ó')) as byte[];
                object stream = context.InputStream;
                // Bytes are written only when the context's InputStream is a CoreStream. Any other
                // object leaves the reply unwritten without an error.
                if (stream as CoreStream != null)
                {
                    (stream as CoreStream).Write(data);
                    ((CoreStream)stream).Flush();
                }
            }
            catch (Exception ex)
            {
                // Any failure while encoding or writing is rethrown as an MIRORELException carrying
                // the original exception's text.
                throw new MIRORELException(ReturnValueCommand.DecodeTableEntry(1079388704, 10, 4, 4L), QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(1, 1116041739, 4), ProtocolException.FormatException(ex), 397, 411));
            }
        }

        public void WriteError(FeedContext context, MIRORELException exception)
        {
            // Only records the exception. The error element is produced later by WriteClosing, and
            // a second call overwrites the first.
            this.error = exception;
        }

        private void WriteItem(ConfigNode node)
        {
            this.buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(FileRecord), 1, 1094126575));
            ArrayList fields = node.GetValueList(ResponseParser.DecodeStringFromTable(0, 851956680, 'R'));
            // Only a non-empty list is passed to the helper; an empty list skips straight to the
            // loop, which then writes no fields.
            if ((fields as JavaVector).Size() > 0)
            {
                EvdeFen.Sql.SqlMemoryQueryStatement.Ⴐ<ArrayList>(fields as JavaVector, 339, 373);
            }
            for (int index = 0; index < (fields as JavaVector).Size(); index++)
            {
                this.buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.regexmatch), 3, 1094126566)).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseOperator), 3, 1094126495));
                string field = (string)((JavaVector)fields).Get(index);
                int colon = Sha256Variant.IndexOfChar<string>(field, ':', 648, 766);
                // The check is greater than zero, so a colon in the first position adds no
                // namespace declaration and the name is written unchanged.
                if (colon > 0)
                {
                    string prefix = MelmeTro.core.j2cs.Converter.GetSubstring(field, 0, colon);
                    // The prefix is looked up on the record itself. A missing mapping falls back
                    // to a fixed value, so a declaration is always written for a prefixed field.
                    string namespaceUri = node.LookupString(prefix) as string;
                    if (namespaceUri == null)
                    {
                        namespaceUri = nsoftware.IPWorks.ECertMgr.Ⴍ(10, 0, 675267345);
                    }
                    this.buffer.Append(ReturnValueCommand.DecodeTableEntry(1079453631, 21, 7, 15L)).Append(prefix).Append(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '\u009C', 278967235)).Append(namespaceUri).Append(StringResolver.DecodeString(7L, null, 994161532, 4));
                }
                this.buffer.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(ConnectionSettings2), 6, 1094168029)).Append(field).Append(MelmeTro.core.ConnectionOption.DecodeString(12, 1116043914, 8));
                // Values are indexed from 1 up to and including CountChildren, so a field with no
                // values writes only its wrapper.
                for (int i = 1; i <= node.CountChildren(field); i++)
                {
                    // Each value is escaped before it is appended, so markup characters in the
                    // data cannot break the element.
                    string value = ConfigParser.EscapeText(node.GetValueAt(field, i));
                    this.buffer.Append(ResponseParser.DecodeStringFromTable(1, 851945177, 'a')).Append(value).Append(DaemonDataSourceFactory.ResolveName('\u0014', 2, 1485111323, typeof(EvdeFen.Sql.IRelationalDataAccess)));
                }
                this.buffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 3, 675267391));
            }
            // Reads the object assigned in Prepare; when none was assigned, no column elements are
            // written.
            if (this.state.Ⴈ != null && this.state.Ⴈ.ColumnValues != null)
            {
                // Extra column elements are written only when there is exactly one column and its
                // Password equals the expected value. In every other case this block adds nothing.
                if (this.state.Ⴈ.ColumnValues.Size() == 1 && SmpSessionTable.KeysEqual<string, string>(((SessionOptions)this.state.Ⴈ.ColumnValues.Get(0)).Password, ResponseParser.DecodeStringFromTable(3, 851956683, 'Ø'), '\u034F', '\u0321'))
                {
                    for (int index = 0; index < this.state.Ⴈ.ColumnValues.Size(); index++)
                    {
                        SessionOptions column = (SessionOptions)this.state.Ⴈ.ColumnValues.Get(index);
                        string columnName = column.TraceLevel;
                        // The TraceLevel name is used unless it is null or the helper returns 0
                        // for it, in which case Password serves as the column name.
                        if (columnName == null || execmodel.ExistsExecutor.ParseOrLength<string>(columnName, '\u0361', '\u0355') == 0)
                        {
                            columnName = column.Password;
                        }
                        if (StringMatcher2.Ⴀ<string, string>(columnName, ReturnValueCommand.DecodeTableEntry(1079453600, 31, 2, 14L), '\u03C0', '\u03A1'))
                        {
                            // When the matcher accepts the name, it is cut to end one position
                            // before the value the helper returns.
                            columnName = MelmeTro.core.j2cs.Converter.GetSubstring(columnName, 0, execmodel.ExistsExecutor.ParseOrLength<string>(columnName, '\u018B', '\u01BF') - 1);
                        }
                        for (int i = 1; i <= node.CountChildren(StringCleaner.ToLower<string>(columnName, '\u02AC', '\u02B6')); i++)
                        {
                            string value = ConfigParser.EscapeText(node.GetValueAt(StringCleaner.ToLower<string>(columnName, '\u03D0', '\u03CA'), i));
                            this.buffer.Append(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 4, 675264709)).Append(columnName).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.IBulkTransfer), 0, 1094168027)).Append(value).Append(ReturnValueCommand.DecodeTableEntry(1079453574, 11, 5, 14L)).Append(columnName).Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlMemoryQueryStatement), 0, 1094168027));
                        }
                    }
                }
            }
            this.buffer.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'u', 278981200));
        }

        private void WriteErrorBody()
        {
            string label = MelmeTro.core.MIMEPart.Ⴃ(null, 3, '¡', 278981280);
            if (ConfigParser.EqualsIgnoreCase(ResponseParser.DecodeStringAlternate(3, 333539400, ','), this.error.GetCode()) || ConfigParser.EqualsIgnoreCase(TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.platform), 6, 1094126482), this.error.GetCode()))
            {
                label = ResponseParser.DecodeStringAlternate(8, 333539395, 'Ê');
            }
            this.buffer.Append(StringResolver.DecodeString(13L, null, 994170455, 6)).Append(StringResolver.DecodeString(2L, null, 994170438, 6)).Append(label).Append(ReturnValueCommand.DecodeTableEntry(1079388752, 27, 8, 15L)).Append(ReturnValueCommand.DecodeTableEntry(1079388742, 24, 1, 5L)).Append(ConfigParser.EscapeText(ProtocolException.FormatException(this.error))).Append(MelmeTro.Formatters.toitalic.Ⴃ(991536739, 'Æ', 0)).Append(MelmeTro.Formatters.toitalic.Ⴃ(991536754, '\u0014', 0)).Append(ValueConverter.GetValueOr<object>(this.error, 445, 'Ɗ')).Append(ResponseParser.DecodeStringFromTable(6, 851945172, 'X')).Append(ResponseParser.DecodeStringFromTable(3, 851945189, 'æ'));
        }

        public void Prepare(FeedContext context)
        {
            // The session is taken from the first entry only once; later calls keep the same
            // session.
            if (this.Session == null)
            {
                this.Session = context.GetFirstEntry();
            }
            // Paged results take precedence. The named collection in the session is consulted only
            // when there are no pages.
            if (context.ResultState.Scopes.Count() > 0)
            {
                PageNode page = (PageNode)context.ResultState.Scopes.Peek();
                // A null page leaves the previously assigned builder in place.
                if (page != null)
                {
                    this.state.Ⴈ = (QueryBuilder)page.GetPage();
                }
            }
            else
            {
                string collectionName = this.Session.TryGetValue(DaemonDataSourceFactory.ResolveName('ü', 3, 1485127332, typeof(EvdeFen.Sql.SQLWarning)), false) as string;
                // If the session has no collection name, the builder stays as it was, which is
                // null for a new writer.
                if (collectionName != null)
                {
                    this.state.Ⴈ = (QueryBuilder)context.ResultState.Queries.Get(collectionName);
                }
            }
        }

        /// <summary>
        /// Forwards directly to Socket.IOControl and returns its byte count. The key and seed
        /// arguments are not read.
        /// </summary>
        internal static int ControlSocket<T0>(T0 socket, int ioControlCode, byte[] optionInValue, byte[] optionOutValue, char key, short seed) where T0 : System.Net.Sockets.Socket
        {
            return socket.IOControl(ioControlCode, optionInValue, optionOutValue);
        }
    }
}
