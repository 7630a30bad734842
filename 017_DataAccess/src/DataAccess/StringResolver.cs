using System;
using System.Text;

namespace DataAccess
{
	internal static partial class StringResolver
	{
		private static readonly System.Array ResolverTable;

		private static readonly System.Array ResolverCache;

		private static readonly System.Array ResolverPad;

		private static readonly System.Array ValueTable;

		private static readonly System.Array ValueCache;

		private static readonly System.Array ValuePad;

		/// <summary>
		/// Rebuilds one text entry from this class's char table and caches it by slot, in the layout
		/// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
		/// </summary>
		internal static string DecodeString(long a, object b, int c, int d)
		{
			int index = c ^ 994050048 ^ d;
			char[] table = (char[])ResolverTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])ResolverCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])ResolverPad;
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
		internal static string CreateValue(long a, object b, int c, int d)
		{
			int index = c ^ 994050048 ^ d;
			char[] table = (char[])ValueTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])ValueCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])ValuePad;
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
