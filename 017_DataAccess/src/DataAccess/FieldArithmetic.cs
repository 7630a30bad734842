/*
 * Scalar multiplication on points with 16-word field elements, built from point routines
 * (identity, doubling, mixed and cached addition, coordinate conversions) kept elsewhere in this
 * partial class. ScalarMultiplyBase recodes a 32-byte scalar into 64 signed radix-16 digits and
 * adds one row entry per digit, chosen by LadderStep, which reads every candidate entry.
 * DoubleScalarMultiply recodes two scalars into sparse odd signed digits with BitsToSignedDigits
 * and runs one shared double-and-add pass over both. The last helpers zero, set to one, copy and
 * bias the sixteen limbs of a field element.
 */
using DataAccess;

namespace DataAccess
{
    internal sealed partial class FieldArithmetic
    {
        /// <summary>
        /// Loads into point the table entry for digit, taken from row position, at magnitude
        /// |digit| and negated when digit is negative; digit is expected in [-8, 8], and 0 matches
        /// no entry, leaving whatever ResetPrecomputed put there.
        /// </summary>
        public static void LadderStep(ref IndexTriple point, int position, int digit)
        {
            IndexTriple negated = new IndexTriple();
            // Shifting the sign-extended 64-bit value right by 63 gives 1 for a negative digit and
            // 0 otherwise, without a branch.
            byte negative = (byte) ((ulong) (long) digit >> 63);
            // Absolute value without branching: for digit -3, -1 & -3 is -3, doubled is -6, and -3
            // - (-6) = 3; for a non-negative digit the mask is 0 and the digit is kept.
            uint absolute = (byte) (digit - ((-negative & digit) << 1));
            ResetPrecomputed(point);
            // Each row holds eight entries, so row position begins at position * 8, and offsets
            // 0..7 stand for magnitudes 1..8.
            position <<= 3;
            // (absolute ^ i) - 1 is -1 only when absolute equals i, so the unsigned shift by 31
            // yields 1 for the matching entry and 0 for the rest; all eight entries are passed to
            // SelectPrecomputed whatever the digit is.
            SelectPrecomputed(ref point, position, (int) ((uint) (((int) absolute ^ 1) - 1) >> 31));
            SelectPrecomputed(ref point, position + 1, (int) ((uint) (((int) absolute ^ 2) - 1) >> 31));
            SelectPrecomputed(ref point, position + 2, (int) ((uint) (((int) absolute ^ 3) - 1) >> 31));
            SelectPrecomputed(ref point, position + 3, (int) ((uint) (((int) absolute ^ 4) - 1) >> 31));
            SelectPrecomputed(ref point, position + 4, (int) ((uint) (((int) absolute ^ 5) - 1) >> 31));
            SelectPrecomputed(ref point, position + 5, (int) ((uint) (((int) absolute ^ 6) - 1) >> 31));
            SelectPrecomputed(ref point, position + 6, (int) ((uint) (((int) absolute ^ 7) - 1) >> 31));
            SelectPrecomputed(ref point, position + 7, (int) ((uint) (((int) absolute ^ 8) - 1) >> 31));
            // The negated form swaps Left and Middle and negates Right, and ConditionalMove gets
            // the sign flag so the negative case is chosen without branching.
            AssignFieldElement(negated.Left, point.Middle);
            AssignFieldElement(negated.Middle, point.Left);
            NegateFieldElement(ref negated.Right, point.Right);
            ConditionalMove(ref point, negated, negative);
        }

        /// <summary>
        /// Multiplies the fixed table point by the first 32 bytes of scalar, read little-endian,
        /// leaving the sum in result.
        /// </summary>
        public static void ScalarMultiplyBase(ref EntryHolder result, byte[] scalar)
        {
            int carry = default(int), index = default(int);
            int[] digits = new int[64];
            TextHolder completed = new TextHolder();
            IndexHolder projective = new IndexHolder();
            IndexTriple selected = new IndexTriple();
            // Shorter input throws; any bytes past the 32nd are never read.
            if (scalar.Length < 32)
            {
                throw new System.Security.Cryptography.CryptographicException(errorMessage);
            }
            // Each byte gives two nibbles, low nibble first, so digits[k] weighs 16^k.
            for (index = 0; index <= 31; index++)
            {
                digits[(2 * index)] = scalar[index] & 15;
                digits[(2 * index) + 1] = (scalar[index] & 255) >> 4 & 15;
            }
            carry = 0;
            // Recentres digits 0..62 into [-8, 7] and carries upward: 13 gives carry (13 + 8) >> 4
            // = 1 and digit 13 - 16 = -3, 7 gives carry 0, and 8 becomes -8 with carry 1.
            for (index = 0; index <= 62; index++)
            {
                digits[index] = digits[index] + carry;
                carry = digits[index] + 8;
                carry >>= 4;
                digits[index] = digits[index] - (carry << 4);
            }
            // The top digit takes the final carry without being recentred.
            digits[63] = digits[63] + carry;
            SetIdentity(result);
            // Odd digits come first; digits 2j and 2j+1 both use row j, and the odd one weighs 16
            // times more.
            for (index = 1; index < 64; index += 2)
            {
                LadderStep(ref selected, index >> 1, digits[index]);
                MixedAdd(ref completed, result, selected);
                CompletedToExtended(ref result, completed);
            }
            // One extended and three projective doublings multiply the partial sum by 16, giving
            // the odd digits their extra factor before the even digits are added.
            DoubleExtended(ref completed, result);
            CompletedToProjective(ref projective, completed);
            DoubleProjective(ref completed, projective);
            CompletedToProjective(ref projective, completed);
            DoubleProjective(ref completed, projective);
            CompletedToProjective(ref projective, completed);
            DoubleProjective(ref completed, projective);
            CompletedToExtended(ref result, completed);
            for (index = 0; index < 64; index += 2)
            {
                LadderStep(ref selected, index >> 1, digits[index]);
                MixedAdd(ref completed, result, selected);
                CompletedToExtended(ref result, completed);
            }
        }

        /// <summary>
        /// Expands scalar's 256 bits into digits, which needs at least 256 slots, then folds each
        /// set bit together with later bits up to six places above into one odd digit in [-15, 15],
        /// zeroing the bits it absorbs.
        /// </summary>
        public static void BitsToSignedDigits(ref int[] digits, byte[] scalar)
        {
            int index = default(int), width = default(int), carryIndex = default(int);
            // Bit k is bit k & 7 of byte k >> 3, so the order is little-endian both across and
            // within bytes.
            for (index = 0; index <= 255; index++)
            {
                digits[index] = 1 & scalar[index >> 3] >> (index & 7);
            }
            for (index = 0; index <= 255; index++)
            {
                if (digits[index] == 0)
                {
                    continue;
                }
                for (width = 1; width <= 6; width++)
                {
                    if (!(index + width < 256))
                    {
                        break;
                    }
                    if (digits[(index + width)] == 0)
                    {
                        continue;
                    }
                    // Starting bits 1 and 1 at index and index+1 give 1 + 2 = 3 and clear index+1;
                    // adding only even amounts to a starting 1 keeps every nonzero digit odd.
                    if (digits[index] + (digits[(index + width)] << width) <= 15)
                    {
                        digits[index] += digits[(index + width)] << width;
                        digits[(index + width)] = 0;
                    }
                    else if (digits[index] - (digits[(index + width)] << width) >= -15)
                    {
                        // For digit 13 and a set bit two places up, 13 + 4 = 17 is too large, so
                        // the digit becomes 9 and the 4 it lost is carried as 1 into index + 2.
                        digits[index] -= digits[(index + width)] << width;
                        // Carry propagation: set bits become 0 until the first clear bit, which
                        // becomes 1, so later positions still hold only 0 or 1.
                        for (carryIndex = index + width; carryIndex <= 255; carryIndex++)
                        {
                            if (digits[carryIndex] == 0)
                            {
                                digits[carryIndex] = 1;
                                break;
                            }
                            digits[carryIndex] = 0;
                        }
                    }
                    else
                    {
                        // Neither sum nor difference stays within 15, so this digit is final.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Computes first times point plus second times the entries in precomputedPoints, with both
        /// scalars recoded to odd signed digits and sharing one doubling per position; it branches
        /// on digit values.
        /// </summary>
        public static void DoubleScalarMultiply(ref IndexHolder result, byte[] first, EntryHolder point, byte[] second)
        {
            int[] firstDigits = new int[256];
            int[] secondDigits = new int[256];
            AssemblyHolder[] cached = new AssemblyHolder[8];
            int index;
            for (index = 0; index < 8; index++)
            {
                cached[index] = new AssemblyHolder();
            }
            TextHolder completed = new TextHolder();
            EntryHolder current = new EntryHolder();
            EntryHolder doubled = new EntryHolder();
            BitsToSignedDigits(ref firstDigits, first);
            BitsToSignedDigits(ref secondDigits, second);
            // Fills cached with point, 3 point, ..., 15 point: cached[k] is cached[k-1] plus the
            // doubled point, so cached[k] holds (2k + 1) times point.
            ExtendedToCached(ref cached[0], point);
            DoubleExtended(ref completed, point);
            CompletedToExtended(ref doubled, completed);
            AddCached(ref completed, doubled, cached[0]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[1], current);
            AddCached(ref completed, doubled, cached[1]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[2], current);
            AddCached(ref completed, doubled, cached[2]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[3], current);
            AddCached(ref completed, doubled, cached[3]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[4], current);
            AddCached(ref completed, doubled, cached[4]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[5], current);
            AddCached(ref completed, doubled, cached[5]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[6], current);
            AddCached(ref completed, doubled, cached[6]);
            CompletedToExtended(ref current, completed);
            ExtendedToCached(ref cached[7], current);
            SetProjectiveIdentity(result);
            // Skips the leading positions where both digits are zero; if every digit is zero,
            // index ends at -1 and result stays the identity.
            for (index = 255; index >= 0; index--)
            {
                if (firstDigits[index] != 0 || secondDigits[index] != 0)
                {
                    break;
                }
            }
            for (; index >= 0; index--)
            {
                DoubleProjective(ref completed, result);
                if (firstDigits[index] > 0)
                {
                    CompletedToExtended(ref current, completed);
                    // An odd digit d maps to entry d >> 1: d = 5 uses cached[2], which holds 5
                    // times point, and d = -5 subtracts that same entry.
                    AddCached(ref completed, current, cached[firstDigits[index] >> 1]);
                }
                else if (firstDigits[index] < 0)
                {
                    CompletedToExtended(ref current, completed);
                    SubtractCached(ref completed, current, cached[-firstDigits[index] >> 1]);
                }
                if (secondDigits[index] > 0)
                {
                    CompletedToExtended(ref current, completed);
                    // The second scalar uses the same digit-to-entry mapping, but against the
                    // precomputedPoints table instead of cached.
                    MixedAdd(ref completed, current, precomputedPoints[secondDigits[index] >> 1]);
                }
                else if (secondDigits[index] < 0)
                {
                    CompletedToExtended(ref current, completed);
                    MixedSubtract(ref completed, current, precomputedPoints[-secondDigits[index] >> 1]);
                }
                // Stores the position's sum back in projective form, the form DoubleProjective
                // takes at the next position.
                CompletedToProjective(ref result, completed);
            }
        }

        /// <summary>
        /// Sets all sixteen limbs to zero.
        /// </summary>
        public static void SetZero(UIntBlock element)
        {
            element.Word1 = 0u;
            element.Word2 = 0u;
            element.Word3 = 0u;
            element.Word4 = 0u;
            element.Word5 = 0u;
            element.Word6 = 0u;
            element.Word7 = 0u;
            element.Word8 = 0u;
            element.Word9 = 0u;
            element.Word10 = 0u;
            element.Word11 = 0u;
            element.Word12 = 0u;
            element.Word13 = 0u;
            element.Word14 = 0u;
            element.Word15 = 0u;
            element.Word16 = 0u;
        }

        /// <summary>
        /// Word1 is the only nonzero limb, so it is the lowest.
        /// </summary>
        public static void SetOne(UIntBlock element)
        {
            element.Word1 = 1u;
            element.Word2 = 0u;
            element.Word3 = 0u;
            element.Word4 = 0u;
            element.Word5 = 0u;
            element.Word6 = 0u;
            element.Word7 = 0u;
            element.Word8 = 0u;
            element.Word9 = 0u;
            element.Word10 = 0u;
            element.Word11 = 0u;
            element.Word12 = 0u;
            element.Word13 = 0u;
            element.Word14 = 0u;
            element.Word15 = 0u;
            element.Word16 = 0u;
        }

        /// <summary>
        /// Copies all sixteen limbs from source into target.
        /// </summary>
        public static void Copy(ref UIntBlock target, UIntBlock source)
        {
            target.Word1 = source.Word1;
            target.Word2 = source.Word2;
            target.Word3 = source.Word3;
            target.Word4 = source.Word4;
            target.Word5 = source.Word5;
            target.Word6 = source.Word6;
            target.Word7 = source.Word7;
            target.Word8 = source.Word8;
            target.Word9 = source.Word9;
            target.Word10 = source.Word10;
            target.Word11 = source.Word11;
            target.Word12 = source.Word12;
            target.Word13 = source.Word13;
            target.Word14 = source.Word14;
            target.Word15 = source.Word15;
            target.Word16 = source.Word16;
        }

        /// <summary>
        /// Adds factor times 268435455, which is 2^28 - 1, to every limb; with factor 2, Word1
        /// grows by 536870910.
        /// </summary>
        public static void Bias(ref UIntBlock element, uint factor)
        {
            uint scaled = 268435455u * factor;
            element.Word1 += scaled;
            element.Word2 += scaled;
            element.Word3 += scaled;
            element.Word4 += scaled;
            element.Word5 += scaled;
            element.Word6 += scaled;
            element.Word7 += scaled;
            element.Word8 += scaled;
            element.Word9 += scaled;
            // Word9 alone is lowered by factor again, so with factor 2 it grows by 536870908
            // instead.
            element.Word9 -= factor;
            element.Word10 += scaled;
            element.Word11 += scaled;
            element.Word12 += scaled;
            element.Word13 += scaled;
            element.Word14 += scaled;
            element.Word15 += scaled;
            element.Word16 += scaled;
        }
    }
}
