/*
 * Modular arithmetic on multiword numbers stored as 32-bit words in Words, with the word count
 * taken from a modulus argument's Length. AddMod and HalveMod are the basic steps: one subtracts
 * modulo the modulus and the other halves modulo it. DivideMod and ModInverseAlt run a binary
 * extended Euclid loop built from those two steps. The two ladder methods chain AddMod and
 * HalveMod with MultiplyModulo, ModularReduce and AddWithCarry, so their outputs depend on the
 * exact order of calls. Every result goes to a ref output whose Length is set to the modulus
 * length.
 */
using Microsoft.VisualBasic;
using System.Configuration.Install;
using System.Data.Common;
using System.Management;
using System.ServiceProcess;
using System.Security.Permissions;

namespace DataAccess
{
	internal sealed partial class BinaryFieldMath
	{
		/// <summary>
		/// Computes A_0 − A_1 word by word when CompareWords is non-negative, otherwise A_0 + A_2 −
		/// A_1, so a negative difference wraps by the modulus A_2. For example, with A_2 = 7, A_0 =
		/// 2 and A_1 = 5, the second branch gives 2 + 7 − 5 = 4.
		/// </summary>
		public static void AddMod(BigNumber2 A_0, BigNumber2 A_1, BigNumber2 A_2, ref BigNumber2 A_3)
		{
			// num holds the borrow in the first branch and the addition carry in the second; num2
			// holds the second branch's borrow.
			uint num = 0U;
			uint num2 = 0U;
			int num3;
			if (CompareWords(A_0, A_1, A_2) >= 0)
			{
				for (num3 = 0; num3 < A_2.Length; num3++)
				{
					uint num5 = A_1.Words[num3];
					uint num6 = A_0.Words[num3];
					// A pending borrow stays set when the two words are equal, because x − x − 1
					// borrows again.
					if (num == 0U)
					{
						if (num6 < num5)
						{
							num = ~num;
						}
						A_3.Words[num3] = num6 - num5;
					}
					else
					{
						if (num6 > num5)
						{
							num = 0U;
						}
						A_3.Words[num3] = num6 - num5 - 1U;
					}
				}
			}
			else
			{
				for (num3 = 0; num3 < A_2.Length; num3++)
				{
					// Adding the low 31 bits keeps the sum from overflowing. Bit 31 of that sum
					// plus both top bits gives 0 to 3: bit 0 becomes the result's top bit and bit
					// 1 the carry. For example, 0x80000000 + 0x80000000 gives num = 2, a zero word
					// and a carry of 1.
					uint num4 = (A_0.Words[num3] & 2147483647U) + (A_2.Words[num3] & 2147483647U) + num;
					num = (A_0.Words[num3] >> 31) + (A_2.Words[num3] >> 31) + (num4 >> 31);
					num4 = (num4 & 2147483647U) | num << 31;
					num >>= 1;
					uint num5 = A_1.Words[num3];
					if (num2 == 0U)
					{
						if (num4 < num5)
						{
							num2 = ~num2;
						}
						A_3.Words[num3] = num4 - num5;
					}
					else
					{
						if (num4 > num5)
						{
							num2 = 0U;
						}
						A_3.Words[num3] = num4 - num5 - 1U;
					}
				}
			}
			A_3.Length = A_2.Length;
		}

		/// <summary>
		/// Halves A_0 modulo A_1. An even value is shifted right, and an odd value first has A_1
		/// added so the sum is even; with A_1 = 7 and A_0 = 3, (3 + 7) / 2 = 5 and 2·5 ≡ 3.
		/// </summary>
		public static void HalveMod(BigNumber2 A_0, BigNumber2 A_1, ref BigNumber2 A_2)
		{
			int num2;
			if ((A_0.Words[0] & 1U) == 0U)
			{
				for (num2 = 0; num2 < A_1.Length - 1; num2++)
				{
					// Each word takes the low bit of the next word as its top bit.
					A_2.Words[num2] = (A_0.Words[num2] >> 1) | (A_0.Words[num2 + 1] << 31);
				}
				A_2.Words[A_1.Length - 1] = A_0.Words[A_1.Length - 1] >> 1;
			}
			else
			{
				uint num = 0U;
				for (num2 = 0; num2 < A_1.Length; num2++)
				{
					uint num3 = (A_0.Words[num2] & 2147483647U) + (A_1.Words[num2] & 2147483647U) + num;
					num = (A_0.Words[num2] >> 31) + (A_1.Words[num2] >> 31) + (num3 >> 31);
					A_2.Words[num2] = (num3 & 2147483647U) | (num << 31);
					num >>= 1;
				}
				// The carry out of A_0 + A_1 goes into an extra word, so A_2 must hold A_1.Length
				// + 1 words.
				A_2.Words[A_1.Length] = num;
				for (num2 = 0; num2 < A_1.Length; num2++)
				{
					// The last pass shifts in the carry word, so the top bit of the sum is kept.
					A_2.Words[num2] = (A_2.Words[num2] >> 1) | (A_2.Words[num2 + 1] << 31);
				}
			}
			A_2.Length = A_1.Length;
		}

		/// <summary>
		/// Keeps x1·A_1 ≡ u·A_0 and x2·A_1 ≡ v·A_0 modulo A_2, with u = number, v = number2, x1 =
		/// number3 and x2 = number4. Every halving or subtraction is applied to both sides of a
		/// pair.
		/// </summary>
		public static void DivideMod(BigNumber2 A_0, BigNumber2 A_1, BigNumber2 A_2, ref BigNumber2 A_3)
		{
			BigNumber2 number = new BigNumber2();
			BigNumber2 number2 = new BigNumber2();
			BigNumber2 number3 = new BigNumber2();
			BigNumber2 number4 = new BigNumber2();
			BigNumber2.CopyFrom(ref number, A_1);
			BigNumber2.CopyFrom(ref number2, A_2);
			BigNumber2.CopyFrom(ref number3, A_0);
			AssignZeroed(ref number4, A_2);
			// A zero A_1 never ends the inner halving loop, because zero is always even.
			while (!AllWordsEqual(number, A_2) && !AllWordsEqual(number2, A_2))
			{
				while ((number.Words[0] & 1U) == 0U)
				{
					HalveMod(number, A_2, ref number);
					HalveMod(number3, A_2, ref number3);
				}
				while ((number2.Words[0] & 1U) == 0U)
				{
					HalveMod(number2, A_2, ref number2);
					HalveMod(number4, A_2, ref number4);
				}
				// The smaller of u and v is subtracted from the larger, and the same difference is
				// applied to the partner values.
				if (CompareWords(number, number2, A_2) < 0)
				{
					AddMod(number2, number, A_2, ref number2);
					AddMod(number4, number3, A_2, ref number4);
				}
				else
				{
					AddMod(number, number2, A_2, ref number);
					AddMod(number3, number4, A_2, ref number3);
				}
			}
			// The x value returned is the partner of whichever of u or v made AllWordsEqual stop
			// the loop.
			if (!AllWordsEqual(number, A_2))
			{
				BigNumber2.CopyFrom(ref A_3, number4);
			}
			else
			{
				BigNumber2.CopyFrom(ref A_3, number3);
			}
			A_3.Length = A_2.Length;
		}

		/// <summary>
		/// Runs the same loop as DivideMod, but x1 starts from AssignOne, so x1·A_0 ≡ u and x2·A_0
		/// ≡ v modulo A_1.
		/// </summary>
		public static void ModInverseAlt(BigNumber2 A_0, BigNumber2 A_1, ref BigNumber2 A_2)
		{
			BigNumber2 number = new BigNumber2();
			BigNumber2 number2 = new BigNumber2();
			BigNumber2 number3 = new BigNumber2();
			BigNumber2 number4 = new BigNumber2();
			BigNumber2.CopyFrom(ref number, A_0);
			BigNumber2.CopyFrom(ref number2, A_1);
			AssignOne(ref number3, A_1);
			AssignZeroed(ref number4, A_1);
			// The non-short-circuit | evaluates both tests but yields the same condition as
			// &&-negation in DivideMod.
			while (!(AllWordsEqual(number, A_1) | AllWordsEqual(number2, A_1)))
			{
				while ((number.Words[0] & 1U) == 0U)
				{
					HalveMod(number, A_1, ref number);
					HalveMod(number3, A_1, ref number3);
				}
				while ((number2.Words[0] & 1U) == 0U)
				{
					HalveMod(number2, A_1, ref number2);
					HalveMod(number4, A_1, ref number4);
				}
				if (CompareWords(number, number2, A_1) < 0)
				{
					AddMod(number2, number, A_1, ref number2);
					AddMod(number4, number3, A_1, ref number4);
				}
				else
				{
					AddMod(number, number2, A_1, ref number);
					AddMod(number3, number4, A_1, ref number3);
				}
			}
			if (!AllWordsEqual(number, A_1))
			{
				BigNumber2.CopyFrom(ref A_2, number4);
			}
			else
			{
				BigNumber2.CopyFrom(ref A_2, number3);
			}
			A_2.Length = A_1.Length;
		}

		public static void LadderStep(BigNumber2 A_0, BigNumber2 A_1, BigNumber2 A_2, BigNumber2 A_3, BigNumber2 A_4, int A_5, ref BigNumber2 A_6, ref BigNumber2 A_7, ref BigNumber2 A_8)
		{
			// An empty A_0 produces an empty A_6 and leaves A_7 and A_8 unwritten.
			if (A_0.Length == 0)
			{
				A_6.Length = 0;
			}
			else
			{
				BigNumber2 number = new BigNumber2();
				BigNumber2 number2 = new BigNumber2();
				BigNumber2 number3 = new BigNumber2();
				BigNumber2 number4 = new BigNumber2();
				BigNumber2 scratch = new BigNumber2();
				BigNumber2 scratch2 = new BigNumber2();
				// When IsPrefixZero holds, the term built from A_2 and A_4 is replaced by zero,
				// which skips three calls.
				if (IsPrefixZero(A_4, A_3))
				{
					AssignZeroed(ref number, A_3);
				}
				else
				{
					MultiplyModulo(A_2, A_3, scratch, scratch2, A_5, ref number);
					MultiplyModulo(number, A_3, scratch, scratch2, A_5, ref number3);
					ModularReduce(A_4, number3, A_3, scratch, scratch2, A_5, ref number);
				}
				MultiplyModulo(A_0, A_3, scratch, scratch2, A_5, ref number2);
				AddWithCarry(number2, number2, A_3, ref number3);
				AddWithCarry(number3, number2, A_3, ref number2);
				AddWithCarry(number, number2, A_3, ref number3);
				// A_1 is combined with itself, and the result is used both for A_8 and for the A_7
				// chain.
				AddWithCarry(A_1, A_1, A_3, ref number);
				ModularReduce(number, A_2, A_3, scratch, scratch2, A_5, ref A_8);
				// A_7 is used as a working value here; its final value is only written at the end.
				MultiplyModulo(number, A_3, scratch, scratch2, A_5, ref A_7);
				ModularReduce(A_7, A_0, A_3, scratch, scratch2, A_5, ref number4);
				MultiplyModulo(A_7, A_3, scratch, scratch2, A_5, ref number);
				HalveMod(number, A_3, ref A_7);
				MultiplyModulo(number3, A_3, scratch, scratch2, A_5, ref number);
				AddWithCarry(number4, number4, A_3, ref number2);
				// A_6 is the AddMod difference of the MultiplyModulo result of number3 and the
				// doubled number4.
				AddMod(number, number2, A_3, ref A_6);
				AddMod(number4, A_6, A_3, ref number);
				ModularReduce(number, number3, A_3, scratch, scratch2, A_5, ref number2);
				AddMod(number2, A_7, A_3, ref number);
				BigNumber2.CopyFrom(ref A_7, number);
			}
		}

		/// <summary>
		/// Same sequence as LadderStep from the A_1 step onward, but the first term comes from A_0
		/// and A_2 through one MultiplyModulo, an AddMod difference, an AddWithCarry sum and a
		/// ModularReduce.
		/// </summary>
		public static void LadderStepAlt(BigNumber2 A_0, BigNumber2 A_1, BigNumber2 A_2, BigNumber2 A_3, int A_4, ref BigNumber2 A_5, ref BigNumber2 A_6, ref BigNumber2 A_7)
		{
			if (A_0.Length == 0)
			{
				A_5.Length = 0;
			}
			else
			{
				BigNumber2 number = new BigNumber2();
				BigNumber2 number2 = new BigNumber2();
				BigNumber2 number3 = new BigNumber2();
				BigNumber2 number4 = new BigNumber2();
				BigNumber2 number5 = new BigNumber2();
				BigNumber2 scratch = new BigNumber2();
				MultiplyModulo(A_2, A_3, number5, scratch, A_4, ref number);
				AddMod(A_0, number, A_3, ref number3);
				AddWithCarry(A_0, number, A_3, ref number2);
				ModularReduce(number2, number3, A_3, number5, scratch, A_4, ref number);
				AddWithCarry(number, number, A_3, ref number5);
				AddWithCarry(number5, number, A_3, ref number3);
				AddWithCarry(A_1, A_1, A_3, ref number);
				ModularReduce(number, A_2, A_3, number5, scratch, A_4, ref A_7);
				MultiplyModulo(number, A_3, number5, scratch, A_4, ref A_6);
				ModularReduce(A_6, A_0, A_3, number5, scratch, A_4, ref number4);
				MultiplyModulo(A_6, A_3, number5, scratch, A_4, ref number);
				HalveMod(number, A_3, ref A_6);
				MultiplyModulo(number3, A_3, number5, scratch, A_4, ref number);
				AddWithCarry(number4, number4, A_3, ref number2);
				AddMod(number, number2, A_3, ref A_5);
				AddMod(number4, A_5, A_3, ref number);
				ModularReduce(number, number3, A_3, number5, scratch, A_4, ref number2);
				AddMod(number2, A_6, A_3, ref number);
				BigNumber2.CopyFrom(ref A_6, number);
			}
		}
	}
}
