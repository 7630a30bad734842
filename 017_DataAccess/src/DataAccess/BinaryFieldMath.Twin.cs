namespace DataAccess
{
	// BinaryFieldMath and BinaryFieldOps are one class under two names, each missing a piece the
	// other holds: the word helpers and prime-field reductions below are BinaryFieldOps's.
	internal sealed partial class BinaryFieldMath
	{
		public static void ModularReduce(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, BigNumber2 scratch, BigNumber2 scratch2, int operation, ref BigNumber2 result)
		{
			BinaryFieldOps.ModularMultiply(left, right, modulus, scratch, scratch2, operation, ref result);
		}

		public static void MultiplyModulo(BigNumber2 value, BigNumber2 modulus, BigNumber2 scratch, BigNumber2 scratch2, int operation, ref BigNumber2 result)
		{
			BinaryFieldOps.ModularSquare(value, modulus, scratch, scratch2, operation, ref result);
		}

		public static void AddWithCarry(BigNumber2 left, BigNumber2 right, BigNumber2 modulus, ref BigNumber2 result)
		{
			BinaryFieldOps.AddModulo(left, right, modulus, ref result);
		}

		public static bool IsPrefixZero(BigNumber2 value, BigNumber2 modulus)
		{
			return BinaryFieldOps.IsZero(value, modulus);
		}

		public static bool AllWordsEqual(BigNumber2 value, BigNumber2 modulus)
		{
			return BinaryFieldOps.IsOne(value, modulus);
		}

		public static int CompareWords(BigNumber2 first, BigNumber2 second, BigNumber2 modulus)
		{
			return BinaryFieldOps.CompareMagnitude(first, second, modulus);
		}

		public static void AssignZeroed(ref BigNumber2 value, BigNumber2 modulus)
		{
			BinaryFieldOps.AssignFrom(ref value, modulus);
		}

		public static void AssignOne(ref BigNumber2 value, BigNumber2 modulus)
		{
			BinaryFieldOps.SetToOne(ref value, modulus);
		}

		public static void AssignWithLowWord(ref BigNumber2 value, BigNumber2 modulus, uint word)
		{
			BinaryFieldOps.AssignSingleWord(ref value, modulus, word);
		}

		public static void MixLowWords(BigNumber2 value)
		{
			BinaryFieldOps.ReduceFieldFrom17(value);
		}

		public static void MixMidWords(BigNumber2 value)
		{
			BinaryFieldOps.ReduceFieldFrom25(value);
		}

		public static void ClearWords(BigNumber2 value)
		{
			BinaryFieldOps.ReduceFieldFrom35(value);
		}
	}
}
