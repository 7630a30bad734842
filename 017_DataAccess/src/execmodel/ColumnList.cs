using System.Collections;
using System.Collections.Generic;
using EvdeFen.Sql;
using MelmeTro.core.j2cs;

namespace execmodel
{
	/// <summary>
	/// An ordered list of values or operands, itself an operator: executed on a row it gives a
	/// grouping key with the value of each entry in order, and keys compare entry by entry under
	/// the ascending mask (1 or -1 a position) and the nulls-first mask (1 puts nulls first). Partitioning
	/// marks a list that partitions (GroupKey sets it for window pointers).
	/// </summary>
	public class ColumnList : BaseOperator, IList<IValue>
	{
		private static int lastId;

		private readonly int id = System.Threading.Interlocked.Increment(ref lastId);

		private readonly JavaArrayList<IValue> entries = new JavaArrayList<IValue>();

		private readonly bool unique;

		private int[] ascendingMask;

		private int[] nullsFirstMask;

		protected internal bool Partitioning;

		public ColumnList(string name, IOperator parent) : this(name, parent, false, null, null)
		{
		}

		public ColumnList(string name, IOperator parent, bool unique, int[] ascendingMask, int[] nullsFirstMask) : base(name, parent)
		{
			this.unique = unique;
			this.ascendingMask = ascendingMask;
			this.nullsFirstMask = nullsFirstMask;
		}

		public static GroupKey CreateGroupEntry(bool unique, string name, IOperator parent, int[] ascendingMask, int[] nullsFirstMask)
		{
			return new GroupKey(unique, name, parent, ascendingMask, nullsFirstMask);
		}

		public bool IsUnique()
		{
			return unique;
		}

		public int[] GetAscendingMask()
		{
			return ascendingMask;
		}

		public int[] GetNullsFirstMask()
		{
			return nullsFirstMask;
		}

		public void SetMaskAttributes(int[] ascendingMask, int[] nullsFirstMask)
		{
			this.ascendingMask = ascendingMask;
			this.nullsFirstMask = nullsFirstMask;
		}

		public int Id()
		{
			return id;
		}

		public virtual void Append(IValue value)
		{
			entries.Add(value);
		}

		public int Size()
		{
			return entries.Size();
		}

		public IValue Get(int index)
		{
			return entries[index];
		}

		public void Add(int index, IValue value)
		{
			entries.Insert(index, value);
		}

		public override JavaArrayList<IOperand> Children()
		{
			JavaArrayList<IOperand> children = new JavaArrayList<IOperand>();
			foreach (IValue entry in entries)
			{
				if (entry is IOperand)
				{
					children.Add((IOperand)entry);
				}
			}
			return children;
		}

		public override void ReplaceChild(IOperand oldChild, IOperand newChild)
		{
			int index = entries.IndexOf(oldChild);
			if (index >= 0)
			{
				entries[index] = newChild;
			}
		}

		protected override IValue OnExec(IRow row)
		{
			GroupKey key = CreateGroupEntry(unique, Name(), Parent(), ascendingMask, nullsFirstMask);
			foreach (IValue entry in entries)
			{
				key.Append(entry is IOperator ? ((IOperator)entry).Exec(row) : entry);
			}
			return key;
		}

		/// <summary>
		/// The key of the entries' final values for the row (aggregates give their results).
		/// </summary>
		public IValue GetTargetKey(IRow row)
		{
			GroupKey key = CreateGroupEntry(unique, Name(), Parent(), ascendingMask, nullsFirstMask);
			foreach (IValue entry in entries)
			{
				key.Append(entry is IOperator ? ((IOperator)entry).Finalize(row) : entry);
			}
			return key;
		}

		protected override ColumnInfo OnGetTargetMetaData(int column, int level)
		{
			IValue entry = entries[column];
			return entry is IOperator ? ((IOperator)entry).GetTargetMetaData(0, level) : null;
		}

		/// <summary>
		/// Drops the groups whose windows expired; only a partitioning key has any (GroupKey).
		/// </summary>
		public virtual void DeactivateExpired(IGroups groups)
		{
		}

		public override int CompareTo(IValue value)
		{
			return value is ISortedKey ? CompareToKey((ISortedKey)value) : base.CompareTo(value);
		}

		/// <summary>
		/// Compares entry by entry; the first difference decides, a shorter key that matches so far
		/// comes first.
		/// </summary>
		public int CompareToKey(ISortedKey key)
		{
			int count = System.Math.Min(entries.Size(), key.Count);
			for (int i = 0; i < count; i++)
			{
				IValue left = entries[i];
				IValue right = key.Get(i);
				int result;
				if (left.GetIsNull() || right.GetIsNull())
				{
					int nullsFirst = nullsFirstMask != null && i < nullsFirstMask.Length ? nullsFirstMask[i] : 1;
					result = left.GetIsNull() == right.GetIsNull() ? 0 : (left.GetIsNull() ? -nullsFirst : nullsFirst);
				}
				else
				{
					result = left.CompareTo(right);
					if (ascendingMask != null && i < ascendingMask.Length)
					{
						result *= ascendingMask[i];
					}
				}
				if (result != 0)
				{
					return result;
				}
			}
			return entries.Size().CompareTo(key.Count);
		}

		public IValue this[int index]
		{
			get { return entries[index]; }
			set { entries[index] = value; }
		}

		public int Count
		{
			get { return entries.Size(); }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public int IndexOf(IValue item)
		{
			return entries.IndexOf(item);
		}

		public void Insert(int index, IValue item)
		{
			entries.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			entries.RemoveAt(index);
		}

		public void Add(IValue item)
		{
			Append(item);
		}

		public void Clear()
		{
			entries.Clear();
		}

		public bool Contains(IValue item)
		{
			return entries.Contains(item);
		}

		public void CopyTo(IValue[] array, int arrayIndex)
		{
			entries.CopyTo(array, arrayIndex);
		}

		public bool Remove(IValue item)
		{
			return entries.Remove(item);
		}

		public IEnumerator<IValue> GetEnumerator()
		{
			return ((IEnumerable<IValue>)entries).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
