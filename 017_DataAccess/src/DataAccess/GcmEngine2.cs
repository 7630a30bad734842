/*
 * Implements AES-GCM style authenticated encryption on a HashState: a nonce is absorbed, then
 * associated data, then plaintext or ciphertext, and finally a tag is written. InitializeState
 * clears the state and builds a 16-entry table from the hash key, which is the encryption of a
 * zero block. MultiplyH uses that table and ReductionTable to multiply the running hash by the
 * key. The position field checks the call order: AbsorbData any number of times, then
 * AbsorbAssociatedData once, then Transform any number of times, then WriteTag. Buffer1 holds the
 * running hash, Buffer2 the counter and Buffer3 the first counter, kept for the tag; Buffer4 is
 * scratch for nonce bytes, length blocks and keystream.
 */
using System;

namespace DataAccess {
    internal sealed class GcmEngine2
        : AesCipher3 {
        /// <summary>
        /// Sixteen constants indexed by the four bits shifted off the low end of the accumulator in
        /// MultiplyH; each is shifted left by 48 so it folds into the top 16 bits of the high word.
        /// </summary>
        private static ulong[] ReductionTable;
        /// <summary>
        /// Expects state.workWords and state.rounds to already hold the key schedule, because
        /// ComputeHashTable encrypts with them at once. Afterwards position is 0, so the state is
        /// ready for AbsorbData.
        /// </summary>
        internal static void InitializeState(HashState state)
        {
            state.Buffer1 = new byte[16];
            state.Buffer2 = new byte[16];
            state.Buffer3 = new byte[16];
            state.Buffer4 = new byte[16];
            // words holds the low 64 bits and lengths the high 64 bits of each table entry. Entry
            // 0 must stay zero, which these fresh arrays give.
            state.words = new ulong[16];
            state.lengths = new ulong[16];
            // isFinal stays true while the nonce is at most 12 bytes long; that length selects the
            // short counter setup in AbsorbAssociatedData.
            state.isFinal = true;
            state.Checksum = 0u;
            state.processedBits = 0ul;
            state.position = 0;
            state.workBytes = null;
            state.totalBits = 0ul;
            // IncrementCounter decrements this on every counter step and throws once it reads 0.
            state.lastIndex = -1;
            ComputeHashTable(state);
        }

        /// <summary>
        /// Entry 8 is the hash key H. Entries 4, 2 and 1 are H shifted right by one, two and three
        /// bits, with the dropped bit folded back into the top. Every other entry n is then the XOR
        /// of the entries for n's set bits, so entry n is nibble n times H.
        /// </summary>
        private static void ComputeHashTable(HashState state)
        {
            byte[] hashKey;
            hashKey = new byte[16];
            // Encrypts the all-zero block in place, giving the hash key.
            AesCore.EncryptBlock(hashKey, state.workWords, state.rounds);
            ulong upper;
            upper = ReadUInt32BigEndian(hashKey, 0);
            ulong lower;
            lower = ReadUInt32BigEndian(hashKey, 4);
            ulong high;
            high = upper << 32 | lower;
            upper = ReadUInt32BigEndian(hashKey, 8);
            lower = ReadUInt32BigEndian(hashKey, 12);
            ulong low;
            low = upper << 32 | lower;
            state.words[8] = low;
            state.lengths[8] = high;
            // Runs with index 4, 2 and 1. Each pass shifts the 128-bit value right by one bit,
            // moving the top bit of low in from high, and XORs in a constant when a 1 bit falls
            // off the end.
            for (int index = 4; index > 0; index >>= 1) {
                ulong carry;
                carry = (low & 1) * 3774873600ul;
                low = (high << 63) | (low >> 1);
                high = (high >> 1) ^ (carry << 32);
                state.words[index] = low;
                state.lengths[index] = high;
            }

            // With step 2, 4 and 8 this fills 3, then 5 to 7, then 9 to 15. For example entry 13
            // is entry 8 XOR entry 5, which was entry 4 XOR entry 1.
            for (int step = 2; step <= 8; step <<= 1) {
                low = state.words[step];
                high = state.lengths[step];
                for (int index = 0; index < step; index++) {
                    state.words[step + index] = low ^ state.words[index];
                    state.lengths[step + index] = high ^ state.lengths[index];
                }
            }
        }

        /// <summary>
        /// Absorbs nonce bytes, which is only allowed in phase 0. Whole blocks go into the running
        /// hash at once only while no partial block is pending. Leftover bytes wait in Buffer4,
        /// with Checksum counting them.
        /// </summary>
        public static void AbsorbData(HashState state, byte[] data)
        {
            if (state.position != 0) {
                throw new System.Security.Cryptography.CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(ForwardingWriter), 3, 1094128191));
            }

            if (state.Checksum >= 16) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(0, 1116046152, 2));
            }

            if (data == null) {
                data = new byte[0];
            }

            // Example: one 12-byte call keeps isFinal true and leaves 12 bytes pending. A 16-byte
            // call hashes the block at once, so Checksum stays 0, totalBits becomes 128 and
            // isFinal becomes false.
            if ((long)data.Length + (long)(ulong)state.Checksum > 12) {
                state.isFinal = false;
            }

            int offset;
            offset = 0;
            int index;
            index = 0;
            if (state.Checksum == 0) {
                for (; offset < (data.Length & -16); offset += 16) {
                    for (int i = 0; i < 16; i++) {
                        state.Buffer1[i] ^= data[offset + i];
                    }

                    MultiplyH(state, state.Buffer1);
                    state.totalBits += 128;
                }

                index += offset;
            }

            // Here index equals offset, so each byte is appended at the pending position. A block
            // is hashed as soon as it fills.
            for (; offset < data.Length; offset++) {
                state.Buffer4[state.Checksum] = data[index];
                index++;
                state.Checksum++;
                if (state.Checksum == 16) {
                    for (int i = 0; i < 16; i++) {
                        state.Buffer1[i] ^= state.Buffer4[i];
                    }

                    MultiplyH(state, state.Buffer1);
                    state.Checksum = 0u;
                    state.totalBits += 128;
                }
            }
        }

        /// <summary>
        /// Ends the nonce phase and sets up the counter, then absorbs the associated data. It needs
        /// phase 0, so all associated data must come in this one call.
        /// </summary>
        public static void AbsorbAssociatedData(HashState state, byte[] data)
        {
            if (state.Checksum > 16) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(9, 1116046153, 3));
            }

            if (state.position != 0) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(7, 1116046155, 1));
            }

            // A nonce of exactly 12 bytes becomes the counter block directly, as the nonce
            // followed by a 32-bit 1.
            if (state.isFinal && state.Checksum == 12) {
                Array.Copy(state.Buffer4, 0, state.Buffer2, 0, 12);
                state.Buffer2[12] = 0;
                state.Buffer2[13] = 0;
                state.Buffer2[14] = 0;
                state.Buffer2[15] = 1;
            } else {
                // For any other nonce length, the counter is the hash of the nonce padded to a
                // block. That is followed by a length block of 64 zero bits and the nonce length
                // in bits, which comes from totalBits.
                int i;
                for (i = 0; i < (int)state.Checksum; i++) {
                    state.Buffer1[i] ^= state.Buffer4[i];
                }

                if (state.Checksum != 0) {
                    state.totalBits += state.Checksum * 8u;
                    MultiplyH(state, state.Buffer1);
                }

                for (i = 0; i < 8; i++) {
                    state.Buffer4[i] = 0;
                }

                WriteUInt32BigEndian((uint)(state.totalBits >> 32), state.Buffer4, 8);
                WriteUInt32BigEndian((uint)state.totalBits, state.Buffer4, 12);
                for (i = 0; i < 16; i++) {
                    state.Buffer1[i] ^= state.Buffer4[i];
                }

                MultiplyH(state, state.Buffer1);
                Array.Copy(state.Buffer1, 0, state.Buffer2, 0, 16);
            }

            // Buffer3 keeps the first counter for WriteTag. The hash accumulator, Checksum and
            // totalBits restart, so from here totalBits counts associated data bits.
            state.Buffer1 = new byte[16];
            Array.Copy(state.Buffer2, 0, state.Buffer3, 0, 16);
            state.Buffer4 = new byte[16];
            state.Checksum = 0u;
            state.totalBits = 0ul;
            state.position = 1;
            if (data == null) {
                data = new byte[0];
            }

            int offset;
            offset = 0;
            int index;
            index = 0;
            for (; offset < (data.Length & -16); offset += 16) {
                for (int i = 0; i < 16; i++) {
                    state.Buffer1[i] ^= data[offset + i];
                }

                MultiplyH(state, state.Buffer1);
                state.totalBits += 128;
            }

            index += offset;
            // A trailing partial block is XORed straight into the accumulator, but its multiply
            // waits for Transform or WriteTag. That way the length in totalBits counts only the
            // real bytes.
            for (; offset < data.Length; offset++) {
                state.Buffer1[state.Checksum] ^= data[index];
                index++;
                state.Checksum++;
                if (state.Checksum == 16) {
                    MultiplyH(state, state.Buffer1);
                    state.Checksum = 0u;
                    state.totalBits += 128;
                }
            }
        }

        /// <summary>
        /// Runs counter mode and hashes the ciphertext in both directions, so on decryption
        /// cipherText is the input. The loop follows plainText.Length, so cipherText must be at
        /// least that long.
        /// </summary>
        public static void Transform(HashState state, byte[] plainText, byte[] cipherText, bool encrypt)
        {
            if (state.Checksum > 16) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(7, 1116046156, 6));
            }

            // On the first call this finishes the pending associated data block. It advances the
            // counter past the first value, which is kept for the tag, and makes the first
            // keystream block.
            if (state.position == 1) {
                if (state.Checksum != 0) {
                    state.totalBits += state.Checksum * 8u;
                    MultiplyH(state, state.Buffer1);
                }

                IncrementCounter(state);
                Array.Copy(state.Buffer2, 0, state.Buffer4, 0, 16);
                AesCore.EncryptBlock(state.Buffer4, state.workWords, state.rounds);
                state.Checksum = 0u;
                state.position = 2;
            }

            if (state.position != 2) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(5, 1116046159, 5));
            }

            if (plainText == null) {
                plainText = new byte[0];
            }

            int offset;
            offset = 0;
            // The block-at-a-time path runs only when no partial block is pending. Each block is
            // hashed, and then the next keystream block is made.
            if (state.Checksum == 0) {
                if (encrypt) {
                    for (; offset < (plainText.Length & -16); offset += 16) {
                        for (int i = 0; i < 16; i++) {
                            cipherText[offset + i] = (byte)(plainText[offset + i] ^ state.Buffer4[i]);
                            state.Buffer1[i] ^= cipherText[offset + i];
                        }

                        state.processedBits += 128;
                        MultiplyH(state, state.Buffer1);
                        IncrementCounter(state);
                        Array.Copy(state.Buffer2, 0, state.Buffer4, 0, 16);
                        AesCore.EncryptBlock(state.Buffer4, state.workWords, state.rounds);
                    }
                } else {
                    for (; offset < (plainText.Length & -16); offset += 16) {
                        for (int i = 0; i < 16; i++) {
                            // The ciphertext byte is read before the plaintext byte is written.
                            // This keeps decryption correct when both arguments are the same
                            // array.
                            state.Buffer1[i] ^= cipherText[offset + i];
                            plainText[offset + i] = (byte)(cipherText[offset + i] ^ state.Buffer4[i]);
                        }

                        state.processedBits += 128;
                        MultiplyH(state, state.Buffer1);
                        IncrementCounter(state);
                        Array.Copy(state.Buffer2, 0, state.Buffer4, 0, 16);
                        AesCore.EncryptBlock(state.Buffer4, state.workWords, state.rounds);
                    }
                }
            }

            for (; offset < plainText.Length; offset++) {
                // A full block is hashed and new keystream made only when a further byte arrives.
                // A full final block therefore stays pending with Checksum 16 until WriteTag.
                if (state.Checksum == 16) {
                    state.processedBits += 128;
                    MultiplyH(state, state.Buffer1);
                    IncrementCounter(state);
                    Array.Copy(state.Buffer2, 0, state.Buffer4, 0, 16);
                    AesCore.EncryptBlock(state.Buffer4, state.workWords, state.rounds);
                    state.Checksum = 0u;
                }

                byte value;
                if (encrypt) {
                    cipherText[offset] = (byte)(plainText[offset] ^ state.Buffer4[state.Checksum]);
                    value = cipherText[offset];
                } else {
                    value = cipherText[offset];
                    plainText[offset] = (byte)(cipherText[offset] ^ state.Buffer4[state.Checksum]);
                }

                state.Buffer1[state.Checksum] ^= value;
                state.Checksum++;
            }
        }

        /// <summary>
        /// Finishes the hash with a length block, associated data bits then text bits, each as 64
        /// big-endian bits. The tag is that hash XOR the encryption of the saved first counter.
        /// Only the first tag.Length bytes are written, up to 16.
        /// </summary>
        public static void WriteTag(HashState state, byte[] tag)
        {
            if (state.Checksum > 16) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(10, 1116046146, 8));
            }

            if (state.position != 2) {
                throw new System.Security.Cryptography.CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(15, 1116046155, 1));
            }

            // This covers pending partial blocks and a pending full block alike; Checksum 16 adds
            // 128 bits.
            if (state.Checksum != 0) {
                state.processedBits += state.Checksum * 8u;
                MultiplyH(state, state.Buffer1);
            }

            WriteUInt32BigEndian((uint)(state.totalBits >> 32), state.Buffer4, 0);
            WriteUInt32BigEndian((uint)state.totalBits, state.Buffer4, 4);
            WriteUInt32BigEndian((uint)(state.processedBits >> 32), state.Buffer4, 8);
            WriteUInt32BigEndian((uint)state.processedBits, state.Buffer4, 12);
            for (int i = 0; i < 16; i++) {
                state.Buffer1[i] ^= state.Buffer4[i];
            }

            MultiplyH(state, state.Buffer1);
            Array.Copy(state.Buffer3, 0, state.Buffer4, 0, 16);
            AesCore.EncryptBlock(state.Buffer4, state.workWords, state.rounds);
            for (int i = 0; i < 16 && i < tag.Length; i++) {
                tag[i] = (byte)(state.Buffer4[i] ^ state.Buffer1[i]);
            }

            // This returns to position 0, so a further message needs a new nonce. The hash buffers
            // and counters are reset here for it.
            state.Buffer1 = new byte[16];
            state.Buffer4 = new byte[16];
            state.Checksum = 0u;
            state.totalBits = 0ul;
            state.processedBits = 0ul;
            state.isFinal = true;
            state.position = 0;
        }

        /// <summary>
        /// Returns the four bytes at offset as a big-endian value in the low 32 bits; for example
        /// 01 02 03 04 gives 0x01020304.
        /// </summary>
        private static ulong ReadUInt32BigEndian(byte[] buffer, int offset)
        {
            return ((ulong)buffer[offset] << 24) & 4278190080 | (((ulong)buffer[offset + 1] << 16) & 16711680) | (((ulong)buffer[offset + 2] << 8) & 65280) | ((ulong)buffer[offset + 3] & 255ul);
        }

        private static void WriteUInt32BigEndian(uint value, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Multiplies the block by H in place, using the table four bits at a time. Nibbles are
        /// read from the low nibble of byte 15 to the high nibble of byte 0. The first nibble only
        /// loads its table entry; each later one shifts the 128-bit accumulator right by four and
        /// folds the shifted-out bits back in through ReductionTable.
        /// </summary>
        private static void MultiplyH(HashState state, byte[] block)
        {
            byte lowNibble;
            lowNibble = (byte)((uint)block[15] & 15u);
            ulong lowWord;
            lowWord = state.words[lowNibble];
            ulong highWord;
            highWord = state.lengths[lowNibble];
            for (int index = 15; index >= 0; index--) {
                lowNibble = (byte)((uint)block[index] & 15u);
                byte highNibble;
                highNibble = (byte)(block[index] >> 4);
                if (index != 15) {
                    uint remainder;
                    remainder = (uint)(lowWord & 15);
                    lowWord = (highWord << 60) | (lowWord >> 4);
                    highWord >>= 4;
                    highWord ^= ReductionTable[remainder] << 48;
                    lowWord ^= state.words[lowNibble];
                    highWord ^= state.lengths[lowNibble];
                }

                uint shifted;
                shifted = (uint)(lowWord & 15);
                lowWord = (highWord << 60) | (lowWord >> 4);
                highWord >>= 4;
                highWord ^= ReductionTable[shifted] << 48;
                lowWord ^= state.words[highNibble];
                highWord ^= state.lengths[highNibble];
            }

            // Writes the product back big-endian, with the high word in bytes 0 to 7 and the low
            // word in bytes 8 to 15.
            WriteUInt32BigEndian((uint)(highWord >> 32), block, 0);
            WriteUInt32BigEndian((uint)highWord, block, 4);
            WriteUInt32BigEndian((uint)(lowWord >> 32), block, 8);
            WriteUInt32BigEndian((uint)lowWord, block, 12);
        }

        /// <summary>
        /// Increments only the last four bytes of the counter as a big-endian 32-bit number that
        /// wraps. For example 00 00 00 FF becomes 00 00 01 00, and FF FF FF FF becomes all zeros
        /// without touching byte 11.
        /// </summary>
        private static void IncrementCounter(HashState state)
        {
            if (state.lastIndex == 0) {
                throw new System.Security.Cryptography.CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(PseudoRandomGenerator), 7, 1094128522));
            }

            state.lastIndex--;
            for (int index = 15; index >= 12; index--) {
                state.Buffer2[index]++;
                if ((state.Buffer2[index] & 255) != 0) {
                    break;
                }
            }
        }

        static GcmEngine2()
        {
            QueryNormalizer2.RegisterResourceResolver();
            // Set in the static constructor, so the table exists before any MultiplyH call.
            ReductionTable = new ulong[16]
            {
                0ul,
                7200ul,
                14400ul,
                9312ul,
                28800ul,
                27808ul,
                18624ul,
                21728ul,
                57600ul,
                64800ul,
                55616ul,
                50528ul,
                37248ul,
                36256ul,
                43456ul,
                46560ul
            };
        }
    }
}
