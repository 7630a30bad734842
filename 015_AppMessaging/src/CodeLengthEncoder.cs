/*
 * Extends HuffmanEncoder with run-length coding of its own CodeLengths, giving the symbol stream
 * that a deflate dynamic header carries. BuildCodeLengthSymbols fills Symbols, with extra-bit
 * values and widths at the same index, and Count says how many are used. CountSymbols then adds
 * these symbols to a code-length tree's frequencies, and once that tree has codes,
 * WriteCodeLengths emits the stream through it.
 */
namespace App.Messaging
{
	internal sealed class CodeLengthEncoder : HuffmanEncoder
	{
		internal byte[] Symbols;
		internal int[] ExtraBits;
		internal int[] ExtraBitLengths;
		internal int Count = 0;
		public CodeLengthEncoder(int symbolCount, int maxBits) : base(symbolCount, maxBits)
		{
			this.Count = 0;
		}
		/// <summary>
		/// Counts the entries from start onward that equal length, stopping at the first mismatch,
		/// at the array end or at limit.
		/// </summary>
		private int CountRun(int length, int start, int limit)
		{
			int run = 0;
			while (start < base.CodeLengths.Length && run < limit)
			{
				if ((int)base.CodeLengths[start++] != length)
				{
					break;
				}
				run++;
			}
			return run;
		}
		public void BuildCodeLengthSymbols()
		{
			int index = 0;
			this.Symbols = new byte[base.CodeLengths.Length];
			this.ExtraBits = new int[base.CodeLengths.Length];
			this.ExtraBitLengths = new int[base.CodeLengths.Length];
			while (index < base.CodeLengths.Length)
			{
				if (base.CodeLengths[index] == 0)
				{
					// A zero run covers up to 138 entries. A run that reaches the end of the array
					// is dropped, except that an all-zero array still yields a single 0 symbol.
					int run = 1 + this.CountRun(0, index + 1, 137);
					if (index + run == base.CodeLengths.Length)
					{
						if (this.Count == 0)
						{
							this.Symbols[this.Count++] = 0;
						}
						break;
					}
					// Symbol 18 covers 11 to 138 zeros with 7 extra bits, and symbol 17 covers 3
					// to 10 zeros with 3 extra bits. Runs of one or two zeros are written as plain
					// 0 symbols.
					if (run >= 11)
					{
						this.ExtraBitLengths[this.Count] = 7;
						this.ExtraBits[this.Count] = run - 11;
						this.Symbols[this.Count++] = 18;
						index += run;
					}
					else
					{
						if (run >= 3)
						{
							this.ExtraBitLengths[this.Count] = 3;
							this.ExtraBits[this.Count] = run - 3;
							this.Symbols[this.Count++] = 17;
							index += run;
						}
						else
						{
							this.Symbols[this.Count++] = 0;
							index++;
						}
					}
				}
				else
				{
					// A nonzero length is written once, then symbol 16 repeats it 3 to 6 more
					// times with 2 extra bits. For example, five 5s become 5 followed by 16 with
					// extra value 1.
					int run = 1 + this.CountRun((int)base.CodeLengths[index], index + 1, 6);
					this.Symbols[this.Count++] = base.CodeLengths[index];
					index++;
					if (run >= 4)
					{
						this.ExtraBits[this.Count] = (byte)(run - 4);
						this.ExtraBitLengths[this.Count] = 2;
						this.Symbols[this.Count++] = 16;
						index += run - 1;
					}
				}
			}
		}
		public void WriteCodeLengths(BitWriter writer, HuffmanEncoder codeLengthTree)
		{
			codeLengthTree.SetWriter(writer);
			for (int index = 0; index < this.Count; index++)
			{
				codeLengthTree.WriteSymbol((int)this.Symbols[index]);
				// Only the repeat symbols 16, 17 and 18 carry extra bits.
				if (this.Symbols[index] > 15)
				{
					writer.s(this.ExtraBits[index], this.ExtraBitLengths[index]);
				}
			}
		}
		public void CountSymbols(HuffmanEncoder codeLengthTree)
		{
			for (int index = 0; index < this.Count; index++)
			{
				codeLengthTree.SymbolFrequencies[(int)this.Symbols[index]] += 1;
			}
		}
	}
}
