using EvdeFen.Sql;

namespace App.Messaging
{
    /// <summary>
    /// What the parts of a query plan ask of the engine that runs it: its connection and data
    /// access, a row source per table, and the running of a SELECT.
    /// </summary>
    internal interface QueryContext
    {
        IDataConnection GetConnection();

        IDataAccess GetDataAccess();

        IJoinSource CreateSource(SqlStatement statement, SqlTable table, JoinType joinType);

        void LogExecutingQuery(string query);

        IResultSet ExecuteSelect(SqlQueryStatement statement, QueryParameterCollection parameters, int maxRows, SqlValueCache cache);
    }
}
