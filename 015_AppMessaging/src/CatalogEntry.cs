/*
 * Caches the schemas of one catalog, keyed by the upper-cased schema name, and passes table, view
 * and procedure metadata on to the SchemaEntry of the right schema. Store creates schema entries
 * when they are first needed. Fetch returns null for a cache miss and a list, possibly empty, for
 * a hit. State records whether the schema list itself is fully loaded. InvalidateSchema and the
 * Set*State methods either change this catalog's schema map or pass the request down to one schema
 * entry or to all of them.
 */
#region Using directives

using System;

using EvdeFen.Sql;

#endregion

namespace App.Messaging
{
	//
	// データベースのオブジェクトキャッシュ .
	//

	sealed class CatalogEntry
	{
		/// <summary>
		/// Complete means the schema list of this catalog is fully loaded, so Fetch can answer a
		/// full listing or a missing schema from the cache instead of returning null.
		/// </summary>
		public CachingDataAccess.CacheState State;

		string m_strCatalog;

		/// <summary>
		/// Keyed by SchemaCache.NormalizeKey of the schema name, so "dbo" and "DBO" share one
		/// entry.
		/// </summary>
		KeyValueMap<string, SchemaEntry> m_haschSchemaData;

		//
		// キャッシュ情報を初期化します.
		//

		public CatalogEntry(string strCatalog)
		{
			m_strCatalog = strCatalog;
			State = CachingDataAccess.CacheState.Unset;
			m_haschSchemaData = new KeyValueMap<string, SchemaEntry>();
		}

		//
		// エントリキー（カタログ名）を取得します.
		//

		public string GetName()
		{
			return m_strCatalog;
		}

		//
		// スキーマキャッシュ情報をクリアします.
		//

		public void InvalidateSchema(CachingDataAccess.MetadataKind rootList, string strSchema, string strTable)
		{
			// スキーマの削除を行います。
			if (rootList == CachingDataAccess.MetadataKind.Schemas)
			{
				// A null schema with the Schemas kind drops every cached schema and marks the list
				// as not loaded.
				if (strSchema == null)
				{
					m_haschSchemaData = new KeyValueMap<string, SchemaEntry>();

					State = CachingDataAccess.CacheState.Unset;
					return;
				}
				else
				{
					string strKeySchema = SchemaCache.NormalizeKey(strSchema);

					// An unknown schema leaves the map and State unchanged. For a known one, the
					// key is removed from a clone and the clone replaces the field. State becomes
					// Partial because one schema is now missing.
					if (m_haschSchemaData.ContainsKey(strKeySchema))
					{
						KeyValueMap<string, SchemaEntry> hashTable = (KeyValueMap<string, SchemaEntry>)m_haschSchemaData.Clone();

						hashTable.RemoveKey(strKeySchema);

						m_haschSchemaData = hashTable;

						State = CachingDataAccess.CacheState.Partial;
						return;
					}
				}
			}
			else
			{
				// For the other kinds, a null schema passes the request to every schema entry, and
				// a named schema passes it only to that entry, if it is cached.
				if (strSchema == null)
				{
					using (ItemEnumerator2<SchemaEntry> ie = GetAllSchemas().Iterate())
						while (ie.MoveNext())
						{
							SchemaEntry schemaProperty = ie.s;

							schemaProperty.Invalidate(rootList, strTable);
						}
				}
				else
				{
					SchemaEntry schemaProperty = FindSchema(strSchema);

					if (schemaProperty != null)
					{
						schemaProperty.Invalidate(rootList, strTable);
					}
				}
			}
		}

		//
		// テーブルキャッシュのフラグを更新します.
		//

		public void SetTablesState(string strSchema, CachingDataAccess.CacheState f)
		{
			// MetadataKind.Views is the kind SchemaEntry routes to its table map and flag, so this
			// updates the table state; SetViewsState below passes Tables for the same reason.
			SetSchemaStates(CachingDataAccess.MetadataKind.Views, f, strSchema);
		}

		//
		// ビューキャッシュのフラグを更新します.
		//

		public void SetViewsState(string strSchema, CachingDataAccess.CacheState refreshFlag)
		{
			SetSchemaStates(CachingDataAccess.MetadataKind.Tables, refreshFlag, strSchema);
		}

		//
		// プロシージャキャッシュのフラグを更新します.
		//

		public void SetProceduresState(string strSchema, CachingDataAccess.CacheState refreshFlag)
		{
			SetSchemaStates(CachingDataAccess.MetadataKind.Procedures, refreshFlag, strSchema);
		}

		//
		// スキーマ情報を取得します.
		//

		public SchemaEntry FindSchema(string strSchema)
		{
			SchemaEntry schemaProperty = null;

			string strKeySchema = SchemaCache.NormalizeKey(strSchema);

			if (m_haschSchemaData.ContainsKey(strKeySchema))
			{
				schemaProperty = m_haschSchemaData.Get(strKeySchema);
			}
			return schemaProperty;
		}

		//
		// 全スキーマキャッシュ情報を取得します.
		//

		public ItemList<SchemaEntry> GetAllSchemas()
		{
			ItemList<SchemaEntry> dbSchemaList = new ItemList<SchemaEntry>();

			IReadable ie = m_haschSchemaData.GetKeys();

			while (ie.HasValue())
			{
				string strKeySchema = (string)ie.GetValueObject();
				dbSchemaList.Add(m_haschSchemaData.Get(strKeySchema));
			}
			return dbSchemaList;
		}

		//
		// キャッシュ情報を保存します.
		//

		public void Store(CachingDataAccess.MetadataKind rootList, string strSchema, string strTable, Object columnInfo)
		{
			// For the Schemas kind the schema name travels in strTable, because StoreSchemas
			// passes null as the schema and the schema name as the name. The SchemaInfo becomes a
			// fresh SchemaEntry that replaces any old one, which drops its cached tables, views
			// and procedures.
			if (rootList == CachingDataAccess.MetadataKind.Schemas)
			{
				string strKeySchema
					= SchemaCache.NormalizeKey(strTable);

				if (!m_haschSchemaData.ContainsKey(strKeySchema))
				{
					m_haschSchemaData.Put(strKeySchema,
						new SchemaEntry((SchemaInfo)columnInfo));
				}
				else
				{
					m_haschSchemaData.RemoveKey(strKeySchema);

					m_haschSchemaData.Put(strKeySchema, new SchemaEntry((SchemaInfo)columnInfo));
				}
			}
			else
			{
				// プロパティを取得します.
				SchemaEntry schemaProperty = null;

				// Other kinds need a schema entry. If none is cached, one is created from this
				// catalog and schema name, so storing a table does not require the schema to have
				// been stored first.
				string stKeySchema
					= SchemaCache.NormalizeKey(strSchema);

				if (m_haschSchemaData.ContainsKey(stKeySchema))
				{
					schemaProperty
						= m_haschSchemaData.Get(stKeySchema);
				}
				else
				{
					schemaProperty
						= new SchemaEntry(new SchemaInfo(m_strCatalog, strSchema, (PropertyMap)null));

					m_haschSchemaData.Put(stKeySchema, schemaProperty);
				}

				// プロパティを保存します.
				schemaProperty.Store(rootList, strTable, columnInfo);
			}
		}

		//
		// キャッシュ情報を検索します.
		// カタログ、スキーマ情報を取得します.
		//

		public ItemList<object> Fetch(CachingDataAccess.MetadataKind dtype, string strSchema, string strTable)
		{
			ItemList<object> schemaList = new ItemList<object>();
			ItemList<SchemaEntry> schemaProperty = new ItemList<SchemaEntry>();

			// A null schema means all cached schemas; a named schema that is not cached gives an
			// empty candidate list.
			if (strSchema == null)
			{
				schemaProperty.AddAll(GetAllSchemas());
			}
			else
			{
				SchemaEntry stSchema
					= FindSchema(strSchema);

				if (stSchema != null)
				{
					schemaProperty.Add(stSchema);
				}
			}

			// スキーマ情報を取得する.
			if (CachingDataAccess.MetadataKind.Schemas == dtype)
			{
				// Listing all schemas is answered from the cache only when State is Complete. A
				// cached named schema gives its SchemaInfo. A missing one gives an empty list when
				// State is Complete (known absent) and null otherwise; for example, missing "dbo"
				// under Partial returns null.
				if (strSchema == null && !(State == CachingDataAccess.CacheState.Complete))
				{
					return null;
				}

				if (schemaProperty.Size() == 0 && !(State == CachingDataAccess.CacheState.Complete))
				{
					return null;
				}

				ItemList<object> si = new ItemList<object>();

				using (ItemEnumerator2<SchemaEntry> ie = schemaProperty.Iterate())
					while (ie.MoveNext())
					{
						si.Add(ie.s.GetSchemaInfo());
					}

				return si;
			}
			else
			{
				if (strSchema == null && !(State == CachingDataAccess.CacheState.Complete))
				{
					return null;
				}

				// For tables, views and procedures a missing schema is always a miss. A null from
				// any schema entry makes the whole result null, so a partly merged list is never
				// returned.
				if (schemaProperty.Size() == 0)
				{
					return null;
				}

				using (ItemEnumerator2<SchemaEntry> ie = schemaProperty.Iterate())
					while (ie.MoveNext())
					{
						ItemList<object> ar
							= ie.s.Fetch(dtype, strTable);

						if (ar == null)
						{
							return null;
						}

						schemaList.AddAll(ar);
					}
				return schemaList;
			}
		}

		//
		// 独立したスキーマ情報を持つコピーを作成します。
		//

		public CatalogEntry Copy()
		{
			CatalogEntry sz = new CatalogEntry(m_strCatalog);

			sz.State = State;

			// Each SchemaEntry is copied, so the copies do not share their maps.
			IReadable ie = m_haschSchemaData.GetKeys();

			while (ie.HasValue())
			{
				string strKeySchema = (string)ie.GetValueObject();
				sz.m_haschSchemaData.Put(strKeySchema, m_haschSchemaData.Get(strKeySchema).Copy());
			}

			return sz;
		}

		//
		// スキーマごとのキャッシュ状態を更新します.
		//

		private void SetSchemaStates(CachingDataAccess.MetadataKind rootList, CachingDataAccess.CacheState f, string strSchema)
		{
			// With a null schema every cached schema entry is updated; a named schema that is not
			// cached is ignored.
			if (strSchema == null)
			{
				using (ItemEnumerator2<SchemaEntry> ie = GetAllSchemas().Iterate())
					while (ie.MoveNext())
					{
						SchemaEntry schemaProperty = ie.s;

						schemaProperty.SetState(rootList, f);
					}
				return;
			}

			SchemaEntry sprop = FindSchema(strSchema);

			if (sprop != null)
			{
				sprop.SetState(rootList, f);
			}
		}
	}
}
