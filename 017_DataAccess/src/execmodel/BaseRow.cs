using System.Collections;
using System.Collections.Generic;
using MelmeTro.core.j2cs;

namespace execmodel
{
	/// <summary>
	/// A row of values under its id. Every change of its values counts a new version; each object
	/// has an instance id of its own. Join appends another row's values, and JoinedHashCode hashes
	/// the ids of the rows joined in it, its own first.
	/// </summary>
	public class BaseRow : IRow
	{
		private static int lastInstanceId;

		private readonly int id;

		private readonly int instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);

		private int version;

		private readonly JavaArrayList<IValue> values = new JavaArrayList<IValue>();

		private readonly JavaArrayList<int> joinedIds = new JavaArrayList<int>();

		public BaseRow(int id)
		{
			this.id = id;
			joinedIds.Add(id);
		}

		public int Id()
		{
			return id;
		}

		public int Version()
		{
			return version;
		}

		public int InstanceId()
		{
			return instanceId;
		}

		public IValue Get(int columnIndex)
		{
			return values[columnIndex];
		}

		public void Append(IValue value)
		{
			values.Add(value);
			version++;
		}

		public void AppendHead(IValue value)
		{
			values.Insert(0, value);
			version++;
		}

		public IRow Copy()
		{
			BaseRow copy = new BaseRow(id);
			copy.values.AddRange(values);
			copy.joinedIds.Clear();
			copy.joinedIds.AddRange(joinedIds);
			copy.version = version;
			return copy;
		}

		public int JoinedHashCode()
		{
			int hash = 17;
			foreach (int joinedId in joinedIds)
			{
				hash = hash * 31 + joinedId;
			}
			return hash;
		}

		public void Join(IRow row)
		{
			foreach (IValue value in row)
			{
				values.Add(value);
			}
			joinedIds.Add(row.Id());
			version++;
		}

		public IValue this[int index]
		{
			get { return values[index]; }
			set { values[index] = value; version++; }
		}

		public int Count
		{
			get { return values.Size(); }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public int IndexOf(IValue item)
		{
			return values.IndexOf(item);
		}

		public void Insert(int index, IValue item)
		{
			values.Insert(index, item);
			version++;
		}

		public void RemoveAt(int index)
		{
			values.RemoveAt(index);
			version++;
		}

		public void Add(IValue item)
		{
			Append(item);
		}

		public void Clear()
		{
			values.Clear();
			version++;
		}

		public bool Contains(IValue item)
		{
			return values.Contains(item);
		}

		public void CopyTo(IValue[] array, int arrayIndex)
		{
			values.CopyTo(array, arrayIndex);
		}

		public bool Remove(IValue item)
		{
			bool removed = values.Remove(item);
			if (removed)
			{
				version++;
			}
			return removed;
		}

		public IEnumerator<IValue> GetEnumerator()
		{
			return ((IEnumerable<IValue>)values).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
