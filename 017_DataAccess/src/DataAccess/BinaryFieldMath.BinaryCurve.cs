using System;
using System.Security.Cryptography;

namespace DataAccess {


	internal sealed partial class BinaryFieldMath
	{
		/// <summary>
		/// Returns 0 without further work when IsEqualTo(first, modulus) holds. Otherwise it
		/// combines first and modulus through MultiplyInField, multiplies that factor by second,
		/// and returns only the lowest bit of the product's lowest word, so the result is always 0
		/// or 1.
		/// </summary>
		public static int ModularBit(BigNumber2 first, BigNumber2 second, BigNumber2 modulus, int length)
		{
			int result = 0;
			BigNumber2 factor = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			BigNumber2 product = new BigNumber2();
			bool flag = !IsEqualTo(first, modulus);
			if (flag)
			{
				MultiplyInField(first, modulus, ref factor);
				MultiplyRecursive(second, factor, modulus, length, ref scratch, ref product);
				uint lowWord = product.Words[0];
				result = (int)(lowWord & 1u);
			}
			return result;
		}

		public static void ModExpStep(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 curveA, BigNumber2 curveB, BigNumber2 modulus, int length, ref BigNumber2 resultX, ref BigNumber2 resultY, ref BigNumber2 resultZ)
		{
			// A zero-length x stands for the empty point throughout this class. For it, only
			// resultX.Length is cleared, and resultY and resultZ keep whatever they held.
			bool flag = x.Length != 0;
			if (!flag)
			{
				resultX.Length = 0;
				return;
			}
			BigNumber2 temp1 = new BigNumber2();
			BigNumber2 temp2 = new BigNumber2();
			BigNumber2 temp3 = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			Square(z, modulus, length, ref temp2);
			Square(x, modulus, length, ref temp3);
			// resultZ must be formed here, from z squared times x squared, before temp3 is reused
			// for the curveB term below.
			MultiplyRecursive(temp2, temp3, modulus, length, ref scratch, ref resultZ);
			Square(temp3, modulus, length, ref resultX);
			Square(temp2, modulus, length, ref temp1);
			MultiplyRecursive(curveB, temp1, modulus, length, ref scratch, ref temp3);
			XorInto(resultX, temp3, modulus, ref resultX);
			Square(y, modulus, length, ref temp2);
			// curveA selects one of three paths. If it is greater than modulus, resultZ is folded
			// in directly with no multiply. If it equals modulus, the term is skipped. Any other
			// value is multiplied by resultZ first.
			bool flag2 = IsGreaterThan(curveA, modulus);
			if (flag2)
			{
				XorInto(temp2, resultZ, modulus, ref temp2);
			}
			else if (!IsEqualTo(curveA, modulus))
			{
				MultiplyRecursive(curveA, resultZ, modulus, length, ref scratch, ref temp1);
				XorInto(temp2, temp1, modulus, ref temp2);
			}
			XorInto(temp2, temp3, modulus, ref temp2);
			MultiplyRecursive(resultX, temp2, modulus, length, ref scratch, ref resultY);
			MultiplyRecursive(temp3, resultZ, modulus, length, ref scratch, ref temp2);
			XorInto(resultY, temp2, modulus, ref resultY);
		}

		/// <summary>
		/// The second point has no z input, so its coordinates are combined with z1 as given.
		/// Either input with zero-length x makes the result a plain copy of the other.
		/// </summary>
		public static void ModExpWindow(BigNumber2 x1, BigNumber2 y1, BigNumber2 z1, BigNumber2 x2, BigNumber2 y2, BigNumber2 curveA, BigNumber2 curveB, BigNumber2 modulus, int length, ref BigNumber2 x3, ref BigNumber2 y3, ref BigNumber2 z3)
		{
			bool flag = x2.Length != 0;
			if (!flag)
			{
				BigNumber2.CopyFrom(ref x3, x1);
				BigNumber2.CopyFrom(ref y3, y1);
				BigNumber2.CopyFrom(ref z3, z1);
				return;
			}
			if (x1.Length == 0)
			{
				BigNumber2.CopyFrom(ref x3, x2);
				BigNumber2.CopyFrom(ref y3, y2);
				// The copied second point has no z value of its own, so z3 is filled from modulus
				// through AssignValue.
				AssignValue(ref z3, modulus);
				return;
			}
			BigNumber2 temp1 = new BigNumber2();
			BigNumber2 temp2 = new BigNumber2();
			BigNumber2 temp3 = new BigNumber2();
			BigNumber2 temp4 = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			MultiplyRecursive(x2, z1, modulus, length, ref scratch, ref temp1);
			Square(z1, modulus, length, ref temp2);
			XorInto(temp1, x1, modulus, ref x3);
			MultiplyRecursive(z1, x3, modulus, length, ref scratch, ref temp1);
			MultiplyRecursive(temp2, y2, modulus, length, ref scratch, ref temp3);
			XorInto(y1, temp3, modulus, ref y3);
			// Both differences compare equal to modulus only when the two inputs coincide. That
			// case is handed to ModExpStep with z taken from modulus. If only the x difference
			// matches, the result is the empty point.
			bool flag2 = IsEqualTo(x3, modulus);
			if (flag2)
			{
				if (IsEqualTo(y3, modulus))
				{
					AssignValue(ref temp1, modulus);
					ModExpStep(x2, y2, temp1, curveA, curveB, modulus, length, ref x3, ref y3, ref z3);
				}
				else
				{
					x3.Length = 0;
				}
				return;
			}
			// From here on the order of steps matters, because temp1, temp2 and temp3 are reused
			// several times. For example, temp2 holds z1 squared until it is overwritten at the x3
			// squaring.
			Square(temp1, modulus, length, ref z3);
			MultiplyRecursive(temp1, y3, modulus, length, ref scratch, ref temp3);
			bool flag3 = IsGreaterThan(curveA, modulus);
			if (flag3)
			{
				XorInto(temp1, temp2, modulus, ref temp1);
			}
			else if (!IsEqualTo(curveA, modulus))
			{
				MultiplyRecursive(temp2, curveA, modulus, length, ref scratch, ref temp4);
				XorInto(temp1, temp4, modulus, ref temp1);
			}
			Square(x3, modulus, length, ref temp2);
			MultiplyRecursive(temp1, temp2, modulus, length, ref scratch, ref x3);
			Square(y3, modulus, length, ref temp2);
			XorInto(x3, temp2, modulus, ref x3);
			XorInto(x3, temp3, modulus, ref x3);
			MultiplyRecursive(x2, z3, modulus, length, ref scratch, ref temp2);
			XorInto(temp2, x3, modulus, ref temp2);
			Square(z3, modulus, length, ref temp1);
			XorInto(temp3, z3, modulus, ref temp3);
			MultiplyRecursive(temp2, temp3, modulus, length, ref scratch, ref y3);
			XorInto(x2, y2, modulus, ref temp2);
			MultiplyRecursive(temp1, temp2, modulus, length, ref scratch, ref temp3);
			XorInto(y3, temp3, modulus, ref y3);
		}

		public static void ModSquare(BigNumber2 x, BigNumber2 y, BigNumber2 z, BigNumber2 modulus, int length, ref BigNumber2 affineX, ref BigNumber2 affineY)
		{
			BigNumber2 factor = new BigNumber2();
			BigNumber2 factorSquared = new BigNumber2();
			BigNumber2 scratch = new BigNumber2();
			// x is scaled by factor and y by factor squared, so y is divided by one more power of
			// the z-derived factor than x.
			MultiplyInField(z, modulus, ref factor);
			Square(factor, modulus, length, ref factorSquared);
			MultiplyRecursive(x, factor, modulus, length, ref scratch, ref affineX);
			MultiplyRecursive(y, factorSquared, modulus, length, ref scratch, ref affineY);
		}

		public static void ModExpMain(BigNumber2 pointX, BigNumber2 pointY, BigNumber2 curveA, BigNumber2 curveB, BigNumber2 modulus, BigNumber2 scalar, int length, ref BigNumber2 resultX, ref BigNumber2 resultY)
		{
			BigNumber2 x = new BigNumber2();
			BigNumber2 y = new BigNumber2();
			BigNumber2 z = new BigNumber2();
			BigNumber2 nextX = new BigNumber2();
			BigNumber2 nextY = new BigNumber2();
			BigNumber2 nextZ = new BigNumber2();
			// Only x.Length is set. y and z are never read while x is empty, because
			// ModExpWindow's empty-x1 branch copies the second point instead.
			x.Length = 0;
			// This loop walks the scalar's bits from the top down to bit 1, running ModExpWindow
			// on set bits and ModExpStep after every bit; bit 0 is handled afterwards without a
			// trailing ModExpStep. For scalar 5 (binary 101), bit 2 is set, so P is taken from the
			// empty accumulator and stepped. Bit 1 is clear, so the accumulator is copied and
			// stepped. Bit 0 is set, so P is combined in once more.
			int bit = BigNumber2.BitLength(scalar) - 1;
			while (bit > 0)
			{
				bool flag = BigNumber2.TestBit(scalar, bit);
				if (flag)
				{
					ModExpWindow(x, y, z, pointX, pointY, curveA, curveB, modulus, length, ref nextX, ref nextY, ref nextZ);
				}
				else
				{
					BigNumber2.CopyFrom(ref nextX, x);
					BigNumber2.CopyFrom(ref nextY, y);
					BigNumber2.CopyFrom(ref nextZ, z);
				}
				ModExpStep(nextX, nextY, nextZ, curveA, curveB, modulus, length, ref x, ref y, ref z);
				bit--;
			}
			bool flag2 = BigNumber2.TestBit(scalar, 0);
			if (flag2)
			{
				ModExpWindow(x, y, z, pointX, pointY, curveA, curveB, modulus, length, ref nextX, ref nextY, ref nextZ);
				BigNumber2.CopyFrom(ref x, nextX);
				BigNumber2.CopyFrom(ref y, nextY);
				BigNumber2.CopyFrom(ref z, nextZ);
			}
			// An empty accumulator, or a z that IsPrefixZero reports, yields zero-length resultX,
			// and resultY is assigned from modulus.
			bool flag3 = x.Length != 0 && !IsPrefixZero(z, modulus);
			if (flag3)
			{
				ModSquare(x, y, z, modulus, length, ref resultX, ref resultY);
			}
			else
			{
				resultX.Length = 0;
				AssignFrom(ref resultY, modulus);
			}
		}

		public static byte[] ToByteArray(BigNumber2 value)
		{
			// Words are written most significant first, each as four big-endian bytes. For
			// example, Words[1]=0x00000001 and Words[0]=0x02030405 give 00 00 00 01 02 03 04 05.
			byte[] result = new byte[value.Length << 2];
			int offset = 0;
			int word = value.Length - 1;
			while (word >= 0)
			{
				result[offset] = (byte)(value.Words[word] >> 24 & 255u);
				result[offset + 1] = (byte)(value.Words[word] >> 16 & 255u);
				result[offset + 2] = (byte)(value.Words[word] >> 8 & 255u);
				result[offset + 3] = (byte)(value.Words[word] & 255u);
				offset += 4;
				word--;
			}
			return result;
		}

		public static byte[] ToFixedBytes(BigNumber2 value, int length)
		{
			byte[] array = ToByteArray(value);
			int count = array.Length;
			int start = 0;
			// Leading zero bytes are skipped. A value whose bytes are all zero returns an empty
			// array rather than length zero-filled bytes.
			while (start < count && array[start] == 0)
			{
				start += 1;
			}
			bool flag3 = start >= count;
			byte[] result;
			if (flag3)
			{
				result = new byte[0];
			}
			else
			{
				int significant = count - start;
				bool flag4 = length < significant;
				if (flag4)
				{
					throw new CryptographicException(StringResolver.DecodeString(15L, null, 994084093, 0));
				}
				byte[] array2 = new byte[length];
				// The significant bytes are right-aligned and the rest is left-padded with zeros.
				// For example, 8 bytes ending in 01 02 with length 4 give 00 00 01 02. A length
				// shorter than the significant byte count throws instead of truncating.
				Array.Copy(array, start, array2, length - significant, significant);
				result = array2;
			}
			return result;
		}

		public static void SetBitLength(BigNumber2 polynomial, int degree, int first, int second, int third)
		{
			// This is just enough 32-bit words to hold bit degree. For example, degree 163 gives
			// (163+32)>>5 = 6 words, covering bits 0 to 191. Those words are cleared first so that
			// no earlier bits remain.
			polynomial.Length = degree + 32 >> 5;
			for (int i = 0; i < polynomial.Length; i++)
			{
				polynomial.Words[i] = 0u;
			}
			BigNumber2.SetBit(polynomial, degree, true);
			BigNumber2.SetBit(polynomial, 0, true);
			// Only positive positions are set, so passing 0 for second and third builds a
			// three-term polynomial, and nonzero values build a five-term one.
			bool flag2 = first > 0;
			if (flag2)
			{
				BigNumber2.SetBit(polynomial, first, true);
			}
			bool flag3 = second > 0;
			if (flag3)
			{
				BigNumber2.SetBit(polynomial, second, true);
			}
			bool flag4 = third > 0;
			if (flag4)
			{
				BigNumber2.SetBit(polynomial, third, true);
			}
		}

		/// <summary>
		/// Each result is written into element 0 of its array. The set bits strictly between bit 0
		/// and the top bit are found in ascending order, at most three of them, and 0 stands for
		/// each one not found. For example, bits 163, 7, 6, 3 and 0 give degree 163, first 3,
		/// second 6 and third 7.
		/// </summary>
		public static void ScanBits(BigNumber2 polynomial, int[] degree, int[] first, int[] second, int[] third)
		{
			int firstBit = 0;
			int secondBit = 0;
			int thirdBit = 0;
			int top = BigNumber2.BitLength(polynomial) - 1;
			int index = 1;
			while (index < top && !BigNumber2.TestBit(polynomial, index))
			{
				index++;
			}
			if (index < top)
			{
				firstBit = index;
				index++;
				while (index < top && !BigNumber2.TestBit(polynomial, index))
				{
					index++;
				}
				if (index < top)
				{
					secondBit = index;
					index++;
					while (index < top && !BigNumber2.TestBit(polynomial, index))
					{
						index++;
					}
					if (index < top)
					{
						thirdBit = index;
					}
				}
			}
			degree[0] = top;
			first[0] = firstBit;
			second[0] = secondBit;
			third[0] = thirdBit;
		}
	}
}
