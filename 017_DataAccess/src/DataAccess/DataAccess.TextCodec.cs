/*
 * Compresses printable ASCII text into a bit stream with a variable-length prefix code, and
 * decodes such streams back into text. The static constructor builds two parallel lists: bit
 * arrays from CodePatterns and characters from space to tilde, so the code at position i belongs
 * to the character at position i. It also creates a PrefixTree for decoding. EncodeText looks up
 * each character's position and packs that code's bits into bytes. DecodeBytes feeds bits one at a
 * time to the tree, which appends matched symbols to a text buffer.
 */
namespace DataAccess
{
	internal sealed class TextCodec
	{
		private static bool initialized;

		private static ItemList LookupTable;

		private static ItemList Characters;

		private static PrefixTree prefixTree;

		/// <summary>
		/// Order matters here: entry i is the code for the character with value 32 + i, so
		/// reordering or inserting entries changes every encoded stream.
		/// </summary>
		private static readonly string[] CodePatterns = new string[]
		{
			"010100",
			"1111111000",
			"1111111001",
			"111111111010",
			"1111111111001",
			"010101",
			"11111000",
			"11111111010",
			"1111111010",
			"1111111011",
			"11111001",
			"11111111011",
			"11111010",
			"010110",
			"010111",
			"011000",
			"00000",
			"00001",
			"00010",
			"011001",
			"011010",
			"011011",
			"011100",
			"011101",
			"011110",
			"011111",
			"1011100",
			"11111011",
			"111111111111100",
			"100000",
			"111111111011",
			"1111111100",
			"1111111111010",
			"100001",
			"1011101",
			"1011110",
			"1011111",
			"1100000",
			"1100001",
			"1100010",
			"1100011",
			"1100100",
			"1100101",
			"1100110",
			"1100111",
			"1101000",
			"1101001",
			"1101010",
			"1101011",
			"1101100",
			"1101101",
			"1101110",
			"1101111",
			"1110000",
			"1110001",
			"1110010",
			"11111100",
			"1110011",
			"11111101",
			"1111111111011",
			"1111111111111110000",
			"1111111111100",
			"11111111111100",
			"100010",
			"111111111111101",
			"00011",
			"100011",
			"00100",
			"100100",
			"00101",
			"100101",
			"100110",
			"100111",
			"00110",
			"1110100",
			"1110101",
			"101000",
			"101001",
			"101010",
			"00111",
			"101011",
			"1110110",
			"101100",
			"01000",
			"01001",
			"101101",
			"1110111",
			"1111000",
			"1111001",
			"1111010",
			"1111011",
			"111111111111110",
			"11111111100",
			"11111111111101",
			"1111111111101"
		};

		internal static bool BuildCodeTables()
		{
			// Repeat calls return early, so the lists are never rebuilt or appended to twice.
			if (initialized)
			{
				return initialized;
			}
			initialized = true;
			LookupTable = new ItemList();
			Characters = new ItemList();
			foreach (string pattern in CodePatterns)
			{
				// Each pattern string becomes one byte per bit, holding 1 or 0, which is the form
				// EncodeText reads.
				byte[] bits = new byte[pattern.Length];
				for (int i = 0; i < pattern.Length; i++)
				{
					bits[i] = (byte)(pattern[i] == '1' ? 1 : 0);
				}
				LookupTable.Add(bits);
			}
			for (char ch = ' '; ch <= '~'; ch++)
			{
				Characters.Add((object)ch);
			}
			prefixTree = new PrefixTree();
			return initialized;
		}

		public static int ReadCodeCount()
		{
			return LookupTable.CountItems();
		}

		public static byte[] GetCodeBytes(int index)
		{
			return LookupTable.GetValueAt(index) as byte[];
		}

		public static char GetCodeChar(int index)
		{
			return (char)Characters.GetValueAt(index);
		}

		public static byte[] EncodeText(string text)
		{
			ByteBuffer7 output = new ByteBuffer7();
			int bitCount = 0;
			byte current = 0;
			for (int i = 0; i < text.Length; i++)
			{
				// Characters outside space to tilde get -1 and are silently dropped from the
				// output.
				int index = Characters.IndexOf((object)text[i]);
				if (index < 0)
				{
					continue;
				}
				byte[] code = (byte[])LookupTable.GetValueAt(index);
				for (int j = 0; j < code.Length; j++)
				{
					if (code[j] == 1)
					{
						// Bits fill each byte from the most significant end, and bitCount is the
						// next free position.
						current |= (byte)(1 << 7 - bitCount);
					}
					bitCount++;
					if (bitCount == 8)
					{
						output.WriteByte(current);
						current = 0;
						bitCount = 0;
					}
				}
			}
			// The unused low bits of the last byte are filled with 1s. For example, "0" has code
			// 00000, which leaves bitCount at 5, so bits 5 to 7 are set and the single output byte
			// is 0x07.
			if (bitCount != 0)
			{
				for (int k = bitCount; k < 8; k++)
				{
					current |= (byte)(1 << 7 - k);
				}
				output.WriteByte(current);
			}
			return output.ToArray();
		}

		public static string DecodeBytes(byte[] data)
		{
			TextBuffer text = new TextBuffer();
			ByteBuffer7 bits = new ByteBuffer7();
			for (int i = 0; i < data.Length; i++)
			{
				// Bits are read most significant first, matching the order EncodeText writes them.
				for (int bit = 0; bit < 8; bit++)
				{
					if ((data[i] & 1 << 7 - bit) <= 0)
					{
						bits.WriteInt(0);
					}
					else
					{
						bits.WriteInt(1);
					}
					// The bit buffer is replaced only after the tree reports a complete symbol, so
					// bits keep accumulating across byte boundaries until a code matches.
					if (prefixTree.TryReadSymbol(bits.ToArray(), text))
					{
						bits = new ByteBuffer7();
					}
				}
			}
			return text.ToText() as string;
		}

		static TextCodec()
		{
			// Static construction finishes before any static member such as EncodeText can run, so
			// callers never see empty lists.
			QueryNormalizer2.RegisterResourceResolver();
			initialized = BuildCodeTables();
		}
	}
}
