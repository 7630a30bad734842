/*
 * Implements a 64-bit block cipher over two big-endian 32-bit halves with a four-word key, plus a
 * registry helper. ExpandKey reads 16 key bytes into the four words. EncipherBlock and
 * DecipherBlock transform an 8-byte block in place for a given round count. Decipher undoes
 * encipher by running the rounds in reverse, counting the sum down from delta times rounds.
 */
namespace DataAccess
{
	internal sealed class XteaCore : SymmetricCipher
	{
		private static uint ReadUInt32(byte[] buffer, int offset)
		{
			// Reads four bytes big-endian, with the most significant byte first.
			return (uint)buffer[offset] << 24 & 4278190080u | (uint)buffer[offset + 1] << 16 & 16711680u | (uint)buffer[offset + 2] << 8 & 65280u | ((uint)buffer[offset + 3] & 255u);
		}

		private static void WriteUInt32(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		/// <summary>
		/// The key needs at least 16 bytes and subKeys at least 4 slots.
		/// </summary>
		internal static void ExpandKey(byte[] key, uint[] subKeys)
		{
			for (int index = 0; index < 4; index++)
			{
				subKeys[index] = ReadUInt32(key, index * 4);
			}
		}

		internal static void EncipherBlock(byte[] block, uint[] subKeys, int rounds)
		{
			uint delta = 2654435769u;
			uint sum = 0u;
			uint left = ReadUInt32(block, 0);
			uint right = ReadUInt32(block, 4);
			for (int i = 0; i < rounds; i++)
			{
				sum += delta;
				left += (right << 4) + subKeys[0] ^ right + sum ^ (right >> 5) + subKeys[1];
				right += (left << 4) + subKeys[2] ^ left + sum ^ (left >> 5) + subKeys[3];
			}
			WriteUInt32(left, block, 0);
			WriteUInt32(right, block, 4);
		}

		internal static void DecipherBlock(byte[] block, uint[] subKeys, int rounds)
		{
			uint delta = 2654435769u;
			// This relies on uint arithmetic wrapping modulo 2^32, so the sum equals the value
			// EncipherBlock reaches after the same number of rounds.
			uint sum = delta * (uint)rounds;
			uint left = ReadUInt32(block, 0);
			uint right = ReadUInt32(block, 4);
			for (int i = 0; i < rounds; i++)
			{
				// This undoes the encipher steps in reverse order: right first, then left, then
				// the sum.
				right -= (left << 4) + subKeys[2] ^ left + sum ^ (left >> 5) + subKeys[3];
				left -= (right << 4) + subKeys[0] ^ right + sum ^ (right >> 5) + subKeys[1];
				sum -= delta;
			}
			WriteUInt32(left, block, 0);
			WriteUInt32(right, block, 4);
		}

		internal static Microsoft.Win32.RegistryKey OpenSubKey<T0, T1>(T1 key, T0 name, int key1, int key2) where T0 : class where T1 : class
		{
			// Both arguments are cast directly, so passing anything other than a RegistryKey and a
			// string throws InvalidCastException.
			return ((Microsoft.Win32.RegistryKey)(object)key).OpenSubKey((string)(object)name);
		}
	}
}
