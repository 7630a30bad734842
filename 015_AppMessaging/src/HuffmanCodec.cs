using System.IO;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// The Huffman code of HPACK string literals (RFC 7541 appendix B). The code is canonical, so
	/// the code of each symbol follows from the code lengths below (symbols 0 to 255 and EOS).
	/// </summary>
	internal static class HuffmanCodec
	{
		private static readonly byte[] CodeLengths =
		{
			13, 23, 28, 28, 28, 28, 28, 28, 28, 24, 30, 28, 28, 30, 28, 28, 28, 28, 28, 28, 28, 28, 30, 28, 28, 28, 28, 28, 28, 28, 28, 28,
			6, 10, 10, 12, 13, 6, 8, 11, 10, 10, 8, 11, 8, 6, 6, 6, 5, 5, 5, 6, 6, 6, 6, 6, 6, 6, 7, 8, 15, 6, 12, 10,
			13, 6, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 8, 7, 8, 13, 19, 13, 14, 6,
			15, 5, 6, 5, 6, 5, 6, 6, 6, 5, 7, 7, 6, 6, 6, 5, 6, 7, 6, 5, 5, 6, 7, 7, 7, 7, 7, 15, 11, 14, 13, 28,
			20, 22, 20, 20, 22, 22, 22, 23, 22, 23, 23, 23, 23, 23, 24, 23, 24, 24, 22, 23, 24, 23, 23, 23, 23, 21, 22, 23, 22, 23, 23, 24,
			22, 21, 20, 22, 22, 23, 23, 21, 23, 22, 22, 24, 21, 22, 23, 23, 21, 21, 22, 21, 23, 22, 23, 23, 20, 22, 22, 22, 23, 22, 22, 23,
			26, 26, 20, 19, 22, 23, 22, 25, 26, 26, 26, 27, 27, 26, 24, 25, 19, 21, 26, 27, 27, 26, 27, 24, 21, 21, 26, 26, 28, 27, 27, 27,
			20, 24, 20, 21, 22, 21, 21, 23, 22, 22, 25, 25, 24, 24, 26, 23, 26, 27, 26, 26, 27, 27, 27, 27, 27, 28, 27, 27, 27, 27, 27, 26,
			30
		};

		private static readonly uint[] Codes = BuildCodes();

		private static uint[] BuildCodes()
		{
			uint[] codes = new uint[CodeLengths.Length];
			uint code = 0;
			int length = 0;
			for (int bits = 1; bits <= 30; bits++)
			{
				for (int symbol = 0; symbol < CodeLengths.Length; symbol++)
				{
					if (CodeLengths[symbol] == bits)
					{
						code <<= bits - length;
						length = bits;
						codes[symbol] = code++;
					}
				}
			}
			return codes;
		}

		/// <summary>The octets of the text (one per character), Huffman coded and padded with ones.</summary>
		public static byte[] Encode(string text)
		{
			MemoryStream output = new MemoryStream();
			ulong pending = 0;
			int count = 0;
			foreach (char c in text)
			{
				int symbol = c & 0xFF;
				pending = (pending << CodeLengths[symbol]) | Codes[symbol];
				count += CodeLengths[symbol];
				while (count >= 8)
				{
					count -= 8;
					output.WriteByte((byte)(pending >> count));
				}
			}
			if (count > 0)
			{
				output.WriteByte((byte)((pending << (8 - count)) | (0xFFu >> count)));
			}
			return output.ToArray();
		}

		/// <summary>
		/// Decodes a Huffman coded string literal. Padding longer than 7 bits, padding that is not
		/// all ones, or an EOS symbol in the data is a compression error.
		/// </summary>
		public static string Decode(byte[] data)
		{
			StringBuilder text = new StringBuilder();
			uint code = 0;
			int length = 0;
			foreach (byte octet in data)
			{
				for (int bit = 7; bit >= 0; bit--)
				{
					code = (code << 1) | (uint)((octet >> bit) & 1);
					length++;
					int symbol = Find(code, length);
					if (symbol == 256)
					{
						throw new MailException(9, "COMPRESSION_ERROR: Received header string contains EOS.");
					}
					if (symbol >= 0)
					{
						text.Append((char)symbol);
						code = 0;
						length = 0;
					}
				}
			}
			if (length > 7 || code != (1u << length) - 1)
			{
				throw new MailException(9, "COMPRESSION_ERROR: Received header string has invalid padding.");
			}
			return text.ToString();
		}

		private static int Find(uint code, int length)
		{
			for (int symbol = 0; symbol < Codes.Length; symbol++)
			{
				if (CodeLengths[symbol] == length && Codes[symbol] == code)
				{
					return symbol;
				}
			}
			return -1;
		}
	}
}
