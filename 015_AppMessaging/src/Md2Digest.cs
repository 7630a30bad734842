namespace App.Messaging
{
	/// <summary>
	/// MD2 (RFC 1319): a 128-bit digest over 16-byte blocks with a checksum block appended. The
	/// substitution table is the RFC's permutation of 0..255 built from the digits of pi.
	/// </summary>
	internal sealed class Md2Digest : DigestBase
	{
		private static readonly byte[] Substitution = new byte[]
		{
			41, 46, 67, 201, 162, 216, 124, 1, 61, 54, 84, 161, 236, 240, 6, 19,
			98, 167, 5, 243, 192, 199, 115, 140, 152, 147, 43, 217, 188, 76, 130, 202,
			30, 155, 87, 60, 253, 212, 224, 22, 103, 66, 111, 24, 138, 23, 229, 18,
			190, 78, 196, 214, 218, 158, 222, 73, 160, 251, 245, 142, 187, 47, 238, 122,
			169, 104, 121, 145, 21, 178, 7, 63, 148, 194, 16, 137, 11, 34, 95, 33,
			128, 127, 93, 154, 90, 144, 50, 39, 53, 62, 204, 231, 191, 247, 151, 3,
			255, 25, 48, 179, 72, 165, 181, 209, 215, 94, 146, 42, 172, 86, 170, 198,
			79, 184, 56, 210, 150, 164, 125, 182, 118, 252, 107, 226, 156, 116, 4, 241,
			69, 157, 112, 89, 100, 113, 135, 32, 134, 91, 207, 101, 230, 45, 168, 2,
			27, 96, 37, 173, 174, 176, 185, 246, 28, 70, 97, 105, 52, 64, 126, 15,
			85, 71, 163, 35, 221, 81, 175, 58, 195, 92, 249, 206, 186, 197, 234, 38,
			44, 83, 13, 110, 133, 40, 132, 9, 211, 223, 205, 244, 65, 129, 77, 82,
			106, 220, 55, 200, 108, 193, 171, 250, 36, 225, 123, 8, 12, 189, 177, 74,
			120, 136, 149, 139, 227, 99, 232, 109, 233, 203, 213, 254, 59, 0, 29, 57,
			242, 239, 183, 14, 102, 88, 208, 228, 166, 119, 114, 248, 235, 117, 75, 10,
			49, 68, 80, 180, 143, 237, 31, 26, 219, 153, 141, 51, 159, 17, 131, 20
		};

		private readonly byte[] state = new byte[48];
		private readonly byte[] checksum = new byte[16];
		private readonly byte[] buffer = new byte[16];
		private int bufferLength;

		public Md2Digest()
		{
			HashSizeBits = 128;
			Reset();
		}

		public override void Reset()
		{
			System.Array.Clear(state, 0, state.Length);
			System.Array.Clear(checksum, 0, checksum.Length);
			bufferLength = 0;
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			for (int index = 0; index < count; index++)
			{
				buffer[bufferLength++] = data[offset + index];
				if (bufferLength == 16)
				{
					ProcessBlock(buffer);
					bufferLength = 0;
				}
			}
		}

		protected override byte[] HashFinal()
		{
			int padding = 16 - bufferLength;
			for (int index = bufferLength; index < 16; index++)
			{
				buffer[index] = (byte)padding;
			}
			ProcessBlock(buffer);
			byte[] lastChecksum = (byte[])checksum.Clone();
			Compress(lastChecksum);
			byte[] digest = new byte[16];
			System.Array.Copy(state, 0, digest, 0, 16);
			Reset();
			return digest;
		}

		private void ProcessBlock(byte[] block)
		{
			byte last = checksum[15];
			for (int index = 0; index < 16; index++)
			{
				checksum[index] ^= Substitution[block[index] ^ last];
				last = checksum[index];
			}
			Compress(block);
		}

		private void Compress(byte[] block)
		{
			for (int index = 0; index < 16; index++)
			{
				state[16 + index] = block[index];
				state[32 + index] = (byte)(block[index] ^ state[index]);
			}
			int t = 0;
			for (int round = 0; round < 18; round++)
			{
				for (int index = 0; index < 48; index++)
				{
					state[index] ^= Substitution[t];
					t = state[index];
				}
				t = (t + round) & 0xFF;
			}
		}
	}
}
