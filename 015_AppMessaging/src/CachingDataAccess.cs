/*
 * Wraps another data access layer and caches database metadata (catalogs, schemas, tables, views,
 * procedures, parameters, columns and indexes) in SchemaCache stores shared across instances. Each
 * instance builds a key from its connection's string and non-string properties, and every instance
 * with the same key uses the same store from a static map. Each metadata method either passes
 * straight through to the next layer, when caching for that kind is off, or checks the store
 * first. On a miss it locks for that request, asks the next layer once and records the result with
 * a Partial or Complete state. Queries, connection calls and transaction calls are forwarded
 * unchanged.
 */
using System;

namespace App.Messaging
{
	/// <summary>
	/// Implements IDataAccess as one link in a chain: every call ends in the next layer, and when
	/// that layer is null each method returns an empty or default value instead of throwing.
	/// </summary>
	internal class CachingDataAccess : EvdeFen.Sql.IDataAccess
	{
		/// <summary>
		/// Order matters: the flags, the duration and the key all read from connection, so the cast
		/// comes first, and the key must exist before the shared map is checked. The constructor
		/// only acquires a store that already exists; creating one is left to GetOrCreateStore on
		/// first metadata use.
		/// </summary>
		public CachingDataAccess(EvdeFen.Sql.IDataConnection dataConnection, EvdeFen.Sql.IDataAccess nextAccess)
		{
			this.next = nextAccess;
			// The cast throws InvalidCastException if the connection is not a ConnectionBase,
			// because the derived settings need its members.
			this.connection = (ConnectionBase)dataConnection;
			this.cacheFlags = this.BuildCacheFlags(this.connection);
			// 3600 is the fallback when the connection has no schemacacheduration property or its
			// value cannot be parsed.
			this.cacheDuration = this.GetCacheDuration(3600);
			this.cacheKey = this.ComputeCacheKey();
			lock (CachingDataAccess.stores)
			{
				if (CachingDataAccess.stores.ContainsKey(this.cacheKey))
				{
					// Acquire registers one more user of an existing store; RefreshCacheKey later
					// decides what to do by the count GetRefCount reports.
					CachingDataAccess.stores.Get(this.cacheKey).Acquire();
				}
			}
		}

		/// <summary>
		/// Replaces the shared map with an empty one, so later lookups build new stores; instances
		/// keep their cacheKey strings and find no entry until GetOrCreateStore fills one.
		/// </summary>
		public static void ResetCache()
		{
			lock (CachingDataAccess.stores)
			{
				CachingDataAccess.stores = new KeyValueMap<string, SchemaCache>();
			}
		}

		/// <summary>
		/// Looks the store up without a lock first for the common hit path. It then takes the map
		/// lock and checks again before creating, so two threads that miss together end up sharing
		/// one store instead of each putting their own. A new store takes the connection's catalog
		/// name, schema name and cache duration.
		/// </summary>
		internal SchemaCache GetOrCreateStore()
		{
			string text = this.GetCacheKey();
			SchemaCache schemaCache = CachingDataAccess.stores.Get(text);
			if (schemaCache != null)
			{
				return schemaCache;
			}
			lock (CachingDataAccess.stores)
			{
				if (CachingDataAccess.stores.ContainsKey(text))
				{
					schemaCache = CachingDataAccess.stores.Get(text);
				}
				else
				{
					schemaCache = new SchemaCache(this.connection.GetCatalogName(), this.connection.GetSchemaName(), this.cacheDuration);
					CachingDataAccess.stores.Put(text, schemaCache);
				}
			}
			return schemaCache;
		}

		/// <summary>
		/// A per-connection boolean property wins over the application-wide option, which itself
		/// defaults to true when unset. Catalogs and Schemas read the same pair of settings, as do
		/// Tables and Views; a value outside the named kinds gives false.
		/// </summary>
		private static bool IsCachingEnabled(CachingDataAccess.MetadataKind kind, ConnectionBase conn)
		{
			bool result;
			switch (kind)
			{
			case CachingDataAccess.MetadataKind.Catalogs:
			case CachingDataAccess.MetadataKind.Schemas:
				result = conn.GetBoolProperty("cachemetadataschema", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CacheMetadataSchemas, true));
				break;
			case CachingDataAccess.MetadataKind.Tables:
			case CachingDataAccess.MetadataKind.Views:
				result = conn.GetBoolProperty("cachemetadatatable", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CacheMetadataTables, true));
				break;
			case CachingDataAccess.MetadataKind.Columns:
				result = conn.GetBoolProperty("cachemetadatatablecolumns", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CacheMetadataTableColumns, true));
				break;
			case CachingDataAccess.MetadataKind.Procedures:
				result = conn.GetBoolProperty("cachemetadataprocedures", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CacheMetadataProcedures, true));
				break;
			case CachingDataAccess.MetadataKind.ProcedureParameters:
				result = conn.GetBoolProperty("cachemetadataprocedureparameters", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CacheMetadataProcedureParameters, true));
				break;
			case CachingDataAccess.MetadataKind.Indexes:
				result = conn.GetBoolProperty("cachemetadataindex", DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.CacheMetadataIndex, true));
				break;
			default:
				result = false;
				break;
			}
			return result;
		}

		public EvdeFen.Sql.DbOption GetDbOption()
		{
			return this.connection.CreateDbOption();
		}

		public EvdeFen.Sql.IDataAccess GetNext()
		{
			return this.next;
		}

		public int GetIsolationLevel()
		{
			// Without a next layer there is no connection to ask, so 0 here and false for
			// auto-commit are reported.
			if (this.next == null)
			{
				return 0;
			}
			return this.next.GetIsolationLevel();
		}

		public bool GetAutoCommit()
		{
			return this.next != null && this.next.GetAutoCommit();
		}

		/// <summary>
		/// Shows the pattern all metadata getters share: an unlocked cache read, then a per-request
		/// lock from GetLock, a second read, one call to the next layer, and a write under the
		/// separate GetStoreLock. Only a null from the cache counts as a miss.
		/// </summary>
		public string[] GetCatalogs()
		{
			if (this.next == null)
			{
				return new string[0];
			}
			string[] catalogs;
			if (!this.cacheFlags.catalogsCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine("MetadataQuery: calling next getCatalogs");
				}
				catalogs = this.next.GetCatalogs();
			}
			else
			{
				// GetOrCreateStore may create the shared store here on the first cached call for
				// this key.
				SchemaCache schemaCache = this.GetOrCreateStore();
				// Runs before every cache read, so the store's own expiry check applies ahead of
				// any lookup.
				schemaCache.ExpireIfStale();
				catalogs = schemaCache.GetCatalogNames();
				if (catalogs == null)
				{
					// Holding this lock across the call to next makes concurrent callers asking
					// the same question wait and then find the filled entry, rather than each
					// querying again.
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Catalogs, null, null, null))
					{
						// Second read under the lock: another thread may have filled this entry
						// while this one waited.
						catalogs = schemaCache.GetCatalogNames();
						if (catalogs == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine("MetadataQuery: calling next getCatalogs");
							}
							catalogs = this.next.GetCatalogs();
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Catalogs, null, null, null))
							{
								schemaCache.AddCatalogs(catalogs);
								// Catalogs are fetched without a filter, so the list is marked
								// Complete.
								schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Catalogs, null, null, CachingDataAccess.CacheState.Complete);
							}
						}
					}
				}
			}
			return catalogs;
		}

		public EvdeFen.Sql.SchemaInfo[] GetSchemas(string catalog)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.SchemaInfo[0];
			}
			EvdeFen.Sql.SchemaInfo[] schemas;
			if (!this.cacheFlags.schemasCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getSchemas({0})", new string[]
					{
						catalog
					}));
				}
				schemas = this.next.GetSchemas(catalog);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				schemas = schemaCache.GetSchemas(catalog);
				if (schemas == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Schemas, catalog, null, null))
					{
						schemas = schemaCache.GetSchemas(catalog);
						if (schemas == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getSchemas({0})", new string[]
								{
									catalog
								}));
							}
							schemas = this.next.GetSchemas(catalog);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Schemas, catalog, null, null))
							{
								// An empty result stores no schemas and leaves the Catalogs state
								// alone, but the Schemas state for this catalog is still set
								// Complete below.
								if (schemas.Length != 0)
								{
									bool configAsBoolean = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs, false);
									schemaCache.StoreSchemas(catalog, schemas);
									// Example: GetSchemas(null) marks Catalogs Complete;
									// GetSchemas("SALES") marks it Complete only when
									// SupportsMultipleCatalogs is false, otherwise Partial.
									schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Catalogs, null, null, (catalog == null || !configAsBoolean) ? CachingDataAccess.CacheState.Complete : CachingDataAccess.CacheState.Partial);
								}
								schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Schemas, catalog, null, CachingDataAccess.CacheState.Complete);
							}
						}
					}
				}
			}
			return schemas;
		}

		public EvdeFen.Sql.TableInfo[] GetTables(string catalog, string schema, string table)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.TableInfo[0];
			}
			EvdeFen.Sql.TableInfo[] tables;
			if (!this.cacheFlags.tablesCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getTables({0}, {1}, {2})", new string[]
					{
						catalog,
						schema,
						table
					}));
				}
				tables = this.next.GetTables(catalog, schema, table);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				tables = schemaCache.GetViews(catalog, schema, table);
				if (tables == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Tables, catalog, schema, table))
					{
						tables = schemaCache.GetViews(catalog, schema, table);
						if (tables == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getTables({0}, {1}, {2})", new string[]
								{
									catalog,
									schema,
									table
								}));
							}
							tables = this.next.GetTables(catalog, schema, table);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Tables, catalog, schema, table))
							{
								if (tables.Length != 0)
								{
									schemaCache.StoreViews(catalog, schema, tables);
									// QueryFullMetadata is a list of strings; if it contains
									// "Tables" in any case, such as {"tables", "Views"}, catalogs
									// and schemas are marked Complete with no catalog or schema
									// name.
									if (StringUtil.IndexOfIgnoreCase(DataAccessRegistry.AppConfig.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.QueryFullMetadata, null), "Tables") > -1)
									{
										schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Catalogs, null, null, CachingDataAccess.CacheState.Complete);
										schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Schemas, null, null, CachingDataAccess.CacheState.Complete);
									}
									else
									{
										bool configAsBoolean = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleCatalogs, false);
										bool configAsBoolean2 = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.SupportsMultipleSchemas, false);
										// Otherwise each state is Partial when the database is
										// configured for several catalogs or schemas. Example:
										// SupportsMultipleCatalogs true and
										// SupportsMultipleSchemas false give Catalogs Partial and
										// Schemas for this catalog Complete.
										schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Catalogs, null, null, configAsBoolean ? CachingDataAccess.CacheState.Partial : CachingDataAccess.CacheState.Complete);
										schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Schemas, catalog, null, configAsBoolean2 ? CachingDataAccess.CacheState.Partial : CachingDataAccess.CacheState.Complete);
									}
								}
								// A null table name means the whole table list for this catalog
								// and schema was read, so it is Complete; a named table gives
								// Partial. This is set even when nothing came back.
								schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Tables, catalog, schema, (table == null) ? CachingDataAccess.CacheState.Complete : CachingDataAccess.CacheState.Partial);
							}
						}
					}
				}
			}
			return tables;
		}

		public EvdeFen.Sql.TableInfo[] GetViews(string catalog, string schema, string table)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.TableInfo[0];
			}
			EvdeFen.Sql.TableInfo[] views;
			if (!this.cacheFlags.viewsCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getViews({0}, {1}, {2})", new string[]
					{
						catalog,
						schema,
						table
					}));
				}
				views = this.next.GetViews(catalog, schema, table);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				views = schemaCache.GetTables(catalog, schema, table);
				if (views == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Views, catalog, schema, table))
					{
						views = schemaCache.GetTables(catalog, schema, table);
						if (views == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getViews({0}, {1}, {2})", new string[]
								{
									catalog,
									schema,
									table
								}));
							}
							views = this.next.GetViews(catalog, schema, table);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Views, catalog, schema, table))
							{
								if (views.Length != 0)
								{
									schemaCache.StoreTables(catalog, schema, views);
									// Only a QueryFullMetadata entry of "Views" changes catalog
									// and schema states here; unlike GetTables there is no Partial
									// branch.
									if (StringUtil.IndexOfIgnoreCase(DataAccessRegistry.AppConfig.GetConfigAsStringArray(EvdeFen.Sql.DbOptions.QueryFullMetadata, null), "Views") > -1)
									{
										schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Catalogs, null, null, CachingDataAccess.CacheState.Complete);
										schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Schemas, null, null, CachingDataAccess.CacheState.Complete);
									}
								}
								// Same rule as for tables: a null name gives Complete, a named
								// view gives Partial, and an empty result still records the state.
								schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Views, catalog, schema, (table == null) ? CachingDataAccess.CacheState.Complete : CachingDataAccess.CacheState.Partial);
							}
						}
					}
				}
			}
			return views;
		}

		public EvdeFen.Sql.SpInfo[] GetProcedures(string catalog, string schema, string procedure)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.SpInfo[0];
			}
			EvdeFen.Sql.SpInfo[] procedures;
			if (!this.cacheFlags.proceduresCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getProcedures({0}, {1}, {2})", new string[]
					{
						catalog,
						schema,
						procedure
					}));
				}
				procedures = this.next.GetProcedures(catalog, schema, procedure);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				procedures = schemaCache.GetProcedures(catalog, schema, procedure);
				if (procedures == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Procedures, catalog, schema, procedure))
					{
						procedures = schemaCache.GetProcedures(catalog, schema, procedure);
						if (procedures == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getProcedures({0}, {1}, {2})", new string[]
								{
									catalog,
									schema,
									procedure
								}));
							}
							procedures = this.next.GetProcedures(catalog, schema, procedure);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Procedures, catalog, schema, procedure))
							{
								// Unlike tables and views, procedures are stored even when the
								// result is empty.
								schemaCache.StoreProcedures(catalog, schema, procedures);
								// A null procedure name covers every procedure in the catalog and
								// schema, so it is Complete; a named one gives Partial.
								schemaCache.SetStateFor(CachingDataAccess.MetadataKind.Procedures, catalog, schema, (procedure == null) ? CachingDataAccess.CacheState.Complete : CachingDataAccess.CacheState.Partial);
							}
						}
					}
				}
			}
			return procedures;
		}

		public EvdeFen.Sql.ColumnInfo[] GetColumns(string catalog, string schema, string table)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.ColumnInfo[0];
			}
			EvdeFen.Sql.ColumnInfo[] array;
			if (!this.cacheFlags.columnsCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getColumns({0}, {1}, {2})", new string[]
					{
						catalog,
						schema,
						table
					}));
				}
				array = this.next.GetColumns(catalog, schema, table);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				array = schemaCache.GetColumns(catalog, schema, table);
				if (array == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Columns, catalog, schema, table))
					{
						array = schemaCache.GetColumns(catalog, schema, table);
						if (array == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getColumns({0}, {1}, {2})", new string[]
								{
									catalog,
									schema,
									table
								}));
							}
							array = this.next.GetColumns(catalog, schema, table);
							// Read outside the store lock. When true, the returned columns are
							// split by table and each group is cached under that table's own names
							// instead of under the requested names.
							bool configAsBoolean = DataAccessRegistry.AppConfig.GetConfigAsBoolean(EvdeFen.Sql.DbOptions.AllowExtraColumnsInMetadata, false);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Columns, catalog, schema, table))
							{
								if (configAsBoolean)
								{
									ItemList<EvdeFen.Sql.ColumnInfo> result = new ItemList<EvdeFen.Sql.ColumnInfo>();
									GroupedColumns<string, ItemList<EvdeFen.Sql.ColumnInfo>> grouped = this.GroupColumnsByTable(array);
									foreach (string text in grouped.Keys)
									{
										ItemList<EvdeFen.Sql.ColumnInfo> tableColumns = grouped.GetOrDefault(text);
										// Each group is stored under the names carried by its
										// first column; grouping ensures every column in the group
										// shares them, up to case.
										schemaCache.StoreColumns(tableColumns.Get(0).GetCatalogName(), tableColumns.Get(0).GetSchemaName(), tableColumns.Get(0).GetTableName(), tableColumns.ToArray(typeof(EvdeFen.Sql.ColumnInfo)));
										// A null catalog, schema or table acts as a wildcard;
										// named parts must match the column's own names via
										// StringUtil.EqualsIgnoreCase.
										if ((catalog == null || StringUtil.EqualsIgnoreCase(tableColumns.Get(0).GetCatalogName(), catalog)) && (schema == null || StringUtil.EqualsIgnoreCase(tableColumns.Get(0).GetSchemaName(), schema)) && (table == null || StringUtil.EqualsIgnoreCase(tableColumns.Get(0).GetTableName(), table)))
										{
											// Example: asked for schema "dbo" and table null, a
											// result holding dbo.Orders and hr.Staff caches both
											// groups but returns only the dbo.Orders columns.
											result.AddAll(tableColumns);
										}
									}
									array = result.ToArray(typeof(EvdeFen.Sql.ColumnInfo));
								}
								else
								{
									// The whole result is stored under the requested names, nulls
									// included, and no Partial or Complete state is set for
									// columns.
									schemaCache.StoreColumns(catalog, schema, table, array);
								}
							}
						}
					}
				}
			}
			return array;
		}

		public EvdeFen.Sql.IndexInfo[] GetIndexes(string catalog, string schema, string table)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.IndexInfo[0];
			}
			EvdeFen.Sql.IndexInfo[] indexes;
			if (!this.cacheFlags.indexesCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getIndexes({0}, {1}, {2})", new string[]
					{
						catalog,
						schema,
						table
					}));
				}
				indexes = this.next.GetIndexes(catalog, schema, table);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				indexes = schemaCache.GetIndexes(catalog, schema, table);
				if (indexes == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.Indexes, catalog, schema, table))
					{
						indexes = schemaCache.GetIndexes(catalog, schema, table);
						if (indexes == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getIndexes({0}, {1}, {2})", new string[]
								{
									catalog,
									schema,
									table
								}));
							}
							indexes = this.next.GetIndexes(catalog, schema, table);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.Indexes, catalog, schema, table))
							{
								// Indexes are stored as returned, empty arrays included; no
								// Partial or Complete state is recorded for them.
								schemaCache.StoreIndexes(catalog, schema, table, indexes);
							}
						}
					}
				}
			}
			return indexes;
		}

		public EvdeFen.Sql.SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procedure)
		{
			if (this.next == null)
			{
				return new EvdeFen.Sql.SpParameterInfo[0];
			}
			EvdeFen.Sql.SpParameterInfo[] procedureParameters;
			if (!this.cacheFlags.procedureParametersCached)
			{
				if (CachingDataAccess.traceQueries)
				{
					System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getProcedureParameters({0}, {1}, {2})", new string[]
					{
						catalog,
						schema,
						procedure
					}));
				}
				procedureParameters = this.next.GetProcedureParameters(catalog, schema, procedure);
			}
			else
			{
				SchemaCache schemaCache = this.GetOrCreateStore();
				schemaCache.ExpireIfStale();
				procedureParameters = schemaCache.GetParameters(catalog, schema, procedure);
				if (procedureParameters == null)
				{
					lock (schemaCache.GetLock(CachingDataAccess.MetadataKind.ProcedureParameters, catalog, schema, procedure))
					{
						procedureParameters = schemaCache.GetParameters(catalog, schema, procedure);
						if (procedureParameters == null)
						{
							if (CachingDataAccess.traceQueries)
							{
								System.Console.Out.WriteLine(StringUtil.Format("MetadataQuery: calling next getProcedureParameters({0}, {1}, {2})", new string[]
								{
									catalog,
									schema,
									procedure
								}));
							}
							procedureParameters = this.next.GetProcedureParameters(catalog, schema, procedure);
							lock (schemaCache.GetStoreLock(CachingDataAccess.MetadataKind.ProcedureParameters, catalog, schema, procedure))
							{
								// Parameters are stored as returned, empty arrays included, and no
								// state is set.
								schemaCache.StoreParameters(catalog, schema, procedure, procedureParameters);
							}
						}
					}
				}
			}
			return procedureParameters;
		}

		/// <summary>
		/// Queries are passed through to the next layer and its result set is returned; without a
		/// next layer the result is null.
		/// </summary>
		public EvdeFen.Sql.IResultSet PrepareQuery(EvdeFen.Sql.SQLQuery query)
		{
			if (this.next != null)
			{
				return this.next.PrepareQuery(query);
			}
			return null;
		}

		/// <summary>
		/// Like PrepareQuery, execution is never cached; query, parameters and maxRows are handed
		/// on unchanged.
		/// </summary>
		public EvdeFen.Sql.IResultSet ExecuteQuery(EvdeFen.Sql.SQLQuery query, EvdeFen.Sql.QueryParameterCollection parameters, int maxRows)
		{
			if (this.next != null)
			{
				return this.next.ExecuteQuery(query, parameters, maxRows);
			}
			return null;
		}

		/// <summary>
		/// This and the connection and transaction calls below do nothing when there is no next
		/// layer.
		/// </summary>
		public void TestConnection()
		{
			if (this.next != null)
			{
				this.next.TestConnection();
			}
		}

		public void Connect()
		{
			if (this.next != null)
			{
				this.next.Connect();
			}
		}

		public void Disconnect()
		{
			if (this.next != null)
			{
				this.next.Disconnect();
			}
		}

		public void Reset()
		{
			if (this.next != null)
			{
				this.next.Reset();
			}
		}

		public void SetAutoCommit(bool autoCommit)
		{
			if (this.next != null)
			{
				this.next.SetAutoCommit(autoCommit);
			}
		}

		public void BeginTransaction()
		{
			if (this.next != null)
			{
				this.next.BeginTransaction();
			}
		}

		public void CommitTransaction()
		{
			if (this.next != null)
			{
				this.next.CommitTransaction();
			}
		}

		public void RollbackTransaction()
		{
			if (this.next != null)
			{
				this.next.RollbackTransaction();
			}
		}

		public void SetIsolationLevel(int isolationLevel)
		{
			if (this.next != null)
			{
				this.next.SetIsolationLevel(isolationLevel);
			}
		}

		/// <summary>
		/// Hands the kind and names to Invalidate on the shared store for this connection, creating
		/// that store first if none exists yet.
		/// </summary>
		public void StoreMetadata(CachingDataAccess.MetadataKind kind, string catalog, string schema, string table)
		{
			this.GetOrCreateStore().Invalidate(kind, catalog, schema, table);
		}

		/// <summary>
		/// Recomputes the key from the connection's current settings and moves this instance to the
		/// matching store. Nothing happens when the key is unchanged or the old key has no store,
		/// and in that case cacheKey keeps its old value.
		/// </summary>
		public void RefreshCacheKey()
		{
			lock (CachingDataAccess.stores)
			{
				string text = this.ComputeCacheKey();
				if (!this.cacheKey.Equals(text) && CachingDataAccess.stores.ContainsKey(this.cacheKey))
				{
					SchemaCache schemaCache = CachingDataAccess.stores.Get(this.cacheKey);
					// Example: with a count of 3, the other users keep the old store under the old
					// key while this instance joins the new key's store or a Snapshot copy; with a
					// count of 1 the store is simply re-filed under the new key.
					if (schemaCache.GetRefCount() > 1)
					{
						schemaCache.Release();
						if (CachingDataAccess.stores.ContainsKey(text))
						{
							CachingDataAccess.stores.Get(text).Acquire();
						}
						else
						{
							CachingDataAccess.stores.Put(text, schemaCache.Snapshot());
						}
					}
					else
					{
						CachingDataAccess.stores.RemoveKey(this.cacheKey);
						CachingDataAccess.stores.Put(text, schemaCache);
					}
					this.cacheKey = text;
				}
			}
		}

		/// <summary>
		/// Calls Release on the store for the current key; this method itself removes nothing from
		/// the map and leaves cacheKey as it is.
		/// </summary>
		public void ReleaseCacheKey()
		{
			lock (CachingDataAccess.stores)
			{
				if (CachingDataAccess.stores.ContainsKey(this.cacheKey))
				{
					CachingDataAccess.stores.Get(this.cacheKey).Release();
				}
			}
		}

		/// <summary>
		/// Starts from BuildConnectionString(true) and appends ";name=hash" for each property whose
		/// value is not a string, skipping names that start with _persist_, in the order
		/// ListConnectionPropertyNames gives. The result is upper-cased, so keys that differ only
		/// in case match. Example: Server=a plus an int property timeout of 30 gives
		/// SERVER=A;TIMEOUT=30, since an int's hash code is its own value.
		/// </summary>
		private string ComputeCacheKey()
		{
			string text = this.connection.BuildConnectionString(true);
			using (ItemEnumerator2<string> enumerator = this.connection.ListConnectionPropertyNames().Iterate())
			{
				while (enumerator.MoveNext())
				{
					string text2 = enumerator.s;
					if (!text2.StartsWith("_persist_"))
					{
						object obj = this.connection.GetPropertyValue(text2);
						if (!(obj is string))
						{
							text = string.Concat(new object[]
							{
								text,
								";",
								text2,
								"=",
								obj.GetHashCode()
							});
						}
					}
				}
			}
			return text.ToUpper();
		}

		/// <summary>
		/// A missing or blank property returns the default. ParseInt also receives the default; if
		/// it throws MirorelException, a level 3 log entry is written and the default is returned.
		/// </summary>
		private int GetCacheDuration(int defaultSeconds)
		{
			string connectionProperty = this.connection.GetConnectionProperty("schemacacheduration");
			if (!StringUtil.IsNullOrEmpty(connectionProperty))
			{
				try
				{
					return StringUtil.ParseInt(connectionProperty, defaultSeconds);
				}
				catch (MirorelException)
				{
					this.connection.WriteLog("The QueryCache property requires a numeric value.", 3);
				}
			}
			return defaultSeconds;
		}

		/// <summary>
		/// Catalogs follow the Schemas setting and views follow the Tables setting, so
		/// IsCachingEnabled is asked six times to fill eight flags.
		/// </summary>
		private CachingDataAccess.CacheFlags BuildCacheFlags(ConnectionBase conn)
		{
			bool schemasEnabled = CachingDataAccess.IsCachingEnabled(CachingDataAccess.MetadataKind.Schemas, conn);
			bool tablesEnabled = CachingDataAccess.IsCachingEnabled(CachingDataAccess.MetadataKind.Tables, conn);
			return new CachingDataAccess.CacheFlags
			{
				catalogsCached = schemasEnabled,
				schemasCached = schemasEnabled,
				viewsCached = tablesEnabled,
				tablesCached = tablesEnabled,
				columnsCached = CachingDataAccess.IsCachingEnabled(CachingDataAccess.MetadataKind.Columns, conn),
				proceduresCached = CachingDataAccess.IsCachingEnabled(CachingDataAccess.MetadataKind.Procedures, conn),
				procedureParametersCached = CachingDataAccess.IsCachingEnabled(CachingDataAccess.MetadataKind.ProcedureParameters, conn),
				indexesCached = CachingDataAccess.IsCachingEnabled(CachingDataAccess.MetadataKind.Indexes, conn)
			};
		}

		/// <summary>
		/// Recomputes the key only when it is null or empty; otherwise it returns the key set at
		/// construction or by RefreshCacheKey.
		/// </summary>
		private string GetCacheKey()
		{
			if (StringUtil.IsNullOrEmpty(this.cacheKey))
			{
				this.cacheKey = this.ComputeCacheKey();
			}
			return this.cacheKey;
		}

		/// <summary>
		/// Groups by the store's own key format from SchemaCache.BuildCacheKey, compared
		/// case-insensitively in the current culture, so Orders and ORDERS land in one group.
		/// Columns keep their input order within each group, and an empty input gives an empty map.
		/// </summary>
		private GroupedColumns<string, ItemList<EvdeFen.Sql.ColumnInfo>> GroupColumnsByTable(EvdeFen.Sql.ColumnInfo[] columns)
		{
			GroupedColumns<string, ItemList<EvdeFen.Sql.ColumnInfo>> grouped = new GroupedColumns<string, ItemList<EvdeFen.Sql.ColumnInfo>>(StringComparer.CurrentCultureIgnoreCase);
			foreach (EvdeFen.Sql.ColumnInfo columnInfo in columns)
			{
				string key = SchemaCache.BuildCacheKey(columnInfo.GetCatalogName(), columnInfo.GetSchemaName(), columnInfo.GetTableName());
				if (grouped.ContainsKey(key))
				{
					grouped.GetOrDefault(key).Add(columnInfo);
				}
				else
				{
					ItemList<EvdeFen.Sql.ColumnInfo> tableColumns = new ItemList<EvdeFen.Sql.ColumnInfo>();
					tableColumns.Add(columnInfo);
					grouped[key] = tableColumns;
				}
			}
			return grouped;
		}

		/// <summary>
		/// When true, each call that goes to the next layer writes a MetadataQuery line with its
		/// arguments to standard output.
		/// </summary>
		private static bool traceQueries = false;

		/// <summary>
		/// Process-wide map from cache key to store, shared by every instance; the map object
		/// itself is the lock for adding, moving and counting entries.
		/// </summary>
		private static KeyValueMap<string, SchemaCache> stores = new KeyValueMap<string, SchemaCache>();

		/// <summary>
		/// Passed to each new SchemaCache; taken from schemacacheduration, with 3600 as the
		/// default.
		/// </summary>
		private int cacheDuration;

		private EvdeFen.Sql.IDataAccess next;

		/// <summary>
		/// Fixed at construction, so later property changes do not switch caching on or off for
		/// this instance.
		/// </summary>
		private CachingDataAccess.CacheFlags cacheFlags;

		/// <summary>
		/// Names this instance's store in stores; it changes only in GetCacheKey when empty and in
		/// RefreshCacheKey.
		/// </summary>
		protected internal string cacheKey;

		protected internal ConnectionBase connection;

		/// <summary>
		/// Recorded per kind and name through SetStateFor: Complete when a request covered a whole
		/// listing, Partial when it named a single item or several catalogs or schemas are
		/// configured.
		/// </summary>
		public enum CacheState
		{
			Unset,
			Partial,
			Complete
		}

		public enum MetadataKind
		{
			Catalogs,
			Schemas,
			Tables,
			Views,
			Procedures,
			Columns,
			Indexes,
			ProcedureParameters
		}

		/// <summary>
		/// One switch per metadata kind, read at the top of each getter; false sends that getter
		/// straight to the next layer without touching a store.
		/// </summary>
		internal sealed class CacheFlags
		{
			public bool catalogsCached;

			public bool viewsCached;

			public bool schemasCached;

			public bool tablesCached;

			public bool proceduresCached;

			public bool columnsCached;

			public bool indexesCached;

			public bool procedureParametersCached;
		}
	}
}
