/*
 * Sends the current query unchanged to the connection's data access layer, with the handler's
 * parameters, command type and behavior.
 */
namespace App.Messaging {
	/// <summary>
	/// Executes a command.
	/// </summary>
	internal sealed class DirectQueryHandler : SelectExecutor
	{
		protected internal override EvdeFen.Sql.IResultSet CreateResultSet()
		{
			EvdeFen.Sql.IDataAccess dataAccess = Connection.GetDataAccess();
			return dataAccess.ExecuteQuery(new EvdeFen.Sql.SQLQuery(Query, GetCommandType(), null, null), Parameters, GetBehavior());
		}
	}
}
