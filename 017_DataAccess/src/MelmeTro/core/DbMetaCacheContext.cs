using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// The connection chain's database metadata cache, over the connection's logging layer: 015's
	/// CachingDataAccess (same place in ConnectionBase's metadata chain, over its LoggingDataAccess)
	/// under 017's name.
	/// </summary>
	internal sealed class DbMetaCacheContext : App.Messaging.CachingDataAccess
	{
		public DbMetaCacheContext(IDataConnection connection, IDataAccess next) : base(connection, next)
		{
		}
	}
}
