namespace App.Messaging
{
	/// <summary>
	/// Twofish and its block functions, which the Twofish transforms call: ExpandKey turns a key of 16 to
	/// 32 bytes (padded with zeros to 16, 24 or 32) into the 40 round subkeys and the key-dependent
	/// S-boxes (four tables of 256 words, MDS column included); EncryptBlock and DecryptBlock encrypt and decrypt a
	/// 16-byte block in place (four little-endian words). The fixed permutations q0 and q1 are
	/// built from the 4-bit tables of the Twofish paper.
	/// </summary>
	internal sealed class TwofishAlgorithm2 : TwofishAlgorithm
	{
		private static readonly byte[,] Q0Tables =
		{
			{ 0x8, 0x1, 0x7, 0xD, 0x6, 0xF, 0x3, 0x2, 0x0, 0xB, 0x5, 0x9, 0xE, 0xC, 0xA, 0x4 },
			{ 0xE, 0xC, 0xB, 0x8, 0x1, 0x2, 0x3, 0x5, 0xF, 0x4, 0xA, 0x6, 0x7, 0x0, 0x9, 0xD },
			{ 0xB, 0xA, 0x5, 0xE, 0x6, 0xD, 0x9, 0x0, 0xC, 0x8, 0xF, 0x3, 0x2, 0x4, 0x7, 0x1 },
			{ 0xD, 0x7, 0xF, 0x4, 0x1, 0x2, 0x6, 0xE, 0x9, 0xB, 0x3, 0x0, 0x8, 0x5, 0xC, 0xA }
		};

		private static readonly byte[,] Q1Tables =
		{
			{ 0x2, 0x8, 0xB, 0xD, 0xF, 0x7, 0x6, 0xE, 0x3, 0x1, 0x9, 0x4, 0x0, 0xA, 0xC, 0x5 },
			{ 0x1, 0xE, 0x2, 0xB, 0x4, 0xC, 0x3, 0x7, 0x6, 0xD, 0xA, 0x5, 0xF, 0x9, 0x0, 0x8 },
			{ 0x4, 0xC, 0x7, 0x5, 0x1, 0x6, 0x9, 0xA, 0x0, 0xE, 0xD, 0x8, 0x2, 0xB, 0x3, 0xF },
			{ 0xB, 0x9, 0x5, 0x1, 0xC, 0x3, 0xD, 0xE, 0x6, 0x4, 0x7, 0xF, 0x2, 0x0, 0x8, 0xA }
		};

		private static readonly byte[] Q0 = BuildQ(Q0Tables);
		private static readonly byte[] Q1 = BuildQ(Q1Tables);

		private static readonly byte[,] RsMatrix =
		{
			{ 0x01, 0xA4, 0x55, 0x87, 0x5A, 0x58, 0xDB, 0x9E },
			{ 0xA4, 0x56, 0x82, 0xF3, 0x1E, 0xC6, 0x68, 0xE5 },
			{ 0x02, 0xA1, 0xFC, 0xC1, 0x47, 0xAE, 0x3D, 0x19 },
			{ 0xA4, 0x55, 0x87, 0x5A, 0x58, 0xDB, 0x9E, 0x03 }
		};

		private static readonly byte[,] MdsMatrix =
		{
			{ 0x01, 0xEF, 0x5B, 0x5B },
			{ 0x5B, 0xEF, 0xEF, 0x01 },
			{ 0xEF, 0x5B, 0x01, 0xEF },
			{ 0xEF, 0x01, 0xEF, 0x5B }
		};

		private static byte Ror4(int value, int bits)
		{
			return (byte)(((value >> bits) | (value << (4 - bits))) & 0xF);
		}

		private static byte[] BuildQ(byte[,] t)
		{
			byte[] q = new byte[256];
			for (int x = 0; x < 256; x++)
			{
				int a0 = x >> 4, b0 = x & 0xF;
				int a1 = a0 ^ b0, b1 = a0 ^ Ror4(b0, 1) ^ ((8 * a0) & 0xF);
				int a2 = t[0, a1], b2 = t[1, b1];
				int a3 = a2 ^ b2, b3 = a2 ^ Ror4(b2, 1) ^ ((8 * a2) & 0xF);
				int a4 = t[2, a3], b4 = t[3, b3];
				q[x] = (byte)((b4 << 4) | a4);
			}
			return q;
		}

		/// <summary>
		/// Multiplication in GF(2^8) with the given reduction polynomial.
		/// </summary>
		private static int Multiply(int a, int b, int polynomial)
		{
			int product = 0;
			while (b != 0)
			{
				if ((b & 1) != 0)
				{
					product ^= a;
				}
				a <<= 1;
				if ((a & 0x100) != 0)
				{
					a ^= polynomial;
				}
				b >>= 1;
			}
			return product;
		}

		private static uint MdsColumn(int column, int value)
		{
			uint result = 0;
			for (int row = 0; row < 4; row++)
			{
				result |= (uint)Multiply(MdsMatrix[row, column], value, 0x169) << (8 * row);
			}
			return result;
		}

		/// <summary>
		/// The byte x through the q permutations with the key words of list mixed in (the h
		/// function without its MDS step) for byte position position.
		/// </summary>
		private static int Permute(int x, int position, uint[] list, int keyWords)
		{
			// Rows: which of q0 (0) and q1 (1) each byte position goes through, stage by stage: the
			// stages used with 4 and with 3 or 4 key words, then the three every key uses.
			int[,] table =
			{
				{ 1, 0, 0, 1 }, { 1, 1, 0, 0 }, { 0, 1, 0, 1 }, { 0, 0, 1, 1 }, { 1, 0, 1, 0 }
			};
			int value = x;
			if (keyWords == 4)
			{
				value = (table[0, position] == 1 ? Q1 : Q0)[value] ^ (int)((list[3] >> (8 * position)) & 0xFF);
			}
			if (keyWords >= 3)
			{
				value = (table[1, position] == 1 ? Q1 : Q0)[value] ^ (int)((list[2] >> (8 * position)) & 0xFF);
			}
			value = (table[2, position] == 1 ? Q1 : Q0)[value] ^ (int)((list[1] >> (8 * position)) & 0xFF);
			value = (table[3, position] == 1 ? Q1 : Q0)[value] ^ (int)((list[0] >> (8 * position)) & 0xFF);
			value = (table[4, position] == 1 ? Q1 : Q0)[value];
			return value;
		}

		private static uint H(uint word, uint[] list, int keyWords)
		{
			uint result = 0;
			for (int position = 0; position < 4; position++)
			{
				result ^= MdsColumn(position, Permute((int)((word >> (8 * position)) & 0xFF), position, list, keyWords));
			}
			return result;
		}

		internal static void ExpandKey(byte[] key, uint[] subKeys, uint[] sBoxes)
		{
			int length = key.Length <= 16 ? 16 : (key.Length <= 24 ? 24 : 32);
			byte[] padded = new byte[length];
			System.Array.Copy(key, padded, key.Length);
			int keyWords = length / 8;
			uint[] even = new uint[keyWords];
			uint[] odd = new uint[keyWords];
			uint[] sWords = new uint[keyWords];
			for (int index = 0; index < keyWords; index++)
			{
				even[index] = ReadWord(padded, 8 * index);
				odd[index] = ReadWord(padded, 8 * index + 4);
				uint s = 0;
				for (int row = 0; row < 4; row++)
				{
					int sum = 0;
					for (int column = 0; column < 8; column++)
					{
						sum ^= Multiply(RsMatrix[row, column], padded[8 * index + column], 0x14D);
					}
					s |= (uint)sum << (8 * row);
				}
				sWords[keyWords - 1 - index] = s;
			}
			const uint rho = 0x01010101;
			for (int index = 0; index < 20; index++)
			{
				uint a = H((uint)(2 * index) * rho, even, keyWords);
				uint b = H((uint)(2 * index + 1) * rho, odd, keyWords);
				b = (b << 8) | (b >> 24);
				subKeys[2 * index] = a + b;
				uint second = a + 2 * b;
				subKeys[2 * index + 1] = (second << 9) | (second >> 23);
			}
			for (int position = 0; position < 4; position++)
			{
				for (int x = 0; x < 256; x++)
				{
					sBoxes[256 * position + x] = MdsColumn(position, Permute(x, position, sWords, keyWords));
				}
			}
		}

		private static uint ReadWord(byte[] data, int offset)
		{
			return (uint)(data[offset] | (data[offset + 1] << 8) | (data[offset + 2] << 16) | (data[offset + 3] << 24));
		}

		private static void WriteWord(uint word, byte[] data, int offset)
		{
			data[offset] = (byte)word;
			data[offset + 1] = (byte)(word >> 8);
			data[offset + 2] = (byte)(word >> 16);
			data[offset + 3] = (byte)(word >> 24);
		}

		private static uint G(uint word, uint[] sBoxes)
		{
			return sBoxes[word & 0xFF] ^ sBoxes[256 + ((word >> 8) & 0xFF)] ^ sBoxes[512 + ((word >> 16) & 0xFF)] ^ sBoxes[768 + (word >> 24)];
		}

		internal static void EncryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			uint r0 = ReadWord(block, 0) ^ subKeys[0];
			uint r1 = ReadWord(block, 4) ^ subKeys[1];
			uint r2 = ReadWord(block, 8) ^ subKeys[2];
			uint r3 = ReadWord(block, 12) ^ subKeys[3];
			for (int round = 0; round < 16; round++)
			{
				uint t0 = G(r0, sBoxes);
				uint t1 = G((r1 << 8) | (r1 >> 24), sBoxes);
				uint f0 = t0 + t1 + subKeys[8 + 2 * round];
				uint f1 = t0 + 2 * t1 + subKeys[9 + 2 * round];
				r2 ^= f0;
				r2 = (r2 >> 1) | (r2 << 31);
				r3 = ((r3 << 1) | (r3 >> 31)) ^ f1;
				uint swap0 = r0, swap1 = r1;
				r0 = r2;
				r1 = r3;
				r2 = swap0;
				r3 = swap1;
			}
			WriteWord(r2 ^ subKeys[4], block, 0);
			WriteWord(r3 ^ subKeys[5], block, 4);
			WriteWord(r0 ^ subKeys[6], block, 8);
			WriteWord(r1 ^ subKeys[7], block, 12);
		}

		internal static void DecryptBlock(byte[] block, uint[] subKeys, uint[] sBoxes)
		{
			uint r2 = ReadWord(block, 0) ^ subKeys[4];
			uint r3 = ReadWord(block, 4) ^ subKeys[5];
			uint r0 = ReadWord(block, 8) ^ subKeys[6];
			uint r1 = ReadWord(block, 12) ^ subKeys[7];
			for (int round = 15; round >= 0; round--)
			{
				uint swap0 = r2, swap1 = r3;
				r2 = r0;
				r3 = r1;
				r0 = swap0;
				r1 = swap1;
				uint t0 = G(r0, sBoxes);
				uint t1 = G((r1 << 8) | (r1 >> 24), sBoxes);
				uint f0 = t0 + t1 + subKeys[8 + 2 * round];
				uint f1 = t0 + 2 * t1 + subKeys[9 + 2 * round];
				r2 = ((r2 << 1) | (r2 >> 31)) ^ f0;
				r3 ^= f1;
				r3 = (r3 >> 1) | (r3 << 31);
			}
			WriteWord(r0 ^ subKeys[0], block, 0);
			WriteWord(r1 ^ subKeys[1], block, 4);
			WriteWord(r2 ^ subKeys[2], block, 8);
			WriteWord(r3 ^ subKeys[3], block, 12);
		}
	}
}
