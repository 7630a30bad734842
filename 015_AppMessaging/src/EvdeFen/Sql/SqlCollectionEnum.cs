using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Walks a snapshot of a SqlCollection, so the collection may be changed while it is walked.
	/// </summary>
	public sealed class SqlCollectionEnum<T> : IEnumerator<T>
	{
		private readonly T[] _items;
		private int _index = -1;

		internal SqlCollectionEnum(List<T> items)
		{
			_items = items.ToArray();
		}

		public T Current
		{
			get { return _items[_index]; }
		}

		object IEnumerator.Current
		{
			get { return Current; }
		}

		public bool MoveNext()
		{
			if (_index + 1 >= _items.Length)
			{
				_index = _items.Length;
				return false;
			}
			_index++;
			return true;
		}

		public void Reset()
		{
			_index = -1;
		}

		public void Dispose()
		{
		}
	}
}
