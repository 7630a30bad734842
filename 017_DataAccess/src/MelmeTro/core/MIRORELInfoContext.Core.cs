using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	internal partial class MIRORELInfoContext
	{
		/// <summary>
		/// The item attributes that describe a column itself, filled once by InitializeKnownNames
		/// (015's SchemaCacheConnection.builtInInfoKeys).
		/// </summary>
		private static string[] KnownNames;

		public override SchemaInfo[] GetSchemas(string catalog)
		{
			return SchemaCache.GetSchemas(catalog);
		}

		public override TableInfo[] GetTables(string catalog, string schema, string table)
		{
			return SchemaCache.GetTables(catalog, schema, table);
		}

		public override TableInfo[] GetViews(string catalog, string schema, string table)
		{
			return SchemaCache.GetViews(catalog, schema, table);
		}

		public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			return SchemaCache.GetColumns(catalog, schema, table);
		}

		public override SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			return SchemaCache.GetProcedures(catalog, schema, procedure);
		}

		public override SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			return SchemaCache.GetProcedureParameters(catalog, schema, procedure);
		}

		/// <summary>
		/// Sets a name/value pair of a parameter's extra info, kept as alternating names and values:
		/// 015's DataAccessBase.UpsertPair (an empty name or value adds nothing, a known name gets the
		/// new value).
		/// </summary>
		private static void AddExtraInfo(JavaArrayList<string> extraInfo, string name, string value)
		{
			App.Messaging.DataAccessBase.UpsertPair(extraInfo, name, value);
		}

		/// <summary>
		/// The relational calls go to the next access, as the connection's own layer passes them
		/// (ConnectionDataAccess); null when the next access has none.
		/// </summary>
		public IResultSet GetRelationalCatalogs(string catalogName)
		{
			return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)_next).GetRelationalCatalogs(catalogName) : null;
		}

		public IResultSet GetRelationalUsers(string schemaName)
		{
			return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)_next).GetRelationalUsers(schemaName) : null;
		}

		public ForeignKeyInfo[] GetForeignKeys(string catalogName, string schemaName, string tableName, int direction)
		{
			return (_next is IRelationalDataAccess) ? ((IRelationalDataAccess)_next).GetForeignKeys(catalogName, schemaName, tableName, direction) : null;
		}
	}
}
