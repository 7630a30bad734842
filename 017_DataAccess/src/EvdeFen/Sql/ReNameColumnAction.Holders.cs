namespace EvdeFen.Sql
{
	partial class ReNameColumnAction
	{
		/// <summary>
		/// MySqlSessionConnector's state: the session's user and current database, and the daemon's
		/// settings, users and databases.
		/// </summary>
		internal sealed class MySqlSessionState
		{
			internal global::DataAccess.DatabaseInfoHolder DatabaseInfo;

			internal global::DataAccess.SessionSelector SessionSelector;
		}
	}
}
