using System;
using System.Text;

namespace MelmeTro.Formatters
{
	public partial class toitalic
	{
		private static readonly System.Array ItalicTable;

		private static readonly System.Array ItalicCache;

		private static readonly System.Array ItalicPad;

		/// <summary>
		/// Rebuilds one text entry from this class's char table and caches it by slot, in the layout
		/// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
		/// </summary>
		internal static string Ⴃ(int a, char b, int c)
		{
			int index = a ^ 991428608 ^ c;
			char[] table = (char[])ItalicTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])ItalicCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])ItalicPad;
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
		/// The same entry read under the other names its callers use.
		/// </summary>
		internal static string DecodeString(long a, char b, int c)
		{
			return Ⴃ((int)a, b, c);
		}

		internal static string DecodeText(int a, char b, int c)
		{
			return Ⴃ(a, b, c);
		}

		internal static string Decode(int a, char b, int c)
		{
			return Ⴃ(a, b, c);
		}

		internal static string DecodeMessage(int a, char b, int c)
		{
			return Ⴃ(a, b, c);
		}

		internal static string GetString(int a, char b, int c)
		{
			return Ⴃ(a, b, c);
		}

		internal static string GetText(int a, char b, int c)
		{
			return Ⴃ(a, b, c);
		}

		internal static string ResolveString(int a, char b, int c)
		{
			return Ⴃ(a, b, c);
		}
	}
}
