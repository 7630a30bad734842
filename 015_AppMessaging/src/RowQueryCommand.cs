/*
 * Runs the query pipeline and pushes each returned row as a result.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
    internal sealed class RowQueryCommand : QueryCommandBase
    {
        protected internal override void ProcessResults(IResultSet resultSet)
        {
            FillRows(resultSet);
        }
    }
}
