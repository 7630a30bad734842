/*
 * Keeps cached metadata per catalog in a table keyed by the normalized catalog name, with each
 * value a CatalogCache holding that catalog's lower-level nodes. SyncCatalogs and
 * UpdateNodeWithValue fill the table. UpdateNode either drops catalogs or passes a change to their
 * entries. GetNodes answers lookups and returns null whenever the cache cannot give a complete
 * answer. An unfiltered lookup is answered only when State is Full, and IsExpired and Clone both
 * work from createdAt.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using MelmeTro.core;
using MelmeTro.core.j2cs;

using EvdeFen.Sql;

namespace DataAccess {
	internal sealed class CatalogCache2
	{
		/// <summary>
		/// Creation time in Unix milliseconds; a negative value makes IsExpired always report
		/// false.
		/// </summary>
		private long createdAt;
		private JavaHashtable<string, CatalogCache> entries;
		public InMemoryMetaCacheContext.CacheState State;

		static CatalogCache2()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public CatalogCache2()
		{
			this.createdAt = TimeHelper.GetUnixTimeMilliseconds();
			this.State = InMemoryMetaCacheContext.CacheState.Empty;
			this.entries = new JavaHashtable<string, CatalogCache>();
		}

		public void SyncCatalogs(CatalogInfo[] catalogs)
		{
			// Each catalog gets a fresh CatalogCache, which discards anything cached for it
			// before. A name repeated in the array keeps its last occurrence, and table entries
			// absent from the array stay.
			for (int index = 0; index < catalogs.Length; ++index)
			{
				string key = SchemaCacheSession.NormalizeName(catalogs[index].GetCatalogName());

				if (this.entries.Contains(key))
				{
					this.entries.Remove(key);
					this.entries.Put(key, new CatalogCache(catalogs[index]));
				}
				else
					this.entries.Put(key, new CatalogCache(catalogs[index]));
				
			}
		}

		public void UpdateNode(InMemoryMetaCacheContext.CacheNodeType nodeType, string catalog, string schema, string name)
		{
			if (nodeType == InMemoryMetaCacheContext.CacheNodeType.Catalogs)
			{
				if (catalog == null)
				{
					// A null catalog with the Catalogs node type drops every entry and marks the
					// cache Empty.
					this.entries = new JavaHashtable<string, CatalogCache>();
					this.State = InMemoryMetaCacheContext.CacheState.Empty;
					return;
				}

				var key = SchemaCacheSession.NormalizeName(catalog);

				if (this.entries.Contains(key))
				{
					// The key is removed from the table that CloneTable returns, and that table
					// then replaces entries; State drops to Partial only when the catalog was
					// present.
					var obj = (JavaHashtable<string, CatalogCache>)nsoftware.IPWorks.DefaultEXMLwEvents.CloneTable<Hashtable>(entries, 896, 1020);
					obj.Remove(key);
					this.entries = obj;
					this.State = InMemoryMetaCacheContext.CacheState.Partial;
				}
				return;
			}
			if (catalog == null)
			{
				// For other node types, a null catalog sends the update to every cached catalog.
				foreach (CatalogCache catalogCache in GetAllEntries())
					catalogCache.UpdateNode(nodeType, schema, name);
				
				return;
			}
			// FindEntry returns null for an unknown catalog, and then there is nothing to update.
			object obj1 = FindEntry(catalog);
			if (obj1 != null)
				(obj1 as CatalogCache).UpdateNode(nodeType, schema, name);
		}

		public CatalogCache FindEntry(string catalog)
		{
			object obj = null;
			var key = SchemaCacheSession.NormalizeName(catalog);
			if (this.entries.Contains(key))
				obj = this.entries.Get(key);
			return (CatalogCache)obj;
		}

		public JavaArrayList<CatalogCache> GetAllEntries()
		{
			var arrayList = new JavaArrayList<CatalogCache>();
			var enumeration = (JavaEnumeration)entries.Keys();
			while (enumeration.HasMoreElements())
			{
				var key = (string)enumeration.NextElement();
				arrayList.Add(entries.Get(key));
			}
			return arrayList;
		}

		public void UpdateNodeWithValue(InMemoryMetaCacheContext.CacheNodeType nodeType, string catalog, string schema, string name, object value)
		{
			var key = SchemaCacheSession.NormalizeName(catalog);
			object entry;

			if (this.entries.Contains(key))
				entry = this.entries.Get(key);
			else
			{
				// An unknown catalog gets a placeholder entry built from the name as given rather
				// than the normalized key, and State is left unchanged.
				entry = new CatalogCache(new CatalogInfo(catalog, null));
				this.entries.Put(key, (CatalogCache)entry);
			}

			((CatalogCache)entry).StoreSchema(nodeType, schema, name, value);
		}

		public JavaArrayList<object> GetNodes(InMemoryMetaCacheContext.CacheNodeType nodeType, string catalog, string schema, string name)
		{
			var javaArrayList = new JavaArrayList<CatalogCache>();
			object obj2;
			
			if (null == catalog)
				javaArrayList.AddAll(GetAllEntries());
			else
			{
				obj2 = FindEntry(catalog);

				if (obj2 == null)
					return null;
				javaArrayList.Add((CatalogCache)obj2);
			}

			// Catalogs are listed only for an unfiltered request while State is Full; otherwise
			// null tells the caller the list is not cached.
			if (InMemoryMetaCacheContext.CacheNodeType.Catalogs == nodeType)
			{
				if (null != catalog)
					return null;
				if (State != InMemoryMetaCacheContext.CacheState.Full)
					return null;

				var javaArrayList2 = new JavaArrayList<object>();
				var enumerator1 = (JavaArrayListEnum<CatalogCache>)javaArrayList.GetEnumerator();

				try
				{
					while (enumerator1.MoveNext())
					{
						var catalogCache = enumerator1.Current;

						javaArrayList2.Add((object)catalogCache.GetCatalog());
					}
				}
				finally
				{
					if (enumerator1 != null)
						((IDisposable)enumerator1).Dispose();
				}

				return javaArrayList2;
			}

			// An unfiltered lookup of other node types also needs a Full state, and an empty table
			// gives null rather than an empty list.
			if (catalog == null && State != InMemoryMetaCacheContext.CacheState.Full)
				return null;
			if (javaArrayList.Size() == 0)
				return null;


			var javaArrayList3 = new JavaArrayList<object>();
			var enumerator2 = (JavaArrayListEnum<CatalogCache>)javaArrayList.GetEnumerator();

			try
			{
				while (enumerator2.MoveNext())
				{
					var catalogCache = enumerator2.Current;

					var children = catalogCache.GetChildren(nodeType, schema, name);
					
					// The result is all-or-nothing: with catalogs A and B, if B has no cached
					// children the call returns null even though A's were found. The finally block
					// still disposes the enumerator on this early return.
					if (children == null)
						return null;

					javaArrayList3.AddAll((JavaArrayList<object>)children);
				}
			}
			finally
			{
				if (enumerator2 != null)
					((IDisposable)enumerator2).Dispose();
			}

			return javaArrayList3;
		}


		public bool IsExpired(int seconds)
		{
			bool flag;

			if (createdAt < 0L)
				flag = false;
			else
			{
				var num = TimeHelper.GetUnixTimeMilliseconds() - createdAt;
				// Elapsed milliseconds must exceed the limit: with seconds = 30, 30000 ms elapsed
				// is not expired, but 30001 is.
				flag = num > seconds * 1000;
			}
			return flag;
		}

		public CatalogCache2 Clone()
		{
			var cacheContext = new CatalogCache2();
			cacheContext.State = State;
			// Copying createdAt keeps the clone's expiry measured from the original's creation,
			// not from this constructor call.
			cacheContext.createdAt = createdAt;
			cacheContext.entries = (JavaHashtable<string, CatalogCache>)nsoftware.IPWorks.DefaultEXMLwEvents.CloneTable<Hashtable>(entries, 1005, 913);
			return cacheContext;
		}

		internal sealed class StateBox
		{
			internal IProviderContext Payload;

			internal StateBox()
			{
			}
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct BitBuffer
		{
			internal int Length;
			internal uint[] Words;
		}
	}
}
