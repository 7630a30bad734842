using EvdeFen.Sql;

namespace MelmeTro.core
{
    /// <summary>
    /// A data source the gateway daemons query: metadata, queries, procedures and SQL functions.
    /// </summary>
    public abstract partial class DaemonDataSource
    {
        private readonly string name;
        private readonly string description;

        protected DaemonDataSource()
        {
        }

        protected DaemonDataSource(string name, string description)
        {
            this.name = name;
            this.description = description;
        }

        public abstract void TestConnection();

        public abstract void Open();

        public abstract void Close();

        public abstract CatalogInfo[] GetCatalogs();

        public abstract SchemaInfo[] GetSchemas(string catalog);

        public abstract TableInfo[] GetTables(string catalog, string schema);

        public abstract TableInfo[] GetViews(string catalog, string schema);

        public abstract ColumnInfo[] GetColumns(string catalog, string schema, string table);

        public abstract SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure);

        public abstract SpInfo[] GetProcedures(string catalog, string schema);

        /// <summary>
        /// The foreign keys of the table; a source without key metadata has none.
        /// </summary>
        public virtual ForeignKeyInfo[] GetForeignKeys(string catalog, string schema, string table, int direction)
        {
            return new ForeignKeyInfo[0];
        }

        public abstract IResultSet ExecuteQuery(SqlParser query, QueryParameterCollection parameters, int behavior);

        public abstract int ExecuteNonQuery(SqlParser query, QueryParameterCollection parameters);

        public abstract IResultSet ExecuteSP(string procedure, QueryParameterCollection parameters);

        public abstract SqlParser NativeSQL(SqlParser query, QueryParameterCollection parameters);

        public abstract IBatchOperationMgr GetBatchOpMgr();

        /// <summary>
        /// Makes a SQL function known to the source; a source that evaluates no functions itself
        /// ignores it.
        /// </summary>
        public virtual void RegisterFunction(IFunction function)
        {
        }

        /// <summary>
        /// The function a formula calls, or null when this source cannot resolve it.
        /// </summary>
        public virtual IFunction ResolveFunction(SqlStatement statement, SqlFormulaColumn formula)
        {
            return null;
        }
    }
}
