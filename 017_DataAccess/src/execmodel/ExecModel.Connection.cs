using EvdeFen.Sql;

namespace execmodel
{
	internal partial class ExecModel
	{
		/// <summary>
		/// The chain of 017's connection (the gateway's DaemonDataConnection or the preparer's
		/// ConnectionWrapper, no ConnectionBase): its data context without a cache.
		/// </summary>
		public override IDataAccess GetDataAccess()
		{
			return ((MelmeTro.core.ICoreConnection)GetConnection()).GetCacheDataContext(false);
		}

		/// <summary>
		/// Logs through the connection's logger, as 017's connection logs its messages.
		/// </summary>
		public override void LogExecutingQuery(string query)
		{
			ILogger logger = GetConnection().GetLogger();
			if (logger != null)
			{
				logger.Log(3, "", App.Messaging.ResourceMessages.Format("Executing query: [{0}].", new object[] { query }));
			}
		}
	}
}
