/*
 * Reduces a double-width number to a residue modulo b by folding its high 32-bit words back onto
 * its low half instead of dividing. RunRoundsShort takes up to 12 words down to 6, and
 * RunRoundsLong takes up to 14 words down to 7. Both zero-pad a first, use c as the running sum
 * and d as a scratch operand, and then subtract b repeatedly before handing c to CopyFrom with a
 * by ref. Words[0] is the least significant word.
 */
namespace DataAccess
{
    internal sealed partial class BinaryFieldMath
    {
        private static uint[] squareTable;

        /// <summary>
        /// The three added operands encode 2^192 ≡ 2^64 + 1 modulo b, so the sum is congruent to a
        /// only when b has that form. For example, a8 sits at 2^256 ≡ 2^64 + 2^128, which puts it
        /// at words 2 and 4. Both c and d are overwritten.
        /// </summary>
        public static void RunRoundsShort(BigNumber2 a, BigNumber2 b, BigNumber2 c, BigNumber2 d)
        {
            // Padding to 12 words lets the fixed indices below read zeros when a is shorter, so
            // a.Words must hold at least 12 entries.
            int num = a.Length;
            while (num < 12)
            {
                a.Words[num] = 0;
                num++;
            }
            c.Words[0] = a.Words[0];
            c.Words[1] = a.Words[1];
            c.Words[2] = a.Words[2];
            c.Words[3] = a.Words[3];
            c.Words[4] = a.Words[4];
            c.Words[5] = a.Words[5];
            c.Length = 6;
            d.Words[0] = a.Words[6];
            d.Words[1] = a.Words[7];
            d.Words[2] = a.Words[6];
            d.Words[3] = a.Words[7];
            d.Length = 4;
            BigNumber2.Add(c, d, c);
            d.Words[0] = 0;
            d.Words[1] = 0;
            d.Words[2] = a.Words[8];
            d.Words[3] = a.Words[9];
            d.Words[4] = a.Words[8];
            d.Words[5] = a.Words[9];
            d.Length = 6;
            BigNumber2.Add(c, d, c);
            d.Words[0] = a.Words[10];
            d.Words[1] = a.Words[11];
            d.Words[2] = a.Words[10];
            d.Words[3] = a.Words[11];
            d.Words[4] = a.Words[10];
            d.Words[5] = a.Words[11];
            d.Length = 6;
            BigNumber2.Add(c, d, c);
            // The additions can carry into a seventh word or leave leading zero words, so the
            // length is trimmed before the comparison with b.
            num = c.Length - 1;
            while (num > 0 && c.Words[num] == 0)
            {
                num--;
            }
            c.Length = num + 1;
            while (BigNumber2.IsGreaterThan(c, b))
            {
                BigNumber2.Subtract(c, b, c);
            }
            BigNumber2.CopyFrom(ref a, c);
        }

        /// <summary>
        /// Uses 2^224 ≡ 2^96 − 1 modulo b. Words 7 to 13 are added once shifted up by three words
        /// and subtracted once unshifted, and words 11 to 13 are subtracted a second time. For
        /// example, a11 at 2^352 is congruent to 2^96 − 1 − 2^128.
        /// </summary>
        public static void RunRoundsLong(BigNumber2 a, BigNumber2 b, BigNumber2 c, BigNumber2 d)
        {
            // a.Words must hold at least 14 entries, since indices up to 13 are read below.
            int num = a.Length;
            bool flag;
            while (num < 14)
            {
                a.Words[num] = 0;
                num++;
            }
            c.Length = 7;
            d.Length = 7;
            c.Words[0] = a.Words[0];
            c.Words[1] = a.Words[1];
            c.Words[2] = a.Words[2];
            c.Words[3] = a.Words[3];
            c.Words[4] = a.Words[4];
            c.Words[5] = a.Words[5];
            c.Words[6] = a.Words[6];
            d.Words[0] = 0;
            d.Words[1] = 0;
            d.Words[2] = 0;
            d.Words[3] = a.Words[7];
            d.Words[4] = a.Words[8];
            d.Words[5] = a.Words[9];
            d.Words[6] = a.Words[10];
            BigNumber2.Add(c, d, c);
            d.Words[3] = a.Words[11];
            d.Words[4] = a.Words[12];
            d.Words[5] = a.Words[13];
            d.Words[6] = 0;
            BigNumber2.Add(c, d, c);
            d.Words[0] = a.Words[7];
            d.Words[1] = a.Words[8];
            d.Words[2] = a.Words[9];
            d.Words[3] = a.Words[10];
            d.Words[4] = a.Words[11];
            d.Words[5] = a.Words[12];
            d.Words[6] = a.Words[13];
            num = d.Length - 1;
            while (num > 0 && d.Words[num] == 0)
            {
                num--;
            }
            d.Length = num + 1;
            // If d exceeds c, b is added first so that the subtraction cannot go below zero.
            flag = !BigNumber2.IsGreaterThan(d, c);
            if (!flag)
            {
                BigNumber2.Add(c, b, c);
            }
            BigNumber2.Subtract(c, d, c);
            d.Words[0] = a.Words[11];
            d.Words[1] = a.Words[12];
            d.Words[2] = a.Words[13];
            d.Words[3] = 0;
            d.Words[4] = 0;
            d.Words[5] = 0;
            d.Words[6] = 0;
            num = 2;
            // Only words 0 to 2 can be nonzero here, so trimming starts at index 2.
            while (num > 0 && d.Words[num] == 0)
            {
                num--;
            }
            d.Length = num + 1;
            flag = !BigNumber2.IsGreaterThan(d, c);
            if (!flag)
            {
                BigNumber2.Add(c, b, c);
            }
            BigNumber2.Subtract(c, d, c);
            // The length is trimmed again so that the final comparison with b uses the significant
            // words only.
            num = c.Length - 1;
            while (num > 0 && c.Words[num] == 0)
            {
                num--;
            }
            c.Length = num + 1;
            while (BigNumber2.IsGreaterThan(c, b))
            {
                BigNumber2.Subtract(c, b, c);
            }
            BigNumber2.CopyFrom(ref a, c);
        }
    }
}
