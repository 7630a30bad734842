/*
 * Holds a connection and a result set, optionally swaps the set for a paged wrapper, and hands
 * back whichever set is current. Call WithPaging before Build, because Build returns the set the
 * context holds at that moment.
 */
using DataAccess;
using EvdeFen.Sql;

namespace MelmeTro.core
{
    public class ResultSetBuilder
    {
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
                // The buffer is sized before the paged set replaces the original, so if this call
                // throws, the context keeps the original reader.
                memPage.CreatePageBuffer(cacheSize);
                context.ResultSet = memPage as IResultSet;
            }
            return this as ResultSetBuilder;
        }

        public IResultSet Build() => context.ResultSet as IResultSet;
    }

}
