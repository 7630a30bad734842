using EvdeFen.Sql;

namespace execmodel
{
    /// <summary>
    /// A data access the execution model runs pushed-down statements on: the next access in the
    /// chain, its connection and options, and a query statement run with a correlation map on a
    /// table.
    /// </summary>
    public interface IDataAccessExt
    {
        IDataAccess GetNext();
        IDataConnection DataConnection();
        ExecModelOptions Options();
        IResultSet ExecuteQueryStatement(SqlQueryStatement statement, QueryParameterCollection parameters, int behavior, CorrelationMap correlations, SqlTable table);
    }
}
