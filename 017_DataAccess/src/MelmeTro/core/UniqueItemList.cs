using MelmeTro.core.j2cs;

namespace MelmeTro.core
{
	/// <summary>
	/// Items keyed by name (without case), in the order added; an item whose name was added before
	/// is dropped.
	/// </summary>
	public class UniqueItemList<T>
	{
		private readonly JavaHashtable<string, T> keys = new JavaHashtable<string, T>();
		private readonly JavaArrayList<T> items = new JavaArrayList<T>();

		public void Add(string name, T item)
		{
			string key = name == null ? "" : name.ToUpperInvariant();
			if (!keys.ContainsKey(key))
			{
				keys.Put(key, item);
				items.Add(item);
			}
		}

		public JavaArrayList<T> GetItems()
		{
			return items;
		}
	}
}
