using System;
using System.Numerics;

namespace App.Messaging
{
	/// <summary>
	/// Point arithmetic on the short Weierstrass curves of CurveParams2, on LargeInteger values: Multiply
	/// (scalar multiple), Add (sum), IsOnCurve (on-curve check) and
	/// Compare (comparison) work over a prime field y^2 = x^3 + ax + b; MultiplyBinary, AddBinary, IsOnBinaryCurve and CompareBinary do
	/// the same over a binary field y^2 + xy = x^3 + ax^2 + b in polynomial basis, whose reduction
	/// polynomial stands in for the prime. A point at infinity has an X of Length 0. The int
	/// argument is the field size in bits.
	/// </summary>
	internal sealed class EcPointArithmetic
	{
		// ---- prime field ----

		/// <summary>
		/// k times the point (px, py).
		/// </summary>
		public static void Multiply(LargeInteger px, LargeInteger py, LargeInteger prime, LargeInteger curveA, LargeInteger scalar, int fieldSize, ref LargeInteger resultX, ref LargeInteger resultY)
		{
			BigInteger p = ToBig(prime);
			BigInteger a = Mod(ToBig(curveA), p);
			BigInteger k = ToBig(scalar);
			if (px.Length == 0 || k.IsZero)
			{
				SetInfinity(resultX, resultY);
				return;
			}
			BigInteger x = Mod(ToBig(px), p);
			BigInteger yv = Mod(ToBig(py), p);
			BigInteger rx = BigInteger.Zero, ry = BigInteger.One, rz = BigInteger.Zero;
			byte[] bits = k.ToByteArray();
			for (int index = bits.Length * 8 - 1; index >= 0; index--)
			{
				JacobianDouble(ref rx, ref ry, ref rz, a, p);
				if ((bits[index >> 3] >> (index & 7) & 1) != 0)
				{
					JacobianAddAffine(ref rx, ref ry, ref rz, x, yv, a, p);
				}
			}
			StoreAffine(rx, ry, rz, p, resultX, resultY);
		}

		/// <summary>
		/// The sum of two points.
		/// </summary>
		public static void Add(LargeInteger x1, LargeInteger y1, LargeInteger x2, LargeInteger y2, LargeInteger prime, LargeInteger curveA, int fieldSize, ref LargeInteger resultX, ref LargeInteger resultY)
		{
			BigInteger p = ToBig(prime);
			BigInteger a = Mod(ToBig(curveA), p);
			BigInteger rx = BigInteger.Zero, ry = BigInteger.One, rz = BigInteger.Zero;
			if (x1.Length != 0)
			{
				rx = Mod(ToBig(x1), p);
				ry = Mod(ToBig(y1), p);
				rz = BigInteger.One;
			}
			if (x2.Length != 0)
			{
				JacobianAddAffine(ref rx, ref ry, ref rz, Mod(ToBig(x2), p), Mod(ToBig(y2), p), a, p);
			}
			StoreAffine(rx, ry, rz, p, resultX, resultY);
		}

		/// <summary>
		/// Whether (x, y) satisfies y^2 = x^3 + ax + b modulo the prime.
		/// </summary>
		public static bool IsOnCurve(LargeInteger px, LargeInteger py, LargeInteger curveA, LargeInteger curveB, LargeInteger prime, int fieldSize)
		{
			BigInteger p = ToBig(prime);
			BigInteger x = ToBig(px);
			BigInteger yv = ToBig(py);
			BigInteger left = yv * yv;
			BigInteger right = x * x * x + ToBig(curveA) * x + ToBig(curveB);
			return Mod(left - right, p).IsZero;
		}

		/// <summary>
		/// Compares two values: -1, 0 or 1.
		/// </summary>
		public static int Compare(LargeInteger first, LargeInteger second, LargeInteger prime)
		{
			return Math.Sign(ToBig(first).CompareTo(ToBig(second)));
		}

		private static void JacobianDouble(ref BigInteger x, ref BigInteger y, ref BigInteger z, BigInteger a, BigInteger p)
		{
			if (z.IsZero || y.IsZero)
			{
				z = BigInteger.Zero;
				return;
			}
			BigInteger yy = y * y % p;
			BigInteger s = 4 * x * yy % p;
			BigInteger zz = z * z % p;
			BigInteger m = (3 * x * x + a * (zz * zz % p)) % p;
			BigInteger nx = Mod(m * m - 2 * s, p);
			BigInteger ny = Mod(m * (s - nx) - 8 * (yy * yy % p), p);
			z = 2 * y * z % p;
			x = nx;
			y = ny;
		}

		private static void JacobianAddAffine(ref BigInteger x, ref BigInteger y, ref BigInteger z, BigInteger ax, BigInteger ay, BigInteger a, BigInteger p)
		{
			if (z.IsZero)
			{
				x = ax;
				y = ay;
				z = BigInteger.One;
				return;
			}
			BigInteger zz = z * z % p;
			BigInteger u2 = ax * zz % p;
			BigInteger s2 = ay * zz % p * z % p;
			BigInteger hh = Mod(u2 - x, p);
			BigInteger rr = Mod(s2 - y, p);
			if (hh.IsZero)
			{
				if (rr.IsZero)
				{
					JacobianDouble(ref x, ref y, ref z, a, p);
				}
				else
				{
					z = BigInteger.Zero;
				}
				return;
			}
			BigInteger h2 = hh * hh % p;
			BigInteger h3 = h2 * hh % p;
			BigInteger v = x * h2 % p;
			BigInteger nx = Mod(rr * rr - h3 - 2 * v, p);
			BigInteger ny = Mod(rr * (v - nx) - y * h3, p);
			z = z * hh % p;
			x = nx;
			y = ny;
		}

		private static void StoreAffine(BigInteger x, BigInteger y, BigInteger z, BigInteger p, LargeInteger resultX, LargeInteger resultY)
		{
			if (z.IsZero)
			{
				SetInfinity(resultX, resultY);
				return;
			}
			BigInteger zi = BigInteger.ModPow(z, p - 2, p);
			BigInteger zi2 = zi * zi % p;
			Store(x * zi2 % p, resultX);
			Store(y * zi2 % p * zi % p, resultY);
		}

		// ---- binary field ----

		/// <summary>
		/// k times the point (px, py) on a binary curve.
		/// </summary>
		public static void MultiplyBinary(LargeInteger px, LargeInteger py, LargeInteger curveA, LargeInteger curveB, LargeInteger polynomial, LargeInteger scalar, int fieldSize, ref LargeInteger resultX, ref LargeInteger resultY)
		{
			BinaryField field = new BinaryField(polynomial);
			BigInteger k = ToBig(scalar);
			if (px.Length == 0 || k.IsZero)
			{
				SetInfinity(resultX, resultY);
				return;
			}
			ulong[] a = field.Load(curveA);
			ulong[] x = field.Load(px);
			ulong[] yv = field.Load(py);
			ulong[] rx = null, ry = null;
			byte[] bits = k.ToByteArray();
			for (int index = bits.Length * 8 - 1; index >= 0; index--)
			{
				field.Double(ref rx, ref ry, a);
				if ((bits[index >> 3] >> (index & 7) & 1) != 0)
				{
					field.Add(ref rx, ref ry, x, yv, a);
				}
			}
			field.Store(rx, ry, resultX, resultY);
		}

		/// <summary>
		/// The sum of two points on a binary curve.
		/// </summary>
		public static void AddBinary(LargeInteger x1, LargeInteger y1, LargeInteger x2, LargeInteger y2, LargeInteger curveA, LargeInteger polynomial, int fieldSize, ref LargeInteger resultX, ref LargeInteger resultY)
		{
			BinaryField field = new BinaryField(polynomial);
			ulong[] a = field.Load(curveA);
			ulong[] rx = null, ry = null;
			if (x1.Length != 0)
			{
				rx = field.Load(x1);
				ry = field.Load(y1);
			}
			if (x2.Length != 0)
			{
				field.Add(ref rx, ref ry, field.Load(x2), field.Load(y2), a);
			}
			field.Store(rx, ry, resultX, resultY);
		}

		/// <summary>
		/// Whether (x, y) satisfies y^2 + xy = x^3 + ax^2 + b.
		/// </summary>
		public static bool IsOnBinaryCurve(LargeInteger px, LargeInteger py, LargeInteger curveA, LargeInteger curveB, LargeInteger polynomial, int fieldSize)
		{
			BinaryField field = new BinaryField(polynomial);
			ulong[] x = field.Load(px);
			ulong[] yv = field.Load(py);
			ulong[] xx = field.Multiply(x, x);
			ulong[] left = BinaryField.Xor(field.Multiply(yv, yv), field.Multiply(x, yv));
			ulong[] right = BinaryField.Xor(BinaryField.Xor(field.Multiply(xx, x), field.Multiply(field.Load(curveA), xx)), field.Load(curveB));
			return BinaryField.Degree(BinaryField.Xor(left, right)) < 0;
		}

		/// <summary>
		/// Compares two binary-field values as integers: -1, 0 or 1.
		/// </summary>
		public static int CompareBinary(LargeInteger first, LargeInteger second, LargeInteger polynomial)
		{
			return Math.Sign(ToBig(first).CompareTo(ToBig(second)));
		}

		/// <summary>
		/// The bit a compressed binary-curve point carries: the lowest bit of y/x (0 when x is 0).
		/// </summary>
		internal static int CompressionBit(byte[] x, byte[] y, byte[] polynomial)
		{
			LargeInteger poly = new LargeInteger();
			LargeInteger px = new LargeInteger();
			LargeInteger py = new LargeInteger();
			LargeInteger.ReadBytes(polynomial, 0, polynomial.Length, poly);
			LargeInteger.ReadBytes(x, 0, x.Length, px);
			LargeInteger.ReadBytes(y, 0, y.Length, py);
			BinaryField field = new BinaryField(poly);
			ulong[] xv = field.Load(px);
			if (BinaryField.Degree(xv) < 0)
			{
				return 0;
			}
			ulong[] z = field.Multiply(field.Load(py), field.Inverse(xv));
			return (int)(z[0] & 1);
		}

		/// <summary>
		/// The value as big-endian bytes of exactly the given length.
		/// </summary>
		public static byte[] ToBytes(LargeInteger value, int length)
		{
			byte[] result = new byte[length];
			if (value.Length <= 0)
			{
				return result;
			}
			for (int index = 0; index < length; index++)
			{
				int digit = index >> 2;
				if (digit < value.Length)
				{
					result[length - 1 - index] = (byte)(value.Digits[digit] >> ((index & 3) * 8));
				}
			}
			return result;
		}

		// ---- conversions ----

		private static BigInteger ToBig(LargeInteger value)
		{
			if (value.Length <= 0)
			{
				return BigInteger.Zero;
			}
			byte[] bytes = new byte[value.Length * 4 + 1];
			for (int index = 0; index < value.Length; index++)
			{
				uint digit = value.Digits[index];
				bytes[index * 4] = (byte)digit;
				bytes[index * 4 + 1] = (byte)(digit >> 8);
				bytes[index * 4 + 2] = (byte)(digit >> 16);
				bytes[index * 4 + 3] = (byte)(digit >> 24);
			}
			BigInteger result = new BigInteger(bytes);
			return value.IsPositive ? result : -result;
		}

		private static void Store(BigInteger value, LargeInteger target)
		{
			byte[] bytes = value.ToByteArray();
			System.Array.Clear(target.Digits, 0, target.Digits.Length);
			int words = (bytes.Length + 3) / 4;
			for (int index = 0; index < bytes.Length; index++)
			{
				target.Digits[index >> 2] |= (uint)bytes[index] << ((index & 3) * 8);
			}
			while (words > 1 && target.Digits[words - 1] == 0)
			{
				words--;
			}
			target.Length = Math.Max(words, 1);
			target.IsPositive = true;
			target.Overflowed = false;
		}

		private static void SetInfinity(LargeInteger x, LargeInteger y)
		{
			System.Array.Clear(x.Digits, 0, x.Digits.Length);
			System.Array.Clear(y.Digits, 0, y.Digits.Length);
			x.Length = 0;
			y.Length = 0;
		}

		private static BigInteger Mod(BigInteger value, BigInteger p)
		{
			BigInteger result = value % p;
			return result.Sign < 0 ? result + p : result;
		}

		/// <summary>
		/// GF(2^m) in polynomial basis over 64-bit words, lowest word first.
		/// </summary>
		private sealed class BinaryField
		{
			private readonly ulong[] polynomial;
			private readonly int degree;
			private readonly int words;

			public BinaryField(LargeInteger reduction)
			{
				polynomial = ToWords(reduction, (reduction.Length + 1) / 2 + 1);
				degree = Degree(polynomial);
				words = (degree + 64) / 64;
				System.Array.Resize(ref polynomial, words);
			}

			public ulong[] Load(LargeInteger value)
			{
				ulong[] result = ToWords(value, Math.Max(words, (value.Length + 1) / 2));
				if (Degree(result) >= degree)
				{
					result = Reduce(result);
				}
				System.Array.Resize(ref result, words);
				return result;
			}

			public void Store(ulong[] x, ulong[] y, LargeInteger resultX, LargeInteger resultY)
			{
				if (x == null)
				{
					SetInfinity(resultX, resultY);
					return;
				}
				FromWords(x, resultX);
				FromWords(y, resultY);
			}

			private static ulong[] ToWords(LargeInteger value, int count)
			{
				ulong[] result = new ulong[Math.Max(count, 1)];
				for (int index = 0; index < value.Length; index++)
				{
					result[index >> 1] |= (ulong)value.Digits[index] << ((index & 1) * 32);
				}
				return result;
			}

			private static void FromWords(ulong[] value, LargeInteger target)
			{
				System.Array.Clear(target.Digits, 0, target.Digits.Length);
				int length = 1;
				for (int index = 0; index < value.Length * 2; index++)
				{
					uint digit = (uint)(value[index >> 1] >> ((index & 1) * 32));
					target.Digits[index] = digit;
					if (digit != 0)
					{
						length = index + 1;
					}
				}
				target.Length = length;
				target.IsPositive = true;
				target.Overflowed = false;
			}

			public static int Degree(ulong[] value)
			{
				for (int index = value.Length - 1; index >= 0; index--)
				{
					if (value[index] != 0)
					{
						int bit = 63;
						while ((value[index] >> bit) == 0)
						{
							bit--;
						}
						return index * 64 + bit;
					}
				}
				return -1;
			}

			public static ulong[] Xor(ulong[] first, ulong[] second)
			{
				ulong[] result = new ulong[Math.Max(first.Length, second.Length)];
				for (int index = 0; index < first.Length; index++)
				{
					result[index] = first[index];
				}
				for (int index = 0; index < second.Length; index++)
				{
					result[index] ^= second[index];
				}
				return result;
			}

			/// <summary>
			/// target ^= value shifted left by shift bits, within target's length.
			/// </summary>
			private static void XorShifted(ulong[] target, ulong[] value, int shift)
			{
				int wordShift = shift >> 6;
				int bitShift = shift & 63;
				for (int index = 0; index < value.Length; index++)
				{
					ulong word = value[index];
					if (word == 0)
					{
						continue;
					}
					int position = index + wordShift;
					if (position < target.Length)
					{
						target[position] ^= word << bitShift;
					}
					if (bitShift != 0 && position + 1 < target.Length)
					{
						target[position + 1] ^= word >> (64 - bitShift);
					}
				}
			}

			private ulong[] Reduce(ulong[] value)
			{
				ulong[] result = (ulong[])value.Clone();
				for (int bit = Degree(result); bit >= degree; bit--)
				{
					if ((result[bit >> 6] >> (bit & 63) & 1) != 0)
					{
						XorShifted(result, polynomial, bit - degree);
					}
				}
				System.Array.Resize(ref result, words);
				return result;
			}

			public ulong[] Multiply(ulong[] first, ulong[] second)
			{
				ulong[] product = new ulong[2 * words + 1];
				for (int index = 0; index < second.Length; index++)
				{
					ulong word = second[index];
					for (int bit = 0; word != 0; bit++, word >>= 1)
					{
						if ((word & 1) != 0)
						{
							XorShifted(product, first, index * 64 + bit);
						}
					}
				}
				return Reduce(product);
			}

			/// <summary>
			/// The inverse by the polynomial extended Euclidean algorithm.
			/// </summary>
			public ulong[] Inverse(ulong[] value)
			{
				if (Degree(value) < 0)
				{
					throw new CryptoException("Division by zero.");
				}
				ulong[] u = new ulong[words + 1];
				ulong[] v = new ulong[words + 1];
				ulong[] g1 = new ulong[words + 1];
				ulong[] g2 = new ulong[words + 1];
				System.Array.Copy(value, u, Math.Min(value.Length, words));
				System.Array.Copy(polynomial, v, words);
				g1[0] = 1;
				int du = Degree(u);
				int dv = Degree(v);
				while (du > 0)
				{
					int shift = du - dv;
					if (shift < 0)
					{
						ulong[] swap = u; u = v; v = swap;
						swap = g1; g1 = g2; g2 = swap;
						int degreeSwap = du; du = dv; dv = degreeSwap;
						shift = -shift;
					}
					XorShifted(u, v, shift);
					XorShifted(g1, g2, shift);
					du = Degree(u);
				}
				return Reduce(g1);
			}

			public void Double(ref ulong[] x, ref ulong[] y, ulong[] a)
			{
				if (x == null)
				{
					return;
				}
				if (Degree(x) < 0)
				{
					x = null;
					y = null;
					return;
				}
				ulong[] lambda = Xor(x, Multiply(y, Inverse(x)));
				ulong[] x3 = Xor(Xor(Multiply(lambda, lambda), lambda), a);
				ulong[] lambdaPlusOne = (ulong[])lambda.Clone();
				lambdaPlusOne[0] ^= 1;
				ulong[] y3 = Xor(Multiply(x, x), Multiply(lambdaPlusOne, x3));
				x = x3;
				y = y3;
			}

			public void Add(ref ulong[] x, ref ulong[] y, ulong[] x2, ulong[] y2, ulong[] a)
			{
				if (x == null)
				{
					x = (ulong[])x2.Clone();
					y = (ulong[])y2.Clone();
					return;
				}
				ulong[] dx = Xor(x, x2);
				ulong[] dy = Xor(y, y2);
				if (Degree(dx) < 0)
				{
					if (Degree(dy) < 0)
					{
						Double(ref x, ref y, a);
					}
					else
					{
						x = null;
						y = null;
					}
					return;
				}
				ulong[] lambda = Multiply(dy, Inverse(dx));
				ulong[] x3 = Xor(Xor(Xor(Multiply(lambda, lambda), lambda), dx), a);
				ulong[] y3 = Xor(Xor(Multiply(lambda, Xor(x, x3)), x3), y);
				x = x3;
				y = y3;
			}
		}
	}
}
