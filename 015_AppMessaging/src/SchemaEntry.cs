/*
 * Caches the tables, views and procedures of one schema in three maps keyed by upper-cased object
 * name, each with its own completeness flag. MetadataKind.Views selects the table map and flag,
 * MetadataKind.Tables the view map and flag, and Procedures the procedure map. Store, SetState and
 * Invalidate ignore every other kind, and Fetch returns null for it. Fetch returns null for a miss
 * and a list for a hit, and the flag decides whether a full listing or an absent name can be
 * answered.
 */
using EvdeFen.Sql;

namespace App.Messaging
{
	//
	// Cache information in each schema.
	//

	sealed class SchemaEntry
	{
		CachingDataAccess.CacheState m_nTableRefreshFlag;

		CachingDataAccess.CacheState m_nViewRefreshFlag;

		CachingDataAccess.CacheState m_nProcedureRefreshFlag;

		/// <summary>
		/// The SchemaInfo this entry was created with; Copy passes the same object to the copy.
		/// </summary>
		SchemaInfo m_schemaInfo;

		PropertyMap m_hashTableData;

		PropertyMap m_hashViewData;

		PropertyMap m_hashProcedureData;

		//
		// Initialize property cache information.
		//

		internal SchemaEntry(SchemaInfo schemaInfo)
		{
			m_schemaInfo = schemaInfo;

			m_nTableRefreshFlag = CachingDataAccess.CacheState.Unset;

			m_nViewRefreshFlag = CachingDataAccess.CacheState.Unset;

			m_nProcedureRefreshFlag = CachingDataAccess.CacheState.Unset;

			m_hashTableData = new PropertyMap();

			m_hashViewData = new PropertyMap();

			m_hashProcedureData = new PropertyMap();
		}

		//
		// Here, data is stored using the normalized name as the KEY.
		//

		static void SaveCacheInfo(string strName, object strInfo, PropertyMap hash)
		{
			string strTable
				= SchemaCache.NormalizeKey(strName);

			// An existing key is removed and put again, so the new info replaces the old one.
			if (hash.ContainsKey(strTable))
			{
				hash.Remove(strTable);

				hash.Put(strTable, strInfo);
			}
			else
			{
				hash.Put(strTable, strInfo);
			}
		}

		//
		// Get cache information. 
		//

		static ItemList<object> GetCacheInfo(CachingDataAccess.CacheState refreshFlag, string strName, PropertyMap hash)
		{
			ItemList<object> infoList = new ItemList<object>();

			// The list is filled before the flag is checked: a null name collects every value, and
			// a given name collects at most one.
			if (strName == null)
			{
				IReadable ie = hash.GetKeys();

				while (ie.HasValue())
				{
					infoList.Add(hash.Get(ie.GetValueObject()));
				}
			}
			else
			{
				string strNameN = SchemaCache.NormalizeKey(strName);
				if (hash.ContainsKey(strNameN))
				{
					infoList.Add(hash.Get(strNameN));
				}
			}

			// A full listing needs Complete. A named object that is found is returned whatever the
			// flag. One that is not found gives an empty list when Complete (known absent) and
			// null otherwise, so a missing "T9" under Partial returns null.
			if (strName == null && !(refreshFlag == CachingDataAccess.CacheState.Complete))
			{
				return null;
			}

			if (infoList.Size() == 0 && !(refreshFlag == CachingDataAccess.CacheState.Complete))
			{
				return null;
			}

			return infoList;
		}

		//
		// Get property information. 
		//

		public SchemaInfo GetSchemaInfo()
		{
			return m_schemaInfo;
		}

		//
		// Remove property information. 
		//

		public void Invalidate(CachingDataAccess.MetadataKind rootList, string strKey)
		{
			// With a name, a cached entry is removed through a clone that replaces the map, and
			// the flag becomes Partial; an uncached name changes nothing. Without a name, the map
			// of that kind is emptied and its flag is reset to Unset.
			if (strKey != null)
			{
				string strEntryKey = SchemaCache.NormalizeKey(strKey);

				if (rootList == CachingDataAccess.MetadataKind.Views && m_hashTableData.ContainsKey(strEntryKey))
				{
					PropertyMap hashTable = (PropertyMap)m_hashTableData.Clone();

					hashTable.Remove(strEntryKey);

					m_hashTableData = hashTable;

					m_nTableRefreshFlag = CachingDataAccess.CacheState.Partial;
				}
				else if (rootList == CachingDataAccess.MetadataKind.Tables && m_hashViewData.ContainsKey(strEntryKey))
				{
					PropertyMap h = (PropertyMap)m_hashViewData.Clone();

					h.Remove(strEntryKey);

					m_hashViewData = h;

					m_nViewRefreshFlag = CachingDataAccess.CacheState.Partial;
				}
				else if (rootList == CachingDataAccess.MetadataKind.Procedures && m_hashProcedureData.ContainsKey(strEntryKey))
				{
					PropertyMap h = (PropertyMap)m_hashProcedureData.Clone();

					h.Remove(strEntryKey);

					m_hashProcedureData = h;

					m_nProcedureRefreshFlag = CachingDataAccess.CacheState.Partial;

				}
			}
			else
			{
				if (rootList == CachingDataAccess.MetadataKind.Views)
				{
					m_hashTableData = new PropertyMap();

					m_nTableRefreshFlag = CachingDataAccess.CacheState.Unset;
				}
				else if (rootList == CachingDataAccess.MetadataKind.Tables)
				{
					m_hashViewData = new PropertyMap();

					m_nViewRefreshFlag = CachingDataAccess.CacheState.Unset;
				}
				else if (rootList == CachingDataAccess.MetadataKind.Procedures)
				{
					m_hashProcedureData = new PropertyMap();

					m_nProcedureRefreshFlag = CachingDataAccess.CacheState.Unset;
				}
			}
		}

		//
		// Change information about refresh flag. 
		// Only tables, views and procedures are processed; a complete state is kept.
		//


		public void SetState(CachingDataAccess.MetadataKind rootList, CachingDataAccess.CacheState refreshFlag)
		{
			// Each branch keeps a flag that is already Complete, so within this class only
			// Invalidate lowers it.
			if (rootList == CachingDataAccess.MetadataKind.Views)
			{
				if (m_nTableRefreshFlag != CachingDataAccess.CacheState.Complete)
				{
					m_nTableRefreshFlag = refreshFlag;
				}
			}
			else if (rootList == CachingDataAccess.MetadataKind.Tables)
			{
				if (m_nViewRefreshFlag != CachingDataAccess.CacheState.Complete)
				{
					m_nViewRefreshFlag = refreshFlag;
				}
			}
			else if (rootList == CachingDataAccess.MetadataKind.Procedures)
			{
				if (m_nProcedureRefreshFlag != CachingDataAccess.CacheState.Complete)
				{
					m_nProcedureRefreshFlag = refreshFlag;
				}
			}
		}

		//
		// Store property information. 
		//

		public void Store(CachingDataAccess.MetadataKind rootList, string strName, object info)
		{
			if (rootList == CachingDataAccess.MetadataKind.Views)
			{
				SaveCacheInfo(strName, info, m_hashTableData);
			}
			else if (rootList == CachingDataAccess.MetadataKind.Tables)
			{
				SaveCacheInfo(strName, info, m_hashViewData);
			}
			else if (rootList == CachingDataAccess.MetadataKind.Procedures)
			{
				SaveCacheInfo(strName, info, m_hashProcedureData);
			}
		}

		//
		// When strName is null: 
		//           all data of the given kind is acquired.
		//
		// When strName is not null:
		//           only the entry with that name is acquired. 
		//

		public ItemList<object> Fetch(CachingDataAccess.MetadataKind rootList, string strName)
		{
			if (rootList == CachingDataAccess.MetadataKind.Views)
			{
				return GetCacheInfo(m_nTableRefreshFlag, strName, m_hashTableData);
			}
			else if (rootList == CachingDataAccess.MetadataKind.Tables)
			{
				return GetCacheInfo(m_nViewRefreshFlag, strName, m_hashViewData);
			}
			else if (rootList == CachingDataAccess.MetadataKind.Procedures)
			{
				return GetCacheInfo(m_nProcedureRefreshFlag, strName, m_hashProcedureData);
			}
			return null;
		}

		//
		// Create a copy with stand-alone schema information. 
		//

		public SchemaEntry Copy()
		{
			// Flags are copied and each map is replaced by its Clone, while the SchemaInfo object
			// itself is shared with the copy.
			SchemaEntry sz = new SchemaEntry(m_schemaInfo);

			sz.m_nTableRefreshFlag = m_nTableRefreshFlag;

			sz.m_hashTableData = (PropertyMap)m_hashTableData.Clone();

			sz.m_nViewRefreshFlag = m_nViewRefreshFlag;

			sz.m_hashViewData = (PropertyMap)m_hashViewData.Clone();

			sz.m_nProcedureRefreshFlag = m_nProcedureRefreshFlag;

			sz.m_hashProcedureData = (PropertyMap)m_hashProcedureData.Clone();

			return sz;
		}
	}
}
