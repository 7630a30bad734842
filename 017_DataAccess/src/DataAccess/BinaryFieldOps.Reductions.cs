/*
 * Reduces oversized multiword values back into field range: a 24-word number modulo a 384-bit
 * prime, a value of up to 35 words modulo 2^521 − 1, and two binary-polynomial products modulo
 * x^163 + x^7 + x^6 + x^3 + 1 and x^233 + x^74 + 1. The prime-field routines fold high words onto
 * low ones with Add and Subtract, trim Length, then subtract the modulus while the value is above
 * it. The binary routines work in place with shifts and XORs, so there are no carries. Each
 * routine needs Digits arrays large enough for every word it touches.
 */
using BigNumber5 = DataAccess.BigNumber2;
namespace DataAccess
{
    internal sealed partial class BinaryFieldOps
    {
        /// <summary>
        /// Fast reduction of a value of at most 24 words. The word rearrangements are sums and
        /// differences that stay congruent to source only when modulus is 2^384 − 2^128 − 2^96 +
        /// 2^32 − 1; any other modulus gives a wrong residue. result and temp are caller-supplied
        /// scratch numbers. The reduced value ends up copied into source.
        /// </summary>
        public static void CopyStateWords(BigNumber5 source, BigNumber5 modulus, BigNumber5 result, BigNumber5 temp)
        {
            int idx;
            // Clears the words above Length so the fixed 24-word indexing below reads zeros, not
            // stale data; Digits must hold at least 24 words.
            for (idx = source.Length; idx < 24; idx++)
            {
                source.Digits[idx] = 0;
            }
            result.Length = 12;
            temp.Length = 12;
            result.Digits[0] = source.Digits[0];
            result.Digits[1] = source.Digits[1];
            result.Digits[2] = source.Digits[2];
            result.Digits[3] = source.Digits[3];
            result.Digits[4] = source.Digits[4];
            result.Digits[5] = source.Digits[5];
            result.Digits[6] = source.Digits[6];
            result.Digits[7] = source.Digits[7];
            result.Digits[8] = source.Digits[8];
            result.Digits[9] = source.Digits[9];
            result.Digits[10] = source.Digits[10];
            result.Digits[11] = source.Digits[11];
            temp.Digits[0] = 0;
            temp.Digits[1] = 0;
            temp.Digits[2] = 0;
            temp.Digits[3] = 0;
            temp.Digits[4] = source.Digits[21];
            temp.Digits[5] = source.Digits[22];
            temp.Digits[6] = source.Digits[23];
            temp.Digits[7] = 0;
            temp.Digits[8] = 0;
            temp.Digits[9] = 0;
            temp.Digits[10] = 0;
            temp.Digits[11] = 0;
            // The block with words 21 to 23 in positions 4 to 6 is added twice because it appears
            // with coefficient two in the congruence.
            BigNumber5.Add(result, temp, result);
            BigNumber5.Add(result, temp, result);
            temp.Digits[0] = source.Digits[12];
            temp.Digits[1] = source.Digits[13];
            temp.Digits[2] = source.Digits[14];
            temp.Digits[3] = source.Digits[15];
            temp.Digits[4] = source.Digits[16];
            temp.Digits[5] = source.Digits[17];
            temp.Digits[6] = source.Digits[18];
            temp.Digits[7] = source.Digits[19];
            temp.Digits[8] = source.Digits[20];
            temp.Digits[9] = source.Digits[21];
            temp.Digits[10] = source.Digits[22];
            temp.Digits[11] = source.Digits[23];
            BigNumber5.Add(result, temp, result);
            temp.Digits[0] = source.Digits[21];
            temp.Digits[1] = source.Digits[22];
            temp.Digits[2] = source.Digits[23];
            temp.Digits[3] = source.Digits[12];
            temp.Digits[4] = source.Digits[13];
            temp.Digits[5] = source.Digits[14];
            temp.Digits[6] = source.Digits[15];
            temp.Digits[7] = source.Digits[16];
            temp.Digits[8] = source.Digits[17];
            temp.Digits[9] = source.Digits[18];
            temp.Digits[10] = source.Digits[19];
            temp.Digits[11] = source.Digits[20];
            BigNumber5.Add(result, temp, result);
            temp.Digits[0] = 0;
            temp.Digits[1] = source.Digits[23];
            temp.Digits[2] = 0;
            temp.Digits[3] = source.Digits[20];
            temp.Digits[4] = source.Digits[12];
            temp.Digits[5] = source.Digits[13];
            temp.Digits[6] = source.Digits[14];
            temp.Digits[7] = source.Digits[15];
            temp.Digits[8] = source.Digits[16];
            temp.Digits[9] = source.Digits[17];
            temp.Digits[10] = source.Digits[18];
            temp.Digits[11] = source.Digits[19];
            BigNumber5.Add(result, temp, result);
            temp.Digits[1] = 0;
            temp.Digits[3] = 0;
            temp.Digits[4] = source.Digits[20];
            temp.Digits[5] = source.Digits[21];
            temp.Digits[6] = source.Digits[22];
            temp.Digits[7] = source.Digits[23];
            temp.Digits[8] = 0;
            temp.Digits[9] = 0;
            temp.Digits[10] = 0;
            temp.Digits[11] = 0;
            BigNumber5.Add(result, temp, result);
            temp.Digits[0] = source.Digits[20];
            temp.Digits[3] = source.Digits[21];
            temp.Digits[4] = source.Digits[22];
            temp.Digits[5] = source.Digits[23];
            temp.Digits[6] = 0;
            temp.Digits[7] = 0;
            temp.Digits[8] = 0;
            temp.Digits[9] = 0;
            temp.Digits[10] = 0;
            temp.Digits[11] = 0;
            BigNumber5.Add(result, temp, result);
            temp.Digits[0] = source.Digits[23];
            temp.Digits[1] = source.Digits[12];
            temp.Digits[2] = source.Digits[13];
            temp.Digits[3] = source.Digits[14];
            temp.Digits[4] = source.Digits[15];
            temp.Digits[5] = source.Digits[16];
            temp.Digits[6] = source.Digits[17];
            temp.Digits[7] = source.Digits[18];
            temp.Digits[8] = source.Digits[19];
            temp.Digits[9] = source.Digits[20];
            temp.Digits[10] = source.Digits[21];
            temp.Digits[11] = source.Digits[22];
            // Length is trimmed to the highest nonzero word, never below 1, before each comparison
            // so the comparison sees the real magnitude of temp.
            idx = 11;
            while (idx > 0 && temp.Digits[idx] == 0)
            {
                idx--;
            }
            temp.Length = idx + 1;
            // When temp exceeds result, adding the modulus once first keeps the difference from
            // going negative without changing the residue.
            if (BigNumber5.IsGreaterThan(temp, result))
            {
                BigNumber5.Add(result, modulus, result);
            }
            BigNumber5.Subtract(result, temp, result);
            // Word 0 is already zero from the previous block, so only words 1 to 4 need setting
            // here.
            temp.Digits[0] = 0;
            temp.Digits[1] = source.Digits[20];
            temp.Digits[2] = source.Digits[21];
            temp.Digits[3] = source.Digits[22];
            temp.Digits[4] = source.Digits[23];
            temp.Digits[5] = 0;
            temp.Digits[6] = 0;
            temp.Digits[7] = 0;
            temp.Digits[8] = 0;
            temp.Digits[9] = 0;
            temp.Digits[10] = 0;
            temp.Digits[11] = 0;
            idx = 11;
            while (idx > 0 && temp.Digits[idx] == 0)
            {
                idx--;
            }
            temp.Length = idx + 1;
            if (BigNumber5.IsGreaterThan(temp, result))
            {
                BigNumber5.Add(result, modulus, result);
            }
            BigNumber5.Subtract(result, temp, result);
            temp.Digits[1] = 0;
            temp.Digits[2] = 0;
            temp.Digits[3] = source.Digits[23];
            temp.Digits[4] = source.Digits[23];
            temp.Digits[5] = 0;
            temp.Digits[6] = 0;
            temp.Digits[7] = 0;
            temp.Digits[8] = 0;
            temp.Digits[9] = 0;
            temp.Digits[10] = 0;
            temp.Digits[11] = 0;
            idx = 11;
            while (idx > 0 && temp.Digits[idx] == 0)
            {
                idx--;
            }
            temp.Length = idx + 1;
            if (BigNumber5.IsGreaterThan(temp, result))
            {
                BigNumber5.Add(result, modulus, result);
            }
            BigNumber5.Subtract(result, temp, result);
            // The sums can leave result above the modulus. After trimming Length, repeated
            // subtraction brings it down.
            idx = result.Length - 1;
            while (idx > 0 && result.Digits[idx] == 0)
            {
                idx--;
            }
            result.Length = idx + 1;
            while (BigNumber5.IsGreaterThan(result, modulus))
            {
                BigNumber5.Subtract(result, modulus, result);
            }
            BigNumber5.CopyFrom(ref source, result);
        }

        /// <summary>
        /// Reduces value modulo 2^521 − 1 in place, using 2^521 ≡ 1: the bits from 521 upward are
        /// shifted down into temp and added to the low 521 bits. Example: value = 2^521 + 5 gives
        /// temp = 1, low part 5, sum 6, which is the residue. Digits must hold at least 35 words.
        /// </summary>
        public static void RotateStateWords(BigNumber5 value, BigNumber5 modulus, BigNumber5 temp)
        {
            int idx;
            for (idx = value.Length; idx < 35; idx++)
            {
                value.Digits[idx] = 0;
            }
            temp.Length = 17;
            for (idx = 0; idx < 17; idx++)
            {
                // Bit 521 is bit 9 of word 16, so each temp word joins the top 23 bits of one word
                // with the low 9 bits of the next.
                temp.Digits[idx] = value.Digits[idx + 16] >> 9 | value.Digits[idx + 17] << 23;
            }
            // Keeps only bits 512 to 520 of word 16, so value now holds just the low 521 bits.
            value.Digits[16] = value.Digits[16] & 0x1FF;

            for (idx = 17; idx < 34; idx++)
            {
                value.Digits[idx] = 0;
            }
            value.Length = 17;

            BigNumber5.Add(value, temp, value);
            idx = value.Length - 1;

            while (idx > 0 && value.Digits[idx] == 0)
            {
                idx--;
            }
            value.Length = idx + 1;
            // The sum can exceed the modulus. Subtracting while greater brings it into range.
            while (BigNumber5.IsGreaterThan(value, modulus))
            {
                BigNumber5.Subtract(value, modulus, value);
            }
        }

        /// <summary>
        /// Reduces a binary polynomial of up to 11 words, for example the product of two 163-bit
        /// polynomials, modulo x^163 + x^7 + x^6 + x^3 + 1 by XOR folding. The result fits in 6
        /// words with 3 bits in the top word.
        /// </summary>
        public static void ApplyLinearLayerLow(BigNumber5 value)
        {
            uint word;
            // Each high word moves down by 163 bits, which is 5 words plus 3 bits, and is XORed in
            // at offsets 0, 3, 6 and 7. Going from high to low matters: word 10 folds into word 6,
            // which the loop handles later.
            for (int idx = 10; idx >= 6; idx--)
            {
                word = value.Digits[idx];
                value.Digits[idx - 6] = value.Digits[idx - 6] ^ (word << 29);
                value.Digits[idx - 5] = value.Digits[idx - 5] ^ (word << 4) ^ (word << 3) ^ (word) ^ (word >> 3);
                value.Digits[idx - 4] = value.Digits[idx - 4] ^ (word >> 28) ^ (word >> 29);
            }
            // Bits 163 to 191 of word 5 still need folding. Example: only bit 163 set gives word
            // 1, and word 0 gets 0xC9, which is x^7 + x^6 + x^3 + 1.
            word = value.Digits[5] >> 3;
            value.Digits[0] = value.Digits[0] ^ (word << 7) ^ (word << 6) ^ (word << 3) ^ (word);
            value.Digits[1] = value.Digits[1] ^ (word >> 25) ^ (word >> 26);
            // Word 5 keeps its low 3 bits, bits 160 to 162, after its higher bits have been
            // folded.
            value.Digits[5] = value.Digits[5] & 7;
            for (int idx = 6; idx < value.Length; idx++)
            {
                value.Digits[idx] = 0;
            }
            value.Length = 0x6;
        }

        /// <summary>
        /// Reduces a binary polynomial of up to 16 words modulo x^233 + x^74 + 1 by XOR folding.
        /// The result fits in 8 words with 9 bits in the top word.
        /// </summary>
        public static void ApplyLinearLayerHigh(BigNumber5 value)
        {
            uint word;
            // 233 is 7 words plus 9 bits, so each word lands at offset 0 (words idx−8 and idx−7)
            // and offset 74 (words idx−5 and idx−4). The loop runs downward because word 15 folds
            // into word 11, which is handled later.
            for (int idx = 15; idx >= 8; idx--)
            {
                word = value.Digits[idx];
                value.Digits[idx - 8] = value.Digits[idx - 8] ^ (word << 23);
                value.Digits[idx - 7] = value.Digits[idx - 7] ^ (word >> 9);
                value.Digits[idx - 5] = value.Digits[idx - 5] ^ (word << 1);
                value.Digits[idx - 4] = value.Digits[idx - 4] ^ (word >> 31);
            }
            // Folds bits 233 to 255 of word 7. Example: only bit 233 set gives word 1, so word 0
            // gets bit 0 and word 2 gets bit 10, which is bit 74.
            word = value.Digits[7] >> 9;
            value.Digits[0] = value.Digits[0] ^ word;
            value.Digits[2] = value.Digits[2] ^ (word << 10);
            value.Digits[3] = value.Digits[3] ^ (word >> 22);
            value.Digits[7] = value.Digits[7] & 0x1FF;
            // The folded words above word 7 are cleared and Length is fixed at 8, even when the
            // top words are zero.
            for (int idx = 8; idx < value.Length; idx++)
            {
                value.Digits[idx] = 0;
            }
            value.Length = 0x8;
        }
    }
}
