using System;
using System.Text;

namespace MelmeTro.core
{
	internal partial class MIMEPart
	{
		private static readonly System.Array PartTable;

		private static readonly System.Array PartCache;

		private static readonly System.Array PartPad;

		/// <summary>
		/// Rebuilds one text entry from this class's char table and caches it by slot, in the layout
		/// ResponseParser.DecodeStringFromTable reads; the tables are not filled in this tree.
		/// </summary>
		internal static string Ⴃ(object a, int b, char c, int d)
		{
			int index = d ^ 278921216 ^ b;
			char[] table = (char[])PartTable;
			int slot = table[index];
			slot = table[index + 2] ^ slot;
			string[] cache = (string[])PartCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] pad = (char[])PartPad;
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
		internal static string DecodeString(object a, int b, char c, long d)
		{
			return Ⴃ(a, b, c, (int)d);
		}

		internal static string DecodeText(object a, int b, char c, int d)
		{
			return Ⴃ(a, b, c, d);
		}

		internal static string Decode(object a, int b, char c, int d)
		{
			return Ⴃ(a, b, c, d);
		}

		internal static string GetString(object a, int b, char c, int d)
		{
			return Ⴃ(a, b, c, d);
		}

		internal static string GetText(object a, int b, char c, int d)
		{
			return Ⴃ(a, b, c, d);
		}

		internal static string ResolveString(object a, int b, char c, int d)
		{
			return Ⴃ(a, b, c, d);
		}

		internal static string ResolveText(object a, int b, char c, int d)
		{
			return Ⴃ(a, b, c, d);
		}
	}
}
