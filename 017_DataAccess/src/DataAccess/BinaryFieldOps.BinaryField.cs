/*
 * Arithmetic on binary polynomial field elements held as arrays of 32-bit words, and
 * elliptic-curve point operations for y^2 + xy = x^3 + a·x^2 + b built on it. Products and squares
 * are formed at about double width and then passed to DispatchOperation with the modulus and
 * degree. Halving by the field variable (ShiftXorElement) drives the binary Euclid loops used for
 * division and inversion. The point routines combine these with XorInto wherever the curve
 * formulas add, and an x with Length 0 stands for the point at infinity.
 */
using BigNumber5 = DataAccess.BigNumber2;
namespace DataAccess
{
	internal sealed partial class BinaryFieldOps
	{
		/// <summary>
		/// Multiplies left by right bit by bit into result and then hands the product to DispatchOperation.
		/// </summary>
		public static void MultiplyElements(BigNumber5 left, BigNumber5 right, BigNumber5 modulus, int degree, ref BigNumber5 scratch, ref BigNumber5 result)
		{
			CopyValue(ref result, modulus);
			// Leaves room for left spread across twice its words plus one extra word for the bits
			// shifted out of scratch; the loop below clears these words because the product is
			// built by XOR accumulation.
			result.Length = (left.Length << 1) + 1;
			for (int index = 0; index < result.Length; index++)
			{
				result.Digits[index] = 0u;
			}

			BigNumber5.CopyFrom(ref scratch, left);
			uint mask = 1u;
			// Shift-and-add over GF(2): on pass b, scratch has been advanced b times and is XORed
			// in at word offset w for every word w of right with bit b set. For example, right =
			// 0b101 XORs scratch in on passes 0 and 2.
			for (int bit = 0; bit < 32; bit++)
			{
				for (int word = 0; word < right.Length; word++)
				{
					if ((right.Digits[word] & mask) != 0u)
					{
						// The loop runs over scratch's current Length, so any words that ShiftLeft
						// adds are included.
						for (int i = 0; i < scratch.Length; i++)
						{
							result.Digits[i + word] = result.Digits[i + word] ^ scratch.Digits[i];
						}
					}
				}
				BigNumber5.ShiftLeft(scratch);
				mask <<= 1;
			}

			DispatchOperation(ref result, modulus, degree);
		}

		/// <summary>
		/// Squares value by spreading each byte through the lookup table, then hands the result to DispatchOperation.
		/// </summary>
		public static void SquareElement(BigNumber5 value, BigNumber5 modulus, int degree, ref BigNumber5 result)
		{
			// Each input word becomes two output words, so the square is twice as long before
			// DispatchOperation is applied.
			result.Length = value.Length << 1;
			for (int index = 0; index < value.Length; index++)
			{
				// The low two bytes index RoundConstants, and the two entries are packed into the
				// lower and upper 16 bits of the even output word. The high two bytes fill the odd
				// word the same way.
				result.Digits[index << 1] = RoundConstants[value.Digits[index] & 255u]
					| RoundConstants[value.Digits[index] >> 8 & 255u] << 16;
				result.Digits[(index << 1) + 1] = RoundConstants[value.Digits[index] >> 16 & 255u]
					| RoundConstants[value.Digits[index] >> 24 & 255u] << 16;
			}

			DispatchOperation(ref result, modulus, degree);
		}

		/// <summary>
		/// Shifts value right by one bit, first adding the modulus when the lowest bit is set.
		/// </summary>
		public static void ShiftXorElement(BigNumber5 value, BigNumber5 modulus, ref BigNumber5 result)
		{
			int last = modulus.Length - 1;
			// Adding the modulus first when bit 0 is set makes the shift divide exactly, provided
			// the modulus has its low bit set; otherwise the value is even and is shifted as it
			// is.
			if ((value.Digits[0] & 1u) != 0u)
			{
				for (int index = 0; index < last; index++)
				{
					// Each word takes its upper 31 bits from itself and bit 0 of the next word as
					// its top bit; for example [0x3, 0x1] becomes [0x80000001, 0x0]. Ascending
					// order reads word index+1 before it is overwritten, so value and result may
					// share storage.
					result.Digits[index] = (value.Digits[index] ^ modulus.Digits[index]) >> 1
						| (value.Digits[index + 1] ^ modulus.Digits[index + 1]) << 31;
				}
				result.Digits[last] = (value.Digits[last] ^ modulus.Digits[last]) >> 1;
			}
			else
			{
				for (int index = 0; index < last; index++)
				{
					result.Digits[index] = value.Digits[index] >> 1
						| value.Digits[index + 1] << 31;
				}
				result.Digits[last] = value.Digits[last] >> 1;
			}
		}

		/// <summary>
		/// Divides numerator by denominator modulo the field polynomial.
		/// </summary>
		public static void MultiplyByPower(BigNumber5 numerator, BigNumber5 denominator, BigNumber5 modulus, ref BigNumber5 result)
		{
			BigNumber5 first = new BigNumber5();
			BigNumber5 second = new BigNumber5();
			BigNumber5 firstFactor = new BigNumber5();
			BigNumber5 secondFactor = new BigNumber5();
			BigNumber5.CopyFrom(ref first, denominator);
			BigNumber5.CopyFrom(ref second, modulus);
			BigNumber5.CopyFrom(ref firstFactor, numerator);
			// Widened to the modulus length so that ShiftXorElement, which loops over
			// modulus.Length words, touches every word of the factor.
			firstFactor.Length = modulus.Length;
			CopyValue(ref secondFactor, modulus);

			// Every step applied to first is mirrored on firstFactor, and likewise for second and
			// secondFactor. This keeps each number-to-factor relation fixed while first and second
			// shrink, until MatchesValue holds for one of them and its factor is the quotient.
			while (!MatchesValue(first, modulus) && !MatchesValue(second, modulus))
			{
				// Halve until odd so that the XOR step below always combines two odd values.
				while ((first.Digits[0] & 1u) == 0u)
				{
					ShiftXorElement(first, modulus, ref first);
					ShiftXorElement(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Digits[0] & 1u) == 0u)
				{
					ShiftXorElement(second, modulus, ref second);
					ShiftXorElement(secondFactor, modulus, ref secondFactor);
				}
				// The result of ComputeDegreeDifference picks which of the pair is replaced by
				// their sum; the other is kept.
				if (ComputeDegreeDifference(first, second, modulus) == 1)
				{
					XorInto(first, second, modulus, ref first);
					XorInto(firstFactor, secondFactor, modulus, ref firstFactor);
				}
				else
				{
					XorInto(second, first, modulus, ref second);
					XorInto(secondFactor, firstFactor, modulus, ref secondFactor);
				}
			}

			if (MatchesValue(first, modulus))
			{
				BigNumber5.CopyFrom(ref result, firstFactor);
			}
			else
			{
				BigNumber5.CopyFrom(ref result, secondFactor);
			}
		}

		/// <summary>
		/// Computes the inverse of value modulo the field polynomial.
		/// </summary>
		public static void ComputeSquarePowers(BigNumber5 value, BigNumber5 modulus, ref BigNumber5 result)
		{
			BigNumber5 first = new BigNumber5();
			BigNumber5 second = new BigNumber5();
			BigNumber5 firstFactor = new BigNumber5();
			BigNumber5 secondFactor = new BigNumber5();
			BigNumber5.CopyFrom(ref first, value);
			BigNumber5.CopyFrom(ref second, modulus);
			// Same loop as MultiplyByPower, except that firstFactor starts from AssignValue rather
			// than from a numerator.
			AssignValue(ref firstFactor, modulus);
			CopyValue(ref secondFactor, modulus);

			while (!MatchesValue(first, modulus) && !MatchesValue(second, modulus))
			{
				while ((first.Digits[0] & 1u) == 0u)
				{
					ShiftXorElement(first, modulus, ref first);
					ShiftXorElement(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Digits[0] & 1u) == 0u)
				{
					ShiftXorElement(second, modulus, ref second);
					ShiftXorElement(secondFactor, modulus, ref secondFactor);
				}
				if (ComputeDegreeDifference(first, second, modulus) == 1)
				{
					XorInto(first, second, modulus, ref first);
					XorInto(firstFactor, secondFactor, modulus, ref firstFactor);
				}
				else
				{
					XorInto(second, first, modulus, ref second);
					XorInto(secondFactor, firstFactor, modulus, ref secondFactor);
				}
			}

			if (MatchesValue(first, modulus))
			{
				BigNumber5.CopyFrom(ref result, firstFactor);
			}
			else
			{
				BigNumber5.CopyFrom(ref result, secondFactor);
			}
		}

		/// <summary>
		/// Adds the points (x1, y1) and (x2, y2); an empty x marks the point at infinity.
		/// </summary>
		public static void MultiplyPairs(BigNumber5 x1, BigNumber5 y1, BigNumber5 x2, BigNumber5 y2, BigNumber5 curveA, BigNumber5 modulus, int degree, ref BigNumber5 x3, ref BigNumber5 y3)
		{
			if (x2.Length == 0)
			{
				BigNumber5.CopyFrom(ref x3, x1);
				BigNumber5.CopyFrom(ref y3, y1);
				return;
			}
			if (x1.Length == 0)
			{
				BigNumber5.CopyFrom(ref x3, x2);
				BigNumber5.CopyFrom(ref y3, y2);
				return;
			}

			BigNumber5 sumX = new BigNumber5();
			BigNumber5 sumY = new BigNumber5();
			BigNumber5 slope = new BigNumber5();
			BigNumber5 scratch = new BigNumber5();

			// Equal x coordinates cannot use the chord slope, because x1 + x2 would be the
			// divisor. Equal y values mean the points are the same, so it doubles; otherwise the
			// points are opposite and the sum is infinity, with y3 left untouched.
			if (ComputeDegreeDifference(x1, x2, modulus) == 0)
			{
				if (ComputeDegreeDifference(y1, y2, modulus) == 0)
				{
					ReducePowerPair(x1, y1, curveA, modulus, degree, ref x3, ref y3);
				}
				else
				{
					x3.Length = 0;
				}
				return;
			}

			XorInto(x1, x2, modulus, ref sumX);
			XorInto(y1, y2, modulus, ref sumY);
			// slope = (y1 + y2) / (x1 + x2).
			MultiplyByPower(sumY, sumX, modulus, ref slope);
			// x3 = slope^2 + slope + x1 + x2 + a.
			SquareElement(slope, modulus, degree, ref x3);
			XorInto(x3, slope, modulus, ref x3);
			XorInto(x3, sumX, modulus, ref x3);
			XorInto(x3, curveA, modulus, ref x3);
			// sumX is reused to hold x1 + x3 once x3 is known, so that y3 = slope·(x1 + x3) + x3 +
			// y1.
			XorInto(x1, x3, modulus, ref sumX);
			MultiplyElements(slope, sumX, modulus, degree, ref scratch, ref y3);
			XorInto(y3, x3, modulus, ref y3);
			XorInto(y3, y1, modulus, ref y3);
		}

		/// <summary>
		/// Doubles the point (x, y); an empty or zero x gives the point at infinity.
		/// </summary>
		public static void ReducePowerPair(BigNumber5 x, BigNumber5 y, BigNumber5 curveA, BigNumber5 modulus, int degree, ref BigNumber5 x3, ref BigNumber5 y3)
		{
			if (x.Length == 0 || EqualsValue(x, modulus))
			{
				x3.Length = 0;
				return;
			}

			BigNumber5 slope = new BigNumber5();
			BigNumber5 temp = new BigNumber5();
			BigNumber5 scratch = new BigNumber5();

			// Tangent slope = x + y / x, then x3 = slope^2 + slope + a.
			MultiplyByPower(y, x, modulus, ref slope);
			XorInto(x, slope, modulus, ref slope);
			SquareElement(slope, modulus, degree, ref temp);
			XorInto(slope, temp, modulus, ref x3);
			XorInto(x3, curveA, modulus, ref x3);
			// y3 = x^2 + slope·x3 + x3; temp is reused for the product because its square has
			// already been folded into x3.
			SquareElement(x, modulus, degree, ref y3);
			MultiplyElements(slope, x3, modulus, degree, ref scratch, ref temp);
			XorInto(y3, temp, modulus, ref y3);
			XorInto(y3, x3, modulus, ref y3);
		}

		/// <summary>
		/// Checks whether y^2 + xy equals x^3 + curveA * x^2 + curveB.
		/// </summary>
		public static bool IsProductEqual(BigNumber5 x, BigNumber5 y, BigNumber5 curveA, BigNumber5 curveB, BigNumber5 modulus, int degree)
		{
			BigNumber5 square = new BigNumber5();
			BigNumber5 scratch = new BigNumber5();
			BigNumber5 product = new BigNumber5();
			BigNumber5 other = new BigNumber5();

			// The left side x^2·a + x^2·x + b is built in square, and the right side y^2 + xy in
			// other; the two are compared with ComputeDegreeDifference.
			SquareElement(x, modulus, degree, ref square);
			MultiplyElements(square, curveA, modulus, degree, ref scratch, ref product);
			MultiplyElements(square, x, modulus, degree, ref scratch, ref other);
			XorInto(product, other, modulus, ref square);
			XorInto(square, curveB, modulus, ref square);

			SquareElement(y, modulus, degree, ref other);
			MultiplyElements(y, x, modulus, degree, ref scratch, ref product);
			XorInto(product, other, modulus, ref other);

			return ComputeDegreeDifference(square, other, modulus) == 0;
		}

		/// <summary>
		/// Doubles the projective point (x, y, z).
		/// </summary>
		public static void ExpandPowerTable(BigNumber5 x, BigNumber5 y, BigNumber5 z, BigNumber5 curveA, BigNumber5 curveB, BigNumber5 modulus, int degree, ref BigNumber5 x3, ref BigNumber5 y3, ref BigNumber5 z3)
		{
			if (x.Length == 0)
			{
				x3.Length = 0;
				return;
			}

			BigNumber5 zFourth = new BigNumber5();
			BigNumber5 temp = new BigNumber5();
			BigNumber5 term = new BigNumber5();
			BigNumber5 scratch = new BigNumber5();

			// temp = z^2 and term = x^2, so z3 = x^2·z^2; temp is needed once more for z^4 before
			// it is reused.
			SquareElement(z, modulus, degree, ref temp);
			SquareElement(x, modulus, degree, ref term);
			MultiplyElements(temp, term, modulus, degree, ref scratch, ref z3);
			// x3 = x^4 + b·z^4, and term keeps b·z^4 for the y3 steps.
			SquareElement(term, modulus, degree, ref x3);
			SquareElement(temp, modulus, degree, ref zFourth);
			MultiplyElements(curveB, zFourth, modulus, degree, ref scratch, ref term);
			XorInto(x3, term, modulus, ref x3);

			SquareElement(y, modulus, degree, ref temp);
			// Builds temp = y^2 + a·z3 + b·z^4. When MatchesValue holds for curveA, z3 is added
			// without a multiplication; when EqualsValue holds, the a term is left out. zFourth
			// can be overwritten here because its use ended at the b·z^4 product.
			if (MatchesValue(curveA, modulus))
			{
				XorInto(temp, z3, modulus, ref temp);
			}
			else if (!EqualsValue(curveA, modulus))
			{
				MultiplyElements(curveA, z3, modulus, degree, ref scratch, ref zFourth);
				XorInto(temp, zFourth, modulus, ref temp);
			}

			XorInto(temp, term, modulus, ref temp);
			// y3 = x3·temp + b·z^4·z3.
			MultiplyElements(x3, temp, modulus, degree, ref scratch, ref y3);
			MultiplyElements(term, z3, modulus, degree, ref scratch, ref temp);
			XorInto(y3, temp, modulus, ref y3);
		}
	}
}
