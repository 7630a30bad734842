/*
 * Multiplies a projective value by a multiword scalar, and combines precomputed round-key entries
 * selected from the bits of an input. ProcessBlock recodes b against a private copy of
 * recodingConstants and builds a 16-entry table from a. It then consumes the recoded words in
 * 5-bit signed windows from the top down, with five ReduceProjective calls before each table entry
 * is merged in. DecryptBlock needs CipherState initialized and its round keys ready. It then
 * checks and masks the input with CopyBitsToWords and, for each round and key, gathers one bit per
 * block into a signed digit that picks an entry from CipherState.RoundKeys.
 */
namespace DataAccess
{
    using System;
    using System.Security.Cryptography;

    internal sealed partial class FieldArithmetic
    {
        public static void ProcessBlock(ref MethodHolder a, uint[] b)
        {
            MethodHolder state = new MethodHolder();
            TransformPool pool = new TransformPool();
            uint[] words = new uint[14];
            uint[] buffer = new uint[28];

            // Work on a copy of recodingConstants so the shared array is never modified by the shift below.
            Array.Copy(recodingConstants, 0, buffer, 0, 28);
            // Leaves the recoded 14-word scalar in words; every window read below comes from it,
            // not from b.
            ShiftWordsLeft(ref words, b, 14, buffer, 14);
            CopyProjectiveState(ref state, a);
            ReduceProjective(state);

            TransformPool[] table = new TransformPool[16];
            for (int index = 0; index < 16; index++)
            {
                table[index] = new TransformPool();
            }

            // pool holds the reduced copy of the input, and each LadderFirstStep below merges it
            // into a again, so table[i] is taken after i such steps.
            ModularMultiply(ref pool, state);
            ModularMultiply(ref table[0], a);
            for (int index = 1; index <= 15; index++)
            {
                LadderFirstStep(ref a, pool);
                ModularMultiply(ref table[index], a);
            }

            int position = 445;
            // The first window starts at bit 445, which is bit 29 of words[13], so only three real
            // bits (445 to 447) can be set here.
            int window = (int)(words[position / 32] >> position % 32) & 31;
            // sign is 0 when bit 4 of the window is set and -1 otherwise. For example, window 20
            // gives sign 0 and index 4, while window 5 is complemented and gives index 10.
            int sign = (window >> 4) - 1;
            window ^= sign;
            ShiftRegisters(pool, table, 16, window & 15);
            ShiftRegister(pool, sign);
            CopyFromContext(ref a, pool);
            position -= 5;

            while (position >= 0)
            {
                // Five reductions per window, matching the 5-bit step of position.
                for (int round = 0; round <= 4; round++)
                {
                    ReduceProjective(a);
                }

                window = (int)(words[position / 32] >> position % 32);
                // A window starting at bit 27 or higher of a word spills into the next word. At
                // position 30, bits 30 and 31 come from this word and three bits from the next,
                // shifted left by 2. The position/32 < 13 check keeps the read inside words.
                if (position / 32 < 13 & position % 32 >= 27)
                {
                    window ^= (int)(words[position / 32 + 1] << (32 - position % 32));
                }
                window &= 31;
                sign = (window >> 4) - 1;
                window ^= sign;
                ShiftRegisters(pool, table, 16, window & 15);
                ShiftRegister(pool, sign);
                LadderFirstStep(ref a, pool);
                position -= 5;
            }
        }

        /// <summary>
        /// Returns false when c exceeds keyWords * blockWords * rounds or any of them is below 1,
        /// leaving a untouched. Otherwise it copies ceil(c/32) words of b, masks the partial top
        /// word, zero-pads to at least 14 words, and shifts with ScheduleWords. For example, c = 40
        /// copies two words and keeps the low 8 bits of the second.
        /// </summary>
        private static bool CopyBitsToWords(ref uint[] a, uint[] b, int c)
        {
            int keyWords = CipherState.KeyWordCount;
            int blockWords = CipherState.BlockWordCount;
            int rounds = CipherState.RoundCount;
            if (keyWords * blockWords * rounds < c)
            {
                return false;
            }
            if (keyWords < 1)
            {
                return false;
            }
            if (blockWords < 1)
            {
                return false;
            }
            if (!(rounds >= 1))
            {
                return false;
            }

            int size = (c + 32 - 1) / 32;
            int length = size;
            if (length < 14)
            {
                length = 14;
            }

            uint[] words = new uint[length];
            int index = 0;
            for (; index < size; index++)
            {
                words[index] = b[index];
            }
            if (index > 0 & c % 32 > 0)
            {
                words[index - 1] &= (1u << c % 32) - 1u;
            }
            for (; index < length; index++)
            {
                words[index] = 0u;
            }

            ShiftWordsLeft(ref a, words, length, CipherState.ScheduleWords, 14);
            return true;
        }

        public static bool DecryptBlock(ref MethodHolder a, uint[] b, int c)
        {
            DecimalHolder accumulator = new DecimalHolder();
            CipherState.InitializeStateOnce();
            CipherState.EnsureRoundKeys();
            int keyWords = CipherState.KeyWordCount;
            int blockWords = CipherState.BlockWordCount;
            int rounds = CipherState.RoundCount;
            int wordCount = (c + 32 - 1) / 32;
            if (wordCount < 14)
            {
                wordCount = 14;
            }

            uint[] words = new uint[wordCount];
            if (!CopyBitsToWords(ref words, b, c))
            {
                return false;
            }

            if (blockWords < 1)
            {
                throw new CryptographicException(errorMessage2);
            }

            // Between rounds a is reduced once. The first round skips this because a is
            // initialized from the first accumulator instead.
            for (int round = 0; round <= rounds - 1; round++)
            {
                if (round > 0)
                {
                    ReduceProjective(a);
                }

                for (int key = 0; key <= keyWords - 1; key++)
                {
                    int digit = 0;
                    for (int block = 0; block <= blockWords - 1; block++)
                    {
                        // For rounds = 5, round 0, block 1 and key 2, the bit index is 4 + 5 + 30
                        // = 39.
                        int bit = rounds - 1 - round + block * rounds + key * rounds * blockWords;
                        if (bit < wordCount * 32)
                        {
                            digit |= ((int)(words[bit / 32] >> bit % 32) & 1) << block;
                        }
                    }

                    // The top digit bit gives the sign. The remaining blockWords-1 bits index a
                    // slice of 1 << (blockWords-1) entries starting at key << (blockWords-1).
                    int sign = (digit >> blockWords - 1) - 1;
                    digit ^= sign;
                    digit &= (1 << blockWords - 1) - 1;
                    ProcessAccumulators(accumulator, CipherState.RoundKeys, key << blockWords - 1, 1 << blockWords - 1, digit);
                    ShiftAccumulator(accumulator, sign);

                    if (round <= 0 && key <= 0)
                    {
                        InitializeOperand(ref a, accumulator);
                    }
                    else
                    {
                        LadderDouble(ref a, accumulator);
                    }
                }
            }

            return true;
        }
    }
}
