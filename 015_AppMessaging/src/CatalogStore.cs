/*
 * Forms the top level of the metadata cache: it maps upper-cased catalog names to CatalogEntry
 * objects and forwards Store, Fetch and Invalidate calls to them. Store creates a catalog entry
 * when it is first needed. State says whether the catalog list is fully loaded, and the creation
 * time taken in the constructor drives IsExpired. Fetch follows the same rule as the lower levels:
 * null is a cache miss and a list is a hit.
 */
#region Using directives

using System;

using EvdeFen.Sql;

#endregion

namespace App.Messaging
{
	//
	// データベースオブジェクトキャッシュ.
	//

	sealed class CatalogStore
	{
		//
		// キャッシュが作成された時刻.
		//

		long m_fileSavedTime;

		//
		// カタログ別のキャッシュです.
		//

		KeyValueMap<string, CatalogEntry> m_hashDBProperty;

		//
		// キャッシュの状態.
		//

		public CachingDataAccess.CacheState State;

		//
		// データベース別オブジェクトの保存様式を初期化します。
		//

		public CatalogStore()
		{
			m_fileSavedTime = Clock.CurrentTimeMillis();

			State = CachingDataAccess.CacheState.Unset;

			m_hashDBProperty = new KeyValueMap<string, CatalogEntry>();
		}

		//
		// カタログを登録します. 既存のエントリは置き換えます.
		//
		// [String[]]strDBObjectList : カタログリスト.
		//

		public void AddCatalogs(String[] strDBObjectList)
		{
			// strDBObjectList must not be null. An existing catalog is replaced by a new, empty
			// CatalogEntry, so its cached schemas are discarded. The entry keeps the name as
			// given, while its key is upper-cased.
			for (int i = 0; i < strDBObjectList.Length; i++)
			{
				string strKeyCatalog = SchemaCache.NormalizeKey(strDBObjectList[i]);

				if (!m_hashDBProperty.ContainsKey(strKeyCatalog))
				{
					m_hashDBProperty.Put(strKeyCatalog, new CatalogEntry(strDBObjectList[i]));
				}
				else
				{
					m_hashDBProperty.RemoveKey(strKeyCatalog);

					m_hashDBProperty.Put(strKeyCatalog, new CatalogEntry(strDBObjectList[i]));
				}
			}
		}

		//
		// メタデータのキャッシュ情報をクリアします.
		//

		public void Invalidate(CachingDataAccess.MetadataKind rootList, string strCatalog, string strSchema, string strName)
		{
			// キャッシュ情報を全クリアします.
			if (rootList == CachingDataAccess.MetadataKind.Catalogs)
			{
				// Catalogs with a null catalog empties the whole store and marks the catalog list
				// as not loaded. With a name, a cached catalog is removed through a clone that
				// replaces the map, and State becomes Partial. An unknown name changes nothing.
				if (strCatalog == null)
				{
					m_hashDBProperty = new KeyValueMap<string, CatalogEntry>();

					State = CachingDataAccess.CacheState.Unset;
					return;
				}
				else
				{
					string strKeyCatalog = SchemaCache.NormalizeKey(strCatalog);

					if (m_hashDBProperty.ContainsKey(strKeyCatalog))
					{
						KeyValueMap<string, CatalogEntry> hashTable = (KeyValueMap<string, CatalogEntry>)m_hashDBProperty.Clone();

						hashTable.RemoveKey(strKeyCatalog);

						m_hashDBProperty = hashTable;

						State = CachingDataAccess.CacheState.Partial;

						return;
					}
				}
			}
			else
			{
				// Other kinds go to every catalog entry when the catalog is null, or only to the
				// named one if it is cached.
				if (strCatalog == null)
				{
					// 全カタログの情報を削除します.
					using (ItemEnumerator2<CatalogEntry> ie = GetAllCatalogs().Iterate())
						while (ie.MoveNext())
						{
							CatalogEntry dbProperty = ie.s;
							dbProperty.InvalidateSchema(rootList, strSchema, strName);
						}
				}
				else
				{
					// 指定されたカタログの情報を削除します.
					CatalogEntry dbProperty = FindCatalog(strCatalog);

					if (dbProperty != null)
					{
						dbProperty.InvalidateSchema(rootList, strSchema, strName);
					}
				}
			}
		}

		//
		// カタログ情報を取得します.
		//

		public CatalogEntry FindCatalog(string strCatalog)
		{
			CatalogEntry dbProperty = null;

			string strKeyCatalog = SchemaCache.NormalizeKey(strCatalog);

			if (m_hashDBProperty.ContainsKey(strKeyCatalog))
			{
				dbProperty = m_hashDBProperty.Get(strKeyCatalog);
			}
			return dbProperty;
		}

		//
		// 全カタログキャッシュ情報を取得します.
		//

		public ItemList<CatalogEntry> GetAllCatalogs()
		{
			ItemList<CatalogEntry> dbPropertyList = new ItemList<CatalogEntry>();

			IReadable ie = m_hashDBProperty.GetKeys();

			while (ie.HasValue())
			{
				string strKeyCatalog = (string)ie.GetValueObject();
				dbPropertyList.Add(m_hashDBProperty.Get(strKeyCatalog));
			}
			return dbPropertyList;
		}

		//
		// キャッシュ情報を保存します.
		//

		public void Store(CachingDataAccess.MetadataKind dTpe, string strCatalog, string strSchema, string strName, Object data)
		{
			CatalogEntry dbProperty;

			// プロパティを取得します.
			string strKeyCatalog
				= SchemaCache.NormalizeKey(strCatalog);

			// Storing under an unknown catalog creates its entry with State Unset. The stored data
			// can then be reached by name, but the catalog list is not treated as complete.
			if (m_hashDBProperty.ContainsKey(strKeyCatalog))
			{
				dbProperty = m_hashDBProperty.Get(strKeyCatalog);
			}
			else
			{
				dbProperty = new CatalogEntry(strCatalog);
				m_hashDBProperty.Put(strKeyCatalog, dbProperty);
			}

			// プロパティを保存します.
			dbProperty.Store(dTpe, strSchema, strName, data);
		}

		//
		// キャッシュ情報を検索します.
		//

		public ItemList<object> Fetch(CachingDataAccess.MetadataKind dtype, string strCatalog, string strSchema, string tblName)
		{
			ItemList<object> schemaList = new ItemList<object>();
			ItemList<CatalogEntry> dbProperty = new ItemList<CatalogEntry>();

			if (strCatalog == null)
			{
				dbProperty.AddAll(GetAllCatalogs());
			}
			else
			{
				CatalogEntry dbsize
					= FindCatalog(strCatalog);

				if (dbsize != null)
				{
					dbProperty.Add(dbsize);
				}
			}

			// カタログ情報を取得する.
			if (dtype == CachingDataAccess.MetadataKind.Catalogs)
			{
				// Uses the same rules as CatalogEntry.Fetch, one level up. The full catalog list
				// needs State Complete, and an unknown named catalog gives an empty list only when
				// Complete. Names come back as they were passed to CatalogEntry, not upper-cased.
				if (strCatalog == null && !(this.State == CachingDataAccess.CacheState.Complete))
				{
					return null;
				}
				if (dbProperty.Size() == 0 && !(this.State == CachingDataAccess.CacheState.Complete))
				{
					return null;
				}

				ItemList<object> si = new ItemList<object>();

				using (ItemEnumerator2<CatalogEntry> ie = dbProperty.Iterate())
					while (ie.MoveNext())
					{
						CatalogEntry dbsize = ie.s;
						si.Add(dbsize.GetName());
					}

				return si;
			}
			else
			{
				if (strCatalog == null && !(this.State == CachingDataAccess.CacheState.Complete))
				{
					return null;
				}

				// An unknown catalog is a miss for every other kind, and one null from a catalog
				// entry makes the whole result null.
				if (dbProperty.Size() == 0)
				{
					return null;
				}

				// その他の情報を取得する.
				using (ItemEnumerator2<CatalogEntry> ie = dbProperty.Iterate())
					while (ie.MoveNext())
					{
						CatalogEntry dbsize
							= ie.s;

						ItemList<object> ar
							= dbsize.Fetch(dtype, strSchema, tblName);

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
		// キャッシュの寿命を判定します.
		//

		public bool IsExpired(int expire)
		{
			// A negative save time never expires. Otherwise the age in milliseconds is compared
			// with expire seconds times 1000. With expire 60, a store created 60001 ms ago is
			// expired and one created 60000 ms ago is not.
			if (this.m_fileSavedTime < 0)
			{
				return false;
			}
			else
			{
				return ((Clock.CurrentTimeMillis() - this.m_fileSavedTime) > (expire * 1000));
			}
		}

		//
		// 独立したスキーマ情報を持つコピーを作成します。
		//

		public CatalogStore CopyStore()
		{
			CatalogStore sz = new CatalogStore();

			sz.State = State;

			// The creation time is copied over the one the constructor just set, so the copy
			// expires together with the original.
			sz.m_fileSavedTime = this.m_fileSavedTime;

			// Each CatalogEntry is copied, so state changes on an entry show in one copy only.
			IReadable ie = m_hashDBProperty.GetKeys();

			while (ie.HasValue())
			{
				string strKeyCatalog = (string)ie.GetValueObject();
				sz.m_hashDBProperty.Put(strKeyCatalog, m_hashDBProperty.Get(strKeyCatalog).Copy());
			}

			return sz;
		}
	}
}
