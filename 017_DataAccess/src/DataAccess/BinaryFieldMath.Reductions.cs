/*
 * Reduction helpers for multi-word numbers held in BigNumber2 word arrays, least significant word
 * first. Process and RotateWords bring a double-width integer back to single width. They do this
 * by adding rearranged or shifted copies of the high words into the low words, then subtracting
 * the modulus until the sum is no longer greater. MixLow and MixHigh do the same kind of folding
 * with XOR instead of addition, so no carries occur. Every method works in place on the caller's
 * arrays. Scratch numbers passed in are overwritten.
 */
using DataAccess;

namespace DataAccess
{
    internal sealed partial class BinaryFieldMath
    {
        /// <summary>
        /// Expects value to have room for 24 words, and sum and term room for at least 12. The low
        /// twelve words seed sum. Each later term is a fixed arrangement of words 12 to 23 that is
        /// added or subtracted. The reduced result is copied back into value at the end.
        /// </summary>
        public static void Process(BigNumber2 value, BigNumber2 modulus, BigNumber2 sum, BigNumber2 term)
        {
            int index;

            // Words past Length may hold leftovers, so they are zeroed so they read as 0 in the
            // terms below.
            for (index = value.Length; index < 24; index++)
            {
                value.Words[index] = 0u;
            }

            sum.Length = 12;
            term.Length = 12;
            for (index = 0; index < 12; index++)
            {
                sum.Words[index] = value.Words[index];
            }

            term.Words[0] = 0u;
            term.Words[1] = 0u;
            term.Words[2] = 0u;
            term.Words[3] = 0u;
            term.Words[4] = value.Words[21];
            term.Words[5] = value.Words[22];
            term.Words[6] = value.Words[23];
            term.Words[7] = 0u;
            term.Words[8] = 0u;
            term.Words[9] = 0u;
            term.Words[10] = 0u;
            term.Words[11] = 0u;
            // The same term is added twice, which adds it with a factor of two without a shift.
            BigNumber2.Add(sum, term, sum);
            BigNumber2.Add(sum, term, sum);

            for (index = 0; index < 12; index++)
            {
                term.Words[index] = value.Words[index + 12];
            }
            BigNumber2.Add(sum, term, sum);

            term.Words[0] = value.Words[21];
            term.Words[1] = value.Words[22];
            term.Words[2] = value.Words[23];
            for (index = 3; index < 12; index++)
            {
                term.Words[index] = value.Words[index + 9];
            }
            BigNumber2.Add(sum, term, sum);

            term.Words[0] = 0u;
            term.Words[1] = value.Words[23];
            term.Words[2] = 0u;
            term.Words[3] = value.Words[20];
            for (index = 4; index < 12; index++)
            {
                term.Words[index] = value.Words[index + 8];
            }
            BigNumber2.Add(sum, term, sum);

            term.Words[0] = 0u;
            term.Words[1] = 0u;
            term.Words[2] = 0u;
            term.Words[3] = 0u;
            term.Words[4] = value.Words[20];
            term.Words[5] = value.Words[21];
            term.Words[6] = value.Words[22];
            term.Words[7] = value.Words[23];
            term.Words[8] = 0u;
            term.Words[9] = 0u;
            term.Words[10] = 0u;
            term.Words[11] = 0u;
            BigNumber2.Add(sum, term, sum);

            term.Words[0] = value.Words[20];
            term.Words[1] = 0u;
            term.Words[2] = 0u;
            term.Words[3] = value.Words[21];
            term.Words[4] = value.Words[22];
            term.Words[5] = value.Words[23];
            term.Words[6] = 0u;
            term.Words[7] = 0u;
            term.Words[8] = 0u;
            term.Words[9] = 0u;
            term.Words[10] = 0u;
            term.Words[11] = 0u;
            BigNumber2.Add(sum, term, sum);

            term.Words[0] = value.Words[23];
            for (index = 1; index < 12; index++)
            {
                term.Words[index] = value.Words[index + 11];
            }
            // Length is trimmed past high zero words before the comparison, so that IsGreaterThan
            // compares actual magnitudes.
            index = 11;
            while (index > 0 && term.Words[index] == 0u)
            {
                index--;
            }
            term.Length = index + 1;
            // When term exceeds sum, one modulus is added first so the subtraction cannot go below
            // zero. This keeps the value the same modulo the modulus.
            if (BigNumber2.IsGreaterThan(term, sum))
            {
                BigNumber2.Add(sum, modulus, sum);
            }
            BigNumber2.Subtract(sum, term, sum);

            term.Words[0] = 0u;
            term.Words[1] = value.Words[20];
            term.Words[2] = value.Words[21];
            term.Words[3] = value.Words[22];
            term.Words[4] = value.Words[23];
            for (index = 5; index < 12; index++)
            {
                term.Words[index] = 0u;
            }
            index = 11;
            while (index > 0 && term.Words[index] == 0u)
            {
                index--;
            }
            term.Length = index + 1;
            if (BigNumber2.IsGreaterThan(term, sum))
            {
                BigNumber2.Add(sum, modulus, sum);
            }
            BigNumber2.Subtract(sum, term, sum);

            term.Words[0] = 0u;
            term.Words[1] = 0u;
            term.Words[2] = 0u;
            term.Words[3] = value.Words[23];
            term.Words[4] = value.Words[23];
            for (index = 5; index < 12; index++)
            {
                term.Words[index] = 0u;
            }
            index = 11;
            while (index > 0 && term.Words[index] == 0u)
            {
                index--;
            }
            term.Length = index + 1;
            if (BigNumber2.IsGreaterThan(term, sum))
            {
                BigNumber2.Add(sum, modulus, sum);
            }
            BigNumber2.Subtract(sum, term, sum);

            // Sum is trimmed before the final loop, which subtracts the modulus until sum is no
            // longer greater than it.
            index = sum.Length - 1;
            while (index > 0 && sum.Words[index] == 0u)
            {
                index--;
            }
            sum.Length = index + 1;
            while (BigNumber2.IsGreaterThan(sum, modulus))
            {
                BigNumber2.Subtract(sum, modulus, sum);
            }

            BigNumber2.CopyFrom(ref value, sum);
        }

        /// <summary>
        /// Expects value to have room for 35 words. Each word of high combines two input words:
        /// word i is bits 9 and up of word i+16 joined with the low 9 bits of word i+17. So high is
        /// value shifted right by 16*32+9 = 521 bits.
        /// </summary>
        public static void RotateWords(BigNumber2 value, BigNumber2 modulus, BigNumber2 high)
        {
            int index;

            for (index = value.Length; index < 35; index++)
            {
                value.Words[index] = 0u;
            }

            high.Length = 17;
            for (index = 0; index < 17; index++)
            {
                high.Words[index] = value.Words[index + 16] >> 9 | value.Words[index + 17] << 23;
            }

            // Masking word 16 to its low 9 bits and clearing words 17 to 33 leaves only the low
            // 521 bits. Adding high to them folds the upper part back in.
            value.Words[16] &= 511u;
            for (index = 17; index < 34; index++)
            {
                value.Words[index] = 0u;
            }
            value.Length = 17;

            BigNumber2.Add(value, high, value);

            index = value.Length - 1;
            while (index > 0 && value.Words[index] == 0u)
            {
                index--;
            }
            value.Length = index + 1;

            while (BigNumber2.IsGreaterThan(value, modulus))
            {
                BigNumber2.Subtract(value, modulus, value);
            }
        }

        /// <summary>
        /// Folds bits above position 163 into the low six words with XOR. For example, bit 0 of
        /// word 6 (position 192) is XORed into positions 29, 32, 35 and 36, which is the bit
        /// position minus 163 plus 0, 3, 6 and 7. Input is read from words 0 to 10 only.
        /// </summary>
        public static void MixLow(BigNumber2 value)
        {
            int index;
            uint word;

            // The loop runs downward because word 10 also lands in word 6 through index-4. Word 6
            // is then folded on a later pass.
            for (index = 10; index >= 6; index--)
            {
                word = value.Words[index];
                value.Words[index - 6] ^= word << 29;
                value.Words[index - 5] ^= word << 4 ^ word << 3 ^ word ^ word >> 3;
                value.Words[index - 4] ^= word >> 28 ^ word >> 29;
            }

            // The bits of word 5 above its low 3 bits (5*32+3 = 163) are folded with the same
            // offsets. Then they are masked off.
            word = value.Words[5] >> 3;
            value.Words[0] ^= word << 7 ^ word << 6 ^ word << 3 ^ word;
            value.Words[1] ^= word >> 25 ^ word >> 26;
            value.Words[5] &= 7u;

            for (index = 6; index < value.Length; index++)
            {
                value.Words[index] = 0u;
            }
            value.Length = 6;
        }

        /// <summary>
        /// Folds bits above position 233 (7*32+9) into the low eight words with XOR. For example,
        /// bit 0 of word 8 (position 256) goes to positions 23 and 97, which is the position minus
        /// 233 plus 0 and 74.
        /// </summary>
        public static void MixHigh(BigNumber2 value)
        {
            int index;
            uint word;

            // The loop runs downward because words 12 to 15 reach words 8 to 11 through index-4.
            // Those words are folded on later passes.
            for (index = 15; index >= 8; index--)
            {
                word = value.Words[index];
                value.Words[index - 8] ^= word << 23;
                value.Words[index - 7] ^= word >> 9;
                value.Words[index - 5] ^= word << 1;
                value.Words[index - 4] ^= word >> 31;
            }

            // The bits of word 7 above its low 9 bits use the same offsets. Bit 9 of word 7 goes
            // to bit 0 of word 0 and to bit 10 of word 2.
            word = value.Words[7] >> 9;
            value.Words[0] ^= word;
            value.Words[2] ^= word << 10;
            value.Words[3] ^= word >> 22;
            value.Words[7] &= 511u;

            for (index = 8; index < value.Length; index++)
            {
                value.Words[index] = 0u;
            }
            value.Length = 8;
        }
    }
}
