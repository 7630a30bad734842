/*
 * A growable stack of ints that starts with 16 slots.
 */
using System;

namespace DataAccess
{
	internal sealed class IntStack
	{
		private int[] items;
		private int capacity;
		private int count;

		public void Reset()
		{
			count = 0;
		}

		/// <summary>
		/// Despite its name, this pushes the value. It doubles the array as soon as it fills, so
		/// the 16th push grows it to 32 and the next push always has room.
		/// </summary>
		public void Resize(int value)
		{
			items[count++] = value;
			if (count == capacity)
			{
				capacity = capacity * 2;
				int[] grown = new int[capacity];
				Array.Copy(items, 0, grown, 0, count);
				items = grown;
			}
		}

		public int Pop()
		{
			return items[--count];
		}

		public int Peek()
		{
			return items[count - 1];
		}

		public int Count()
		{
			return count;
		}

		public IntStack()
		{
			items = new int[16];
			capacity = 16;
			count = 0;
		}
	}
}
