using BigNumber5 = DataAccess.BigNumber2;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Arithmetic helpers for multi-word binary field values.
    /// </summary>
    internal sealed partial class BinaryFieldOps
    {

        /// <summary>
        /// Reduces an 18-word value in place to 9 words by folding the upper words
        /// back into the lower ones.
        /// </summary>
        public static void ReduceFieldFrom17(BigNumber5 b)
        {
            // Words 17 down to 9 are folded in descending order because folding word i also XORs
            // into word i-8, which for i = 17 is word 9; it must be changed before word 9 is
            // folded itself.
            int i, j;
            uint a;
            for (i = 17; i >= 9; i--)
            {
                a = b.Digits[i];
                // The left shifts 5, 10, 12 and 17 pair with the right shifts 27, 22, 20 and 15 on
                // the next line (32 minus each), so every bit of the folded word lands exactly
                // once across two words.
                b.Digits[i - 9] = b.Digits[i - 9] ^ (a << 5) ^ (a << 10) ^ (a << 12) ^ (a << 17);
                b.Digits[i - 8] = b.Digits[i - 8] ^ (a >> 27) ^ (a >> 22) ^ (a >> 20) ^ (a >> 15);
            }
            // After the loop, word 8 may still hold bits at position 27 and above. The result
            // keeps 8 * 32 + 27 = 283 bits, so those high bits are folded into word 0 as well.
            a = b.Digits[8] >> 27;
            b.Digits[0] = b.Digits[0] ^ a ^ (a << 5) ^ (a << 7) ^ (a << 12);
            b.Digits[8] &= 134217727; // 134217727 == 2 ^ 27 - 1
            // Only words up to the old Length are cleared, so words beyond it are left as they
            // were.
            for (j = 9; j < b.Length; j++)
                b.Digits[j] = 0;
            b.Length = 9;
        }
        
        /// <summary>
        /// Reduces a 26-word value in place to 13 words by folding the upper words
        /// back into the lower ones.
        /// </summary>
        public static void ReduceFieldFrom25(BigNumber5 b)
        {
            int i, j;
            uint a;
            // Folding word i reaches up to word i-10, so the descending order again folds each
            // word's new contents before that word is itself processed.
            for (i = 25; i >= 13; i--)
            {
                a = b.Digits[i];
                b.Digits[i - 13] = b.Digits[i - 13] ^ (a << 7);
                b.Digits[i - 12] = b.Digits[i - 12] ^ (a >> 25);
                // The shift by 30 into word i-11 and by 2 into word i-10 split one shifted copy
                // across a word boundary, in the same way as the shifts by 7 and 25 in the two
                // lines above.
                b.Digits[i - 11] = b.Digits[i - 11] ^ (a << 30);
                b.Digits[i - 10] = b.Digits[i - 10] ^ (a >> 2);
            }
            // Word 12 keeps 25 bits, so the value is 12 * 32 + 25 = 409 bits wide. The bits above
            // that are folded into word 0 and, shifted by 23, into word 2.
            a = b.Digits[12] >> 25;
            b.Digits[0] = b.Digits[0] ^ a;
            b.Digits[2] = b.Digits[2] ^ (a << 23);
            b.Digits[12] &= 33554431; // 33554431 == 2 ^ 25 - 1
            for (j = 13; j < b.Length; j++)
                b.Digits[j] = 0;
            b.Length = 13;
        }
        

        /// <summary>
        /// Reduces a 36-word value in place to 18 words by folding the upper words
        /// back into the lower ones.
        /// </summary>
        public static void ReduceFieldFrom35(BigNumber5 b)
        {
            int i, j;
            uint a;
            // Words 35 down to 18 are folded in descending order for the same reason as in the
            // 18-word reduction: word i-17 can still be at or above 18.
            for (i = 35; i >= 18; i--)
            {
                a = b.Digits[i];
                b.Digits[i - 18] = b.Digits[i - 18] ^ (a << 5) ^ (a << 7) ^ (a << 10) ^ (a << 15);
                b.Digits[i - 17] = b.Digits[i - 17] ^ (a >> 27) ^ (a >> 25) ^ (a >> 22) ^ (a >> 17);
            }
            // Word 17 keeps 27 bits, giving a 17 * 32 + 27 = 571 bit result.
            a = b.Digits[17] >> 27;
            b.Digits[0] = b.Digits[0] ^ a ^ (a << 2) ^ (a << 5) ^ (a << 10);
            b.Digits[17] &= 134217727; // 134217727 == 2 ^ 27 - 1
            for (j = 18; j < b.Length; j++)
                b.Digits[j] = 0;
            b.Length = 18;
        }

        /// <summary>
        /// Sets a ulint to 0.
        /// </summary>
        /// <param name="a">ulint to set to 0</param>
        public static void AssignFrom(ref BigNumber5 a, BigNumber5 b)
        {
            int i;
            a.Length = b.Length;
            for (i = 0; i < a.Length; i++)
                a.Digits[i] = 0;
        }

        /// <summary>
        /// Sets a ulint to 1.
        /// </summary>
        /// <param name="a">ulint to set to 1</param>
        public static void SetToOne(ref BigNumber5 a, BigNumber5 b)
        {
            int i;
            a.Length = b.Length;
            a.Digits[0] = 1;
            for (i = 1; i < a.Length; i++)
                a.Digits[i] = 0;
        }

        /// <summary>
        /// Sets a ulint to given number.
        /// </summary>
        /// <param name="a">ulint to set to value <b>number</b></param>
        public static void AssignSingleWord(ref BigNumber5 a, BigNumber5 b, uint number)
        {
            int i;
            a.Length = b.Length;
            a.Digits[0] = number;
            for (i = 1; i < a.Length; i++)
                a.Digits[i] = 0;
        }

        /// <summary>
        /// Determines whether a ulint is 1.
        /// </summary>
        /// <param name="a">ulint to check</param>
        /// <param name="b">ulint whose length gives the number of words to check</param>
        /// <returns>true if ulint a is 1, false otherwise</returns>
        public static bool IsOne(BigNumber5 a, BigNumber5 b)
        {
            int i;
            // Word 0 is read even when b.Length is 0.
            if (a.Digits[0] == 1)
            {
                for (i = 1; i < b.Length; i++)
                    if (a.Digits[i] != 0)
                        return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines is a ulint 0.
        /// </summary>
        /// <param name="a">ulint to check</param>
        /// <returns>true if ulint a is 0, false otherwise</returns>
        public static bool IsZero(BigNumber5 a, BigNumber5 b)
        {
            int i;
            for (i = 0; i < b.Length; i++)
            {
                if (a.Digits[i] != 0)
                    return false;
            }
            return true;
        }


        /// <summary>
        /// Calculates the <b>modular square</b> of a ulint.
        /// </summary>
        /// <param name="a">integer to square</param>
        public static void ModularSquare(BigNumber5 a, BigNumber5 b, BigNumber5 m, BigNumber5 mod, int s, ref BigNumber5 r)
        {
            ModularMultiply(a, a, b, m, mod, s, ref r);
        }


        public static void ModularMultiply(BigNumber5 b1, BigNumber5 b2, BigNumber5 m, BigNumber5 d, BigNumber5 n, int iterations, ref BigNumber5 a)
        {
            BigNumber5.Divide(b1, b2, ref a);
            ExecuteFieldOperation(ref a, m, d, n, iterations);
        }

        /// <summary>
        /// Reduces a ulint with the reduction selected by <b>operation</b> and pads it
        /// to the length of <b>b</b>.
        /// </summary>
        public static void ExecuteFieldOperation(ref BigNumber5 a, BigNumber5 b, BigNumber5 c, BigNumber5 d, int operation)
        {
            int i;
            switch (operation)
            {
                case 24833:
                    ProcessBlock(a, b, c, d);
                    break;
                case 24834:
                    ProcessBlockInverse(a, b, c, d);
                    break;
                case 24835:
                    Reduce(a, b, c, d);
                    break;
                case 24836:
                    CopyStateWords(a, b, c, d);
                    break;
                case 24837:
                    RotateStateWords(a, b, c);
                    break;
                default:
                    BigNumber5.ModPow(a, b, ref c);
                    BigNumber5.CopyFrom(ref a, c);
                    break;
            }
            // Words from a's length up to b's length are zeroed so the result always has b's
            // length. If a is longer, only Length is cut back and the higher words remain.
            for (i = a.Length; i < b.Length; i++)
                a.Digits[i] = 0;
            a.Length = b.Length;
        }

        /// <summary>
        /// Compares two ulints word by word from the most significant word.
        /// </summary>
        /// <param name="c">ulint whose length gives the number of words to compare</param>
        /// <returns>-1 if a is smaller than b, 1 if it is greater, 0 if they are equal</returns>
        public static int CompareMagnitude(BigNumber5 a, BigNumber5 b, BigNumber5 c)
        {
            int i;
            // Only the low c.Length words are compared, so higher words of a and b are ignored.
            for (i = c.Length - 1; i >= 0; i--)
            {
                if (a.Digits[i] != b.Digits[i])
                {
                    // The two words already differ here, so <= behaves as <.
                    if (a.Digits[i] <= b.Digits[i])
                        return -1;
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Adds two ulints and subtracts the modulus once if the sum is not smaller than it.
        /// </summary>
        /// <param name="a">first summand</param>
        /// <param name="b">second summand</param>
        /// <param name="m">modulus</param>
        /// <param name="r">result</param>
        public static void AddModulo(BigNumber5 a, BigNumber5 b, BigNumber5 m, ref BigNumber5 r)
        {
            uint carry, sum;
            int i;
            carry = 0;
            for (i = 0; i < m.Length; i++)
            {
                // Each word is split into its low 31 bits and its top bit, so the partial sum
                // never overflows a uint. For example, 0xFFFFFFFF + 0xFFFFFFFF with no carry gives
                // sum 0xFFFFFFFE and carry 1 + 1 + 1 = 3. The stored word is then 0xFFFFFFFE and
                // the next carry is 1.
                sum = (a.Digits[i] & 2147483647u) + (b.Digits[i] & 2147483647u) + carry;
                carry = (a.Digits[i] >> 31) + (b.Digits[i] >> 31) + (sum >> 31);
                r.Digits[i] = (sum & 2147483647u) | (carry << 31);
                carry >>= 1;
            }
            // The modulus is subtracted once, so the result is below m only when a + b < 2m. A
            // carry out of the top word means the sum exceeds m even if the compared words say
            // otherwise.
            if (carry != 0 || CompareMagnitude(r, m, m) >= 0)
            {
                carry = 0;
                for (i = 0; i < m.Length; i++)
                {
                    sum = m.Digits[i];
                    if (carry == 0)
                    {
                        if (r.Digits[i] < sum)
                            carry = 1;
                        r.Digits[i] -= sum;
                    }
                    else
                    {
                        // When the words are equal while a borrow is pending, the borrow stays
                        // set, because r - sum - 1 wraps around.
                        if (r.Digits[i] > sum)
                            carry = 0;
                        r.Digits[i] = r.Digits[i] - sum - 1;
                    }
                }
            }
            r.Length = m.Length;
        }
    }
}
