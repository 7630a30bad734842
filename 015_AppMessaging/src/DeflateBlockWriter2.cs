/*
 * Collects the literals and matches of one deflate block and writes them as a dynamic Huffman
 * block. AddLiteral and AddMatch store entries in two parallel buffers and count symbol
 * frequencies. WriteBlock builds the literal/length, distance and code-length trees from those
 * counts, then writes the header, the tree descriptions and the data. Reset must run before the
 * next block so that counts and trees start fresh, as CompressionStream does after each
 * WriteBlock.
 */
namespace App.Messaging
{
	internal sealed class DeflateBlockWriter2
	{
		public const int BufferSize = 16384;
		internal CodeLengthEncoder LiteralTree;
		internal CodeLengthEncoder DistanceTree;
		internal HuffmanEncoder CodeLengthTree;
		internal byte[] LiteralBuffer;
		internal short[] DistanceBuffer;
		/// <summary>
		/// Only the first BufferCount entries are in use. A DistanceBuffer value of 0 marks a
		/// literal; otherwise the entry is a match, and LiteralBuffer holds its length minus 3.
		/// </summary>
		internal int BufferCount = 0;
		/// <summary>
		/// The deflate order in which the code-length code lengths are sent, which lets trailing
		/// unused entries be dropped.
		/// </summary>
		internal byte[] CodeLengthOrder = new byte[19];
		public DeflateBlockWriter2()
		{
			this.CodeLengthOrder[0] = 16;
			this.CodeLengthOrder[1] = 17;
			this.CodeLengthOrder[2] = 18;
			this.CodeLengthOrder[3] = 0;
			this.CodeLengthOrder[4] = 8;
			this.CodeLengthOrder[5] = 7;
			this.CodeLengthOrder[6] = 9;
			this.CodeLengthOrder[7] = 6;
			this.CodeLengthOrder[8] = 10;
			this.CodeLengthOrder[9] = 5;
			this.CodeLengthOrder[10] = 11;
			this.CodeLengthOrder[11] = 4;
			this.CodeLengthOrder[12] = 12;
			this.CodeLengthOrder[13] = 3;
			this.CodeLengthOrder[14] = 13;
			this.CodeLengthOrder[15] = 2;
			this.CodeLengthOrder[16] = 14;
			this.CodeLengthOrder[17] = 1;
			this.CodeLengthOrder[18] = 15;
			// 286 literal/length symbols and 30 distance symbols with codes of up to 15 bits. The
			// code-length alphabet has 19 symbols of up to 7 bits.
			this.LiteralTree = new CodeLengthEncoder(286, 15);
			this.DistanceTree = new CodeLengthEncoder(30, 15);
			this.CodeLengthTree = new HuffmanEncoder(19, 7);
			this.LiteralBuffer = new byte[16384];
			this.DistanceBuffer = new short[16384];
			this.BufferCount = 0;
		}
		public void Reset()
		{
			this.LiteralTree = new CodeLengthEncoder(286, 15);
			this.DistanceTree = new CodeLengthEncoder(30, 15);
			this.CodeLengthTree = new HuffmanEncoder(19, 7);
			for (int i = 0; i < 16384; i++)
			{
				this.LiteralBuffer[i] = 0;
				this.DistanceBuffer[i] = 0;
			}
			this.BufferCount = 0;
		}
		/// <summary>
		/// Takes a length minus 3 (0 to 255), and each halving above 7 adds 4 to the code. For
		/// example, length 20 gives 17; 17 to 8 adds 4 and 8 to 4 adds 4, so 257 + 8 + 4 = 269. A
		/// value of 255 maps directly to 285.
		/// </summary>
		private int GetLengthCode(int length)
		{
			if (length == 255)
			{
				return 285;
			}
			int code = 257;
			while (length >= 8)
			{
				code += 4;
				length >>= 1;
			}
			return code + length;
		}
		/// <summary>
		/// Works on distance minus 1. For example, distance 100 gives 99: above 31 adds 8 and
		/// shifts to 6, above 3 adds 2 and shifts to 3, so the code is 13.
		/// </summary>
		private int GetDistanceCode(int distance)
		{
			distance--;
			int code = 0;
			if (distance > 511)
			{
				code += 16;
				distance >>= 8;
			}
			if (distance > 31)
			{
				code += 8;
				distance >>= 4;
			}
			if (distance > 7)
			{
				code += 4;
				distance >>= 2;
			}
			if (distance > 3)
			{
				code += 2;
				distance >>= 1;
			}
			return code + distance;
		}
		public bool AddLiteral(int literal)
		{
			this.LiteralBuffer[this.BufferCount] = (byte)literal;
			this.DistanceBuffer[this.BufferCount] = 0;
			this.BufferCount++;
			this.LiteralTree.SymbolFrequencies[literal]++;
			// Returns true when the 16384-entry buffer is full, and the caller must then write the
			// block before adding more.
			return this.BufferCount == 16384;
		}
		public bool AddMatch(int length, int distance)
		{
			// Lengths 3 to 258 fit in a byte once 3 is subtracted.
			this.LiteralBuffer[this.BufferCount] = (byte)(length - 3);
			this.DistanceBuffer[this.BufferCount] = (short)distance;
			this.BufferCount++;
			this.LiteralTree.SymbolFrequencies[this.GetLengthCode(length - 3)]++;
			this.DistanceTree.SymbolFrequencies[this.GetDistanceCode(distance)]++;
			return this.BufferCount == 16384;
		}
		public void WriteBlock(BitWriter writer, bool isFinal)
		{
			// Counts the end-of-block symbol 256 so it gets a code, because it is always written
			// last.
			this.LiteralTree.SymbolFrequencies[256]++;
			this.LiteralTree.ComputeLengths();
			this.DistanceTree.ComputeLengths();
			this.LiteralTree.BuildCodeLengthSymbols();
			this.DistanceTree.BuildCodeLengthSymbols();
			this.LiteralTree.CountSymbols(this.CodeLengthTree);
			this.DistanceTree.CountSymbols(this.CodeLengthTree);
			this.CodeLengthTree.ComputeLengths();
			// Drops trailing zero lengths in CodeLengthOrder while keeping at least 4 entries; the
			// loop ends at the first nonzero entry from the top.
			int codeLengthCount = 4;
			for (int index = 18; index > codeLengthCount; index--)
			{
				if (this.CodeLengthTree.CodeLengths[(int)this.CodeLengthOrder[index]] != 0)
				{
					codeLengthCount = index + 1;
				}
			}
			// The header follows the deflate dynamic-block layout: final flag (1 bit), type 2 (2
			// bits), literal count minus 257 (5 bits), distance count minus 1 (5 bits),
			// code-length count minus 4 (4 bits), then 3 bits per code length.
			writer.s(isFinal ? 1 : 0, 1);
			writer.s(2, 2);
			writer.s(this.LiteralTree.CountUsedSymbols() - 257, 5);
			writer.s(this.DistanceTree.CountUsedSymbols() - 1, 5);
			writer.s(codeLengthCount - 4, 4);
			for (int index = 0; index < codeLengthCount; index++)
			{
				writer.s((int)this.CodeLengthTree.CodeLengths[(int)this.CodeLengthOrder[index]], 3);
			}
			this.LiteralTree.WriteCodeLengths(writer, this.CodeLengthTree);
			this.DistanceTree.WriteCodeLengths(writer, this.CodeLengthTree);
			this.LiteralTree.SetWriter(writer);
			this.DistanceTree.SetWriter(writer);
			for (int index = 0; index < this.BufferCount; index++)
			{
				if (this.DistanceBuffer[index] == 0)
				{
					this.LiteralTree.WriteSymbol((int)this.LiteralBuffer[index] & 255);
				}
				else
				{
					int length = (int)this.LiteralBuffer[index] & 255;
					int distance = (int)this.DistanceBuffer[index] & 65535;
					int lengthCode = this.GetLengthCode(length);
					int distanceCode = this.GetDistanceCode(distance);
					this.LiteralTree.WriteSymbol(lengthCode);
					// Length codes 261 to 284 carry (code - 261) / 4 extra bits. For example, code
					// 269 has 2 extra bits, so a stored 17 writes 17 & 3 = 1.
					if (lengthCode >= 261 && lengthCode <= 284)
					{
						int lengthExtraBits = (lengthCode - 261) / 4;
						writer.s(length & (1 << lengthExtraBits) - 1, lengthExtraBits);
					}
					this.DistanceTree.WriteSymbol(distanceCode);
					// Distance codes from 4 upward carry (code - 2) / 2 extra bits of distance
					// minus 1. For example, code 13 writes 99 & 31 = 3 in 5 bits.
					if (distanceCode >= 4)
					{
						int distanceExtraBits = (distanceCode - 2) / 2;
						writer.s(distance - 1 & (1 << distanceExtraBits) - 1, distanceExtraBits);
					}
				}
			}
			this.LiteralTree.WriteSymbol(256);
		}
	}
}
