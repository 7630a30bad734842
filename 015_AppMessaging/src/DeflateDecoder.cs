/*
 * Implements both directions of deflate-style compression in memory. For decoding, DecoderStream
 * pulls compressed chunks from a base stream and hands them to an Inflater. BitReader serves that
 * input least significant bit first, DynamicHeaderReader turns header bits into code lengths,
 * HuffmanDecoder maps bits to symbols through a two-level table, and SlidingWindow keeps decoded
 * history and hands bytes out in order. BlockInflaterStream registers itself as a DeflateDecoder's
 * output when it is constructed, which is before that decoder's first decode step. Several of
 * these pieces are resumable: when bits run out they return false or -1 without dropping bits, and
 * they carry on once more data is appended. For encoding, LzMatchFinder copies input into a
 * buffer, finds repeats through 3-byte hash chains and feeds literals and matches to a block
 * writer, while HuffmanTreeNode turns a weight tree into code lengths.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// Prepares an Inflater by filling its four length and distance tables first and then zeroing
    /// the counters and block state, creating a fresh BitReader and a 65536-byte SlidingWindow.
    /// </summary>
    internal sealed class FixedTableInitializer : Inflater {
        public FixedTableInitializer() {
            InitTables();
            this.inputCount = 0;
            this.outputCount = 0;
            this.bitReader = new BitReader();
            // The capacity 1 << 16 is a power of two, which SlidingWindow needs because it wraps
            // positions using capacity - 1 as a mask.
            this.window = new SlidingWindow(1 << 16);
            this.blockState = 0;
        }

        protected internal override void InitTables() {
            int k = 0;
            // Each table is filled by position through a running index k that is reset to 0 before
            // the next table, so the arrays need room for 29 length entries and 32 distance
            // entries. Entry i of a base table pairs with entry i of its extra-bits table. From
            // the ninth length entry on, each base is the previous base plus 2 to the power of the
            // previous extra-bit count, e.g. 11 with 1 extra bit is followed by 13, and 195 with 5
            // is followed by 227.
            LengthBase[k++] = 3;
            LengthBase[k++] = 4;
            LengthBase[k++] = 5;
            LengthBase[k++] = 6;
            LengthBase[k++] = 7;
            LengthBase[k++] = 8;
            LengthBase[k++] = 9;
            LengthBase[k++] = 10;
            LengthBase[k++] = 11;
            LengthBase[k++] = 13;
            LengthBase[k++] = 15;
            LengthBase[k++] = 17;
            LengthBase[k++] = 19;
            LengthBase[k++] = 23;
            LengthBase[k++] = 27;
            LengthBase[k++] = 31;
            LengthBase[k++] = 35;
            LengthBase[k++] = 43;
            LengthBase[k++] = 51;
            LengthBase[k++] = 59;
            LengthBase[k++] = 67;
            LengthBase[k++] = 83;
            LengthBase[k++] = 99;
            LengthBase[k++] = 115;
            LengthBase[k++] = 131;
            LengthBase[k++] = 163;
            LengthBase[k++] = 195;
            LengthBase[k++] = 227;
            LengthBase[k++] = 3;

            k = 0;
            // After eight zeros, the extra-bit count rises by one every four entries up to 5,
            // which matches the doubling steps between the LengthBase values.
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 0;
            LengthExtraBits[k++] = 1;
            LengthExtraBits[k++] = 1;
            LengthExtraBits[k++] = 1;
            LengthExtraBits[k++] = 1;
            LengthExtraBits[k++] = 2;
            LengthExtraBits[k++] = 2;
            LengthExtraBits[k++] = 2;
            LengthExtraBits[k++] = 2;
            LengthExtraBits[k++] = 3;
            LengthExtraBits[k++] = 3;
            LengthExtraBits[k++] = 3;
            LengthExtraBits[k++] = 3;
            LengthExtraBits[k++] = 4;
            LengthExtraBits[k++] = 4;
            LengthExtraBits[k++] = 4;
            LengthExtraBits[k++] = 4;
            LengthExtraBits[k++] = 5;
            LengthExtraBits[k++] = 5;
            LengthExtraBits[k++] = 5;
            LengthExtraBits[k++] = 5;
            LengthExtraBits[k++] = 16;

            // Static initialization of the distances
            k = 0;
            // The same rule as for lengths holds here, e.g. 5 with 1 extra bit is followed by 7,
            // and 32769 with 14 extra bits is followed by 49153.
            DistanceBase[k++] = 1;
            DistanceBase[k++] = 2;
            DistanceBase[k++] = 3;
            DistanceBase[k++] = 4;
            DistanceBase[k++] = 5;
            DistanceBase[k++] = 7;
            DistanceBase[k++] = 9;
            DistanceBase[k++] = 13;
            DistanceBase[k++] = 17;
            DistanceBase[k++] = 25;
            DistanceBase[k++] = 33;
            DistanceBase[k++] = 49;
            DistanceBase[k++] = 65;
            DistanceBase[k++] = 97;
            DistanceBase[k++] = 129;
            DistanceBase[k++] = 193;
            DistanceBase[k++] = 257;
            DistanceBase[k++] = 385;
            DistanceBase[k++] = 513;
            DistanceBase[k++] = 769;
            DistanceBase[k++] = 1025;
            DistanceBase[k++] = 1537;
            DistanceBase[k++] = 2049;
            DistanceBase[k++] = 3073;
            DistanceBase[k++] = 4097;
            DistanceBase[k++] = 6145;
            DistanceBase[k++] = 8193;
            DistanceBase[k++] = 12289;
            DistanceBase[k++] = 16385;
            DistanceBase[k++] = 24577;
            DistanceBase[k++] = 32769;
            DistanceBase[k++] = 49153;

            // Static initialization of the distance extra bits
            k = 0;
            // After four zeros, the count rises by one every two entries, so each pair of entries
            // covers a range twice as wide as the pair before, e.g. 9 with 2 bits spans 9 to 12.
            DistanceExtraBits[k++] = 0;
            DistanceExtraBits[k++] = 0;
            DistanceExtraBits[k++] = 0;
            DistanceExtraBits[k++] = 0;
            DistanceExtraBits[k++] = 1;
            DistanceExtraBits[k++] = 1;
            DistanceExtraBits[k++] = 2;
            DistanceExtraBits[k++] = 2;
            DistanceExtraBits[k++] = 3;
            DistanceExtraBits[k++] = 3;
            DistanceExtraBits[k++] = 4;
            DistanceExtraBits[k++] = 4;
            DistanceExtraBits[k++] = 5;
            DistanceExtraBits[k++] = 5;
            DistanceExtraBits[k++] = 6;
            DistanceExtraBits[k++] = 6;
            DistanceExtraBits[k++] = 7;
            DistanceExtraBits[k++] = 7;
            DistanceExtraBits[k++] = 8;
            DistanceExtraBits[k++] = 8;
            DistanceExtraBits[k++] = 9;
            DistanceExtraBits[k++] = 9;
            DistanceExtraBits[k++] = 10;
            DistanceExtraBits[k++] = 10;
            DistanceExtraBits[k++] = 11;
            DistanceExtraBits[k++] = 11;
            DistanceExtraBits[k++] = 12;
            DistanceExtraBits[k++] = 12;
            DistanceExtraBits[k++] = 13;
            DistanceExtraBits[k++] = 13;
            DistanceExtraBits[k++] = 14;
            DistanceExtraBits[k++] = 14;
        }
    }

    /// <summary>
    /// Inflater that decodes by pulling bytes one at a time from a FileBackedStream built over a
    /// BlockDecoder and pushing them into the window. blockState is 0 before setup, 1 while
    /// decoding, 14 after an unexpected end of input and 7 once done.
    /// </summary>
    internal sealed class DeflateDecoder : Inflater {
        /// <summary>
        /// Created on the first DecodeStep that finds input, and read with ReadByte until it
        /// returns -1.
        /// </summary>
        private FileBackedStream symbolSource;
        /// <summary>
        /// Set through SetOutput, which BlockInflaterStream's constructor calls. It must be set
        /// before the first DecodeStep, because that call passes it to the BlockDecoder.
        /// </summary>
        private BlockInflaterStream outputStream;

        private BlockDecoder blockDecoder;

        // Internal constants
        protected internal const int StateDecoding = 1;
        /// <summary>
        /// Entered only from OnUnexpectedEnd. The next DecodeStep turns it into 7 and reports true
        /// once.
        /// </summary>
        protected internal const int StateFinished = 14;

        public DeflateDecoder() {
        }

        /// <summary>
        /// Advances decoding and returns true only on the call that moves into state 7. False means
        /// that input or window space is lacking, that code 130 was raised, or that decoding had
        /// already ended.
        /// </summary>
        protected internal override bool DecodeStep() {
            try {
                if (blockState == 0) { // Initialize
                    // With no whole byte buffered, nothing is created and blockState stays 0, so a
                    // later call retries the setup.
                    if (this.bitReader.RemainingBytes() < 1)
                        return false;

                    // The decoder chain is built only once input is present and is then reused by
                    // every later call.
                    blockDecoder = new BlockDecoder(this.bitReader, outputStream);
                    symbolSource = new FileBackedStream(blockDecoder);

                    symbolSource.Restart();
                    blockState = StateDecoding;
                }

                switch (blockState) {
                    case StateDecoding:
                        // Decode data
                        while (window.Available() > 0) {
                            int symbol = symbolSource.ReadByte();
                            // A -1 from the byte source marks the end of the decoded data.
                            if (symbol == -1) {
                                blockState = 7;
                                return true;
                            } else {
                                window.PutByte(symbol);
                            }
                        }
                        return false;

                    case StateFinished:
                        blockState = 7;
                        return true;

                    case 7:
                        return false;

                    // Any state other than 1, 7 and 14 raises code 199.
                    default:
                        throw new CodedException(199, "End of case statement!");
                }
            } catch (CodedException e) {
                // Code 130 is turned into a false return instead of an error. Other
                // CodedExceptions propagate with their code, and any other exception becomes code
                // 104.
                if (e.GetCode() == 130) {
                    return false;
                }
                throw e;
            } catch (Exception) {
                throw new CodedException(104, "Error decoding compressed data.");
            }
        }

        /// <summary>
        /// DecoderStream.FillBuffer calls this when a base stream read returns a negative count.
        /// The next DecodeStep then reports the end.
        /// </summary>
        public override void OnUnexpectedEnd() {
            blockState = StateFinished;
        }

        public void SetOutput(BlockInflaterStream stream) {
            this.outputStream = stream;
        }
    }

    /// <summary>
    /// Resumable reader for a dynamic block header. ReadHeader can return false wherever bits run
    /// out, and on the next call with more input it continues from the saved state, position and
    /// phase.
    /// </summary>
    internal sealed class DynamicHeaderReader {
        /// <summary>
        /// Fills lengths from position onward with code lengths decoded by decoder, expanding the
        /// repeat symbols 16, 17 and 18. It returns false when input runs out and true once every
        /// slot is filled.
        /// </summary>
        internal bool ReadSymbols(BitReader reader, byte[] lengths, HuffmanDecoder decoder) {
            while (position < lengths.Length) {
                // phase records whether the current symbol has already been decoded, so a retry
                // after a short read of extra bits does not decode the symbol a second time.
                if (phase == PhaseReadSymbol) {
                    currentSymbol = decoder.DecodeSymbol(reader);
                    // No whole code is buffered. DecodeSymbol dropped no bits, and phase stays
                    // PhaseReadSymbol, so the retry starts cleanly.
                    if (currentSymbol == -1) {
                        return false;
                    }
                    phase = PhaseApplySymbol;
                }

                switch (this.currentSymbol) {
                    // Symbol 16 repeats the previous length 3 to 6 times, taken from 2 extra bits.
                    // It is a header error as the first symbol because no previous length exists.
                    case 16:
                        if (position == 0) {
                            throw new CodedException(101, "Error in file header");
                        }
                        byte previous = lengths[position - 1];
                        // TakeBits returns -1 when the bits are missing, so count becomes 3 - 1 =
                        // 2. The early return keeps phase at PhaseApplySymbol, so the next call
                        // reads only these extra bits.
                        int count = 3 + reader.TakeBits(2);
                        if (count == 2) {
                            return false;
                        }
                        // A run past the end of lengths is a header error. Because lengths holds
                        // both the literal and the distance lengths, a run may still cross from
                        // one part into the other.
                        if (count > lengths.Length - position) {
                            throw new CodedException(101, "Error in file header");
                        }
                        phase = PhaseReadSymbol;
                        while (count-- > 0) {
                            lengths[position++] = previous;
                        }
                        break;
                    case 17:
                        // Symbol 17 writes 3 to 10 zero lengths from 3 extra bits. A short read
                        // gives the count 2, as above.
                        count = 3 + reader.TakeBits(3);
                        if (count == 2) {
                            return false;
                        }
                        if (count > lengths.Length - position) {
                            throw new CodedException(101, "Error in file header");
                        }
                        phase = PhaseReadSymbol;
                        while (count-- > 0) {
                            lengths[position++] = 0;
                        }
                        break;
                    case 18:
                        // Symbol 18 writes 11 to 138 zero lengths from 7 extra bits, e.g. extra
                        // bits 127 give 138. A short read gives the count 10.
                        count = 11 + reader.TakeBits(7);
                        if (count == 10) {
                            return false;
                        }
                        if (count > lengths.Length - position) {
                            throw new CodedException(101, "Error in file header");
                        }
                        phase = PhaseReadSymbol;
                        while (count-- > 0) {
                            lengths[position++] = 0;
                        }
                        break;
                    default:
                        // Symbols 0 to 15 are code lengths stored directly.
                        lengths[position++] = (byte)currentSymbol;
                        phase = PhaseReadSymbol;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Shared by all instances and set again by each constructor to the same order. The k-th
        /// 3-bit value read is stored at codeLengthLengths[lengthOrder[k]].
        /// </summary>
        private static int[] lengthOrder = new int[19];

        /// <summary>
        /// Returns a new array on each call, giving the order in which the header lists the lengths
        /// of the 19 code-length symbols. For example, the first value read belongs to symbol 16
        /// and the fourth to symbol 0.
        /// </summary>
        public int[] CodeLengthOrder() {
            return new int[]{16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15};
        }

        private int literalCount;
        private int distanceCount;
        private byte[] literalLengths;
        private byte[] distanceLengths;
        private byte[] allLengths;
        private byte[] codeLengthLengths;
        private HuffmanDecoder codeLengthDecoder;
        /// <summary>
        /// Index of the next slot to fill. It is used first by the code-length loop and then by
        /// ReadSymbols, and is reset to 0 between them.
        /// </summary>
        internal int position;
        internal int currentSymbol;
        internal byte pendingByte;
        /// <summary>
        /// Holds one of the State constants. It advances only after a step has fully succeeded, so
        /// a call made after a false return resumes at the step that ran short.
        /// </summary>
        internal int state;

        private const int StateLiteralCount = 0;
        private const int StateDistanceCount = 1;
        private const int StateCodeLengthCount = 2;
        private const int StateCodeLengths = 3;
        private const int StateSymbols = 4;
        private const int StateDone = 5;
        internal int phase;
        private const int PhaseReadSymbol = 6;
        private const int PhaseApplySymbol = 7;
        internal int codeLengthCount;

        public DynamicHeaderReader() {
            lengthOrder = CodeLengthOrder();
            state = 0;
        }

        /// <summary>
        /// Reads the three counts, then the code-length code lengths, then the combined literal and
        /// distance lengths. It returns false to wait for input and true once literalLengths and
        /// distanceLengths have been split out.
        /// </summary>
        public bool ReadHeader(BitReader reader) {
            try {
                int value;
                if (state == StateLiteralCount) {
                    // 5 bits give 0 to 31, so literalCount runs from 257 to 288.
                    value = reader.ReadBits(5);
                    if (value == -1) {
                        return false;
                    }
                    this.literalCount = value + 257;
                    state = StateDistanceCount;
                }
                if (state == StateDistanceCount) {
                    // distanceCount runs from 1 to 32. allLengths holds both sets in one array
                    // because repeat codes may run across the boundary.
                    value = reader.ReadBits(5);
                    if (value == -1) {
                        return false;
                    }
                    distanceCount = value + 1;
                    state = StateCodeLengthCount;
                    this.allLengths = new byte[this.literalCount + distanceCount];
                }
                if (state == StateCodeLengthCount) {
                    // 4 bits plus 4 give 4 to 19 entries. Slots that are not read stay 0, and
                    // HuffmanDecoder gives zero-length symbols no code.
                    value = reader.ReadBits(4);
                    if (value == -1) {
                        return false;
                    }
                    this.codeLengthCount = value + 4;
                    codeLengthLengths = new byte[19];
                    position = 0;
                    state = StateCodeLengths;
                }
                if (state == StateCodeLengths) {
                    while (position < this.codeLengthCount) {
                        value = reader.TakeBits(3);
                        if (value == -1) {
                            return false;
                        }
                        codeLengthLengths[lengthOrder[position++]] = (byte)value;
                    }
                    // Built only after every entry has been read. A set of lengths that does not
                    // add up throws code 101 from the HuffmanDecoder constructor.
                    codeLengthDecoder = new HuffmanDecoder(codeLengthLengths);
                    position = 0;
                    state = StateSymbols;
                    phase = PhaseReadSymbol;
                }
                if (state == StateSymbols) {
                    if (!this.ReadSymbols(reader, this.allLengths, codeLengthDecoder))
                        return false;

                    // Separate literal and distance code lengths
                    literalLengths = new byte[literalCount];
                    distanceLengths = new byte[distanceCount];
                    // The first literalCount entries are literal lengths and the rest are distance
                    // lengths; e.g. counts 257 and 1 split 258 entries into 257 and 1.
                    ArrayUtil.Copy(allLengths, 0, literalLengths, 0, literalLengths.Length);
                    ArrayUtil.Copy(allLengths, literalLengths.Length, distanceLengths, 0, distanceLengths.Length);
                }
            } catch (Exception e) {
                // CodedExceptions from the inner steps keep their code. Any other failure, such as
                // an index outside an array, becomes code 101.
                if (e is CodedException)
                    throw (CodedException)e;
                else
                    throw new CodedException(101, "Error in file header");
            }
            return true;
        }

        /// <summary>
        /// Valid only after ReadHeader has returned true, because literalLengths is not assigned
        /// before then.
        /// </summary>
        public HuffmanDecoder CreateLiteralDecoder() {
            return new HuffmanDecoder(literalLengths);
        }

        public HuffmanDecoder CreateDistanceDecoder() {
            return new HuffmanDecoder(distanceLengths);
        }
    }

    /// <summary>
    /// Table-driven decoder with a 512-entry primary table indexed by the next 9 input bits,
    /// followed in the same array by sub-tables for longer codes. An entry of 0 or more holds
    /// symbol &lt;&lt; 4 | code length. A negative entry holds the negated sub-table offset
    /// &lt;&lt; 4 | the number of bits to peek for that sub-table.
    /// </summary>
    internal sealed class HuffmanDecoder {
        public const int MaxCodeBits = 15;
        private short[] table;

        /// <summary>
        /// Builds the fixed literal code from 288 lengths: 144 of 8 bits, 112 of 9, 24 of 7 and 8
        /// of 8. Traced through Build, the left-aligned total is (24 &lt;&lt; 9) + (152 &lt;&lt; 8)
        /// + (112 &lt;&lt; 7) = 12288 + 38912 + 14336 = 65536, so the check in Build passes.
        /// </summary>
        internal static HuffmanDecoder CreateFixedLiteralDecoder() {
            try {
                byte[] lengths = new byte[288];
                int g = 0;
                for (; g < 144; g++) {
                    lengths[g] = 8;
                }

                for (g = 144; g < 256; g++) {
                    lengths[g] = 9;
                }

                for (g = 256; g < 280; g++) {
                    lengths[g] = 7;
                }

                for (g = 280; g < 288; g++) {
                    lengths[g] = 8;
                }

                return new HuffmanDecoder(lengths);
            } catch (CodedException ex) {
                if (ex.GetCode() == 101) {
                    return null; //Never happens
                }
                throw ex;
            }
        }

        /// <summary>
        /// 32 codes of 5 bits give 32 &lt;&lt; 11 = 65536, exactly the full code space.
        /// </summary>
        internal static HuffmanDecoder CreateFixedDistanceDecoder() {
            try {
                byte[] lengths = new byte[32];
                for (int g = 0; g < 32; g++) {
                    lengths[g] = 5;
                }
                return new HuffmanDecoder(lengths);
            } catch (CodedException ex) {
                if (ex.GetCode() == 101) {
                    return null; //Never happens
                }
                throw ex;
            }
        }

        internal HuffmanDecoder(byte[] lengths) {
            Build(lengths);
        }

        /// <summary>
        /// Counts the codes of each length and gives each length its first left-aligned 16-bit
        /// code. It then sizes and links sub-tables for lengths 10 to 15 and writes every symbol's
        /// entries. Codes are bit-reversed into indexes because BitReader delivers bits least
        /// significant first.
        /// </summary>
        private void Build(byte[] lengths) {
            // Number of codes of each length
            int[] lengthCounts = new int[MaxCodeBits + 1];
            // A new int array already starts at zero, so these two loops leave the values
            // unchanged.
            for (int k = 0; k <= MaxCodeBits; k++) {
                lengthCounts[k] = 0;
            }

            // First code of each length
            int[] nextCode = new int[MaxCodeBits + 1];
            for (int l = 0; l <= MaxCodeBits; l++) {
                nextCode[l] = 0;
            }

            // Build length histogram
            for (int p = 0; p < lengths.Length; p++) {
                // Zero-length symbols are left out of the histogram and get no table entry. The
                // nonzero lengths must be at most MaxCodeBits to index lengthCounts.
                if (lengths[p] > 0) {
                    lengthCounts[lengths[p]]++;
                }
            }

            int subTableOffset;
            // tableSize starts at the 512 primary entries.
            int code = 0, tableSize = 512;
            for (int bits = 1; bits <= MaxCodeBits; bits++) {
                // Each code of length bits takes 1 << (16 - bits) of a 65536-wide space, e.g. one
                // 9-bit code takes 128. nextCode[bits] is therefore the left-aligned start of that
                // length's codes.
                nextCode[bits] = code;
                code += lengthCounts[bits] << 16 - bits;
                // For lengths of 10 or more, clearing the low 7 bits rounds the code range to
                // whole 9-bit prefixes. The shift turns each prefix into 1 << (bits - 9) sub-table
                // slots, e.g. one 10-bit prefix adds 2 slots.
                if (bits >= 10) {
                    int start = nextCode[bits] & 130944;
                    int end = code & 130944;
                    tableSize += end - start >> 16 - bits;
                }
            }

            // The left-aligned total must be a multiple of 1 << 15, so a set of lengths that
            // leaves unused or overlapping code space in the lower bits is rejected, and so is a
            // total past 1 << 16 (oversubscribed).
            if ((code & 32767) != 0 || code > 65536) {
                throw new CodedException(101, "Code lengths don't add up ");
            }

            table = new short[tableSize];

            // Sub-tables are laid out right after the primary table, starting with the longest
            // code length.
            subTableOffset = 512;

            // Walks the lengths from 15 down to 10, undoing code one length at a time so that the
            // prefix loop covers the span of that length's codes. Each 9-bit prefix in the span
            // gets a primary entry pointing at a new sub-table of 1 << (bits - 9) slots.
            for (int bits = MaxCodeBits; bits >= 10; bits--) {
                int end = code & 130944;
                code -= lengthCounts[bits] << 16 - bits;
                for (int prefix = code & 130944; prefix < end; prefix += 128) {
                    // ReverseBits turns the left-aligned prefix into the index that the reader's
                    // bit order produces. The entry keeps the sub-table's bit count in its low 4
                    // bits.
                    table[HuffmanTable.ReverseBits(prefix)] = (short)(-subTableOffset << 4 | bits);
                    subTableOffset += 1 << bits - 9;
                }
            }
            // Within each length, codes are handed out in symbol order from nextCode, which makes
            // the codes canonical.
            for (int symbol = 0; symbol < lengths.Length; symbol++) {
                int length = lengths[symbol];
                if (length != 0) {
                    code = nextCode[length];
                    int index = HuffmanTable.ReverseBits(code);

                    // A short code fills every primary slot whose low length bits match, stepping
                    // by 1 << length. For example, a 7-bit code fills 512 / 128 = 4 slots, so
                    // whatever the unused high bits are, the lookup finds it.
                    if (length <= 9) {
                        do {
                            table[index] = (short)(symbol << 4 | length);
                            index += 1 << length;
                        } while (index < 512);
                    } else {
                        // A long code finds its sub-table through the primary entry for its low 9
                        // bits. It then fills the slots indexed by the bits above those 9, up to
                        // that sub-table's size.
                        int entry = table[index & 511];
                        int limit = 1 << (entry & 15);
                        entry = -(entry >> 4);
                        do {
                            table[entry | index >> 9] = (short)(symbol << 4 | length);
                            index += 1 << length;
                        } while (index < limit);
                    }
                    // Advances this length's next code by one unit of its left-aligned size.
                    nextCode[length] = code + (1 << 16 - length);
                }
            }
        }

        /// <summary>
        /// Returns the next symbol and drops its bits. It returns -1 without dropping any bits when
        /// the buffered input cannot hold a whole code, so the caller can retry after adding input.
        /// </summary>
        public int DecodeSymbol(BitReader reader) {
            // First read 9 bits
            int bits = reader.PeekBits(9);

            int entry, subTableOffset, subTableBits, available;

            // Check for short code (most frequent case)
            if (bits >= 0) {
                entry = table[bits];
                if (entry >= 0) {
                    reader.DropBits(entry & 15);
                    return entry >> 4;
                }
                // It's a long code
                subTableOffset = -(entry >> 4); // Offset where long values are stored
                subTableBits = entry & 15; // Number of bits to use

                // Read the rest of the bits
                bits = reader.PeekBits(subTableBits);
                if (bits >= 0) {
                    entry = table[subTableOffset | bits >> 9];
                    reader.DropBits(entry & 15);
                    return entry >> 4;
                }

                // Fewer bits are buffered than the full width, but the code may still be shorter
                // than that width. Decoding is tried on what is buffered, with the missing high
                // bits taken as zero, and accepted only if the entry's length fits.
                available = reader.BitsAvailable();
                bits = reader.PeekBits(available);
                entry = table[subTableOffset | bits >> 9];

                if ((entry & 15) > available) {
                    return -1;
                }
                reader.DropBits(entry & 15);
                return entry >> 4;
            }

            // Fewer than 9 bits left, at the end of the bit buffer
            int remaining = reader.BitsAvailable();
            bits = reader.PeekBits(remaining);
            // Short entries are copied into every slot that shares their low bits, so indexing
            // with only remaining bits still finds the right entry when its length fits.
            entry = table[bits];

            // A negative entry is a long code, which cannot fit in fewer than 9 bits, so it also
            // gives -1.
            if (entry >= 0 && (entry & 15) <= remaining) {
                reader.DropBits(entry & 15);
                return entry >> 4;
            }

            return -1;
        }
    }

    /// <summary>
    /// Serves bits least significant first from a byte array. Loaded bits wait in bitBuffer, and
    /// bitCount says how many there are. PeekBits loads input in byte pairs, and SetInput and
    /// CopyStoredBytes move an odd byte into bitBuffer so that an even number of bytes remains
    /// unread.
    /// </summary>
    internal sealed class BitReader {
        private byte[] input;
        private int inputPos, inputEnd;
        private int bitBuffer, bitCount;

        /// <summary>
        /// Returns the low count bits without consuming them. A call loads at most two bytes, and
        /// -1 means the input ran short.
        /// </summary>
        public int PeekBits(int count) {
            if (bitCount < count) {
                if (inputPos == inputEnd) {
                    return -1;
                }
                // Only one byte is left. It is loaded if that is enough; otherwise -1 is returned
                // and the byte stays unread, and SetInput later carries it over into the merged
                // input.
                if (inputPos == inputEnd - 1) {
                    if (bitCount + 8 < count) {
                        return -1;
                    }
                    bitBuffer |= (input[inputPos++] & 255) << bitCount;
                    bitCount += 8;
                } else {
                    bitBuffer |= ((input[inputPos++] & 255) | ((input[inputPos++] & 255) << 8)) << bitCount;
                    bitCount += 16;
                }
            }
            return bitBuffer & ((1 << count) - 1);
        }

        /// <summary>
        /// Expects count to be no more than bitCount, as after a successful peek of that many bits.
        /// </summary>
        public void DropBits(int count) {
            bitBuffer >>= count;
            bitCount -= count;
        }

        /// <summary>
        /// Consumes bits only when PeekBits succeeded, so a -1 leaves the reader unchanged for a
        /// retry.
        /// </summary>
        public int ReadBits(int count) {
            int value = PeekBits(count);
            if (value != -1) {
                DropBits(count);
            }
            return value;
        }

        /// <summary>
        /// Behaves exactly like ReadBits.
        /// </summary>
        public int TakeBits(int count) {
            int value = PeekBits(count);
            if (value != -1) {
                DropBits(count);
            }
            return value;
        }

        public int BitsAvailable() { // Returns the number of bits available
            return bitCount;
        }

        /// <summary>
        /// Counts unread input bytes plus the whole bytes still in bitBuffer, e.g. 10 input bytes
        /// and 19 buffered bits give 12.
        /// </summary>
        public int RemainingBytes() {
            return inputEnd - inputPos + (bitCount >> 3);
        }

        /// <summary>
        /// Drops the bits up to the next byte boundary, e.g. 13 buffered bits become 8.
        /// CopyStoredBytes needs this first because it takes buffered bits a byte at a time.
        /// </summary>
        public void AlignToByte() {
            bitBuffer >>= (bitCount & 7);
            bitCount &= ~7;
        }

        /// <summary>
        /// True once the array has been consumed, even if bits remain in bitBuffer.
        /// </summary>
        public bool IsAtEnd() {
            return inputPos == inputEnd;
        }

        /// <summary>
        /// Copies up to length raw bytes, first the whole bytes from bitBuffer and then bytes
        /// straight from input, capped at what input holds. It returns the number copied, which can
        /// be less than length.
        /// </summary>
        public int CopyStoredBytes(byte[] destination, int offset, int length) {
            int copied = 0;
            while ((bitCount > 0) && (length > 0)) {
                destination[offset++] = (byte)bitBuffer;
                bitBuffer >>= 8;
                bitCount -= 8;
                length--;
                copied++;
            }

            if (length == 0) {
                return copied;
            }

            int left = inputEnd - inputPos;
            if (length > left) {
                length = left;
            }

            ArrayUtil.Copy(input, inputPos, destination, offset, length);
            inputPos += length;

            // If the copy left an odd number of unread bytes, one is moved into bitBuffer to
            // restore the even count that PeekBits reads in pairs.
            if ((inputPos - inputEnd & 1) != 0) {
                bitBuffer = input[inputPos++] & 255;
                bitCount = 8;
            }
            return copied + length;
        }

        public BitReader() {
        }

        public void Reset() {
            inputPos = 0;
            inputEnd = 0;
            bitCount = 0;
            bitBuffer = 0;
        }

        /// <summary>
        /// Appends new data after any unread input. When bytes are left over, a merged array is
        /// built with the old tail first, and the range check then applies to that merged array.
        /// </summary>
        public void SetInput(byte[] data, int offset, int length) {
            if (inputPos < inputEnd) { // Unread input left: prepend it to the new data
                byte[] merged = new byte[length + inputEnd - inputPos];
                ArrayUtil.Copy(input, inputPos, merged, 0, inputEnd - inputPos);
                ArrayUtil.Copy(data, offset, merged, inputEnd - inputPos, length);

                offset = 0;
                length = merged.Length;
                data = merged;
            }

            int end = offset + length;
            if ((offset < 0) || (end > data.Length) || (offset > end)) {
                throw new CodedException(199, "Argument out of range");
            }

            if ((length & 1) != 0) { // Odd length: move one byte into the bit buffer
                this.bitBuffer |= (data[offset++] & 255) << bitCount;
                bitCount += 8;
            }

            // Without a merge the reader keeps the caller's array itself, so that array must not
            // change before it has been read.
            input = data;
            inputPos = offset;
            inputEnd = end;
        }
    }

    /// <summary>
    /// Pull stream over an Inflater. Read asks the decoder for output and, when the decoder wants
    /// input, refills buffer from baseStream and passes it on through AppendInput. It can keep a
    /// CRC-32 of the decoded bytes and compare it on Dispose, and it offers helpers that read
    /// header, CRC and footer bytes from baseStream while counting them in totalRead.
    /// </summary>
    internal class DecoderStream : ByteStream, IDecoderStream {
        protected internal bool closed;
        protected internal Inflater decoder;
        protected internal byte[] buffer;
        protected internal int bufferLength;
        protected internal long totalRead;
        protected internal IChecksum checksum;
        /// <summary>
        /// A value of 0 turns off the Dispose comparison, even while a checksum is being computed.
        /// </summary>
        internal int expectedCrc;
        /// <summary>
        /// When true, Dispose also disposes baseStream.
        /// </summary>
        protected internal bool verifyChecksum;
        protected internal ByteStream baseStream;

        /// <summary>
        /// Lets Read return 0 when FillBuffer returns 0, instead of calling Inflate again.
        /// </summary>
        private bool allowEmpty;
        /// <summary>
        /// Makes FillBuffer return 0 on a read of zero or less, instead of reporting an unexpected
        /// end to the decoder.
        /// </summary>
        private bool endOfStream;

        public void SetVerify(bool value) {
            verifyChecksum = value;
        }

        /// <summary>
        /// Uses a default Inflater, a 4096-byte buffer and no checksum.
        /// </summary>
        public DecoderStream(ByteStream source) {
            baseStream = source;
            decoder = new Inflater();
            bufferLength = 0;
            buffer = new byte[4096];
            this.closed = false;
        }

        public DecoderStream(ByteStream source, Inflater inflater, int bufferSize) {
            baseStream = source;
            decoder = inflater;
            bufferLength = 0;
            buffer = new byte[bufferSize];
            expectedCrc = 0;
            this.closed = false;
        }

        public DecoderStream(ByteStream source, Inflater inflater, int bufferSize, int crc, bool useChecksum) {
            baseStream = source;
            decoder = inflater;
            bufferLength = 0;
            buffer = new byte[bufferSize];
            // The Crc32 is created only when useChecksum is true. Otherwise checksum stays null
            // and expectedCrc 0, so Read and Dispose skip all CRC work.
            if (useChecksum) {
                this.checksum = new Crc32();
                expectedCrc = crc;
            }
            this.closed = false;
        }

        /// <summary>
        /// Reports 1 until the decoder has finished, without knowing how many bytes are ready.
        /// </summary>
        public override int Available() {
            if (closed) {
                throw new System.IO.IOException("Input stream was already closed.");
            }
            if (decoder.IsFinished()) {
                return 0; // No bytes available for reading
            }
            return 1; // If not finished, data might arrive
        }

        public override void Dispose() {
            if (closed) {
                return;
            } // Dispose() must be re-entrant
            // The CRC is checked first, so a mismatch throws before OnDispose, before the base
            // stream is disposed and before closed is set.
            if ((expectedCrc != 0) && (checksum != null) && ((uint)expectedCrc != checksum.GetValue())) {
                throw new CodedException(127, "The CRC checksum is incorrect.");
            }
            // OnDispose runs only when decoding has finished.
            if (decoder.IsFinished()) {
                this.OnDispose();
            }

            if (verifyChecksum) {
                baseStream.Dispose();
            }
            closed = true;
        }

        /// <summary>
        /// Sets endOfStream, after which FillBuffer treats an empty or negative read as a normal
        /// end and returns 0.
        /// </summary>
        public void MarkEndOfStream(bool value) {
            endOfStream = true;
        }

        /// <summary>
        /// Reads one chunk from baseStream into buffer and passes it to the decoder. The count
        /// returned by the read is added to totalRead.
        /// </summary>
        protected internal int FillBuffer() {
            bufferLength = baseStream.Read(buffer, 0, buffer.Length);
            totalRead += bufferLength;
            if (endOfStream && bufferLength <= 0) {
                return 0;
            } else if (bufferLength < 0) {
                decoder.OnUnexpectedEnd();
            } else if (bufferLength > -1) {
                decoder.AppendInput(buffer, 0, bufferLength);
            }

            return bufferLength;
        }

        private byte[] singleByte = new byte[1];

        /// <summary>
        /// Reuses a single one-byte array. The byte is masked to 0..255, so only end of stream
        /// gives -1.
        /// </summary>
        public override int ReadByte() {
            if (this.Read(singleByte, 0, 1) > 0) {
                return (singleByte[0] & 255);
            }
            return -1;
        }

        /// <summary>
        /// Loops until Inflate yields bytes, the decoder finishes (-1), or an empty fill is allowed
        /// to return 0. If the decoder has no output but asks for no input, code 199 is thrown.
        /// </summary>
        public override int Read(byte[] destination, int offset, int count) {
            if (closed) {
                throw new System.IO.IOException("Input stream was already closed.");
            }
            if (offset < 0 || (offset + count) > destination.Length) {
                throw new Exception("Array index out of bounds.");
            }
            while (true) {
                int read = decoder.Inflate(destination, offset, count);

                // The checksum covers exactly the bytes handed out and is updated before
                // returning; read may be 0 here.
                if (checksum != null) {
                    checksum.Update(destination, offset, read);
                } // CRC wanted

                if (read > 0) {
                    return read;
                }

                if (decoder.IsFinished()) {
                    return -1; // Stream finished
                }

                // Nothing is available, read new input
                if (!decoder.IsEndOfInput()) {
                    break; // No new input needed
                }

                try {
                    // FillBuffer gives 0 for an empty read, or for a negative one after
                    // MarkEndOfStream. Without allowEmpty the loop runs Inflate again.
                    if (FillBuffer() == 0 && allowEmpty) {
                        return 0;
                    }
                } catch (CodedException ex) {
                    if (read > 0) {
                        return read; // Return what we have
                    }
                    throw ex;
                }
            }
            throw new CodedException(199, "Internal error.");
        }

        /// <summary>
        /// Reads and discards through Read in chunks of at most 1000 bytes. It returns the number
        /// actually skipped, e.g. 2500 requested on a stream that ends after 1800 returns 1800.
        /// </summary>
        public override long Skip(long count) {
            byte[] scratch = new byte[1000];
            int read = 0;
            long requested = count;

            while ((read = this.Read(scratch, 0, count > 1000 ? 1000 : (int)count)) > 0) {
                count -= read;
                if (count == 0) {
                    return requested;
                }
            }
            return requested - count;
        }

        /// <summary>
        /// Counts the bytes taken from baseStream so far, including header, CRC and footer bytes
        /// read directly.
        /// </summary>
        public long Position() {
            return totalRead;
        }

        public void SetAllowEmpty(bool value) {
            allowEmpty = value;
        }

        // Little-endian int from the underlying stream
        protected internal int ReadCrc() {
            // Reads four bytes straight from baseStream, past the decoder, and throws IOException
            // if one is missing.
            byte[] bytes = new byte[4];
            for (int g = 0; g < 4; g++) {
                int value = baseStream.ReadByte();
                totalRead++;
                if (value == -1) {
                    throw new System.IO.IOException("Could not read from underlying input stream.");
                }
                bytes[g] = (byte)value;
            }
            return ReadLittleEndian(bytes, 0, 4);
        }

        // Little-endian order
        protected internal int ReadLittleEndian(byte[] bytes, int offset, int count) {
            // Folds the bytes from the last down to the first, so bytes 01 02 03 04 give
            // 0x04030201.
            int result = 0;
            for (int index = count - 1; index >= 0; index--) {
                result = (result << 8) + (bytes[offset + index] & 255);
            }
            return result;
        }

        protected internal virtual void OnDispose() {
            // Processing stream footer; not required to be overridden
        }

        protected internal void ReadHeaderByte() {
            // Consumes and discards one header byte, throwing code 102 at end of stream.
            if (baseStream.ReadByte() == -1) {
                throw new CodedException(102, "The header is invalid.");
            }
            totalRead++;
        }

        protected internal byte[] ReadFooter(int count) {
            // Starts with the bytes that decoder.ReadAvailable(count) returns and reads the rest
            // from baseStream one by one. A missing byte or an IOException becomes code 127.
            byte[] footer = new byte[count];
            byte[] available = decoder.ReadAvailable(count);

            ArrayUtil.Copy(available, 0, footer, 0, available.Length);

            if (available.Length < count) { // Footer crosses the buffer end; read the rest byte by byte
                try {
                    for (int l = available.Length; l < count; l++) {
                        int value = baseStream.ReadByte();
                        totalRead++;
                        if (value == -1) {
                            throw new CodedException(127, "The footer is truncated or absent.");
                        }
                        footer[l] = (byte)value;
                    }
                } catch (System.IO.IOException) {
                    throw new CodedException(127, "The footer is truncated or absent.");
                }
            }

            return footer;
        }
    }

    /// <summary>
    /// DecoderStream over a DeflateDecoder that registers itself as the decoder's output while
    /// being constructed, ahead of the DecodeStep that builds the BlockDecoder using it.
    /// </summary>
    internal sealed class BlockInflaterStream : DecoderStream {
        public BlockInflaterStream(ByteStream source, DeflateDecoder inflater, int bufferSize, int crc, bool useChecksum) : base(source, inflater, bufferSize, crc, useChecksum) {
            inflater.SetOutput(this);
        }

        /// <summary>
        /// Performs one FillBuffer and ignores an IOException from it; CodedExceptions still
        /// propagate.
        /// </summary>
        public void FinishQuietly() {
            try {
                FillBuffer();
            } catch (System.IO.IOException) {
            }
        }
    }

    /// <summary>
    /// Circular byte buffer whose capacity must be a power of two, because positions wrap with
    /// capacity - 1 as a mask. writePos is the next slot to write, and filled counts bytes written
    /// but not yet taken by CopyOut. Writers check Available first, as DecodeStep does, because
    /// PutByte and CopyMatch do not limit filled.
    /// </summary>
    internal sealed class SlidingWindow {
        private int size;
        private int mask;
        private byte[] data;
        private int filled;
        private int writePos;

        public SlidingWindow(int capacity) {
            size = capacity;
            mask = capacity - 1;
            data = new byte[capacity];
        }

        public void PutByte(int value) {
            filled++;
            data[writePos++] = (byte)value;
            writePos &= mask;
        }

        /// <summary>
        /// Byte-by-byte copy that masks both positions at every step. It is used when the source or
        /// destination run would pass the array end.
        /// </summary>
        private void CopyWrapped(int source, int length, int distance) {
            for (int l = 0; l < length; l++) {
                data[writePos++] = data[source++];
                writePos &= mask;
                source &= mask;
            }
        }

        /// <summary>
        /// Appends length bytes taken from distance bytes back, e.g. distance 1 and length 4 repeat
        /// the last byte four times.
        /// </summary>
        public void CopyMatch(int length, int distance) {
            filled += length;
            // Masking after the subtraction wraps a start that would fall before index 0.
            int source = writePos - distance & mask;
            int limit = size - length;
            // The fast paths need both runs to end before the array end, or the wrapping copy is
            // used. Past this test writePos < size - length, so writePos + length stays below size
            // and needs no mask.
            if (source > limit || writePos >= limit) {
                CopyWrapped(source, length, distance);
                return;
            }
            // With length <= distance the source and destination runs do not overlap, so one block
            // copy is correct.
            if (length <= distance) {
                ArrayUtil.Copy(data, source, data, writePos, length);
                writePos += length;
                return;
            }
            // The runs overlap, so the copy goes forward a byte at a time and bytes written early
            // in the match are read again later in it.
            for (int n = 0; n < length; n++) {
                data[writePos++] = data[source + n];
            }
        }

        /// <summary>
        /// Copies stored bytes from reader into the window, limited by free space and by
        /// reader.RemainingBytes, and splits the copy at the array end. It returns the number
        /// copied.
        /// </summary>
        public int ReadFrom(BitReader reader, int count) {
            if (size - filled < count) {
                count = size - filled;
            }

            if (reader.RemainingBytes() < count) {
                count = reader.RemainingBytes();
            }
            int copied;
            int tail = size - writePos;

            if (count > tail) {
                copied = reader.CopyStoredBytes(data, writePos, tail);
                // The wrapped part is copied only if the first part was copied in full, so a short
                // first copy leaves no gap.
                if (copied == tail) {
                    copied += reader.CopyStoredBytes(data, 0, count - tail);
                }
            } else {
                copied = reader.CopyStoredBytes(data, writePos, count);
            }

            writePos = writePos + copied & mask;
            filled += copied;

            return copied;
        }

        public int Available() {
            return size - filled;
        }

        public int FilledCount() {
            return filled;
        }

        /// <summary>
        /// Copies out the oldest min(length, filled) bytes in order and removes them from filled;
        /// end is just past the last byte taken. For size 16, writePos 2, filled 5 and length 5:
        /// end = 2 and wrapped = 3, so data[13..15] and then data[0..1] are copied.
        /// </summary>
        public int CopyOut(byte[] destination, int offset, int length) {
            int end = writePos;
            if (length > filled) {
                length = filled;
            } else {
                end = writePos - filled + length & mask;
            }

            int total = length;
            int wrapped = length - end;
            if (wrapped > 0) {
                ArrayUtil.Copy(data, size - wrapped, destination, offset, wrapped);
                offset += wrapped;
                length = end;
            }

            ArrayUtil.Copy(data, end - length, destination, offset, length);
            filled -= total;

            if (filled < 0) {
                throw new CodedException(199, "window not filled");
            }

            return total;
        }
    }


    /// <summary>
    /// Holds one int. The string constructor uses int.Parse, so a null, non-numeric or out-of-range
    /// string throws.
    /// </summary>
    internal sealed class IntValue {
        internal int value;

        public IntValue(int e) {
            value = e;
        }

        public IntValue(string e) {
            value = ParseInt(e);
        }

        public int GetValue() {
            return value;
        }

        public static int ParseInt(string e) {
            return int.Parse(e);
        }
    }

    /// <summary>
    /// Compressing transform. It copies input into outputBuffer, finds repeats through 3-byte hash
    /// chains over positions in that buffer, and feeds literals and matches to a
    /// DeflateBlockWriter. Transform writes the writer's blocks into bits, and CopyOutput drains
    /// them. phase is the next position to encode and blockIndex is the end of the buffered data.
    /// </summary>
    internal sealed class LzMatchFinder : TransformBase {
        internal DeflateBlockWriter encoderState;
        /// <summary>
        /// The longest match FindLongestMatch may report. It is 258 in CompressBlock and the number
        /// of bytes left near the end in CompressRemaining.
        /// </summary>
        internal int matchLimit;

        /// <summary>
        /// Holds, for each 14-bit hash, the most recent position with that hash. hashChain links
        /// each position to the previous one with the same hash, and stored shorts are read back
        /// through &amp; MaxStoredBlock.
        /// </summary>
        internal short[] hashHead;
        internal short[] hashChain;
        /// <summary>
        /// The length FindLongestMatch must beat. Callers reset it to 0 before a fresh search.
        /// </summary>
        internal int bestLength;
        internal int bestMatchPos;

        /// <summary>
        /// Clamps level to 1..6 and picks the chain budget, e.g. level 0 acts as 1 (6 candidates)
        /// and level 9 as 6 (1000 candidates).
        /// </summary>
        public void SetLevel(int level) {
            if (level < 1) {
                level = 1;
            }
            if (level > 6) {
                level = 6;
            }
            maxChainLength = chainLengths[level - 1];
        }

        /// <summary>
        /// Mixes three bytes into 14 bits, e.g. 1, 2, 3 give (64 ^ 16 ^ 3) &amp; 0x3fff = 83.
        /// </summary>
        private int Hash(int first, int second, int third) {
            return ((first << 6) ^ (second << 3) ^ third) & 0x3fff;
        }

        /// <summary>
        /// Pushes position onto the front of its hash chain, and the old head becomes its link.
        /// </summary>
        private void InsertHash(int first, int second, int third, int position) {
            int hash = ((first << 6) ^ (second << 3) ^ third) & 0x3fff;
            short previous = hashHead[hash];
            hashHead[hash] = (short)position;
            hashChain[position] = previous;
        }

        /// <summary>
        /// Shifts stored positions down by shift after the buffer slid left. Heads below shift
        /// become empty, and chain links for positions shift up to phase move to index - shift. It
        /// runs before FillWindow lowers phase, so phase still bounds the old positions.
        /// </summary>
        private void Rebase(int shift) {
            for (int u = 0; u < windowSize; u++) {
                int head = hashHead[u] & MaxStoredBlock;

                if (head != MaxStoredBlock) {
                    if (head < shift) {
                        hashHead[u] = EmptyMarker;
                    } else {
                        hashHead[u] -= (short)shift;
                    }
                }
            }
            for (int ae = shift; ae < phase; ae++) {
                int next = hashChain[ae] & MaxStoredBlock;
                if (next == MaxStoredBlock || next < shift) {
                    hashChain[ae - shift] = EmptyMarker;
                } else {
                    hashChain[ae - shift] = (short)(next - shift);
                }
            }
        }

        private int[] chainLengths = new int[6];
        internal int maxChainLength = 80;

        /// <summary>
        /// Fills the level table, allocates the buffers and marks each hash slot empty. Reset then
        /// clears them again along with the base state.
        /// </summary>
        public LzMatchFinder() {
            chainLengths[0] = 6;
            chainLengths[1] = 20;
            chainLengths[2] = 45;
            chainLengths[3] = 80;
            chainLengths[4] = 200;
            chainLengths[5] = 1000;
            encoderState = new DeflateBlockWriter();
            bits = new BitBuffer();
            state = 0;
            totalBytes = 0;

            outputBuffer = new byte[MaxStoredBlock];
            phase = 0;
            blockIndex = 0;

            hashHead = new short[windowSize];
            for (int l = 0; l < windowSize; l++) {
                hashHead[l] = EmptyMarker;
            }
            hashChain = new short[MaxStoredBlock];
            for (int u = 0; u < MaxStoredBlock; u++) {
                hashChain[u] = EmptyMarker;
            }
            Reset();
        }

        /// <summary>
        /// Marks every head and link empty after resetting the base and the writer, so no match can
        /// reach data from before the reset.
        /// </summary>
        public override void Reset() {
            base.Reset();
            encoderState.Reset();

            // Only need to clear the hash here
            for (int l = 0; l < windowSize; l++) {
                hashHead[l] = EmptyMarker;
            }
            for (int u = 0; u < MaxStoredBlock; u++) {
                hashChain[u] = EmptyMarker;
            }
        }

        /// <summary>
        /// Walks the chain from hashHead[hash] for position phase + lookahead, using the chain
        /// budget and stopping at candidates more than 32768 bytes back. Only a match longer than
        /// the incoming bestLength is recorded in bestLength and bestMatchPos.
        /// </summary>
        private void FindLongestMatch(int hash, int lookahead) {
            int chain = maxChainLength;
            int candidate = hashHead[hash] & MaxStoredBlock;
            int current = phase + lookahead;
            while (candidate != MaxStoredBlock && candidate >= current - 32768 && chain-- > 0) {
                // Comparing the byte at bestLength first rejects a candidate that cannot beat the
                // current best before the full comparison.
                if (outputBuffer[candidate + this.bestLength] == outputBuffer[current + this.bestLength]) {
                    int length = 0;
                    for (; length < matchLimit && outputBuffer[candidate + length] == outputBuffer[current + length];) {
                        length++;
                    }
                    if (length > this.bestLength) {
                        this.bestLength = length;
                        bestMatchPos = candidate;
                        if (length == matchLimit) {
                            return;
                        }
                    }
                }
                // The budget is decremented here as well. When it reaches zero, this candidate's
                // link is cleared and the search stops.
                if ((chain = chain - 1) == 0) {
                    hashChain[candidate] = EmptyMarker;
                    return;
                }
                candidate = hashChain[candidate] & MaxStoredBlock;
            }
        }

        /// <summary>
        /// Encodes from phase while more than 259 bytes lie ahead, so a 258-byte match and the hash
        /// at phase + 1 stay inside the data. It returns true when the block writer reports full;
        /// with partial false it then encodes the rest through CompressRemaining and returns true.
        /// </summary>
        private bool CompressBlock(bool partial) {
            int u;
            int z;

            bool full = false;
            int hash;
            int limit = blockIndex - 257 - 2;
            matchLimit = 258;
            while (phase < limit) {
                hash = Hash(outputBuffer[phase], outputBuffer[phase + 1], outputBuffer[phase + 2]);
                this.bestLength = 0;

                if (hashHead[hash] != EmptyMarker) {
                    this.FindLongestMatch(hash, 0);
                }
                // Lazy matching: a match found here is held while the search runs again one byte
                // later. That search starts from the current bestLength, so only a longer match
                // counts.
                if (this.bestLength > 2) {
                    int previousLength = this.bestLength;
                    hash = Hash(outputBuffer[phase + 1], outputBuffer[phase + 2], outputBuffer[phase + 3]);
                    if (hashHead[hash] != EmptyMarker) {
                        this.FindLongestMatch(hash, 1);
                        // The next position gives a longer match, so the current byte goes out as
                        // a literal and the longer match, now starting at phase, is emitted below.
                        if (previousLength < this.bestLength) {
                            InsertHash(outputBuffer[phase], outputBuffer[phase + 1], outputBuffer[phase + 2], phase);
                            full = encoderState.AddLiteral(outputBuffer[phase++] & 255);
                            if (full) {
                                return true;
                            }
                        }
                    }
                    InsertHash(outputBuffer[phase], outputBuffer[phase + 1], outputBuffer[phase + 2], phase);
                    // The distance is measured from the match's own start, whose hash is inserted
                    // before phase moves on.
                    full = encoderState.AddMatch(this.bestLength, phase - bestMatchPos);
                    int matchEnd = phase + this.bestLength;
                    phase++;
                    // Even on a full block, phase moves to the match end, because the match is
                    // already recorded.
                    if (full) {
                        phase = matchEnd;
                        return true;
                    }
                    // Each position inside the match is added to the hash chains so later data can
                    // match it; this is InsertHash written inline.
                    while (phase < matchEnd) {
                        u = (outputBuffer[phase] << 6 ^ outputBuffer[phase + 1] << 3 ^ outputBuffer[phase + 2]) & 16383;
                        z = hashHead[u];
                        hashHead[u] = (short)phase;
                        hashChain[phase] = (short)z;
                        phase++;
                    }
                } else {
                    u = (outputBuffer[phase] << 6 ^ outputBuffer[phase + 1] << 3 ^ outputBuffer[phase + 2]) & 16383;
                    z = hashHead[u];
                    hashHead[u] = (short)phase;
                    hashChain[phase] = (short)z;
                    full = encoderState.AddLiteral(outputBuffer[phase++] & 255);
                }
                if (full) {
                    return true;
                }
            }
            // With partial true, the last bytes are held back until more input arrives.
            if (partial) {
                return false;
            }
            CompressRemaining();
            return true;
        }

        /// <summary>
        /// Encodes the rest of the buffer, stopping early only when the writer is full. Matches are
        /// capped at the bytes left, hashing stops 2 bytes before the end because a hash needs 3
        /// bytes, and the final bytes go out as literals.
        /// </summary>
        private void CompressRemaining() {
            bool full = true;
            while (phase < blockIndex - 2) {
                int hash = Hash(outputBuffer[phase], outputBuffer[phase + 1], outputBuffer[phase + 2]);
                this.bestLength = 0;
                if (hashHead[hash] != EmptyMarker) {
                    // For example, 100 bytes left cap matchLimit at 100.
                    matchLimit = blockIndex - phase < 258 ? blockIndex - phase : 258;
                    this.FindLongestMatch(hash, 0);
                }
                InsertHash(outputBuffer[phase], outputBuffer[phase + 1], outputBuffer[phase + 2], phase);
                if (this.bestLength >= 3) {
                    full = encoderState.AddMatch(this.bestLength, phase - bestMatchPos);
                    int matchEnd = phase + this.bestLength;
                    phase++;
                    while (phase < matchEnd) {
                        // Positions within 2 bytes of the end are not hashed, because their third
                        // byte would lie at or past blockIndex.
                        if (phase < blockIndex - 2) {
                            InsertHash(outputBuffer[phase], outputBuffer[phase + 1], outputBuffer[phase + 2], phase);
                        }
                        phase++;
                    }
                } else {
                    full = encoderState.AddLiteral(outputBuffer[phase++] & 255);
                }
                if (full) {
                    return;
                }
            }
            while (phase < blockIndex) {
                full = encoderState.AddLiteral(outputBuffer[phase++] & 255);
                if (full) {
                    return;
                }
            }
        }

        /// <summary>
        /// When the new input would not fit and more than 32768 bytes lie behind phase, the buffer
        /// slides so that phase becomes 32768, keeping the history FindLongestMatch can reach, and
        /// the hash positions are rebased. Then as much input as fits is copied in; e.g. phase
        /// 40000 gives shift 7232.
        /// </summary>
        private void FillWindow() {
            if (blockIndex + inputEnd - inputPos >= MaxStoredBlock && phase > 32768) {
                // Slide the window
                int shift = phase - 32768;
                ArrayUtil.Copy(outputBuffer, shift, outputBuffer, 0, blockIndex - shift);
                this.Rebase(shift);
                phase -= shift;
                blockIndex -= shift;
            }
            int count;
            count = System.Math.Min(MaxStoredBlock - blockIndex, inputEnd - inputPos);
            ArrayUtil.Copy(inputArray, inputPos, outputBuffer, blockIndex, count);
            blockIndex += count;
            inputPos += count;
        }

        /// <summary>
        /// Pending encoded bits are always drained before any new input is compressed. A value of 1
        /// in state writes a final block and pads to a byte, then moves to 2. A value of 3 writes a
        /// non-final block and moves back to 0.
        /// </summary>
        public override int Transform(byte[] output, int offset, int length) {
            if (!bits.IsEmpty()) {
                return CopyOutput(output, offset, length);
            }
            if (inputPos < inputEnd) {
                FillWindow();
            }
            // The normal path needs 257 bytes of lookahead, and it writes a non-final block only
            // once the block writer is full.
            if (phase + 257 <= blockIndex && CompressBlock(true)) {
                encoderState.WriteBlock(bits, false);
                encoderState.Reset();
                return CopyOutput(output, offset, length);
            }
            if (state == 1 || state == 3) {
                CompressBlock(false);
                // The writer filled before all buffered bytes were encoded, so a non-final block
                // is written and the state stays put for the next call to continue.
                if (phase != blockIndex) {
                    encoderState.WriteBlock(bits, false);
                    encoderState.Reset();
                    return CopyOutput(output, offset, length);
                }
                encoderState.WriteBlock(bits, state == 1);
                encoderState.Reset();
                if (state == 1) {
                    bits.FlushBits();
                }
                state = state == 1 ? 2 : 0;
                return CopyOutput(output, offset, length);
            }
            // In state 2 only pending output is drained; no more input is compressed.
            if (state == 2) {
                return CopyOutput(output, offset, length);
            }
            // 0 means nothing was produced, and more input or a flush request is needed.
            return 0;
        }

        /// <summary>
        /// Sets the size of hashHead, which must cover every 14-bit hash value from 0 to 16383.
        /// </summary>
        public static int windowSize = 1 << 14;
    }

    /// <summary>
    /// Node of a Huffman tree. A leaf has no children and holds a symbol; an inner node carries the
    /// sum of its children's weights and symbol -1.
    /// </summary>
    internal sealed class HuffmanTreeNode {
        public int weight;
        public int symbol;
        public HuffmanTreeNode leftChild;
        public HuffmanTreeNode rightChild;

        public HuffmanTreeNode(int nodeWeight, int nodeSymbol) { // Leaf
            this.weight = nodeWeight;
            this.symbol = nodeSymbol;
            this.leftChild = null;
            this.rightChild = null;
        }

        public HuffmanTreeNode(HuffmanTreeNode left, HuffmanTreeNode right) { // Node
            this.leftChild = left;
            this.rightChild = right;
            this.weight = left.weight + right.weight;
            this.symbol = -1;
        }

        /// <summary>
        /// Stores each leaf's depth as its code length, e.g. a root with two leaves, called with
        /// depth 0, gives both leaves length 1. Only leftChild is tested, so an inner node must
        /// have both children.
        /// </summary>
        public void WriteCodeLengths(byte[] lengths, int depth) {
            if (this.leftChild == null) {
                lengths[this.symbol] = (byte)depth;
            } else {
                this.leftChild.WriteCodeLengths(lengths, depth + 1);
                this.rightChild.WriteCodeLengths(lengths, depth + 1);
            }
        }
    }
}
