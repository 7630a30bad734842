using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// A connection of the engine, as its statements, result sets and converters use it beyond
	/// IDataConnection: property and option reads with defaults, the type converters of the client
	/// and the server, the caching data context and the last results.
	/// </summary>
	public interface ICoreConnection : IDataConnection
	{
		IDataAccess GetCacheDataContext(bool enableCache);

		bool GetConnectionPropertyAsBoolean(string name, bool defaultValue);

		CoreTypeConverter GetClientTypeConverter();

		CoreTypeConverter GetServerTypeConverter();

		LastResults GetLastResults();
	}
}
