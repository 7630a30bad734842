/*
 * Holds cached schema metadata for views, tables and procedures, each keyed by a normalized name
 * and paired with a CacheState that says how far the cached set can be trusted. Add2 stores
 * entries and SetState records completeness; GetValues reads back through Collect, which returns
 * null whenever the cache cannot answer from what it holds. Invalidate drops one entry, which
 * moves that kind to Partial, or the whole kind, which moves it to Empty. View and table maps live
 * on the SchemaCache object, while the procedure map and all three states are fields here.
 */
using System.Collections;
using static EvdeFen.Functions.ISDATE;
using EvdeFen.Sql;
using MelmeTro.core;
using MelmeTro.core.j2cs;
using nsoftware.IPWorks;
namespace DataAccess
{
	internal sealed class MetaCacheStore
	{
		/// <summary>
		/// Each state starts Empty. Only SetState raises it, and only Invalidate lowers it again.
		/// </summary>
		private MelmeTro.core.InMemoryMetaCacheContext.CacheState viewsState;
		private MelmeTro.core.InMemoryMetaCacheContext.CacheState tablesState;
		private MelmeTro.core.InMemoryMetaCacheContext.CacheState proceduresState;
		/// <summary>
		/// Procedures are kept here rather than on the SchemaCache object, so Invalidate and
		/// GetValues handle them through this field.
		/// </summary>
		private MelmeTro.core.j2cs.JavaHashtable procedures;
		private SchemaCache cache = new SchemaCache();

		static MetaCacheStore()
		{
			// Runs once, before the first instance is created or any static member is used.
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal MetaCacheStore(SchemaInfo schema)
		{
			cache.Schema = schema;
			viewsState = InMemoryMetaCacheContext.CacheState.Empty;
			tablesState = InMemoryMetaCacheContext.CacheState.Empty;
			proceduresState = InMemoryMetaCacheContext.CacheState.Empty;
			cache.Views = new JavaHashtable();
			cache.Tables = new JavaHashtable();
			procedures = new JavaHashtable();
		}

		/// <summary>
		/// Keys go through NormalizeName so that Put, Collect and Invalidate all look up the same
		/// spelling. A second Put for a name replaces the earlier value, and the state is left
		/// unchanged.
		/// </summary>
		private static void Put(string name, object value, MelmeTro.core.j2cs.JavaHashtable table)
		{
			string key = SchemaCacheSession.NormalizeName(name);
			if (ShellChannel.ContainsKeyOf<Hashtable, object>(table, key, 771, 785))
			{
				table.Remove(key);
			}
			table.Put(key, value);
		}

		/// <summary>
		/// Null means the caller must load from the source, while a list, even an empty one, is an
		/// answer. For example, name "x" that is absent gives null under Partial but an empty list
		/// under Full.
		/// </summary>
		private static JavaArrayList<object> Collect(InMemoryMetaCacheContext.CacheState state, string name, MelmeTro.core.j2cs.JavaHashtable table)
		{
			JavaArrayList<object> javaArrayList = new JavaArrayList<object>();
			// A null name asks for every cached value of this kind.
			if (name == null)
			{
				JavaEnumeration keys = table.Keys() as JavaEnumeration;
				while (keys.HasMoreElements())
				{
					javaArrayList.Add(table.Get(keys.NextElement()));
				}
				// A full listing is only answered when the whole kind is marked Full, because
				// otherwise values may be missing.
				if (state != InMemoryMetaCacheContext.CacheState.Full)
				{
					return null;
				}
			}
			else
			{
				string key = SchemaCacheSession.NormalizeName(name);
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(table, key, 612, 630))
				{
					javaArrayList.Add(table.Get(key));
				}
			}
			if (javaArrayList.Size() == 0 && state != InMemoryMetaCacheContext.CacheState.Full)
			{
				return null;
			}
			return javaArrayList;
		}

		public SchemaInfo GetSchema()
		{
			return cache.Schema as SchemaInfo;
		}

		public void Invalidate(InMemoryMetaCacheContext.CacheNodeType type, string name)
		{
			// A null name clears the whole kind and resets its state to Empty. An unrecognized
			// type changes nothing.
			if (name == null)
			{
				if (type == InMemoryMetaCacheContext.CacheNodeType.Views)
				{
					cache.Views = new JavaHashtable();
					viewsState = InMemoryMetaCacheContext.CacheState.Empty;
				}
				if (type == InMemoryMetaCacheContext.CacheNodeType.Tables)
				{
					cache.Tables = new JavaHashtable();
					tablesState = InMemoryMetaCacheContext.CacheState.Empty;
				}
				if (type == InMemoryMetaCacheContext.CacheNodeType.Procedures)
				{
					procedures = new JavaHashtable();
					proceduresState = InMemoryMetaCacheContext.CacheState.Empty;
				}
				return;
			}
			string key = SchemaCacheSession.NormalizeName(name);
			if (type == InMemoryMetaCacheContext.CacheNodeType.Views)
			{
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(cache.Views, key, 306, 288))
				{
					// The removal is made on the object CloneTable returns, which then replaces
					// the stored map. The kind drops to Partial because at least one entry is now
					// known to be gone.
					JavaHashtable views = (JavaHashtable)DefaultEXMLwEvents.CloneTable<Hashtable>(cache.Views, 159, 227);
					views.Remove(key);
					cache.Views = views;
					viewsState = InMemoryMetaCacheContext.CacheState.Partial;
				}
			}
			else if (type == InMemoryMetaCacheContext.CacheNodeType.Tables)
			{
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(cache.Tables, key, 51, 33))
				{
					JavaHashtable tables = (JavaHashtable)DefaultEXMLwEvents.CloneTable<Hashtable>(cache.Tables, 745, 661);
					tables.Remove(key);
					cache.Tables = tables;
					tablesState = InMemoryMetaCacheContext.CacheState.Partial;
				}
			}
			else if (type == InMemoryMetaCacheContext.CacheNodeType.Procedures)
			{
				if (ShellChannel.ContainsKeyOf<Hashtable, object>(procedures, key, 191, 173))
				{
					JavaHashtable copy = (JavaHashtable)DefaultEXMLwEvents.CloneTable<Hashtable>(procedures, 838, 826);
					copy.Remove(key);
					procedures = copy;
					proceduresState = InMemoryMetaCacheContext.CacheState.Partial;
				}
			}
		}

		/// <summary>
		/// Once a kind is Full, this method cannot lower it. Only Invalidate can move it back to
		/// Partial or Empty.
		/// </summary>
		public void SetState(InMemoryMetaCacheContext.CacheNodeType type, InMemoryMetaCacheContext.CacheState state)
		{
			if (type == InMemoryMetaCacheContext.CacheNodeType.Views)
			{
				if (viewsState != InMemoryMetaCacheContext.CacheState.Full)
				{
					viewsState = state;
				}
			}
			else if (type == InMemoryMetaCacheContext.CacheNodeType.Tables)
			{
				if (tablesState != InMemoryMetaCacheContext.CacheState.Full)
				{
					tablesState = state;
				}
			}
			else if (type == InMemoryMetaCacheContext.CacheNodeType.Procedures)
			{
				if (proceduresState != InMemoryMetaCacheContext.CacheState.Full)
				{
					proceduresState = state;
				}
			}
		}

		public void Add2(InMemoryMetaCacheContext.CacheNodeType type, string name, object value)
		{
			if (type == InMemoryMetaCacheContext.CacheNodeType.Views)
			{
				Put(name, value, cache.Views);
			}
			else if (type == InMemoryMetaCacheContext.CacheNodeType.Tables)
			{
				Put(name, value, cache.Tables);
			}
			else if (type == InMemoryMetaCacheContext.CacheNodeType.Procedures)
			{
				Put(name, value, procedures);
			}
		}

		public JavaArrayList<object> GetValues(InMemoryMetaCacheContext.CacheNodeType type, string name)
		{
			if (type == InMemoryMetaCacheContext.CacheNodeType.Views)
			{
				return Collect(viewsState, name, cache.Views);
			}
			if (type == InMemoryMetaCacheContext.CacheNodeType.Tables)
			{
				return Collect(tablesState, name, cache.Tables);
			}
			if (type == InMemoryMetaCacheContext.CacheNodeType.Procedures)
			{
				return Collect(proceduresState, name, procedures);
			}
			// An unrecognized type yields null, the same as "not cached".
			return null;
		}
	}
}
