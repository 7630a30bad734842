using EvdeFen.Sql;


namespace App.Messaging
{
	/// <summary>
	/// This class runs the rewritten query through a logging query executor.
	/// </summary>
	internal abstract class DefaultQueryRewriter : AggregateQueryRewriter
	{
		protected DefaultQueryRewriter(SqlQueryStatement sql, IFunctionResolver resolver)
			: base(sql, resolver)
		{
		}

		protected override QueryContext CreateExecutor(IDataConnection hj, IDataAccess bfs, SqlQueryStatement sql)
		{
			// Every rewritten query runs through a LoggingQueryExecutor.
			return new LoggingQueryExecutor(hj, bfs, sql);
		}
	}

}
