/*
 * Contract for splitting a query into an array of queries, given the connection.
 */
using EvdeFen.Sql;

namespace MelmeTro.core
{
    internal interface IQuerySlicer
    {
        SQLQuery[] SplitQuery(EvdeFenConnection dataConnection, SQLQuery query);
    }
}
