/*
 * Arithmetic on binary polynomials stored as 32-bit word arrays in BigNumber2, reduced against a
 * modulus polynomial, plus curve-point formulas built on top of it. PolynomialRemainder reduces in
 * place. MultiplyRecursive and Square build a double-width product and pass it to AssignFromWords
 * with degree. HalveInField drives the two binary-Euclid style loops used for division.
 * KaratsubaCombine and KaratsubaMultiply chain these calls into point formulas for y² + xy = x³ +
 * a·x² + b, which VerifyProduct checks; an x of Length 0 acts as the neutral point.
 */
namespace DataAccess
{
	internal sealed partial class BinaryFieldMath
	{
		/// <summary>
		/// Long division over GF(2): the modulus is shifted up to align with the value's top bit,
		/// XORed in whenever the aligned bit of value is set, and shifted down one bit per step.
		/// For example, with BitLength(value) 10 and BitLength(modulus) 4, shift is 6, the loop
		/// tests bits 9 down to 4, and the final test at bit 3 uses the modulus back in its
		/// original position.
		/// </summary>
		public static void PolynomialRemainder(BigNumber2 value, BigNumber2 modulus)
		{
			BigNumber2 shifted = new BigNumber2();
			int modulusBits = BigNumber2.BitLength(modulus);
			int shift = BigNumber2.BitLength(value) - modulusBits;
			// A negative shift means value is already shorter than the modulus, so only the Length
			// change below applies.
			if (shift >= 0)
			{
				BigNumber2.ShiftLeftBits(modulus, shift, shifted);
				for (int bit = shift; bit >= 1; bit--)
				{
					if (BigNumber2.TestBit(value, bit + modulusBits - 1))
					{
						for (int i = 0; i < shifted.Length; i++)
						{
							value.Words[i] = value.Words[i] ^ shifted.Words[i];
						}
					}
					BigNumber2.ShiftRightBits(shifted, 1);
				}
				if (BigNumber2.TestBit(value, modulusBits - 1))
				{
					for (int i = 0; i < shifted.Length; i++)
					{
						value.Words[i] = value.Words[i] ^ shifted.Words[i];
					}
				}
			}
			// Trims to the modulus word count even when no reduction ran, so high words beyond it
			// are dropped from view.
			value.Length = modulus.Length;
		}

		/// <summary>
		/// Carry-less schoolbook product, bit-sliced: on round b, shifted holds left shifted by b
		/// bits and is XORed in at word offset w for every word w of right whose bit b is set.
		/// </summary>
		public static void MultiplyRecursive(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, int degree, ref BigNumber2 shifted, ref BigNumber2 product)
		{
			AssignFrom(ref product, modulus);
			// Two words per input word plus one more, because shifted can spill into an extra word
			// by round 31 and is added at offsets up to right's top word.
			product.Length = (left.Length << 1) + 1;
			for (int i = 0; i < product.Length; i++)
			{
				product.Words[i] = 0u;
			}
			BigNumber2.CopyFrom(ref shifted, left);
			uint mask = 1u;
			for (int bit = 0; bit < 32; bit++)
			{
				for (int word = 0; word < right.Length; word++)
				{
					if ((right.Words[word] & mask) != 0u)
					{
						for (int i = 0; i < shifted.Length; i++)
						{
							product.Words[i + word] = product.Words[i + word] ^ shifted.Words[i];
						}
					}
				}
				BigNumber2.ShiftLeftOne(shifted);
				mask <<= 1;
			}
			// The raw double-width product is then handed to AssignFromWords with the field
			// degree.
			AssignFromWords(ref product, modulus, degree);
		}

		/// <summary>
		/// A carry-less square has no cross terms, so each input byte maps independently through
		/// squareTable to 16 output bits, and every input word fills two output words.
		/// </summary>
		public static void Square(BigNumber2 value, BigNumber2 modulus, int degree, ref BigNumber2 result)
		{
			result.Length = value.Length << 1;
			for (int i = 0; i < value.Length; i++)
			{
				result.Words[i << 1] = squareTable[value.Words[i] & 0xFF] | (squareTable[(value.Words[i] >> 8) & 0xFF] << 16);
				result.Words[(i << 1) + 1] = squareTable[(value.Words[i] >> 16) & 0xFF] | (squareTable[(value.Words[i] >> 24) & 0xFF] << 16);
			}
			AssignFromWords(ref result, modulus, degree);
		}

		/// <summary>
		/// Divides by x modulo the polynomial: an odd value is XORed with the modulus first, then
		/// the words are shifted right one bit with carry from the next word. Callers pass the same
		/// object as value and result; this works because word i is written only after words i and
		/// i+1 have been read.
		/// </summary>
		public static void HalveInField(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 result)
		{
			int last = modulus.Length - 1;
			if ((value.Words[0] & 1u) != 0u)
			{
				for (int i = 0; i < last; i++)
				{
					result.Words[i] = ((value.Words[i] ^ modulus.Words[i]) >> 1) | ((value.Words[i + 1] ^ modulus.Words[i + 1]) << 31);
				}
				result.Words[last] = (value.Words[last] ^ modulus.Words[last]) >> 1;
			}
			else
			{
				for (int i = 0; i < last; i++)
				{
					result.Words[i] = (value.Words[i] >> 1) | (value.Words[i + 1] << 31);
				}
				result.Words[last] = value.Words[last] >> 1;
			}
		}

		/// <summary>
		/// Binary-Euclid loop: first and second start as denominator and modulus. Each is halved
		/// until even bits are gone, applying the same halving to its paired factor. The one that
		/// CompareValues ranks higher then absorbs the other, again mirrored on the factors. The
		/// loop ends when IsGreaterThan holds for either side, and that side's factor is returned.
		/// </summary>
		public static void MultiplyModulo(BigNumber2 numerator, BigNumber2 denominator, BigNumber2 modulus, ref BigNumber2 result)
		{
			BigNumber2 first = new BigNumber2();
			BigNumber2 second = new BigNumber2();
			BigNumber2 firstFactor = new BigNumber2();
			BigNumber2 secondFactor = new BigNumber2();
			BigNumber2.CopyFrom(ref first, denominator);
			BigNumber2.CopyFrom(ref second, modulus);
			BigNumber2.CopyFrom(ref firstFactor, numerator);
			firstFactor.Length = modulus.Length;
			AssignFrom(ref secondFactor, modulus);
			while (!IsGreaterThan(first, modulus) && !IsGreaterThan(second, modulus))
			{
				while ((first.Words[0] & 1u) == 0u)
				{
					HalveInField(first, modulus, ref first);
					HalveInField(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Words[0] & 1u) == 0u)
				{
					HalveInField(second, modulus, ref second);
					HalveInField(secondFactor, modulus, ref secondFactor);
				}
				if (CompareValues(first, second, modulus) == 1)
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
			if (IsGreaterThan(first, modulus))
			{
				BigNumber2.CopyFrom(ref result, firstFactor);
			}
			else
			{
				BigNumber2.CopyFrom(ref result, secondFactor);
			}
		}

		/// <summary>
		/// Same loop as MultiplyModulo, except firstFactor is seeded by AssignValue from the
		/// modulus rather than from a caller's numerator.
		/// </summary>
		public static void MultiplyInField(BigNumber2 value, BigNumber2 modulus, ref BigNumber2 result)
		{
			BigNumber2 first = new BigNumber2();
			BigNumber2 second = new BigNumber2();
			BigNumber2 firstFactor = new BigNumber2();
			BigNumber2 secondFactor = new BigNumber2();
			BigNumber2.CopyFrom(ref first, value);
			BigNumber2.CopyFrom(ref second, modulus);
			AssignValue(ref firstFactor, modulus);
			AssignFrom(ref secondFactor, modulus);
			while (!IsGreaterThan(first, modulus) && !IsGreaterThan(second, modulus))
			{
				while ((first.Words[0] & 1u) == 0u)
				{
					HalveInField(first, modulus, ref first);
					HalveInField(firstFactor, modulus, ref firstFactor);
				}
				while ((second.Words[0] & 1u) == 0u)
				{
					HalveInField(second, modulus, ref second);
					HalveInField(secondFactor, modulus, ref secondFactor);
				}
				if (CompareValues(first, second, modulus) == 1)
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
			if (IsGreaterThan(first, modulus))
			{
				BigNumber2.CopyFrom(ref result, firstFactor);
			}
			else
			{
				BigNumber2.CopyFrom(ref result, secondFactor);
			}
		}

		/// <summary>
		/// Point addition. With + for XorInto, / for MultiplyModulo and * for MultiplyRecursive, it
		/// computes slope = (y1+y2)/(x1+x2), x3 = slope² + slope + x1 + x2 + a, and y3 =
		/// slope*(x1+x3) + x3 + y1.
		/// </summary>
		public static void KaratsubaCombine(BigNumber2 x1, BigNumber2 y1, BigNumber2 x2, BigNumber2 y2, BigNumber2 curveA, BigNumber2 modulus, int degree, ref BigNumber2 x3, ref BigNumber2 y3)
		{
			// A zero-length x marks the neutral point, so the other operand is returned unchanged.
			if (x2.Length == 0)
			{
				BigNumber2.CopyFrom(ref x3, x1);
				BigNumber2.CopyFrom(ref y3, y1);
				return;
			}
			if (x1.Length == 0)
			{
				BigNumber2.CopyFrom(ref x3, x2);
				BigNumber2.CopyFrom(ref y3, y2);
				return;
			}
			BigNumber2 sumX = new BigNumber2();
			BigNumber2 sumY = new BigNumber2();
			BigNumber2 slope = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			// Equal x with equal y is a doubling; equal x with different y gives the neutral
			// point, with only x3.Length set.
			if (CompareValues(x1, x2, modulus) == 0)
			{
				if (CompareValues(y1, y2, modulus) == 0)
				{
					KaratsubaMultiply(x1, y1, curveA, modulus, degree, ref x3, ref y3);
				}
				else
				{
					x3.Length = 0;
				}
				return;
			}
			XorInto(x1, x2, modulus, ref sumX);
			XorInto(y1, y2, modulus, ref sumY);
			MultiplyModulo(sumY, sumX, modulus, ref slope);
			Square(slope, modulus, degree, ref x3);
			XorInto(x3, slope, modulus, ref x3);
			XorInto(x3, sumX, modulus, ref x3);
			XorInto(x3, curveA, modulus, ref x3);
			XorInto(x1, x3, modulus, ref sumX);
			MultiplyRecursive(slope, sumX, modulus, degree, ref scratch, ref y3);
			XorInto(y3, x3, modulus, ref y3);
			XorInto(y3, y1, modulus, ref y3);
		}

		/// <summary>
		/// Doubling: slope = x + y/x, x3 = slope² + slope + a, y3 = x² + slope*x3 + x3. When x has
		/// Length 0 or IsEqualTo matches the modulus, the result is the neutral point.
		/// </summary>
		public static void KaratsubaMultiply(BigNumber2 x, BigNumber2 y, BigNumber2 curveA, BigNumber2 modulus, int degree, ref BigNumber2 x3, ref BigNumber2 y3)
		{
			if (x.Length == 0 || IsEqualTo(x, modulus))
			{
				x3.Length = 0;
				return;
			}
			BigNumber2 slope = new BigNumber2();
			BigNumber2 slopeSquared = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			MultiplyModulo(y, x, modulus, ref slope);
			XorInto(x, slope, modulus, ref slope);
			Square(slope, modulus, degree, ref slopeSquared);
			XorInto(slope, slopeSquared, modulus, ref x3);
			XorInto(x3, curveA, modulus, ref x3);
			Square(x, modulus, degree, ref y3);
			MultiplyRecursive(slope, x3, modulus, degree, ref scratch, ref slopeSquared);
			XorInto(y3, slopeSquared, modulus, ref y3);
			XorInto(y3, x3, modulus, ref y3);
		}

		/// <summary>
		/// Checks the curve equation by building x²·a + x²·x + b and y² + y·x, then comparing the
		/// two with CompareValues.
		/// </summary>
		public static bool VerifyProduct(BigNumber2 x, BigNumber2 y, BigNumber2 curveA, BigNumber2 curveB, BigNumber2 modulus, int degree)
		{
			BigNumber2 rightSide = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			BigNumber2 product = new BigNumber2();
			BigNumber2 leftSide = new BigNumber2();
			Square(x, modulus, degree, ref rightSide);
			MultiplyRecursive(rightSide, curveA, modulus, degree, ref scratch, ref product);
			MultiplyRecursive(rightSide, x, modulus, degree, ref scratch, ref leftSide);
			XorInto(product, leftSide, modulus, ref rightSide);
			XorInto(rightSide, curveB, modulus, ref rightSide);
			Square(y, modulus, degree, ref leftSide);
			MultiplyRecursive(y, x, modulus, degree, ref scratch, ref product);
			XorInto(product, leftSide, modulus, ref leftSide);
			return CompareValues(rightSide, leftSide, modulus) == 0;
		}
	}
}
