using System;
using System.Text;

namespace MelmeTro.core
{
	public partial class ConnectionOption
	{
		private static readonly System.Array OptionTable;

		private static readonly System.Array OptionCache;

		private static readonly System.Array OptionPad;

		/// <summary>
		/// Rebuilds one text entry from this class's char table and caches it by slot, in the layout
		/// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
		/// </summary>
		internal static string DecodeString(int a, int b, int c)
		{
			int index = b ^ 1115947008 ^ c;
			char[] table = (char[])OptionTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])OptionCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])OptionPad;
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
