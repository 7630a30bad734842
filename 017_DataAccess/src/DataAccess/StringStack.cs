/*
 * A growable stack of names, each paired with an int counter held in a parallel array. Push adds a
 * name with its counter set to 0, and the top-entry methods read or change the last entry.
 */
using System;

namespace DataAccess
{
	internal sealed class StringStack
	{
		private int capacity;
		private string[] names;
		private int[] values;
		private int count;
		private int offset;

		public void Push(string name)
		{
			// Both arrays grow together before the store, which keeps names and values
			// index-aligned; the 17th push grows them from 16 to 32.
			if (count == capacity)
			{
				capacity = capacity * 2;
				string[] grownNames = new string[capacity];
				Array.Copy(names, 0, grownNames, 0, count);
				names = grownNames;
				int[] grownValues = new int[capacity];
				Array.Copy(values, 0, grownValues, 0, count);
				values = grownValues;
			}
			names[count] = name;
			values[count] = 0;
			count++;
		}

		public void Drop()
		{
			// Only lowers the count, and the old name stays in the array until it is overwritten.
			// Top, SetTopValue and IncrementTop need Depth() > 0.
			count--;
		}

		public void SetOffset(int value)
		{
			offset = value;
		}

		public string Top()
		{
			return names[count - 1];
		}

		public void SetTopValue(int value)
		{
			values[count - 1] = value;
		}

		public void IncrementTop()
		{
			values[count - 1]++;
		}

		public int Depth()
		{
			return count;
		}

		public StringStack()
		{
			names = new string[16];
			values = new int[16];
			capacity = 16;
			count = 0;
			offset = 0;
		}

		/// <summary>
		/// Plain holder of string column attributes, with no behavior of its own.
		/// </summary>
		internal sealed class ColumnInfo2
		{
			internal string name;
			internal string alias;
			internal string label;
			internal string dataType;
			internal string owner;
			internal string source;
			internal string target;
			internal string path;
			internal string mode;
			internal string comment;
			internal string tag;

			internal ColumnInfo2()
			{
			}
		}
	}
}
