using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Ordered list of syntax-tree parts. Clone copies the list and clones each element that is
	/// ISqlCloneable; other elements are shared.
	/// </summary>
	public class SqlCollection<T> : IEnumerable<T>, ISqlCloneable, ISqlElement
	{
		private readonly List<T> _items;

		public SqlCollection()
		{
			_items = new List<T>();
		}

		public SqlCollection(IEnumerable<T> items)
		{
			_items = new List<T>(items);
		}

		public void Add(T item)
		{
			_items.Add(item);
		}

		public void Add(int index, T item)
		{
			_items.Insert(index, item);
		}

		public void AddAll(IEnumerable<T> items)
		{
			if (items != null)
			{
				_items.AddRange(items);
			}
		}

		public T Get(int index)
		{
			return _items[index];
		}

		public T Set(int index, T item)
		{
			T old = _items[index];
			_items[index] = item;
			return old;
		}

		public int Size()
		{
			return _items.Count;
		}

		public int Count()
		{
			return _items.Count;
		}

		public bool IsEmpty()
		{
			return _items.Count == 0;
		}

		public int IndexOf(T item)
		{
			return _items.IndexOf(item);
		}

		public int IndexOf(T item, int start)
		{
			return _items.IndexOf(item, start);
		}

		public bool Contains(T item)
		{
			return _items.Contains(item);
		}

		public bool Remove(T item)
		{
			return _items.Remove(item);
		}

		public T RemoveAt(int index)
		{
			T old = _items[index];
			_items.RemoveAt(index);
			return old;
		}

		public void Clear()
		{
			_items.Clear();
		}

		public T[] ToArray()
		{
			return _items.ToArray();
		}

		public T[] ToArray(T[] array)
		{
			if (array != null && array.Length >= _items.Count)
			{
				_items.CopyTo(array);
				return array;
			}
			return _items.ToArray();
		}

		public object Clone()
		{
			SqlCollection<T> copy = new SqlCollection<T>();
			foreach (T item in _items)
			{
				ISqlCloneable cloneable = item as ISqlCloneable;
				copy._items.Add(cloneable != null ? (T)cloneable.Clone() : item);
			}
			return copy;
		}

		/// <summary>
		/// Lets each element that is an ISqlElement accept the visitor, in order.
		/// </summary>
		public void Accept(ISqlQueryVisitor visitor)
		{
			foreach (T item in _items)
			{
				ISqlElement element = item as ISqlElement;
				if (element != null)
				{
					element.Accept(visitor);
				}
			}
		}

		public SqlCollectionEnum<T> GetEnumerator()
		{
			return new SqlCollectionEnum<T>(_items);
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			return GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
