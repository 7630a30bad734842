using System;

namespace DataAccess
{
    /// <summary>
    /// Tree node for Huffman code lengths; leaves carry a symbol index in Position, merged nodes
    /// carry -1 and two children.
    /// </summary>
    sealed class HuffmanNode2
    {
        public int Weight, Position;			//Value and Index
        public HuffmanNode2 Left, Right;			//Left and right sub children

        public HuffmanNode2(int a, int b)
        {
            Weight = a;
            Position = b;
        }
        //Add two huffman childeren together
        public HuffmanNode2(HuffmanNode2 a, HuffmanNode2 b)
        {
            Left = a;
            Right = b;

            // A merged node weighs the sum of its children, e.g. 3 and 5 give 8.
            Weight = a.Weight + b.Weight;
            Position = -1;
        }

        //Traverse the tree searching for the code.
        public void WriteCodes(byte[] a, int b)
        {
            // Nodes always have both children or none, so only Left is tested.
            if (Left != null)
            {
                Left.WriteCodes(a, b + 1);
                Right.WriteCodes(a, b + 1);
            }
            else
            {
                // Depth from the root is the code length; a depth of 256 or more would not fit the
                // byte.
                a[Position] = (byte)b;
            }
        }
    }
}
