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
            // The logger is taken once here, so connection must not be null.
            logger = connection.GetLogger();
        }

        public virtual int GetRecordCount()
        {
            // Counts come from the wrapped set, so it must be a ConnectedResultSet or this cast
            // throws.
            int count = ((ConnectedResultSet)_innerRS).GetRecordCount();
            return count;
        }
    }
}
