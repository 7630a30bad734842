/*
 * Rebuilds strings on demand from packed character tables and keeps each result in a per-slot
 * cache, and also wraps Decoder.Convert and a substring comparison behind generic signatures. Both
 * decoders run the same steps on their own tables, which the static fields must hold as char[] and
 * string[] arrays, or the casts throw.
 */
using System;
using System.Text;

namespace DataAccess
{
	internal partial class ResponseParser
	{
		private static readonly System.Array DefaultSlots;

		private static readonly System.Array KeyChars;

		private static readonly System.Array StringCache;

		private static readonly System.Array SecondarySalt;

		private static readonly System.Array PadTable;

		private static readonly System.Array MarkerTable;

		internal static string DecodeStringFromTable(int a, int b, char c)
		{
			// The two integer arguments are XORed with a fixed constant to give the start offset
			// of an entry in KeyChars; the char argument plays no part.
			int index = b ^ 851956685 ^ a;
			char[] keyChars = (char[])KeyChars;
			int slot = keyChars[index];
			// The cache slot is the XOR of the entry's first and third chars, so a string is
			// decoded once per slot and later calls return the cached copy.
			slot = keyChars[index + 2] ^ slot;
			string[] cache = (string[])StringCache;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] data = keyChars;
			char[] pad = (char[])DefaultSlots;
			int position = index;
			StringBuilder stringBuilder = new StringBuilder();
			char seed = data[position];
			int header = data[position + 1] ^ seed;
			position += 3;
			// Header bits 0–4 give the low length bits and bits 6–15 the higher bits shifted down
			// by one, while bit 5 is dropped; for example header 69 gives 5 | 64>>1 = 37.
			int length = header & 31 | (header & 65472) >> 1;
			if ((header & 32) != 0)
			{
				// When bit 5 is set, one more char, XORed with the seed, supplies the low 15 bits
				// of a longer length.
				length = length << 15 | data[position++] ^ seed;
			}
			int padLength = pad.Length;
			for (int i = 1; i <= length; i++)
			{
				// Chars are read backwards from the end of the entry, each XORed with the seed and
				// a pad char picked cyclically by position.
				stringBuilder.Append((char)(seed ^ data[position + length - i] ^ pad[(i + position + 17) % padLength]));
			}
			text = stringBuilder.ToString();
			cache[slot] = text;
			return text;
		}

		internal static string DecodeStringAlternate(int a, int b, char c)
		{
			// Same layout and steps as above, but with its own constant, data table, salt and
			// cache.
			int index = b ^ 333513042 ^ a;
			char[] padChars = (char[])PadTable;
			int slot = padChars[index];
			slot = padChars[index + 2] ^ slot;
			string[] cache = (string[])MarkerTable;
			string text = cache[slot];
			if (text != null)
			{
				return text;
			}
			char[] data = padChars;
			char[] salt = (char[])SecondarySalt;
			int position = index;
			StringBuilder stringBuilder = new StringBuilder();
			char seed = data[position];
			int header = data[position + 1] ^ seed;
			position += 3;
			int length = header & 31 | (header & 65472) >> 1;
			if ((header & 32) != 0)
			{
				length = length << 15 | data[position++] ^ seed;
			}
			int saltLength = salt.Length;
			for (int i = 1; i <= length; i++)
			{
				stringBuilder.Append((char)(seed ^ data[position + length - i] ^ salt[(i + position + 17) % saltLength]));
			}
			text = stringBuilder.ToString();
			cache[slot] = text;
			return text;
		}

		internal static void ConvertDecoderChunk<T0>(T0 decoder, byte[] bytes, int byteIndex, int byteCount, char[] chars, int charIndex, int charCount, bool flush, ref int bytesUsed, ref int charsUsed, ref bool completed, int selector, short marker) where T0 : Decoder
		{
			// The out results of Decoder.Convert land directly in the caller's ref variables.
			decoder.Convert(bytes, byteIndex, byteCount, chars, charIndex, charCount, flush, out bytesUsed, out charsUsed, out completed);
		}

		internal static int CompareSubstrings<T0, T1>(T0 strA, int indexA, T1 strB, int indexB, int length, StringComparison comparisonType, short selector, short marker) where T0 : class where T1 : class
		{
			// Both generic arguments are cast to string, so any other reference type makes this
			// throw InvalidCastException.
			return string.Compare((string)(object)strA, indexA, (string)(object)strB, indexB, length, comparisonType);
		}
	}
}
