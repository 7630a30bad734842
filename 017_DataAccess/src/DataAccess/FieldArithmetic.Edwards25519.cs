using System.Numerics;
using App.Messaging;

namespace DataAccess
{
	// The Ed25519 point forms ScalarMultiplyBase and DoubleScalarMultiply work on. A coordinate is
	// 015's Ed25519 field element IntSet; the arithmetic runs through 015's FieldMath.

	/// <summary>Extended point (X, Y, Z, T = XY/Z).</summary>
	internal sealed partial class EntryHolder
	{
		public IntSet First = new IntSet();
		public IntSet Second = new IntSet();
		public IntSet Third = new IntSet();
		public IntSet Fourth = new IntSet();
	}

	/// <summary>Projective point (X, Y, Z).</summary>
	internal sealed class IndexHolder
	{
		public IntSet First = new IntSet();
		public IntSet Second = new IntSet();
		public IntSet Third = new IntSet();
	}

	/// <summary>Completed point ((X : Z), (Y : T)), the result of an addition or doubling.</summary>
	internal sealed class TextHolder
	{
		public IntSet First = new IntSet();
		public IntSet Second = new IntSet();
		public IntSet Third = new IntSet();
		public IntSet Fourth = new IntSet();
	}

	/// <summary>Cached point (Y + X, Y - X, Z, 2dT).</summary>
	internal sealed partial class AssemblyHolder
	{
		public IntSet First = new IntSet();
		public IntSet Second = new IntSet();
		public IntSet Third = new IntSet();
		public IntSet Fourth = new IntSet();
	}

	/// <summary>Precomputed affine point (y + x, y - x, 2dxy).</summary>
	internal sealed class IndexTriple
	{
		public IntSet Left = new IntSet();
		public IntSet Middle = new IntSet();
		public IntSet Right = new IntSet();
	}

	internal sealed partial class FieldArithmetic
	{
		// Row i, entry j: (j + 1) * 256^i * B, the 32 rows of eight LadderStep selects from.
		private static IndexTriple[] precomputedTable = BuildPrecomputed(false);
		// B, 3B, ..., 15B for DoubleScalarMultiply.
		private static IndexTriple[] precomputedPoints = BuildPrecomputed(true);

		private static BigInteger Value(IntSet element)
		{
			return FieldMath.LoadLimbs(element);
		}

		private static void Store(IntSet element, BigInteger value)
		{
			FieldMath.StoreLimbs(element, FieldMath.Mod(value, FieldMath.P25519));
		}

		public static void AssignFieldElement(IntSet target, IntSet source)
		{
			Store(target, Value(source));
		}

		public static void NegateFieldElement(ref IntSet target, IntSet source)
		{
			Store(target, -Value(source));
		}

		public static void SetIdentity(EntryHolder point)
		{
			Store(point.First, 0);
			Store(point.Second, 1);
			Store(point.Third, 1);
			Store(point.Fourth, 0);
		}

		public static void SetProjectiveIdentity(IndexHolder point)
		{
			Store(point.First, 0);
			Store(point.Second, 1);
			Store(point.Third, 1);
		}

		public static void ResetPrecomputed(IndexTriple point)
		{
			Store(point.Left, 1);
			Store(point.Middle, 1);
			Store(point.Right, 0);
		}

		/// <summary>
		/// point becomes other when flag is 1 and stays as it is when flag is 0.
		/// </summary>
		public static void ConditionalMove(ref IndexTriple point, IndexTriple other, byte flag)
		{
			if (flag == 1)
			{
				AssignFieldElement(point.Left, other.Left);
				AssignFieldElement(point.Middle, other.Middle);
				AssignFieldElement(point.Right, other.Right);
			}
		}

		public static void SelectPrecomputed(ref IndexTriple point, int position, int flag)
		{
			ConditionalMove(ref point, precomputedTable[position], (byte)flag);
		}

		public static void ExtendedToCached(ref AssemblyHolder result, EntryHolder point)
		{
			BigInteger x = Value(point.First), y = Value(point.Second);
			Store(result.First, y + x);
			Store(result.Second, y - x);
			Store(result.Third, Value(point.Third));
			Store(result.Fourth, Value(point.Fourth) * 2 * FieldMath.D25519);
		}

		public static void DoubleExtended(ref TextHolder result, EntryHolder point)
		{
			Double(result, Value(point.First), Value(point.Second), Value(point.Third));
		}

		public static void DoubleProjective(ref TextHolder result, IndexHolder point)
		{
			Double(result, Value(point.First), Value(point.Second), Value(point.Third));
		}

		private static void Double(TextHolder result, BigInteger x, BigInteger y, BigInteger z)
		{
			BigInteger xx = x * x, yy = y * y;
			Store(result.Second, yy + xx);
			Store(result.Third, yy - xx);
			Store(result.First, (x + y) * (x + y) - yy - xx);
			Store(result.Fourth, 2 * z * z - yy + xx);
		}

		public static void CompletedToExtended(ref EntryHolder result, TextHolder point)
		{
			BigInteger x = Value(point.First), y = Value(point.Second), z = Value(point.Third), t = Value(point.Fourth);
			Store(result.First, x * t);
			Store(result.Second, y * z);
			Store(result.Third, z * t);
			Store(result.Fourth, x * y);
		}

		public static void CompletedToProjective(ref IndexHolder result, TextHolder point)
		{
			BigInteger x = Value(point.First), y = Value(point.Second), z = Value(point.Third), t = Value(point.Fourth);
			Store(result.First, x * t);
			Store(result.Second, y * z);
			Store(result.Third, z * t);
		}

		public static void AddCached(ref TextHolder result, EntryHolder point, AssemblyHolder other)
		{
			Add(result, point, Value(other.First), Value(other.Second), Value(other.Fourth), 2 * Value(other.Third));
		}

		public static void SubtractCached(ref TextHolder result, EntryHolder point, AssemblyHolder other)
		{
			Add(result, point, Value(other.Second), Value(other.First), -Value(other.Fourth), 2 * Value(other.Third));
		}

		public static void MixedAdd(ref TextHolder result, EntryHolder point, IndexTriple other)
		{
			Add(result, point, Value(other.Left), Value(other.Middle), Value(other.Right), 2);
		}

		public static void MixedSubtract(ref TextHolder result, EntryHolder point, IndexTriple other)
		{
			Add(result, point, Value(other.Middle), Value(other.Left), -Value(other.Right), 2);
		}

		/// <summary>
		/// The completed sum of point and (sum, difference, product, scale), the other point's
		/// Y + X, Y - X, 2dT and 2Z; a subtraction passes the negated point (swapped, product
		/// negated).
		/// </summary>
		private static void Add(TextHolder result, EntryHolder point, BigInteger sum, BigInteger difference, BigInteger product, BigInteger scale)
		{
			BigInteger x = Value(point.First), y = Value(point.Second);
			BigInteger a = (y + x) * sum, b = (y - x) * difference;
			BigInteger c = product * Value(point.Fourth), d = scale * Value(point.Third);
			Store(result.First, a - b);
			Store(result.Second, a + b);
			Store(result.Third, d + c);
			Store(result.Fourth, d - c);
		}

		public static void EncodePoint(byte[] output, EntryHolder point)
		{
			Encode(output, Value(point.First), Value(point.Second), Value(point.Third));
		}

		public static void EncodeProjective(byte[] output, IndexHolder point)
		{
			Encode(output, Value(point.First), Value(point.Second), Value(point.Third));
		}

		/// <summary>
		/// y in 32 little-endian bytes with the low bit of x in the top bit.
		/// </summary>
		private static void Encode(byte[] output, BigInteger x, BigInteger y, BigInteger z)
		{
			BigInteger inverse = FieldMath.Inverse(z, FieldMath.P25519);
			FieldMath.ToLittleEndian(y * inverse % FieldMath.P25519, output, 0, 32);
			if (!(x * inverse % FieldMath.P25519).IsEven)
			{
				output[31] |= 0x80;
			}
		}

		/// <summary>
		/// Decodes the point and stores its negative; false when the bytes encode no point.
		/// </summary>
		public static bool DecodePublicPoint(ref EntryHolder point, byte[] input)
		{
			BigInteger[] decoded = FieldMath.Decode25519(input);
			if (decoded == null)
			{
				return false;
			}
			Store(point.First, -decoded[0]);
			Store(point.Second, decoded[1]);
			Store(point.Third, 1);
			Store(point.Fourth, -decoded[0] * decoded[1]);
			return true;
		}

		public static void ReduceScalar(byte[] scalar)
		{
			FieldMath.ReduceScalar(scalar);
		}

		public static void MultiplyAddScalars(byte[] result, int offset, byte[] first, byte[] second, byte[] addend)
		{
			FieldMath.MultiplyAddScalar(result, offset, first, second, addend);
		}

		private static IndexTriple[] BuildPrecomputed(bool oddMultiples)
		{
			IndexTriple[] table = new IndexTriple[oddMultiples ? 8 : 256];
			BigInteger[] row = FieldMath.Base25519;
			BigInteger[] step = oddMultiples ? FieldMath.Add25519(row, row) : row;
			BigInteger[] point = row;
			for (int index = 0; index < table.Length; index++)
			{
				BigInteger[] affine = FieldMath.Affine25519(point);
				table[index] = new IndexTriple();
				Store(table[index].Left, affine[1] + affine[0]);
				Store(table[index].Middle, affine[1] - affine[0]);
				Store(table[index].Right, 2 * FieldMath.D25519 * affine[0] * affine[1]);
				if (!oddMultiples && index % 8 == 7)
				{
					// The next row starts at 256 times this row's first entry, 8 * its eighth.
					for (int doubling = 0; doubling < 5; doubling++)
					{
						point = FieldMath.Add25519(point, point);
					}
					row = point;
					step = row;
				}
				else
				{
					point = FieldMath.Add25519(point, step);
				}
			}
			return table;
		}
	}
}
