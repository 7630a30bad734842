/*
 * Constructs a SymmetricStream with the value 10 and no flags, and nests a holder for a connection
 * and its result set.
 */
namespace DataAccess
{
    internal sealed class ReportFormatter : SymmetricStream
    {
        internal sealed class ConnectionContext
        {
            /// <summary>
            /// Both fields are assembly-visible and start unset.
            /// </summary>
            internal MelmeTro.core.ICoreConnection Connection;
            internal EvdeFen.Sql.IResultSet ResultSet;

            internal ConnectionContext()
            {
            }
        }

        public ReportFormatter(object portNumber, object connectionString) : base(portNumber, connectionString, 10)
        {
        }

        static ReportFormatter()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
    }
}
