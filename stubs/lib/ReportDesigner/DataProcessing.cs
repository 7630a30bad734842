// Stand-in for types of Microsoft.ReportingServices.DataProcessing (Reporting Services' data extension
// interfaces, Microsoft.ReportingServices.Interfaces.dll), which can't be had here: the kind of a report
// query's command, and the command and connection a query designer is given, with only the members read.

namespace Microsoft.ReportingServices.DataProcessing
{
	public enum CommandType
	{
		Text = 1,
		StoredProcedure = 4,
		TableDirect = 512
	}

	public interface IDbConnection
	{
		string ConnectionString { get; set; }
	}

	public interface IDbCommand
	{
		string CommandText { get; set; }

		int CommandTimeout { get; set; }

		CommandType CommandType { get; set; }
	}
}
