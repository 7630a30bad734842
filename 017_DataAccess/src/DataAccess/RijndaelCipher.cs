/*
 * Implements AES (Rijndael) block encryption and decryption with lookup tables. The static
 * constructor builds every table once from exponent and logarithm tables of GF(2^8), and the
 * tables are only read after that. ExpandKey turns a 16-, 24- or 32-byte key into an encryption
 * word schedule and a matching decryption schedule, and it returns the round count. EncryptBlock
 * and DecryptBlock transform one 16-byte block in place. They must receive the schedule and round
 * count that ExpandKey produced.
 */
namespace DataAccess
{
    internal sealed class RijndaelCipher : AesAlgorithm
    {
        /// <summary>
        /// Forward substitution box with byte values held in uints, so an entry can be shifted into
        /// any byte of a word.
        /// </summary>
        private static uint[] SBox;
        /// <summary>
        /// Encrypt0[i] packs 2s, s, s, 3s from the top byte down, where s = SBox[i]. Encrypt1 to
        /// Encrypt3 are that word rotated right by 8, 16 and 24 bits, so one lookup per byte does
        /// SubBytes and MixColumns together.
        /// </summary>
        private static uint[] Encrypt0;
        private static uint[] Encrypt1;
        private static uint[] Encrypt2;
        private static uint[] Encrypt3;
        /// <summary>
        /// InverseSBox[SBox[x]] equals x for every byte x.
        /// </summary>
        private static uint[] InverseSBox;
        /// <summary>
        /// Decrypt0[i] packs 14, 9, 13, 11 times InverseSBox[i] from the top byte down, and
        /// Decrypt1 to Decrypt3 are its rotations, as with the encryption tables.
        /// </summary>
        private static uint[] Decrypt0;
        private static uint[] Decrypt1;
        private static uint[] Decrypt2;
        private static uint[] Decrypt3;
        /// <summary>
        /// Ten round constants 1, 2, 4, ... 128, 27, 54, each stored in the top byte.
        /// </summary>
        private static uint[] RoundConstants;
        /// <summary>
        /// These are the Decrypt tables indexed through SBox, so the inverse substitution cancels
        /// and each entry is InvMixColumns of a plain byte. They are used only to convert round
        /// keys.
        /// </summary>
        private static uint[] InverseMix0;
        private static uint[] InverseMix1;
        private static uint[] InverseMix2;
        private static uint[] InverseMix3;

        static RijndaelCipher()
        {
            QueryNormalizer2.RegisterResourceResolver();
            SBox = new uint[256];
            Encrypt0 = new uint[256];
            Encrypt1 = new uint[256];
            Encrypt2 = new uint[256];
            Encrypt3 = new uint[256];
            InverseSBox = new uint[256];
            Decrypt0 = new uint[256];
            Decrypt1 = new uint[256];
            Decrypt2 = new uint[256];
            Decrypt3 = new uint[256];
            RoundConstants = new uint[10];
            InverseMix0 = new uint[256];
            InverseMix1 = new uint[256];
            InverseMix2 = new uint[256];
            InverseMix3 = new uint[256];

            // Builds exponent and logarithm tables with generator 3, since value ^ 2*value
            // multiplies by 3. powers[255] returns to 1, so logs[1] ends as 255, which still gives
            // correct products modulo 255.
            uint[] powers = new uint[256];
            uint[] logs = new uint[256];
            uint value = 1;
            for (uint i = 0; i < 256; i++)
            {
                powers[i] = value;
                logs[value] = i;
                value ^= MultiplyByTwo(value);
            }

            value = 1;
            for (uint i = 0; i < 10; i++)
            {
                // The sequence doubles in GF(2^8): 128 doubled becomes 27, not 256.
                RoundConstants[i] = value << 24;
                value = MultiplyByTwo(value);
            }

            // Zero has no inverse, so it is set directly; the affine transform of 0 is just the
            // constant 99.
            SBox[0] = 99;
            InverseSBox[99] = 0;
            for (uint i = 1; i < 256; i++)
            {
                // Takes the multiplicative inverse as g^(255 - log i). The affine transform then
                // XORs it with its four one-bit left rotations and with 99.
                uint result = powers[255 - logs[i]];
                uint rotated = result;
                for (int step = 0; step < 4; step++)
                {
                    rotated = ((rotated << 1) | (rotated >> 7)) & 255;
                    result ^= rotated;
                }
                result ^= 99;
                SBox[i] = result;
                InverseSBox[result] = i;
            }

            for (uint i = 0; i < 256; i++)
            {
                uint s = SBox[i];
                uint doubled = MultiplyByTwo(s);
                // Doubled holds 2s and s ^ doubled is 3s. For example, s = 1 gives 0x02010103.
                Encrypt0[i] = s ^ doubled ^ (s << 8) ^ (s << 16) ^ (doubled << 24);
                Encrypt1[i] = RotateRight8(Encrypt0[i]);
                Encrypt2[i] = RotateRight8(Encrypt1[i]);
                Encrypt3[i] = RotateRight8(Encrypt2[i]);

                uint inverse = InverseSBox[i];
                // Multiplies the inverse S-box value by the first InvMixColumns column 14, 9, 13,
                // 11, placed from the top byte down.
                Decrypt0[i] = GfMultiply(11, inverse, powers, logs)
                    ^ (GfMultiply(13, inverse, powers, logs) << 8)
                    ^ (GfMultiply(9, inverse, powers, logs) << 16)
                    ^ (GfMultiply(14, inverse, powers, logs) << 24);
                Decrypt1[i] = RotateRight8(Decrypt0[i]);
                Decrypt2[i] = RotateRight8(Decrypt1[i]);
                Decrypt3[i] = RotateRight8(Decrypt2[i]);
            }

            for (uint i = 0; i < 256; i++)
            {
                InverseMix0[i] = Decrypt0[SBox[i]];
                InverseMix1[i] = Decrypt1[SBox[i]];
                InverseMix2[i] = Decrypt2[SBox[i]];
                InverseMix3[i] = Decrypt3[SBox[i]];
            }
        }

        public RijndaelCipher()
        {
        }

        /// <summary>
        /// Moves the low byte to the top, so 0x11223344 becomes 0x44112233.
        /// </summary>
        private static uint RotateRight8(uint value)
        {
            return (value << 24) | (value >> 8);
        }

        /// <summary>
        /// Multiplies a byte by 2 in GF(2^8): shift left, keep 8 bits, and XOR 27 if the top bit
        /// was set. So 0x80 gives 0x1B and 0x57 gives 0xAE.
        /// </summary>
        private static uint MultiplyByTwo(uint value)
        {
            return ((value << 1) & 255) ^ ((value & 128) != 0 ? 27u : 0u);
        }

        /// <summary>
        /// Zero has no logarithm, so it is handled before the table lookup. Logarithms add modulo
        /// 255 because the nonzero elements form a group of 255.
        /// </summary>
        private static uint GfMultiply(uint left, uint right, uint[] powers, uint[] logs)
        {
            if (left == 0 || right == 0)
            {
                return 0;
            }
            return powers[(logs[left] + logs[right]) % 255];
        }

        /// <summary>
        /// Reads four bytes as a big-endian word, and offset + 3 must lie inside data.
        /// </summary>
        private static uint ReadBigEndian(byte[] data, int offset)
        {
            return (uint)((data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8)) | data[offset + 3];
        }

        /// <summary>
        /// Performs RotWord and SubWord in one step: the byte from bits 16-23 moves to the top and
        /// the old top byte moves to the bottom, each passed through SBox.
        /// </summary>
        private static uint SubstituteRotated(uint word)
        {
            return (SBox[(word >> 16) & 255] << 24)
                ^ (SBox[(word >> 8) & 255] << 16)
                ^ (SBox[word & 255] << 8)
                ^ SBox[(word >> 24) & 255];
        }

        /// <summary>
        /// Applies SubWord without rotation; it is used only for the middle word of the 256-bit
        /// schedule.
        /// </summary>
        private static uint Substitute(uint word)
        {
            return (SBox[(word >> 24) & 255] << 24)
                ^ (SBox[(word >> 16) & 255] << 16)
                ^ (SBox[(word >> 8) & 255] << 8)
                ^ SBox[word & 255];
        }

        /// <summary>
        /// Applies InvMixColumns to a round-key word with one table lookup per byte.
        /// </summary>
        private static uint InverseMixColumn(uint word)
        {
            return InverseMix0[(word >> 24) & 255]
                ^ InverseMix1[(word >> 16) & 255]
                ^ InverseMix2[(word >> 8) & 255]
                ^ InverseMix3[word & 255];
        }

        /// <summary>
        /// Returns 10, 12 or 14 rounds, and only lengths of 16, 24 and 32 bytes run an expansion
        /// loop. encryptionKey needs at least 44, 54 or 64 words because the 192- and 256-bit loops
        /// write past the last round key. decryptionKey needs 4 * (rounds + 1) words.
        /// </summary>
        internal static int ExpandKey(byte[] key, uint[] encryptionKey, uint[] decryptionKey)
        {
            int keyBits = key.Length * 8;
            int rounds;
            switch (keyBits)
            {
                case 192:
                    rounds = 12;
                    break;
                case 256:
                    rounds = 14;
                    break;
                default:
                    rounds = 10;
                    break;
            }

            // Copies keyBits / 32 words, so a 128-bit key gives 4.
            for (int i = 0; i < keyBits >> 5; i++)
            {
                encryptionKey[i] = ReadBigEndian(key, i * 4);
            }

            int index = 0;
            switch (keyBits)
            {
                case 128:
                    // Ten passes of four words fill words 4 to 43 and leave index at 40, where the
                    // last round key starts.
                    for (int round = 0; round < 10; round++)
                    {
                        encryptionKey[index + 4] = encryptionKey[index] ^ RoundConstants[round] ^ SubstituteRotated(encryptionKey[index + 3]);
                        encryptionKey[index + 5] = encryptionKey[index + 1] ^ encryptionKey[index + 4];
                        encryptionKey[index + 6] = encryptionKey[index + 2] ^ encryptionKey[index + 5];
                        encryptionKey[index + 7] = encryptionKey[index + 3] ^ encryptionKey[index + 6];
                        index += 4;
                    }
                    break;
                case 192:
                    // Eight passes of six words fill words 6 to 53 and leave index at 48, so the
                    // last round key is words 48 to 51.
                    for (int round = 0; round < 8; round++)
                    {
                        encryptionKey[index + 6] = encryptionKey[index] ^ RoundConstants[round] ^ SubstituteRotated(encryptionKey[index + 5]);
                        encryptionKey[index + 7] = encryptionKey[index + 1] ^ encryptionKey[index + 6];
                        encryptionKey[index + 8] = encryptionKey[index + 2] ^ encryptionKey[index + 7];
                        encryptionKey[index + 9] = encryptionKey[index + 3] ^ encryptionKey[index + 8];
                        encryptionKey[index + 10] = encryptionKey[index + 4] ^ encryptionKey[index + 9];
                        encryptionKey[index + 11] = encryptionKey[index + 5] ^ encryptionKey[index + 10];
                        index += 6;
                    }
                    break;
                case 256:
                    // Seven passes of eight words fill words 8 to 63 and leave index at 56, so the
                    // last round key is words 56 to 59.
                    for (int round = 0; round < 7; round++)
                    {
                        encryptionKey[index + 8] = encryptionKey[index] ^ RoundConstants[round] ^ SubstituteRotated(encryptionKey[index + 7]);
                        encryptionKey[index + 9] = encryptionKey[index + 1] ^ encryptionKey[index + 8];
                        encryptionKey[index + 10] = encryptionKey[index + 2] ^ encryptionKey[index + 9];
                        encryptionKey[index + 11] = encryptionKey[index + 3] ^ encryptionKey[index + 10];
                        encryptionKey[index + 12] = encryptionKey[index + 4] ^ Substitute(encryptionKey[index + 11]);
                        encryptionKey[index + 13] = encryptionKey[index + 5] ^ encryptionKey[index + 12];
                        encryptionKey[index + 14] = encryptionKey[index + 6] ^ encryptionKey[index + 13];
                        encryptionKey[index + 15] = encryptionKey[index + 7] ^ encryptionKey[index + 14];
                        index += 8;
                    }
                    break;
            }

            // The decryption schedule lists round keys in reverse, starting with the last one
            // unchanged.
            int output = 0;
            for (int i = 0; i < 4; i++)
            {
                decryptionKey[output++] = encryptionKey[index++];
            }

            for (int round = 1; round < rounds; round++)
            {
                // After reading a round key, index sits 4 past its start, so stepping back 8
                // reaches the previous key. The middle keys pass through InverseMixColumn so that
                // DecryptBlock can use the same structure as encryption.
                index -= 8;
                for (int i = 0; i < 4; i++)
                {
                    decryptionKey[output++] = InverseMixColumn(encryptionKey[index]);
                    index++;
                }
            }

            // Index is now 0, and the first round key ends the schedule unchanged.
            index -= 8;
            for (int i = 0; i < 4; i++)
            {
                decryptionKey[output++] = encryptionKey[index++];
            }

            return rounds;
        }

        /// <summary>
        /// Encrypts the first 16 bytes of block in place, reading 4 * (rounds + 1) key words in
        /// order.
        /// </summary>
        internal static void EncryptBlock(byte[] block, uint[] key, int rounds)
        {
            uint[] state = new uint[4];
            uint[] next = new uint[4];
            int keyIndex = 0;
            int offset = 0;

            for (int i = 0; i < 4; i++)
            {
                // Loads the columns big-endian and XORs in the first round key.
                state[i] = key[keyIndex++] ^ ((uint)((block[offset++] << 24) | (block[offset++] << 16) | (block[offset++] << 8)) | block[offset++]);
            }

            for (int round = 1; round < rounds; round++)
            {
                // Each output column takes its top byte from its own column and its next bytes
                // from the columns 1, 2 and 3 to the right, which is ShiftRows.
                next[0] = key[keyIndex++] ^ Encrypt0[(state[0] >> 24) & 255] ^ Encrypt1[(state[1] >> 16) & 255] ^ Encrypt2[(state[2] >> 8) & 255] ^ Encrypt3[state[3] & 255];
                next[1] = key[keyIndex++] ^ Encrypt0[(state[1] >> 24) & 255] ^ Encrypt1[(state[2] >> 16) & 255] ^ Encrypt2[(state[3] >> 8) & 255] ^ Encrypt3[state[0] & 255];
                next[2] = key[keyIndex++] ^ Encrypt0[(state[2] >> 24) & 255] ^ Encrypt1[(state[3] >> 16) & 255] ^ Encrypt2[(state[0] >> 8) & 255] ^ Encrypt3[state[1] & 255];
                next[3] = key[keyIndex++] ^ Encrypt0[(state[3] >> 24) & 255] ^ Encrypt1[(state[0] >> 16) & 255] ^ Encrypt2[(state[1] >> 8) & 255] ^ Encrypt3[state[2] & 255];
                // Swapping reuses the two arrays, so state always holds the newest round.
                uint[] swap = next;
                next = state;
                state = swap;
            }

            // The final round has no MixColumns, so it uses plain SBox bytes in the same shifted
            // positions.
            next[0] = key[keyIndex++] ^ (SBox[(state[0] >> 24) & 255] << 24) ^ (SBox[(state[1] >> 16) & 255] << 16) ^ (SBox[(state[2] >> 8) & 255] << 8) ^ SBox[state[3] & 255];
            next[1] = key[keyIndex++] ^ (SBox[(state[1] >> 24) & 255] << 24) ^ (SBox[(state[2] >> 16) & 255] << 16) ^ (SBox[(state[3] >> 8) & 255] << 8) ^ SBox[state[0] & 255];
            next[2] = key[keyIndex++] ^ (SBox[(state[2] >> 24) & 255] << 24) ^ (SBox[(state[3] >> 16) & 255] << 16) ^ (SBox[(state[0] >> 8) & 255] << 8) ^ SBox[state[1] & 255];
            next[3] = key[keyIndex++] ^ (SBox[(state[3] >> 24) & 255] << 24) ^ (SBox[(state[0] >> 16) & 255] << 16) ^ (SBox[(state[1] >> 8) & 255] << 8) ^ SBox[state[2] & 255];

            // Writes the columns back big-endian over the input bytes.
            offset = 0;
            for (int i = 0; i < 4; i++)
            {
                block[offset++] = (byte)(next[i] >> 24);
                block[offset++] = (byte)(next[i] >> 16);
                block[offset++] = (byte)(next[i] >> 8);
                block[offset++] = (byte)next[i];
            }
        }

        /// <summary>
        /// Needs the decryption schedule from ExpandKey, whose converted middle keys let the
        /// inverse rounds run in the same order as encryption.
        /// </summary>
        internal static void DecryptBlock(byte[] block, uint[] key, int rounds)
        {
            uint[] state = new uint[4];
            uint[] next = new uint[4];
            int keyIndex = 0;
            int offset = 0;

            for (int i = 0; i < 4; i++)
            {
                state[i] = key[keyIndex++] ^ ((uint)((block[offset++] << 24) | (block[offset++] << 16) | (block[offset++] << 8)) | block[offset++]);
            }

            for (int round = 1; round < rounds; round++)
            {
                // Inverse ShiftRows takes bytes from the columns to the left, so column 0 reads
                // state[3], state[2] and state[1] for its lower three bytes.
                next[0] = key[keyIndex++] ^ Decrypt0[(state[0] >> 24) & 255] ^ Decrypt1[(state[3] >> 16) & 255] ^ Decrypt2[(state[2] >> 8) & 255] ^ Decrypt3[state[1] & 255];
                next[1] = key[keyIndex++] ^ Decrypt0[(state[1] >> 24) & 255] ^ Decrypt1[(state[0] >> 16) & 255] ^ Decrypt2[(state[3] >> 8) & 255] ^ Decrypt3[state[2] & 255];
                next[2] = key[keyIndex++] ^ Decrypt0[(state[2] >> 24) & 255] ^ Decrypt1[(state[1] >> 16) & 255] ^ Decrypt2[(state[0] >> 8) & 255] ^ Decrypt3[state[3] & 255];
                next[3] = key[keyIndex++] ^ Decrypt0[(state[3] >> 24) & 255] ^ Decrypt1[(state[2] >> 16) & 255] ^ Decrypt2[(state[1] >> 8) & 255] ^ Decrypt3[state[0] & 255];
                uint[] swap = next;
                next = state;
                state = swap;
            }

            // The last inverse round skips InvMixColumns and uses InverseSBox directly.
            next[0] = key[keyIndex++] ^ (InverseSBox[(state[0] >> 24) & 255] << 24) ^ (InverseSBox[(state[3] >> 16) & 255] << 16) ^ (InverseSBox[(state[2] >> 8) & 255] << 8) ^ InverseSBox[state[1] & 255];
            next[1] = key[keyIndex++] ^ (InverseSBox[(state[1] >> 24) & 255] << 24) ^ (InverseSBox[(state[0] >> 16) & 255] << 16) ^ (InverseSBox[(state[3] >> 8) & 255] << 8) ^ InverseSBox[state[2] & 255];
            next[2] = key[keyIndex++] ^ (InverseSBox[(state[2] >> 24) & 255] << 24) ^ (InverseSBox[(state[1] >> 16) & 255] << 16) ^ (InverseSBox[(state[0] >> 8) & 255] << 8) ^ InverseSBox[state[3] & 255];
            next[3] = key[keyIndex++] ^ (InverseSBox[(state[3] >> 24) & 255] << 24) ^ (InverseSBox[(state[2] >> 16) & 255] << 16) ^ (InverseSBox[(state[1] >> 8) & 255] << 8) ^ InverseSBox[state[0] & 255];

            offset = 0;
            for (int i = 0; i < 4; i++)
            {
                block[offset++] = (byte)(next[i] >> 24);
                block[offset++] = (byte)(next[i] >> 16);
                block[offset++] = (byte)(next[i] >> 8);
                block[offset++] = (byte)next[i];
            }
        }
    }
}
