/*
 * SyncSession2 builds a request from a row and reports failures from the events that follow.
 * Initialize stores the sink, joins the row's formatted values with a separator, passes the joined
 * text on, forwards options around ConnectSource, and then writes out any buffered messages.
 * RaiseEvent can turn code-2 events into failures, and OnFailure buffers a message when the
 * target's limit is 3 and always forwards it to the stored sink. Initialize must run before
 * RaiseEvent, FlushSession or OnFailure, because they use holder.State, values and pendingRow.
 */
namespace DataAccess {
    internal sealed class SyncSession2 : QueryExecutor4 {
        private ObjectFormatter values;

        private ByteBuffer6 buffer;

        private UriPathFormula.StateHolder holder;

        /// <summary>
        /// Runs once for the type, before the first instance is created or a static member is used.
        /// </summary>
        static SyncSession2() {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public SyncSession2(object a, object b) : base(a, b) {
            buffer = new ByteBuffer6();
        }

        public void Initialize(EncryptDataInfoSink sink, ObjectFormatter values, ObjectFormatter row) {
            // The as cast leaves a non-null sink unchanged, so a null sink here makes FlushSession
            // and OnFailure fail later.
            holder.State = (sink as EncryptDataInfoSink);
            this.values = values;
            pendingRow = row;
            ByteBuffer6 names = new ByteBuffer6();
            int index = 0;
            // The separator is added only before the second and later values, so the values a, b
            // and c give "a", separator, "b", separator, "c", and an empty row gives empty text.
            while (index < pendingRow.ReadSize()) {
                if (names.GetLength() > 0) {
                    names.AppendText(nsoftware.IPWorks.ECertMgr.DecodeString(7, 7, 675265677));
                }
                names.AppendText(pendingRow.FormatValue(index));
                index++;
            }
            ReadValue2(names.GetText());
            SetPosition(2);
            // Clearing here means WriteBuffered writes only the messages that OnFailure collects
            // during this connection.
            buffer.Clear();
            ForwardOptionTwo(ReadStringOption(MelmeTro.Formatters.toitalic.DecodeString(991510224, 'å', 0), names.GetText()));
            ForwardIntPair(0, 0);
            ConnectSource();
            ForwardIntPair(100, 0);
            ForwardOptionTwo(ResponseParser.DecodeStringFromTable(0, 851905490, 'ç'));
            WriteBuffered();
        }

        private void WriteBuffered() {
            // Fixed text is parsed first and the collected messages second; clearing afterwards
            // stops them from being written again.
            ParseEntries(nsoftware.IPWorks.ECertMgr.DecodeString(6, 8, 675241918));
            ParseEntries(buffer.GetText());
            buffer.Clear();
        }

        protected internal override void RaiseEvent(int code, string name, string value, string prefix, string uri) {
            // The length is counted in encoded bytes, not characters.
            ForwardLongValue(StringDecoder.EncodeToBytesRaw(name).Length, 0);
            base.RaiseEvent(code, name, value, prefix, uri);
            // When the row has this label, only code 2 with target 1 is reported. Otherwise, code
            // 2 is reported once the name's executor is finished, using the column named by
            // GetBaseText.
            if (pendingRow.WriteLabel(ResponseParser.DecodeStringAlternate(8, 333515560, '¥')) != -1) {
                if (code == 2 && GetTarget() == 1) {
                    string result = values.FormatValue(pendingRow.WriteLabel(ResponseParser.DecodeStringAlternate(7, 333515559, 'Ï'))) as string;
                    ForwardOptionTwo(ReadStringOption(nsoftware.IPWorks.ECertMgr.DecodeString(13, 7, 675241940), result));
                    OnFailure(0, result);
                }
            } else if (code == 2) {
                if (((QueryExecutor3)GetNameText()).IsFinished()) {
                    string result = (string)values.FormatValue(pendingRow.WriteLabel(GetBaseText()));
                    ForwardOptionTwo(ReadTripleOption(TDS.Core.TDS_Token.DecodeCachedString(typeof(IStringResolver), 8, 1094151912), GetBaseText(), result));
                    OnFailure(0, result);
                }
            }
        }

        protected internal override void FlushSession() {
            base.FlushSession();
            holder.State.FlushSession();
        }

        protected internal override void OnFailure(int code, string message) {
            // Messages are kept for WriteBuffered only when the target's limit is 3.
            if (((OptionParser)this).GetTarget() != null && ((OptionParser)this).GetTarget().GetLimit() == 3) {
                buffer.AppendText(message);
            }
            holder.State.OnFailure(code, message);
        }

        internal sealed class QueryState {
            internal int Index;
            internal EvdeFen.Sql.SQLQuery[] Queries;
            internal MelmeTro.core.IPageProvider PageProvider;
            internal EvdeFen.Sql.QueryParameterCollection Parameters;
            internal int Count;
            internal string Text;
            internal MelmeTro.core.j2cs.JavaHashtable Lookup;

            internal QueryState() {
            }
        }
    }
}
