using System.Security.Cryptography;

namespace DataAccess
{
	/// <summary>
	/// The shared Ed448 tables of FieldArithmetic, 015's GeneratorTables under 017's names: the base
	/// point in its three forms, its 448 doublings (KeyWords), the fixed-base comb (RoundKeys, with
	/// its shape KeyWordCount, BlockWordCount, RoundCount, and its recoding words ScheduleWords),
	/// and the group order as a reduction context (Engine).
	/// </summary>
	internal sealed class CipherState
	{
		public static DecimalHolder[] RoundKeys = null;
		public static int KeyWordCount;
		public static int BlockWordCount;
		public static int RoundCount;
		public static DescriptorHolder[] KeyWords;
		public static uint[] ScheduleWords;
		public static VersionedData Engine = null;
		private static SegmentHolder basePair = new SegmentHolder();
		private static DescriptorHolder baseExtended = new DescriptorHolder();
		private static MethodHolder baseProjective = new MethodHolder();
		private static uint[] orderWords = new uint[] { 1420278541u, 3699850605u, 1916432554u, 3734191501u, 1361693039u, 1001465014u, 2201345046u };
		private static bool initialized = false;
		private static object baseLock = new object();
		private static object roundKeysLock = new object();
		private static object blocksLock = new object();

		public static void InitializeStateOnce()
		{
			if (!initialized)
			{
				lock (baseLock)
				{
					if (!initialized)
					{
						FieldArithmetic.ValidateWorkspace(basePair);
						FieldArithmetic.LoadPointInput(ref baseExtended, basePair);
						FieldArithmetic.ComputeProduct(ref baseProjective, baseExtended);
						initialized = true;
					}
				}
			}
		}

		public static void EnsureRoundKeys()
		{
			if (RoundKeys == null || RoundKeys.Length == 0)
			{
				lock (roundKeysLock)
				{
					if (RoundKeys == null || RoundKeys.Length == 0)
					{
						KeyWordCount = 8;
						BlockWordCount = 4;
						RoundCount = 14;
						RoundKeys = BuildRoundKeys(KeyWordCount, BlockWordCount, RoundCount);
					}
				}
			}
		}

		public static void EnsureBlocks()
		{
			if (KeyWords == null || KeyWords.Length == 0)
			{
				lock (blocksLock)
				{
					if (KeyWords == null || KeyWords.Length == 0)
					{
						KeyWords = BuildBlocks();
					}
				}
			}
		}

		/// <summary>
		/// Row k holds the base point doubled k times, for k = 0..447.
		/// </summary>
		private static DescriptorHolder[] BuildBlocks()
		{
			DescriptorHolder current = new DescriptorHolder();
			FieldArithmetic.CopyExtendedState(ref current, baseExtended);
			DescriptorHolder[] rows = new DescriptorHolder[448];
			for (int i = 0; i < rows.Length; i++)
			{
				rows[i] = new DescriptorHolder();
			}
			FieldArithmetic.CopyExtendedState(ref rows[0], current);
			for (int i = 1; i < rows.Length; i++)
			{
				FieldArithmetic.ReduceExtended(current);
				FieldArithmetic.CopyExtendedState(ref rows[i], current);
			}
			return rows;
		}

		/// <summary>
		/// The fixed-base comb: width * 2^(count - 1) entries of signed sums of base point
		/// multiples, brought to a common form with one batched inversion; 8, 4 and 14 cover 448
		/// bits. ScheduleWords gets 2^448 - 1 modulo the order in the slot of its parity and that
		/// value plus the order in the other.
		/// </summary>
		private static DecimalHolder[] BuildRoundKeys(int width, int count, int depth)
		{
			if (width < 1 || count < 1 || depth < 1 || width * count * depth < 446)
			{
				return null;
			}
			MethodHolder point = new MethodHolder();
			MethodHolder sum = new MethodHolder();
			TransformPool holder = new TransformPool();
			UIntBlock scratch = new UIntBlock();
			if (Engine == null)
			{
				EnsureEngine();
			}
			FieldArithmetic.CopyProjectiveState(ref point, baseProjective);
			TransformPool[] steps = new TransformPool[count - 1];
			for (int i = 0; i < steps.Length; i++)
			{
				steps[i] = new TransformPool();
			}
			int entries = width << count - 1;
			UIntBlock[] denominators = new UIntBlock[entries];
			UIntBlock[] inverses = new UIntBlock[entries];
			DecimalHolder[] table = new DecimalHolder[entries];
			for (int i = 0; i < entries; i++)
			{
				table[i] = new DecimalHolder();
				denominators[i] = new UIntBlock();
				inverses[i] = new UIntBlock();
			}
			uint[] result = new uint[28];
			int wordCount = width * count * depth / 32 + 1;
			if (wordCount < 14)
			{
				throw new CryptographicException(FieldArithmetic.errorMessage2);
			}
			uint[] words = new uint[wordCount];
			for (int i = 0; i < wordCount; i++)
			{
				words[i] = uint.MaxValue;
			}
			words[wordCount - 1] = (uint)((words[wordCount - 1] & 4294967295ul) + ((uint)(1 << width * count * depth % 32) & 4294967295ul));
			FieldArithmetic.NormalizeShift(ref words, wordCount, 0u, Engine);
			int firstOffset = 14 * ((int)words[0] & 1);
			int secondOffset = 14 * (~(int)words[0] & 1);
			for (int i = 0; i <= 13; i++)
			{
				result[firstOffset + i] = words[i];
			}
			FieldArithmetic.SubtractRows(ref result, secondOffset, words, 14, Engine.Payload, Engine.Length, -1);
			if (Engine.Checksum > 0u)
			{
				int top = secondOffset + Engine.Version - 1;
				result[top] = (uint)((long)(result[top] & 4294967295ul) + (1 << (int)Engine.Checksum & 4294967295L));
			}
			ScheduleWords = result;
			for (int i = 0; i <= width - 1; i++)
			{
				for (int j = 0; j <= count - 1; j++)
				{
					if (j > 0)
					{
						FieldArithmetic.ModularMultiply(ref holder, point);
						FieldArithmetic.LadderFirstStep(ref sum, holder);
					}
					else
					{
						FieldArithmetic.CopyProjectiveState(ref sum, point);
					}
					if (j == count - 1 && i == width - 1)
					{
						break;
					}
					FieldArithmetic.ReduceProjective(point);
					if (j < count - 1)
					{
						FieldArithmetic.ModularMultiply(ref steps[j], point);
					}
					for (int step = 0; step <= depth - 2; step++)
					{
						FieldArithmetic.ReduceProjective(point);
					}
				}
				// The 2^(count - 1) sign patterns in Gray-code order: each next one adds or
				// subtracts a single step.
				for (int j = 0; ; j++)
				{
					int gray = j ^ j >> 1;
					int index = (i + 1 << count - 1) - 1 ^ gray;
					FieldArithmetic.ModularMultiply(ref holder, sum);
					FieldArithmetic.CopyDifferentialState(ref table[index], holder.Decimals);
					FieldArithmetic.Copy(ref denominators[index], holder.Descriptions);
					if (j >= (1 << count - 1) - 1)
					{
						break;
					}
					int change = j + 1 ^ j + 1 >> 1 ^ gray;
					int bit = 0;
					while (change > 1)
					{
						change >>= 1;
						bit++;
					}
					if ((gray & 1 << bit) > 0)
					{
						FieldArithmetic.LadderFirstStep(ref sum, steps[bit]);
					}
					else
					{
						FieldArithmetic.LadderSecondStep(ref sum, steps[bit]);
					}
				}
			}
			FieldArithmetic.BatchInvert(ref inverses, denominators, entries);
			for (int i = 0; i < entries; i++)
			{
				FieldArithmetic.Multiply(ref scratch, table[i].Primary, inverses[i]);
				FieldArithmetic.Normalize(ref scratch);
				FieldArithmetic.Copy(ref table[i].Primary, scratch);
				FieldArithmetic.Multiply(ref scratch, table[i].Secondary, inverses[i]);
				FieldArithmetic.Normalize(ref scratch);
				FieldArithmetic.Copy(ref table[i].Secondary, scratch);
				FieldArithmetic.Multiply(ref scratch, table[i].Tertiary, inverses[i]);
				FieldArithmetic.Normalize(ref scratch);
				FieldArithmetic.Copy(ref table[i].Tertiary, scratch);
			}
			if (FieldArithmetic.Sign(inverses[0]) != 0)
			{
				throw new CryptographicException(FieldArithmetic.errorMessage2);
			}
			return table;
		}

		/// <summary>
		/// The group order 2^446 - orderWords as the reduction context.
		/// </summary>
		public static void EnsureEngine()
		{
			if (Engine == null)
			{
				Engine = new VersionedData(14, 30u, orderWords.Length, orderWords);
			}
		}
	}
}
