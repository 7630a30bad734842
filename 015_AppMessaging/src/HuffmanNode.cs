/*
 * Tree node for HuffmanEncoder: a leaf carries a symbol and its frequency, and an inner node
 * carries -1 and the sum of its children's weights. AssignCodeLengths records each leaf's depth as
 * that symbol's code length.
 */
namespace App.Messaging
{
	internal sealed class HuffmanNode
	{
		public int Weight;
		public int Symbol;
		public HuffmanNode Left = null;
		public HuffmanNode Right = null;
		public HuffmanNode(int weight, int symbol)
		{
			this.Weight = weight;
			this.Symbol = symbol;
		}
		public HuffmanNode(HuffmanNode left, HuffmanNode right)
		{
			this.Left = left;
			this.Right = right;
			this.Weight = left.Weight + right.Weight;
			this.Symbol = -1;
		}
		public void AssignCodeLengths(byte[] lengths, int depth)
		{
			// A null Left marks a leaf, since inner nodes always get both children.
			if (this.Left == null)
			{
				lengths[this.Symbol] = (byte)depth;
				return;
			}
			this.Left.AssignCodeLengths(lengths, depth + 1);
			this.Right.AssignCodeLengths(lengths, depth + 1);
		}
	}
}
