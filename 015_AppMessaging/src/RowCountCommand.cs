/*
 * Another command that runs the query pipeline and reports just the result's affected-row count.
 */
using EvdeFen.Sql;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace App.Messaging
{
    internal sealed class RowCountCommand : QueryCommandBase
    {
        protected internal override void ProcessResults(IResultSet resultSet)
        {
            ReportRowsAffected(resultSet);
        }
    }
}
