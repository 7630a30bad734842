/*
 * Decodes a byte stream where '=' plus two hex digits stands for one byte and other bytes pass
 * through unchanged. Any incomplete trailing sequence is kept in carry and prefixed to the next
 * Decode call, so chunks must be passed in order.
 */
namespace DataAccess
{
	internal sealed class Base64Decoder
	{
		internal byte[] carry = new byte[0];

		public Base64Decoder()
		{
		}

		public byte[] Decode(byte[] a, int b, int c)
		{
			byte[] single = new byte[1];
			// Puts the previous call's leftover bytes first, so an escape split across two chunks
			// is completed here.
			byte[] data = new byte[carry.Length + c];
			TimeHelper.CopyBlock(carry, 0, data, 0, carry.Length);
			TimeHelper.CopyBlock(a, b, data, carry.Length, c);
			ByteBuffer7 output = new ByteBuffer7();
			int start = 0;
			byte[] pair = new byte[2];
			while (start < data.Length)
			{
				int pos = start;
				int current = data[pos++];
				if (current != 61)
				{
					output.WriteInt(current);
					start = pos;
					continue;
				}
				// A lone '=' at the end cannot be decoded yet; breaking leaves it in carry.
				if (pos >= data.Length)
				{
					break;
				}
				int next = data[pos++];
				if (next == 61)
				{
					if (pos + 2 >= data.Length)
					{
						break;
					}
					if (data[pos++] != 13 || data[pos++] != 10)
					{
						throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541609, 'Ù', 8));
					}
					next = data[pos++];
				}
				pair[0] = (byte)next;
				if (pos >= data.Length)
				{
					break;
				}
				pair[1] = data[pos++];
				// '=' followed by CR LF produces no output.
				if (pair[0] == 13 && pair[1] == 10)
				{
					start = pos;
					continue;
				}
				bool firstValid = (pair[0] >= 48 && pair[0] <= 57) || (pair[0] >= 65 && pair[0] <= 70) || (pair[0] >= 97 && pair[0] <= 102);
				bool secondValid = (pair[1] >= 48 && pair[1] <= 57) || (pair[1] >= 65 && pair[1] <= 70) || (pair[1] >= 97 && pair[1] <= 102);
				if (!firstValid || !secondValid)
				{
					throw new AppException(1, MelmeTro.Formatters.toitalic.Ⴃ(991541607, '»', 6));
				}
				// Hex digit to nibble: 'A' (65) minus 55 is 10, and 'f' (102) minus 87 is 15, so
				// "=Af" yields 0xAF (175).
				int value = (byte)((pair[0] - (pair[0] > 96 ? 87 : pair[0] > 64 ? 55 : 48)) << 4 & 240);
				value |= (byte)((pair[1] - (pair[1] > 96 ? 87 : pair[1] > 64 ? 55 : 48)) & 15);
				single[0] = (byte)(value & 255);
				output.InsertBytes(single, 0, 1);
				start = pos;
			}
			// Bytes from start onward were not consumed and are kept for the next call.
			carry = StringDecoder.SliceBytes(data, start, data.Length - start);
			return output.ToArray();
		}

		static Base64Decoder()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal sealed class DecoderState
		{
			internal int Position;

			internal string Text;

			internal bool IsComplete;

			internal string Title;

			internal byte[] Payload;

			internal DecoderState()
			{
			}
		}
	}
}
