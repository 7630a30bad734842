/*
 * Builds length-limited canonical Huffman codes from per-symbol frequencies and writes them
 * through a BitWriter. BuildCodes merges the two lowest heap nodes until one tree remains and
 * takes lengths from it. It then clamps lengths above MaxLength, rebalances them and assigns
 * bit-reversed canonical codes. Callers fill Frequencies, call BuildCodes and SetBitWriter, then
 * call WriteCode for each symbol.
 */
using System;
namespace DataAccess
{
	internal class HuffmanEncoder
	{
		/// <summary>
		/// Builds a 4-bit reversal table; adding 2, 1 or 3 sets the reversed high bits for inputs
		/// 4–7, 8–11 and 12–15, e.g. 5 (0101) becomes 8+2 = 10 (1010).
		/// </summary>
		static HuffmanEncoder()
		{
			HuffmanEncoder.ReversedNibbles = new byte[16];
			HuffmanEncoder.ReversedNibbles[0] = 0;
			HuffmanEncoder.ReversedNibbles[1] = 8;
			HuffmanEncoder.ReversedNibbles[2] = 4;
			HuffmanEncoder.ReversedNibbles[3] = 12;
			for (int i = 0; i < 4; i++)
			{
				HuffmanEncoder.ReversedNibbles[4 + i] = (byte)((HuffmanEncoder.ReversedNibbles[i] + 2) & 15);
				HuffmanEncoder.ReversedNibbles[8 + i] = (byte)((HuffmanEncoder.ReversedNibbles[i] + 1) & 15);
				HuffmanEncoder.ReversedNibbles[12 + i] = (byte)((HuffmanEncoder.ReversedNibbles[i] + 3) & 15);
			}
		}

		public HuffmanEncoder(int symbolCount, int maxLength)
		{
			this.MaxLength = (byte)maxLength;
			this.Frequencies = new short[symbolCount];
			this.Codes = new short[symbolCount];
			this.Lengths = new byte[symbolCount];
			for (int i = 0; i < symbolCount; i++)
			{
				this.Frequencies[i] = 0;
				this.Codes[i] = 0;
				this.Lengths[i] = 0;
			}
		}

		public void BuildCodes()
		{
			try
			{
				HuffmanNode2 root = this.BuildTree(this.Frequencies);
				root.WriteCodes(this.Lengths, 0);
				short[] counts = this.CountLengths(this.Lengths);
				this.AssignCodes(this.Lengths, counts);
			}
			catch (ProtocolException ex)
			{
				// Code 132 falls back to a single length-1 code; any other code propagates.
				if (ex.GetCode() != 132)
				{
					throw;
				}
				this.SetDefaultLengths();
			}
		}

		public void SetBitWriter(BitWriter writer)
		{
			this.bitWriter = writer;
		}

		public void WriteCode(int symbol)
		{
			this.bitWriter.WriteBits(this.Codes[symbol], this.Lengths[symbol]);
		}

		public int GetLastNonZeroIndex()
		{
			int num;
			// Index 0 is never tested, so the result is at least 1 even when every length is zero;
			// lengths {3,0,2,0} give 3.
			for (num = this.Lengths.Length - 1; num > 0; num--)
			{
				if (this.Lengths[num] != 0)
				{
					break;
				}
			}
			return num + 1;
		}

		private HuffmanNode2 BuildTree(short[] frequencies)
		{
			MinHeap2 heap = new MinHeap2(frequencies, frequencies.Length);
			while (heap.Count > 1)
			{
				HuffmanNode2 left = heap.Dequeue();
				HuffmanNode2 right = heap.Dequeue();
				heap.Enqueue(new HuffmanNode2(left, right));
			}
			return heap.Dequeue();
		}

		private void LimitLengths(byte[] lengths, short[] counts, int overflow)
		{
			int length = (int)this.MaxLength;
			do
			{
				// Steps down to the nearest shorter length that still has codes, then pushes codes
				// one level deeper, each move cancelling 2^(MaxLength-length) units of overflow.
				while (counts[--length] == 0)
				{
				}
				do
				{
					counts[length]--;
					counts[length + 1]++;
					overflow -= 1 << ((int)this.MaxLength - length);
					length++;
				}
				while (overflow > 0 && length < (int)this.MaxLength);
			}
			while (overflow > 0);
			// A negative remainder moves |overflow|/2 codes from MaxLength back to MaxLength-1.
			if (overflow < 0)
			{
				counts[(int)this.MaxLength] += (short)(overflow / 2);
				counts[(int)this.MaxLength - 1] -= (short)(overflow / 2);
			}
			try
			{
				MinHeap2 heap = new MinHeap2(this.Frequencies, this.Frequencies.Length);
				// Reassigns lengths in heap order, so symbols dequeued first get the longest
				// lengths.
				for (int bits = (int)this.MaxLength; bits >= 1; bits--)
				{
					for (int n = 0; n < counts[bits]; n++)
					{
						lengths[heap.Dequeue().Position] = (byte)bits;
					}
				}
			}
			catch (ProtocolException ex)
			{
				if (ex.GetCode() == 132)
				{
					throw new ProtocolException(199, "no loop expander");
				}
				throw;
			}
		}

		private int ComputeOverflow(byte[] overflowCounts)
		{
			int num = 0;
			int num2 = 0;
			// Walks oversized depths from deepest upward, halving a carry each level; an odd carry
			// throws. One code at MaxLength+2 leaves an odd carry of 1 and throws, while two give
			// 2+1 = 3.
			for (int i = (int)this.MaxLength + 100 - 1; i >= (int)this.MaxLength + 1; i--)
			{
				if (num2 % 2 != 0)
				{
					throw new ProtocolException(199, MelmeTro.core.ConnectionOption.DecodeString(4, 1116060201, 1));
				}
				num2 /= 2;
				num += overflowCounts[i] + num2;
				num2 += overflowCounts[i];
			}
			return num;
		}

		public static short ReverseBits(int value)
		{
			// Reverses all 16 bits by swapping nibble positions and reversing each nibble; 0x8000
			// becomes 1.
			return (short)(HuffmanEncoder.ReversedNibbles[value & 15] << 12 | HuffmanEncoder.ReversedNibbles[value >> 4 & 15] << 8 | HuffmanEncoder.ReversedNibbles[value >> 8 & 15] << 4 | (HuffmanEncoder.ReversedNibbles[value >> 12] & 15));
		}

		private short[] CountLengths(byte[] lengths)
		{
			// Indexed by raw tree depth; counts[0] tallies unused symbols and is zeroed in
			// AssignCodes.
			byte[] overflowCounts = new byte[(int)this.MaxLength + 100];
			Array.Clear(overflowCounts, 0, overflowCounts.Length);
			short[] counts = new short[(int)this.MaxLength + 1];
			Array.Clear(counts, 0, counts.Length);
			bool clamped = false;
			for (int i = 0; i < lengths.Length; i++)
			{
				if (lengths[i] > this.MaxLength)
				{
					overflowCounts[(int)lengths[i]]++;
					lengths[i] = this.MaxLength;
					clamped = true;
				}
				counts[(int)lengths[i]]++;
			}
			if (clamped)
			{
				this.LimitLengths(lengths, counts, this.ComputeOverflow(overflowCounts));
			}
			return counts;
		}

		private void AssignCodes(byte[] lengths, short[] counts)
		{
			int code = 0;
			counts[0] = 0;
			int[] nextCode = new int[(int)this.MaxLength + 1];
			// Each length's first code follows all shorter ones, left-aligned in 16 bits, so a
			// complete code sums to 65536. Lengths {1,2,2} start at 0 and 32768, totalling 32768 +
			// 2·16384.
			for (int i = 1; i <= (int)this.MaxLength; i++)
			{
				nextCode[i] = code;
				code += counts[i] << (16 - i);
			}
			if (code != 65536)
			{
				throw new ProtocolException(199, "Corrupted huffman data");
			}
			for (int i = 0; i < lengths.Length; i++)
			{
				if (lengths[i] != 0)
				{
					// Equal-length codes go out in symbol order, stored reversed; the two length-2
					// symbols above get 1 and 3.
					this.Codes[i] = HuffmanEncoder.ReverseBits(nextCode[(int)lengths[i]]);
					nextCode[(int)lengths[i]] += 1 << (16 - (int)lengths[i]);
				}
			}
		}

		/// <summary>
		/// Only Lengths is set here; Codes keep their previous values.
		/// </summary>
		private void SetDefaultLengths()
		{
			int i = 0;
			while (i < this.Frequencies.Length && this.Frequencies[i] == 0)
			{
				i++;
			}
			if (i == this.Frequencies.Length)
			{
				this.Lengths[0] = 1;
			}
			else
			{
				this.Lengths[i] = 1;
			}
		}

		private static byte[] ReversedNibbles;

		public byte MaxLength = 15;

		private BitWriter bitWriter = null;

		public short[] Frequencies;

		public short[] Codes;

		public byte[] Lengths;
	}
}
