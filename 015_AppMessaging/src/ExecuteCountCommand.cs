/*
 * Runs the shared query pipeline and then publishes only the result's affected-row count, as one
 * pushed result.
 */
using EvdeFen.Sql;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace App.Messaging
{
    internal sealed class ExecuteCountCommand : QueryCommandBase
    {
        protected internal override void ProcessResults(IResultSet resultSet)
        {
            ReportRowsAffected(resultSet);
        }
    }
}
