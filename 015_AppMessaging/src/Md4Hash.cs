namespace App.Messaging
{
	/// <summary>
	/// MD4 (RFC 1320): a 128-bit digest over 64-byte blocks, three rounds of 16 steps, with the
	/// message length in bits appended little-endian.
	/// </summary>
	internal sealed class Md4Hash : HashAlgorithmBase
	{
		private readonly uint[] state = new uint[4];
		private readonly byte[] buffer = new byte[64];
		private readonly uint[] words = new uint[16];
		private int bufferLength;
		private long byteCount;

		public Md4Hash()
		{
			DigestSize = 128;
			Initialize();
		}

		public override void Initialize()
		{
			state[0] = 0x67452301;
			state[1] = 0xEFCDAB89;
			state[2] = 0x98BADCFE;
			state[3] = 0x10325476;
			bufferLength = 0;
			byteCount = 0;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			byteCount += count;
			for (int index = 0; index < count; index++)
			{
				buffer[bufferLength++] = data[offset + index];
				if (bufferLength == 64)
				{
					Compress();
					bufferLength = 0;
				}
			}
		}

		protected override byte[] HashFinal()
		{
			long bits = byteCount * 8;
			int padding = (bufferLength < 56) ? 56 - bufferLength : 120 - bufferLength;
			byte[] tail = new byte[padding + 8];
			tail[0] = 0x80;
			for (int index = 0; index < 8; index++)
			{
				tail[padding + index] = (byte)(bits >> (8 * index));
			}
			HashCore(tail, 0, tail.Length);
			byte[] digest = new byte[16];
			for (int index = 0; index < 16; index++)
			{
				digest[index] = (byte)(state[index / 4] >> (8 * (index % 4)));
			}
			Initialize();
			return digest;
		}

		private static uint Rotate(uint value, int bits)
		{
			return (value << bits) | (value >> (32 - bits));
		}

		private void Compress()
		{
			for (int index = 0; index < 16; index++)
			{
				words[index] = (uint)(buffer[4 * index] | (buffer[4 * index + 1] << 8) | (buffer[4 * index + 2] << 16) | (buffer[4 * index + 3] << 24));
			}
			uint a = state[0], b = state[1], c = state[2], d = state[3];
			int[] shifts1 = { 3, 7, 11, 19 };
			for (int step = 0; step < 16; step++)
			{
				uint f = (b & c) | (~b & d);
				uint next = Rotate(a + f + words[step], shifts1[step % 4]);
				a = d; d = c; c = b; b = next;
			}
			int[] order2 = { 0, 4, 8, 12, 1, 5, 9, 13, 2, 6, 10, 14, 3, 7, 11, 15 };
			int[] shifts2 = { 3, 5, 9, 13 };
			for (int step = 0; step < 16; step++)
			{
				uint g = (b & c) | (b & d) | (c & d);
				uint next = Rotate(a + g + words[order2[step]] + 0x5A827999, shifts2[step % 4]);
				a = d; d = c; c = b; b = next;
			}
			int[] order3 = { 0, 8, 4, 12, 2, 10, 6, 14, 1, 9, 5, 13, 3, 11, 7, 15 };
			int[] shifts3 = { 3, 9, 11, 15 };
			for (int step = 0; step < 16; step++)
			{
				uint h = b ^ c ^ d;
				uint next = Rotate(a + h + words[order3[step]] + 0x6ED9EBA1, shifts3[step % 4]);
				a = d; d = c; c = b; b = next;
			}
			state[0] += a;
			state[1] += b;
			state[2] += c;
			state[3] += d;
		}
	}
}
