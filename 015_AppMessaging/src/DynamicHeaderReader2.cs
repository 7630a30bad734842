using System;

namespace App.Messaging
{
    /// <summary>
    /// Reads the header of a dynamic-Huffman DEFLATE block from a BitReader2. It takes three
    /// counts, then the 3-bit lengths of the code-length code, then the run-length-coded literal
    /// and distance lengths, decoded with a tree built from those 3-bit lengths. ReadHeader can
    /// resume: when input runs short it returns false, and state, outPos, mode and symbol record
    /// where it stopped, so the next call continues from there. After it returns true,
    /// GetLiteralTree and GetDistanceTree build trees from the split lengths. Malformed data
    /// surfaces as MailException 101.
    /// </summary>
    internal sealed class DynamicHeaderReader2
    {
        private int literalCount;
        private int distanceCount;
        private byte[] literalLengths;
        private byte[] distanceLengths;
        private byte[] allLengths;
        private byte[] codeLengthLengths;
        private HuffmanTree codeLengthTree;
        /// <summary>
        /// Next index to fill. The code-length stage and the length stage both use it, and it is
        /// reset to 0 between them.
        /// </summary>
        internal int outPos;
        internal int symbol;
        internal byte lastLength;
        internal int state;
        private const int StateLiteralCount = 0;
        private const int StateDistanceCount = 1;
        private const int StateCodeLengthCount = 2;
        private const int StateCodeLengths = 3;
        private const int StateLengths = 4;
        private const int StateDone = 5;
        /// <summary>
        /// ModeRepeat means symbol has been decoded but its extra bits were not yet available, so
        /// the next call applies symbol instead of decoding a new one.
        /// </summary>
        internal int mode;
        private const int ModeSymbol = 6;
        private const int ModeRepeat = 7;
        internal int codeLengthCount;
        public int[] GetCodeLengthOrder()
        {
            // Order in which the 3-bit code-length code lengths arrive: the i-th value read goes
            // to codeLengthLengths[order[i]].
            return new int[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };
        }
        public DynamicHeaderReader2()
        {
            // Each construction overwrites the static table shared by all instances with the same
            // 19 values.
            codeLengthOrder = GetCodeLengthOrder();
            state = StateLiteralCount;
        }
        internal bool DecodeLengths(BitReader2 input, byte[] lengths, HuffmanTree tree)
        {
            while (outPos < lengths.Length)
            {
                if (mode == ModeSymbol)
                {
                    symbol = tree.DecodeSymbol(input);
                    if (symbol == -1)
                    {
                        return false;
                    }
                    mode = ModeRepeat;
                }
                int repeat;
                switch (symbol)
                {
                    // Two extra bits repeat the previous length 3 to 6 times. At position 0 there
                    // is no previous length, so this is an error.
                    case 16:
                        if (outPos == 0)
                        {
                            throw new MailException(101, "Error in file header");
                        }
                        byte previous = lengths[outPos - 1];
                        // TryReadBits gives -1 when input is short, which makes repeat 2. Mode
                        // stays ModeRepeat, so the same symbol is applied later.
                        repeat = 3 + input.TryReadBits(2);
                        if (repeat == 2)
                        {
                            return false;
                        }
                        // A run may cross from literal into distance lengths, since both share one
                        // array, but it may not pass the array's end.
                        if (repeat > lengths.Length - outPos)
                        {
                            throw new MailException(101, "Error in file header");
                        }
                        mode = ModeSymbol;
                        for (int index = 0; index < repeat; index++)
                        {
                            lengths[outPos++] = previous;
                        }
                        break;
                    case 17:
                        repeat = 3 + input.TryReadBits(3);
                        if (repeat == 2)
                        {
                            return false;
                        }
                        if (repeat > lengths.Length - outPos)
                        {
                            throw new MailException(101, "Error in file header");
                        }
                        mode = ModeSymbol;
                        for (int index = 0; index < repeat; index++)
                        {
                            lengths[outPos++] = 0;
                        }
                        break;
                    case 18:
                        // Seven extra bits give 11 to 138 zeros, and -1 turns into 10, the
                        // short-input marker here. Example: extra bits 5 write 16 zeros.
                        repeat = 11 + input.TryReadBits(7);
                        if (repeat == 10)
                        {
                            return false;
                        }
                        if (repeat > lengths.Length - outPos)
                        {
                            throw new MailException(101, "Error in file header");
                        }
                        mode = ModeSymbol;
                        for (int index = 0; index < repeat; index++)
                        {
                            lengths[outPos++] = 0;
                        }
                        break;
                    default:
                        // Symbols 0 to 15 are code lengths and are stored as they are.
                        lengths[outPos++] = (byte) symbol;
                        mode = ModeSymbol;
                        break;
                }
            }
            return true;
        }
        public bool ReadHeader(BitReader2 input)
        {
            try
            {
                int value;
                if (state == StateLiteralCount)
                {
                    // Each stage falls through to the next within one call. A stage that runs
                    // short returns false, and the earlier stages keep what they set.
                    value = input.ReadBits(5);
                    if (value == -1)
                    {
                        return false;
                    }
                    // Five bits give 257 to 288 literal/length codes.
                    literalCount = value + 257;
                    state = StateDistanceCount;
                }
                if (state == StateDistanceCount)
                {
                    value = input.ReadBits(5);
                    if (value == -1)
                    {
                        return false;
                    }
                    // The distance count ranges from 1 to 32.
                    distanceCount = value + 1;
                    state = StateCodeLengthCount;
                    this.allLengths = new byte[literalCount + distanceCount];
                }
                if (state == StateCodeLengthCount)
                {
                    value = input.ReadBits(4);
                    if (value == -1)
                    {
                        return false;
                    }
                    // Gives 4 to 19 lengths. Any of the 19 entries not read stays 0, meaning
                    // unused.
                    codeLengthCount = value + 4;
                    codeLengthLengths = new byte[19];
                    outPos = 0;
                    state = StateCodeLengths;
                }
                if (state == StateCodeLengths)
                {
                    while (outPos < codeLengthCount)
                    {
                        value = input.TryReadBits(3);
                        if (value == -1)
                        {
                            return false;
                        }
                        codeLengthLengths[codeLengthOrder[outPos]] = (byte) value;
                        outPos++;
                    }
                    // HuffmanTree throws MailException 101 when the lengths do not add up, and the
                    // catch below passes it on unchanged.
                    this.codeLengthTree = new HuffmanTree(codeLengthLengths);
                    outPos = 0;
                    state = StateLengths;
                    mode = ModeSymbol;
                }
                if (state == StateLengths)
                {
                    if (!DecodeLengths(input, this.allLengths, this.codeLengthTree))
                    {
                        return false;
                    }
                    // The first literalCount entries are literal lengths, and the remainder are
                    // distance lengths.
                    literalLengths = new byte[literalCount];
                    distanceLengths = new byte[distanceCount];
                    ArrayUtil.Copy(this.allLengths, 0, literalLengths, 0, literalLengths.Length);
                    ArrayUtil.Copy(this.allLengths, literalLengths.Length, distanceLengths, 0, distanceLengths.Length);
                }
            }
            catch (System.Exception ex)
            {
                if (ex is MailException)
                {
                    throw;
                }
                // Any exception other than a MailException is reported as MailException 101.
                throw new MailException(101, "Error in file header");
            }
            return true;
        }
        public HuffmanTree GetLiteralTree()
        {
            // Builds a new tree on each call, from lengths that only a completed ReadHeader sets.
            return new HuffmanTree(literalLengths);
        }
        public HuffmanTree GetDistanceTree()
        {
            return new HuffmanTree(distanceLengths);
        }
        private static int[] codeLengthOrder = new int[19];
    }
}
