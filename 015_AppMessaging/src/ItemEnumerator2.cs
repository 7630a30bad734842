using System.Collections;
using System.Collections.Generic;

namespace App.Messaging
{
	/// <summary>
	/// Walks an ItemList. s, CurrentItem, Value and Item are other names for Current.
	/// </summary>
	public class ItemEnumerator2<T> : IEnumerator<T>
	{
		private readonly IEnumerator<T> inner;

		internal ItemEnumerator2(IEnumerable<T> source)
		{
			inner = source.GetEnumerator();
		}

		public T Current
		{
			get { return inner.Current; }
		}

		public T s
		{
			get { return inner.Current; }
		}

		public T CurrentItem
		{
			get { return inner.Current; }
		}

		public T Value
		{
			get { return inner.Current; }
		}

		public T Item
		{
			get { return inner.Current; }
		}

		object IEnumerator.Current
		{
			get { return inner.Current; }
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}

		public void Dispose()
		{
			inner.Dispose();
		}
	}
}
