using System;
using System.IO;

namespace App.Messaging
{
    /**
	 * An input stream that decompresses data in the BZip2 format.
	 */
    internal sealed class FileBackedStream : ByteStream2, CountingStream
    {
        /*
		* Output states. Each state decides how the next byte of the decoded block is produced.
		*/
        /** A freshly read block whose output has not started yet */
        private const int StateStart = 1;
        /** Randomised block: fetch the next byte */
        private const int StateRandPartA = 2;
        /** Randomised block: a byte was emitted, check for a run */
        private const int StateRandPartB = 3;
        /** Randomised block: emit the repeated bytes of a run */
        private const int StateRandPartC = 4;
        /** Plain block: fetch the next byte */
        private const int StateNoRandPartA = 5;
        /** Plain block: a byte was emitted, check for a run */
        private const int StateNoRandPartB = 6;
        /** Plain block: emit the repeated bytes of a run */
        private const int StateNoRandPartC = 7;

        /**
		 * Whether or not {@link #ReadByte()} returns -1 because the end of stream is reached.
		 */
        private bool endOfStream;
        /**
		* The input stream layer that we read from.
		*/
        private ByteStream2 source;
        /* Internal helper fields. */
        /** Bit shift buffer. Contains the unread buffered bits. */
        private int bitBuffer;
        /** Count of unread bits within {@link #bitBuffer}. */
        private int bitCount;

        /** Block size in units of 100 kilobytes */
        private int blockSize100k;

        /** The CRC stored for the current block. */
        private int storedBlockCrc;

        /** Index of the last byte of the current block. */
        private int lastIndex;

        /** Position of the original data within the sorted block. */
        private int origPointer;

        /** Whether or not the current block is randomised. */
        private bool blockRandomised;

        /** Total length of the stream, used for position reporting. */
        private long streamLength;

        /**
		 * Constructs a new stream with a specified BZip2 stream as input. The length of the
		 * stream is taken from the bytes available in the input.
		 *
		 * @param stream the stream from which this object should be created.
		 */
        public FileBackedStream(ByteStream2 stream) : this(stream, -1)
        {
        }

        private Bzip2Crc crc = new Bzip2Crc();

        private bool[] inUse = new bool[256];

        /*
		 * Contains the decoded block data before the inverse burrows wheeler transformation.
		 */
        private char[] blockData;
        /* The byte that the next call of {@link #ReadByte()} returns. */
        private int nextOutput = -1;
        /* The number of symbols used in the current block. */
        private int symbolsInUse;

        private char[] sequenceToUnsequence = new char[256];
        private char[] unsequenceToSequence = new char[256];
        private char[] selectorsMtf = new char[Bzip2Constants.MaximumSelectors];
        private char[] selectors = new char[Bzip2Constants.MaximumSelectors];
        private int[] byteCounts = new int[256];
        private int[] transformVector;
        private int[][] limit = new int[Bzip2Constants.GroupCount][];

        private int[][] bases = new int[Bzip2Constants.GroupCount][];

        private int[][] perm = new int[Bzip2Constants.GroupCount][];

        private int[] minLengths = new int[Bzip2Constants.GroupCount];

        /** Whether or not closing this stream also closes the input stream. */
        private bool ownsSource = true;

        internal int outputCount;

        internal int previousByte;

        internal int currentByte;

        internal int sortIndex;

        internal int tPosition;

        internal int randomCountdown;

        internal int randomIndex;

        internal int repeatIndex;
        internal char repeatByte;
        internal int repeatCount;

        /** Our current stream state. */
        private int currentState = StateStart;

        /**
		 * Constructs a new stream with a specified BZip2 stream as input.
		 *
		 * @param stream the stream from which this object should be created.
		 *
		 * @param size the size (in bytes) of the stream. If -1, the bytes available in the input
		 *            are used.
		 */
        public FileBackedStream(ByteStream2 stream, long size)
        {
            for (var q = 0; q < Bzip2Constants.GroupCount; q++)
            {
                limit[q] = new int[Bzip2Constants.MaximumAlphaSize];
            }

            for (var q = 0; q < Bzip2Constants.GroupCount; q++)
            {
                bases[q] = new int[Bzip2Constants.MaximumAlphaSize];
            }

            for (var q = 0; q < Bzip2Constants.GroupCount; q++)
            {
                perm[q] = new int[Bzip2Constants.MaximumAlphaSize];
            }

            AttachSource(stream);
            if (size == -1)
            {
                try
                {
                    this.streamLength = stream.Available();
                }
                catch (IOException)
                {
                    this.streamLength = 0;
                }

                return;
            }

            this.streamLength = size;
        }

        /** The combined CRC stored at the end of the stream. */
        private int storedCombinedCrc;

        /** The CRC as calculated of the current block. */
        private int computedBlockCrc;

        /** The combined CRC as calculated of all blocks read so far. */
        private int computedCombinedCrc;

        /**
		 * Reads the next block of symbols, undoing the Huffman and move-to-front coding. Fills
		 * {@link #blockData} with the decoded data and {@link #byteCounts} with the count of each
		 * byte value.
		 *
		 * @throws IOException if there is an error reading the stream
		 */
        private void GetAndMoveToFrontDecode()
        {
            var mtfOrder = new int[256];
            int i, position, nextSymbol;

            var limitLast = Bzip2Constants.BaseBlockSize * this.blockSize100k;
            this.origPointer = this.ReadBitsValue(24);
            this.ReceiveDecodingTables();
            var endOfBlock = this.symbolsInUse + 1;

            var groupNo = -1;

            var groupPos = 0;

            for (i = 0; i <= 255; i++)
            {
                this.byteCounts[i] = 0;
                mtfOrder[i] = i;
            }

            this.lastIndex = -1;

            if (groupPos == 0)
            {
                groupNo++;
                groupPos = Bzip2Constants.GroupSize;
            }

            groupPos--;
            int table = this.selectors[groupNo];
            var length = this.minLengths[table];
            var code = this.ReadBits(length);
            while (code > this.limit[table][length])
            {
                length++;

                while (this.bitCount < 1)
                {
                    var next = 0;
                    try
                    {
                        next = this.source.ReadByte();
                    }
                    catch (IOException)
                    {
                        ThrowUnexpectedEnd();
                    }

                    if (next == -1)
                    {
                        ThrowUnexpectedEnd();
                    }

                    this.bitBuffer = (this.bitBuffer << 8) | (next & 0xFF);
                    this.bitCount += 8;
                }

                var bit = (this.bitBuffer >> (this.bitCount - 1)) & 1;
                this.bitCount--;

                code = (code << 1) | bit;
            }

            nextSymbol = this.perm[table][code - this.bases[table][length]];
            while (nextSymbol != endOfBlock)
            {
                if (nextSymbol == Bzip2Constants.RunA || nextSymbol == Bzip2Constants.RunB)
                {
                    var runLength = -1;
                    var weight = 1;
                    do
                    {
                        if (nextSymbol == Bzip2Constants.RunA)
                        {
                            runLength += weight;
                        }
                        else if (nextSymbol == Bzip2Constants.RunB)
                        {
                            runLength = runLength + weight + weight;
                        }

                        weight <<= 1;

                        if (groupPos == 0)
                        {
                            groupNo++;
                            groupPos = Bzip2Constants.GroupSize;
                        }

                        groupPos--;
                        int runTable = this.selectors[groupNo];
                        var runLengthBits = this.minLengths[runTable];
                        var runCode = this.ReadBits(runLengthBits);
                        while (runCode > this.limit[runTable][runLengthBits])
                        {
                            runLengthBits++;
                            while (this.bitCount < 1)
                            {
                                var next = this.source.ReadByte();
                                if (next == -1)
                                {
                                    ThrowUnexpectedEnd();
                                }

                                this.bitBuffer = (this.bitBuffer << 8) | (next & 0xFF);
                                this.bitCount += 8;
                            }

                            var bit = (this.bitBuffer >> (this.bitCount - 1)) & 1;
                            this.bitCount--;
                            runCode = (runCode << 1) | bit;
                        }

                        nextSymbol = this.perm[runTable][runCode - this.bases[runTable][runLengthBits]];
                    } while (nextSymbol == Bzip2Constants.RunA || nextSymbol == Bzip2Constants.RunB);

                    runLength++;

                    var value = this.sequenceToUnsequence[mtfOrder[0]];
                    this.byteCounts[value] += runLength;

                    for (; runLength > 0; runLength--)
                    {
                        this.lastIndex++;
                        this.blockData[this.lastIndex] = value;
                    }

                    if (this.lastIndex >= limitLast)
                    {
                        ThrowBlockOverrun();
                    }
                }
                else
                {
                    this.lastIndex++;

                    if (this.lastIndex >= limitLast)
                    {
                        ThrowBlockOverrun();
                    }

                    var index = mtfOrder[nextSymbol - 1];
                    this.byteCounts[this.sequenceToUnsequence[index]]++;
                    this.blockData[this.lastIndex] = this.sequenceToUnsequence[index];

                    // Move the value representing this symbol to the front.
                    position = nextSymbol - 1;
                    ArrayUtil.Copy(mtfOrder, 0, mtfOrder, 1, position);

                    mtfOrder[0] = index;
                    if (groupPos == 0)
                    {
                        groupNo++;
                        groupPos = Bzip2Constants.GroupSize;
                    }

                    groupPos--;
                    int nextTable = this.selectors[groupNo];
                    var nextLength = this.minLengths[nextTable];
                    var nextCode = this.ReadBits(nextLength);
                    while (nextCode > this.limit[nextTable][nextLength])
                    {
                        nextLength++;
                        while (this.bitCount < 1)
                        {
                            var next = this.source.ReadByte();
                            if (next == -1)
                            {
                                ThrowUnexpectedEnd();
                            }

                            this.bitBuffer = (this.bitBuffer << 8) | (next & 0xFF);
                            this.bitCount += 8;
                        }

                        var bit = (this.bitBuffer >> (this.bitCount - 1)) & 1;
                        this.bitCount--;
                        nextCode = (nextCode << 1) | bit;
                    }

                    nextSymbol = this.perm[nextTable][nextCode - this.bases[nextTable][nextLength]];
                }
            }
        }

        /**
		 * First step of the inverse BWT. Builds the cumulative counts of the byte values and from
		 * them the transformation vector, then starts the output of the block.
		 */
        private void SetupBlock()
        {
            var cumulative = new int[257];

            cumulative[0] = 0;
            this.sortIndex = 1;
            while (this.sortIndex <= 256)
            {
                cumulative[this.sortIndex] = this.byteCounts[this.sortIndex - 1];
                this.sortIndex++;
            }
            this.sortIndex = 1;
            while (this.sortIndex <= 256)
            {
                cumulative[this.sortIndex] += cumulative[this.sortIndex - 1];
                this.sortIndex++;
            }
            this.sortIndex = 0;
            while (this.sortIndex <= this.lastIndex)
            {
                var c = this.blockData[this.sortIndex];
                this.transformVector[cumulative[c]] = this.sortIndex;
                cumulative[c]++;
                this.sortIndex++;
            }

            this.tPosition = this.transformVector[this.origPointer];
            this.repeatCount = 0;
            this.outputCount = 0;
            this.currentByte = 256;
            if (this.blockRandomised)
            {
                this.randomCountdown = 0;
                this.randomIndex = 0;
                this.SetupRandPartA();
            }
            else
            {
                this.SetupNoRandPartA();
            }
        }

        private void SetupRandPartA()
        {
            if (outputCount <= lastIndex)
            {
                this.previousByte = this.currentByte;
                this.currentByte = this.blockData[this.tPosition];
                this.tPosition = this.transformVector[this.tPosition];

                if (this.randomCountdown == 0)
                {
                    this.randomCountdown = Bzip2Constants.RandomNumbers[this.randomIndex] - 1;
                    this.randomIndex++;
                    if (this.randomIndex == 512)
                    {
                        this.randomIndex = 0;
                    }
                }
                else
                {
                    this.randomCountdown--;
                }

                this.currentByte = (char)(this.currentByte ^ ((this.randomCountdown == 1) ? 1 : 0));
                this.outputCount++;
                this.nextOutput = this.currentByte;
                this.currentState = StateRandPartB;
                this.crc.Update(currentByte);
            }
            else
            {
                this.EndBlock();
                this.InitializeBlock();
                this.SetupBlock();
            }
        }

        private void SetupNoRandPartA()
        {
            if (this.outputCount <= lastIndex)
            {
                this.previousByte = this.currentByte;
                this.currentByte = this.blockData[this.tPosition];
                this.tPosition = this.transformVector[this.tPosition];
                this.outputCount++;
                this.nextOutput = this.currentByte;
                this.currentState = StateNoRandPartB;
                this.crc.Update(currentByte);
            }
            else
            {
                this.EndBlock();
                this.InitializeBlock();
                this.SetupBlock();
            }
        }

        private void SetupRandPartB()
        {
            if (this.currentByte != this.previousByte)
            {
                this.currentState = StateRandPartA;
                this.repeatCount = 1;
                this.SetupRandPartA();
            }
            else
            {
                if (++this.repeatCount >= 4)
                {
                    this.repeatByte = this.blockData[this.tPosition];
                    this.tPosition = this.transformVector[this.tPosition];

                    if (this.randomCountdown == 0)
                    {
                        this.randomCountdown = Bzip2Constants.RandomNumbers[this.randomIndex] - 1;
                        this.randomIndex++;
                        if (this.randomIndex == 512)
                        {
                            this.randomIndex = 0;
                        }
                    }
                    else
                    {
                        this.randomCountdown--;
                    }

                    this.repeatByte = (char)(this.repeatByte ^ ((this.randomCountdown == 1) ? 1 : 0));

                    this.repeatIndex = 0;

                    this.currentState = StateRandPartC;
                    this.SetupRandPartC();
                }
                else
                {
                    this.currentState = StateRandPartA;
                    this.SetupRandPartA();
                }
            }
        }

        private void SetupRandPartC()
        {
            if (this.repeatIndex < this.repeatByte)
            {
                this.nextOutput = this.currentByte;
                this.crc.Update(currentByte);
                this.repeatIndex++;
            }
            else
            {
                this.currentState = StateRandPartA;
                this.outputCount++;
                this.repeatCount = 0;
                this.SetupRandPartA();
            }
        }

        private void SetupNoRandPartB()
        {
            if (this.currentByte != this.previousByte)
            {
                this.currentState = StateNoRandPartA;
                this.repeatCount = 1;
                this.SetupNoRandPartA();
            }
            else
            {
                if (++this.repeatCount >= 4)
                {
                    this.repeatByte = this.blockData[this.tPosition];
                    this.tPosition = this.transformVector[this.tPosition];
                    this.currentState = StateNoRandPartC;
                    this.repeatIndex = 0;
                    this.SetupNoRandPartC();
                }
                else
                {
                    this.currentState = StateNoRandPartA;
                    this.SetupNoRandPartA();
                }
            }
        }

        private void SetupNoRandPartC()
        {
            if (this.repeatIndex < this.repeatByte)
            {
                this.nextOutput = this.currentByte;
                this.crc.Update(currentByte);
                this.repeatIndex++;
            }
            else
            {
                this.currentState = StateNoRandPartA;
                this.outputCount++;
                this.repeatCount = 0;
                this.SetupNoRandPartA();
            }
        }

        /**
		 * Sets the block size in units of 100 kilobytes and allocates the block buffers for it.
		 *
		 * @param newSize the new block size. No buffers are allocated if this value is zero
		 */
        private void SetBlockSize(int newSize)
        {
            this.blockSize100k = newSize;
            if (newSize == 0)
            {
                return;
            }

            var size = Bzip2Constants.BaseBlockSize * newSize;
            this.blockData = new char[size];
            this.transformVector = new int[size];
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            for (var i = 0; i < count; i++)
            {
                int r = this.ReadByte();
                if (r == -1)
                    return i;

                buffer[i + offset] = (byte)r;
            }
            return count;
        }

        public override int ReadByte()
        {
            if (this.endOfStream)
            {
                return -1;
            }

            var data = this.nextOutput;
            switch (currentState)
            {
                case StateRandPartB:
                    this.SetupRandPartB();
                    break;

                case StateRandPartC:
                    this.SetupRandPartC();
                    break;

                case StateNoRandPartB:
                    this.SetupNoRandPartB();
                    break;

                case StateNoRandPartC:
                    this.SetupNoRandPartC();
                    break;

                case StateStart:
                    break;

                case StateRandPartA:
                    break;
            }

            return data;
        }

        public override void Close()
        {
            try
            {
                if (this.source != null && this.ownsSource)
                {
                    this.source.Close();
                    this.source = null;
                }
            }
            catch (IOException)
            {
            }
        }

        private static void ThrowChecksumError()
        {
            throw new MailException(127, "The checksum is incorrect.");
        }

        private static void ThrowUnexpectedEnd()
        {
            ThrowChecksumError();
        }

        /** Put the symbols in the order seen. */
        private void MakeMaps()
        {
            this.symbolsInUse = 0;
            for (var e = 0; e < 256; e++)
            {
                if (this.inUse[e])
                {
                    this.sequenceToUnsequence[this.symbolsInUse] = (char)e;
                    this.unsequenceToSequence[e] = (char)this.symbolsInUse;
                    this.symbolsInUse++;
                }
            }
        }

        /**
		 * Reads the stream header and checks the "BZh" signature.
		 *
		 * @throws MailException if the header is invalid
		 */
        public void ReadFileHeader()
        {
            this.blockData = null;
            this.transformVector = null;
            this.endOfStream = false;
            this.bitCount = 0;
            this.bitBuffer = 0;
            var b = this.ReadChar();
            var Z = this.ReadChar();
            var h = this.ReadChar();

            if (b != 'B' || Z != 'Z' || h != 'h')
            {
                throw new MailException(104, "The BZIP2 header is invalid.");
            }
        }

        /**
		 * Gets the number of bytes available in the input stream.
		 *
		 * @return the available bytes of the input, or 0 if there is no input
		 */
        public override int Available()
        {
            if (this.source != null)
            {
                return this.source.Available();
            }

            return 0;
        }

        public long GetStreamLength()
        {
            return this.streamLength;
        }

        public bool HasMoreData()
        {
            try
            {
                return this.Available() > 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Restart()
        {
            Reinitialize(true);
        }

        public void Reinitialize(bool n)
        {
            this.blockData = null;
            this.transformVector = null;
            this.endOfStream = false;
            this.bitCount = 0;
            this.bitBuffer = 0;
            if (n)
            {
                this.ReadFileHeader();
            }
            this.ReadBlockSizeHeader();
            this.InitializeBlock();
            this.SetupBlock();
        }

        public long GetBytesRead()
        {
            try
            {
                return this.streamLength - this.Available();
            }
            catch (IOException)
            {
            }
            return this.streamLength;
        }

        internal void SetOwnsSource(bool n)
        {
            this.ownsSource = n;
        }

        /**
		 * Reads the block size digit of the stream header. A value outside '1' to '9' ends the
		 * stream.
		 */
        private void ReadBlockSizeHeader()
        {
            var mVar0 = this.ReadChar();
            if (mVar0 < '1' || mVar0 > '9')
            {
                this.Cleanup();
                this.endOfStream = true;
                return;
            }

            this.SetBlockSize(mVar0 - '0');

            // Resets the combined CRC of the stream.
            this.computedCombinedCrc = 0;
        }

        /**
		 * Reads the next block header and decodes the block, or completes the stream when the
		 * end of stream marker is found.
		 */
        private void InitializeBlock()
        {
            var d52 = this.ReadChar();
            var a57 = this.ReadChar();
            var i56 = this.ReadChar();
            var v46 = this.ReadChar();
            var i47 = this.ReadChar();
            var f56 = this.ReadChar();

            if (d52 == 0x17 && a57 == 0x72 && i56 == 0x45 && v46 == 0x38 && i47 == 0x50
                && f56 == 0x90)
            {
                this.Complete();
                return;
            }

            if (d52 != 0x31 || a57 != 0x41 || i56 != 0x59 || v46 != 0x26 || i47 != 0x53
                || f56 != 0x59)
            {
                ThrowBadBlockHeader();
                this.endOfStream = true;
                return;
            }

            this.storedBlockCrc = this.ReadCrc();

            // Extracts the randomized flag.
            if (this.ReadBits(1) == 1)
            {
                this.blockRandomised = true;
            }
            else
            {
                this.blockRandomised = false;
            }

            try
            {
                this.GetAndMoveToFrontDecode();
            }
            catch (IOException)
            {
                ThrowUnexpectedEnd();
            }

            this.crc.Reset();
            this.currentState = StateStart;
        }

        /**
		 * Checks the CRC of the finished block and adds it to the combined CRC of the stream.
		 */
        private void EndBlock()
        {
            this.computedBlockCrc = this.crc.GetValue();
            if (this.storedBlockCrc != this.computedBlockCrc)
            {
                ThrowCrcError();
            }

            // Combines the bit streams of our current block crc and the previous one.
            this.computedCombinedCrc = (this.computedCombinedCrc << 1) | (int)((uint)this.computedCombinedCrc >> 31);
            this.computedCombinedCrc ^= this.computedBlockCrc;
        }

        private void Complete()
        {
            this.storedCombinedCrc = this.ReadCrc();
            if (this.storedCombinedCrc != this.computedCombinedCrc)
            {
                ThrowCrcError();
            }

            this.Cleanup();
            this.endOfStream = true;
        }

        private static void ThrowBlockOverrun()
        {
            ThrowChecksumError();
        }

        private static void ThrowBadBlockHeader()
        {
            ThrowChecksumError();
        }

        private static void ThrowCrcError()
        {
            ThrowChecksumError();
        }

        private void Cleanup()
        {
        }

        /**
		 * Sets the stream that the compressed data is read from and clears the bit buffer.
		 *
		 * @param stream the stream that holds the BZip2 data
		 */
        private void AttachSource(ByteStream2 stream)
        {
            this.source = stream;
            this.bitCount = 0;
            this.bitBuffer = 0;
        }

        private int ReadBits(int N)
        {
            while (this.bitCount < N)
            {
                var read = 0;
                try
                {
                    read = this.source.ReadByte();
                }
                catch (IOException)
                {
                    ThrowUnexpectedEnd();
                }

                if (read == -1)
                    ThrowUnexpectedEnd();
                this.bitBuffer = (this.bitBuffer << 8) | (read & 0xFF);
                this.bitCount += 8;
            }

            var J = (this.bitBuffer >> (this.bitCount - N)) & ((1 << N) - 1);
            this.bitCount -= N;
            return J;
        }

        private char ReadChar()
        {
            return (char)(this.ReadBits(8) & 0xff);
        }

        private int ReadInt()
        {
            return ((((this.ReadBits(8) & 0xff) << 8 | this.ReadBits(8) & 0xff) << 8 | this.ReadBits(8) & 0xff) << 8
                | this.ReadBits(8)
                & 0xff);
        }

        private int ReadBitsValue(int n)
        {
            return this.ReadBits(n);
        }

        private int ReadCrc()
        {
            return this.ReadInt();
        }

        /**
		 * Given a length vector forms the Huffman decoding tables for the code lengths from
		 * minLen to maxLen.
		 *
		 * @param limitTable the largest code of each length
		 * @param baseTable the base value of each length
		 * @param permTable the symbols ordered by code length
		 * @param lengths the code length of each symbol
		 * @param minLen the shortest code length
		 * @param maxLen the longest code length
		 * @param alphaSize the number of symbols
		 */
        private void CreateDecodeTables(int[] limitTable, int[] baseTable, int[] permTable, char[] lengths, int minLen, int maxLen, int alphaSize)
        {
            var x = 0;
            int r;

            // Orders the symbols by their code length.
            r = minLen;
            while (r <= maxLen)
            {
                var c = 0;
                while (c < alphaSize)
                {
                    if (lengths[c] == r)
                    {
                        permTable[x] = c;
                        x++;
                    }
                    c++;
                }
                r++;
            }

            r = 0;
            while (r < Bzip2Constants.MaximumCodeLength)
            {
                baseTable[r] = 0;
                r++;
            }

            r = 0;
            while (r < alphaSize)
            {
                baseTable[lengths[r] + 1]++;
                r++;
            }

            r = 1;
            while (r < Bzip2Constants.MaximumCodeLength)
            {
                baseTable[r] += baseTable[r - 1];
                r++;
            }

            r = 0;
            while (r < Bzip2Constants.MaximumCodeLength)
            {
                limitTable[r] = 0;
                r++;
            }

            var code = 0;
            r = minLen;
            while (r <= maxLen)
            {
                code += baseTable[r + 1] - baseTable[r];
                limitTable[r] = code - 1;
                code <<= 1;
                r++;
            }

            r = minLen + 1;
            while (r <= maxLen)
            {
                baseTable[r] = ((limitTable[r - 1] + 1) << 1) - baseTable[r];
                r++;
            }
        }

        /**
		 * Reads the symbol map, the selectors and the Huffman code lengths of the block and builds
		 * the decoding tables {@link #limit}, {@link #bases} and {@link #perm} from them.
		 */
        private void ReceiveDecodingTables()
        {
            var lengths = new char[Bzip2Constants.GroupCount][];
            for (var r = 0; r < Bzip2Constants.GroupCount; r++)
            {
                lengths[r] = new char[Bzip2Constants.MaximumAlphaSize];
            }

            var inUse1to16 = new bool[16];

            int x, y, t;

            for (x = 0; x < 16; x++)
            {
                // Extracts if the range from (x * 16) to ((x + 1) * 16) - 1 is within the
                // symbol map.
                if (this.ReadBits(1) == 1)
                {
                    inUse1to16[x] = true;
                }
                else
                {
                    inUse1to16[x] = false;
                }
            }

            for (x = 0; x < 256; x++)
            {
                inUse[x] = false;
            }

            for (x = 0; x < 16; x++)
            {
                if (inUse1to16[x])
                {
                    for (y = 0; y < 16; y++)
                    {
                        if (this.ReadBits(1) == 1)
                        {
                            this.inUse[x * 16 + y] = true;
                        }
                    }
                }
            }

            MakeMaps();

            var intermediary = this.symbolsInUse + 2;

            // groupCount - Number of Huffman tables.
            // selectorCount - Number of selectors.
            var groupCount = this.ReadBits(3);

            var selectorCount = this.ReadBits(15);

            for (x = 0; x < selectorCount; x++)
            {
                y = 0;
                while (this.ReadBits(1) == 1)
                {
                    y++;
                }
                this.selectorsMtf[x] = (char)y;
            }

            var u = new char[Bzip2Constants.GroupCount];

            char f;
            for (f = (char)0; f < groupCount; f++)
            {
                u[f] = f;
            }

            for (x = 0; x < selectorCount; x++)
            {
                f = this.selectorsMtf[x];
                var v = u[f];
                while (f > 0)
                {
                    u[f] = u[f - 1];
                    f--;
                }
                u[0] = v;
                this.selectors[x] = v;
            }

            // Extracts the Huffman code lengths.
            for (t = 0; t < groupCount; t++)
            {
                var curr = this.ReadBits(5);
                for (x = 0; x < intermediary; x++)
                {
                    while (this.ReadBits(1) == 1)
                    {
                        if (this.ReadBits(1) == 0)
                        {
                            curr++;
                        }
                        else
                        {
                            curr--;
                        }
                    }
                    lengths[t][x] = (char)curr;
                }
            }

            // Finally creates the decoding tables of each group.
            for (t = 0; t < groupCount; t++)
            {
                int minLen = 32;
                int maxLen = 0;
                for (x = 0; x < intermediary; x++)
                {
                    if (lengths[t][x] > maxLen)
                    {
                        maxLen = lengths[t][x];
                    }
                    if (lengths[t][x] < minLen)
                    {
                        minLen = lengths[t][x];
                    }
                }
                this.CreateDecodeTables(this.limit[t], this.bases[t], this.perm[t], lengths[t], minLen, maxLen,
                        intermediary);
                this.minLengths[t] = minLen;
            }
        }
    }
}
