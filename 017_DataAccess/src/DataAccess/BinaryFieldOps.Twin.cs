using BigNumber5 = DataAccess.BigNumber2;
namespace DataAccess
{
	// BinaryFieldOps and BinaryFieldMath are one class under two names, each missing a piece the
	// other holds: the binary-field helpers below are BinaryFieldMath's.
	internal sealed partial class BinaryFieldOps
	{
		public static void CopyValue(ref BigNumber5 value, BigNumber5 modulus)
		{
			BinaryFieldMath.AssignFrom(ref value, modulus);
		}

		public static void AssignValue(ref BigNumber5 value, BigNumber5 modulus)
		{
			BinaryFieldMath.AssignValue(ref value, modulus);
		}

		public static bool EqualsValue(BigNumber5 value, BigNumber5 modulus)
		{
			return BinaryFieldMath.IsEqualTo(value, modulus);
		}

		public static bool MatchesValue(BigNumber5 value, BigNumber5 modulus)
		{
			return BinaryFieldMath.IsGreaterThan(value, modulus);
		}

		public static int ComputeDegreeDifference(BigNumber5 first, BigNumber5 second, BigNumber5 modulus)
		{
			return BinaryFieldMath.CompareValues(first, second, modulus);
		}

		public static void XorInto(BigNumber5 first, BigNumber5 second, BigNumber5 modulus, ref BigNumber5 result)
		{
			BinaryFieldMath.XorInto(first, second, modulus, ref result);
		}

		public static void DispatchOperation(ref BigNumber5 value, BigNumber5 modulus, int operation)
		{
			BinaryFieldMath.AssignFromWords(ref value, modulus, operation);
		}

		public static void ExtractIndexSets(BigNumber5 polynomial, int[] degree, int[] first, int[] second, int[] third)
		{
			BinaryFieldMath.ScanBits(polynomial, degree, first, second, third);
		}

		public static void InitializeState(BigNumber5 polynomial, int degree, int first, int second, int third)
		{
			BinaryFieldMath.SetBitLength(polynomial, degree, first, second, third);
		}

		public static byte[] ExtractBytes(BigNumber5 value)
		{
			return BinaryFieldMath.ToByteArray(value);
		}
	}
}
