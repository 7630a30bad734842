using System;
using System.Collections;

namespace App.Messaging
{
	/// <summary>
	/// An object list in the manner of a vector. Count, Size, GetSize and GetCount give the
	/// length; Get, GetItem, ElementAt, GetAt and ItemAt the item at an index. The index
	/// setters that take the item first (Put, SetItem) replace; Insert with the item
	/// first insert.
	/// </summary>
	internal class ObjectList : DeviceList
	{
		public ObjectList()
		{
		}

		public ObjectList(int capacity) : base(capacity)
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

		/// <summary>
		/// True when the list is empty.
		/// </summary>
		public bool IsEmpty()
		{
			return base.Count == 0;
		}

		public object Get(int index)
		{
			return this[index];
		}

		public object GetItem(int index)
		{
			return this[index];
		}

		public object ElementAt(int index)
		{
			return this[index];
		}

		public object GetAt(int index)
		{
			return this[index];
		}

		public object ItemAt(int index)
		{
			return this[index];
		}

		public object LastItem()
		{
			return this[base.Count - 1];
		}

		public object LastElement()
		{
			return this[base.Count - 1];
		}

		public object GetLast()
		{
			return this[base.Count - 1];
		}

		public void Put(object item)
		{
			Add(item);
		}

		public void AddItem(object item)
		{
			Add(item);
		}

		public void AddElement(object item)
		{
			Add(item);
		}

		public void AddAll(ICollection items)
		{
			AddRange(items);
		}

		public void Put(object item, int index)
		{
			this[index] = item;
		}

		public void SetItem(object item, int index)
		{
			this[index] = item;
		}

		public void Insert(object item, int index)
		{
			Insert(index, item);
		}

		internal virtual void InsertEntry(int index, object entry)
		{
			Insert(index, entry);
		}

		internal virtual void InsertEntryAt(object entry, int index)
		{
			Insert(index, entry);
		}

		internal virtual new void RemoveAt(int index)
		{
			base.RemoveAt(index);
		}

		public void RemoveItem(int index)
		{
			RemoveAt(index);
		}

		public void RemoveItemAt(int index)
		{
			RemoveAt(index);
		}

		public void RemoveElementAt(int index)
		{
			RemoveAt(index);
		}

		internal virtual bool RemoveEntry(object entry)
		{
			return Remove(entry);
		}

		/// <summary>
		/// Sets the length: a longer list is cut, a shorter one is filled with nulls.
		/// </summary>
		public void SetCount(int size)
		{
			if (size < base.Count)
			{
				RemoveRange(size, base.Count - size);
			}
			while (base.Count < size)
			{
				base.Add(null);
			}
		}

		/// <summary>
		/// A shallow copy: the items are shared with this list.
		/// </summary>
		public override object Clone()
		{
			ObjectList copy = new ObjectList(base.Count);
			foreach (object item in this)
			{
				copy.Add(item);
			}
			return copy;
		}
	}
}
