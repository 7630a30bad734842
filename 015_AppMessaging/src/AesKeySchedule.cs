namespace App.Messaging
{
	/// <summary>
	/// Rijndael (AES is its 128-bit block) with the block functions the AES transforms call:
	/// ExpandKey expands a 16, 24 or 32-byte key for a block of 16, 24 or 32 bytes into the
	/// encryption and the decryption round keys (one word per column, first byte highest) and
	/// returns the number of rounds; EncryptBlock encrypts a block in place with the encryption keys,
	/// DecryptBlock decrypts one with the decryption keys. BlockBytes is the AES block length in
	/// bytes.
	/// </summary>
	internal sealed class AesKeySchedule : AesAlgorithm
	{
		internal const int BlockBytes = 16;

		private static readonly byte[] SBox = new byte[256];
		private static readonly byte[] InverseSBox = new byte[256];

		static AesKeySchedule()
		{
			// The S-box maps each byte to its inverse in GF(2^8) (0 to 0) and then applies the
			// affine transform with the constant 0x63.
			for (int value = 0; value < 256; value++)
			{
				byte inverse = 0;
				if (value != 0)
				{
					for (int candidate = 1; candidate < 256; candidate++)
					{
						if (Multiply((byte)value, (byte)candidate) == 1)
						{
							inverse = (byte)candidate;
							break;
						}
					}
				}
				int result = inverse;
				for (int shift = 1; shift < 5; shift++)
				{
					result ^= ((inverse << shift) | (inverse >> (8 - shift))) & 0xFF;
				}
				SBox[value] = (byte)(result ^ 0x63);
				InverseSBox[SBox[value]] = (byte)value;
			}
		}

		private static byte Multiply(byte a, byte b)
		{
			int product = 0;
			int left = a;
			for (int bit = 0; bit < 8; bit++)
			{
				if ((b & (1 << bit)) != 0)
				{
					product ^= left;
				}
				left <<= 1;
				if ((left & 0x100) != 0)
				{
					left ^= 0x11B;
				}
			}
			return (byte)product;
		}

		private static uint SubWord(uint word)
		{
			return (uint)(SBox[word >> 24] << 24 | SBox[(word >> 16) & 0xFF] << 16 | SBox[(word >> 8) & 0xFF] << 8 | SBox[word & 0xFF]);
		}

		internal static int ExpandKey(byte[] key, int blockBytes, uint[] encryptKeys, uint[] decryptKeys)
		{
			int keyWords = key.Length / 4;
			int blockWords = blockBytes / 4;
			int rounds = System.Math.Max(keyWords, blockWords) + 6;
			int total = blockWords * (rounds + 1);
			for (int index = 0; index < keyWords; index++)
			{
				encryptKeys[index] = (uint)(key[4 * index] << 24 | key[4 * index + 1] << 16 | key[4 * index + 2] << 8 | key[4 * index + 3]);
			}
			byte roundConstant = 1;
			for (int index = keyWords; index < total; index++)
			{
				uint word = encryptKeys[index - 1];
				if (index % keyWords == 0)
				{
					word = SubWord((word << 8) | (word >> 24)) ^ ((uint)roundConstant << 24);
					roundConstant = Multiply(roundConstant, 2);
				}
				else if (keyWords > 6 && index % keyWords == 4)
				{
					word = SubWord(word);
				}
				encryptKeys[index] = encryptKeys[index - keyWords] ^ word;
			}
			System.Array.Copy(encryptKeys, decryptKeys, total);
			return rounds;
		}

		private static void AddRoundKey(byte[] block, uint[] keys, int round, int blockWords)
		{
			for (int column = 0; column < blockWords; column++)
			{
				uint word = keys[round * blockWords + column];
				block[4 * column] ^= (byte)(word >> 24);
				block[4 * column + 1] ^= (byte)(word >> 16);
				block[4 * column + 2] ^= (byte)(word >> 8);
				block[4 * column + 3] ^= (byte)word;
			}
		}

		/// <summary>
		/// The column offsets of rows 1 to 3: (1, 2, 3), and (1, 3, 4) for a 32-byte block.
		/// </summary>
		private static int RowShift(int row, int blockWords)
		{
			if (blockWords == 8 && row > 1)
			{
				return row + 1;
			}
			return row;
		}

		private static void ShiftRows(byte[] block, int blockWords, bool inverse)
		{
			byte[] copy = (byte[])block.Clone();
			for (int row = 1; row < 4; row++)
			{
				int shift = RowShift(row, blockWords);
				for (int column = 0; column < blockWords; column++)
				{
					int source = inverse ? (column - shift + blockWords) % blockWords : (column + shift) % blockWords;
					block[4 * column + row] = copy[4 * source + row];
				}
			}
		}

		private static void MixColumns(byte[] block, int blockWords, bool inverse)
		{
			for (int column = 0; column < blockWords; column++)
			{
				byte a0 = block[4 * column], a1 = block[4 * column + 1], a2 = block[4 * column + 2], a3 = block[4 * column + 3];
				if (inverse)
				{
					block[4 * column] = (byte)(Multiply(a0, 14) ^ Multiply(a1, 11) ^ Multiply(a2, 13) ^ Multiply(a3, 9));
					block[4 * column + 1] = (byte)(Multiply(a0, 9) ^ Multiply(a1, 14) ^ Multiply(a2, 11) ^ Multiply(a3, 13));
					block[4 * column + 2] = (byte)(Multiply(a0, 13) ^ Multiply(a1, 9) ^ Multiply(a2, 14) ^ Multiply(a3, 11));
					block[4 * column + 3] = (byte)(Multiply(a0, 11) ^ Multiply(a1, 13) ^ Multiply(a2, 9) ^ Multiply(a3, 14));
				}
				else
				{
					block[4 * column] = (byte)(Multiply(a0, 2) ^ Multiply(a1, 3) ^ a2 ^ a3);
					block[4 * column + 1] = (byte)(a0 ^ Multiply(a1, 2) ^ Multiply(a2, 3) ^ a3);
					block[4 * column + 2] = (byte)(a0 ^ a1 ^ Multiply(a2, 2) ^ Multiply(a3, 3));
					block[4 * column + 3] = (byte)(Multiply(a0, 3) ^ a1 ^ a2 ^ Multiply(a3, 2));
				}
			}
		}

		internal static void EncryptBlock(byte[] block, uint[] keys, int rounds, int blockBytes)
		{
			int blockWords = blockBytes / 4;
			AddRoundKey(block, keys, 0, blockWords);
			for (int round = 1; round <= rounds; round++)
			{
				for (int index = 0; index < blockBytes; index++)
				{
					block[index] = SBox[block[index]];
				}
				ShiftRows(block, blockWords, false);
				if (round < rounds)
				{
					MixColumns(block, blockWords, false);
				}
				AddRoundKey(block, keys, round, blockWords);
			}
		}

		internal static void DecryptBlock(byte[] block, uint[] keys, int rounds, int blockBytes)
		{
			int blockWords = blockBytes / 4;
			AddRoundKey(block, keys, rounds, blockWords);
			for (int round = rounds - 1; round >= 0; round--)
			{
				ShiftRows(block, blockWords, true);
				for (int index = 0; index < blockBytes; index++)
				{
					block[index] = InverseSBox[block[index]];
				}
				AddRoundKey(block, keys, round, blockWords);
				if (round > 0)
				{
					MixColumns(block, blockWords, true);
				}
			}
		}
	}
}
