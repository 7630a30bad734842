using System.Collections;

namespace App.Messaging
{
	/// <summary>
	/// A growable list of objects in the manner of a vector. Size, GetCount and Count give the
	/// length; Get, ItemAt, GetItem and GetAt the item at an index.
	/// </summary>
	internal class ObjectList3 : ArrayList
	{
		public ObjectList3()
		{
		}

		public ObjectList3(int capacity) : base(capacity)
		{
		}

		public ObjectList3(ICollection items) : base(items)
		{
		}

		public int Size()
		{
			return base.Count;
		}

		public int GetCount()
		{
			return base.Count;
		}

		public new int Count()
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

		public object ItemAt(int index)
		{
			return this[index];
		}

		public object GetItem(int index)
		{
			return this[index];
		}

		public object GetAt(int index)
		{
			return this[index];
		}

		public object GetLast()
		{
			return this[base.Count - 1];
		}

		public void Append(object item)
		{
			Add(item);
		}

		public void AddAll(ICollection items)
		{
			AddRange(items);
		}

		public void SetAt(object item, int index)
		{
			this[index] = item;
		}

		public void Set(object item, int index)
		{
			this[index] = item;
		}

		public void Set(int index, object item)
		{
			this[index] = item;
		}

		public void InsertAt(int index, object item)
		{
			Insert(index, item);
		}

		public void InsertAt(object item, int index)
		{
			Insert(index, item);
		}

		public void RemoveItemAt(int index)
		{
			RemoveAt(index);
		}

		public void Remove(int index)
		{
			RemoveAt(index);
		}

		/// <summary>
		/// Sets the length: a longer list is cut, a shorter one is filled with nulls.
		/// </summary>
		public void SetSize(int size)
		{
			if (size < base.Count)
			{
				RemoveRange(size, base.Count - size);
			}
			while (base.Count < size)
			{
				Add(null);
			}
		}

		public IReadable Iterator()
		{
			return new SnapshotReader(this);
		}

		public IReadable Enumerate()
		{
			return new SnapshotReader(this);
		}

		/// <summary>
		/// A shallow copy: the items are shared with this list.
		/// </summary>
		public override object Clone()
		{
			return new ObjectList3(this);
		}
	}
}
