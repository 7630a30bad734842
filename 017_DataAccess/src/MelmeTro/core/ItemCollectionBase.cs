using System.Collections.Generic;
using App.Messaging;
using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// The item collection under this part's names, over App.Messaging.ItemCollectionBase: a
	/// subclass orders its items with Compare and keys them with GetPrimaryKeyValue.
	/// </summary>
	internal abstract class ItemCollectionBase<T> : App.Messaging.ItemCollectionBase<T>
	{
		protected ItemCollectionBase() : base(new T[0])
		{
		}

		protected ItemCollectionBase(T[] items) : base(items)
		{
		}

		protected ItemCollectionBase(T item) : base(item)
		{
		}

		public abstract int Compare(T first, T second);

		protected internal abstract string GetPrimaryKeyValue(T item);

		public override int CompareItems(T first, T second)
		{
			return Compare(first, second);
		}

		protected internal override string GetKey(T item)
		{
			return GetPrimaryKeyValue(item);
		}

		public int GetCount()
		{
			return Count();
		}

		public T GetItem(string key)
		{
			return GetByKey(key);
		}

		public bool Exists(string key)
		{
			return ContainsKey(key);
		}

		public void Add(T[] items)
		{
			AddRange(items);
		}

		public void Add(ItemCollectionBase<T> items)
		{
			AppendCollection(items);
		}

		public void Filter(int rule, string pattern, string field)
		{
			FilterByRule(rule, pattern, field);
		}

		/// <summary>
		/// Keeps the items that match every filter.
		/// </summary>
		public void Filter(ItemList<FilterItemInfo> filters)
		{
			ItemList<LikePattern> rules = new ItemList<LikePattern>();
			if (filters != null)
			{
				foreach (FilterItemInfo filter in filters)
				{
					rules.Add(filter);
				}
			}
			FilterByRules(rules);
		}

		/// <summary>
		/// Drops the key index, so lookups see the items added since it was built.
		/// </summary>
		public void InvalidateMapping()
		{
			ResetIndex();
		}

		public string GetExtraInfo(int index, string name)
		{
			return GetExtraInfo3(index, name);
		}

		public string GetExtraInfo(string key, string name)
		{
			return GetExtraInfo2(key, name);
		}

		public T[] ToArray()
		{
			return _list.ToArray();
		}

		/// <summary>
		/// The items in list order, in a list of their own.
		/// </summary>
		public JavaArrayList<T> GetItems()
		{
			JavaArrayList<T> items = new JavaArrayList<T>();
			items.AddAll(_list);
			return items;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _list.GetEnumerator();
		}
	}
}
