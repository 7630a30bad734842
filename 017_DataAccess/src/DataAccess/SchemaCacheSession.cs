/*
 * Keeps a per-session, in-memory cache of database metadata: catalogs, schemas, tables, views and
 * procedures are held in a CatalogCache2 tree, while columns, indexes and procedure parameters are
 * held in three string-keyed hashtables whose keys come from BuildCacheKey. Add* methods store
 * results under a catalog and schema resolved from the item, then the caller's argument, then the
 * session default, and the matching Get* methods read them back, returning null when nothing is
 * stored. MarkCacheState, LoadCache and InitializeCache change entry states, drop single entries,
 * or rebuild everything once the tree reports expiry for the stored timeout. Locks in
 * InitializeCache and LoadCache all use the object from GetCacheStateObject, which is the current
 * tree.
 */
using System;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using execmodel;

namespace DataAccess
{
	sealed class SchemaCacheSession
	{
		/// <summary>
		/// Fallback schema applied whenever a caller or an item gives none, and forced when the
		/// configuration says multiple schemas are unsupported.
		/// </summary>
		private string defaultSchema;
		/// <summary>
		/// Fallback catalog, used the same way as defaultSchema for catalog names.
		/// </summary>
		private string defaultCatalog;
		/// <summary>
		/// Index arrays keyed by BuildCacheKey; it lives outside the shared state object but is
		/// reset and cloned together with state.readers and state.writers.
		/// </summary>
		private JavaHashtable<string, ConnectionHelpers> indexCache = new JavaHashtable<string, ConnectionHelpers>();
		/// <summary>
		/// Plain counter maintained by callers through the RefCount methods; this class takes no
		/// action of its own at any value.
		/// </summary>
		private int refCount = 1;

		/// <summary>
		/// Shared holder: handler is the metadata tree, readers holds column arrays, writers holds
		/// procedure-parameter arrays, properties holds per-key objects from GetCachedNode, and
		/// count holds the timeout passed to IsExpired.
		/// </summary>
		private Sha1KeyedHash.SessionState state = new Sha1KeyedHash.SessionState();

		/// <summary>
		/// Starts with an empty tree and empty tables, and stores the timeout that InitializeCache
		/// later hands to the tree's expiry check.
		/// </summary>
		public SchemaCacheSession(string catalog, string schema, int timeout)
		{
			state.properties = new JavaHashtable<string, object>();
			state.readers = new JavaHashtable<string, ConnectionHelpers>();
			state.writers = new JavaHashtable<string, ConnectionHelpers>();

			defaultSchema = schema;
			defaultCatalog = catalog;
			state.handler = new CatalogCache2();
			state.count = timeout;
			refCount = 1;
		}

		public static string NormalizeName(string name)
		{
			// A null name yields a fixed decoded string instead of being converted; the result is
			// cast with as, so a non-string result comes back as null.
			object obj = (name != null) ? InfoConsts.ToUpperText<string>(name, 214, 'ï') : ResponseParser.DecodeStringAlternate(2, 333513040, 'õ');
			return obj as string;
		}

		/// <summary>
		/// Builds the key as catalog, a separator, schema, a second separator, object name and a
		/// terminator. Null or empty parts are skipped, but the separators are always appended, so
		/// ("C", null, "T") and (null, "C", "T") give different keys. The joined text then goes
		/// through GetValueOr and ToUpperText before being returned.
		/// </summary>
		public static string BuildCacheKey(string catalog, string schema, string objectName)
		{
			object obj = new ByteBuffer();
			if (!Utilities.IsNullOrEmpty(catalog))
			{
				(obj as ByteBuffer).Append(catalog);
			}
			((ByteBuffer)obj).Append(ResponseParser.DecodeStringFromTable(2, 851940197, '\u0097'));
			if (!Utilities.IsNullOrEmpty(schema))
			{
				(obj as ByteBuffer).Append(schema);
			}
			((ByteBuffer)obj).Append(ResponseParser.DecodeStringFromTable(2, 851940197, '\u0093'));
			if (!Utilities.IsNullOrEmpty(objectName))
			{
				((ByteBuffer)obj).Append(objectName);
			}
			((ByteBuffer)obj).Append(ResponseParser.DecodeStringFromTable(1, 851940198, '¡'));
			return InfoConsts.ToUpperText<string>(ValueConverter.GetValueOr<object>((ByteBuffer)obj, 355, 'Ŕ'), 531, 'Ȫ');
		}

		/// <summary>
		/// Hands the whole catalog array to the tree, which does the merging.
		/// </summary>
		public void SetCatalogs(CatalogInfo[] catalogs)
		{
			state.handler.SyncCatalogs(catalogs);
		}

		/// <summary>
		/// Copies the tree's catalog list into a typed array; null means the tree has no catalog
		/// list. A non-CatalogInfo element makes the cast throw.
		/// </summary>
		public CatalogInfo[] GetCatalogs()
		{
			object catalogs = null;
			object objs = state.handler.GetNodes(InMemoryMetaCacheContext.CacheNodeType.Catalogs, null, null, null);
			if (objs != null)
			{
				catalogs = new CatalogInfo[(objs as JavaArrayList<object>).Size()];
				int i = 0;
				while (i < ((CatalogInfo[])catalogs).Length)
				{
					((CatalogInfo[])catalogs)[i] = (CatalogInfo)(objs as JavaArrayList<object>).Get(i);
					i += 1;
				}
				return (CatalogInfo[])catalogs;
			}
			return null;
		}


		/// <summary>
		/// Each schema is filed under its own catalog name when it has one, otherwise under
		/// catalogName, otherwise under the session default; the schema name is the node key.
		/// </summary>
		public void AddSchemas(string catalogName, SchemaInfo[] schemas)
		{
			for (int i = 0; i < schemas.Length; i++)
			{
				var schema = schemas[i];
				var c = ResolveCatalog(catalogName, ((SchemaInfo)schema).GetCatalogName());
				state.handler.UpdateNodeWithValue(InMemoryMetaCacheContext.CacheNodeType.Schemas, c, null, ((SchemaInfo)schema).GetSchemaName(), (SchemaInfo)schema);
			}
		}

		/// <summary>
		/// The catalog name is passed to the tree as given, with no default substitution. Null from
		/// the tree passes straight through as null.
		/// </summary>
		public SchemaInfo[] GetSchemas(string catalogName)
		{
			object schemas = null;
			object objs = state.handler.GetNodes(InMemoryMetaCacheContext.CacheNodeType.Schemas, catalogName, null, null);
			if (objs != null)
			{
				schemas = new SchemaInfo[(objs as JavaArrayList<object>).Size()];
				int i = 0;
				while (i < ((SchemaInfo[])schemas).Length)
				{
					((SchemaInfo[])schemas)[i] = (SchemaInfo)(objs as JavaArrayList<object>).Get(i);
					i += 1;
				}
				return (SchemaInfo[])schemas;
			}
			return null;
		}

		/// <summary>
		/// Views are stored as Views nodes, using the same catalog and schema fallback chain as
		/// AddTables, and keyed by table name.
		/// </summary>
		public void AddViews(string catalog, string schema, TableInfo[] tables)
		{
			for (int i = 0; i < tables.Length; i++)
			{
				var table = tables[i];
				var c = ResolveCatalog(catalog, ((TableInfo)table).GetCatalogName());
				var s = ResolveSchema(schema, ((TableInfo)table).GetSchemaName());
				state.handler.UpdateNodeWithValue(InMemoryMetaCacheContext.CacheNodeType.Views, c, s, ((TableInfo)table).GetTableName(), (TableInfo)table);
			}
		}

		/// <summary>
		/// When the configuration denies multiple catalogs or schemas, the caller's value is
		/// replaced by the session default, so lookups match the names AddViews filed them under.
		/// </summary>
		public TableInfo[] GetViews(string catalog, string schema, string viewPattern)
		{
			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
			{
				catalog = defaultCatalog;
			}

			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
			{
				schema = defaultSchema;
			}

			// Pattern matching on viewPattern is done by the tree; this method only converts the
			// result list.
			object objs = state.handler.GetNodes(InMemoryMetaCacheContext.CacheNodeType.Views, catalog, schema, viewPattern);
			if (objs != null)
			{
				object tables = new TableInfo[(objs as JavaArrayList<object>).Size()];
				int i = 0;
				while (i < ((TableInfo[])tables).Length)
				{
					((TableInfo[])tables)[i] = (TableInfo)(objs as JavaArrayList<object>).Get(i);
					i += 1;
				}
				return (TableInfo[])tables;
			}
			return null;
		}

		/// <summary>
		/// Each table is filed under its own catalog and schema first, so a mixed array with tables
		/// from several schemas lands in several places.
		/// </summary>
		public void AddTables(string catalog, string schema, TableInfo[] tables)
		{
			for (int i = 0; i < tables.Length; i++)
			{
				TableInfo table = tables[i];
				var c = ResolveCatalog(catalog, ((TableInfo)table).GetCatalogName());
				var s = ResolveSchema(schema, ((TableInfo)table).GetSchemaName());
				state.handler.UpdateNodeWithValue(InMemoryMetaCacheContext.CacheNodeType.Tables, c, s, ((TableInfo)table).GetTableName(), (TableInfo)table);
			}
		}

		/// <summary>
		/// Reads the same Tables nodes as GetTables and then filters them by type. A null types
		/// array keeps every table, while an empty array keeps none. For example, types {"VIEW"}
		/// keeps only tables whose GetTableType is "VIEW" under Utilities.Contains.
		/// </summary>
		public TableInfo[] FilterTables(string catalog, string schema, string tablePattern, string[] types)
		{
			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
			{
				catalog = defaultCatalog;
			}

			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
			{
				schema = defaultSchema;
			}

			object objs = state.handler.GetNodes(InMemoryMetaCacheContext.CacheNodeType.Tables, catalog, schema, tablePattern);
			if (objs != null)
			{
				// The list is presized to the unfiltered count, since at most that many tables can
				// pass the filter.
				JavaArrayList<TableInfo> tablesRes = new JavaArrayList<TableInfo>((objs as JavaArrayList<object>).Size());
				for (int i = 0; i < (objs as JavaArrayList<object>).Size(); i++)
				{
					TableInfo table = (TableInfo)(objs as JavaArrayList<object>).Get(i);
					if (types != null && !Utilities.Contains(types, ((TableInfo)table).GetTableType()))
						continue;
					tablesRes.Add(table as TableInfo);
				}
				object tables = (tablesRes as JavaArrayList<TableInfo>).ToArray();
				return tables as TableInfo[];
			}
			return null;
		}

		/// <summary>
		/// Unfiltered variant of FilterTables with the same catalog and schema override rules.
		/// </summary>
		public TableInfo[] GetTables(string catalog, string schema, string tablePattern)
		{
			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
			{
				catalog = defaultCatalog;
			}

			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
			{
				schema = defaultSchema;
			}

			object objs = state.handler.GetNodes(InMemoryMetaCacheContext.CacheNodeType.Tables, catalog, schema, tablePattern);
			if (objs != null)
			{
				object tables = new TableInfo[(objs as JavaArrayList<object>).Size()];
				int i = 0;
				while (i < ((TableInfo[])tables).Length)
				{
					((TableInfo[])tables)[i] = (TableInfo)(objs as JavaArrayList<object>).Get(i);
					i += 1;
				}
				return (TableInfo[])tables;
			}
			return null;
		}

		/// <summary>
		/// Procedures go into the tree under the same fallback chain, keyed by procedure name.
		/// </summary>
		public void AddProcedures(string catalog, string schema, SpInfo[] procs)
		{
			for (int i = 0; i < procs.Length; i++)
			{
				var proc = procs[i];
				var c = ResolveCatalog(catalog, ((SpInfo)proc).GetCatalogName());
				var s = ResolveSchema(schema, ((SpInfo)proc).GetSchemaName());
				state.handler.UpdateNodeWithValue(InMemoryMetaCacheContext.CacheNodeType.Procedures, c, s, ((SpInfo)proc).GetProcedureName(), (SpInfo)proc);
			}
		}

		/// <summary>
		/// Same override rules as GetTables, reading Procedures nodes.
		/// </summary>
		public SpInfo[] GetProcedures(string catalog, string schema, string procPattern)
		{
			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
			{
				catalog = defaultCatalog;
			}

			if (!ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false))
			{
				schema = defaultSchema;
			}

			object objs = state.handler.GetNodes(InMemoryMetaCacheContext.CacheNodeType.Procedures, catalog, schema, procPattern);
			if (objs != null)
			{
				object tables = new SpInfo[(objs as JavaArrayList<object>).Size()];
				for (int i = 0; i < (tables as SpInfo[]).Length; i++)
				{
					(tables as SpInfo[])[i] = (SpInfo)(objs as JavaArrayList<object>).Get(i);
				}
				return tables as SpInfo[];
			}
			return null;
		}

		/// <summary>
		/// Unlike the tree lookups, only null arguments are replaced by the defaults, whatever the
		/// configuration says. With a table name, this is an exact key lookup in state.readers:
		/// null means not cached, and an empty array means cached with no columns.
		/// </summary>
		public ColumnInfo[] GetColumns(string catalog, string schema, string tables)
		{
			if (catalog == null)
			{
				catalog = defaultCatalog;
			}
			if (schema == null)
			{
				schema = defaultSchema;
			}
			string key = BuildCacheKey(catalog, schema, tables);
			JavaHashtable<string, ConnectionHelpers> readers = state.readers;
			if (tables != null)
			{
				if (readers.ContainsKey(key))
				{
					return (ColumnInfo[])((ConnectionHelpers)readers.Get(key)).Payload;
				}
				return null;
			}
			// Without a table name, every column array whose key starts with the scope prefix is
			// concatenated. Order follows the hashtable's key enumeration.
			JavaArrayList<ColumnInfo> res = null;
			string prefix;
			// The key built here is cut short at a length derived from it, minus 3, 2 or 1
			// depending on how many of catalog and schema are known, so that StartsWith can match
			// every key in that scope.
			if (catalog == null)
			{
				prefix = BuildCacheKey(catalog, null, null);
				prefix = Converter.GetSubstring(prefix, 0, ExistsExecutor.ParseOrLength<string>(prefix, 'ƍ', 'ƹ') - 3);
			}
			else if (schema == null)
			{
				prefix = BuildCacheKey(catalog, null, null);
				prefix = Converter.GetSubstring(prefix, 0, ExistsExecutor.ParseOrLength<string>(prefix, 'Θ', 'ά') - 2);
			}
			else
			{
				prefix = BuildCacheKey(catalog, schema, null);
				prefix = Converter.GetSubstring(prefix, 0, ExistsExecutor.ParseOrLength<string>(prefix, 'ɪ', 'ɞ') - 1);
			}
			JavaEnumeration enumer = (JavaEnumeration)readers.Keys();
			while (enumer.HasMoreElements())
			{
				var k = (string)enumer.NextElement();
				if (!Utilities.StartsWith(k, prefix, false))
				{
					continue;
				}
				if (res == null)
				{
					res = new JavaArrayList<ColumnInfo>();
				}
				// An entry stored from an empty result adds nothing, but res is still created, so
				// a matching prefix gives an empty array rather than null.
				ColumnInfo[] columns = (ColumnInfo[])readers.Get(k).Payload;
				for (int i = 0; i < columns.Length; i++)
				{
					res.Add(columns[i]);
				}
			}
			return (res != null) ? res.ToArray() : null;
		}

		/// <summary>
		/// Exact-key lookup in state.writers; null catalog or schema fall back to the defaults,
		/// matching the keys made by AddProcedureParameters.
		/// </summary>
		public SpParameterInfo[] GetProcedureParameters(string catalog, string schema, string procs)
		{
			if (catalog == null)
			{
				catalog = defaultCatalog;
			}
			if (schema == null)
			{
				schema = defaultSchema;
			}

			string key = BuildCacheKey(catalog, schema, procs);
			JavaHashtable<string, ConnectionHelpers> writers = state.writers;
			if (!writers.ContainsKey(key))
			{
				return null;
			}
			return ((ConnectionHelpers)writers.Get(key)).Payload as SpParameterInfo[];
		}

		/// <summary>
		/// Exact-key lookup in indexCache with the same null-to-default rule.
		/// </summary>
		public IndexInfo[] GetIndexes(string catalog, string schema, string indexes)
		{
			if (catalog == null)
			{
				catalog = defaultCatalog;
			}
			if (schema == null)
			{
				schema = defaultSchema;
			}

			string key = BuildCacheKey(catalog, schema, indexes);
			JavaHashtable<string, ConnectionHelpers> indexTable = indexCache;
			if (!indexTable.ContainsKey(key))
			{
				return null;
			}
			return ((ConnectionHelpers)indexTable.Get(key)).Payload as IndexInfo[];
		}

		/// <summary>
		/// An empty or null result is still stored as an empty array, so later lookups can tell
		/// that the pattern returned no indexes. For non-empty input, the first index's catalog and
		/// schema decide the key for the whole array.
		/// </summary>
		public void AddIndexes(string catalog, string schema, string indexPattern, IndexInfo[] indexes)
		{
			if (indexes == null || indexes.Length == 0)
			{
				this.StoreIndexes(BuildCacheKey(this.ResolveCatalog(catalog, null), this.ResolveSchema(schema, null), indexPattern), new IndexInfo[0]);
				return;
			}
			this.StoreIndexes(BuildCacheKey(this.ResolveCatalog(catalog, indexes[0].GetCatalogName()), this.ResolveSchema(schema, indexes[0].GetSchemaName()), indexPattern), indexes);
		}

		/// <summary>
		/// Empty input is cached as an empty array, as in AddIndexes.
		/// </summary>
		public void AddColumns(string catalog, string schema, string colPattern, ColumnInfo[] columns)
		{
			if (columns == null || columns.Length == 0)
			{
				this.StoreColumns(BuildCacheKey(this.ResolveCatalog(catalog, null), this.ResolveSchema(schema, null), colPattern), new ColumnInfo[0]);
				return;
			}
			if (colPattern == null)
			{
				// A result fetched without a table pattern, with catalog or schema unknown while
				// the configuration allows several, may cover many tables, so it is split per
				// table.
				bool sliceByTable = (catalog == null && ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false))
					|| (schema == null && ProviderOptions.Configurations.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false));
				if (sliceByTable)
				{
					JavaHashtable<string, JavaArrayList<ColumnInfo>> slicingHash = new JavaHashtable<string, JavaArrayList<ColumnInfo>>();
					int len = (columns != null) ? columns.Length : (0);
					for (int i = 0; i < len; i++)
					{
						var col = columns[i];
						var c = this.ResolveCatalog(catalog, ((ColumnInfo)col).GetCatalogName());
						var s = this.ResolveSchema(schema, ((ColumnInfo)col).GetSchemaName());
						var t = ((ColumnInfo)col).GetTableName();
						// Example: columns of tables A and B in schema S give two keys, (c, S, A)
						// and (c, S, B), and each array is stored separately. An exact GetColumns
						// call for A then finds its own entry.
						string sliceKey = BuildCacheKey(c, s, t);
						JavaArrayList<ColumnInfo> slice;
						if (!slicingHash.ContainsKey(sliceKey))
						{
							slice = new JavaArrayList<ColumnInfo>();
							slicingHash.Put(sliceKey, slice);
						}
						else
						{
							slice = slicingHash.Get(sliceKey);
						}
						slice.Add((ColumnInfo)col);
					}
					JavaEnumeration keyEnumer = (JavaEnumeration)slicingHash.Keys();
					while (keyEnumer.HasMoreElements())
					{
						var key = (string)keyEnumer.NextElement();
						JavaArrayList<ColumnInfo> column = slicingHash.Get(key);
						this.StoreColumns(key, column.ToArray());
					}
					return;
				}
			}

			// Otherwise the whole array is stored under one key, using the first column's catalog
			// and schema when they are present.
			var catalogName = columns[0].GetCatalogName();
			var schemaName = columns[0].GetSchemaName();
			this.StoreColumns(BuildCacheKey(this.ResolveCatalog(catalog, catalogName), this.ResolveSchema(schema, schemaName), colPattern), columns);
		}

		/// <summary>
		/// Same pattern as AddIndexes: empty results are kept as empty arrays, and the first
		/// parameter's names pick the key.
		/// </summary>
		public void AddProcedureParameters(string catalog, string schema, string procPattern, SpParameterInfo[] parms)
		{
			if (parms == null || parms.Length == 0)
			{
				this.StoreProcedureParameters(BuildCacheKey(this.ResolveCatalog(catalog, null), this.ResolveSchema(schema, null), procPattern), new SpParameterInfo[0]);
				return;
			}
			var catalogName = parms[0].GetCatalogName();
			var schemaName = parms[0].GetSchemaName();
			this.StoreProcedureParameters(BuildCacheKey(this.ResolveCatalog(catalog, (string)catalogName), this.ResolveSchema(schema, (string)schemaName), procPattern), parms);
		}

		/// <summary>
		/// Only the five tree node types are handled; Columns, Indexes, SpParameters and any other
		/// value fall through and change nothing.
		/// </summary>
		public void MarkCacheState(InMemoryMetaCacheContext.CacheNodeType cacheType, string catalog, string schema, InMemoryMetaCacheContext.CacheState cacheState)
		{
			switch (cacheType)
			{
				case InMemoryMetaCacheContext.CacheNodeType.Catalogs:
					this.SetCatalogsState(cacheState);
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Schemas:
					this.SetSchemasState(catalog, cacheState);
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Tables:
					this.SetTablesState(catalog, schema, cacheState);
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Views:
					this.SetViewsState(catalog, schema, cacheState);
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Procedures:
					this.SetProceduresState(catalog, schema, cacheState);
					break;
			}
		}

		/// <summary>
		/// When the tree reports expiry for the stored timeout, the tree and the three arrays'
		/// tables are replaced with empty ones. state.properties is left as it is.
		/// </summary>
		public void InitializeCache()
		{
			object syncRoot = this.GetCacheStateObject(InMemoryMetaCacheContext.CacheNodeType.Catalogs, null, null, null);
			lock (syncRoot)
			{
				if (state.handler.IsExpired(state.count))
				{
					state.handler = new CatalogCache2();
					indexCache = new JavaHashtable<string, ConnectionHelpers>();
					state.readers = new JavaHashtable<string, ConnectionHelpers>();
					state.writers = new JavaHashtable<string, ConnectionHelpers>();
				}
			}
		}

		/// <summary>
		/// Identifiers are normalized first, so a null catalog or schema refers to the same entry
		/// the Add* methods would have used.
		/// </summary>
		public void LoadCache(InMemoryMetaCacheContext.CacheNodeType cacheType, string catalog, string schema, string objectName)
		{
			string[] ids = this.GetIdentifiers(cacheType, catalog, schema, objectName);
			object syncRoot = this.GetCacheStateObject(cacheType, catalog, schema, objectName);

			string key;
			switch (cacheType)
			{
				case InMemoryMetaCacheContext.CacheNodeType.Catalogs:
				case InMemoryMetaCacheContext.CacheNodeType.Schemas:
				case InMemoryMetaCacheContext.CacheNodeType.Tables:
				case InMemoryMetaCacheContext.CacheNodeType.Views:
				case InMemoryMetaCacheContext.CacheNodeType.Procedures:
					lock (syncRoot)
					{
						// Tree node types are delegated to UpdateNode under the lock.
						state.handler.UpdateNode(cacheType, ids[0], ids[1], ids[2]);
					}
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Columns:
					key = BuildCacheKey(ids[0], ids[1], ids[2]);
					// The key is checked once without the lock and again inside it, so the lock is
					// only taken when there is something to remove, and a concurrent removal is
					// not repeated.
					if (state.readers.ContainsKey(key))
					{
						lock (syncRoot)
						{
							if (state.readers.ContainsKey(key))
							{
								// The table is cloned, the key removed from the copy, and the
								// reference swapped, so code still holding the old table sees it
								// unchanged.
								JavaHashtable<string, ConnectionHelpers> tmpHash = (JavaHashtable<string, ConnectionHelpers>)state.readers.Clone();
								tmpHash.Remove(key);
								state.readers = tmpHash;
							}
						}
					}
					break;

				// Same check, lock and swap pattern as Columns, applied to indexCache.
				case InMemoryMetaCacheContext.CacheNodeType.Indexes:
					key = BuildCacheKey(ids[0], ids[1], ids[2]);
					if (indexCache.ContainsKey(key))
					{
						lock (syncRoot)
						{
							if (indexCache.ContainsKey(key))
							{
								JavaHashtable<string, ConnectionHelpers> tmpHash = (JavaHashtable<string, ConnectionHelpers>)indexCache.Clone();
								tmpHash.Remove(key);
								indexCache = tmpHash;
							}
						}
					}
					break;

				// Same pattern, applied to the procedure-parameter table in state.writers.
				case InMemoryMetaCacheContext.CacheNodeType.SpParameters:
					key = BuildCacheKey(ids[0], ids[1], ids[2]);
					if (state.writers.ContainsKey(key))
					{
						lock (syncRoot)
						{
							if (state.writers.ContainsKey(key))
							{
								JavaHashtable<string, ConnectionHelpers> tmpHash = (JavaHashtable<string, ConnectionHelpers>)state.writers.Clone();
								tmpHash.Remove(key);
								state.writers = tmpHash;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Returns one object per normalized key and creates it on the first request, with the
		/// check repeated under a lock on state.properties. Since entries are only added here,
		/// repeat calls with the same identifiers return the same object.
		/// </summary>
		public object GetCachedNode(InMemoryMetaCacheContext.CacheNodeType cacheType, string catalog, string schema, string objectName)
		{
			string[] ids = this.GetIdentifiers(cacheType, catalog, schema, objectName);
			string key = BuildCacheKey(ids[0], ids[1], ids[2]);
			if (!state.properties.ContainsKey(key))
			{
				lock (state.properties)
				{
					if (!state.properties.ContainsKey(key))
					{
						state.properties.Put(key, new object());
					}
				}
			}
			return state.properties.Get(key);
		}

		/// <summary>
		/// All arguments are ignored; every caller gets the current tree, so all locks in this
		/// class share one monitor until InitializeCache replaces the tree.
		/// </summary>
		public object GetCacheStateObject(InMemoryMetaCacheContext.CacheNodeType cacheType, string catalog, string schema, string objectName)
		{
			return state.handler;
		}

		public void IncrementRefCount()
		{
			refCount++;
		}

		public void DecrementRefCount()
		{
			refCount--;
		}

		public int GetRefCount()
		{
			return refCount;
		}

		/// <summary>
		/// The copy gets the same defaults and timeout, and clones of the tree and the three
		/// tables. Its properties and refCount come fresh from the constructor, so objects from
		/// GetCachedNode are not shared with the original.
		/// </summary>
		public SchemaCacheSession Clone()
		{
			object cb = new SchemaCacheSession(defaultCatalog, defaultSchema, state.count);
			(cb as SchemaCacheSession).state.handler = state.handler.Clone() as CatalogCache2;
			(cb as SchemaCacheSession).indexCache = indexCache.Clone() as JavaHashtable<string, ConnectionHelpers>;
			(cb as SchemaCacheSession).state.readers = state.readers.Clone() as JavaHashtable<string, ConnectionHelpers>;
			(cb as SchemaCacheSession).state.writers = state.writers.Clone() as JavaHashtable<string, ConnectionHelpers>;
			return (SchemaCacheSession)cb;
		}

		/// <summary>
		/// Each store wraps the array with the current Unix time in milliseconds; Put replaces any
		/// entry already under the key.
		/// </summary>
		private void StoreColumns(string key, ColumnInfo[] columns)
		{
			object cacheElement = new ConnectionHelpers();
			(cacheElement as ConnectionHelpers).Payload = columns;
			(cacheElement as ConnectionHelpers).Timestamp = TimeHelper.GetUnixTimeMilliseconds();
			state.readers.Put(key, (ConnectionHelpers)cacheElement);
		}

		/// <summary>
		/// Same wrapping as StoreColumns, written to indexCache.
		/// </summary>
		private void StoreIndexes(string key, IndexInfo[] indexes)
		{
			object cacheElement = new ConnectionHelpers();
			((ConnectionHelpers)cacheElement).Payload = indexes;
			(cacheElement as ConnectionHelpers).Timestamp = TimeHelper.GetUnixTimeMilliseconds();
			indexCache.Put(key, (ConnectionHelpers)cacheElement);
		}

		/// <summary>
		/// Same wrapping as StoreColumns, written to state.writers.
		/// </summary>
		private void StoreProcedureParameters(string key, SpParameterInfo[] parms)
		{
			object cacheElement = new ConnectionHelpers();
			(cacheElement as ConnectionHelpers).Payload = parms;
			(cacheElement as ConnectionHelpers).Timestamp = TimeHelper.GetUnixTimeMilliseconds();
			state.writers.Put(key, (ConnectionHelpers)cacheElement);
		}

		/// <summary>
		/// A tree already marked Full keeps that state; any other state is overwritten.
		/// </summary>
		private void SetCatalogsState(InMemoryMetaCacheContext.CacheState catCacheState)
		{
			if (state.handler.State != InMemoryMetaCacheContext.CacheState.Full)
			{
				state.handler.State = catCacheState;
			}
		}

		/// <summary>
		/// A null catalog applies the state to every catalog entry, while an unknown catalog name
		/// changes nothing. In both cases, entries already Full are left alone.
		/// </summary>
		private void SetSchemasState(string catalog, InMemoryMetaCacheContext.CacheState cacheState)
		{
			if (catalog == null) {
				object entries = state.handler.GetAllEntries();
				for (int i = 0; i < (entries as JavaArrayList<CatalogCache>).Size(); i++) {
					object entry = (entries as JavaArrayList<CatalogCache>).Get(i);
					if (((CatalogCache)entry).State != InMemoryMetaCacheContext.CacheState.Full) {
						((CatalogCache)entry).State = cacheState;
					}
				}
			} else {
				object cacheEntry = state.handler.FindEntry(catalog);
				if (cacheEntry as CatalogCache != null) {
					if (((CatalogCache)cacheEntry).State != InMemoryMetaCacheContext.CacheState.Full) {
						((CatalogCache)cacheEntry).State = cacheState;
					}
				}
			}
		}

		/// <summary>
		/// A null catalog forwards the schema and state to every catalog entry; a catalog not found
		/// in the tree is ignored. Any Full check is left to CatalogCache.SetViewsState.
		/// </summary>
		private void SetViewsState(string catalog, string schema, InMemoryMetaCacheContext.CacheState cacheState)
		{
			if (catalog == null)
			{
				object entries = state.handler.GetAllEntries();
				int i = 0;
				while (i < (entries as JavaArrayList<CatalogCache>).Size())
				{
					object entry = (entries as JavaArrayList<CatalogCache>).Get(i);
					((CatalogCache)entry).SetViewsState(schema, cacheState);
					i += 1;
				}
			}
			else
			{
				var cacheEntry = state.handler.FindEntry(catalog);
				if (cacheEntry as CatalogCache == null)
				{
					return;
				}
				(cacheEntry as CatalogCache).SetViewsState(schema, cacheState);
			}
		}

		/// <summary>
		/// Same dispatch as SetViewsState, calling SetTablesState on the catalog entries.
		/// </summary>
		private void SetTablesState(string catalog, string schemaPattern, InMemoryMetaCacheContext.CacheState cacheState)
		{
			if (catalog == null)
			{
				object entries = state.handler.GetAllEntries();
				int i = 0;
				while (i < (entries as JavaArrayList<CatalogCache>).Size())
				{
					object entry = (entries as JavaArrayList<CatalogCache>).Get(i);
					((CatalogCache)entry).SetTablesState(schemaPattern, cacheState);
					i += 1;
				}
				return;
			}

			var cacheEntry = state.handler.FindEntry(catalog) as CatalogCache;

			if (cacheEntry == null)
				return;

			cacheEntry.SetTablesState(schemaPattern, cacheState);

		}

		/// <summary>
		/// Same dispatch as SetViewsState, calling SetProceduresState on the catalog entries.
		/// </summary>
		private void SetProceduresState(string catalog, string schema, InMemoryMetaCacheContext.CacheState cacheState)
		{
			if (catalog == null)
			{
				object entries = state.handler.GetAllEntries();
				int i = 0;
				while (i < (entries as JavaArrayList<CatalogCache>).Size())
				{
					object entry = (entries as JavaArrayList<CatalogCache>).Get(i);
					((CatalogCache)entry).SetProceduresState(schema, cacheState);
					i += 1;
				}
				return;
			}
			object cacheEntry = state.handler.FindEntry(catalog);
			if (cacheEntry as CatalogCache == null)
			{
				return;
			}
			(cacheEntry as CatalogCache).SetProceduresState(schema, cacheState);
			return;

		}

		/// <summary>
		/// Order of preference is the item's own catalog, then the caller's, then the default, with
		/// empty strings treated like null. For example, ("X", "") gives "X", and (null, null)
		/// gives defaultCatalog.
		/// </summary>
		private string ResolveCatalog(string catalogName, string itemCatalog)
		{
			object obj = itemCatalog;
			if (Utilities.IsNullOrEmpty(itemCatalog))
			{
				obj = catalogName;
			}
			if (Utilities.IsNullOrEmpty((string)obj))
			{
				obj = defaultCatalog;
			}
			return ((string)obj) as string;
		}

		/// <summary>
		/// Same order of preference as ResolveCatalog, applied to schema names.
		/// </summary>
		private string ResolveSchema(string schemaName, string itemSchema)
		{
			object obj = itemSchema;
			if (Utilities.IsNullOrEmpty(itemSchema))
			{
				obj = schemaName;
			}
			if (Utilities.IsNullOrEmpty((string)obj))
			{
				obj = defaultSchema;
			}
			string schema = ((string)obj) as string;
			return schema;
		}

		/// <summary>
		/// Blanks out the parts a node type does not use, so that keys and tree paths line up.
		/// Example: Tables with (null, null, "T") becomes (defaultCatalog, defaultSchema, null).
		/// Columns with the same input keeps "T", and a Catalogs request always becomes all nulls.
		/// </summary>
		private string[] GetIdentifiers(InMemoryMetaCacheContext.CacheNodeType cacheType, string catalog, string schema, string objectName)
		{
			switch (cacheType)
			{
				case InMemoryMetaCacheContext.CacheNodeType.Catalogs:
					objectName = null;
					schema = null;
					catalog = null;
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Schemas:
					if (catalog == null)
					{
						catalog = defaultCatalog;
					}
					objectName = null;
					schema = null;
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Tables:
				case InMemoryMetaCacheContext.CacheNodeType.Views:
				case InMemoryMetaCacheContext.CacheNodeType.Procedures:
					if (catalog == null)
					{
						catalog = defaultCatalog;
					}
					if (schema == null)
					{
						schema = defaultSchema;
					}
					objectName = null;
					break;
				case InMemoryMetaCacheContext.CacheNodeType.Columns:
				case InMemoryMetaCacheContext.CacheNodeType.Indexes:
				case InMemoryMetaCacheContext.CacheNodeType.SpParameters:
				default:
					if (catalog == null)
					{
						catalog = defaultCatalog;
					}
					if (schema == null)
					{
						schema = defaultSchema;
					}
					break;
			}
			object parts = new string[] { catalog, schema, objectName };
			return (string[])parts;
		}

		/// <summary>
		/// Runs once, before the type is first used, so that RegisterResourceResolver has been
		/// called before any method here needs it.
		/// </summary>
		static SchemaCacheSession()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
