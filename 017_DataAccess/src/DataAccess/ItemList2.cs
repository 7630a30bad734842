/*
 * Hands out numbered slots, each held as an integer state in a shared list: in use, reported or
 * free. FindOrAppend reuses the lowest free slot or grows the list, and ClearAt frees one slot.
 * ToStringList returns free indexes as strings and marks them reported, which keeps FindOrAppend
 * from reusing them until ClearAll frees them again. Every method locks the one sync object stored
 * in the state.
 */
using MelmeTro.core.j2cs;

namespace DataAccess
{
	// Keeps the state of numbered slots and hands them out.
	internal sealed class ItemList2
	{
		private const int InUse = 1;
		private const int Reported = 2;
		private const int Free = 3;

		private MelmeTro.Formatters.htmldecode.ItemListState state;

		public ItemList2()
		{
			state = new MelmeTro.Formatters.htmldecode.ItemListState();
			object syncRoot = new object();
			state.SyncRoot = syncRoot;
			object slots = new JavaArrayList<int>();
			state.Slots = slots as JavaArrayList<int>;
		}

		// Returns the free slots and marks them as reported.
		public JavaArrayList<string> ToStringList()
		{
			lock (state.SyncRoot)
			{
				JavaArrayList<string> result = new JavaArrayList<string>();
				for (int i = 0; i < state.Slots.Size(); i++)
				{
					if (state.Slots.Get(i) == Free)
					{
						result.Add(MelmeTro.core.Utilities.ToString(i));
						state.Slots.Set(i, Reported);
					}
				}
				return result;
			}
		}

		// Takes the first free slot, or appends a new one.
		public int FindOrAppend()
		{
			lock (state.SyncRoot)
			{
				int index = -1;
				for (int j = 0; j < state.Slots.Size(); j++)
				{
					if (state.Slots.Get(j) == Free)
					{
						index = j;
						break;
					}
				}
				if (index < 0)
				{
					state.Slots.Add(InUse);
					// A newly appended slot is the last one: with three slots and none free, the
					// list grows to four and index 3 is returned.
					index = state.Slots.Size() - 1;
				}
				else
				{
					state.Slots.Set(index, InUse);
				}

				return index;
			}
		}

		public void ClearAt(int index)
		{
			lock (state.SyncRoot)
			{
				// Any slot inside the list can be freed, whatever its current state; indexes
				// outside it throw.
				if (index < 0 || index >= state.Slots.Size())
				{
					throw new MelmeTro.MIRORELException(MelmeTro.Formatters.toitalic.Ⴃ(991528270, '$', 4),
							MelmeTro.core.MIMEPart.Ⴃ(null, 7, '»', 278973806));
				}
				state.Slots.Set(index, Free);
			}
		}

		// Makes all reported slots free again.
		public void ClearAll()
		{
			lock (state.SyncRoot)
			{
				for (int i = 0; i < state.Slots.Size(); i++)
				{
					if (state.Slots.Get(i) == Reported)
					{
						state.Slots.Set(i, Free);
					}
				}
			}
		}

		public void Reset()
		{
			lock (state.SyncRoot)
			{
				// Replacing the list discards every slot, so the next FindOrAppend returns index
				// 0.
				state.Slots = new JavaArrayList<int>();
			}
		}
	}
}
