/*
 * Wraps an IDataAccess and forwards calls to it. When no inner access was given it answers with
 * fixed defaults: auto-commit reports true, the isolation level is 0, catalog and schema lists are
 * empty and queries return null. Table, view, column and procedure lookups call the inner access
 * without that check. GetNext hands out the inner access, so callers such as ExecuteQueryOperation
 * can run queries on it directly.
 */
using EvdeFen.Sql;
using EvdeFen.Util;

namespace App.Messaging
{

    internal class DataAccessWrapper : EvdeFen.Sql.IDataAccess
    {

        private ConnectionBase m_conn;
        private EvdeFen.Sql.IDataAccess m_da;

        /// <summary>
        /// Taken from the connection at construction; it stays null with the single-argument
        /// constructor or a null connection.
        /// </summary>
        private EvdeFen.Sql.ILogger m_Logger;

        public DataAccessWrapper(EvdeFen.Sql.IDataConnection conn, EvdeFen.Sql.IDataAccess da)
        {
            // The cast throws if a non-null connection is not a ConnectionBase; a null connection
            // leaves m_conn and the logger null.
            m_conn = (ConnectionBase)conn;
            m_Logger = m_conn == null ? null : m_conn.GetLogger();
            m_da = da;
        }

        /// <summary>
        /// Leaves m_conn null, so SetConnection must be called before GetDbOption.
        /// </summary>
        public DataAccessWrapper(EvdeFen.Sql.IDataAccess da)
        {
            m_da = da;
        }

        public DbOption GetDbOption()
        {
            return ((ConnectionBase)m_conn).CreateDbOption();
        }

        public void SetConnection(IDataConnection conn)
        {
            m_conn = (ConnectionBase)conn;
        }

        public bool GetAutoCommit()
        {
            // With no inner access, the wrapper reports auto-commit as on.
            return m_da == null || m_da.GetAutoCommit();
        }

        public void SetAutoCommit(bool autoCommit)
        {
            if (m_da != null)
            {
                m_da.SetAutoCommit(autoCommit);
            }
        }

        public void BeginTransaction()
        {
            if (m_da != null)
            {
                m_da.BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            if (m_da != null)
            {
                m_da.CommitTransaction();
            }
        }

        public void RollbackTransaction()
        {
            if (m_da != null)
            {
                m_da.RollbackTransaction();
            }
        }

        public int GetIsolationLevel()
        {
            if (m_da != null)
            {
                return m_da.GetIsolationLevel();
            }
            else {
                return 0;
            }
        }

        public void SetIsolationLevel(int level)
        {
            if (m_da != null)
            {
                m_da.SetIsolationLevel(level);
            }
        }

        /// <summary>
        /// Does nothing; the inner access is not reset.
        /// </summary>
        public void Reset()
        {
        }

        public string[] GetCatalogs()
        {
            if (m_da != null)
            {
                return m_da.GetCatalogs();
            }
            return new string[0];
        }

        public SchemaInfo[] GetSchemas(string catalog)
        {
            if (m_da != null)
            {
                return m_da.GetSchemas(catalog);
            }
            return new SchemaInfo[0];
        }


        public TableInfo[] GetTables(string catalog, string schema, string tableName)
        {
            // Passes null in place of tableName, so the inner access gets no table-name filter;
            // GetViews and GetProcedures do the same with their name argument.
            return m_da.GetTables(catalog, schema, null);
        }

        public TableInfo[] GetViews(string catalog, string schema, string tableName)
        {
            return m_da.GetViews(catalog, schema, null);
        }

        public ColumnInfo[] GetColumns(string catalog, string schema, string tableName)
        {
            return m_da.GetColumns(catalog, schema, tableName);
        }

        /// <summary>
        /// Always empty; the inner access is never asked for indexes.
        /// </summary>
        public IndexInfo[] GetIndexes(string catalog, string schema, string tableName)
        {
            return new IndexInfo[0];
        }

        public SpInfo[] GetProcedures(string catalog, string schema, string procName)
        {
            return m_da.GetProcedures(catalog, schema, null);
        }

        public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procName)
        {
            return m_da.GetProcedureParameters(catalog, schema, procName);
        }

        /// <summary>
        /// Returns null when there is no inner access, so callers must handle a null result set.
        /// </summary>
        public IResultSet PrepareQuery(SQLQuery query)
        {
            if (m_da != null)
            {
                return m_da.PrepareQuery(query);
            }
            return null;
        }

        public EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.SQLQuery query, EvdeFen.Sql.QueryParameterCollection paramCollection, int executeFlag)
        {
            if (m_da != null)
            {
                return m_da.ExecuteQuery(query, paramCollection, executeFlag);
            }
            return null;
        }

        public void TestConnection()
        {
            if (m_da != null)
            {
                m_da.TestConnection();
            }
        }

        public void Connect()
        {
            if (m_da != null)
            {
                m_da.Connect();
            }
        }

        public void Disconnect()
        {
            if (m_da != null)
            {
                m_da.Disconnect();
            }
        }

        /// <summary>
        /// Returns the wrapped access; ExecuteQueryOperation runs its query on it in place of this
        /// wrapper when it is non-null.
        /// </summary>
        public EvdeFen.Sql.IDataAccess GetNext()
        {
            return m_da;
        }
    }
}
