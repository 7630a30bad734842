using EvdeFen.Sql;
using MelmeTro.core.j2cs;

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

		/// <summary>
		/// The scripts built into the provider (015's ScriptRegistry, which SchemaCache's
		/// GetSchemaInstance loads): HasResource tells whether one is built in.
		/// </summary>
		protected App.Messaging.ScriptRegistry GetScriptManager()
		{
			return SchemaCache.GetSchemaInstance();
		}

		/// <summary>
		/// Runs a script with its parameters and gives its rows as items: 015's
		/// DataAccessBase.ExecuteQueryRows on SchemaCache, which ScriptConnection (these contexts'
		/// twin) calls with the same arguments; a metadata call runs as 015's metadata scripts do
		/// (RecordState.Modified), a data call (drop, alter, cache) as its table actions do (Deleted).
		/// </summary>
		protected internal JavaArrayList<MIRORELItem> DoMIRORELCall(SQLQuery query, QueryParameterCollection parameters, int flags,
			string script, JavaHashtable input, int action, CALL_TYPE callType)
		{
			return ToItems(SchemaCache.ExecuteQueryRows(query, parameters, flags, script, input == null ? null : new App.Messaging.PropertyMap(input),
				action, callType == CALL_TYPE.CALL_TABLE_DATA ? App.Messaging.RecordState.Deleted : App.Messaging.RecordState.Modified));
		}

		/// <summary>
		/// The items a script's info section describes (a table's columns, the connection's
		/// options): 015's ReadMetadata on SchemaCache (the script run with @info; a name without an
		/// extension is a table script when tableScript is set, else a procedure script), which
		/// ConnectionBase.LoadConnectionInfo and ScriptConnection call the same way.
		/// </summary>
		internal JavaArrayList<MIRORELItem> GetInfo(string scriptName, bool tableScript)
		{
			return ToItems(SchemaCache.ReadMetadata(scriptName, tableScript));
		}

		/// <summary>
		/// 015's records as 017's items, every value of every attribute copied in order.
		/// </summary>
		protected static JavaArrayList<MIRORELItem> ToItems(App.Messaging.ItemList<App.Messaging.DataRow2> rows)
		{
			JavaArrayList<MIRORELItem> items = new JavaArrayList<MIRORELItem>();
			for (int r = 0; rows != null && r < rows.Size(); r++)
			{
				App.Messaging.DataRow2 row = rows.Get(r);
				DataAccess.AttributeItem item = new DataAccess.AttributeItem();
				foreach (string name in row.GetNames())
					for (int i = 0; i < row.GetCount(name); i++)
						item.SetAttr(name, row.GetValueAt(name, i), i);
				items.Add(item);
			}
			return items;
		}
	}
}
