using System;
using System.Numerics;

namespace App.Messaging
{
	/// <summary>
	/// Field, point and scalar maths behind SignatureEngine and the Ed448 base tables.
	/// Ed25519 (RFC 8032): a field element sits in an IntSet as ten limbs of 26 and 25 bits, a point
	/// in an IntSetQuadA (X, Y, Z, T) or IntSetTriple (X, Y, Z). Ed448: a field element sits in a
	/// WordBlock as sixteen 28-bit limbs; WordPair is an affine point, WordQuintet and WordQuintetB
	/// hold points as (x, y, z, x*y, 1), and a WordTripleHolder holds (y - x, y + x, 2d*x*y) over
	/// the denominator Extra. Scalars modulo the Ed448 group order are fourteen 32-bit words, lowest
	/// first. Points are stored normalized (z = 1). All values are little-endian.
	/// </summary>
	internal static class FieldMath
	{
		// ---- Ed25519 constants ----
		internal static readonly BigInteger P25519 = BigInteger.Pow(2, 255) - 19;
		internal static readonly BigInteger D25519 = Mod(-121665 * Inverse(121666, P25519), P25519);
		private static readonly BigInteger L25519 = BigInteger.Pow(2, 252) + BigInteger.Parse("27742317777372353535851937790883648493");
		private static readonly BigInteger SqrtM1 = BigInteger.ModPow(2, (P25519 - 1) / 4, P25519);
		internal static readonly BigInteger[] Base25519 = Decode25519Base();

		// ---- Ed448 constants ----
		private static readonly BigInteger P448 = BigInteger.Pow(2, 448) - BigInteger.Pow(2, 224) - 1;
		private static readonly BigInteger D448 = P448 - 39081;
		private static readonly BigInteger L448 = BigInteger.Pow(2, 446) - BigInteger.Parse("13818066809895115352007386748515426880336692474882178609894547503885");
		private static readonly BigInteger[] Base448 = new BigInteger[]
		{
			BigInteger.Parse("224580040295924300187604334099896036246789641632564134246125461686950415467406032909029192869357953282578032075146446173674602635247710"),
			BigInteger.Parse("298819210078481492676017930443930673437544040154080242095928241372331506189835876003536878655418784733982303233503462500531545062832660")
		};

		private static readonly int[] LimbBits25519 = { 26, 25, 26, 25, 26, 25, 26, 25, 26, 25 };

		// ================= Ed25519 =================

		/// <summary>
		/// Reduces the 64-byte value in s modulo the group order; the result fills s[0..31].
		/// </summary>
		public static void ReduceScalar(byte[] s)
		{
			BigInteger value = FromLittleEndian(s, 0, 64) % L25519;
			ToLittleEndian(value, s, 0, 32);
		}

		/// <summary>
		/// s[offset..offset+31] = (a * b + c) modulo the group order, each input read from its first
		/// 32 bytes.
		/// </summary>
		public static void MultiplyAddScalar(byte[] s, int offset, byte[] a, byte[] b, byte[] c)
		{
			BigInteger value = (FromLittleEndian(a, 0, 32) * FromLittleEndian(b, 0, 32) + FromLittleEndian(c, 0, 32)) % L25519;
			ToLittleEndian(value, s, offset, 32);
		}

		/// <summary>
		/// h = a * B, with the scalar read from a[0..31].
		/// </summary>
		public static void ScalarMultiplyBase(ref IntSetQuadA h, byte[] a)
		{
			BigInteger[] point = Multiply25519(Base25519, FromLittleEndian(a, 0, 32));
			Store25519(ref h, point);
		}

		/// <summary>
		/// Encodes the point into s[0..31]: y with the low bit of x in the top bit.
		/// </summary>
		public static void EncodePoint(byte[] s, IntSetQuadA h)
		{
			Encode25519(s, Load25519(h.First, h.Second, h.Third));
		}

		public static void EncodePoint(byte[] s, IntSetTriple h)
		{
			Encode25519(s, Load25519(h.Primary, h.Secondary, h.Tertiary));
		}

		/// <summary>
		/// Decodes the point in s and stores its negative; false when s encodes no point.
		/// </summary>
		public static bool DecodeNegatedPoint(ref IntSetQuadA h, byte[] s)
		{
			BigInteger[] point = Decode25519(s);
			if (point == null)
			{
				return false;
			}
			point[0] = Mod(-point[0], P25519);
			Store25519(ref h, point);
			return true;
		}

		/// <summary>
		/// r = a * A + b * B, with both scalars read from their first 32 bytes.
		/// </summary>
		public static void DoubleScalarMultiply(ref IntSetTriple r, byte[] a, IntSetQuadA A, byte[] b)
		{
			BigInteger[] first = Multiply25519(Load25519(A.First, A.Second, A.Third), FromLittleEndian(a, 0, 32));
			BigInteger[] second = Multiply25519(Base25519, FromLittleEndian(b, 0, 32));
			BigInteger[] sum = Add25519(first, second);
			if (r == null)
			{
				r = new IntSetTriple();
			}
			BigInteger[] affine = Affine25519(sum);
			StoreLimbs(r.Primary, affine[0]);
			StoreLimbs(r.Secondary, affine[1]);
			StoreLimbs(r.Tertiary, BigInteger.One);
		}

		private static BigInteger[] Decode25519Base()
		{
			BigInteger y = Mod(4 * Inverse(5, BigInteger.Pow(2, 255) - 19), BigInteger.Pow(2, 255) - 19);
			byte[] encoded = new byte[32];
			ToLittleEndian(y, encoded, 0, 32);
			return Decode25519(encoded);
		}

		/// <summary>
		/// Affine (x, y) from the RFC 8032 encoding, or null.
		/// </summary>
		internal static BigInteger[] Decode25519(byte[] s)
		{
			byte[] copy = new byte[32];
			System.Array.Copy(s, 0, copy, 0, 32);
			int sign = copy[31] >> 7;
			copy[31] &= 0x7F;
			BigInteger y = FromLittleEndian(copy, 0, 32);
			if (y >= P25519)
			{
				return null;
			}
			BigInteger u = Mod(y * y - 1, P25519);
			BigInteger v = Mod(D25519 * y * y + 1, P25519);
			BigInteger v3 = v * v % P25519 * v % P25519;
			BigInteger x = u * v3 % P25519 * BigInteger.ModPow(u * v3 % P25519 * v3 % P25519 * v % P25519, (P25519 - 5) / 8, P25519) % P25519;
			BigInteger check = v * x % P25519 * x % P25519;
			if (check != u)
			{
				if (check == Mod(-u, P25519))
				{
					x = x * SqrtM1 % P25519;
				}
				else
				{
					return null;
				}
			}
			if (x.IsZero && sign == 1)
			{
				return null;
			}
			if ((int)(x % 2) != sign)
			{
				x = P25519 - x;
			}
			return new BigInteger[] { x, y, BigInteger.One, x * y % P25519 };
		}

		private static void Encode25519(byte[] s, BigInteger[] point)
		{
			BigInteger[] affine = Affine25519(point);
			ToLittleEndian(affine[1], s, 0, 32);
			if (!affine[0].IsEven)
			{
				s[31] |= 0x80;
			}
		}

		/// <summary>
		/// Extended-coordinate addition on -x^2 + y^2 = 1 + d x^2 y^2; it also doubles.
		/// </summary>
		internal static BigInteger[] Add25519(BigInteger[] p, BigInteger[] q)
		{
			BigInteger a = Mod(p[1] - p[0], P25519) * Mod(q[1] - q[0], P25519) % P25519;
			BigInteger b = (p[1] + p[0]) * (q[1] + q[0]) % P25519;
			BigInteger c = p[3] * 2 * D25519 % P25519 * q[3] % P25519;
			BigInteger d = p[2] * 2 * q[2] % P25519;
			BigInteger e = Mod(b - a, P25519);
			BigInteger f = Mod(d - c, P25519);
			BigInteger g = (d + c) % P25519;
			BigInteger h = (b + a) % P25519;
			return new BigInteger[] { e * f % P25519, g * h % P25519, f * g % P25519, e * h % P25519 };
		}

		private static BigInteger[] Multiply25519(BigInteger[] point, BigInteger scalar)
		{
			BigInteger[] result = { BigInteger.Zero, BigInteger.One, BigInteger.One, BigInteger.Zero };
			byte[] bits = scalar.ToByteArray();
			for (int bit = bits.Length * 8 - 1; bit >= 0; bit--)
			{
				result = Add25519(result, result);
				if ((bits[bit >> 3] >> (bit & 7) & 1) != 0)
				{
					result = Add25519(result, point);
				}
			}
			return result;
		}

		internal static BigInteger[] Affine25519(BigInteger[] point)
		{
			BigInteger zi = Inverse(point[2], P25519);
			return new BigInteger[] { point[0] * zi % P25519, point[1] * zi % P25519 };
		}

		private static BigInteger[] Load25519(IntSet x, IntSet y, IntSet z)
		{
			BigInteger zv = LoadLimbs(z);
			BigInteger zi = Inverse(zv, P25519);
			BigInteger xv = LoadLimbs(x) * zi % P25519;
			BigInteger yv = LoadLimbs(y) * zi % P25519;
			return new BigInteger[] { xv, yv, BigInteger.One, xv * yv % P25519 };
		}

		private static void Store25519(ref IntSetQuadA h, BigInteger[] point)
		{
			if (h == null)
			{
				h = new IntSetQuadA();
			}
			BigInteger[] affine = Affine25519(point);
			StoreLimbs(h.First, affine[0]);
			StoreLimbs(h.Second, affine[1]);
			StoreLimbs(h.Third, BigInteger.One);
			StoreLimbs(h.Fourth, affine[0] * affine[1] % P25519);
		}

		internal static BigInteger LoadLimbs(IntSet set)
		{
			int[] limbs = { set.Rank, set.Degree, set.Index, set.Offset, set.Length, set.Stride, set.Capacity, set.Limit, set.Bound, set.Span };
			BigInteger value = BigInteger.Zero;
			int shift = 0;
			for (int index = 0; index < limbs.Length; index++)
			{
				value += new BigInteger(limbs[index]) << shift;
				shift += LimbBits25519[index];
			}
			return Mod(value, P25519);
		}

		internal static void StoreLimbs(IntSet set, BigInteger value)
		{
			int[] limbs = new int[10];
			for (int index = 0; index < limbs.Length; index++)
			{
				limbs[index] = (int)(value & ((BigInteger.One << LimbBits25519[index]) - 1));
				value >>= LimbBits25519[index];
			}
			set.Rank = limbs[0];
			set.Degree = limbs[1];
			set.Index = limbs[2];
			set.Offset = limbs[3];
			set.Length = limbs[4];
			set.Stride = limbs[5];
			set.Capacity = limbs[6];
			set.Limit = limbs[7];
			set.Bound = limbs[8];
			set.Span = limbs[9];
		}

		// ================= Ed448 field elements =================

		private static BigInteger Load(WordBlock w)
		{
			uint[] limbs = { w.Word0, w.Word1, w.Word2, w.Word3, w.Word4, w.Word5, w.Word6, w.Word7, w.Word8, w.Word9, w.Word10, w.Word11, w.Word12, w.Word13, w.Word14, w.Word15 };
			BigInteger value = BigInteger.Zero;
			for (int index = limbs.Length - 1; index >= 0; index--)
			{
				value = (value << 28) + limbs[index];
			}
			return value % P448;
		}

		private static void Store(WordBlock w, BigInteger value)
		{
			value = Mod(value, P448);
			uint[] limbs = new uint[16];
			for (int index = 0; index < 16; index++)
			{
				limbs[index] = (uint)(value & 0xFFFFFFF);
				value >>= 28;
			}
			w.Word0 = limbs[0]; w.Word1 = limbs[1]; w.Word2 = limbs[2]; w.Word3 = limbs[3];
			w.Word4 = limbs[4]; w.Word5 = limbs[5]; w.Word6 = limbs[6]; w.Word7 = limbs[7];
			w.Word8 = limbs[8]; w.Word9 = limbs[9]; w.Word10 = limbs[10]; w.Word11 = limbs[11];
			w.Word12 = limbs[12]; w.Word13 = limbs[13]; w.Word14 = limbs[14]; w.Word15 = limbs[15];
		}

		public static void Multiply(ref WordBlock result, WordBlock a, WordBlock b)
		{
			BigInteger product = Load(a) * Load(b);
			if (result == null)
			{
				result = new WordBlock();
			}
			Store(result, product);
		}

		/// <summary>
		/// Brings the element to its canonical form below the prime.
		/// </summary>
		public static void Normalize(ref WordBlock value)
		{
			Store(value, Load(value));
		}

		/// <summary>
		/// All ones when the element is zero, else 0.
		/// </summary>
		public static int IsZero(WordBlock value)
		{
			return Load(value).IsZero ? -1 : 0;
		}

		public static void CopyWords(ref WordBlock target, WordBlock source)
		{
			if (target == null)
			{
				target = new WordBlock();
			}
			Store(target, Load(source));
		}

		/// <summary>
		/// results[i] = 1 / values[i] for the first count entries (zero stays zero).
		/// </summary>
		public static void BatchInvert(ref WordBlock[] results, WordBlock[] values, int count)
		{
			if (results == null)
			{
				results = new WordBlock[count];
			}
			for (int index = 0; index < count; index++)
			{
				if (results[index] == null)
				{
					results[index] = new WordBlock();
				}
				BigInteger value = Load(values[index]);
				Store(results[index], value.IsZero ? value : Inverse(value, P448));
			}
		}

		/// <summary>
		/// Writes the canonical element as 56 bytes.
		/// </summary>
		public static void EncodeElement(byte[] output, WordBlock value)
		{
			ToLittleEndian(Load(value), output, 0, 56);
		}

		/// <summary>
		/// Reads 56 bytes as an element; false when the value is not below the prime.
		/// </summary>
		public static bool DecodeElement(ref WordBlock result, byte[] input)
		{
			BigInteger value = FromLittleEndian(input, 0, 56);
			if (result == null)
			{
				result = new WordBlock();
			}
			Store(result, value);
			return value < P448;
		}

		/// <summary>
		/// All ones when both elements are equal, else 0.
		/// </summary>
		public static int AreEqual(WordBlock a, WordBlock b)
		{
			return Load(a) == Load(b) ? -1 : 0;
		}

		// ================= Ed448 points =================

		public static void LoadBasePoint(WordPair pair)
		{
			Store(pair.Left, Base448[0]);
			Store(pair.Right, Base448[1]);
		}

		/// <summary>
		/// The base point of the window table, which is the same generator.
		/// </summary>
		public static void LoadAlternateBasePoint(WordPair pair)
		{
			LoadBasePoint(pair);
		}

		public static void ToQuintet(ref WordQuintet target, WordPair pair)
		{
			SetPoint(ref target, new BigInteger[] { Load(pair.Left), Load(pair.Right), BigInteger.One });
		}

		public static void ToQuintetB(ref WordQuintetB target, WordQuintet source)
		{
			SetPoint(ref target, GetPoint(source));
		}

		public static void CopyQuintet(ref WordQuintet target, WordQuintet source)
		{
			SetPoint(ref target, GetPoint(source));
		}

		public static void CopyQuintetB(ref WordQuintetB target, WordQuintetB source)
		{
			SetPoint(ref target, GetPoint(source));
		}

		public static void DoubleQuintet(WordQuintet point)
		{
			BigInteger[] p = GetPoint(point);
			SetPoint(ref point, Add448(p, p));
		}

		public static void DoublePoint(WordQuintetB point)
		{
			BigInteger[] p = GetPoint(point);
			SetPoint(ref point, Add448(p, p));
		}

		/// <summary>
		/// The addition form of a point: (y - x, y + x, 2d*x*y) over the denominator 1.
		/// </summary>
		public static void ToHolder(ref WordTripleHolder holder, WordQuintetB point)
		{
			if (holder == null)
			{
				holder = new WordTripleHolder();
			}
			BigInteger[] p = Affine448(GetPoint(point));
			Store(holder.Triple.Left, p[1] - p[0]);
			Store(holder.Triple.Right, p[1] + p[0]);
			Store(holder.Triple.Sum, 2 * D448 * p[0] % P448 * p[1]);
			Store(holder.Extra, BigInteger.One);
		}

		public static void CopyTriple(ref WordTriple target, WordTriple source)
		{
			if (target == null)
			{
				target = new WordTriple();
			}
			Store(target.Left, Load(source.Left));
			Store(target.Right, Load(source.Right));
			Store(target.Sum, Load(source.Sum));
		}

		public static void AddPoint(ref WordQuintetB point, WordTripleHolder holder)
		{
			SetPoint(ref point, Add448(GetPoint(point), FromHolder(holder, false)));
		}

		public static void SubtractPoint(ref WordQuintetB point, WordTripleHolder holder)
		{
			SetPoint(ref point, Add448(GetPoint(point), FromHolder(holder, true)));
		}

		/// <summary>
		/// point = s * B for a scalar of the given bit length.
		/// </summary>
		public static void ScalarMultiplyBase(ref WordQuintetB point, uint[] scalar, int bits)
		{
			SetPoint(ref point, Multiply448(new BigInteger[] { Base448[0], Base448[1], BigInteger.One }, FromWords(scalar, scalar.Length)));
		}

		public static void ScalarMultiplyBase(WordQuintet point, uint[] scalar)
		{
			SetPoint(ref point, Multiply448(new BigInteger[] { Base448[0], Base448[1], BigInteger.One }, FromWords(scalar, scalar.Length)));
		}

		/// <summary>
		/// point = k * point.
		/// </summary>
		public static void ScalarMultiply(ref WordQuintetB point, uint[] scalar)
		{
			SetPoint(ref point, Multiply448(GetPoint(point), FromWords(scalar, scalar.Length)));
		}

		/// <summary>
		/// point = a * point + b * B.
		/// </summary>
		public static void DoubleScalarMultiply(WordQuintetB point, uint[] a, int aBits, uint[] b, int bBits)
		{
			BigInteger[] first = Multiply448(GetPoint(point), FromWords(a, a.Length));
			BigInteger[] second = Multiply448(new BigInteger[] { Base448[0], Base448[1], BigInteger.One }, FromWords(b, b.Length));
			SetPoint(ref point, Add448(first, second));
		}

		public static bool PointsEqual(WordQuintetB first, WordQuintetB second)
		{
			BigInteger[] p = Affine448(GetPoint(first));
			BigInteger[] q = Affine448(GetPoint(second));
			return p[0] == q[0] && p[1] == q[1];
		}

		/// <summary>
		/// The RFC 8032 encoding of the point: 57 bytes, y with the low bit of x on top.
		/// </summary>
		public static void EncodePoint(byte[] output, WordQuintet point)
		{
			BigInteger[] p = Affine448(GetPoint(point));
			ToLittleEndian(p[1], output, 0, 57);
			if (!p[0].IsEven)
			{
				output[56] |= 0x80;
			}
		}

		/// <summary>
		/// Decodes an RFC 8032 point from the first 57 bytes; false when they encode none.
		/// </summary>
		public static bool DecodePoint(ref WordQuintet point, byte[] input)
		{
			int sign = input[56] >> 7;
			if ((input[56] & 0x7F) != 0)
			{
				return false;
			}
			BigInteger y = FromLittleEndian(input, 0, 56);
			if (y >= P448)
			{
				return false;
			}
			BigInteger u = Mod(y * y - 1, P448);
			BigInteger v = Mod(D448 * y * y - 1, P448);
			BigInteger u3v = u * u % P448 * u % P448 * v % P448;
			BigInteger u5v3 = u3v * u % P448 * u % P448 * v % P448 * v % P448;
			BigInteger x = u3v * BigInteger.ModPow(u5v3, (P448 - 3) / 4, P448) % P448;
			if (v * x % P448 * x % P448 != u)
			{
				return false;
			}
			if (x.IsZero && sign == 1)
			{
				return false;
			}
			if ((int)(x % 2) != sign)
			{
				x = P448 - x;
			}
			SetPoint(ref point, new BigInteger[] { x, y, BigInteger.One });
			return true;
		}

		/// <summary>
		/// The element x/y of the point (0 when y is 0). A point and its sum with (0, -1) give the
		/// same value.
		/// </summary>
		public static void XOverY(ref WordBlock result, WordQuintetB point)
		{
			BigInteger[] p = Affine448(GetPoint(point));
			if (result == null)
			{
				result = new WordBlock();
			}
			Store(result, p[1].IsZero ? BigInteger.Zero : p[0] * Inverse(p[1], P448));
		}

		/// <summary>
		/// From an element t made by XOverY for a point Q, stores 2Q; all ones on success, 0 when no
		/// point has x/y = t.
		/// </summary>
		public static int DoubleFromXOverY(ref WordQuintetB point, WordBlock value)
		{
			BigInteger t = Load(value);
			BigInteger yy;
			if (t.IsZero)
			{
				yy = BigInteger.One;
			}
			else
			{
				BigInteger t2 = t * t % P448;
				BigInteger b = (1 + t2) % P448;
				BigInteger a = D448 * t2 % P448;
				BigInteger discriminant = Mod(b * b - 4 * a, P448);
				BigInteger root = Sqrt448(discriminant);
				if (root < 0)
				{
					return 0;
				}
				BigInteger twoA = Inverse(2 * a % P448, P448);
				yy = (b + root) * twoA % P448;
				if (Sqrt448(yy) < 0)
				{
					yy = Mod((b - root) * twoA, P448);
				}
			}
			BigInteger y = Sqrt448(yy);
			if (y < 0)
			{
				return 0;
			}
			BigInteger x = t * y % P448;
			BigInteger[] p = { x, y, BigInteger.One };
			SetPoint(ref point, Add448(p, p));
			return -1;
		}

		private static BigInteger Sqrt448(BigInteger value)
		{
			BigInteger root = BigInteger.ModPow(value, (P448 + 1) / 4, P448);
			return root * root % P448 == Mod(value, P448) ? root : BigInteger.MinusOne;
		}

		private static BigInteger[] FromHolder(WordTripleHolder holder, bool negate)
		{
			BigInteger extra = Load(holder.Extra);
			BigInteger ei = extra.IsZero ? BigInteger.One : Inverse(extra, P448);
			BigInteger yMinusX = Load(holder.Triple.Left) * ei % P448;
			BigInteger yPlusX = Load(holder.Triple.Right) * ei % P448;
			BigInteger half = Inverse(2, P448);
			BigInteger x = Mod((yPlusX - yMinusX) * half, P448);
			BigInteger y = (yPlusX + yMinusX) * half % P448;
			return new BigInteger[] { negate ? Mod(-x, P448) : x, y, BigInteger.One };
		}

		/// <summary>
		/// Projective addition on x^2 + y^2 = 1 + d x^2 y^2; complete, so it also doubles.
		/// </summary>
		private static BigInteger[] Add448(BigInteger[] p, BigInteger[] q)
		{
			BigInteger a = p[2] * q[2] % P448;
			BigInteger b = a * a % P448;
			BigInteger c = p[0] * q[0] % P448;
			BigInteger d = p[1] * q[1] % P448;
			BigInteger e = D448 * c % P448 * d % P448;
			BigInteger f = Mod(b - e, P448);
			BigInteger g = (b + e) % P448;
			BigInteger h = Mod((p[0] + p[1]) * (q[0] + q[1]) - c - d, P448);
			return new BigInteger[] { a * f % P448 * h % P448, a * g % P448 * Mod(d - c, P448) % P448, f * g % P448 };
		}

		private static BigInteger[] Multiply448(BigInteger[] point, BigInteger scalar)
		{
			BigInteger[] result = { BigInteger.Zero, BigInteger.One, BigInteger.One };
			byte[] bits = scalar.ToByteArray();
			for (int bit = bits.Length * 8 - 1; bit >= 0; bit--)
			{
				result = Add448(result, result);
				if ((bits[bit >> 3] >> (bit & 7) & 1) != 0)
				{
					result = Add448(result, point);
				}
			}
			return result;
		}

		private static BigInteger[] Affine448(BigInteger[] point)
		{
			BigInteger zi = Inverse(point[2], P448);
			return new BigInteger[] { point[0] * zi % P448, point[1] * zi % P448 };
		}

		private static BigInteger[] GetPoint(WordQuintet point)
		{
			return new BigInteger[] { Load(point.Head), Load(point.Tail), Load(point.Middle) };
		}

		private static BigInteger[] GetPoint(WordQuintetB point)
		{
			return new BigInteger[] { Load(point.One), Load(point.Two), Load(point.Three) };
		}

		private static void SetPoint(ref WordQuintet target, BigInteger[] point)
		{
			if (target == null)
			{
				target = new WordQuintet();
			}
			BigInteger[] p = Affine448(point);
			Store(target.Head, p[0]);
			Store(target.Tail, p[1]);
			Store(target.Middle, BigInteger.One);
			Store(target.Upper, p[0] * p[1]);
			Store(target.Lower, BigInteger.One);
		}

		private static void SetPoint(ref WordQuintetB target, BigInteger[] point)
		{
			if (target == null)
			{
				target = new WordQuintetB();
			}
			BigInteger[] p = Affine448(point);
			Store(target.One, p[0]);
			Store(target.Two, p[1]);
			Store(target.Three, BigInteger.One);
			Store(target.Four, p[0] * p[1]);
			Store(target.Five, BigInteger.One);
		}

		// ================= Ed448 scalars (14 words modulo the group order) =================

		/// <summary>
		/// Reads count bytes as a number and stores it reduced modulo the group order.
		/// </summary>
		public static void ReduceScalar(ref uint[] result, byte[] input, int count)
		{
			StoreWords(ref result, FromLittleEndian(input, 0, count) % L448, 14);
		}

		/// <summary>
		/// Reads a 56-byte scalar and stores it reduced; all ones when it was below the group order,
		/// else 0.
		/// </summary>
		public static int DecodeScalar(ref uint[] result, byte[] input)
		{
			BigInteger value = FromLittleEndian(input, 0, 56);
			StoreWords(ref result, value % L448, 14);
			return value < L448 ? -1 : 0;
		}

		/// <summary>
		/// Writes the first count bytes of the scalar.
		/// </summary>
		public static void EncodeScalar(ref byte[] output, uint[] scalar, int count)
		{
			ToLittleEndian(FromWords(scalar, scalar.Length), output, 0, count);
		}

		/// <summary>
		/// accumulator = (accumulator when doAdd is nonzero, else 0) + a * b, modulo the group order.
		/// </summary>
		public static void MultiplyAddScalar(ref uint[] accumulator, int accumulatorWords, uint[] a, int aWords, uint[] b, int bWords, int doAdd)
		{
			BigInteger value = FromWords(a, aWords) * FromWords(b, bWords);
			if (doAdd != 0)
			{
				value += FromWords(accumulator, accumulatorWords);
			}
			StoreWords(ref accumulator, value % L448, accumulatorWords);
		}

		/// <summary>
		/// scalar = -scalar modulo the group order.
		/// </summary>
		public static void NegateScalar(ref uint[] scalar, int words)
		{
			StoreWords(ref scalar, Mod(-FromWords(scalar, words), L448), words);
		}

		/// <summary>
		/// result = a + (c masked), over aWords words; returns the carry out of the top word.
		/// </summary>
		public static int AddMasked(ref uint[] result, uint[] a, int aWords, uint[] c, int cOffset, int cWords, int mask)
		{
			uint[] sum = new uint[aWords];
			ulong carry = 0;
			for (int index = 0; index < aWords; index++)
			{
				ulong addend = index < cWords ? (c[cOffset + index] & (uint)mask) : 0u;
				carry += a[index] + addend;
				sum[index] = (uint)carry;
				carry >>= 32;
			}
			if (result == null || result.Length < aWords)
			{
				result = new uint[aWords];
			}
			System.Array.Copy(sum, result, aWords);
			return (int)carry;
		}

		/// <summary>
		/// scalar (words plus carry above them) reduced modulo the group order.
		/// </summary>
		public static void ReduceScalar(ref uint[] scalar, int words, uint carry)
		{
			BigInteger value = FromWords(scalar, words) + ((BigInteger)carry << (32 * words));
			StoreWords(ref scalar, value % L448, words);
		}

		/// <summary>
		/// words (count words plus carry above them) reduced modulo the order the context describes:
		/// 2^(32*(Bits-1) + Modulus) minus the Rounds words of Table.
		/// </summary>
		public static void ReduceWords(ref uint[] words, int count, uint carry, ModularContext context)
		{
			BigInteger order = (BigInteger.One << (32 * (context.Bits - 1) + (int)context.Modulus)) - FromWords(context.Table, context.Rounds);
			BigInteger value = FromWords(words, count) + ((BigInteger)carry << (32 * count));
			StoreWords(ref words, value % order, count);
		}

		/// <summary>
		/// result[offset..] = -(a + (c masked)) over aWords words, two's complement.
		/// </summary>
		public static void ReduceInto(ref uint[] result, int offset, uint[] a, int aWords, uint[] c, int cWords, int mask)
		{
			BigInteger value = FromWords(a, aWords);
			uint[] masked = new uint[cWords];
			for (int index = 0; index < cWords; index++)
			{
				masked[index] = c[index] & (uint)mask;
			}
			value += FromWords(masked, cWords);
			BigInteger modulus = BigInteger.One << (32 * aWords);
			BigInteger negative = Mod(-value, modulus);
			for (int index = 0; index < aWords; index++)
			{
				result[offset + index] = (uint)(negative & 0xFFFFFFFF);
				negative >>= 32;
			}
		}

		// ================= helpers =================

		private static BigInteger FromWords(uint[] words, int count)
		{
			BigInteger value = BigInteger.Zero;
			for (int index = Math.Min(count, words.Length) - 1; index >= 0; index--)
			{
				value = (value << 32) + words[index];
			}
			return value;
		}

		private static void StoreWords(ref uint[] words, BigInteger value, int count)
		{
			if (words == null || words.Length < count)
			{
				words = new uint[count];
			}
			for (int index = 0; index < count; index++)
			{
				words[index] = (uint)(value & 0xFFFFFFFF);
				value >>= 32;
			}
		}

		private static BigInteger FromLittleEndian(byte[] input, int offset, int count)
		{
			byte[] bytes = new byte[count + 1];
			System.Array.Copy(input, offset, bytes, 0, Math.Min(count, input.Length - offset));
			return new BigInteger(bytes);
		}

		internal static void ToLittleEndian(BigInteger value, byte[] output, int offset, int count)
		{
			byte[] bytes = value.ToByteArray();
			for (int index = 0; index < count; index++)
			{
				output[offset + index] = index < bytes.Length ? bytes[index] : (byte)0;
			}
		}

		internal static BigInteger Mod(BigInteger value, BigInteger modulus)
		{
			BigInteger result = value % modulus;
			return result.Sign < 0 ? result + modulus : result;
		}

		internal static BigInteger Inverse(BigInteger value, BigInteger prime)
		{
			return BigInteger.ModPow(Mod(value, prime), prime - 2, prime);
		}
	}
}
