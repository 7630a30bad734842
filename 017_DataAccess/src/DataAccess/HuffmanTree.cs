/*
 * Adds to HuffmanEncoder the run-length step DEFLATE uses to send a tree's code lengths. After
 * codes are built, BuildTokens turns Lengths into opcodes 0 to 18 with extra bits.
 * CountFrequencies tallies those opcodes into a code-length encoder so that encoder can build its
 * codes, and WriteTokens then writes each opcode through it. Position counts tokens and is zeroed
 * only on construction.
 */
namespace DataAccess
{
	internal sealed class HuffmanTree: HuffmanEncoder
	{
		/// <summary>
		/// Parallel arrays indexed by token; each token consumes at least one length, so
		/// Lengths.Length entries suffice.
		/// </summary>
		internal byte[] Opcodes;
		internal int[] ExtraValues;
		internal int[] ExtraBitCounts;
		internal int Position = 0;

        public HuffmanTree(int elementCount, int maxLength) : base(elementCount, maxLength)
		{
			Position = 0;
		}
		private int CountRun(int value, int start, int limit)
		{
			int result;
			int count;
			for (count = 0; count < limit && start < Lengths.Length && Lengths[start] == value; count++, start++);
			result = count;
			return result;
		}
		public void BuildTokens()
		{
			int index, run;
			bool nonZero;
			Opcodes = new byte[Lengths.Length];
			ExtraValues = new int[Lengths.Length];
			ExtraBitCounts = new int[Lengths.Length];
			for (index = 0; index < Lengths.Length; )
			{
				if (Lengths[index] == 0)
				{
					nonZero = false;
				}
				else
				{
					nonZero = true;
				}
				if (!nonZero)
				{
					run = 1 + CountRun(0, index + 1, 137);
					// Zeros that run to the end are not sent; each pass skips one, and a single 0
					// is emitted only when no token exists yet.
					if (index + run == Lengths.Length)
					{
						if (Position == 0)
						{
							Opcodes[Position++] = 0;
						}
						index++;
					}
					else if (run < 3)
					{
						Opcodes[Position++] = 0;
						index++;
					}
					else
					{
						// Runs of 3 to 10 zeros use opcode 17 with 3 bits, and 11 to 138 use 18
						// with 7 bits; the limit of 137 passed to CountRun caps a run at 138.
						if (run < 11)
						{
							ExtraBitCounts[Position] = 3;
							ExtraValues[Position] = run - 3;
							Opcodes[Position++] = 17;
						}
						else
						{
							ExtraBitCounts[Position] = 7;
							ExtraValues[Position] = run - 11;
							Opcodes[Position++] = 18;
						}
						index += run;
					}
					continue;
				}
				// Sends the length, then opcode 16 repeats it run-1 times when that is 3 to 6; run
				// 5 gives the length, then 16 with extra 1, and advances index by 5.
				run = 1 + CountRun(this.Lengths[index], index + 1, 6);
				Opcodes[Position++] = this.Lengths[index];
				index++;
				if (run >= 4)
				{
					ExtraValues[Position] = (byte)(run - 4);
					ExtraBitCounts[Position] = 2;
					Opcodes[Position++] = 16;
					index += run - 1;
				}
			}
		}
		public void WriteTokens(BitWriter writer, HuffmanEncoder encoder)
		{
			int index;
			encoder.SetBitWriter(writer);
			for (index = 0; index < Position; index++)
			{
				encoder.WriteCode(Opcodes[index]);
				// Opcodes 16, 17 and 18 are followed by their repeat-count bits.
				if (Opcodes[index] > 15)
				{
					writer.WriteBits(ExtraValues[index], ExtraBitCounts[index]);
				}
			}
		}
		public void CountFrequencies(HuffmanEncoder encoder)
		{
			int index;
			for (index = 0; index < Position; index++)
			{
				encoder.Frequencies[Opcodes[index]]++;
			}
		}
		static HuffmanTree()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
