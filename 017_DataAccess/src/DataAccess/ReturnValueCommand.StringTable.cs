using System;
using System.Text;

namespace DataAccess
{
	internal sealed partial class ReturnValueCommand
	{
		private static readonly System.Array EntryTable;

		private static readonly System.Array EntryCache;

		private static readonly System.Array EntryPad;

		private static readonly System.Array SizedTable;

		private static readonly System.Array SizedCache;

		private static readonly System.Array SizedPad;

		/// <summary>
		/// Rebuilds one text entry from this class's char table and caches it by slot, in the layout
		/// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
		/// </summary>
		internal static string DecodeTableEntry(int a, int b, int c, long d)
		{
			int index = a ^ 1079312384 ^ c;
			char[] table = (char[])EntryTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])EntryCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])EntryPad;
			int position = index;
			StringBuilder builder = new StringBuilder();
			char seed = table[position];
			int header = table[position + 1] ^ seed;
			position += 3;
			int length = header & 31 | (header & 65472) >> 1;
			if ((header & 32) != 0)
			{
				length = length << 15 | table[position++] ^ seed;
			}
			int padLength = pad.Length;
			for (int i = 1; i <= length; i++)
			{
				builder.Append((char)(seed ^ table[position + length - i] ^ pad[(i + position + 17) % padLength]));
			}
			text = builder.ToString();
			cache[slot] = text;
			return text;
		}

		/// <summary>
		/// Rebuilds one text entry from its own char table and caches it by slot, in the layout
		/// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
		/// </summary>
		internal static string CreateSized(int a, int b, int c, long d)
		{
			int index = a ^ 1079312384 ^ c;
			char[] table = (char[])SizedTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])SizedCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])SizedPad;
			int position = index;
			StringBuilder builder = new StringBuilder();
			char seed = table[position];
			int header = table[position + 1] ^ seed;
			position += 3;
			int length = header & 31 | (header & 65472) >> 1;
			if ((header & 32) != 0)
			{
				length = length << 15 | table[position++] ^ seed;
			}
			int padLength = pad.Length;
			for (int i = 1; i <= length; i++)
			{
				builder.Append((char)(seed ^ table[position + length - i] ^ pad[(i + position + 17) % padLength]));
			}
			text = builder.ToString();
			cache[slot] = text;
			return text;
		}
	}
}
