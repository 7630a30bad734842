/*
 * Builds canonical Huffman codes from symbol frequencies and writes symbols through a BitWriter.
 * ComputeLengths builds a tree from SymbolFrequencies via NodeHeap and takes each leaf's depth as
 * its code length. It then limits lengths to MaxBits and stores bit-reversed canonical codes in
 * BitCodes. Frequencies must be filled in before ComputeLengths, and SetWriter must be called
 * before WriteSymbol.
 */
namespace App.Messaging
{
	internal class HuffmanEncoder
	{
		private const int OverflowSize = 100;
		public short[] SymbolFrequencies;
		public short[] BitCodes;
		public byte[] CodeLengths;
		public byte MaxBits = 15;
		private BitWriter writer;
		private static byte[] nibbleReverse;
		public static short ReverseBits(int value)
		{
			// Reverses 16 bits nibble by nibble; for example, 1 becomes 0x8000. Deflate sends
			// Huffman codes starting from their top bit, so the canonical codes are reversed.
			return (short)((int)HuffmanEncoder.nibbleReverse[value & 15] << 12 | (int)HuffmanEncoder.nibbleReverse[value >> 4 & 15] << 8 | (int)HuffmanEncoder.nibbleReverse[value >> 8 & 15] << 4 | (int)HuffmanEncoder.nibbleReverse[value >> 12] & 15);
		}
		static HuffmanEncoder()
		{
			HuffmanEncoder.nibbleReverse = new byte[16];
			HuffmanEncoder.nibbleReverse[0] = 0;
			HuffmanEncoder.nibbleReverse[1] = 8;
			HuffmanEncoder.nibbleReverse[2] = 4;
			HuffmanEncoder.nibbleReverse[3] = 12;
			// Derives the rest of the table from its first four entries: adding 2, 1 or 3 mirrors
			// setting the third bit, the fourth bit or both. The result maps 1 to 8, 6 to 6 and 11
			// to 13.
			for (int i = 0; i < 4; i++)
			{
				HuffmanEncoder.nibbleReverse[4 + i] = (byte)((int)HuffmanEncoder.nibbleReverse[i] + 2 & 15);
				HuffmanEncoder.nibbleReverse[8 + i] = (byte)((int)HuffmanEncoder.nibbleReverse[i] + 1 & 15);
				HuffmanEncoder.nibbleReverse[12 + i] = (byte)((int)HuffmanEncoder.nibbleReverse[i] + 3 & 15);
			}
		}
		public HuffmanEncoder(int symbolCount, int maxBits)
		{
			this.MaxBits = (byte)maxBits;
			this.SymbolFrequencies = new short[symbolCount];
			this.BitCodes = new short[symbolCount];
			this.CodeLengths = new byte[symbolCount];
			for (int symbol = 0; symbol < symbolCount; symbol++)
			{
				this.SymbolFrequencies[symbol] = 0;
				this.BitCodes[symbol] = 0;
				this.CodeLengths[symbol] = 0;
			}
		}
		public void ComputeLengths()
		{
			try
			{
				this.BuildTree(this.SymbolFrequencies).AssignCodeLengths(this.CodeLengths, 0);
				short[] lengthCounts = this.CountLengths(this.CodeLengths);
				this.AssignCodes(this.CodeLengths, lengthCounts);
			}
			catch (MailException ex)
			{
				// Code 132 means fewer than two symbols are used, so no tree can be built, and a
				// single one-bit length is assigned instead.
				if (ex.ErrorCodeValue() == 132)
				{
					this.AssignSingleCode();
				}
				else
				{
					throw ex;
				}
			}
		}
		public void SetWriter(BitWriter bitWriter)
		{
			this.writer = bitWriter;
		}
		public void WriteSymbol(int symbol)
		{
			this.writer.s((int)this.BitCodes[symbol], (int)this.CodeLengths[symbol]);
		}
		/// <summary>
		/// Returns the index of the last symbol with a nonzero length, plus one, and never less
		/// than 1.
		/// </summary>
		public int CountUsedSymbols()
		{
			int index;
			for (index = this.CodeLengths.Length - 1; this.CodeLengths[index] == 0 && index > 0; index--)
			{
			}
			return index + 1;
		}
		private HuffmanNode BuildTree(short[] frequencies)
		{
			NodeHeap heap = new NodeHeap(frequencies, frequencies.Length);
			// Repeatedly merging the two lightest nodes until one remains gives the Huffman tree.
			while (heap.Count > 1)
			{
				HuffmanNode first = heap.ExtractMin();
				HuffmanNode second = heap.ExtractMin();
				heap.Insert(new HuffmanNode(first, second));
			}
			return heap.ExtractMin();
		}
		private void RebalanceLengths(byte[] lengths, short[] lengthCounts, int overflow)
		{
			// Moves codes from shorter lengths down one level to pay back the overflow computed by
			// CountOverflow. It then reassigns lengths by extracting symbols from a fresh heap, so
			// the least frequent symbols get the longest codes.
			int bits = (int)this.MaxBits;
			while (true)
			{
				bits--;
				if (lengthCounts[bits] != 0)
				{
					do
					{
						lengthCounts[bits]--;
						lengthCounts[bits + 1]++;
						overflow -= 1 << (int)this.MaxBits - bits;
						bits++;
					}
					while (overflow > 0 && bits < (int)this.MaxBits);
					if (overflow <= 0)
					{
						break;
					}
				}
			}
			// A negative remainder is split: half of it moves from MaxBits to MaxBits - 1.
			if (overflow < 0)
			{
				lengthCounts[(int)this.MaxBits] += (short)(overflow / 2);
				lengthCounts[(int)(this.MaxBits - 1)] -= (short)(overflow / 2);
			}
			try
			{
				NodeHeap heap = new NodeHeap(this.SymbolFrequencies, this.SymbolFrequencies.Length);
				for (bits = (int)this.MaxBits; bits >= 1; bits--)
				{
					for (int n = 0; n < (int)lengthCounts[bits]; n++)
					{
						lengths[heap.ExtractMin().Symbol] = (byte)bits;
					}
				}
			}
			catch (MailException ex)
			{
				if (ex.ErrorCodeValue() != 132)
				{
					throw ex;
				}
				// A trivial heap here contradicts the tree built earlier, so it is reported as an
				// internal error.
				throw new MailException(199, "Unexpected trivial heap.");
			}
		}
		private int CountOverflow(byte[] overflowCounts)
		{
			int total = 0;
			int carry = 0;
			// Walks from the deepest level up to MaxBits + 1, halving the carry at each level, and
			// an odd carry raises an error. For example, two symbols at depth 17 with MaxBits 15
			// give a total of 2 + 1 = 3.
			for (int bits = (int)this.MaxBits + 100 - 1; bits >= (int)(this.MaxBits + 1); bits--)
			{
				if (carry % 2 != 0)
				{
					throw new MailException(199, "Uneven overflow.");
				}
				carry /= 2;
				total += (int)overflowCounts[bits] + carry;
				carry += (int)overflowCounts[bits];
			}
			return total;
		}
		private short[] CountLengths(byte[] lengths)
		{
			byte[] overflowCounts = new byte[(int)(this.MaxBits + 100)];
			for (int n = 0; n < (int)(this.MaxBits + 100); n++)
			{
				overflowCounts[n] = 0;
			}
			bool overflowed = false;
			short[] lengthCounts = new short[(int)(this.MaxBits + 1)];
			for (int n = 0; n <= (int)this.MaxBits; n++)
			{
				lengthCounts[n] = 0;
			}
			for (int n = 0; n < lengths.Length; n++)
			{
				// Lengths above MaxBits are clamped and tallied by their original depth, and any
				// clamp triggers rebalancing.
				if ((int)lengths[n] > (int)this.MaxBits)
				{
					overflowCounts[(int)lengths[n]]++;
					lengths[n] = this.MaxBits;
					overflowed = true;
				}
				lengthCounts[(int)lengths[n]]++;
			}
			if (overflowed)
			{
				this.RebalanceLengths(lengths, lengthCounts, this.CountOverflow(overflowCounts));
			}
			return lengthCounts;
		}
		private void AssignCodes(byte[] lengths, short[] lengthCounts)
		{
			int code = 0;
			lengthCounts[0] = 0;
			int[] nextCodes = new int[(int)(this.MaxBits + 1)];
			for (int bits = 1; bits <= (int)this.MaxBits; bits++)
			{
				nextCodes[bits] = code;
				// Codes are aligned to 16 bits, so a complete code set sums to exactly 65536; for
				// example, lengths 1, 2, 2 give 32768 + 2 * 16384.
				code += (int)lengthCounts[bits] << 16 - bits;
			}
			if (code != 65536)
			{
				throw new MailException(199, "Codes do not add up");
			}
			for (int symbol = 0; symbol < lengths.Length; symbol++)
			{
				if (lengths[symbol] != 0)
				{
					this.BitCodes[symbol] = HuffmanEncoder.ReverseBits(nextCodes[(int)lengths[symbol]]);
					// Symbols of equal length get consecutive codes in symbol order, so in the
					// example above the two 2-bit symbols get 10 and 11.
					nextCodes[(int)lengths[symbol]] += 1 << 16 - (int)lengths[symbol];
				}
			}
		}
		/// <summary>
		/// Gives the first used symbol, or symbol 0 if none is used, a length of 1. Its BitCodes
		/// entry stays 0.
		/// </summary>
		private void AssignSingleCode()
		{
			int symbol;
			for (symbol = 0; symbol < this.SymbolFrequencies.Length && this.SymbolFrequencies[symbol] == 0; symbol++)
			{
			}
			if (symbol != this.SymbolFrequencies.Length)
			{
				this.CodeLengths[symbol] = 1;
				return;
			}
			this.CodeLengths[0] = 1;
		}
	}
}
