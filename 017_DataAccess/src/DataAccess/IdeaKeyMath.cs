/*
 * Holds the IDEA arithmetic shared by IdeaEncryptor and IdeaDecryptor: expanding a key into 52
 * 16-bit subkeys, inverting that schedule, and the eight-round block transform. Keys and blocks
 * are read as big-endian 16-bit words. One ProcessBlock serves both directions because only the
 * subkey array differs.
 */
namespace DataAccess
{
	internal sealed class IdeaKeyMath : IdeaAlgorithm
	{
		public IdeaKeyMath()
		{
		}

		static IdeaKeyMath()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		private static ushort ReadUInt16(byte[] buffer, int offset)
		{
			int high = (ushort)(buffer[offset] << 8) & 65280;
			int low = buffer[offset + 1] & 255;
			return (ushort)(high | low);
		}

		private static void WriteUInt16(ushort value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 8);
			buffer[offset + 1] = (byte)(value & byte.MaxValue);
		}

		internal static void ExpandEncryptionKey(byte[] key, ushort[] subKeys)
		{
			// Words come straight from the key while index < key.Length/2, so a 16-byte key fills
			// subkeys 0-7. Each later word joins the low 7 bits of one earlier word with the top 9
			// of another. Over a group of eight, this rotates the previous 128 bits left by 25.
			for (int index = 0; index < subKeys.Length; index++)
			{
				if (index < key.Length / 2)
				{
					subKeys[index] = ReadUInt16(key, index * 2);
				}
				else
				{
					uint high = subKeys[(index + 1) % 8 != 0 ? index - 7 : index - 15] & 65535u;
					uint low = subKeys[(index + 2) % 8 < 2 ? index - 14 : index - 6] & 65535u;
					subKeys[index] = (ushort)((high << 9 | low >> 7) & 65535u);
				}
			}
		}

		internal static void ExpandDecryptionKey(byte[] key, ushort[] subKeys)
		{
			// Reads the encryption schedule from the start while filling this one from the end.
			// Multiplication keys become inverses mod 65537, addition keys become negatives mod
			// 65536, and each round's two mixing keys are copied unchanged.
			ushort[] encryptionKeys = new ushort[52];
			ExpandEncryptionKey(key, encryptionKeys);
			int index = 0;
			subKeys[48] = MultiplicativeInverse(encryptionKeys[index++]);
			subKeys[49] = (ushort)(-encryptionKeys[index++] & 65535);
			subKeys[50] = (ushort)(-encryptionKeys[index++] & 65535);
			subKeys[51] = MultiplicativeInverse(encryptionKeys[index++]);
			for (int round = 42; round >= 0; round -= 6)
			{
				subKeys[round + 4] = encryptionKeys[index++];
				subKeys[round + 5] = encryptionKeys[index++];
				subKeys[round] = MultiplicativeInverse(encryptionKeys[index++]);
				// Middle rounds swap the two addition keys to match the word swap inside each
				// encryption round. Slot 0, fed from the encryption output keys, keeps them in
				// order, as slots 48-51 do.
				if (round > 0)
				{
					subKeys[round + 2] = (ushort)(-encryptionKeys[index++] & 65535);
					subKeys[round + 1] = (ushort)(-encryptionKeys[index++] & 65535);
				}
				else
				{
					subKeys[1] = (ushort)(-encryptionKeys[index++] & 65535);
					subKeys[2] = (ushort)(-encryptionKeys[index++] & 65535);
				}
				subKeys[round + 3] = MultiplicativeInverse(encryptionKeys[index++]);
			}
		}

		internal static void ProcessBlock(byte[] block, ushort[] subKeys)
		{
			ushort x1 = ReadUInt16(block, 0);
			ushort x2 = ReadUInt16(block, 2);
			ushort x3 = ReadUInt16(block, 4);
			ushort x4 = ReadUInt16(block, 6);
			int keyIndex = 0;
			for (int rounds = 8; rounds > 0; rounds--)
			{
				x1 = Multiply(x1, subKeys[keyIndex++]);
				x2 = (ushort)(x2 + subKeys[keyIndex++] & 65535);
				x3 = (ushort)(x3 + subKeys[keyIndex++] & 65535);
				x4 = Multiply(x4, subKeys[keyIndex++]);
				ushort t2 = (ushort)(x1 ^ x3);
				t2 = Multiply(t2, subKeys[keyIndex++]);
				ushort t1 = (ushort)(t2 + (x2 ^ x4) & 65535);
				t1 = Multiply(t1, subKeys[keyIndex++]);
				t2 = (ushort)(t1 + t2 & 65535);
				x1 ^= t1;
				x4 ^= t2;
				t2 ^= x2;
				x2 = (ushort)(x3 ^ t1);
				x3 = t2;
			}
			x1 = Multiply(x1, subKeys[keyIndex++]);
			WriteUInt16(x1, block, 0);
			// Writing x3 before x2 undoes the swap left by the last round.
			WriteUInt16((ushort)(x3 + subKeys[keyIndex++] & 65535), block, 2);
			WriteUInt16((ushort)(x2 + subKeys[keyIndex++] & 65535), block, 4);
			x4 = Multiply(x4, subKeys[keyIndex]);
			WriteUInt16(x4, block, 6);
		}

		/// <summary>
		/// Multiplies mod 65537 with 0 standing for 65536; since 65536 ≡ -1, low minus high reduces
		/// the product. Example: Multiply(0, 2) is 65536·2 = 0x20000, low 0, high 2, so 0 - 2 + 1 =
		/// 65535, which is -2 mod 65537.
		/// </summary>
		private static ushort Multiply(ushort left, ushort right)
		{
			ushort x = (ushort)((left & 65535) - 1 & 65535);
			ushort y = (ushort)((right & 65535) - 1 & 65535);
			uint product = (uint)x * y + x + y + 1u;
			ushort low = (ushort)(product & 65535u);
			ushort high = (ushort)(product >> 16 & 65535u);
			int carry = low > high ? 0 : 1;
			return (ushort)(low - high + carry & 65535);
		}

		/// <summary>
		/// Extended Euclid on 65537. 0 (meaning 65536) and 1 are their own inverses and are
		/// returned at once. For 2, current ends at -32768, plus 65537 gives 32769, and 2·32769 ≡
		/// 1.
		/// </summary>
		private static ushort MultiplicativeInverse(ushort value)
		{
			int dividend = 65537;
			int divisor = value & 65535;
			int previous = 0;
			int current = 1;
			if (divisor <= 1)
			{
				return value;
			}
			while (true)
			{
				int remainder = dividend % divisor;
				int quotient = dividend / divisor;
				if (remainder == 0)
				{
					break;
				}
				dividend = divisor;
				divisor = remainder;
				int temp = current;
				current = previous - quotient * current;
				previous = temp;
			}
			if (current < 0)
			{
				current += 65537;
			}
			return (ushort)(current & 65535);
		}
	}
}
