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

		public int k()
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

		public T u(int index)
		{
			return (T)this[index];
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
		public void B(T item, int index)
		{
			this[index] = item;
		}

		public void k(int index)
		{
			RemoveAt(index);
		}

		public void r(int index)
		{
			RemoveAt(index);
		}

		public T TakeAt(int index)
		{
			T item = (T)this[index];
			RemoveAt(index);
			return item;
		}

		/// <summary>
		/// Removes the first item equal to item.
		/// </summary>
		public void Q(T item)
		{
			Remove(item);
		}
	}
}
