/*
 * Modular arithmetic on multi-digit numbers with 32-bit digits stored least significant first,
 * sized to modulus.Length, for an odd modulus. ModAdd subtracts and HalveSum divides by two, and
 * the two inversion routines are built only from those plus comparisons. The two doubling routines
 * mix these with square, multiply and add helpers, passing two shared scratch numbers and a shift
 * through to the multiplies.
 */
using BigNumber5 = DataAccess.BigNumber2;
namespace DataAccess
{
	internal sealed partial class BinaryFieldOps
	{
		/// <summary>
		/// Despite its name, this computes left minus right mod modulus, for left and right below
		/// modulus. If left ≥ right it does a plain borrow subtraction; otherwise it computes left
		/// + modulus − right in one pass, where the dropped final carry and borrow cancel. Example:
		/// modulus 7, left 2, right 5 gives 2 + 7 − 5 = 4.
		/// </summary>
		public static void ModAdd(BigNumber5 left, BigNumber5 right, BigNumber5 modulus, ref BigNumber5 result)
		{
			uint carry = 0u;
			// Borrow is held as 0 or all ones (~0) and is only ever tested against zero.
			uint borrow = 0u;
			uint sum;
			uint digit;
			int index;
			if (CompareMagnitude(left, right, modulus) >= 0)
			{
				borrow = 0u;
				for (index = 0; index < modulus.Length; index++)
				{
					digit = right.Digits[index];
					if (borrow == 0u)
					{
						if (left.Digits[index] < digit)
						{
							borrow = ~borrow;
						}
						result.Digits[index] = left.Digits[index] - digit;
					}
					else
					{
						// With a borrow pending, equal digits keep it set because left − digit − 1
						// wraps; only a strictly larger left digit clears it.
						if (left.Digits[index] > digit)
						{
							borrow = 0u;
						}
						result.Digits[index] = left.Digits[index] - digit - 1u;
					}
				}
			}
			else
			{
				carry = 0u;
				borrow = 0u;
				for (index = 0; index < modulus.Length; index++)
				{
					// Adding the low 31 bits first keeps the partial sum from overflowing. The top
					// bits and bit 31 of that sum are then counted into carry (0 to 3), whose low
					// bit becomes the digit's bit 31 and whose high bit is the carry out. Example:
					// 0x80000000 + 0x80000000 gives carry 2, digit 0 and carry out 1.
					sum = (left.Digits[index] & 0x7FFFFFFFu) + (modulus.Digits[index] & 0x7FFFFFFFu) + carry;
					carry = (left.Digits[index] >> 31) + (modulus.Digits[index] >> 31) + (sum >> 31);
					sum = (sum & 0x7FFFFFFFu) | (carry << 31);
					carry >>= 1;
					digit = right.Digits[index];
					if (borrow == 0u)
					{
						if (sum < digit)
						{
							borrow = ~borrow;
						}
						result.Digits[index] = sum - digit;
					}
					else
					{
						if (sum > digit)
						{
							borrow = 0u;
						}
						result.Digits[index] = sum - digit - 1u;
					}
				}
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Halves value mod an odd modulus. An even value is shifted right across the digits, while
		/// an odd value first has modulus added so the sum becomes even. Example: modulus 7, value
		/// 3 gives (3 + 7) / 2 = 5, and 2·5 ≡ 3.
		/// </summary>
		public static void HalveSum(BigNumber5 value, BigNumber5 modulus, ref BigNumber5 result)
		{
			int index;
			uint carry;
			uint sum;
			if ((value.Digits[0] & 1u) == 0u)
			{
				for (index = 0; index < modulus.Length - 1; index++)
				{
					result.Digits[index] = (value.Digits[index] >> 1) | (value.Digits[index + 1] << 31);
				}
				result.Digits[modulus.Length - 1] = value.Digits[modulus.Length - 1] >> 1;
			}
			else
			{
				carry = 0u;
				for (index = 0; index < modulus.Length; index++)
				{
					sum = (value.Digits[index] & 0x7FFFFFFFu) + (modulus.Digits[index] & 0x7FFFFFFFu) + carry;
					carry = (value.Digits[index] >> 31) + (modulus.Digits[index] >> 31) + (sum >> 31);
					result.Digits[index] = (sum & 0x7FFFFFFFu) | (carry << 31);
					carry >>= 1;
				}
				// The carry out of the addition is parked one digit above modulus.Length so the
				// shift brings it into the top digit, so result needs room for that extra digit.
				result.Digits[modulus.Length] = carry;
				// Runs low to high, reading digit index + 1 before that digit is rewritten.
				for (index = 0; index < modulus.Length; index++)
				{
					result.Digits[index] = (result.Digits[index] >> 1) | (result.Digits[index + 1] << 31);
				}
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Binary inversion giving numerator / value mod modulus, for value coprime to the odd
		/// modulus. Each halving or subtraction applied to u or v is mirrored on x1 or x2, which
		/// keeps x1·value ≡ numerator·u, and likewise for v and x2. So whichever of u or v reaches
		/// one marks the x holding the quotient.
		/// </summary>
		public static void ModInverse(BigNumber5 numerator, BigNumber5 value, BigNumber5 modulus, ref BigNumber5 result)
		{
			BigNumber5 u = new BigNumber5();
			BigNumber5 v = new BigNumber5();
			BigNumber5 x1 = new BigNumber5();
			BigNumber5 x2 = new BigNumber5();
			BigNumber5.CopyFrom(ref u, value);
			BigNumber5.CopyFrom(ref v, modulus);
			BigNumber5.CopyFrom(ref x1, numerator);
			AssignFrom(ref x2, modulus);
			while (!IsOne(u, modulus) && !IsOne(v, modulus))
			{
				while ((u.Digits[0] & 1u) == 0u)
				{
					HalveSum(u, modulus, ref u);
					HalveSum(x1, modulus, ref x1);
				}
				while ((v.Digits[0] & 1u) == 0u)
				{
					HalveSum(v, modulus, ref v);
					HalveSum(x2, modulus, ref x2);
				}
				// The smaller of u and v is taken from the larger, so ModAdd on u and v always
				// takes its plain borrow path.
				if (CompareMagnitude(u, v, modulus) < 0)
				{
					ModAdd(v, u, modulus, ref v);
					ModAdd(x2, x1, modulus, ref x2);
				}
				else
				{
					ModAdd(u, v, modulus, ref u);
					ModAdd(x1, x2, modulus, ref x1);
				}
			}
			if (!IsOne(u, modulus))
			{
				BigNumber5.CopyFrom(ref result, x2);
			}
			else
			{
				BigNumber5.CopyFrom(ref result, x1);
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Same loop as ModInverse with x1 started at one, so the result is the plain inverse.
		/// Example: value 3, modulus 7 yields 5, since 3·5 = 15 ≡ 1.
		/// </summary>
		public static void ModInverseAlt(BigNumber5 value, BigNumber5 modulus, ref BigNumber5 result)
		{
			BigNumber5 u = new BigNumber5();
			BigNumber5 v = new BigNumber5();
			BigNumber5 x1 = new BigNumber5();
			BigNumber5 x2 = new BigNumber5();
			BigNumber5.CopyFrom(ref u, value);
			BigNumber5.CopyFrom(ref v, modulus);
			SetToOne(ref x1, modulus);
			AssignFrom(ref x2, modulus);
			while (!(IsOne(u, modulus) | IsOne(v, modulus)))
			{
				while ((u.Digits[0] & 1u) == 0u)
				{
					HalveSum(u, modulus, ref u);
					HalveSum(x1, modulus, ref x1);
				}
				while ((v.Digits[0] & 1u) == 0u)
				{
					HalveSum(v, modulus, ref v);
					HalveSum(x2, modulus, ref x2);
				}
				if (CompareMagnitude(u, v, modulus) < 0)
				{
					ModAdd(v, u, modulus, ref v);
					ModAdd(x2, x1, modulus, ref x2);
				}
				else
				{
					ModAdd(u, v, modulus, ref u);
					ModAdd(x1, x2, modulus, ref x1);
				}
			}
			if (!IsOne(u, modulus))
			{
				BigNumber5.CopyFrom(ref result, x2);
			}
			else
			{
				BigNumber5.CopyFrom(ref result, x1);
			}
			result.Length = modulus.Length;
		}

		/// <summary>
		/// Jacobian-form doubling with curve coefficient a, reading AddModulo as modular addition:
		/// M = 3x² + a·z⁴, Z' = 2yz, S = 4xy², X' = M² − 2S, Y' = M(S − X') − 8y⁴.
		/// </summary>
		public static void LadderStep(BigNumber5 x, BigNumber5 y, BigNumber5 z, BigNumber5 modulus, BigNumber5 coefficient, int shift, ref BigNumber5 resultX, ref BigNumber5 resultY, ref BigNumber5 resultZ)
		{
			// A zero-length x only clears resultX.Length; resultY and resultZ are not written.
			if (x.Length == 0)
			{
				resultX.Length = 0;
				return;
			}
			BigNumber5 temp1 = new BigNumber5();
			BigNumber5 temp2 = new BigNumber5();
			BigNumber5 temp3 = new BigNumber5();
			BigNumber5 temp4 = new BigNumber5();
			BigNumber5 scratch1 = new BigNumber5();
			BigNumber5 scratch2 = new BigNumber5();
			// A zero coefficient skips the two squarings and the multiply for a·z⁴, and temp1 is
			// instead set by AssignFrom before it is added into M.
			if (IsZero(coefficient, modulus))
			{
				AssignFrom(ref temp1, modulus);
			}
			else
			{
				ModularSquare(z, modulus, scratch1, scratch2, shift, ref temp1);
				ModularSquare(temp1, modulus, scratch1, scratch2, shift, ref temp3);
				ModularMultiply(coefficient, temp3, modulus, scratch1, scratch2, shift, ref temp1);
			}
			ModularSquare(x, modulus, scratch1, scratch2, shift, ref temp2);
			AddModulo(temp2, temp2, modulus, ref temp3);
			AddModulo(temp3, temp2, modulus, ref temp2);
			AddModulo(temp1, temp2, modulus, ref temp3);
			AddModulo(y, y, modulus, ref temp1);
			// resultZ = 2yz is taken from the original y and z before resultY is used as scratch
			// for 4y² and then 8y⁴.
			ModularMultiply(temp1, z, modulus, scratch1, scratch2, shift, ref resultZ);
			ModularSquare(temp1, modulus, scratch1, scratch2, shift, ref resultY);
			ModularMultiply(resultY, x, modulus, scratch1, scratch2, shift, ref temp4);
			ModularSquare(resultY, modulus, scratch1, scratch2, shift, ref temp1);
			// Halving 16y⁴ yields 8y⁴ without a further addition.
			HalveSum(temp1, modulus, ref resultY);
			ModularSquare(temp3, modulus, scratch1, scratch2, shift, ref temp1);
			AddModulo(temp4, temp4, modulus, ref temp2);
			// ModAdd subtracts here: resultX = M² − 2S, and the next line gives S − X'.
			ModAdd(temp1, temp2, modulus, ref resultX);
			ModAdd(temp4, resultX, modulus, ref temp1);
			ModularMultiply(temp1, temp3, modulus, scratch1, scratch2, shift, ref temp2);
			// The last value goes through temp1 because resultY still holds 8y⁴, which is an input
			// to this subtraction.
			ModAdd(temp2, resultY, modulus, ref temp1);
			BigNumber5.CopyFrom(ref resultY, temp1);
		}

		/// <summary>
		/// Same doubling specialised to coefficient −3, where 3x² − 3z⁴ is formed as 3(x − z²)(x +
		/// z²), using one multiply in place of the two squarings of z².
		/// </summary>
		public static void LadderDouble(BigNumber5 x, BigNumber5 y, BigNumber5 z, BigNumber5 modulus, int shift, ref BigNumber5 resultX, ref BigNumber5 resultY, ref BigNumber5 resultZ)
		{
			if (x.Length == 0)
			{
				resultX.Length = 0;
				return;
			}
			BigNumber5 temp1 = new BigNumber5();
			BigNumber5 temp2 = new BigNumber5();
			BigNumber5 temp3 = new BigNumber5();
			BigNumber5 temp4 = new BigNumber5();
			BigNumber5 scratch1 = new BigNumber5();
			BigNumber5 scratch2 = new BigNumber5();
			ModularSquare(z, modulus, scratch1, scratch2, shift, ref temp1);
			ModAdd(x, temp1, modulus, ref temp3);
			AddModulo(x, temp1, modulus, ref temp2);
			ModularMultiply(temp2, temp3, modulus, scratch1, scratch2, shift, ref temp1);
			// scratch1 briefly holds 2(x − z²)(x + z²) and is consumed on the next line before it
			// is passed again as a scratch buffer.
			AddModulo(temp1, temp1, modulus, ref scratch1);
			AddModulo(scratch1, temp1, modulus, ref temp3);
			AddModulo(y, y, modulus, ref temp1);
			ModularMultiply(temp1, z, modulus, scratch1, scratch2, shift, ref resultZ);
			ModularSquare(temp1, modulus, scratch1, scratch2, shift, ref resultY);
			ModularMultiply(resultY, x, modulus, scratch1, scratch2, shift, ref temp4);
			ModularSquare(resultY, modulus, scratch1, scratch2, shift, ref temp1);
			HalveSum(temp1, modulus, ref resultY);
			ModularSquare(temp3, modulus, scratch1, scratch2, shift, ref temp1);
			AddModulo(temp4, temp4, modulus, ref temp2);
			ModAdd(temp1, temp2, modulus, ref resultX);
			ModAdd(temp4, resultX, modulus, ref temp1);
			ModularMultiply(temp1, temp3, modulus, scratch1, scratch2, shift, ref temp2);
			ModAdd(temp2, resultY, modulus, ref temp1);
			BigNumber5.CopyFrom(ref resultY, temp1);
		}
	}
}
