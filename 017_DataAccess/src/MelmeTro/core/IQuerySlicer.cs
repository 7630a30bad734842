/*
 * Splits one SQL query into an array of queries for a given connection.
 */
using EvdeFen.Sql;

namespace MelmeTro.core
{
    public interface IQuerySlicer
    {
        SQLQuery[] SplitQuery(EvdeFenConnection dataConnection, SQLQuery query);
    }
}
