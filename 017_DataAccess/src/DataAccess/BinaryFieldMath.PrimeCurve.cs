/*
 * Provides modular point arithmetic on BigNumber2 values, where a value whose Length is 0 is
 * treated as empty and is passed through or produced instead of raising an error.
 * ModularExponentiate drives the main path: it walks the scalar's bits from the top, combines an
 * accumulator with the two-coordinate input through ModularSquareAndMultiply, applies
 * LadderStepAlt or LadderStep, and at the end converts the three-coordinate accumulator back to
 * two coordinates with ModularPowerTable. ModularSquareAndReduce and ModularMultiplyStep are the
 * two-coordinate counterparts, which divide with DivideMod instead of carrying a third coordinate.
 * The remaining methods are thin wrappers over comparison, assignment and per-curve reduction
 * helpers.
 */
namespace DataAccess
{
    internal sealed partial class BinaryFieldMath
    {
        /// <summary>
        /// Combines a three-coordinate value (x1, y1, z1) with a two-coordinate value (x2, y2) and
        /// writes three coordinates. The second input has an implied third coordinate of one, which
        /// is why the x1-empty branch assigns one to resultZ instead of copying anything.
        /// </summary>
        public static void ModularSquareAndMultiply(BigNumber2 x1, BigNumber2 y1, BigNumber2 z1, BigNumber2 x2, BigNumber2 y2, BigNumber2 modulus, int size, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ)
        {
            if (x2.Length == 0)
            {
                BigNumber2.CopyFrom(ref resultX, x1);
                BigNumber2.CopyFrom(ref resultY, y1);
                BigNumber2.CopyFrom(ref resultZ, z1);
                return;
            }
            if (x1.Length == 0)
            {
                BigNumber2.CopyFrom(ref resultX, x2);
                BigNumber2.CopyFrom(ref resultY, y2);
                AssignOne(ref resultZ, modulus);
                return;
            }
            BigNumber2 temp = new BigNumber2();
            BigNumber2 h = new BigNumber2();
            BigNumber2 r = new BigNumber2();
            BigNumber2 work = new BigNumber2();
            BigNumber2 hCubed = new BigNumber2();
            BigNumber2 scratch1 = new BigNumber2();
            BigNumber2 scratch2 = new BigNumber2();
            // h starts as the single-operand MultiplyModulo of z1 and r as h times z1. Both are
            // then overwritten by AddMod results once x2 and y2 have been folded in, so they serve
            // as scratch before they take their final values.
            MultiplyModulo(z1, modulus, scratch1, scratch2, size, ref h);
            ModularReduce(h, z1, modulus, scratch1, scratch2, size, ref r);
            ModularReduce(h, x2, modulus, scratch1, scratch2, size, ref temp);
            AddMod(temp, x1, modulus, ref h);
            ModularReduce(r, y2, modulus, scratch1, scratch2, size, ref temp);
            AddMod(temp, y1, modulus, ref r);
            // When h is zero and r is not, only resultX.Length is cleared, and resultY and resultZ
            // keep whatever they held. When both are zero, the general formula is skipped and
            // LadderStepAlt is applied to (x2, y2, one).
            if (IsPrefixZero(h, modulus))
            {
                if (!IsPrefixZero(r, modulus))
                {
                    resultX.Length = 0;
                    return;
                }
                AssignOne(ref temp, modulus);
                LadderStepAlt(x2, y2, temp, modulus, size, ref resultX, ref resultY, ref resultZ);
                return;
            }
            // resultZ is written here from z1 and the final h. This must happen before the
            // AddWithCarry doubling further down overwrites h, or resultZ would use the wrong
            // value.
            ModularReduce(z1, h, modulus, scratch1, scratch2, size, ref resultZ);
            // work becomes MultiplyModulo of h, hCubed becomes that times h, and temp becomes work
            // times x1. temp is copied into work so that work can be added to itself into h while
            // temp is reused.
            MultiplyModulo(h, modulus, scratch1, scratch2, size, ref work);
            ModularReduce(work, h, modulus, scratch1, scratch2, size, ref hCubed);
            ModularReduce(work, x1, modulus, scratch1, scratch2, size, ref temp);
            BigNumber2.CopyFrom(ref work, temp);
            AddWithCarry(work, work, modulus, ref h);
            // resultX starts from MultiplyModulo of r and is combined through AddMod with h and
            // then with hCubed. resultY is formed from r times (work combined with resultX) and
            // hCubed times y1, so resultX must be final before those steps.
            MultiplyModulo(r, modulus, scratch1, scratch2, size, ref resultX);
            AddMod(resultX, h, modulus, ref temp);
            AddMod(temp, hCubed, modulus, ref resultX);
            AddMod(work, resultX, modulus, ref temp);
            ModularReduce(temp, r, modulus, scratch1, scratch2, size, ref work);
            ModularReduce(hCubed, y1, modulus, scratch1, scratch2, size, ref temp);
            AddMod(work, temp, modulus, ref resultY);
        }

        /// <summary>
        /// Two-coordinate step on one input. An empty x, or a y for which IsPrefixZero holds,
        /// yields an empty resultX and leaves resultY untouched. The numerator is built with
        /// AddWithCarry from MultiplyModulo(x) added to itself, then added to once more, then added
        /// to coefficient. The denominator is y added to itself, and DivideMod forms the slope from
        /// the two.
        /// </summary>
        public static void ModularMultiplyStep(BigNumber2 x, BigNumber2 y, BigNumber2 modulus, BigNumber2 coefficient, int size, ref BigNumber2 resultX, ref BigNumber2 resultY)
        {
            if (x.Length == 0 || IsPrefixZero(y, modulus))
            {
                resultX.Length = 0;
                return;
            }
            BigNumber2 first = new BigNumber2();
            BigNumber2 second = new BigNumber2();
            BigNumber2 slope = new BigNumber2();
            BigNumber2 scratch1 = new BigNumber2();
            BigNumber2 scratch2 = new BigNumber2();
            MultiplyModulo(x, modulus, scratch1, scratch2, size, ref first);
            AddWithCarry(first, first, modulus, ref second);
            AddWithCarry(second, first, modulus, ref slope);
            AddWithCarry(slope, coefficient, modulus, ref second);
            AddWithCarry(y, y, modulus, ref first);
            DivideMod(second, first, modulus, ref slope);
            // resultX combines MultiplyModulo of the slope with x added to itself. resultY
            // combines the slope times (x with resultX) with y, so resultX has to be written
            // first.
            MultiplyModulo(slope, modulus, scratch1, scratch2, size, ref first);
            AddWithCarry(x, x, modulus, ref second);
            AddMod(first, second, modulus, ref resultX);
            AddMod(x, resultX, modulus, ref first);
            ModularReduce(slope, first, modulus, scratch1, scratch2, size, ref second);
            AddMod(second, y, modulus, ref resultY);
        }

        /// <summary>
        /// Combines two two-coordinate values, and either one being empty returns the other
        /// unchanged. dx and dy are AddMod of the second input against the first. If dx is zero and
        /// dy is not, the result is empty. If both are zero, the work goes to ModularMultiplyStep,
        /// so DivideMod is never called with a zero dx.
        /// </summary>
        public static void ModularSquareAndReduce(BigNumber2 x1, BigNumber2 y1, BigNumber2 x2, BigNumber2 y2, BigNumber2 modulus, BigNumber2 coefficient, int size, ref BigNumber2 resultX, ref BigNumber2 resultY)
        {
            if (x1.Length == 0)
            {
                BigNumber2.CopyFrom(ref resultX, x2);
                BigNumber2.CopyFrom(ref resultY, y2);
                return;
            }
            if (x2.Length == 0)
            {
                BigNumber2.CopyFrom(ref resultX, x1);
                BigNumber2.CopyFrom(ref resultY, y1);
                return;
            }
            BigNumber2 temp = new BigNumber2();
            BigNumber2 dx = new BigNumber2();
            BigNumber2 dy = new BigNumber2();
            BigNumber2 slope = new BigNumber2();
            BigNumber2 scratch1 = new BigNumber2();
            BigNumber2 scratch2 = new BigNumber2();
            AddMod(x2, x1, modulus, ref dx);
            AddMod(y2, y1, modulus, ref dy);
            if (IsPrefixZero(dx, modulus))
            {
                if (!IsPrefixZero(dy, modulus))
                {
                    resultX.Length = 0;
                    return;
                }
                ModularMultiplyStep(x1, y1, modulus, coefficient, size, ref resultX, ref resultY);
                return;
            }
            DivideMod(dy, dx, modulus, ref slope);
            // dx is no longer needed after DivideMod, so it is reused for MultiplyModulo of the
            // slope and later for x1 combined with resultX.
            MultiplyModulo(slope, modulus, scratch1, scratch2, size, ref dx);
            AddMod(dx, x1, modulus, ref temp);
            AddMod(temp, x2, modulus, ref resultX);
            AddMod(x1, resultX, modulus, ref dx);
            ModularReduce(slope, dx, modulus, scratch1, scratch2, size, ref temp);
            AddMod(temp, y1, modulus, ref resultY);
        }

        /// <summary>
        /// Converts (x, y, z) to two coordinates using the ModInverseAlt result for z, its
        /// MultiplyModulo square, and the product of the two. resultX holds that product only
        /// briefly: resultY is computed from it first, and only then is resultX overwritten with x
        /// times the squared inverse. Swapping the last two calls would corrupt resultY. This
        /// method does not test z itself, so ModularExponentiate checks accZ before calling it.
        /// </summary>
        public static void ModularPowerTable(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 modulus, int size, ref BigNumber2 resultX, ref BigNumber2 resultY)
        {
            BigNumber2 inverse = new BigNumber2();
            BigNumber2 inverseSquared = new BigNumber2();
            BigNumber2 scratch1 = new BigNumber2();
            BigNumber2 scratch2 = new BigNumber2();
            ModInverseAlt(z, modulus, ref inverse);
            MultiplyModulo(inverse, modulus, scratch1, scratch2, size, ref inverseSquared);
            ModularReduce(inverse, inverseSquared, modulus, scratch1, scratch2, size, ref resultX);
            ModularReduce(y, resultX, modulus, scratch1, scratch2, size, ref resultY);
            ModularReduce(x, inverseSquared, modulus, scratch1, scratch2, size, ref resultX);
        }

        /// <summary>
        /// Processes scalar from its highest bit down. For each bit above bit 0 it combines the
        /// accumulator with (x, y) if the bit is set, or copies it unchanged if not, and then
        /// always applies the step routine. Bit 0 gets only the combine. For example, scalar 6 is
        /// binary 110, so BitLength gives 3. The loop handles bits 2 and 1 with two combines and
        /// two steps, and because bit 0 is clear no final combine runs.
        /// </summary>
        public static void ModularExponentiate(BigNumber2 x, BigNumber2 y, BigNumber2 modulus, BigNumber2 coefficient, BigNumber2 scalar, int size, ref BigNumber2 resultX, ref BigNumber2 resultY)
        {
            BigNumber2 accX = new BigNumber2();
            BigNumber2 accY = new BigNumber2();
            BigNumber2 accZ = new BigNumber2();
            BigNumber2 sumX = new BigNumber2();
            BigNumber2 sumY = new BigNumber2();
            BigNumber2 sumZ = new BigNumber2();
            // accX briefly holds the value made from 3 and coefficient. isMinusThree records
            // whether IsPrefixZero holds for it, which fixes LadderStepAlt or LadderStep for the
            // whole run. accX is then emptied so that the first combine takes its empty-input
            // branch and copies (x, y) with a third coordinate of one.
            AssignWithLowWord(ref accX, modulus, 3u);
            AddWithCarry(coefficient, accX, modulus, ref accX);
            bool isMinusThree = IsPrefixZero(accX, modulus);
            accX.Length = 0;
            int bit = BigNumber2.BitLength(scalar) - 1;
            while (bit >= 1)
            {
                if (BigNumber2.TestBit(scalar, bit))
                {
                    ModularSquareAndMultiply(accX, accY, accZ, x, y, modulus, size, ref sumX, ref sumY, ref sumZ);
                }
                else
                {
                    BigNumber2.CopyFrom(ref sumX, accX);
                    BigNumber2.CopyFrom(ref sumY, accY);
                    BigNumber2.CopyFrom(ref sumZ, accZ);
                }
                if (isMinusThree)
                {
                    LadderStepAlt(sumX, sumY, sumZ, modulus, size, ref accX, ref accY, ref accZ);
                }
                else
                {
                    LadderStep(sumX, sumY, sumZ, modulus, coefficient, size, ref accX, ref accY, ref accZ);
                }
                bit = bit - 1;
            }
            if (BigNumber2.TestBit(scalar, 0))
            {
                ModularSquareAndMultiply(accX, accY, accZ, x, y, modulus, size, ref sumX, ref sumY, ref sumZ);
                BigNumber2.CopyFrom(ref accX, sumX);
                BigNumber2.CopyFrom(ref accY, sumY);
                BigNumber2.CopyFrom(ref accZ, sumZ);
            }
            // An empty accumulator, or a third coordinate that tests as zero, is not passed to
            // ModularPowerTable for inversion. Instead the result is reported as empty:
            // resultX.Length is set to 0 and resultY is set by AssignZeroed.
            if (accX.Length != 0 && !IsPrefixZero(accZ, modulus))
            {
                ModularPowerTable(accX, accY, accZ, modulus, size, ref resultX, ref resultY);
            }
            else
            {
                resultX.Length = 0;
                AssignZeroed(ref resultY, modulus);
            }
        }

        /// <summary>
        /// Forms MultiplyModulo(x) times x, plus x times coefficientA, plus coefficientB, and
        /// compares that with MultiplyModulo(y). It returns true only when CompareWords reports the
        /// two as equal. sum is passed to AddWithCarry as both operand and result.
        /// </summary>
        public static bool IsModularResultZero(BigNumber2 x, BigNumber2 y, BigNumber2 coefficientA, BigNumber2 coefficientB, BigNumber2 modulus, int size)
        {
            BigNumber2 sum = new BigNumber2();
            BigNumber2 scratch1 = new BigNumber2();
            BigNumber2 scratch2 = new BigNumber2();
            BigNumber2 square = new BigNumber2();
            MultiplyModulo(x, modulus, scratch1, scratch2, size, ref sum);
            ModularReduce(sum, x, modulus, scratch1, scratch2, size, ref square);
            ModularReduce(x, coefficientA, modulus, scratch1, scratch2, size, ref sum);
            AddWithCarry(sum, square, modulus, ref sum);
            AddWithCarry(sum, coefficientB, modulus, ref sum);
            MultiplyModulo(y, modulus, scratch1, scratch2, size, ref square);
            return CompareWords(sum, square, modulus) == 0;
        }

        /// <summary>
        /// Delegates entirely to AssignZeroed.
        /// </summary>
        public static void AssignFrom(ref BigNumber2 target, BigNumber2 modulus)
        {
            AssignZeroed(ref target, modulus);
        }

        /// <summary>
        /// Delegates entirely to AssignOne.
        /// </summary>
        public static void AssignValue(ref BigNumber2 target, BigNumber2 modulus)
        {
            AssignOne(ref target, modulus);
        }

        /// <summary>
        /// Returns whatever IsPrefixZero reports for value against modulus, so no second value is
        /// compared.
        /// </summary>
        public static bool IsEqualTo(BigNumber2 value, BigNumber2 modulus)
        {
            bool result = IsPrefixZero(value, modulus);
            return result;
        }

        /// <summary>
        /// Returns AllWordsEqual of value and modulus, so no ordering comparison happens here.
        /// </summary>
        public static bool IsGreaterThan(BigNumber2 value, BigNumber2 modulus)
        {
            bool result = AllWordsEqual(value, modulus);
            return result;
        }

        public static int CompareValues(BigNumber2 first, BigNumber2 second, BigNumber2 modulus)
        {
            int result = CompareWords(first, second, modulus);
            return result;
        }

        /// <summary>
        /// Sets result.Length to modulus.Length and then XORs that many words. first.Words,
        /// second.Words and result.Words must each have at least modulus.Length entries, and any
        /// words in result beyond that count are left as they were. Each index is read before it is
        /// written, so result may share its word storage with first or second.
        /// </summary>
        public static void XorInto(BigNumber2 first, BigNumber2 second, BigNumber2 modulus, ref BigNumber2 result)
        {
            result.Length = modulus.Length;
            for (int index = 0; index < result.Length; index = index + 1)
            {
                result.Words[index] = first.Words[index] ^ second.Words[index];
            }
        }

        /// <summary>
        /// Chooses a reduction routine by curveId. Each of the five listed ids has its own helper
        /// that receives only value. Any other id falls back to PolynomialRemainder, which is the
        /// only branch that uses modulus. value is passed by ref but never reassigned here, so any
        /// change comes from the helper acting on it.
        /// </summary>
        public static void AssignFromWords(ref BigNumber2 value, BigNumber2 modulus, int curveId)
        {
            switch (curveId)
            {
                case 24838:
                    MixLow(value);
                    break;
                case 24839:
                    MixHigh(value);
                    break;
                case 24840:
                    MixLowWords(value);
                    break;
                case 24841:
                    MixMidWords(value);
                    break;
                case 24842:
                    ClearWords(value);
                    break;
                default:
                    PolynomialRemainder(value, modulus);
                    break;
            }
        }
    }
}
