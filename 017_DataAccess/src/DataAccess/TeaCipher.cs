/*
 * Implements TEA on 8-byte blocks with a 128-bit key held as four big-endian 32-bit words.
 * ReadKeyWords must fill the word array before EncryptBlock or DecryptBlock use it, and both of
 * them change the block in place.
 */
namespace DataAccess
{
    internal sealed class TeaCipher : CbcCipher
    {
        /// <summary>
        /// Delta is the standard TEA round constant, added to sum once per round.
        /// </summary>
        private const uint Delta = 0x9E3779B9;

        private static uint ReadUInt32(byte[] buffer, int offset)
        {
            // Reads big-endian, so bytes 01 02 03 04 become 0x01020304.
            return (uint)buffer[offset] << 24 | (uint)buffer[offset + 1] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 3];
        }

        private static void WriteUInt32(uint value, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        internal static void ReadKeyWords(byte[] key, uint[] words)
        {
            // Needs at least 16 key bytes and a words array with at least four slots.
            for (int i = 0; i < 4; i++)
            {
                words[i] = ReadUInt32(key, i * 4);
            }
        }

        internal static void EncryptBlock(byte[] block, uint[] key, int rounds)
        {
            uint sum = 0u;
            uint v0 = ReadUInt32(block, 0);
            uint v1 = ReadUInt32(block, 4);
            for (int i = 0; i < rounds; i++)
            {
                sum += Delta;
                v0 += ((v1 << 4) + key[0]) ^ (v1 + sum) ^ ((v1 >> 5) + key[1]);
                v1 += ((v0 << 4) + key[2]) ^ (v0 + sum) ^ ((v0 >> 5) + key[3]);
            }
            WriteUInt32(v0, block, 0);
            WriteUInt32(v1, block, 4);
        }

        internal static void DecryptBlock(byte[] block, uint[] key, int rounds)
        {
            // sum starts at the value it held after the last encryption round, wrapping modulo
            // 2^32; for 32 rounds that is 0xC6EF3720. The loop then undoes the rounds in reverse,
            // v1 before v0, so rounds must match the value used to encrypt.
            uint sum = unchecked(Delta * (uint)rounds);
            uint v0 = ReadUInt32(block, 0);
            uint v1 = ReadUInt32(block, 4);
            for (int i = 0; i < rounds; i++)
            {
                v1 -= ((v0 << 4) + key[2]) ^ (v0 + sum) ^ ((v0 >> 5) + key[3]);
                v0 -= ((v1 << 4) + key[0]) ^ (v1 + sum) ^ ((v1 >> 5) + key[1]);
                sum -= Delta;
            }
            WriteUInt32(v0, block, 0);
            WriteUInt32(v1, block, 4);
        }
    }
}
