namespace App.Messaging {
	/// <summary>
	/// Executes the statement through the data access layer.
	/// </summary>
	internal sealed class RawQueryHandler : StatementBase
	{
		protected internal override EvdeFen.Sql.IResultSet ExecuteCore()
		{
			EvdeFen.Sql.SQLQuery query = new EvdeFen.Sql.SQLQuery(Query, CommandType, (string)null, (string)null);
			return Connection.GetDataAccess().ExecuteQuery(query, Parameters, Behavior);
		}
	}
}
