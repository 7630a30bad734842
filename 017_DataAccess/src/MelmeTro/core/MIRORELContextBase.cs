using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// Base of the engine's script data contexts (MIRORELInfoContext, MIRORELSysContext,
	/// CredentialFileContext): a proxy over the next data access (ProxyIDataAccess keeps it as
	/// _next) that keeps the connection it serves.
	/// </summary>
	internal abstract class MIRORELContextBase : ProxyIDataAccess
	{
		protected internal EvdeFenConnection _dataConnection;

		protected MIRORELContextBase(IDataConnection connection, IDataAccess next) : base(connection, next)
		{
			_dataConnection = connection as EvdeFenConnection;
		}
	}
}
