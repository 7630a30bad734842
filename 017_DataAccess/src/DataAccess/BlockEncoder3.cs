/*
 * Encodes buffered DEFLATE symbols as one dynamic-Huffman block. AddLiteral and AddMatch store
 * symbols in Window and Distances and count their frequencies in the two trees, and report when
 * the 16384-entry buffer is full. WriteBlock then builds the codes from those counts and writes
 * the block header, the code-length tables and every buffered symbol to the BitWriter. Reset
 * clears all of this so the next block can start.
 */
using System.Runtime.InteropServices;

namespace DataAccess
{
	internal sealed class BlockEncoder3
	{
		internal HuffmanTree LiteralTree;
		internal HuffmanTree DistanceTree;
		internal HuffmanEncoder BitLengthTree;
		/// <summary>
		/// Holds a literal byte, or a match length minus 3; the Distances entry at the same index
		/// tells the two apart.
		/// </summary>
		internal byte[] Window;
		/// <summary>
		/// Zero marks a literal, so a match always has a distance of 1 or more.
		/// </summary>
		internal short[] Distances;
		internal int Count;
		/// <summary>
		/// DEFLATE's fixed order for sending code-length code lengths; putting the codes that are
		/// often unused last lets trailing zeros be dropped.
		/// </summary>
		internal byte[] BitLengthOrder;
		[StructLayout(LayoutKind.Auto)]
		internal struct TreeDescriptor
		{
			internal string[] Names;
			internal int[] Codes;
			internal int ElementCount;
			internal int MaxLength;
		}
		public BlockEncoder3()
		{

			BitLengthOrder = new byte[19];
			BitLengthOrder[0] = 16;
			BitLengthOrder[1] = 17;
			BitLengthOrder[2] = 18;
			BitLengthOrder[3] = 0;
			BitLengthOrder[4] = 8;
			BitLengthOrder[5] = 7;
			BitLengthOrder[6] = 9;
			BitLengthOrder[7] = 6;
			BitLengthOrder[8] = 10;
			BitLengthOrder[9] = 5;
			BitLengthOrder[10] = 11;
			BitLengthOrder[11] = 4;
			BitLengthOrder[12] = 12;
			BitLengthOrder[13] = 3;
			BitLengthOrder[14] = 13;
			BitLengthOrder[15] = 2;
			BitLengthOrder[16] = 14;
			BitLengthOrder[17] = 1;
			BitLengthOrder[18] = 15;
			LiteralTree = new HuffmanTree(286, 15);
			DistanceTree = new HuffmanTree(30, 15);
			BitLengthTree = new HuffmanEncoder(19, 7);
			Window = new byte[16384];
			Distances = new short[16384];
			Count = 0;
		}
		public void Reset()
		{
			int index;
			LiteralTree = new HuffmanTree(286, 15);
			DistanceTree = new HuffmanTree(30, 15);
			BitLengthTree = new HuffmanEncoder(19, 7);
			for (index = 0; index < 16384; Window[index] = (byte)(Distances[index] = 0), index++);
			Count = 0;
		}
		/// <summary>
		/// Takes length minus 3. Each halving adds 4 to the code. For example, 10 halves once to 5,
		/// giving 261 + 5 = 266, which is the code for match length 13.
		/// </summary>
		private int GetLengthCode(int length)
		{
			int code, result;
			if (length == 255)
				return 285;
			for (code = 257; length >= 8; length >>= 1, code += 4) { }
			result = code + length;
			return result;
		}
		/// <summary>
		/// Works on distance minus 1, adding 2 per bit shifted off. For example, distance 5 becomes
		/// 4, which is above 3, so the code is 2 + 2 = 4.
		/// </summary>
		private int GetDistanceCode(int distance)
		{
			int code, result;
			distance--;
			code = 0;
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
			result = code + distance;
			return result;
		}
		/// <summary>
		/// Returns true when the buffer is full; WriteBlock must run before the next add, or Count
		/// runs past the arrays.
		/// </summary>
		public bool AddLiteral(int literal)
		{
			bool full;
			Window[Count] = (byte)literal;
			Distances[Count] = 0;
			++Count;
			LiteralTree.Frequencies[literal]++;
			full = Count == 16384;
			return full;
		}
		public bool AddMatch(int length, int distance)
		{
			bool full;
			Window[Count] = (byte)(length - 3);
			Distances[Count] = (short)distance;
			++Count;
			LiteralTree.Frequencies[this.GetLengthCode(length - 3)]++;
			DistanceTree.Frequencies[GetDistanceCode(distance)]++;
			full = Count == 16384;
			return full;
		}
		public void WriteBlock(BitWriter writer, bool isFinal)
		{

			int index, codeCount, length, distance, lengthCode, distanceCode;
			int extraBits;
			// Counts the end-of-block symbol so that it gets a code; it is written at the end of
			// the block.
			LiteralTree.Frequencies[256]++;
			LiteralTree.BuildCodes();
			DistanceTree.BuildCodes();
			LiteralTree.BuildTokens();
			DistanceTree.BuildTokens();
			LiteralTree.CountFrequencies(BitLengthTree);
			DistanceTree.CountFrequencies(BitLengthTree);
			BitLengthTree.BuildCodes();
			// Drops trailing zero lengths in transmission order, but never sends fewer than 4
			// entries.
			for (codeCount = 4, index = 18; index > codeCount; index--)
			{
				if (BitLengthTree.Lengths[(int)BitLengthOrder[index]] != 0)
					codeCount = index + 1;
			}
			// Writes the final-block flag, then block type 2, which is dynamic Huffman.
			writer.WriteBits(isFinal ? 1 : 0, 1);
			writer.WriteBits(2, 2);
			writer.WriteBits(LiteralTree.GetLastNonZeroIndex() - 257, 5);
			writer.WriteBits(DistanceTree.GetLastNonZeroIndex() - 1, 5);
			writer.WriteBits(codeCount - 4, 4);
			for (index = 0; index < codeCount; ++index)
			{
				writer.WriteBits(BitLengthTree.Lengths[(int)BitLengthOrder[index]], 3);
			}
			LiteralTree.WriteTokens(writer, BitLengthTree);
			DistanceTree.WriteTokens(writer, BitLengthTree);
			LiteralTree.SetBitWriter(writer);
			DistanceTree.SetBitWriter(writer);
			for (index = 0; index < Count; ++index)
			{
				if (Distances[index] == 0)
				{
					LiteralTree.WriteCode(Window[index] & 255);
					continue;
				}
				length = Window[index] & 255;
				distance = Distances[index] & 65535;
				lengthCode = this.GetLengthCode(length);
				distanceCode = GetDistanceCode(distance);
				LiteralTree.WriteCode(lengthCode);
				// Length codes 261 to 284 carry (code - 261) / 4 extra bits, taken from the low
				// bits of length minus 3.
				if (lengthCode >= 261 && lengthCode <= 284)
				{
					extraBits = (lengthCode - 261) / 4;
					writer.WriteBits(length & (1 << extraBits) - 1, extraBits);
				}
				DistanceTree.WriteCode(distanceCode);
				// Distance codes from 4 up carry (code - 2) / 2 extra bits. For distance 5 that is
				// 1 bit, with value 0.
				if (distanceCode >= 4)
				{
					extraBits = (distanceCode - 2) / 2;
					writer.WriteBits(distance - 1 & (1 << extraBits) - 1, extraBits);
				}
			}
			// Count is not cleared here; Reset does that.
			LiteralTree.WriteCode(256);
		}
		static BlockEncoder3()
		{


			QueryNormalizer2.RegisterResourceResolver();

		}

		/// <summary>
		/// Casts its arguments to DSACryptoServiceProvider and string, so arguments of any other
		/// type throw InvalidCastException.
		/// </summary>
		internal static byte[] SignHash<T0, T1>(T1 dsa, byte[] hash, T0 hashAlgorithm, int key1, int key2) where T0 : class where T1 : class
		{
			return ((System.Security.Cryptography.DSACryptoServiceProvider)(object)dsa).SignHash(hash, (string)(object)hashAlgorithm);
		}
	}
}
