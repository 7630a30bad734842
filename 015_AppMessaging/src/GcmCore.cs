/*
 * Implements the GCM arithmetic as static routines over a DigestState owned by the caller. The
 * state's BufferLength field marks the phase, using the values 0, 1 and 2 named StateInitial,
 * StateProcessing and StateFinalized. Calls must run in order. Initialize builds the hash-key
 * table; ProcessAad hashes the IV bytes; the first ProcessData derives the initial counter and
 * then hashes associated data. Transform then runs counter-mode encryption while hashing the
 * ciphertext, and FinalizeTag folds in the lengths and produces the tag. After Initialize, each
 * stage throws when the phase does not fit it.
 */
using System;

namespace App.Messaging
{
    internal sealed class GcmCore : AesGcmAlgorithm
    {
        public const int StateInitial = 0;

        public const int StateProcessing = 1;

        public const int StateFinalized = 2;

        internal static void Initialize(DigestState state)
        {
            // Buffer is the running hash, Output the counter block, and Pad the initial counter.
            // Residual holds pending IV bytes, the keystream, or the length block. LowWordCount
            // counts bytes in the current partial block. BitCount counts IV bits, then
            // associated-data bits, and BitCountHigh counts ciphertext bits.
            state.Buffer = new byte[16];
            state.Output = new byte[16];
            state.Pad = new byte[16];
            state.Residual = new byte[16];
            state.LowWordCount = 0U;
            state.BufferLength = 0;
            state.NeedsPadding = true;
            state.BitCount = 0UL;
            state.BitCountHigh = 0UL;
            state.State64 = new ulong[16];
            state.Schedule64 = new ulong[16];
            state.Padding = null;
            // IncrementCounter decrements CurrentIndex once per counter step and throws once it is
            // 0.
            state.CurrentIndex = -1;
            // The table needs Schedule32 and Round to be set already; both transforms set them in
            // their constructors.
            BuildHashTable(state);
        }

        private static void BuildHashTable(DigestState state)
        {
            byte[] hashKey = new byte[16];
            // The hash key is the AES encryption of an all-zero block.
            AesAlgorithm2.EncryptBlock(hashKey, state.Schedule32, state.Round);
            ulong high = ReadUInt32(hashKey, 0);
            ulong low = ReadUInt32(hashKey, 4);
            ulong carry;
            // The 16 key bytes are read big-endian: the first 8 into upper and the last 8 into
            // lower.
            ulong upper = high << 32 | low;
            high = ReadUInt32(hashKey, 8);
            low = ReadUInt32(hashKey, 12);
            ulong lower = high << 32 | low;
            state.State64[8] = lower;
            state.Schedule64[8] = upper;
            // The loop fills entries 4, 2 and 1 in turn. Each is the previous entry shifted right
            // one bit, and a bit falling off lower folds the constant back into the top of upper.
            for (int i = 4; i > 0; i >>= 1)
            {
                // Because lower & 1 is 0 or 1, carry is either 0 or the constant, which the shift
                // by 32 places at the top of upper.
                carry = (lower & 1UL) * 3774873600UL;
                lower = upper << 63 | lower >> 1;
                upper = upper >> 1 ^ carry << 32;
                state.State64[i] = lower;
                state.Schedule64[i] = upper;
            }
            // Each remaining entry is the XOR of its power-of-two parts. For example, entry 3 is
            // entry 2 ^ entry 1, and entry 13 is entry 8 ^ entry 5. Entry 0 stays zero.
            for (int i = 2; i <= 8; i *= 2)
            {
                lower = state.State64[i];
                upper = state.Schedule64[i];
                for (int j = 0; j < i; j++)
                {
                    state.State64[i + j] = lower ^ state.State64[j];
                    state.Schedule64[i + j] = upper ^ state.Schedule64[j];
                }
            }
        }

        public static void ProcessAad(DigestState state, byte[] data)
        {
            // IV bytes are accepted only before ProcessData has derived the counter.
            if (state.BufferLength != 0)
            {
                throw new CipherException("Invalid call.");
            }
            if (state.LowWordCount < 0U || state.LowWordCount >= 16U)
            {
                throw new CipherException("Invalid arguments.");
            }
            if (data == null)
            {
                data = new byte[0];
            }
            // Once the total IV exceeds 12 bytes, the direct-counter path is ruled out. A 16-byte
            // IV clears NeedsPadding; a 12-byte one keeps it.
            if (data.Length + (long)(ulong)state.LowWordCount > 12L)
            {
                state.NeedsPadding = false;
            }
            int processed = 0;
            int index = 0;
            // Whole 16-byte blocks are hashed directly only when no partial bytes are waiting.
            if (state.LowWordCount == 0U)
            {
                processed = 0;
                while (processed < (data.Length & -16))
                {
                    for (int i = 0; i < 16; i++)
                    {
                        state.Buffer[i] ^= data[processed + i];
                    }
                    MultiplyH(state, state.Buffer);
                    state.BitCount += 128UL;
                    processed += 16;
                }
                index += processed;
            }
            // Leftover bytes collect in Residual, not in Buffer, so a 12-byte IV is still
            // available unhashed for the direct-counter path.
            while (processed < data.Length)
            {
                state.Residual[(int)state.LowWordCount] = data[index];
                index++;
                state.LowWordCount += 1U;
                if (state.LowWordCount == 16U)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        state.Buffer[i] ^= state.Residual[i];
                    }
                    MultiplyH(state, state.Buffer);
                    state.LowWordCount = 0U;
                    state.BitCount += 128UL;
                }
                processed++;
            }
        }

        public static void ProcessData(DigestState state, byte[] data)
        {
            if (state.LowWordCount > 16U || state.LowWordCount < 0U)
            {
                throw new CipherException("Invalid arguments.");
            }
            int processed;
            int index;
            if (state.BufferLength == 0)
            {
                // An IV of exactly 12 bytes becomes the counter as-is, followed by 00 00 00 01.
                if (state.NeedsPadding && state.LowWordCount == 12U)
                {
                    ArrayUtil.Copy(state.Residual, 0, state.Output, 0, 12);
                    state.Output[12] = 0;
                    state.Output[13] = 0;
                    state.Output[14] = 0;
                    state.Output[15] = 1;
                }
                else
                {
                    // Any other IV length is hashed in full, then followed by a block carrying its
                    // bit length.
                    for (int i = 0; i < (long)(ulong)state.LowWordCount; i++)
                    {
                        state.Buffer[i] ^= state.Residual[i];
                    }
                    if (state.LowWordCount > 0U)
                    {
                        state.BitCount += (ulong)(state.LowWordCount * 8U);
                        MultiplyH(state, state.Buffer);
                    }
                    for (int i = 0; i < 8; i++)
                    {
                        state.Residual[i] = 0;
                    }
                    // The IV bit length fills the last 8 bytes, e.g. 16 bytes gives 128.
                    WriteUInt32((uint)(state.BitCount >> 32), state.Residual, 8);
                    WriteUInt32((uint)state.BitCount, state.Residual, 12);
                    for (int i = 0; i < 16; i++)
                    {
                        state.Buffer[i] ^= state.Residual[i];
                    }
                    MultiplyH(state, state.Buffer);
                    ArrayUtil.Copy(state.Buffer, 0, state.Output, 0, 16);
                    // The hash restarts from zero for the associated data.
                    state.Buffer = new byte[16];
                }
                // Pad keeps the initial counter for FinalizeTag, while Output is advanced by
                // IncrementCounter.
                ArrayUtil.Copy(state.Output, 0, state.Pad, 0, 16);
                state.Residual = new byte[16];
                state.LowWordCount = 0U;
                // From here on BitCount counts associated-data bits.
                state.BitCount = 0UL;
                state.BufferLength = 1;
            }
            if (state.BufferLength != 1 || state.LowWordCount >= 16U)
            {
                throw new CipherException("Invalid arguments.");
            }
            if (data == null)
            {
                data = new byte[0];
            }
            processed = 0;
            index = 0;
            if (state.LowWordCount == 0U)
            {
                processed = 0;
                while (processed < (data.Length & -16))
                {
                    for (int i = 0; i < 16; i++)
                    {
                        state.Buffer[i] ^= data[processed + i];
                    }
                    MultiplyH(state, state.Buffer);
                    state.BitCount += 128UL;
                    processed += 16;
                }
                index += processed;
            }
            while (processed < data.Length)
            {
                // Associated data is XORed straight into Buffer. A partial block stays unhashed
                // until Transform or FinalizeTag flushes it.
                state.Buffer[(int)state.LowWordCount] ^= data[index];
                index++;
                state.LowWordCount += 1U;
                if (state.LowWordCount == 16U)
                {
                    MultiplyH(state, state.Buffer);
                    state.LowWordCount = 0U;
                    state.BitCount += 128UL;
                }
                processed++;
            }
        }

        public static void Transform(DigestState state, byte[] plainText, byte[] cipherText, bool encrypting)
        {
            if (state.LowWordCount > 16U || state.LowWordCount < 0U)
            {
                throw new CipherException("Invalid arguments.");
            }
            // On the first Transform call, pending associated data is hashed. The counter is then
            // advanced once from its initial value to make the first keystream block.
            if (state.BufferLength == 1)
            {
                if (state.LowWordCount > 0U)
                {
                    state.BitCount += (ulong)(state.LowWordCount * 8U);
                    MultiplyH(state, state.Buffer);
                }
                IncrementCounter(state);
                ArrayUtil.Copy(state.Output, 0, state.Residual, 0, 16);
                AesAlgorithm2.EncryptBlock(state.Residual, state.Schedule32, state.Round);
                state.LowWordCount = 0U;
                state.BufferLength = 2;
            }
            if (state.BufferLength != 2)
            {
                throw new CipherException("Invalid arguments.");
            }
            if (plainText == null)
            {
                plainText = new byte[0];
            }
            int position = 0;
            // The whole-block path is taken only at a block boundary.
            if (state.LowWordCount == 0U)
            {
                if (encrypting)
                {
                    position = 0;
                    while (position < (plainText.Length & -16))
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            cipherText[position + i] = (byte)(plainText[position + i] ^ state.Residual[i]);
                            // The hash always covers the ciphertext, so encryption hashes its
                            // output and decryption its input.
                            state.Buffer[i] ^= cipherText[position + i];
                        }
                        state.BitCountHigh += 128UL;
                        MultiplyH(state, state.Buffer);
                        // The next keystream block is prepared at once; if the data ends here it
                        // goes unused.
                        IncrementCounter(state);
                        ArrayUtil.Copy(state.Output, 0, state.Residual, 0, 16);
                        AesAlgorithm2.EncryptBlock(state.Residual, state.Schedule32, state.Round);
                        position += 16;
                    }
                }
                else
                {
                    position = 0;
                    while (position < (plainText.Length & -16))
                    {
                        for (int i = 0; i < 16; i++)
                        {
                            state.Buffer[i] ^= cipherText[position + i];
                            plainText[position + i] = (byte)(cipherText[position + i] ^ state.Residual[i]);
                        }
                        state.BitCountHigh += 128UL;
                        MultiplyH(state, state.Buffer);
                        IncrementCounter(state);
                        ArrayUtil.Copy(state.Output, 0, state.Residual, 0, 16);
                        AesAlgorithm2.EncryptBlock(state.Residual, state.Schedule32, state.Round);
                        position += 16;
                    }
                }
            }
            while (position < plainText.Length)
            {
                // The keystream is renewed only when the next byte arrives, so a message ending
                // exactly on a boundary leaves 16 here for FinalizeTag.
                if (state.LowWordCount == 16U)
                {
                    state.BitCountHigh += 128UL;
                    MultiplyH(state, state.Buffer);
                    IncrementCounter(state);
                    ArrayUtil.Copy(state.Output, 0, state.Residual, 0, 16);
                    AesAlgorithm2.EncryptBlock(state.Residual, state.Schedule32, state.Round);
                    state.LowWordCount = 0U;
                }
                byte cipherByte;
                if (encrypting)
                {
                    cipherText[position] = (byte)(plainText[position] ^ state.Residual[(int)state.LowWordCount]);
                    cipherByte = cipherText[position];
                }
                else
                {
                    cipherByte = cipherText[position];
                    plainText[position] = (byte)(cipherText[position] ^ state.Residual[(int)state.LowWordCount]);
                }
                // The post-increment moves LowWordCount to the next byte after XORing this one
                // into the hash.
                state.Buffer[(int)(state.LowWordCount++)] ^= cipherByte;
                position++;
            }
        }

        public static void FinalizeTag(DigestState state, byte[] tag)
        {
            if (state.LowWordCount > 16U || state.LowWordCount < 0U)
            {
                throw new CipherException("Invalid arguments.");
            }
            if (state.BufferLength != 2)
            {
                throw new CipherException("Invalid arguments.");
            }
            // A trailing partial ciphertext block is hashed, and its bits are counted, before the
            // lengths are added.
            if (state.LowWordCount > 0U)
            {
                state.BitCountHigh += (ulong)(state.LowWordCount * 8U);
                MultiplyH(state, state.Buffer);
            }
            // The length block holds associated-data bits in the first 8 bytes and ciphertext bits
            // in the last 8.
            WriteUInt32((uint)(state.BitCount >> 32), state.Residual, 0);
            WriteUInt32((uint)state.BitCount, state.Residual, 4);
            WriteUInt32((uint)(state.BitCountHigh >> 32), state.Residual, 8);
            WriteUInt32((uint)state.BitCountHigh, state.Residual, 12);
            for (int i = 0; i < 16; i++)
            {
                state.Buffer[i] ^= state.Residual[i];
            }
            MultiplyH(state, state.Buffer);
            // The hash is masked with the AES encryption of the saved initial counter.
            ArrayUtil.Copy(state.Pad, 0, state.Residual, 0, 16);
            AesAlgorithm2.EncryptBlock(state.Residual, state.Schedule32, state.Round);
            // Shorter tags take the leading bytes: a 12-byte tag gets bytes 0 to 11.
            for (int i = 0; i < 16 && i < tag.Length; i++)
            {
                tag[i] = (byte)(state.Residual[i] ^ state.Buffer[i]);
            }
            // The hash buffers and counters are reset with the phase for a further message.
            state.Buffer = new byte[16];
            state.Residual = new byte[16];
            state.LowWordCount = 0U;
            state.BitCount = 0UL;
            state.BitCountHigh = 0UL;
            state.NeedsPadding = true;
            // Phase 0 lets ProcessAad start a new message. The key table and key schedule are
            // kept.
            state.BufferLength = 0;
        }

        private static ulong ReadUInt32(byte[] buffer, int offset)
        {
            // Masks are needed because a byte shifted left by 24 is an int, which is negative for
            // bytes of 0x80 or more. Without the mask, the cast to ulong would spread sign bits
            // into the top half. For example, bytes 01 02 03 04 read as 0x01020304.
            return ((ulong)(buffer[offset] << 24) & 4278190080UL)
                | ((ulong)(buffer[offset + 1] << 16) & 16711680UL)
                | ((ulong)(buffer[offset + 2] << 8) & 65280UL)
                | ((ulong)buffer[offset + 3] & 255UL);
        }

        /// <summary>
        /// Writes big-endian, matching ReadUInt32.
        /// </summary>
        private static void WriteUInt32(uint value, byte[] buffer, int offset)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        /// <summary>
        /// Multiplies the block by the hash key four bits at a time, from the last byte to the
        /// first, taking each byte's low nibble before its high nibble. Each step shifts the
        /// 128-bit accumulator right by 4 and XORs in the table entry for the next nibble.
        /// </summary>
        private static void MultiplyH(DigestState state, byte[] block)
        {
            byte lowNibble = (byte)(block[15] & 15);
            byte highNibble;
            ulong upper;
            ulong lower = state.State64[(int)lowNibble];
            upper = state.Schedule64[(int)lowNibble];
            {
                uint remainder;
                int i = 15;
                while (i >= 0)
                {
                    lowNibble = (byte)(block[i] & 15);
                    highNibble = (byte)(((block[i] & 255) >> 4));
                    // For byte 15 the low nibble already seeded the accumulator above, so only its
                    // high nibble is shifted in.
                    if (i != 15)
                    {
                        remainder = (uint)(lower & 15UL);
                        lower = (upper << 60 | lower >> 4);
                        upper >>= 4;
                        // The four bits shifted out of lower pick a reductionTable entry, which is
                        // shifted left by 48 and XORed into the top of upper.
                        upper ^= reductionTable[(int)remainder] << 48;
                        lower ^= state.State64[(int)lowNibble];
                        upper ^= state.Schedule64[(int)lowNibble];
                    }
                    remainder = (uint)(lower & 15UL);
                    lower = (upper << 60 | lower >> 4);
                    upper >>= 4;
                    upper ^= reductionTable[(int)remainder] << 48;
                    lower ^= state.State64[(int)highNibble];
                    upper ^= state.Schedule64[(int)highNibble];
                    i--;
                }
            }
            // The product overwrites the block in place, big-endian, upper first.
            WriteUInt32((uint)(upper >> 32), block, 0);
            WriteUInt32((uint)upper, block, 4);
            WriteUInt32((uint)(lower >> 32), block, 8);
            WriteUInt32((uint)lower, block, 12);
        }

        private static void IncrementCounter(DigestState state)
        {
            if (state.CurrentIndex == 0)
            {
                throw new CipherException("Too many blocks.");
            }
            state.CurrentIndex--;
            // Only the last four bytes form the counter. For example, 00 00 00 FF becomes 00 00 01
            // 00, and FF FF FF FF wraps to zero without touching byte 11.
            for (int i = 15; i >= 12; i--)
            {
                ref byte counterByte = ref state.Output[i];
                byte value = (byte)(counterByte + 1);
                counterByte = value;
                if ((value & 255) != 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Indexed by the four bits MultiplyH shifts out of lower on each step.
        /// </summary>
        private static ulong[] reductionTable = new ulong[]
        {
            0UL,
            7200UL,
            14400UL,
            9312UL,
            28800UL,
            27808UL,
            18624UL,
            21728UL,
            57600UL,
            64800UL,
            55616UL,
            50528UL,
            37248UL,
            36256UL,
            43456UL,
            46560UL
        };
    }

}
