using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// The data context of the CSV driver that SELECT ... INTO writes through (SelectIntoCommand,
	/// when the INTO location names that driver): a whole engine that exists nowhere, whose driver
	/// name, file location and connection properties are all hidden strings, and that nothing else
	/// creates. Only the form its creator calls stands here, a ProxyIDataAccess passing every call
	/// on to the next context it is given (SelectIntoCommand gives none); the branch stops before it,
	/// at the hidden driver name.
	/// </summary>
	internal sealed class CSVDbContext : ProxyIDataAccess
	{
		public CSVDbContext(IDataConnection connection, IDataAccess next) : base(connection, next)
		{
		}
	}
}
