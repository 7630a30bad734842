/*
 * Runs the shared query pipeline and publishes only the statement's affected-row count.
 */
using EvdeFen.Sql;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace App.Messaging
{
    internal sealed class NonQueryCommand : QueryCommandBase
    {
        protected internal override void ProcessResults(IResultSet resultSet)
        {
            ReportRowsAffected(resultSet);
        }
    }
}
