using System.Collections;

namespace App.Messaging
{
	/// <summary>
	/// A list that holds objects like ArrayList (so Add, Contains and the indexer take and give
	/// object) with typed getters for T.
	/// </summary>
	internal class ItemList2<T> : ArrayList
	{
		public new int Count()
		{
			return base.Count;
		}

		public int Size()
		{
			return base.Count;
		}

		public int GetCount()
		{
			return base.Count;
		}

		public T Get(int index)
		{
			return (T)this[index];
		}

		public T GetAt(int index)
		{
			return (T)this[index];
		}

		/// <summary>
		/// Puts item at index in place of the one there.
		/// </summary>
		public void Set(T item, int index)
		{
			this[index] = item;
		}

		public T TakeAt(int index)
		{
			T item = (T)this[index];
			RemoveAt(index);
			return item;
		}
	}
}
