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
		private App.Messaging.SchemaCacheConnection schemaCache;

		protected MIRORELContextBase(IDataConnection connection, IDataAccess next) : base(connection, next)
		{
			_dataConnection = connection as EvdeFenConnection;
		}

		/// <summary>
		/// 015's SchemaCacheConnection, the twin of these contexts (its script files, schemas, script
		/// info and column types are what MIRORELInfoContext's CollectConnectionItems, FindSchemas and
		/// BuildItem build here), over the same connection, a ConnectionBase, and next access.
		/// </summary>
		protected App.Messaging.SchemaCacheConnection SchemaCache
		{
			get
			{
				if (schemaCache == null)
					schemaCache = new App.Messaging.SchemaCacheConnection(_dataConnection, _next);
				return schemaCache;
			}
		}
	}
}
