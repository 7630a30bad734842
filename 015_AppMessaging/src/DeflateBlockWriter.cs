/*
 * Builds DEFLATE blocks with dynamic Huffman codes, and separately decrypts a password-protected
 * byte stream. DeflateBlockWriter buffers literals and length/distance matches while counting
 * symbol frequencies in two TreeEncoder tables. WriteBlock then builds length-limited canonical
 * codes for each table, run-length tokenizes their code lengths, codes those tokens with a third
 * HuffmanTable, and writes the header, the tables and the symbols to a BitBuffer. HuffmanHeap is
 * the weight-ordered min-heap that both tree building and length redistribution draw from.
 * EncryptedInputStream parses a key header in its constructor, derives keys from the password by
 * hashing, and serves decrypted bytes one source chunk at a time.
 */
namespace App.Messaging {

/// <summary>
/// Array-backed binary min-heap ordered by node weight: the children of slot i sit at 2i+1 and
/// 2i+2, and slot 0 holds the lightest node.
/// </summary>
internal sealed class HuffmanHeap {
    internal HuffmanTreeNode[] Nodes;
    public int Count;
    private void SiftDown(int index) {
        // A missing child is given SentinelWeight so it never wins the comparison; this assumes
        // every real weight stays below that value.
        int leftWeight = 2 * index + 1 < this.Count ? Nodes[2 * index + 1].weight : SentinelWeight;
        int rightWeight = 2 * index + 2 < this.Count ? Nodes[2 * index + 2].weight : SentinelWeight;
        int smallest = index;

        if (leftWeight < Nodes[index].weight) {
        smallest = 2 * index + 1;
        }
        // Comparing against the current smallest rather than against index picks the lighter child
        // when both children are lighter than the parent.
        if (rightWeight < Nodes[smallest].weight) {
        smallest = 2 * index + 2;
        }
        if (smallest != index) {
        HuffmanTreeNode swap = Nodes[index];

        Nodes[index] = Nodes[smallest];
        Nodes[smallest] = swap;
        this.SiftDown(smallest);
        }
    }

    public HuffmanHeap(short[] frequencies, int capacity) {
        Nodes = new HuffmanTreeNode[capacity];
        this.Count = 0;
        // Only symbols with a nonzero frequency become leaves, so Count may be far below capacity.
        for (int symbol = 0; symbol < frequencies.Length; symbol++) {
        if (frequencies[symbol] != 0) {
            Nodes[this.Count++] = new HuffmanTreeNode((int) frequencies[symbol], symbol);
        }
        }
        // Fewer than two leaves cannot form a tree. Code 132 is the signal that
        // HuffmanTable.BuildCodes catches to fall back to a single one-bit code.
        if (this.Count < 2) {
        throw new CodedException(132, "Trivial heap exception.");
        }
        // This is a bottom-up heapify: sifting down from the last parent back to the root orders
        // the whole array.
        for (int index = this.Count / 2 - 1; index >= 0; index--) {
        this.SiftDown(index);
        }
    }

    public HuffmanTreeNode ExtractMin() {
        if (this.Count < 1) {
        throw new CodedException(199, "extract attempted of empty heap");
        }
        HuffmanTreeNode min = Nodes[0];

        // The last node moves into the root and is sifted down; the old last slot still holds a
        // reference, but it lies beyond Count.
        Nodes[0] = Nodes[this.Count - 1];
        this.Count--;
        this.SiftDown(0);
        return min;
    }

    public void Insert(HuffmanTreeNode node) {
        if (this.Count == Nodes.Length) {
        throw new CodedException(199, "heap too large");
        }
        this.Count++;
        int index = this.Count - 1;

        // This sift-up works without swaps: heavier parents are shifted down into the hole until
        // the new node's slot is found, and parents of equal weight stay above it.
        for (; index > 0 && Nodes[(index - 1) / 2].weight > node.weight; index = (index - 1) / 2) {
        Nodes[index] = Nodes[(index - 1) / 2];
        }
        Nodes[index] = node;
    }

    public static int SentinelWeight = 50000000;
}

/// <summary>
/// Holds the Huffman code for one alphabet. The caller fills Frequencies, BuildCodes turns them
/// into CodeLengths and bit-reversed Codes, and WriteSymbol emits a symbol to the buffer given to
/// SetOutput.
/// </summary>
internal class HuffmanTable {
    /// <summary>
    /// These extra counter slots above MaxBits let raw tree depths up to MaxBits + 99 be tallied.
    /// </summary>
    private const int OverflowLength = 100;
    public short[] Frequencies;
    public short[] Codes;
    public byte[] CodeLengths;
    private BitBuffer output;
    private static byte[] reversedNibbles;

    /// <summary>
    /// Entries 0 to 3 are set directly, and each later group of four adds 2, 1 or 3 to them modulo
    /// 16. So entry 1 is 8 and entry 5 is 8 + 2 = 10.
    /// </summary>
    static HuffmanTable() {
    reversedNibbles = new byte[16];
    reversedNibbles[0] = 0;
    reversedNibbles[1] = 8;
    reversedNibbles[2] = 4;
    reversedNibbles[3] = 12;
    for (int index = 0; index < 4; index++) {
        reversedNibbles[4 + index] = (byte) (reversedNibbles[index] + 2 & 15);
        reversedNibbles[8 + index] = (byte) (reversedNibbles[index] + 1 & 15);
        reversedNibbles[12 + index] = (byte) (reversedNibbles[index] + 3 & 15);
    }
    }

    /// <summary>
    /// Expects a value from 0 to 65535. Each of its four nibbles is looked up in the table and
    /// placed in the mirrored nibble position.
    /// </summary>
    public static short ReverseBits(int code) {
    return (short) (reversedNibbles[code & 15] << 12 | reversedNibbles[code >> 4 & 15] << 8 | reversedNibbles[code >> 8 & 15] << 4 | reversedNibbles[code >> 12] & 15);
    }
    public byte MaxBits = 15;

    public HuffmanTable(int size, int maxBits) {
    MaxBits = (byte)maxBits;
    this.Frequencies = new short[size];
    Codes = new short[size];
    CodeLengths = new byte[size];
    for (int index = 0; index < size; index++) {
        this.Frequencies[index] = 0;
        Codes[index] = 0;
        CodeLengths[index] = 0;
    }
    }

    /// <summary>
    /// The order of steps matters: tree depths go into CodeLengths, are clamped to MaxBits, and
    /// only then become codes. When fewer than two symbols occur, the heap throws code 132 and the
    /// single-code fallback runs instead; any other CodedException propagates.
    /// </summary>
    public void BuildCodes() {
    try {
        BuildTree(this.Frequencies).WriteCodeLengths(CodeLengths, 0);
        short[] lengthCounts = LimitLengths(CodeLengths);

        AssignCodes(CodeLengths, lengthCounts);
    } catch (CodedException ex) {
        if (ex.GetCode() == 132) {
        AssignSingleCode();
        } else {
        throw ex;
        }
    }
    }

    public void SetOutput(BitBuffer output) {
    this.output = output;
    }

    public void WriteSymbol(int symbol) {
    output.WriteBits(Codes[symbol], CodeLengths[symbol]);
    }

    /// <summary>
    /// Returns one past the last symbol with a nonzero length, and never less than 1; this is the
    /// entry count the block header carries.
    /// </summary>
    public int LastUsedIndex() {
    int index = CodeLengths.Length - 1;

    for (; CodeLengths[index] == 0 && index > 0; index--) {
        }
    return index + 1;
    }

    /// <summary>
    /// Repeatedly merges the two lightest nodes until one root remains; the heap's throw for fewer
    /// than two leaves passes out to BuildCodes.
    /// </summary>
    private HuffmanTreeNode BuildTree(short[] frequencies) {
    HuffmanHeap heap = new HuffmanHeap(frequencies, frequencies.Length);

    while (heap.Count > 1) {
        HuffmanTreeNode first = heap.ExtractMin();
        HuffmanTreeNode second = heap.ExtractMin();

        heap.Insert(new HuffmanTreeNode(first, second));
    }
    return heap.ExtractMin();
    }

    /// <summary>
    /// After clamping, this walks down from MaxBits - 1 to a nonempty length and moves one code
    /// there one length longer. It keeps pushing codes longer, subtracting 1 &lt;&lt; (MaxBits -
    /// bits) each time, until the overflow is used up. Lengths are then handed out again from
    /// longest to shortest, in rising frequency order, so the rarest symbols get the longest codes.
    /// </summary>
    private void RedistributeLengths(byte[] lengths, short[] lengthCounts, int overflow) {
    int bits = MaxBits;

    while (true) {
        if (lengthCounts[bits = bits - 1] != 0) {
        do {
            lengthCounts[bits]--;
            lengthCounts[bits + 1]++;
            overflow -= 1 << MaxBits - bits;
            bits++;
        } while (overflow > 0 && bits < MaxBits);
        if (overflow <= 0) {
            break;
        }
        }
    }
    if (overflow < 0) {
        // A negative overflow moves overflow / 2 codes from length MaxBits to MaxBits - 1.
        lengthCounts[(int) MaxBits] += (short) (overflow / 2);
        lengthCounts[MaxBits - 1] -= (short) (overflow / 2);
    }
    try {
        // A fresh heap over the same frequencies yields symbols lightest first. A trivial heap is
        // not expected here, so code 132 is turned into a hard error.
        HuffmanHeap heap = new HuffmanHeap(this.Frequencies, this.Frequencies.Length);

        for (int length = MaxBits; length >= 1; length--) {
        for (int count = 0; count < lengthCounts[length]; count++) {
            lengths[heap.ExtractMin().symbol] = (byte) length;
        }
        }
    } catch (CodedException ex) {
        if (ex.GetCode() == 132) {
        throw new CodedException(199, "Unexpected trivial heap.");
        }
        throw ex;
    }
    }

    /// <summary>
    /// Walks the raw lengths from longest down to MaxBits + 1, halving the running carry at each
    /// step (the carry must be even) and adding that depth's count plus the carry. Two symbols at
    /// depth 17 with MaxBits 15 add 2 at depth 17 and a carry of 1 at depth 16, giving 3.
    /// </summary>
    private int CountOverflow(byte[] overflowCounts) {
    int overflow = 0;
    int carry = 0;

    for (int length = MaxBits + OverflowLength - 1; length >= MaxBits + 1; length--) {
        if (carry % 2 != 0) {
        throw new CodedException(199, "Uneven overflow.");
        }
        carry /= 2;
        overflow += overflowCounts[length] + carry;
        carry += overflowCounts[length];
    }
    return overflow;
    }

    /// <summary>
    /// Counts how many symbols use each length. Any length above MaxBits is clamped to MaxBits
    /// while its original depth is tallied; redistribution runs only if something was clamped.
    /// </summary>
    private short[] LimitLengths(byte[] lengths) {
    byte[] overflowCounts = new byte[MaxBits + OverflowLength];

    for (int index = 0; index < MaxBits + OverflowLength; index++) {
        overflowCounts[index] = 0;
    }
    bool overflowed = false;

    short[] lengthCounts = new short[MaxBits + 1];

    for (int length = 0; length <= MaxBits; length++) {
        lengthCounts[length] = 0;
    }
    for (int symbol = 0; symbol < lengths.Length; symbol++) {
        if (lengths[symbol] > MaxBits) {
        overflowCounts[(int) lengths[symbol]]++;
        lengths[symbol] = MaxBits;
        overflowed = true;
        }
        lengthCounts[(int) lengths[symbol]]++;
    }
    if (overflowed) {
        RedistributeLengths(lengths, lengthCounts, this.CountOverflow(overflowCounts));
    }
    return lengthCounts;
    }

    /// <summary>
    /// Assigns canonical codes in a left-aligned 16-bit space, where each length's first code
    /// follows the block of the previous length. A complete code sums to exactly 65536: for lengths
    /// 1, 2, 2 the starts are 0 and 32768, and 32768 + 2 × 16384 = 65536.
    /// </summary>
    private void AssignCodes(byte[] lengths, short[] lengthCounts) {
    int code = 0;

    // Unused symbols must take no code space.
    lengthCounts[0] = 0;
    int[] nextCodes = new int[MaxBits + 1];

    for (int length = 1; length <= MaxBits; length++) {
        nextCodes[length] = code;
        code += lengthCounts[length] << 16 - length;
    }
    if (code != 65536) {
        throw new CodedException(199, "Codes do not add up");
    }
    for (int symbol = 0; symbol < lengths.Length; symbol++) {
        if (lengths[symbol] != 0) {
        // Symbols of equal length get consecutive codes in symbol order. Reversing the 16-bit
        // value moves the code's first bit to bit 0 of Codes.
        Codes[symbol] = ReverseBits(nextCodes[(int) lengths[symbol]]);
        nextCodes[(int) lengths[symbol]] += 1 << 16 - lengths[symbol];
        }
    }
    }

    /// <summary>
    /// The first used symbol, or symbol 0 when none is used, gets length 1, and its code stays 0.
    /// </summary>
    private void AssignSingleCode() {
    int symbol = 0;

    for (; symbol < this.Frequencies.Length && this.Frequencies[symbol] == 0; symbol++) {
        }
    if (symbol != this.Frequencies.Length) {
        CodeLengths[symbol] = 1;
        return;
    }
    CodeLengths[0] = 1;
    }
}

/// <summary>
/// Adds run-length tokenizing of the table's own CodeLengths, which produces the token stream
/// written ahead of a block's symbol data.
/// </summary>
internal sealed class TreeEncoder : HuffmanTable {
    internal byte[] Tokens;
    internal int[] TokenExtra;
    internal int[] TokenExtraBits;
    internal int TokenCount;
    public TreeEncoder(int size, int maxBits) : base(size, maxBits) {
    this.TokenCount = 0;
    }

    /// <summary>
    /// Counts consecutive entries from start that equal value, stopping at maxRun or at the end of
    /// the array.
    /// </summary>
    private int CountRun(int value, int start, int maxRun) {
    int run = 0;
    while (start < CodeLengths.Length && run < maxRun && CodeLengths[start++] == value) {
        run++;
    }
    return run;
    }

    /// <summary>
    /// Tokens 0 to 15 are literal lengths; 16 repeats the previous length 3 to 6 times (2 extra
    /// bits), 17 writes 3 to 10 zeros (3 bits) and 18 writes 11 to 138 zeros (7 bits). TokenCount
    /// is not reset here, so this runs once per table.
    /// </summary>
    public void Tokenize() {
    int index = 0;

    Tokens = new byte[CodeLengths.Length];
    TokenExtra = new int[CodeLengths.Length];
    this.TokenExtraBits = new int[CodeLengths.Length];
    while (index < CodeLengths.Length) {
        if (CodeLengths[index] == 0) {
        // A zero run is capped at 138 entries, the most one token 18 can carry.
        int zeros = 1 + this.CountRun(0, index + 1, 137);
        // Zeros that reach the end are dropped because LastUsedIndex leaves them out of the
        // header. A table with nothing before them still emits one 0 token.
        if (index + zeros == CodeLengths.Length) {
            if (this.TokenCount == 0) {
            Tokens[this.TokenCount++] = 0;
            }
            return;
        }
        if (zeros >= 11) {
            this.TokenExtraBits[this.TokenCount] = 7;
            TokenExtra[this.TokenCount] = zeros - 11;
            Tokens[this.TokenCount++] = 18;
            index += zeros;
        } else if (zeros >= 3) {
            this.TokenExtraBits[this.TokenCount] = 3;
            TokenExtra[this.TokenCount] = zeros - 3;
            Tokens[this.TokenCount++] = 17;
            index += zeros;
        } else {
            Tokens[this.TokenCount++] = 0;
            index++;
        }
        } else {
        // For five 8s, this emits 8 and then 16 with extra value 1, meaning four more copies. With
        // only two or three equal lengths, the next pass simply emits the length again.
        int repeats = 1 + this.CountRun(CodeLengths[index], index + 1, 6);
        Tokens[this.TokenCount++] = CodeLengths[index];
        index++;
        if (repeats >= 4) {
            // The extra value goes into the slot the 16 token is about to take.
            TokenExtra[this.TokenCount] = (byte) (repeats - 4);
            this.TokenExtraBits[this.TokenCount] = 2;
            Tokens[this.TokenCount++] = 16;
            index += repeats - 1;
        }
        }
    }
    }

    /// <summary>
    /// Each token goes through the code-length table, and tokens 16 to 18 are followed by their raw
    /// extra bits.
    /// </summary>
    public void WriteTokens(BitBuffer output, HuffmanTable codeLengthTable) {
    codeLengthTable.SetOutput(output);
    for (int index = 0; index < this.TokenCount; index++) {
        codeLengthTable.WriteSymbol(Tokens[index]);
        if (Tokens[index] > 15) {
        output.WriteBits(TokenExtra[index], this.TokenExtraBits[index]);
        }
    }
    }

    /// <summary>
    /// Must run after Tokenize and before codeLengthTable.BuildCodes, because it supplies that
    /// table's frequencies.
    /// </summary>
    public void CountTokenFrequencies(HuffmanTable codeLengthTable) {
    for (int index = 0; index < this.TokenCount; index++) {
        codeLengthTable.Frequencies[(int) Tokens[index]]++;
    }
    }
}

/// <summary>
/// Collects one block of up to BlockSize entries and writes it as a dynamic-Huffman DEFLATE block.
/// Callers add entries until an add returns true or input ends, call WriteBlock, then call Reset
/// before the next block.
/// </summary>
internal sealed class DeflateBlockWriter {
    public const int BlockSize = 16384;
    internal TreeEncoder LiteralTree;
    internal TreeEncoder DistanceTree;
    internal HuffmanTable CodeLengthTree;
    /// <summary>
    /// Each entry holds the literal byte, or the match length minus 3 when Distances is nonzero.
    /// </summary>
    internal byte[] Literals;
    /// <summary>
    /// Zero marks a literal entry; any other value is the match distance.
    /// </summary>
    internal short[] Distances;
    internal int BufferCount;
    /// <summary>
    /// DEFLATE's fixed order for sending code-length code lengths, which lets rarely used entries
    /// at the end be trimmed.
    /// </summary>
    internal byte[] CodeLengthOrder = new byte[19];
    public DeflateBlockWriter() {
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
    // Code-length codes are limited to 7 bits so that each of their lengths fits a 3-bit header
    // field.
    this.LiteralTree = new TreeEncoder(286, 15);
    DistanceTree = new TreeEncoder(30, 15);
    CodeLengthTree = new HuffmanTable(19, 7);
    Literals = new byte[BlockSize];
    Distances = new short[BlockSize];
    BufferCount = 0;
    }

    /// <summary>
    /// New tables discard the frequencies and tokens that WriteBlock left behind.
    /// </summary>
    public void Reset() {
    this.LiteralTree = new TreeEncoder(286, 15);
    DistanceTree = new TreeEncoder(30, 15);
    CodeLengthTree = new HuffmanTable(19, 7);
    for (int index = 0; index < BlockSize; index++) {
        Literals[index] = 0;
        Distances[index] = 0;
    }
    BufferCount = 0;
    }

    /// <summary>
    /// Takes the match length minus 3. Each halving while the value is 8 or more moves up one group
    /// of four codes, and 255 maps to 285. For example, 10 halves once to 5, giving 257 + 4 + 5 =
    /// 266.
    /// </summary>
    private int GetLengthCode(int length) {
    if (length == 255) {
        return 285;
    }
    int code = 257;

    for (; length >= 8; length >>= 1) {
        code += 4;
    }
    return code + length;
    }

    /// <summary>
    /// Peels bits off distance - 1 in steps of 8, 4, 2 and 1. Distance 100 becomes 99, passes the
    /// &gt;31 step (code 8, value 6) and the &gt;3 step (code 10, value 3), and returns 13.
    /// </summary>
    private int GetDistanceCode(int distance) {
    distance--;
    int code = 0;

    if (distance > 511) {
        code += 16;
        distance >>= 8;
    }
    if (distance > 31) {
        code += 8;
        distance >>= 4;
    }
    if (distance > 7) {
        code += 4;
        distance >>= 2;
    }
    if (distance > 3) {
        code += 2;
        distance >>= 1;
    }
    return code + distance;
    }

    /// <summary>
    /// Returns true once the buffer is full; a further add would run past the arrays.
    /// </summary>
    public bool AddLiteral(int literal) {
    Literals[BufferCount] = (byte) literal;
    Distances[BufferCount] = 0;
    BufferCount++;
    this.LiteralTree.Frequencies[literal]++;
    return BufferCount == BlockSize;
    }

    public bool AddMatch(int length, int distance) {
    Literals[BufferCount] = (byte) (length - 3);
    Distances[BufferCount] = (short) distance;
    BufferCount++;
    // Counting the codes now lets both trees be built at write time without rescanning the buffer.
    this.LiteralTree.Frequencies[GetLengthCode(length - 3)]++;
    DistanceTree.Frequencies[GetDistanceCode(distance)]++;
    return BufferCount == BlockSize;
    }

    public void WriteBlock(BitBuffer output, bool isFinal) {
    // Symbol 256 is written last, so counting it gives it a code and keeps the literal table at
    // 257 entries or more.
    this.LiteralTree.Frequencies[256]++;
    this.LiteralTree.BuildCodes();
    DistanceTree.BuildCodes();
    this.LiteralTree.Tokenize();
    DistanceTree.Tokenize();
    this.LiteralTree.CountTokenFrequencies(CodeLengthTree);
    DistanceTree.CountTokenFrequencies(CodeLengthTree);
    CodeLengthTree.BuildCodes();
    // At least four code-length lengths are sent. Scanning from the end of CodeLengthOrder, the
    // first nonzero entry fixes the count.
    int codeLengthCount = 4;

    for (int index = 18; index > codeLengthCount; index--) {
        if (CodeLengthTree.CodeLengths[(int) this.CodeLengthOrder[index]] != 0) {
        codeLengthCount = index + 1;
        }
    }
    // The header sends the final flag, block type 2, and then the table sizes minus their
    // minimums.
    output.WriteBits(isFinal ? 1 : 0, 1);
    output.WriteBits(2, 2);
    output.WriteBits(this.LiteralTree.LastUsedIndex() - 257, 5);
    output.WriteBits(DistanceTree.LastUsedIndex() - 1, 5);
    output.WriteBits(codeLengthCount - 4, 4);
    for (int index = 0; index < codeLengthCount; index++) {
        output.WriteBits(CodeLengthTree.CodeLengths[(int) this.CodeLengthOrder[index]], 3);
    }
    this.LiteralTree.WriteTokens(output, CodeLengthTree);
    DistanceTree.WriteTokens(output, CodeLengthTree);
    this.LiteralTree.SetOutput(output);
    DistanceTree.SetOutput(output);
    for (int index = 0; index < BufferCount; index++) {
        if (Distances[index] == 0) {
        this.LiteralTree.WriteSymbol(Literals[index] & 255);
        } else {
        int length = Literals[index] & 255;
        int distance = Distances[index] & 65535;
        int lengthCode = GetLengthCode(length);
        int distanceCode = GetDistanceCode(distance);

        this.LiteralTree.WriteSymbol(lengthCode);
        // Length codes 261 to 284 carry (code - 261) / 4 extra bits taken from the stored length,
        // and the other codes carry none; code 266 carries one bit.
        if (lengthCode >= 261 && lengthCode <= 284) {
            int lengthExtraBits = (lengthCode - 261) / 4;

            output.WriteBits(length & (1 << lengthExtraBits) - 1, lengthExtraBits);
        }
        DistanceTree.WriteSymbol(distanceCode);
        // Codes 4 and up carry (code - 2) / 2 extra bits from distance - 1. Code 13 takes five
        // bits, so distance 100 sends 99 & 31 = 3.
        if (distanceCode >= 4) {
            int distanceExtraBits = (distanceCode - 2) / 2;

            output.WriteBits(distance - 1 & (1 << distanceExtraBits) - 1, distanceExtraBits);
        }
        }
    }
    // Writes the end-of-block marker; BufferCount and the tables are left as they are.
    this.LiteralTree.WriteSymbol(256);
    }
}

/// <summary>
/// Decrypts a source stream with a cipher created for "aes" in CBC mode, using keys derived from a
/// password. The constructor consumes the key header, and later reads decrypt the rest chunk by
/// chunk.
/// </summary>
internal sealed class EncryptedInputStream : ByteStream {
    private ByteStream source;
    private SymmetricAlgorithm cipher;
    private IStreamCodec decryptor;
    /// <summary>
    /// FillBuffer compares its running byte total against this value to detect the last chunk.
    /// </summary>
    private long remaining;
    private int bufferLength;
    private int bufferPosition;
    private int totalRead;
    private byte[] buffer;

    /// <summary>
    /// Reads a 16-bit IV length and the IV, a 32-bit header size, two skipped 16-bit fields, the
    /// key bit count and a flags field whose bit 0 must be set. It then reads length-prefixed
    /// random data, 4 reserved bytes and length-prefixed verification data. Any failure, including
    /// a short read or the flags error, surfaces as code 199.
    /// </summary>
    public EncryptedInputStream(ByteStream source, byte[] password, long length) {
    try {
        this.source = source;
        remaining = length;
        int ivLength = ReadUInt16();
        byte[] iv = new byte[ivLength];

        source.Read(iv, 0, iv.Length);
        int headerSize = ReadUInt32();

        // Removes the header from the length: 6 bytes for the two size fields, plus the IV and the
        // header body.
        remaining -= 6 + ivLength + headerSize;
        ReadUInt16();
        ReadUInt16();
        int keyBits = ReadUInt16();

        if ((ReadUInt16() & 1) != 1) {
        throw new CodedException(702, "Not implemented.");
        }
        byte[] encryptedRandomData = new byte[ReadUInt16()];

        source.Read(encryptedRandomData, 0, encryptedRandomData.Length);
        byte[] reserved = new byte[4];

        source.Read(reserved, 0, reserved.Length);
        byte[] verificationData = new byte[ReadUInt16()];

        source.Read(verificationData, 0, verificationData.Length);
        cipher = CryptographyHelper.CreateSymmetricAlgorithm("aes");
        CryptographyHelper.SetInitialVector(cipher, CipherMode2.CBC);
        Sha1Digest sha = new Sha1Digest();

        sha.Initialize();
        sha.Process(password, 0, password.Length);
        byte[] digest = sha.HashValue;
        // The master key is the first keyBits / 8 bytes of the value derived from the password's
        // digest.
        byte[] masterKey = StringUtil2.CopyOfRange(DeriveKey(digest), 0, keyBits / 8);

        decryptor = cipher.CreateDecryptor(masterKey, iv);
        // The master key only decrypts the random data, which in turn seeds the file key.
        byte[] randomData = decryptor.Process(encryptedRandomData, 0, encryptedRandomData.Length);

        sha.Initialize();
        // The file key hashes the IV, then the random data without its last 16 bytes.
        sha.Transform(iv, 0, iv.Length, iv, 0);
        sha.Process(randomData, 0, randomData.Length - 16);
        digest = sha.HashValue;
        byte[] fileKey = StringUtil2.CopyOfRange(DeriveKey(digest), 0, keyBits / 8);

        // This file-key decryptor is the one that FillBuffer uses.
        decryptor = cipher.CreateDecryptor(fileKey, iv);
        decryptor.Transform(verificationData, 0, verificationData.Length, verificationData, 0);
    } catch (System.Exception) {
        throw new CodedException(199, "Error creating keys.");
    }
    }

    /// <summary>
    /// Fills 64 bytes with 54, XORs the hash into the start and hashes the result, then repeats
    /// with 92. The two digests are concatenated, so the result is twice the hash length.
    /// </summary>
    private byte[] DeriveKey(byte[] hash) {
    byte[] result = new byte[hash.Length * 2];

    try {
        byte[] pad = new byte[64];

        for (int index = 0; index < pad.Length; index++) {
        pad[index] = 54;
        if (index < hash.Length) {
            pad[index] ^= hash[index];
        }
        }
        Sha1Digest sha = new Sha1Digest();
        byte[] inner = sha.ComputeHash(pad);

        ArrayUtil.Copy(inner, 0, result, 0, inner.Length);
        pad = new byte[64];

        for (int index = 0; index < pad.Length; index++) {
        pad[index] = 92;
        if (index < hash.Length) {
            pad[index] ^= hash[index];
        }
        }
        byte[] outer = sha.ComputeHash(pad);

        ArrayUtil.Copy(outer, 0, result, inner.Length, outer.Length);
    } catch (System.Exception) {
        throw new CodedException(199, "Error creating keys.");
    }
    return result;
    }

    private int ReadUInt16() {
    return this.ReadLittleEndian(2);
    }

    private int ReadUInt32() {
    return this.ReadLittleEndian(4);
    }

    /// <summary>
    /// Reads byteCount bytes directly from the source and fails at end of stream.
    /// </summary>
    private int ReadLittleEndian(int byteCount) {
    byte[] bytes = new byte[byteCount];

    for (int index = 0; index < byteCount; index++) {
        int value = source.ReadByte();

        if (value == -1) {
        throw new System.IO.IOException("Could not read from underlying input stream.");
        }
        bytes[index] = (byte) value;
    }
    return ToInt32(bytes, 0, byteCount);
    }

    /// <summary>
    /// Builds the value from the last byte backwards, so bytes 0x34, 0x12 give 0x1234.
    /// </summary>
    private int ToInt32(byte[] bytes, int offset, int count) {
    int value = 0;

    for (int index = count - 1; index >= 0; index--) {
        value = (value << 8) + (bytes[offset + index] & 255);
    }
    return value;
    }

    /// <summary>
    /// Stops early at the end of data and returns the number of bytes copied, which is 0 rather
    /// than -1 at the end.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
    int read = 0;

    for (; read < count; read++) {
        int value = ReadByte();

        if (value == -1) {
        break;
        }
        buffer[offset + read] = (byte) value;
    }
    return read;
    }

    public override int ReadByte() {
    if (bufferPosition >= bufferLength) {
        bufferPosition = 0;
        if (!this.FillBuffer()) {
        return -1;
        }
    }
    return this.buffer[bufferPosition++] & 255;
    }

    /// <summary>
    /// Reads up to 65536 source bytes. The chunk that brings the total to remaining goes through
    /// Process; earlier chunks use Transform into a buffer 16 bytes larger than the chunk, and
    /// bufferLength is whatever Transform produced.
    /// </summary>
    private bool FillBuffer() {
    byte[] chunk = new byte[65536];
    int read = source.Read(chunk, 0, chunk.Length);

    if (read <= 0) {
        return false;
    }
    totalRead += read;
    if (totalRead == remaining) {
        try {
        this.buffer = decryptor.Process(chunk, 0, read);
        } catch (System.Exception) {
        throw new CodedException(199, "Error decrypting data.");
        }
        bufferLength = this.buffer.Length;
    } else {
        this.buffer = new byte[65552];
        try {
        bufferLength = decryptor.Transform(chunk, 0, read, this.buffer, 0);
        } catch (System.Exception) {
        throw new CodedException(199, "Error decrypting data.");
        }
    }
    return true;
    }
}
}
