/*
 * An ArrayList subclass carrying a Label field, whose methods mostly hand counting, adding,
 * inserting, setting, reading and removing to static helpers instead of calling ArrayList members
 * directly. Several methods are virtual, and InsertAt calls InsertItem, so a subclass that
 * overrides InsertItem changes both. ToString and Clone replace the ArrayList versions.
 */
using execmodel;
using MelmeTro.core;
using MelmeTro.Formatters;
using System;
using System.Collections;
using System.Text;

namespace DataAccess
{
	internal class ItemList : ArrayList
	{
		internal string Label;

		public ItemList()
		{
		}

		public ItemList(ICollection items) : base(items)
		{
		}

		public ItemList(int capacity) : base(capacity)
		{
		}

		internal int CountItems()
		{
			int result = BufferedState.CountItems<ArrayList>(this, 791, 'Ͱ');
			return result;
		}

		/// <summary>
		/// When size is below the helper's count n, a range starting at size with length n - size
		/// is passed for removal; for example, n = 5 and size = 2 give the arguments 2 and 3.
		/// Otherwise the loop calls AddToList with null until Count reaches size, so that call must
		/// raise Count or the loop never ends.
		/// </summary>
		internal void TrimFrom(int size)
		{
			if (size < BufferedState.CountItems<ArrayList>(this, 759, 'ʐ'))
			{
				mathadd.RemoveArrayListRange<ArrayList>(this, size, BufferedState.CountItems<ArrayList>(this, 759, 'ʐ') - size, 469, 487);
				return;
			}
			while (size > Count)
			{
				ValueResultSet.AddToList<object, ArrayList>(this, null, 666, 683);
			}
		}

		internal virtual void InsertItem(object item, int index)
		{
			ListWriter2.InsertAt<ArrayList, object>(this, index, item, 'ʝ', 'ʞ');
		}

		internal virtual void AppendItem(object item)
		{
			ValueResultSet.AddToList<object, ArrayList>(this, item, 170, 155);
		}

		internal virtual void AppendRange(ICollection items)
		{
			CollectionPushOptimizer.AppendItems<ICollection, ArrayList>(this, items, 257, 'ł');
		}

		/// <summary>
		/// Swaps the argument order and forwards to InsertItem.
		/// </summary>
		internal virtual void InsertAt(int index, object item)
		{
			InsertItem(item, index);
		}

		internal virtual void SetItem(object item, int index)
		{
			MaxFunction.FillList<object, ArrayList>(this, index, item, 410, 403);
		}

		internal object PeekLast()
		{
			// On an empty list this throws a plain Exception; otherwise it reads index n - 1,
			// where n is the helper's count.
			if (BufferedState.CountItems<ArrayList>(this, 573, 'ɚ') == 0)
			{
				throw new Exception();
			}
			object result = this[BufferedState.CountItems<ArrayList>(this, 497, 'Ɩ') - 1];
			return result;
		}

		internal bool IsEmpty()
		{
			bool result = BufferedState.CountItems<ArrayList>(this, 914, 'ϵ') == 0;
			return result;
		}

		internal object GetItem(int index)
		{
			object result = MemoryWrapper.GetListItem<ArrayList>(this, index, 60, 104);
			return result;
		}

		internal object GetValueAt(int index)
		{
			object result = MemoryWrapper.GetListItem<ArrayList>(this, index, 710, 658);
			return result;
		}

		internal virtual bool ContainsItem(object item)
		{
			int num = SqlBulkDeleter.FindIndexInList<object, ArrayList>(this, item, '\u0086', 222);
			// The result is true exactly when the lookup did not return -1.
			bool flag = num != -1;
			if (flag)
			{
				ProgressTracker.PurgeItem<ArrayList>(this, SqlBulkDeleter.FindIndexInList<object, ArrayList>(this, item, 'Z', 2), 195, '\u0099');
			}
			return flag;
		}

		internal virtual void RemoveIndex(int index)
		{
			ProgressTracker.PurgeItem<ArrayList>(this, index, 64, '\u001A');
		}

		public override string ToString()
		{
			// Output opens with '[' and closes with ']', with a decoded separator string written
			// before every element after the first.
			StringBuilder builder = new StringBuilder();
			SimpleWriter.AppendSeparator<StringBuilder>(builder, '[', 417, 495);
			for (int i = 0; i < Count; i++)
			{
				if (i > 0)
				{
					ScalarListSubQuery.AppendText<StringBuilder, string>(builder, ResponseParser.DecodeStringAlternate(7, 333517657, 'I'), 474, 431);
				}
				ScalarListSubQuery.AppendText<StringBuilder, string>(builder, ValueConverter.GetValueOr<object>(MemoryWrapper.GetListItem<ArrayList>(this, i, 599, 515), 847, '\u0378'), 295, 338);
			}
			builder.Append(']');
			return builder.ToString();
		}

		public override object Clone()
		{
			// Uses the ICollection constructor, so the copy's Label is not set.
			object result = new ItemList(this);
			return result;
		}

		/// <summary>
		/// The runtime runs this once, before the type is first used.
		/// </summary>
		static ItemList()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
