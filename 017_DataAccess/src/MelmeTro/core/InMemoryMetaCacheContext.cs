using DataAccess;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// The in-memory metadata cache of a connection's data access chain: each list of catalogs,
	/// schemas, tables, views, procedures, columns, indexes and procedure parameters the options
	/// name is asked of the next access once and then answered from a SchemaCacheSession (a null
	/// from the session means not loaded yet).
	/// </summary>
	internal class InMemoryMetaCacheContext : ProxyIDataAccess
	{
		public enum CacheNodeType
		{
			Catalogs,
			Schemas,
			Tables,
			Views,
			Procedures,
			Columns,
			Indexes,
			SpParameters
		}

		public enum CacheState
		{
			Empty,
			Partial,
			Full
		}

		private readonly MetaCacheOptions options;
		private readonly SchemaCacheSession session;

		public InMemoryMetaCacheContext(EvdeFenConnection connection, IDataAccess next) : base(connection, next)
		{
			options = ParserCacheOptions(connection);
			session = new SchemaCacheSession(connection.GetCatalogName(), connection.GetSchemaName(), 0);
		}

		/// <summary>
		/// Every kind of metadata is cached: no connection property of the engine limits it.
		/// </summary>
		public static MetaCacheOptions ParserCacheOptions(EvdeFenConnection connection)
		{
			MetaCacheOptions options = new MetaCacheOptions();
			options.CacheCatalogs = true;
			options.CacheSchemas = true;
			options.CacheTables = true;
			options.CacheViews = true;
			options.CacheProcedures = true;
			options.CacheColumns = true;
			options.CacheIndexes = true;
			options.CacheSpParameters = true;
			return options;
		}

		public override string[] GetCatalogs()
		{
			if (!options.CacheCatalogs)
			{
				return base.GetCatalogs();
			}
			CatalogInfo[] cached = session.GetCatalogs();
			if (cached == null)
			{
				string[] names = base.GetCatalogs();
				cached = new CatalogInfo[names.Length];
				for (int i = 0; i < names.Length; i++)
				{
					cached[i] = new CatalogInfo(names[i], null);
				}
				session.SetCatalogs(cached);
				session.MarkCacheState(CacheNodeType.Catalogs, null, null, CacheState.Full);
				return names;
			}
			string[] result = new string[cached.Length];
			for (int i = 0; i < cached.Length; i++)
			{
				result[i] = cached[i].GetCatalogName();
			}
			return result;
		}

		public override SchemaInfo[] GetSchemas(string catalog)
		{
			SchemaInfo[] result = options.CacheSchemas ? session.GetSchemas(catalog) : null;
			if (result == null)
			{
				result = base.GetSchemas(catalog);
				if (options.CacheSchemas)
				{
					session.AddSchemas(catalog, result);
					session.MarkCacheState(CacheNodeType.Schemas, catalog, null, CacheState.Full);
				}
			}
			return result;
		}

		public override TableInfo[] GetTables(string catalog, string schema, string table)
		{
			TableInfo[] result = options.CacheTables ? session.GetTables(catalog, schema, table) : null;
			if (result == null)
			{
				result = base.GetTables(catalog, schema, table);
				if (options.CacheTables)
				{
					session.AddTables(catalog, schema, result);
					session.MarkCacheState(CacheNodeType.Tables, catalog, schema, table == null ? CacheState.Full : CacheState.Partial);
				}
			}
			return result;
		}

		public override TableInfo[] GetViews(string catalog, string schema, string view)
		{
			TableInfo[] result = options.CacheViews ? session.GetViews(catalog, schema, view) : null;
			if (result == null)
			{
				result = base.GetViews(catalog, schema, view);
				if (options.CacheViews)
				{
					session.AddViews(catalog, schema, result);
					session.MarkCacheState(CacheNodeType.Views, catalog, schema, view == null ? CacheState.Full : CacheState.Partial);
				}
			}
			return result;
		}

		public override SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			SpInfo[] result = options.CacheProcedures ? session.GetProcedures(catalog, schema, procedure) : null;
			if (result == null)
			{
				result = base.GetProcedures(catalog, schema, procedure);
				if (options.CacheProcedures)
				{
					session.AddProcedures(catalog, schema, result);
					session.MarkCacheState(CacheNodeType.Procedures, catalog, schema, procedure == null ? CacheState.Full : CacheState.Partial);
				}
			}
			return result;
		}

		public override ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			ColumnInfo[] result = options.CacheColumns ? session.GetColumns(catalog, schema, table) : null;
			if (result == null)
			{
				result = base.GetColumns(catalog, schema, table);
				if (options.CacheColumns)
				{
					session.AddColumns(catalog, schema, table, result);
				}
			}
			return result;
		}

		public override IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			IndexInfo[] result = options.CacheIndexes ? session.GetIndexes(catalog, schema, table) : null;
			if (result == null)
			{
				result = base.GetIndexes(catalog, schema, table);
				if (options.CacheIndexes)
				{
					session.AddIndexes(catalog, schema, table, result);
				}
			}
			return result;
		}

		public override SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			SpParameterInfo[] result = options.CacheSpParameters ? session.GetProcedureParameters(catalog, schema, procedure) : null;
			if (result == null)
			{
				result = base.GetProcedureParameters(catalog, schema, procedure);
				if (options.CacheSpParameters)
				{
					session.AddProcedureParameters(catalog, schema, procedure, result);
				}
			}
			return result;
		}
	}
}
