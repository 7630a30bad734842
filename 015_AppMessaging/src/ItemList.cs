using System;
using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// A typed list. The many count and get names (Size, GetSize, GetCount; Get, GetAt,
	/// ItemAt, GetItem) are the ones callers use; they all read the same list.
	/// </summary>
	public class ItemList<T> : List<T>
	{
		public ItemList()
		{
		}

		public ItemList(int capacity) : base(capacity)
		{
		}

		public ItemList(IEnumerable<T> items) : base(items)
		{
		}

		public new int Count()
		{
			return base.Count;
		}

		public int Size()
		{
			return base.Count;
		}

		public int GetSize()
		{
			return base.Count;
		}

		public int GetCount()
		{
			return base.Count;
		}

		public T Get(int index)
		{
			return this[index];
		}

		public T GetAt(int index)
		{
			return this[index];
		}

		public T ItemAt(int index)
		{
			return this[index];
		}

		public T GetItem(int index)
		{
			return this[index];
		}

		public void Set(int index, T item)
		{
			this[index] = item;
		}

		/// <summary>
		/// Inserts at index, moving the later items up.
		/// </summary>
		public void InsertAt(int index, T item)
		{
			Insert(index, item);
		}

		public void AddAll(IEnumerable<T> items)
		{
			AddRange(items);
		}

		public new virtual void Clear()
		{
			base.Clear();
		}

		public ItemEnumerator2<T> Iterate()
		{
			return new ItemEnumerator2<T>(this);
		}

		public ItemEnumerator2<T> Enumerate()
		{
			return new ItemEnumerator2<T>(this);
		}

		public ItemEnumerator2<T> GetItemEnumerator()
		{
			return new ItemEnumerator2<T>(this);
		}

		public ItemEnumerator2<T> GetIterator()
		{
			return new ItemEnumerator2<T>(this);
		}

		public ItemEnumerator2<T> Iterator()
		{
			return new ItemEnumerator2<T>(this);
		}

		public T[] ToTypedArray(Type elementType)
		{
			return ToArray(elementType);
		}

		/// <summary>
		/// The array's element type is elementType when that is T or a type derived from T (every
		/// item must then be one); for T's own base types a T[] already is such an array.
		/// </summary>
		public T[] ToArray(Type elementType)
		{
			if (elementType == typeof(T) || !typeof(T).IsAssignableFrom(elementType))
			{
				return ToArray();
			}
			Array result = Array.CreateInstance(elementType, base.Count);
			for (int i = 0; i < base.Count; i++)
			{
				result.SetValue(this[i], i);
			}
			return (T[])result;
		}
	}
}
