/*
 * Builds a length-limited Huffman code table. Callers fill Frequencies, call Emit to derive
 * per-symbol code lengths and bit-reversed canonical codes, then attach a BitBuffer with SetWriter
 * and write symbols with WriteCode. Emit builds a tree from the frequencies, clamps any length
 * above BitCount and redistributes the excess, then assigns codes in symbol order.
 */
namespace DataAccess
{
    internal class CodeTable
    {
        /// <summary>
        /// Maps each 4-bit value to its bit reversal, e.g. 1 (0001) to 8 (1000).
        /// </summary>
        private static byte[] nibbleReverse;

        static CodeTable()
        {
            QueryNormalizer2.RegisterResourceResolver();
            nibbleReverse = new byte[16];
            nibbleReverse[0] = 0;
            nibbleReverse[1] = 8;
            nibbleReverse[2] = 4;
            nibbleReverse[3] = 12;
            // Derives entries 4 to 15 from the first four: adding 2, 1 or 3 supplies the reversed
            // high two bits, so 4 (0100) becomes 0+2 = 2 (0010).
            for (int i = 0; i < 4; i++)
            {
                nibbleReverse[4 + i] = (byte)(nibbleReverse[i] + 2 & 0xF);
                nibbleReverse[8 + i] = (byte)(nibbleReverse[i] + 1 & 0xF);
                nibbleReverse[12 + i] = (byte)(nibbleReverse[i] + 3 & 0xF);
            }
        }

        /// <summary>
        /// Reverses all 16 bits by reversing each nibble and swapping nibble positions, e.g. 0x8000
        /// gives 1 and 0xC000 gives 3; expects value within 0..65535.
        /// </summary>
        public static short ReverseNibbleWord(int value)
        {
            return (short)(nibbleReverse[value & 0xF] << 12 | nibbleReverse[(value >> 4) & 0xF] << 8 | nibbleReverse[(value >> 8) & 0xF] << 4 | nibbleReverse[value >> 12] & 0xF);
        }

        /// <summary>
        /// Maximum code length; ComputeLengthCounts shortens any longer length to this.
        /// </summary>
        public byte BitCount = 15;

        /// <summary>
        /// Per-symbol weights the caller fills before Emit; FixLengths reads them again to rebuild
        /// a heap.
        /// </summary>
        public short[] Frequencies;

        public short[] Codes;

        public byte[] Lengths;

        private BitBuffer writer = null;

        public CodeTable(int size, int bitCount)
        {
            BitCount = (byte)bitCount;
            Frequencies = new short[size];
            Codes = new short[size];
            Lengths = new byte[size];
            for (int i = 0; i < size; i++)
            {
                Frequencies[i] = 0;
                Codes[i] = 0;
                Lengths[i] = 0;
            }
        }

        /// <summary>
        /// WriteCodes fills Lengths from tree depths, then the per-length counts (after any
        /// clamping) drive AssignCodes. An AppException with code 132 from these steps switches to
        /// AssignFallbackLengths; any other code is rethrown.
        /// </summary>
        public void Emit()
        {
            try
            {
                HuffmanNode root = BuildTree(Frequencies);
                root.WriteCodes(Lengths, 0);
                short[] counts = ComputeLengthCounts(Lengths);
                AssignCodes(Lengths, counts);
            }
            catch (AppException ex)
            {
                if (ex.GetCode() != 132)
                {
                    throw;
                }
                AssignFallbackLengths();
            }
        }

        public void SetWriter(BitBuffer bitWriter)
        {
            writer = bitWriter;
        }

        /// <summary>
        /// Needs SetWriter and Emit to have run first; passes Codes[symbol] with Lengths[symbol] as
        /// its bit count.
        /// </summary>
        public void WriteCode(int symbol)
        {
            writer.WriteBits(Codes[symbol], Lengths[symbol]);
        }

        /// <summary>
        /// Returns one past the last symbol with a nonzero length, and 1 when every length is zero.
        /// </summary>
        public int CountCodedSymbols()
        {
            int index = Lengths.Length - 1;
            while (Lengths[index] == 0 && index > 0)
            {
                index--;
            }
            return index + 1;
        }

        /// <summary>
        /// Pops two nodes and pushes a parent joining them until a single root remains.
        /// </summary>
        private HuffmanNode BuildTree(short[] frequencies)
        {
            MinHeap heap = new MinHeap(frequencies, frequencies.Length);
            while (heap.Count > 1)
            {
                HuffmanNode first = heap.Pop();
                HuffmanNode second = heap.Pop();
                heap.Push(new HuffmanNode(first, second));
            }
            return heap.Pop();
        }

        private void FixLengths(byte[] lengths, short[] counts, int overflow)
        {
            int bits = BitCount;
            do
            {
                // Finds the longest length below BitCount that still has codes; moving one code a
                // level deeper frees 1 << (BitCount - bits) units of overflow.
                while (counts[--bits] == 0)
                {
                }
                do
                {
                    counts[bits]--;
                    counts[bits + 1]++;
                    overflow -= 1 << (BitCount - bits);
                    bits++;
                }
                while (overflow > 0 && bits < BitCount);
            }
            while (overflow > 0);

            // A negative overflow means too much was freed; e.g. -2 moves one code from BitCount
            // back to BitCount-1.
            if (overflow < 0)
            {
                counts[BitCount] += (short)(overflow / 2);
                counts[BitCount - 1] -= (short)(overflow / 2);
            }

            // Symbols popped first from a fresh heap over Frequencies take the longest lengths. A
            // code 132 failure here is reported as code 199.
            try
            {
                MinHeap heap = new MinHeap(Frequencies, Frequencies.Length);
                for (int length = BitCount; length >= 1; length--)
                {
                    for (int i = 0; i < counts[length]; i++)
                    {
                        lengths[heap.Pop().Symbol] = (byte)length;
                    }
                }
            }
            catch (AppException ex)
            {
                if (ex.GetCode() != 132)
                {
                    throw;
                }
                throw new AppException(199, ReturnValueCommand.DecodeTableEntry(1079433573, 14, 6, 12L));
            }
        }

        /// <summary>
        /// Walks the clamped lengths from deepest to BitCount+1, halving the carried node count to
        /// pair nodes into parents and adding each level's clamped symbols plus carried parents.
        /// E.g. BitCount 15 with two symbols at length 17: level 17 adds 2, level 16 carries 1 and
        /// adds 1, giving 3.
        /// </summary>
        private int CountOverflow(byte[] overflowCounts)
        {
            int overflow = 0;
            int nodes = 0;
            for (int length = BitCount + 100 - 1; length >= BitCount + 1; length--)
            {
                if (nodes % 2 != 0)
                {
                    throw new AppException(199, MelmeTro.core.ConnectionOption.DecodeString(7, 1116060202, 2));
                }
                nodes /= 2;
                overflow += overflowCounts[length] + nodes;
                nodes += overflowCounts[length];
            }
            return overflow;
        }

        /// <summary>
        /// overflowCounts is indexed by original length, covering lengths up to BitCount+99;
        /// counts[L] tallies symbols of length L, with counts[0] holding unused symbols.
        /// </summary>
        private short[] ComputeLengthCounts(byte[] lengths)
        {
            byte[] overflowCounts = new byte[BitCount + 100];
            for (int i = 0; i < BitCount + 100; i++)
            {
                overflowCounts[i] = 0;
            }

            bool overflowed = false;
            short[] counts = new short[BitCount + 1];
            for (int i = 0; i <= BitCount; i++)
            {
                counts[i] = 0;
            }

            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i] > BitCount)
                {
                    overflowCounts[lengths[i]]++;
                    lengths[i] = BitCount;
                    overflowed = true;
                }
                counts[lengths[i]]++;
            }

            if (overflowed)
            {
                FixLengths(lengths, counts, CountOverflow(overflowCounts));
            }
            return counts;
        }

        /// <summary>
        /// nextCode[L] is the first left-aligned 16-bit code of length L. The lengths must fill the
        /// space exactly: {1,2,2} gives 32768 + 2*16384 = 65536, and any other total throws code
        /// 199.
        /// </summary>
        private void AssignCodes(byte[] lengths, short[] counts)
        {
            int code = 0;
            counts[0] = 0;
            int[] nextCode = new int[BitCount + 1];
            for (int bits = 1; bits <= BitCount; bits++)
            {
                nextCode[bits] = code;
                code += counts[bits] << (16 - bits);
            }

            if (code != 65536)
            {
                throw new AppException(199, nsoftware.IPWorks.ECertMgr.Ⴍ(13, 5, 675224575));
            }

            // Symbols of equal length get consecutive codes in index order; storing the reversal
            // puts each code's first bit in the low bit, so {1,2,2} yields codes 0, 1 and 3.
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i] == 0)
                {
                    continue;
                }
                Codes[i] = ReverseNibbleWord(nextCode[lengths[i]]);
                nextCode[lengths[i]] += 1 << (16 - lengths[i]);
            }
        }

        /// <summary>
        /// Gives length 1 to the first symbol with a nonzero frequency, or to symbol 0 when all are
        /// zero; Codes is not changed.
        /// </summary>
        private void AssignFallbackLengths()
        {
            int index = 0;
            while (index < Frequencies.Length && Frequencies[index] == 0)
            {
                index++;
            }

            if (index == Frequencies.Length)
            {
                Lengths[0] = 1;
            }
            else
            {
                Lengths[index] = 1;
            }
        }
    }
}
