/*
 * Copies column and row entries from this writer's internal formatters into two formatters that
 * the caller supplies, forwarding a labelled trace of each step through the base class.
 * WriteRecords first resets both its own state and the caller's formatters, then calls
 * ConnectSource. After that it reads the column formatter and the row context formatter in turn,
 * and it finishes by forwarding one closing string.
 */
namespace DataAccess
{
    internal sealed class RecordWriter7 : DataAccess.QueryExecutor4
    {

        private DataAccess.ObjectFormatter columns;

        private DataAccess.ByteBuffer6 columnText;

        private DataAccess.ByteBuffer6 rowText;

        private bool inColumns;

        private bool inRow;

        private bool finished;

        private RpcRequestHandler.RpcContext rowContext;

        static RecordWriter7()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public RecordWriter7(object a, object b)
            : base(a, b)
        {
            // The buffers and formatters are created once here. WriteRecords resets and reuses
            // them on each call rather than replacing them.
            this.columns = new DataAccess.ObjectFormatter();
            this.columnText = new DataAccess.ByteBuffer6();
            this.rowText = new DataAccess.ByteBuffer6();
            this.rowContext.Context = new DataAccess.ObjectFormatter();
        }

        public void WriteRecords(DataAccess.ObjectFormatter a, DataAccess.ObjectFormatter b)
        {
            base.ForwardOptionTwo(MelmeTro.core.ConnectionOption.DecodeString(7, 1116070509, 3));
            // Clearing every buffer and lowering every flag first means a repeated call starts
            // empty instead of adding to the previous call's output.
            this.columnText.Clear();
            this.rowText.Clear();
            this.columns.Reset();
            this.rowContext.Context.Reset();
            this.inColumns = false;
            this.inRow = false;
            this.finished = false;
            // The caller's formatters are reset as well, so on return they hold only the names
            // written by this call.
            a.Reset();
            b.Reset();
            // The 0 and 100 pairs come before and after ConnectSource. The sizes read below are
            // taken only after it returns.
            this.ForwardIntPair(0, 0);
            this.ConnectSource();
            this.ForwardIntPair(100, 0);
            base.ForwardOptionTwo(this.ReadIdOption(DaemonDataSourceFactory.ResolveName('÷', 8, 1485159341, typeof(QueryTableVisitor)), this.columns.ReadSize()));
            // ReadSize is read again on every pass. With a size of 2, a receives two names, and
            // the loop forwards four strings: an indexed label and then the value, for each index.
            for (int c = 0; c < this.columns.ReadSize(); c++)
            {
                a.WriteName(this.columns.FormatValue(c));
                base.ForwardOptionTwo(this.ReadIdOption(ResponseParser.DecodeStringFromTable(0, 851903689, 'X'), c));
                base.ForwardOptionTwo(this.columns.FormatValue(c));
            }
            base.ForwardOptionTwo(this.ReadIdOption(TDS.Core.TDS_Token.DecodeCachedString(typeof(WeekStartFormula), 1, 1094151517), this.rowContext.Context.ReadSize()));
            // Same pattern for the row context entries, which are written into b.
            for (int c = 0; c < this.rowContext.Context.ReadSize(); c++)
            {
                b.WriteName(this.rowContext.Context.FormatValue(c));
                base.ForwardOptionTwo(this.ReadIdOption(ReturnValueCommand.DecodeTableEntry(1079316292, 26, 8, 2L), c));
                base.ForwardOptionTwo(this.rowContext.Context.FormatValue(c));
            }
            base.ForwardOptionTwo(DaemonDataSourceFactory.ResolveName('³', 7, 1485159300, typeof(InflateReader)));
        }
    }
}
