/*
 * Builds a table-driven Huffman decoder from per-symbol code lengths and decodes symbols from a
 * BitReader2. The next nine input bits index the first 512 entries directly. A code longer than
 * nine bits reaches a subtable placed after them, through a negative entry that holds the
 * subtable's offset and width. Build checks the length total, lays out the subtables, then fills
 * entries for each symbol. DecodeSymbol consumes only the found code's bits and returns -1,
 * consuming nothing, when the buffered bits cannot finish a code.
 */
namespace App.Messaging
{
    internal sealed class HuffmanTree
    {
        public const int MaxBits = 15;
        /// <summary>
        /// A non-negative entry is symbol &lt;&lt; 4 | length, so symbol 65 with length 8 is 1048.
        /// A negative entry is -offset &lt;&lt; 4 | bits, pointing to a subtable.
        /// </summary>
        private short[] tree;
        internal static HuffmanTree CreateFixedLiteralTree()
        {
            try
            {
                byte[] lengths = new byte[288];
                int index = 0;
                for (; index < 144; index++)
                {
                    lengths[index] = 8;
                }
                index = 144;
                for (; index < 256; index++)
                {
                    lengths[index] = 9;
                }
                index = 256;
                for (; index < 280; index++)
                {
                    lengths[index] = 7;
                }
                index = 280;
                for (; index < 288; index++)
                {
                    lengths[index] = 8;
                }
                return new HuffmanTree(lengths);
            }
            catch (MailException ex)
            {
                // A MailException 101 from Build yields null, and any other MailException is
                // rethrown.
                if (ex.ErrorCodeValue() == 101)
                {
                    return null;
                }
                throw ex;
            }
        }
        internal static HuffmanTree CreateFixedDistanceTree()
        {
            try
            {
                byte[] lengths = new byte[32];
                for (int index = 0; index < 32; index++)
                {
                    lengths[index] = 5;
                }
                return new HuffmanTree(lengths);
            }
            catch (MailException ex)
            {
                if (ex.ErrorCodeValue() == 101)
                {
                    return null;
                }
                throw ex;
            }
        }
        internal HuffmanTree(byte[] codeLengths)
        {
            Build(codeLengths);
        }
        private void Build(byte[] codeLengths)
        {
            int[] blCount = new int[16];
            int[] nextCode;
            int code, treeSize, treePtr;
            for (int index = 0; index < 16; index++)
            {
                blCount[index] = 0;
            }
            nextCode = new int[16];
            for (int index = 0; index < 16; index++)
            {
                nextCode[index] = 0;
            }
            for (int index = 0; index < codeLengths.Length; index++)
            {
                if (codeLengths[index] > 0)
                {
                    blCount[(int) codeLengths[index]]++;
                }
            }
            code = 0;
            treeSize = 512;
            for (int bits = 1; bits <= MaxBits; bits++)
            {
                // Codes are kept left-aligned in 16 bits, and each code of length n adds 1 << (16
                // - n). For lengths {1, 2, 2} the total is 32768 after length 1 and 65536 after
                // length 2.
                nextCode[bits] = code;
                code += blCount[bits] << 16 - bits;
                if (bits >= 10)
                {
                    // 130944 clears the low seven bits, keeping the nine-bit prefix. Each new
                    // prefix reached at this length adds a subtable of 1 << (bits - 9) entries.
                    int start = nextCode[bits] & 130944;
                    int end = code & 130944;
                    treeSize += end - start >> 16 - bits;
                }
            }
            // Only totals of 0, 32768 or 65536 pass, and 65536 is a complete code.
            if ((code & 32767) != 0 || code > 65536)
            {
                throw new MailException(101, "Code lengths don't add up ");
            }
            tree = new short[treeSize];
            treePtr = 512;
            // Walks from the longest length down, subtracting sums to recover each length's prefix
            // range. Each such primary entry is linked to a new subtable, with treePtr starting
            // just past the 512 primary entries.
            for (int bits = MaxBits; bits >= 10; bits--)
            {
                int end = code & 130944;
                code -= blCount[bits] << 16 - bits;
                for (int start = code & 130944; start < end; start += 128)
                {
                    tree[HuffmanEncoder.ReverseBits(start)] = (short) (-treePtr << 4 | bits);
                    treePtr += 1 << bits - 9;
                }
            }
            for (int symbol = 0; symbol < codeLengths.Length; symbol++)
            {
                int length = codeLengths[symbol];
                if (length != 0)
                {
                    code = nextCode[length];
                    int reversed = HuffmanEncoder.ReverseBits(code);
                    // A code of up to nine bits is repeated in every primary slot whose low bits
                    // match it, so whatever bits follow still find it. A 7-bit code fills 4 slots.
                    if (length <= 9)
                    {
                        do
                        {
                            tree[reversed] = (short) (symbol << 4 | length);
                            reversed += 1 << length;
                        }
                        while (reversed < 512);
                    }
                    else
                    {
                        // A longer code goes into the subtable linked from its first nine bits. It
                        // is indexed by the remaining bits and repeated across the subtable's
                        // slots.
                        int subTree = tree[reversed & 511];
                        int treeLength = 1 << (subTree & MaxBits);
                        subTree = -(subTree >> 4);
                        do
                        {
                            tree[subTree | reversed >> 9] = (short) (symbol << 4 | length);
                            reversed += 1 << length;
                        }
                        while (reversed < treeLength);
                    }
                    // Steps this length's next code by one, in left-aligned form.
                    nextCode[length] = code + (1 << 16 - length);
                }
            }
        }
        public int DecodeSymbol(BitReader2 input)
        {
            int lookahead = input.PeekBits(9);
            int symbol, subTree, bitLength, available;
            if (lookahead >= 0)
            {
                symbol = tree[lookahead];
                if (symbol >= 0)
                {
                    input.SkipBits(symbol & MaxBits);
                    return symbol >> 4;
                }
                subTree = -(symbol >> 4);
                bitLength = symbol & MaxBits;
                lookahead = input.PeekBits(bitLength);
                if (lookahead >= 0)
                {
                    symbol = tree[subTree | lookahead >> 9];
                    input.SkipBits(symbol & MaxBits);
                    return symbol >> 4;
                }
                // Fewer bits are held than the subtable needs. The held bits are used, with the
                // missing high bits reading as zero, and the symbol counts only if its length fits
                // in them.
                available = input.GetBitCount();
                lookahead = input.PeekBits(available);
                symbol = tree[subTree | lookahead >> 9];
                if ((symbol & MaxBits) > available)
                {
                    return -1;
                }
                input.SkipBits(symbol & MaxBits);
                return symbol >> 4;
            }
            // Fewer than nine bits are held in total, so the same length check applies against the
            // primary table.
            int bitsLeft = input.GetBitCount();
            lookahead = input.PeekBits(bitsLeft);
            symbol = tree[lookahead];
            if (symbol >= 0 && (symbol & MaxBits) <= bitsLeft)
            {
                input.SkipBits(symbol & MaxBits);
                return symbol >> 4;
            }
            return -1;
        }
    }
}
