/*
 * Serves as the front end of a metadata cache for one database connection. Catalog, schema, table,
 * view and procedure data go through a CatalogStore tree, while columns, indexes and procedure
 * parameters are kept in flat maps keyed by BuildCacheKey. Get methods return null for a miss and
 * an array, possibly empty, for a hit. Store methods fill in missing catalog and schema names from
 * the defaults given to the constructor. SetStateFor marks lists complete or partial, Invalidate
 * and ExpireIfStale drop data, and GetLock, GetStoreLock and the reference count let callers
 * coordinate their use of one instance.
 */
using System;
using System.Collections;
using System.Text;

using EvdeFen.Sql;

namespace App.Messaging
{
	//
	// Holds cache of schema information.
	//

	sealed class SchemaCache
	{
		/// <summary>
		/// Default schema, used when a caller gives none or when the configuration does not support
		/// multiple schemas.
		/// </summary>
		string m_strSchema;

		/// <summary>
		/// Default catalog, used the same way for catalogs.
		/// </summary>
		string m_strCatalog;

		CatalogStore m_schemaData;

		/// <summary>
		/// Starts at 1 for the creator; Acquire and Release change it and GetRefCount reads it.
		/// </summary>
		int m_nSchemaRefCnt;

		/// <summary>
		/// Cache lifetime in seconds, passed to CatalogStore.IsExpired.
		/// </summary>
		int m_nExpire;

		/// <summary>
		/// Holds the lock objects handed out by GetLock, one per BuildCacheKey key. ExpireIfStale
		/// does not clear it.
		/// </summary>
		KeyValueMap<string, object> m_syncObjects = new KeyValueMap<string, object>();

		/// <summary>
		/// The index, column and procedure parameter maps are keyed by BuildCacheKey of catalog,
		/// schema and object name. Their CacheEntry values wrap the stored arrays.
		/// </summary>
		KeyValueMap<string, CacheEntry> m_hashIndexInfoData = new KeyValueMap<string, CacheEntry>();

		KeyValueMap<string, CacheEntry> m_hashColumnData = new KeyValueMap<string, CacheEntry>();

		KeyValueMap<string, CacheEntry> m_hashProcedureParamData = new KeyValueMap<string, CacheEntry>();

		//
		// Holds cache of schema information.
		// strCatalog: Catalog name.
		// strSchema: Schema name.
		// nExpire: Lifetime of the cache in seconds.
		//

		public SchemaCache(string strCatalog, string strSchema, int nExpire)
		{
			m_strSchema = strSchema;
			m_strCatalog = strCatalog; // Current catalog name.
			m_schemaData = new CatalogStore(); // DB schema cache
			m_nExpire = nExpire;
			m_nSchemaRefCnt = 1;
		}

		//
		// Get normalized string first. 
		//

		static public string NormalizeKey(string str)
		{
			// A null name becomes an empty string, so null and empty names share one key; other
			// names are upper-cased, so "dbo" gives "DBO".
			if (str != null)
			{
				return str.ToUpper();
			}
			return "";
		}

		/// <summary>
		/// Appends a NUL after each of the three parts and upper-cases the result, so ("db", "dbo",
		/// "t1") gives "DB\0DBO\0T1\0". A null or empty part leaves its segment empty, so ("db",
		/// "dbo", null) gives "DB\0DBO\0\0".
		/// </summary>
		static public string BuildCacheKey(string strCatalog, string strSchema, string strTable)
		{
			StringBuilder br = new StringBuilder();

			if (!StringUtil.IsNullOrEmpty(strCatalog))
				br.Append(strCatalog);
			br.Append('\0');

			if (!StringUtil.IsNullOrEmpty(strSchema))
				br.Append(strSchema);
			br.Append('\0');

			if (!StringUtil.IsNullOrEmpty(strTable))
				br.Append(strTable);
			br.Append('\0');

			return br.ToString().ToUpper();
		}

		//
		// Register the catalog names.
		//

		public void AddCatalogs(String[] dbObjectList)
		{
			m_schemaData.AddCatalogs(dbObjectList);
		}

		//
		// Get the cached catalog names.
		//

		public String[] GetCatalogNames()
		{
			// Catalog names are returned only when the catalog list is Complete; otherwise null
			// tells the caller to load them.
			ItemList<object> arrayList = m_schemaData.Fetch(CachingDataAccess.MetadataKind.Catalogs, null, null, null);

			if (arrayList != null)
			{
				String[] dbObjectList = new String[arrayList.Size()];

				for (int i = 0; i < dbObjectList.Length; i++)
				{
					dbObjectList[i] = (String)arrayList.Get(i);
				}
				return dbObjectList;
			}
			else
			{
				return null;
			}
		}

		//
		// Save schema information.
		//

		public void StoreSchemas(string strCatalog, SchemaInfo[] schemaInfoList)
		{
			for (int i = 0; i < schemaInfoList.Length; i++)
			{
				SchemaInfo schemaInfo = schemaInfoList[i];
				// The catalog named in each SchemaInfo takes precedence over the argument, and the
				// default catalog is used if both are empty. The schema name goes in the name slot
				// with a null schema, as CatalogEntry.Store expects for the Schemas kind.
				string strCatalogT = GetCatalog(strCatalog, schemaInfo.GetCatalogName());
				string strSchema = schemaInfo.GetSchemaName();

				m_schemaData.Store(CachingDataAccess.MetadataKind.Schemas, strCatalogT, null, strSchema, schemaInfo);
			}
		}

		//
		// Get schema information.
		//

		public SchemaInfo[] GetSchemas(string strCatalog)
		{
			ItemList<object> arrayList = m_schemaData.Fetch(CachingDataAccess.MetadataKind.Schemas, strCatalog, null, null);

			if (arrayList != null)
			{
				SchemaInfo[] schemaInfoList = new SchemaInfo[arrayList.Size()];

				for (int i = 0; i < schemaInfoList.Length; i++)
				{
					schemaInfoList[i] = (SchemaInfo)arrayList.Get(i);
				}
				return schemaInfoList;
			}
			else
			{
				return null;
			}
		}

		//
		// Store table information.
		//

		public void StoreTables(string strCatalog, string strSchema, TableInfo[] tableInfoList)
		{
			for (int i = 0; i < tableInfoList.Length; i++)
			{
				TableInfo tableInfo = tableInfoList[i];
				string strCatalogT = GetCatalog(strCatalog, tableInfo.GetCatalogName());
				string strSchemaT = GetSchema(strSchema, tableInfo.GetSchemaName());

				// Tables are stored under MetadataKind.Views and views under MetadataKind.Tables.
				// GetTables and GetViews read with the same kinds, and SchemaEntry maps them to
				// its table and view data respectively.
				m_schemaData.Store(CachingDataAccess.MetadataKind.Views, strCatalogT, strSchemaT, tableInfo.GetTableName(), tableInfo);
			}
		}

		//
		// Get table information.
		//

		public TableInfo[] GetTables(string strCatalog, string strSchema, string strTable)
		{
			// Without support for multiple catalogs or schemas, the caller's names are replaced by
			// the defaults even when given. Both options count as false when unset.
			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) == false)
			{
				strCatalog = m_strCatalog;
			}

			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) == false)
			{
				strSchema = m_strSchema;
			}

			// A null table name asks for every table of the schema, which succeeds only when that
			// schema's table list was marked Complete.
			ItemList<object> arrayList = m_schemaData.Fetch(CachingDataAccess.MetadataKind.Views, strCatalog, strSchema, strTable);

			if (arrayList != null)
			{
				TableInfo[] tableInfoList = new TableInfo[arrayList.Size()];

				for (int i = 0; i < tableInfoList.Length; i++)
				{
					tableInfoList[i] = (TableInfo)arrayList.Get(i);
				}
				return tableInfoList;
			}
			else
			{
				return null;
			}
		}

		//
		// Store view information.
		//

		public void StoreViews(string strCatalog, string strSchema, TableInfo[] viewInfoList)
		{
			for (int i = 0; i < viewInfoList.Length; i++)
			{
				TableInfo viewInfo = viewInfoList[i];
				string strCatalogT = GetCatalog(strCatalog, viewInfo.GetCatalogName());
				string strSchemaT = GetSchema(strSchema, viewInfo.GetSchemaName());

				m_schemaData.Store(CachingDataAccess.MetadataKind.Tables, strCatalogT, strSchemaT, viewInfo.GetTableName(), viewInfo);
			}
		}

		//
		// Get view information.
		//

		public TableInfo[] GetViews(string strCatalog, string strSchema, string strView)
		{
			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) == false)
			{
				strCatalog = m_strCatalog;
			}

			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) == false)
			{
				strSchema = m_strSchema;
			}

			ItemList<object> arrayList = m_schemaData.Fetch(CachingDataAccess.MetadataKind.Tables, strCatalog, strSchema, strView);

			if (arrayList != null)
			{
				TableInfo[] viewInfoList = new TableInfo[arrayList.Size()];

				for (int i = 0; i < viewInfoList.Length; i++)
				{
					viewInfoList[i] = (TableInfo)arrayList.Get(i);
				}
				return viewInfoList;
			}
			else
			{
				return null;
			}
		}

		//
		// Save stored procedure information.
		//
		public void StoreProcedures(string strCatalog, string strSchema, SpInfo[] spInfoList)
		{
			for (int i = 0; i < spInfoList.Length; i++)
			{
				SpInfo spInfo = spInfoList[i];
				string strCatalogT = GetCatalog(strCatalog, spInfo.GetCatalogName());
				string strSchemaT = GetSchema(strSchema, spInfo.GetSchemaName());

				// Procedures are keyed by GetProcedureName within their schema.
				m_schemaData.Store(CachingDataAccess.MetadataKind.Procedures, strCatalogT, strSchemaT, spInfo.GetProcedureName(), spInfo);
			}
		}

		//
		// Get stored procedure information.
		//

		public SpInfo[] GetProcedures(string strCatalog, string strSchema, string strProc)
		{
			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleCatalogs, false) == false)
			{
				strCatalog = m_strCatalog;
			}

			if (DataAccessRegistry.AppConfig.GetConfigAsBoolean(DbOptions.SupportsMultipleSchemas, false) == false)
			{
				strSchema = m_strSchema;
			}

			ItemList<object> arrayList = m_schemaData.Fetch(CachingDataAccess.MetadataKind.Procedures, strCatalog, strSchema, strProc);

			if (arrayList != null)
			{
				SpInfo[] spInfoList = new SpInfo[arrayList.Size()];

				for (int i = 0; i < spInfoList.Length; i++)
				{
					spInfoList[i] = (SpInfo)arrayList.Get(i);
				}
				return spInfoList;
			}
			else
			{
				return null;
			}
		}


		public ColumnInfo[] GetColumns(string strCatalog, string strSchema, string strTable)
		{
			// Only null names take the defaults here. An empty string is kept and gives an empty
			// key segment, whereas GetCatalog and GetSchema, which are used when storing, replace
			// empty names too.
			if (strCatalog == null)
			{
				strCatalog = m_strCatalog;
			}

			if (strSchema == null)
			{
				strSchema = m_strSchema;
			}

			string key = BuildCacheKey(strCatalog, strSchema, strTable);

			// A named table is a single exact lookup; an empty array stored by StoreColumns comes
			// back as a hit.
			if (strTable != null)
			{
				if (m_hashColumnData.ContainsKey(key))
				{
					return (ColumnInfo[])m_hashColumnData.Get(key).value;
				}
				else
				{
					return null;
				}
			}
			else
			{
				ArrayList resultList = null;

				string strExpression = BuildCacheKey(strCatalog, strSchema, (string)null);

				// Dropping the last NUL turns "DB\0DBO\0\0" into "DB\0DBO\0", which is a prefix of
				// the key of every table in that schema. The NUL that remains stops schema "DBO"
				// from matching the keys of schema "DBO2".
				strExpression = StringHelper.Substring(strExpression, 0, strExpression.Length - 1);

				IReadable myEnumerator = m_hashColumnData.GetKeys();

				while (myEnumerator.HasValue())
				{
					String key2 = (String)myEnumerator.GetValueObject();

					if (StringUtil.StartsWith(key2, strExpression, false) == true)
					{
						if (resultList == null)
						{
							resultList = new ArrayList();
						}

						CacheEntry cacheInfo = m_hashColumnData.Get(key2);

						foreach (ColumnInfo o in (ColumnInfo[])cacheInfo.value)
						{
							resultList.Add(o);
						}
					}
				}

				// If no key matches, the result is null rather than an empty array, so an uncached
				// schema reads as a miss.
				if (resultList != null)
				{
					return (ColumnInfo[])resultList.ToArray(typeof(ColumnInfo));
				}
				else
				{
					return null;
				}
			}
		}

		//
		// Get information about stored procedure parameters.
		//

		public SpParameterInfo[] GetParameters(string strCatalog, string strSchema, string strProc)
		{
			if (strCatalog == null)
			{
				strCatalog = m_strCatalog;
			}

			if (strSchema == null)
			{
				strSchema = m_strSchema;
			}

			// Exact-key lookup only; a null procedure name matches only an entry stored with a
			// null or empty name.
			string key = BuildCacheKey(strCatalog, strSchema, strProc);

			if (m_hashProcedureParamData.ContainsKey(key))
			{
				return ( SpParameterInfo[] )m_hashProcedureParamData.Get(key).value;
			}
			else
			{
				return null;
			}
		}

		//
		// Get information about indexes.
		//

		public IndexInfo[] GetIndexes(string strCatalog, string strSchema, string strTable)
		{
			if (strCatalog == null)
			{
				strCatalog = m_strCatalog;
			}

			if (strSchema == null)
			{
				strSchema = m_strSchema;
			}

			string key = BuildCacheKey(strCatalog, strSchema, strTable);

			if (m_hashIndexInfoData.ContainsKey(key))
			{
				return (IndexInfo[])m_hashIndexInfoData.Get(key).value;
			}
			else
			{
				return null;
			}
		}

		//
		// Save index information.
		//

		public void StoreIndexes(string strCatalog, string strSchema, string strTable, IndexInfo[] indexInfos)
		{
			// A null or empty result is cached as an empty array under the key built from the
			// arguments and defaults. The next GetIndexes then sees a hit with no indexes instead
			// of a miss.
			if (indexInfos == null || indexInfos.Length == 0)
			{
				string strKeyIndex = BuildCacheKey(GetCatalog(strCatalog, null), GetSchema(strSchema, null), strTable);

				SetIndexInfo(strKeyIndex, new IndexInfo[0]);

				return;
			}

			// The key takes catalog and schema from the first index when it names them, so all
			// indexes are filed under that one table key.
			string strKey = BuildCacheKey(GetCatalog(strCatalog, indexInfos[0].GetCatalogName()), GetSchema(strSchema, indexInfos[0].GetSchemaName()), strTable);

			SetIndexInfo(strKey, indexInfos);
		}

		//
		// Save column information.
		//

		public void StoreColumns(string strCatalog, string strSchema, string strTable, ColumnInfo[] columnInfos)
		{
			if (columnInfos == null || columnInfos.Length == 0)
			{
				string strKeyColumn = BuildCacheKey(GetCatalog(strCatalog, null), GetSchema(strSchema, null), strTable);

				SetColumnInfo(strKeyColumn, new ColumnInfo[0]);

				return;
			}

			// All columns go under one key only when the table is named and both catalog and
			// schema are either given or fixed by a single-catalog or single-schema configuration.
			// Even then, the first column's own catalog and schema take precedence over the
			// arguments.
			if ((strTable != null)
				&&
				(strCatalog != null
				 || DataAccessRegistry.AppConfig.GetConfigAsBoolean(
					 DbOptions.SupportsMultipleCatalogs, false) == false)
				&&
				(strSchema != null
				 || DataAccessRegistry.AppConfig.GetConfigAsBoolean(
					 DbOptions.SupportsMultipleSchemas, false) == false)
			   )
			{
				string key = BuildCacheKey(
					GetCatalog(strCatalog, columnInfos[0].GetCatalogName()),
					GetSchema(strSchema, columnInfos[0].GetSchemaName()),
					strTable);

				SetColumnInfo(key, columnInfos);
			}
			else
			{
				// Otherwise the columns are grouped by their own catalog, schema and table, so
				// columns of T1 and T2 from one call become two entries. Each group replaces
				// whatever was cached under its key.
				Hashtable kvTable = new Hashtable();

				for (int i = 0, nc = columnInfos == null? 0: columnInfos.Length; i < nc; ++i)
				{
					ColumnInfo columnInfo = columnInfos[i];
					string strCatalogT = GetCatalog(strCatalog, columnInfo.GetCatalogName());
					string strSchemaT = GetSchema(strSchema, columnInfo.GetSchemaName());
					String strTableT = columnInfo.GetTableName();

					string caKey = BuildCacheKey(strCatalogT, strSchemaT, strTableT);

					ArrayList arrayList;

					if (kvTable.ContainsKey(caKey))
					{
						arrayList = (ArrayList)kvTable[caKey];
					}
					else
					{
						arrayList = new ArrayList();

						kvTable[caKey] = arrayList;
					}

					arrayList.Add(columnInfo);
				}

				IEnumerator myEnumerator = kvTable.Keys.GetEnumerator();

				while (myEnumerator.MoveNext())
				{
					string key = (string)myEnumerator.Current;

					ArrayList arrayList = (ArrayList)kvTable[key];

					SetColumnInfo(key, (ColumnInfo[])arrayList.ToArray(typeof(ColumnInfo)));
				}
			}
		}

		//
		// Save procedure parameter information.
		//

		public void StoreParameters(string strCatalog, string strSchema, string strProc, SpParameterInfo[] ppInfoList)
		{
			// Empty results are handled as in StoreIndexes, here for procedure parameters.
			if (ppInfoList == null || ppInfoList.Length == 0)
			{
				string strKeyProcParam = BuildCacheKey(GetCatalog(strCatalog, null), GetSchema(strSchema, null), strProc);

				SetProcParamInfo(strKeyProcParam, new SpParameterInfo[0]);

				return;
			}

			string strKey = BuildCacheKey(GetCatalog(strCatalog, ppInfoList[0].GetCatalogName()), GetSchema(strSchema, ppInfoList[0].GetSchemaName()), strProc);

			SetProcParamInfo(strKey, ppInfoList);
		}

		//
		// Update the cache state of the given kind of object.
		//

		public void SetStateFor(CachingDataAccess.MetadataKind rootList, string database, string schema, CachingDataAccess.CacheState refresh)
		{
			// Catalogs sets the catalog list state and Schemas sets a catalog's schema list.
			// Views, Tables and Procedures set the table, view and procedure lists of a schema,
			// and other kinds are ignored. None of these paths lowers a state that is already
			// Complete.
			if (rootList == CachingDataAccess.MetadataKind.Catalogs)
			{
				SetTypeCache(refresh);
				return;
			}

			if (rootList == CachingDataAccess.MetadataKind.Schemas)
			{
				RefreshCatalog(database, refresh);
				return;
			}

			if (rootList == CachingDataAccess.MetadataKind.Views)
			{
				RefreshTable(database, schema, refresh);
				return;
			}

			if (rootList == CachingDataAccess.MetadataKind.Tables)
			{
				RefreshView(database, schema, refresh);
				return;
			}

			if (rootList == CachingDataAccess.MetadataKind.Procedures)
			{
				RefreshProcedure(database, schema, refresh);
				return;
			}
		}

		//
		// 期限切れのキャッシュを破棄します.
		//

		public void ExpireIfStale()
		{
			// GetStoreLock returns the current m_schemaData, so the check runs under that store's
			// lock; after the replacement, later callers lock the new store. The new CatalogStore
			// takes a fresh creation time, which restarts the lifetime, and the column, index and
			// parameter maps are emptied with it.
			lock (GetStoreLock(CachingDataAccess.MetadataKind.Catalogs, null, null, null))
			{
				if (m_schemaData.IsExpired(m_nExpire))
				{
					m_schemaData = new CatalogStore();

					m_hashColumnData = new KeyValueMap<string, CacheEntry>();

					m_hashIndexInfoData = new KeyValueMap<string, CacheEntry>();

					m_hashProcedureParamData = new KeyValueMap<string, CacheEntry>();
				}
			}
		}

		//
		// キャッシュを削除する.
		//

		public void Invalidate(CachingDataAccess.MetadataKind rootList, string strCatalog, string strSchema, string strName)
		{
			// Names are completed by kind first. For Schemas the schema is set to null, so
			// invalidating one schema drops every cached schema of its catalog. For Tables, Views
			// and Procedures the name is set to null, so the whole list of that schema is dropped.
			string[] names = ParseNameCompletion(rootList, strCatalog, strSchema, strName);

			object tl = GetStoreLock(rootList, strCatalog, strSchema, strName);

			switch (rootList)
			{
				// Catalogs empties the whole CatalogStore, but the column, index and parameter
				// maps are left as they are.
				case CachingDataAccess.MetadataKind.Catalogs:
					lock (tl)
					{
						m_schemaData.Invalidate(rootList, names[0], names[1], names[2]);
					}
					break;

				case CachingDataAccess.MetadataKind.Schemas:
				case CachingDataAccess.MetadataKind.Tables:
				case CachingDataAccess.MetadataKind.Views:
				case CachingDataAccess.MetadataKind.Procedures:
					lock (tl)
					{
						m_schemaData.Invalidate(rootList, names[0], names[1], names[2]);
					}
					break;

				// Columns keep the given name. The key is checked before locking and again under
				// the lock, and the removal goes through a clone that then replaces the map.
				case CachingDataAccess.MetadataKind.Columns:
				string keyColumn = BuildCacheKey(names[0], names[1], names[2]);

				if (m_hashColumnData.ContainsKey(keyColumn))
				{
					lock (tl)
					{
						if (m_hashColumnData.ContainsKey(keyColumn))
						{
							KeyValueMap<string, CacheEntry> h = (KeyValueMap<string, CacheEntry>)m_hashColumnData.Clone();

							h.RemoveKey(keyColumn);

							m_hashColumnData = h;
						}
					}
				}
				break;

				case CachingDataAccess.MetadataKind.Indexes:
				string keyIndex = BuildCacheKey(names[0], names[1], names[2]);

				if (m_hashIndexInfoData.ContainsKey(keyIndex))
				{
					lock (tl)
					{
						if (m_hashIndexInfoData.ContainsKey(keyIndex))
						{
							KeyValueMap<string, CacheEntry> h = (KeyValueMap<string, CacheEntry>)m_hashIndexInfoData.Clone();

							h.RemoveKey(keyIndex);

							m_hashIndexInfoData = h;
						}
					}
				}
				break;
				case CachingDataAccess.MetadataKind.ProcedureParameters:
				string keyProcedure = BuildCacheKey(names[0], names[1], names[2]);

				if (m_hashProcedureParamData.ContainsKey(keyProcedure))
				{
					lock (tl)
					{
						if (m_hashProcedureParamData.ContainsKey(keyProcedure))
						{
							KeyValueMap<string, CacheEntry> h = (KeyValueMap<string, CacheEntry>)m_hashProcedureParamData.Clone();

							h.RemoveKey(keyProcedure);

							m_hashProcedureParamData = h;
						}
					}
				}
				break;
			}
		}

		//
		// 同期オブジェクトを取得します.
		//

		public object GetLock(CachingDataAccess.MetadataKind rootList, string strCatalog, string strSchema, string strName)
		{
			string[] names = ParseNameCompletion(rootList, strCatalog, strSchema, strName);
			// Keys come from the completed names, so GetLock(Tables, "db", "dbo", "t1") uses
			// "DB\0DBO\0\0". All tables of one schema therefore share a lock, while each column
			// key gets its own.
			string key = BuildCacheKey(names[0], names[1], names[2]);

			// The key is checked once without the lock and again inside it, so concurrent first
			// calls for one key still create only one object.
			if (!m_syncObjects.ContainsKey(key))
			{
				lock (m_syncObjects)
				{
					if (!m_syncObjects.ContainsKey(key))
					{
						m_syncObjects.Put(key, new Object());
					}
				}
			}
			return m_syncObjects.Get(key);
		}

		//
		// 読み込みロック対象のオブジェクトを取得します.
		//

		public object GetStoreLock(CachingDataAccess.MetadataKind rootList, string strCatalog, string strSchema, string strName)
		{
			// All arguments are ignored; the lock is always the current CatalogStore instance,
			// which changes whenever ExpireIfStale replaces it.
			return m_schemaData;
		}

		//
		// 参照カウントをインクリメントします.
		//

		public void Acquire()
		{
			m_nSchemaRefCnt++;
		}

		//
		// 参照カウントをデクリメントします.
		//

		public void Release()
		{
			m_nSchemaRefCnt--;
		}

		//
		// 参照カウントを取得します.
		//

		public int GetRefCount()
		{
			return m_nSchemaRefCnt;
		}

		//
		// 独立したスキーマ情報を持つコピーを作成します。
		//

		public SchemaCache Snapshot()
		{
			// The snapshot starts with reference count 1 and its own empty lock map. The catalog
			// tree is copied entry by entry through CopyStore, while the three flat maps are
			// cloned.
			SchemaCache sc = new SchemaCache(m_strCatalog, m_strSchema, m_nExpire);

			sc.m_schemaData = m_schemaData.CopyStore();

			sc.m_hashColumnData = (KeyValueMap<string, CacheEntry>)m_hashColumnData.Clone();

			sc.m_hashIndexInfoData = (KeyValueMap<string, CacheEntry>)m_hashIndexInfoData.Clone();

			sc.m_hashProcedureParamData = (KeyValueMap<string, CacheEntry>)m_hashProcedureParamData.Clone();

			return sc;
		}

		//
		// カラムキャッシュを保存します.
		//

		private void SetColumnInfo(string strKey, ColumnInfo[] columnInfoList)
		{
			CacheEntry ci
				= new CacheEntry();

			ci.value = columnInfoList;
			// The timestamp is in the same units as Clock.CurrentTimeMillis(); IsExpired compares these against
			// seconds times 1000.
			ci.timestamp = Clock.CurrentTimeMillis();

			m_hashColumnData.Put(strKey, ci);
		}

		//
		// インデックスキャッシュを保存します.
		//

		private void SetIndexInfo(string strKey, IndexInfo[] ar)
		{
			CacheEntry ci
				= new CacheEntry();

			ci.value = ar;
			ci.timestamp = Clock.CurrentTimeMillis();

			m_hashIndexInfoData.Put(strKey, ci);
		}

		//
		// プロシージャパラメタキャッシュを保存します.
		//

		private void SetProcParamInfo(string strKey, SpParameterInfo[] strProcedureParameterList)
		{
			CacheEntry ci
				= new CacheEntry();

			ci.value = strProcedureParameterList;
			ci.timestamp = Clock.CurrentTimeMillis();

			m_hashProcedureParamData.Put(strKey, ci);
		}

		//
		// カタログ一覧キャッシュの状態を更新します.
		// 完了状態の場合は変更しません.
		//

		private void SetTypeCache(CachingDataAccess.CacheState refreshFlag)
		{
			// A catalog list that is already Complete is left as it is.
			if (m_schemaData.State != CachingDataAccess.CacheState.Complete)
			{
				m_schemaData.State = refreshFlag;
			}
		}

		//
		// カタログキャッシュのフラグを更新します.
		//

		private void RefreshCatalog(string strCatalog, CachingDataAccess.CacheState refreshFlag)
		{
			CatalogEntry dbProperty;

			// A null catalog updates every cached catalog, and an unknown named catalog is
			// ignored. A schema list that is already Complete is kept.
			if (strCatalog == null)
			{
				ItemList<CatalogEntry> dbPropertyList = m_schemaData.GetAllCatalogs();

				for (int i = 0; i < dbPropertyList.Size(); i++)
				{
					dbProperty = dbPropertyList.Get(i);
					if (dbProperty.State != CachingDataAccess.CacheState.Complete)
					{
						dbProperty.State = refreshFlag;
					}
				}
				return;
			}

			dbProperty = m_schemaData.FindCatalog(strCatalog);

			if (dbProperty != null)
			{
				if (dbProperty.State != CachingDataAccess.CacheState.Complete)
				{
					dbProperty.State = refreshFlag;
				}
			}
		}

		//
		// テーブルキャッシュのフラグを更新します.
		//

		private void RefreshTable(string strCatalog, string strSchema, CachingDataAccess.CacheState refreshFlag)
		{
			CatalogEntry dbProperty;

			// A null catalog updates every cached catalog, and an unknown named catalog is
			// ignored. The schema argument is passed on, where null again means every schema.
			if (strCatalog == null)
			{
				ItemList<CatalogEntry> dbPropertyList = m_schemaData.GetAllCatalogs();

				for (int i = 0; i < dbPropertyList.Size(); i++)
				{
					dbProperty = dbPropertyList.Get(i);
					dbProperty.SetTablesState(strSchema, refreshFlag);
				}
				return;
			}

			dbProperty = m_schemaData.FindCatalog(strCatalog);

			if (dbProperty != null)
			{
				dbProperty.SetTablesState(strSchema, refreshFlag);
			}
		}

		//
		// ビューキャッシュのフラグを更新します.
		//

		private void RefreshView(string strCatalog, string strSchema, CachingDataAccess.CacheState refreshFlag)
		{
			CatalogEntry dbProperty;

			// Follows the same pattern as RefreshTable and ends in SetViewsState, which passes
			// MetadataKind.Tables down.
			if (strCatalog == null)
			{
				ItemList<CatalogEntry> dbPropertyList = m_schemaData.GetAllCatalogs();

				for (int i = 0; i < dbPropertyList.Size(); i++)
				{
					dbProperty = dbPropertyList.Get(i);
					dbProperty.SetViewsState(strSchema, refreshFlag);
				}
				return;
			}

			dbProperty = m_schemaData.FindCatalog(strCatalog);

			if (dbProperty != null)
			{
				dbProperty.SetViewsState(strSchema, refreshFlag);
			}
		}

		//
		// プロシージャキャッシュのフラグを更新します.
		//

		private void RefreshProcedure(string strCatalog, string strSchema, CachingDataAccess.CacheState refreshFlag)
		{
			CatalogEntry dbProperty;

			if (strCatalog == null)
			{
				ItemList<CatalogEntry> dbPropertyList = m_schemaData.GetAllCatalogs();

				for (int i = 0; i < dbPropertyList.Size(); i++)
				{
					dbProperty = dbPropertyList.Get(i);
					dbProperty.SetProceduresState(strSchema, refreshFlag);
				}
				return;
			}

			dbProperty = m_schemaData.FindCatalog(strCatalog);

			if (dbProperty != null)
			{
				dbProperty.SetProceduresState(strSchema, refreshFlag);
			}
		}

		//
		// カタログ名を得ます.
		//

		private string GetCatalog(string strCatalogBase, string strCatalogOption)
		{
			// Takes the name carried by the metadata object first, then the caller's name, then
			// the default. So ("A", "B") gives "B", ("A", "") gives "A" and (null, null) gives
			// m_strCatalog.
			string strCatalog = strCatalogOption;

			if (StringUtil.IsNullOrEmpty(strCatalogOption))
			{
				strCatalog = strCatalogBase;
			}

			if (StringUtil.IsNullOrEmpty(strCatalog))
			{
				strCatalog = m_strCatalog;
			}
			return strCatalog;
		}

		//
		// スキーマ名を得ます.
		//

		private string GetSchema(string strSchemaBase, string strSchemaOption)
		{
			// Uses the same order as GetCatalog, for schemas.
			string strSchema = strSchemaOption;

			if (StringUtil.IsNullOrEmpty(strSchemaOption))
			{
				strSchema = strSchemaBase;
			}

			if (StringUtil.IsNullOrEmpty(strSchema))
			{
				strSchema = m_strSchema;
			}
			return strSchema;
		}

		//
		// キャッシュ利用時のテンポラリのNull値を補完する.
		//

		private string[] ParseNameCompletion(CachingDataAccess.MetadataKind rootList, string strCatalog, string strSchema, string strName)
		{
			// Each kind keeps only the name parts that identify its cache level and fills a null
			// catalog and schema with the defaults. Invalidate and GetLock then build the key of
			// the list that holds the object.
			switch (rootList)
			{
				// refresh対象が全体の場合.
				case CachingDataAccess.MetadataKind.Catalogs:
					strCatalog = null;
					strSchema = null;
					strName = null;
					break;

				// refresh対象がschemaの場合.
				case CachingDataAccess.MetadataKind.Schemas:
					strCatalog = (strCatalog != null ? strCatalog : m_strCatalog);
					strSchema = null;
					strName = null;
					break;

				// refresh対象がtable,view,procの場合.
				case CachingDataAccess.MetadataKind.Tables:
				case CachingDataAccess.MetadataKind.Views:
				case CachingDataAccess.MetadataKind.Procedures:
					strCatalog = (strCatalog != null ? strCatalog : m_strCatalog);
					strSchema = (strSchema != null ? strSchema : m_strSchema);
					strName = null;
					break;

				// param,column,indexの場合.
				case CachingDataAccess.MetadataKind.Columns:
				case CachingDataAccess.MetadataKind.Indexes:
				case CachingDataAccess.MetadataKind.ProcedureParameters:
				// Unknown kinds are completed like columns and keep all three parts.
				default:
					strCatalog = (strCatalog != null ? strCatalog : m_strCatalog);
					strSchema = (strSchema != null ? strSchema : m_strSchema);
					break;
			}
			return new [] { strCatalog, strSchema, strName };
		}
	}
}
