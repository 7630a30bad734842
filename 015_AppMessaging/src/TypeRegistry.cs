using App.Messaging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace App.Messaging
{

	/// <summary>
	/// Registry of scanned assemblies and of discovered types, kept in one index per kind from 1 to
	/// 5.
	/// </summary>
	internal sealed class TypeRegistry
	{
		private ErrorLogger logger;

		private Hashtable connectors = new Hashtable();

		private object syncRoot = new object();

		private TypeRegistry.TypeIndex queries = new TypeRegistry.TypeIndex(1);

		private TypeRegistry.TypeIndex elements = new TypeRegistry.TypeIndex(2);

		private TypeRegistry.TypeIndex items = new TypeRegistry.TypeIndex(3);

		private TypeRegistry.TypeIndex feeds = new TypeRegistry.TypeIndex(4);

		private TypeRegistry.TypeIndex rowSources = new TypeRegistry.TypeIndex(5);


		public TypeRegistry(ErrorLogger g)
		{
			this.logger = g;
		}

		public AssemblyConnector RegisterAssembly(Assembly e)
		{
			AssemblyConnector connector;
			// The lock covers only the check and the insert. A second call for the same assembly
			// returns the cached connector without scanning again.
			lock (this.syncRoot)
			{
				// Keys are lower-cased full names, so lookups ignore case.
				connector = (AssemblyConnector)this.connectors[e.FullName.ToLower()];
				if (connector != null)
				{
					return connector;
				}
				connector = new AssemblyConnector(e);
				this.connectors[e.FullName.ToLower()] = connector;
			}
			Type queryType = typeof(CachedQuery);
			Type elementType = typeof(ElementFormatterBase);
			Type itemType = typeof(ItemFormatter);
			Type feedType = typeof(FeedFormatter);
			Type rowSourceType = typeof(IRowSource);
			Type[] types = new Type[0];
			try
			{
				types = e.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				// Types that failed to load come back as null entries in this array, which is why
				// the loop skips nulls.
				types = ex.Types;
			}
			Type[] candidates = types;
			for (int index = 0; index < candidates.Length; index++)
			{
				Type type = candidates[index];
				Type candidate = type;
				// Only public concrete classes are indexed. Abstract types and interfaces cannot
				// serve as extensions.
				if (!(type == null) && candidate.IsPublic && !candidate.IsAbstract && !candidate.IsInterface)
				{
					ResolvedTarget target = new ResolvedTarget();
					target.TargetType = type;
					// These checks are independent, so a type that implements several bases is
					// added to every matching index and gets one entry for each kind.
					if (queryType.IsAssignableFrom(target.TargetType))
					{
						this.AddToIndex(target, this.queries);
						connector.AddType(target.TargetType, 1);
					}
					if (elementType.IsAssignableFrom(target.TargetType))
					{
						this.AddToIndex(target, this.elements);
						connector.AddType(target.TargetType, 2);
					}
					if (itemType.IsAssignableFrom(target.TargetType))
					{
						this.AddToIndex(target, this.items);
						connector.AddType(target.TargetType, 3);
					}
					if (feedType.IsAssignableFrom(target.TargetType))
					{
						this.AddToIndex(target, this.feeds);
						connector.AddType(target.TargetType, 4);
					}
					if (rowSourceType.IsAssignableFrom(target.TargetType))
					{
						this.AddToIndex(target, this.rowSources);
						connector.AddType(target.TargetType, 5);
					}
				}
			}
			return connector;
		}

		public AssemblyConnector GetAssembly(string g)
		{
			var assemblyName = new AssemblyName(g);
			lock (this.syncRoot)
			{
				// The key comes from AssemblyName.FullName. A bare simple name renders without
				// version or culture, so it matches only an assembly registered under that same
				// full name.
				return (AssemblyConnector)this.connectors[assemblyName.FullName.ToLower()];
			}
		}

		public IList<AssemblyConnector> GetAssemblies()
		{
			lock (this.syncRoot)
			{
				IList<AssemblyConnector> list = new List<AssemblyConnector>();
				// The list is a copy taken under the lock, so the caller can iterate it while
				// other threads register assemblies.
				foreach (AssemblyConnector current in this.connectors.Values)
				{
					list.Add(current);
				}
				return list;
			}
		}

		public ResolvedTarget FindRegisteredType(string g, int i)
		{
			switch (i)
			{
			case 1:
				return this.FindFirst(g, this.queries);
			case 2:
				return this.FindFirst(g, this.elements);
			case 3:
				return this.FindFirst(g, this.items);
			case 4:
				return this.FindFirst(g, this.feeds);
			case 5:
				return this.FindFirst(g, this.rowSources);
			default:
				return null;
			}
		}

		private ResolvedTarget FindFirst(string g, TypeRegistry.TypeIndex i)
		{
			lock (i.SyncRoot)
			{
				var list = i.Find(g);
				if (list == null || list.Count == 0)
				{
					return null;
				}
				// When several targets share a key, the one registered first wins, so earlier
				// scanned assemblies take precedence.
				return list[0];
			}
		}

		private void AddToIndex(ResolvedTarget g, TypeRegistry.TypeIndex i)
		{
			lock (i.SyncRoot)
			{
				// Any failure while indexing one type is ignored, so that a bad key does not stop
				// the scan of the rest of the assembly.
				try
				{
					i.Add(g);
				}
				catch
				{
				}
			}
		}


		private sealed class TypeIndex
		{
			private int kind;

			public object SyncRoot
			{
				get
				{
					return this.syncRoot;
				}
			}

			private Hashtable entries = new Hashtable();

			private object syncRoot = new object();

			public TypeIndex(int i)
			{
				this.kind = i;
			}

			/// <summary>
			/// Each target is stored under its full name and under its normalized name. Both
			/// spellings then resolve to the same list.
			/// </summary>
			public void Add(ResolvedTarget i)
			{
				if (i.TargetType != null)
				{
					var text = i.TargetType.FullName;
					string nameSpace = i.TargetType.Namespace;
					this.AddKey(text, i);
					var key = MirorelHelpers.NormalizeTypeName(nameSpace + "." + i.TargetType.Name, this.kind);
					this.AddKey(key, i);
				}
				// A target added by name needs both Name and Source; otherwise only its type keys
				// are added.
				if (i.Name != null && i.Source != null)
				{
					string text2 = MirorelHelpers.ChangeMirorelExtension(i.Source, i.Name);
					this.AddKey(text2, i);
					string key2 = MirorelHelpers.NormalizeTypeName(text2, this.kind);
					this.AddKey(key2, i);
				}
			}

			public IList<ResolvedTarget> Find(string i)
			{
				return this.Lookup(i);
			}

			private void AddKey(string i, ResolvedTarget l)
			{
				var list = this.Lookup(i);
				if (list == null)
				{
					list = new List<ResolvedTarget>();
					// Keys are case-sensitive here, because the Hashtable uses default string
					// equality.
					entries[i] = list;
				}
				list.Add(l);
			}

			private IList<ResolvedTarget> Lookup(string i)
			{
				return (IList<ResolvedTarget>)this.entries[i];
			}
		}
	} // ConnectorFinder

}
