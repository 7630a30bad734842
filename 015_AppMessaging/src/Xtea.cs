
/*
 * Cipher working in place on an 8-byte block with four 32-bit key words and a caller-chosen round
 * count. All words are big-endian, unlike TripleDesCore's packing.
 */
namespace App.Messaging
{
    internal sealed class Xtea : Block64Cipher
    {
        /// <summary>
        /// The first byte is most significant: 01 02 03 04 reads as 0x01020304.
        /// </summary>
        private static uint ReadUInt32(byte[] buffer, int offset)
        {
            return
                (((uint)buffer[offset + 0]) << 24 & 0xFF000000u) |
                (((uint)buffer[offset + 1]) << 16 & 0xFF0000u) |
                (((uint)buffer[offset + 2]) << 8 & 0xFF00u) |
                (((uint)buffer[offset + 3]) & 0xFFu);
        }

        private static void WriteUInt32(uint value, byte[] buffer, int offset)
        {
            buffer[offset + 0] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        internal static void ReadKeyWords(byte[] keyBytes, uint[] keyWords)
        {
            // keyBytes needs at least 16 bytes; the words come from offsets 0, 4, 8 and 12.
            for (int index = 0; index < 4; index++)
            {
                keyWords[index] = ReadUInt32(keyBytes, index * 4);
            }
        }

        internal static void EncryptBlock(byte[] block, uint[] keyWords, int rounds)
        {
            uint delta = 0x9E3779B9;
            uint sum = 0;
            uint left = ReadUInt32(block, 0);
            uint right = ReadUInt32(block, 4);
            for (int round = 0; round < rounds; round++)
            {
                // sum rises before use, so round 1 uses delta and round 2 uses 2 * delta. left
                // mixes right with keyWords 0 and 1, then right mixes the new left with keyWords 2
                // and 3.
                sum += delta;
                left += ((right << 4) + keyWords[0]) ^ (right + sum) ^ ((right >> 5) + keyWords[1]);
                right += ((left << 4) + keyWords[2]) ^ (left + sum) ^ ((left >> 5) + keyWords[3]);
            }
            WriteUInt32(left, block, 0);
            WriteUInt32(right, block, 4);
        }

        internal static void DecryptBlock(byte[] block, uint[] keyWords, int rounds)
        {
            uint delta = 0x9E3779B9;
            // The start is EncryptBlock's final sum, delta * rounds wrapped to 32 bits; for 32
            // rounds, 0x13C6EF3720 truncates to 0xC6EF3720.
            uint sum = (rounds == 32) ? 0xC6EF3720 : (delta * (uint)rounds);
            uint left = ReadUInt32(block, 0);
            uint right = ReadUInt32(block, 4);
            for (int round = 0; round < rounds; round++)
            {
                // Steps run in reverse of EncryptBlock: right first, then left, and only then is
                // sum lowered.
                right -= ((left << 4) + keyWords[2]) ^ (left + sum) ^ ((left >> 5) + keyWords[3]);
                left -= ((right << 4) + keyWords[0]) ^ (right + sum) ^ ((right >> 5) + keyWords[1]);
                sum -= delta;
            }
            WriteUInt32(left, block, 0);
            WriteUInt32(right, block, 4);
        }
    }
}
