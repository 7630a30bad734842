/*
 * Wraps a connection and a starting result set, optionally swaps that set for a paged one, and
 * hands back whichever set is current. Calls go in order: constructor, then WithPaging if needed,
 * then Build. The second namespace declares an abstract connected result set that holds a
 * connection, its logger and per-row state, and forwards record counting to the set it wraps.
 */
using DataAccess;
using EvdeFen.Sql;

namespace MelmeTro.core
{
    public class ResultSetBuilder
    {
        /// <summary>
        /// Holds the connection and the current result set; WithPaging may replace ResultSet, and
        /// Build returns whatever is there at that moment.
        /// </summary>
        private ReportFormatter.ConnectionContext context = new ReportFormatter.ConnectionContext();

        public ResultSetBuilder(ICoreConnection connection, IResultSet rs)
        {
            context.Connection = connection;
            context.ResultSet = rs as IResultSet;
        }

        public ResultSetBuilder WithPaging(IPageProvider pageProvider, int cacheSize)
        {
            // Paging applies only when the current set is an MirorelItemReader; any other set passes
            // through unchanged.
            if (context.ResultSet is MirorelItemReader is_result)
            {
                PagedResultSet memPage = new PagedResultSet(context.Connection, pageProvider, is_result);
                // The buffer is created before the swap, so Build never returns a paged set whose
                // buffer is missing.
                memPage.CreatePageBuffer(cacheSize);
                context.ResultSet = memPage as IResultSet;
            }
            // Returns the same instance so calls chain, e.g. new ResultSetBuilder(c,
            // rs).WithPaging(p, 50).Build().
            return this as ResultSetBuilder;
        }

        public IResultSet Build() => context.ResultSet as IResultSet;
    }

}

namespace DataAccess
{
    abstract class ConnectedResultSet : EvdeFen.Sql.ResultSetBase
    {
        protected internal MelmeTro.core.ICoreConnection connection;
        protected internal EvdeFen.Sql.ILogger logger;

        internal EvdeFen.Sql.ColumnInfo[] columns;
        internal bool isInitialized;
        internal MelmeTro.core.IBinaryDataOperation binaryOperation;
        internal MelmeTro.core.j2cs.CoreStream stream;
        internal object[] rowValues;
        internal MelmeTro.core.IPageProvider pageProvider;

        protected internal ConnectedResultSet(MelmeTro.core.ICoreConnection connection, ConnectedResultSet innerResultSet) : base(innerResultSet)
        {
            this.connection = connection;
            // The logger is fetched once here; a null connection throws NullReferenceException at
            // this line.
            logger = connection.GetLogger();
        }

        public virtual int GetRecordCount()
        {
            // The cast requires the wrapped set to be a ConnectedResultSet, else
            // InvalidCastException; the count is forwarded down the chain of wrapped sets.
            int count = ((ConnectedResultSet)_innerRS).GetRecordCount();
            return count;
        }
    }
}
