/*
 * Computes a 16-byte authentication tag in the Poly1305 style over a message fed in pieces. SetKey
 * splits a 32-byte key into a clamped multiplier and a pad added at the end. Update buffers
 * partial 16-byte blocks and passes whole ones to ProcessBlocks, which adds each block to a
 * 130-bit accumulator held in five 32-bit words and multiplies it by the key modulo 2^130 - 5.
 * ComputeTag pads and processes the last partial block, reduces fully, adds the pad and stores the
 * tag for GetTag. Reset also clears the key and pad, so SetKey must follow it.
 */
using System;

namespace App.Messaging
{
    internal sealed class Poly1305Authenticator
    {
        public const int BlockSize = 16;
        public const int HighBit = 128;
        private const int CarryShift = 0x1F;
        private const ulong WordMask = 0xFFFFFFFFUL;
        private int pending;
        private uint[] pad = new uint[4];
        private uint[] key = new uint[4];
        /// <summary>
        /// Accumulator words, least significant first; the fifth word holds the bits from 2^128
        /// upward.
        /// </summary>
        private uint[] acc = new uint[5];
        private byte[] buffer = new byte[16];
        private byte[] tag = new byte[0];

        public Poly1305Authenticator()
        {
            ResetState();
        }

        public void ResetState()
        {
            pending = 0;

            for (int i = 0; i < BlockSize; i++)
            {
                buffer[i] = 0;
            }

            for (int i = 0; i < 4; i++)
            {
                pad[i] = key[i] = 0;
            }

            for (int i = 0; i < 5; i++)
            {
                acc[i] = 0;
            }

            tag = new byte[0];
        }

        public void Reset()
        {
            ResetState();
        }

        public int SetKey(byte[] keyBytes)
        {
            // keyBytes must hold at least 32 bytes. Bytes 0 to 15 become the multiplier and bytes
            // 16 to 31 the pad, each read as four little-endian words.
            ReadWords(keyBytes, 0, BlockSize, key);
            ReadWords(keyBytes, BlockSize, BlockSize, pad);
            ClampKey();
            return 0;
        }

        public void Update(byte[] data, int offset, int count)
        {
            UpdateCore(data, offset, count, this);
        }

        public void UpdateBytes(byte[] data, int count)
        {
            Update(data, 0, count);
        }

        public void ComputeTag()
        {
            tag = FinishCore(this);
        }

        public byte[] GetTag()
        {
            return tag;
        }

        private void UpdateCore(byte[] data, int offset, int count, Poly1305Authenticator state)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException("data"); //$NON-NLS-1$
            }

            if (count == 0)
            {
                return;
            }

            int fill;
            if (state.pending > 0)
            {
                // Bytes already waiting are topped up first. With 10 pending and 40 new bytes, 6
                // complete the buffered block, the next 32 go through as two blocks and the last 2
                // stay buffered.
                fill = BlockSize - state.pending;
                if (count >= fill)
                {
                    System.Array.Copy(data, offset, state.buffer, state.pending, fill);
                    ProcessBlocks(state.buffer, BlockSize, 0, 1, state);
                    offset += fill;
                    count -= fill;
                }
                else
                {
                    System.Array.Copy(data, offset, state.buffer, state.pending, count);
                    state.pending += count;
                    return;
                }
            }

            // Whole blocks are processed straight from data with the high bit set; only the
            // remainder is copied into buffer.
            fill = count % BlockSize;
            count -= fill;
            if (count >= BlockSize)
            {
                ProcessBlocks(data, count, offset, 1, state);
                offset += count;
            }

            if (fill > 0)
            {
                System.Array.Copy(data, offset, state.buffer, 0, fill);
            }

            state.pending = fill;
        }

        private byte[] FinishCore(Poly1305Authenticator state)
        {
            uint[] reduced = new uint[5];
            uint mask;
            ulong carry;

            if (state.pending > 0)
            {
                // A short final block gets a 1 byte after its data and zeros after that. It is
                // processed with hibit 0 because that 1 byte already marks its length.
                state.buffer[state.pending++] = 1;
                for (int i = state.pending; i < BlockSize; i++)
                {
                    state.buffer[i] = 0;
                }

                ProcessBlocks(state.buffer, BlockSize, 0, 0, state);
            }

            // reduced holds acc + 5. That sum reaches 2^130, setting bit 2 of its top word,
            // exactly when acc is at least 2^130 - 5; in that case its low 128 bits equal those of
            // acc minus that modulus.
            reduced[0] = (uint)(carry = (state.acc[0] & WordMask) + 5);
            reduced[1] = (uint)(carry = (state.acc[1] & WordMask) + (carry >> 32));
            reduced[2] = (uint)(carry = (state.acc[2] & WordMask) + (carry >> 32));
            reduced[3] = (uint)(carry = (state.acc[3] & WordMask) + (carry >> 32));
            reduced[4] = state.acc[4] + (uint)(carry >> 32);

            // mask is all ones when reduced should be taken and zero otherwise, so the choice is
            // made without a branch.
            mask = 0u - (reduced[4] >> 2);
            reduced[0] &= mask;
            reduced[1] &= mask;
            reduced[2] &= mask;
            reduced[3] &= mask;

            mask = ~mask;

            state.acc[0] = (state.acc[0] & mask) | reduced[0];
            state.acc[1] = (state.acc[1] & mask) | reduced[1];
            state.acc[2] = (state.acc[2] & mask) | reduced[2];
            state.acc[3] = (state.acc[3] & mask) | reduced[3];

            // The pad is added modulo 2^128: the carry out of the fourth word is dropped, and
            // acc[4] does not enter the tag.
            state.acc[0] = (uint)(carry = (state.acc[0] & WordMask) + (state.pad[0] & WordMask));
            state.acc[1] = (uint)(carry = (state.acc[1] & WordMask) + (carry >> 32) + (state.pad[1] & WordMask));
            state.acc[2] = (uint)(carry = (state.acc[2] & WordMask) + (carry >> 32) + (state.pad[2] & WordMask));
            state.acc[3] = (uint)(carry = (state.acc[3] & WordMask) + (carry >> 32) + (state.pad[3] & WordMask));

            state.tag = ToBytes(state.acc);
            return state.tag;
        }

        private byte[] ToBytes(uint[] words)
        {
            uint word, index;
            byte[] result = new byte[BlockSize];
            // Words are written least significant byte first, and only the first four words are
            // read.
            for (word = index = 0; index < 16; word++)
            {
                result[index++] = (byte)(words[word] & 0xFF);
                result[index++] = (byte)((words[word] >> 8) & 0xFF);
                result[index++] = (byte)((words[word] >> 16) & 0xFF);
                result[index++] = (byte)((words[word] >> 24) & 0xFF);
            }

            return result;
        }

        private void ReadWords(byte[] data, int offset, int length, uint[] words)
        {
            length += offset;
            int index = 0;
            for (int position = offset; position < length;)
            {
                words[index] = ((uint)((data[position++] & 0xFF) | ((data[position++] << 8) & 0xFF00)
                             | ((data[position++] << 16) & 0xFF0000))) | ((uint)(data[position++] << 24) & 0xFF000000);
                index++;
            }
        }

        private void ClampKey()
        {
            // Clamping clears the top four bits of each word and the low two bits of words 1 to 3.
            // This keeps the products within 64 bits and makes s1 to s3 exact.
            key[0] &= 0x0FFFFFFF;
            key[1] &= 0x0FFFFFFC;
            key[2] &= 0x0FFFFFFC;
            key[3] &= 0x0FFFFFFC;
        }

        private void ProcessBlocks(byte[] data, int length, int offset, uint hibit, Poly1305Authenticator state)
        {
            // Key words 1 to 3 are multiples of 4, so key + key/4 equals 5 * key / 4 exactly.
            // These values fold back the parts of the product at or above 2^130, since 2^130
            // counts as 5 modulo 2^130 - 5.
            uint s1 = state.key[1] + (state.key[1] >> 2);
            uint s2 = state.key[2] + (state.key[2] >> 2);
            uint s3 = state.key[3] + (state.key[3] >> 2);

            for (; length >= BlockSize; length -= BlockSize)
            {
                uint word = (uint)((data[offset++] & 0xFF) | ((data[offset++] << 8) & 0xFF00)
                             | ((data[offset++] << 16) & 0xFF0000)) | ((uint)(data[offset++] << 24) & 0xFF000000);
                ulong d0;
                state.acc[0] = (uint)(d0 = (state.acc[0] & WordMask) + (word & WordMask));

                word = (uint)((data[offset++] & 0xFF) | ((data[offset++] << 8) & 0xFF00)
                                    | ((data[offset++] << 16) & 0xFF0000)) | ((uint)(data[offset++] << 24) & 0xFF000000);
                ulong d1;
                state.acc[1] = (uint)(d1 = (state.acc[1] & WordMask) + (d0 >> 32) + (word & WordMask));

                word = (uint)((data[offset++] & 0xFF) | ((data[offset++] << 8) & 0xFF00)
                                    | ((data[offset++] << 16) & 0xFF0000)) | ((uint)(data[offset++] << 24) & 0xFF000000);
                ulong d2;
                state.acc[2] = (uint)(d2 = (state.acc[2] & WordMask) + (d1 >> 32) + (word & WordMask));

                word = (uint)((data[offset++] & 0xFF) | ((data[offset++] << 8) & 0xFF00)
                                    | ((data[offset++] << 16) & 0xFF0000)) | ((uint)(data[offset++] << 24) & 0xFF000000);
                ulong d3;
                state.acc[3] = (uint)(d3 = (state.acc[3] & WordMask) + (d2 >> 32) + (word & WordMask));

                state.acc[4] += (uint)(d3 >> 32) + hibit;

                d0 = (state.acc[0] & WordMask) * state.key[0] + (state.acc[1] & WordMask) * s3 + (state.acc[2] & WordMask) * s2 + (state.acc[3] & WordMask) * s1;
                d1 = (state.acc[0] & WordMask) * state.key[1] + (state.acc[1] & WordMask) * state.key[0] + (state.acc[2] & WordMask) * s3 + (state.acc[3] & WordMask) * s2 + (ulong)state.acc[4] * s1;
                d2 = (state.acc[0] & WordMask) * state.key[2] + (state.acc[1] & WordMask) * state.key[1] + (state.acc[2] & WordMask) * state.key[0] + (state.acc[3] & WordMask) * s3 + (ulong)state.acc[4] * s2;
                d3 = (state.acc[0] & WordMask) * state.key[3] + (state.acc[1] & WordMask) * state.key[2] + (state.acc[2] & WordMask) * state.key[1] + (state.acc[3] & WordMask) * state.key[0] + (ulong)state.acc[4] * s3;
                // acc[4] times key[0] stays at weight 2^128. Its products with the other key words
                // were folded into d1 to d3 through s1 to s3.
                state.acc[4] *= state.key[0];

                state.acc[0] = (uint)d0;
                state.acc[1] = (uint)(d1 = d1 + (d0 >> 32));
                state.acc[2] = (uint)(d2 = d2 + (d1 >> 32));
                state.acc[3] = (uint)(d3 = d3 + (d2 >> 32));
                state.acc[4] += (uint)(d3 >> 32);

                // WordMask - 3 binds before &, so this adds acc[4] >> 2 to acc[4] with its low two
                // bits cleared, giving 5 times the part above 2^130. For acc[4] = 7 the carry is 5
                // and acc[4] becomes 3.
                uint carry = (state.acc[4] >> 2) + (uint)(state.acc[4] & WordMask - 3);
                state.acc[4] &= 3;
                state.acc[0] += carry;

                // This evaluates to 1 exactly when the sum now in acc[0] is smaller than carry,
                // meaning the addition wrapped, and passes that bit to the next word without a
                // branch.
                carry = (state.acc[0] ^ (state.acc[0] ^ carry | state.acc[0] - carry ^ carry)) >> CarryShift;
                state.acc[1] += carry;

                carry = (state.acc[1] ^ (state.acc[1] ^ carry | state.acc[1] - carry ^ carry)) >> CarryShift;
                state.acc[2] += carry;

                carry = (state.acc[2] ^ (state.acc[2] ^ carry | state.acc[2] - carry ^ carry)) >> CarryShift;
                state.acc[3] += carry;

                carry = (state.acc[3] ^ (state.acc[3] ^ carry | state.acc[3] - carry ^ carry)) >> CarryShift;
                state.acc[4] += carry;
            }
        }
    }
}
