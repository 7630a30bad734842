/*
 * Huffman tree node: leaves hold a symbol and its weight, merged nodes sum their children's
 * weights, and WriteCodes stores each leaf's depth as that symbol's code length.
 */
namespace DataAccess
{
	internal sealed class HuffmanNode
	{
		internal HuffmanNode(int weight, int symbol)
		{
			this.Weight = weight;
			this.Symbol = symbol;
			this.Left = null;
			this.Right = null;
		}

		public HuffmanNode(HuffmanNode left, HuffmanNode right)
		{
			this.Left = left;
			this.Right = right;
			this.Weight = left.Weight + right.Weight;
			this.Symbol = -1;
		}

		/// <summary>
		/// A null Left marks a leaf; a root joining two leaves, called with depth 0, writes length
		/// 1 for each symbol.
		/// </summary>
		public void WriteCodes(byte[] codeLengths, int depth)
		{
			bool flag = this.Left == null;
			if (flag)
			{
				codeLengths[this.Symbol] = (byte)depth;
			}
			else
			{
				this.Left.WriteCodes(codeLengths, depth + 1);
				this.Right.WriteCodes(codeLengths, depth + 1);
			}
		}

		public int Weight;

		public int Symbol;

		public HuffmanNode Left;

		public HuffmanNode Right;
	}
}
