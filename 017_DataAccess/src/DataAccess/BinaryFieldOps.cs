/*
 * Reduces a large multiword number modulo a given modulus by folding its high 32-bit digits back
 * onto its low digits with fixed word shifts, then subtracting the modulus until the result is no
 * greater than it. ProcessBlock takes up to 12 digits down to about 6, and ProcessBlockInverse
 * takes up to 14 digits down to about 7. Callers supply the modulus and two scratch numbers, sum
 * and term, which both methods overwrite, and the result replaces value.
 */
using BigNumber5 = DataAccess.BigNumber2;
namespace DataAccess {
    internal sealed partial class BinaryFieldOps
    {
        private static uint[] RoundConstants;

        public static void ProcessBlock(BigNumber5 value, BigNumber5 modulus, BigNumber5 sum, BigNumber5 term)
        {
            // Zeroes digits from the current length up to 12, so a shorter input reads as
            // zero-padded. This requires value.Digits to hold at least 12 entries.
            int index;
            for (index = value.Length; index < 12; index++)
                value.Digits[index] = 0U;

            sum.Digits[0] = value.Digits[0];
            sum.Digits[1] = value.Digits[1];
            sum.Digits[2] = value.Digits[2];
            sum.Digits[3] = value.Digits[3];
            sum.Digits[4] = value.Digits[4];
            sum.Digits[5] = value.Digits[5];
            sum.Length = 6;

            // Digits 6 and 7 are added twice, at word offsets 0 and 2.
            term.Digits[0] = value.Digits[6];
            term.Digits[1] = value.Digits[7];
            term.Digits[2] = value.Digits[6];
            term.Digits[3] = value.Digits[7];
            term.Length = 4;
            BigNumber5.Add(sum, term, sum);

            // Positions 0 and 1 are cleared because this term starts at offset 2. Digits 8 and 9
            // are added at offsets 2 and 4.
            term.Digits[0] = 0U;
            term.Digits[1] = 0U;
            term.Digits[2] = value.Digits[8];
            term.Digits[3] = value.Digits[9];
            term.Digits[4] = value.Digits[8];
            term.Digits[5] = value.Digits[9];
            term.Length = 6;
            BigNumber5.Add(sum, term, sum);

            // Digits 10 and 11 are added three times, at offsets 0, 2 and 4.
            term.Digits[0] = value.Digits[10];
            term.Digits[1] = value.Digits[11];
            term.Digits[2] = value.Digits[10];
            term.Digits[3] = value.Digits[11];
            term.Digits[4] = value.Digits[10];
            term.Digits[5] = value.Digits[11];
            term.Length = 6;
            BigNumber5.Add(sum, term, sum);

            // Drops leading zero digits but keeps at least one. For example, digits [5,0,0,0,0,0]
            // end with Length 1, so the comparison below sees the true size.
            index = sum.Length - 1;
            while (index > 0 && sum.Digits[index] == 0U)
                index--;
            sum.Length = index + 1;

            while (BigNumber5.IsGreaterThan(sum, modulus))
                BigNumber5.Subtract(sum, modulus, sum);

            BigNumber5.CopyFrom(ref value, sum);
        }

        public static void ProcessBlockInverse(
          BigNumber5 value,
          BigNumber5 modulus,
          BigNumber5 sum,
          BigNumber5 term)
        {
            int index;
            for (index = value.Length; index < 14; index++)
                value.Digits[index] = 0U;

            // Both scratch numbers start at seven digits, and the later steps overwrite all seven
            // positions of each.
            sum.Length = 7;
            term.Length = 7;
            sum.Digits[0] = value.Digits[0];
            sum.Digits[1] = value.Digits[1];
            sum.Digits[2] = value.Digits[2];
            sum.Digits[3] = value.Digits[3];
            sum.Digits[4] = value.Digits[4];
            sum.Digits[5] = value.Digits[5];
            sum.Digits[6] = value.Digits[6];

            // Digits 7 to 10 are added at offset 3.
            term.Digits[0] = 0U;
            term.Digits[1] = 0U;
            term.Digits[2] = 0U;
            term.Digits[3] = value.Digits[7];
            term.Digits[4] = value.Digits[8];
            term.Digits[5] = value.Digits[9];
            term.Digits[6] = value.Digits[10];
            BigNumber5.Add(sum, term, sum);

            // Positions 0 to 2 are still zero from the previous term, so digits 11 to 13 are added
            // at offset 3.
            term.Digits[3] = value.Digits[11];
            term.Digits[4] = value.Digits[12];
            term.Digits[5] = value.Digits[13];
            term.Digits[6] = 0U;
            BigNumber5.Add(sum, term, sum);

            // Digits 7 to 13 are subtracted at offset 0. If they exceed the running sum, the
            // modulus is added first so the subtraction cannot go negative.
            term.Digits[0] = value.Digits[7];
            term.Digits[1] = value.Digits[8];
            term.Digits[2] = value.Digits[9];
            term.Digits[3] = value.Digits[10];
            term.Digits[4] = value.Digits[11];
            term.Digits[5] = value.Digits[12];
            term.Digits[6] = value.Digits[13];

            index = term.Length - 1;
            while (index > 0 && term.Digits[index] == 0U)
                index--;
            term.Length = index + 1;
            if (BigNumber5.IsGreaterThan(term, sum))
                BigNumber5.Add(sum, modulus, sum);
            BigNumber5.Subtract(sum, term, sum);

            // Digits 11 to 13 are subtracted at offset 0, guarded by the same add-modulus step.
            term.Digits[0] = value.Digits[11];
            term.Digits[1] = value.Digits[12];
            term.Digits[2] = value.Digits[13];
            term.Digits[3] = 0U;
            term.Digits[4] = 0U;
            term.Digits[5] = 0U;
            term.Digits[6] = 0U;

            // The trim starts at index 2 because only positions 0 to 2 can be nonzero here.
            index = 2;
            while (index > 0 && term.Digits[index] == 0U)
                index--;
            term.Length = index + 1;
            if (BigNumber5.IsGreaterThan(term, sum))
                BigNumber5.Add(sum, modulus, sum);
            BigNumber5.Subtract(sum, term, sum);

            index = sum.Length - 1;
            while (index > 0 && sum.Digits[index] == 0U)
                index--;
            sum.Length = index + 1;

            while (BigNumber5.IsGreaterThan(sum, modulus))
                BigNumber5.Subtract(sum, modulus, sum);

            BigNumber5.CopyFrom(ref value, sum);
        }
    }
}
