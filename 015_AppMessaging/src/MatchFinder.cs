using System;

namespace App.Messaging
{
	/// <summary>
	/// The BZip2 compressor behind BlockEncoder: bytes come in through WriteByte, are run-length coded
	/// into blocks of blockSize * 100000 bytes, and each full block is sorted (Burrows-Wheeler),
	/// move-to-front and Huffman coded. Finish() ends the stream. The compressed bytes go to the output
	/// stream when one is given, otherwise to the sink, in pieces of at most bufferSize bytes.
	/// </summary>
	internal sealed class MatchFinder
	{
		private const int MaxCodeLength = 17;

		private ByteStream output;

		private IArchiveSink sink;

		private int blockSize100k;

		private int maxBlock;

		private byte[] block;

		private int blockLength;

		private int runByte = -1;

		private int runLength;

		private Bzip2Crc blockCrc = new Bzip2Crc();

		private int combinedCrc;

		private byte[] outBuffer;

		private int outCount;

		private uint bitBuffer;

		private int bitCount;

		private bool started;

		private bool finished;

		public MatchFinder(ByteStream output, int blockSize, IArchiveSink sink, int bufferSize)
		{
			this.output = output;
			this.sink = sink;
			blockSize100k = Math.Max(1, Math.Min(9, blockSize));
			maxBlock = blockSize100k * Bzip2Constants.BaseBlockSize - 19;
			block = new byte[maxBlock];
			outBuffer = new byte[Math.Max(16, bufferSize)];
			blockCrc.Reset();
		}

		/// <summary>Adds a byte of input.</summary>
		public void WriteByte(int value)
		{
			value &= 255;
			if (runLength > 0 && value == runByte && runLength < 255)
			{
				runLength++;
				return;
			}
			if (runLength > 0)
			{
				FlushRun();
			}
			runByte = value;
			runLength = 1;
		}

		/// <summary>Compresses what is left and ends the stream; later calls do nothing.</summary>
		public void Finish()
		{
			if (finished)
			{
				return;
			}
			if (runLength > 0)
			{
				FlushRun();
			}
			if (blockLength > 0)
			{
				WriteBlock();
			}
			WriteHeader();
			WriteBits(24, 0x177245);
			WriteBits(24, 0x385090);
			WriteBits(32, (uint)combinedCrc);
			if (bitCount > 0)
			{
				WriteBits(8 - bitCount, 0);
			}
			FlushOutput();
			finished = true;
		}

		/// <summary>
		/// A run of 4 to 255 equal bytes goes into the block as 4 bytes and the count of the rest;
		/// a shorter run as it is.
		/// </summary>
		private void FlushRun()
		{
			int needed = runLength < 4 ? runLength : 5;
			if (blockLength + needed > maxBlock)
			{
				WriteBlock();
			}
			for (int index = 0; index < runLength; index++)
			{
				blockCrc.Update(runByte);
			}
			for (int index = 0; index < Math.Min(runLength, 4); index++)
			{
				block[blockLength++] = (byte)runByte;
			}
			if (runLength >= 4)
			{
				block[blockLength++] = (byte)(runLength - 4);
			}
			runLength = 0;
		}

		private void WriteHeader()
		{
			if (!started)
			{
				WriteBits(8, 'B');
				WriteBits(8, 'Z');
				WriteBits(8, 'h');
				WriteBits(8, (uint)('0' + blockSize100k));
				started = true;
			}
		}

		private void WriteBlock()
		{
			WriteHeader();
			int crc = blockCrc.GetValue();
			combinedCrc = (combinedCrc << 1 | (int)((uint)combinedCrc >> 31)) ^ crc;
			int length = blockLength;
			int[] order = SortRotations(block, length);
			int origin = 0;
			bool[] inUse = new bool[256];
			for (int index = 0; index < length; index++)
			{
				inUse[block[index]] = true;
				if (order[index] == 0)
				{
					origin = index;
				}
			}
			WriteBits(24, 0x314159);
			WriteBits(24, 0x265359);
			WriteBits(32, (uint)crc);
			WriteBits(1, 0);
			WriteBits(24, (uint)origin);
			// The symbol map: which groups of 16 byte values occur, then which values of each.
			int groups = 0;
			for (int group = 0; group < 16; group++)
			{
				for (int value = 0; value < 16; value++)
				{
					if (inUse[group * 16 + value])
					{
						groups |= 1 << (15 - group);
						break;
					}
				}
			}
			WriteBits(16, (uint)groups);
			for (int group = 0; group < 16; group++)
			{
				if ((groups & (1 << (15 - group))) != 0)
				{
					int values = 0;
					for (int value = 0; value < 16; value++)
					{
						if (inUse[group * 16 + value])
						{
							values |= 1 << (15 - value);
						}
					}
					WriteBits(16, (uint)values);
				}
			}
			int[] symbols = MoveToFront(order, length, inUse, out int alphaSize);
			WriteHuffman(symbols, alphaSize);
			blockLength = 0;
			blockCrc.Reset();
		}

		/// <summary>
		/// The start positions of the block's rotations in sorted order, by doubling the length of
		/// the sorted prefixes until all ranks differ.
		/// </summary>
		private static int[] SortRotations(byte[] data, int length)
		{
			int[] order = new int[length];
			int[] rank = new int[length];
			long[] keys = new long[length];
			for (int index = 0; index < length; index++)
			{
				rank[index] = data[index];
			}
			for (int step = 1; ; step *= 2)
			{
				for (int index = 0; index < length; index++)
				{
					order[index] = index;
					keys[index] = ((long)rank[index] << 32) | (uint)rank[(index + step) % length];
				}
				Array.Sort(keys, order);
				int distinct = 0;
				for (int index = 0; index < length; index++)
				{
					if (index > 0 && keys[index] != keys[index - 1])
					{
						distinct++;
					}
					rank[order[index]] = distinct;
				}
				if (distinct == length - 1 || step >= length)
				{
					return order;
				}
			}
		}

		/// <summary>
		/// The last column of the sorted rotations, move-to-front coded, with runs of the front
		/// symbol written as RUNA/RUNB digits and the end of block symbol last.
		/// </summary>
		private int[] MoveToFront(int[] order, int length, bool[] inUse, out int alphaSize)
		{
			byte[] sequence = new byte[256];
			int used = 0;
			for (int value = 0; value < 256; value++)
			{
				if (inUse[value])
				{
					sequence[value] = (byte)used++;
				}
			}
			alphaSize = used + 2;
			byte[] list = new byte[used];
			for (int index = 0; index < used; index++)
			{
				list[index] = (byte)index;
			}
			int[] symbols = new int[length * 2 + 2];
			int count = 0;
			int zeros = 0;
			for (int index = 0; index < length; index++)
			{
				byte wanted = sequence[block[(order[index] + length - 1) % length]];
				int position = 0;
				while (list[position] != wanted)
				{
					position++;
				}
				if (position == 0)
				{
					zeros++;
					continue;
				}
				count = WriteZeroRun(symbols, count, zeros);
				zeros = 0;
				Array.Copy(list, 0, list, 1, position);
				list[0] = wanted;
				symbols[count++] = position + 1;
			}
			count = WriteZeroRun(symbols, count, zeros);
			symbols[count++] = used + 1;
			Array.Resize(ref symbols, count);
			return symbols;
		}

		private static int WriteZeroRun(int[] symbols, int count, int zeros)
		{
			if (zeros == 0)
			{
				return count;
			}
			zeros--;
			while (true)
			{
				symbols[count++] = (zeros & 1) != 0 ? Bzip2Constants.RunB : Bzip2Constants.RunA;
				if (zeros < 2)
				{
					return count;
				}
				zeros = (zeros - 2) / 2;
			}
		}

		/// <summary>
		/// Chooses 2 to 6 code tables, assigns each group of 50 symbols the cheapest one (four
		/// rounds of refinement), and writes the selectors, the code lengths and the codes.
		/// </summary>
		private void WriteHuffman(int[] symbols, int alphaSize)
		{
			int count = symbols.Length;
			int tables = count < 200 ? 2 : count < 600 ? 3 : count < 1200 ? 4 : count < 2400 ? 5 : Bzip2Constants.GroupCount;
			int selectorCount = (count + Bzip2Constants.GroupSize - 1) / Bzip2Constants.GroupSize;
			int[] frequency = new int[alphaSize];
			foreach (int symbol in symbols)
			{
				frequency[symbol]++;
			}
			// Initial tables: each covers a slice of the alphabet holding about an equal share of
			// the symbols.
			byte[][] lengths = new byte[tables][];
			int remaining = count;
			int low = 0;
			for (int table = tables; table > 0; table--)
			{
				int target = remaining / table;
				int high = low - 1;
				int sum = 0;
				while (sum < target && high < alphaSize - 1)
				{
					high++;
					sum += frequency[high];
				}
				lengths[tables - table] = new byte[alphaSize];
				for (int symbol = 0; symbol < alphaSize; symbol++)
				{
					lengths[tables - table][symbol] = (byte)(symbol >= low && symbol <= high ? 0 : 15);
				}
				low = high + 1;
				remaining -= sum;
			}
			int[] selectors = new int[selectorCount];
			for (int round = 0; round < 4; round++)
			{
				int[][] tableFrequency = new int[tables][];
				for (int table = 0; table < tables; table++)
				{
					tableFrequency[table] = new int[alphaSize];
				}
				for (int group = 0; group < selectorCount; group++)
				{
					int start = group * Bzip2Constants.GroupSize;
					int end = Math.Min(start + Bzip2Constants.GroupSize, count);
					int best = 0;
					int bestCost = int.MaxValue;
					for (int table = 0; table < tables; table++)
					{
						int cost = 0;
						for (int index = start; index < end; index++)
						{
							cost += lengths[table][symbols[index]];
						}
						if (cost < bestCost)
						{
							bestCost = cost;
							best = table;
						}
					}
					selectors[group] = best;
					for (int index = start; index < end; index++)
					{
						tableFrequency[best][symbols[index]]++;
					}
				}
				for (int table = 0; table < tables; table++)
				{
					lengths[table] = CodeLengths(tableFrequency[table], alphaSize);
				}
			}
			WriteBits(3, (uint)tables);
			WriteBits(15, (uint)selectorCount);
			byte[] tableOrder = new byte[tables];
			for (int table = 0; table < tables; table++)
			{
				tableOrder[table] = (byte)table;
			}
			foreach (int selector in selectors)
			{
				int position = 0;
				while (tableOrder[position] != selector)
				{
					position++;
				}
				Array.Copy(tableOrder, 0, tableOrder, 1, position);
				tableOrder[0] = (byte)selector;
				for (int bit = 0; bit < position; bit++)
				{
					WriteBits(1, 1);
				}
				WriteBits(1, 0);
			}
			int[][] codes = new int[tables][];
			for (int table = 0; table < tables; table++)
			{
				int current = lengths[table][0];
				WriteBits(5, (uint)current);
				for (int symbol = 0; symbol < alphaSize; symbol++)
				{
					while (current < lengths[table][symbol])
					{
						WriteBits(2, 2);
						current++;
					}
					while (current > lengths[table][symbol])
					{
						WriteBits(2, 3);
						current--;
					}
					WriteBits(1, 0);
				}
				codes[table] = CanonicalCodes(lengths[table], alphaSize);
			}
			for (int index = 0; index < count; index++)
			{
				int table = selectors[index / Bzip2Constants.GroupSize];
				WriteBits(lengths[table][symbols[index]], (uint)codes[table][symbols[index]]);
			}
		}

		/// <summary>Huffman code lengths for the frequencies, none longer than MaxCodeLength.</summary>
		private static byte[] CodeLengths(int[] frequency, int alphaSize)
		{
			long[] weight = new long[alphaSize];
			for (int symbol = 0; symbol < alphaSize; symbol++)
			{
				weight[symbol] = frequency[symbol] == 0 ? 1 : frequency[symbol];
			}
			while (true)
			{
				int[] parent = new int[alphaSize * 2];
				long[] nodeWeight = new long[alphaSize * 2];
				bool[] merged = new bool[alphaSize * 2];
				Array.Copy(weight, nodeWeight, alphaSize);
				int nodes = alphaSize;
				for (int step = 0; step < alphaSize - 1; step++)
				{
					int first = -1;
					int second = -1;
					for (int node = 0; node < nodes; node++)
					{
						if (merged[node])
						{
							continue;
						}
						if (first < 0 || nodeWeight[node] < nodeWeight[first])
						{
							second = first;
							first = node;
						}
						else if (second < 0 || nodeWeight[node] < nodeWeight[second])
						{
							second = node;
						}
					}
					merged[first] = merged[second] = true;
					parent[first] = parent[second] = nodes;
					nodeWeight[nodes++] = nodeWeight[first] + nodeWeight[second];
				}
				byte[] lengths = new byte[alphaSize];
				bool tooLong = false;
				for (int symbol = 0; symbol < alphaSize; symbol++)
				{
					int depth = 0;
					for (int node = symbol; node != nodes - 1; node = parent[node])
					{
						depth++;
					}
					lengths[symbol] = (byte)depth;
					tooLong |= depth > MaxCodeLength;
				}
				if (!tooLong)
				{
					return lengths;
				}
				for (int symbol = 0; symbol < alphaSize; symbol++)
				{
					weight[symbol] = 1 + weight[symbol] / 2;
				}
			}
		}

		/// <summary>Codes assigned in order of length, and within a length in symbol order.</summary>
		private static int[] CanonicalCodes(byte[] lengths, int alphaSize)
		{
			int[] codes = new int[alphaSize];
			int code = 0;
			for (int length = 1; length <= MaxCodeLength; length++)
			{
				for (int symbol = 0; symbol < alphaSize; symbol++)
				{
					if (lengths[symbol] == length)
					{
						codes[symbol] = code++;
					}
				}
				code <<= 1;
			}
			return codes;
		}

		/// <summary>Writes the low count bits of the value, most significant first.</summary>
		private void WriteBits(int count, uint value)
		{
			for (int bit = count - 1; bit >= 0; bit--)
			{
				bitBuffer = (bitBuffer << 1) | ((value >> bit) & 1);
				if (++bitCount == 8)
				{
					outBuffer[outCount++] = (byte)bitBuffer;
					bitBuffer = 0;
					bitCount = 0;
					if (outCount == outBuffer.Length)
					{
						FlushOutput();
					}
				}
			}
		}

		private void FlushOutput()
		{
			if (outCount == 0)
			{
				return;
			}
			if (output != null)
			{
				output.Write(outBuffer, 0, outCount);
			}
			else if (sink != null)
			{
				sink.Write(outBuffer, 0, outCount);
			}
			outCount = 0;
		}
	}
}
