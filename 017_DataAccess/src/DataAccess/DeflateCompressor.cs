/*
 * Compresses input with LZ77-style lazy matching over a 65535-byte window. Read calls FillWindow
 * to pull bytes from Input into Buffer, then DeflateLazy (and DeflateRemaining at the end) to turn
 * Buffer[Mode..Step) into literals and matches. Candidate matches come from hash chains: hashHead
 * holds the newest position for each 3-byte hash, and hashPrev links each position to the previous
 * one with the same hash. Output goes to bits, which WriteBlock moves into Bits, and ReadBlock
 * drains to the caller. State 1 and 3 make Read flush everything buffered; State 1 also marks the
 * last block final.
 */
using System;

namespace DataAccess
{
    internal sealed class DeflateCompressor : DecoderBase
    {
        internal BlockEncoder3 bits;
        internal int maxLazyMatch;
        internal int matchLength;
        /// <summary>
        /// The hash mask 16383 in Hash and InsertString gives exactly HashSize slots, so the two
        /// must change together.
        /// </summary>
        public static int HashSize;
        /// <summary>
        /// Positions are stored as short and read back with &amp; 65535, so window positions up to
        /// 65534 survive the signed cast.
        /// </summary>
        internal short[] hashHead;
        internal short[] hashPrev;
        internal int bestLength;
        internal int bestPosition;
        /// <summary>
        /// Lookup[level - 1] is the longest hash chain that FindLongestMatch will walk at that
        /// level.
        /// </summary>
        private ConnectionSession4.StateHolder levelTable;

        static DeflateCompressor()
        {
            QueryNormalizer2.RegisterResourceResolver();
            HashSize = 16384;
        }

        public DeflateCompressor()
        {
            levelTable = new ConnectionSession4.StateHolder();
            levelTable.Lookup = new int[6];
            // 80 equals Lookup[3], the same limit as level 4.
            maxLazyMatch = 80;
            levelTable.Lookup[0] = 6;
            levelTable.Lookup[1] = 20;
            levelTable.Lookup[2] = 45;
            levelTable.Lookup[3] = 80;
            levelTable.Lookup[4] = 200;
            levelTable.Lookup[5] = 1000;
            bits = new BlockEncoder3();
            Bits = new BitWriter();
            State = 0;
            TotalRead = 0L;
            Buffer = new byte[65535];
            Mode = 0;
            Step = 0;
            hashHead = new short[HashSize];
            for (int i = 0; i < HashSize; i++)
            {
                hashHead[i] = Sentinel;
            }

            // Indexed by window position, so it must be as large as Buffer.
            hashPrev = new short[65535];
            for (int i = 0; i < 65535; i++)
            {
                hashPrev[i] = Sentinel;
            }

            Reset();
        }

        public void SetCompressionLevel(int level)
        {
            // Out-of-range levels are clamped: 0 becomes level 1 (chain 6), 9 becomes level 6
            // (chain 1000).
            if (level < 1)
            {
                level = 1;
            }
            else if (level > 6)
            {
                level = 6;
            }

            maxLazyMatch = levelTable.Lookup[level - 1];
        }

        private int Hash(int first, int second, int third)
        {
            // Worked example: bytes 1,2,3 give 64 ^ 16 ^ 3 = 83; the mask keeps every result in
            // 0..16383.
            return (first << 6 ^ second << 3 ^ third) & 16383;
        }

        private void InsertString(int first, int second, int third, int position)
        {
            // Repeats Hash inline, so both formulas must stay identical or chains will not match
            // lookups.
            int hash = (first << 6 ^ second << 3 ^ third) & 16383;
            short previous = hashHead[hash];
            hashHead[hash] = (short)position;
            hashPrev[position] = previous;
        }

        private void SlideTables(int offset)
        {
            // Heads that point below offset fall out of the kept window and are reset. The rest
            // move down by offset, e.g. 40000 with offset 7232 becomes 32768.
            for (int i = 0; i < HashSize; i++)
            {
                int head = hashHead[i] & 65535;
                if (head == 65535 || head < offset)
                {
                    hashHead[i] = Sentinel;
                }
                else
                {
                    hashHead[i] -= (short)offset;
                }
            }

            // Runs before FillWindow lowers Mode, so it rebuilds links for every position still
            // before the old Mode at its new index.
            for (int i = offset; i < Mode; i++)
            {
                int previous = hashPrev[i] & 65535;
                if (previous != 65535 && previous >= offset)
                {
                    hashPrev[i - offset] = (short)(previous - offset);
                }
                else
                {
                    hashPrev[i - offset] = Sentinel;
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            bits.Reset();
            for (int i = 0; i < HashSize; i++)
            {
                hashHead[i] = Sentinel;
            }

            for (int i = 0; i < 65535; i++)
            {
                hashPrev[i] = Sentinel;
            }
        }

        private void FindLongestMatch(int hash, int offset)
        {
            int chain = maxLazyMatch;
            int current = hashHead[hash] & 65535;
            // offset 1 probes the position after Mode for the lazy check. bestLength is not
            // cleared then, so only a strictly longer match replaces the one found at Mode.
            int scan = Mode + offset;
            // Stops at the chain end, at candidates more than 32768 bytes back, or after
            // maxLazyMatch candidates.
            while (current != 65535 && current >= scan - 32768 && chain-- > 0)
            {
                // A candidate can beat bestLength only if it agrees at index bestLength, so this
                // one byte rejects most candidates cheaply.
                if (Buffer[current + bestLength] == Buffer[scan + bestLength])
                {
                    int length = 0;
                    while (length < matchLength && Buffer[current + length] == Buffer[scan + length])
                    {
                        length++;
                    }

                    if (length > bestLength)
                    {
                        bestLength = length;
                        bestPosition = current;
                        if (length == matchLength)
                        {
                            return;
                        }
                    }
                }

                current = hashPrev[current] & 65535;
            }
        }

        private bool DeflateLazy(bool holdTail)
        {
            bool full;
            // Keeping Mode below Step - 259 leaves room for a 258-byte comparison even from Mode +
            // 1.
            int limit = Step - 257 - 2;
            matchLength = 258;
            while (Mode < limit)
            {
                int hash = Hash(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2]);
                bestLength = 0;
                if (hashHead[hash] != Sentinel)
                {
                    FindLongestMatch(hash, 0);
                }

                // Matches shorter than 3 bytes are sent as a literal.
                if (bestLength <= 2)
                {
                    InsertString(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2], Mode);
                    full = bits.AddLiteral(Buffer[Mode++] & 255);
                    if (full)
                    {
                        return true;
                    }

                    continue;
                }

                int previousLength = bestLength;
                hash = Hash(Buffer[Mode + 1], Buffer[Mode + 2], Buffer[Mode + 3]);
                if (hashHead[hash] != Sentinel)
                {
                    FindLongestMatch(hash, 1);
                    // Lazy evaluation: a longer match one byte later wins, so only a literal is
                    // sent now and the next pass takes the better match.
                    if (previousLength < bestLength)
                    {
                        InsertString(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2], Mode);
                        full = bits.AddLiteral(Buffer[Mode++] & 255);
                        if (full)
                        {
                            return true;
                        }

                        continue;
                    }
                }

                InsertString(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2], Mode);
                // bestPosition still belongs to the match at Mode, because the probe at Mode + 1
                // changed nothing.
                full = bits.AddMatch(bestLength, Mode - bestPosition);
                int end = Mode + bestLength;
                Mode++;
                if (full)
                {
                    // When the block fills, Mode skips past the match without hashing the bytes
                    // inside it.
                    Mode = end;
                    return true;
                }

                while (Mode < end)
                {
                    InsertString(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2], Mode);
                    Mode++;
                }
            }

            // With holdTail set, the bytes near Step wait for more input instead of being coded.
            if (!holdTail)
            {
                DeflateRemaining();
                return true;
            }

            return false;
        }

        private void DeflateRemaining()
        {
            bool full;
            while (Mode < Step - 2)
            {
                int hash = Hash(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2]);
                bestLength = 0;
                if (hashHead[hash] != Sentinel)
                {
                    // Caps the match at the bytes left, e.g. 100 left gives 100, so comparisons
                    // stay inside the data.
                    matchLength = Step - Mode < 258 ? Step - Mode : 258;
                    FindLongestMatch(hash, 0);
                }

                InsertString(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2], Mode);
                if (bestLength < 3)
                {
                    full = bits.AddLiteral(Buffer[Mode++] & 255);
                }
                else
                {
                    full = bits.AddMatch(bestLength, Mode - bestPosition);
                    int end = Mode + bestLength;
                    Mode++;
                    while (Mode < end)
                    {
                        // A 3-byte hash needs two bytes after the position, so the last two
                        // positions are never inserted.
                        if (Mode < Step - 2)
                        {
                            InsertString(Buffer[Mode], Buffer[Mode + 1], Buffer[Mode + 2], Mode);
                        }

                        Mode++;
                    }
                }

                if (full)
                {
                    return;
                }
            }

            // The final one or two bytes cannot start a match and go out as literals.
            while (Mode < Step)
            {
                full = bits.AddLiteral(Buffer[Mode++] & 255);
                if (full)
                {
                    return;
                }
            }
        }

        private void FillWindow()
        {
            int shift;
            // Slides only if the new input would overflow the window and more than 32768 bytes of
            // history sit behind Mode. For example, Mode 40000 gives shift 7232, and Mode lands on
            // 32768, the farthest back a match can reach.
            if (Step + InputEnd - InputPos >= 65535 && Mode > 32768)
            {
                shift = Mode - 32768;
                TimeHelper.CopyBlock(Buffer, shift, Buffer, 0, Step - shift);
                SlideTables(shift);
                Mode -= shift;
                Step -= shift;
            }

            int count = TableBuilder.ComputeSlot(65535 - Step, InputEnd - InputPos, 23, 'v');
            TimeHelper.CopyBlock(Input, InputPos, Buffer, Step, count);
            Step += count;
            InputPos += count;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Output already encoded is drained before any new compression.
            if (!Bits.IsEmpty())
            {
                return ReadBlock(buffer, offset, count);
            }

            if (InputPos < InputEnd)
            {
                FillWindow();
            }

            // Compresses only with at least 257 bytes ahead of Mode. A true result means the block
            // filled, so it is written as a non-final block.
            if (Mode + 257 <= Step && DeflateLazy(true))
            {
                bits.WriteBlock(Bits, false);
                bits.Reset();
                return ReadBlock(buffer, offset, count);
            }

            if (State == 1 || State == 3)
            {
                DeflateLazy(false);
                // All input is coded, so the block is written as final when State is 1. State then
                // moves to 2, or from 3 back to 0.
                if (Mode == Step)
                {
                    bits.WriteBlock(Bits, State == 1);
                    bits.Reset();
                    if (State == 1)
                    {
                        Bits.Flush();
                    }

                    State = State == 1 ? 2 : 0;
                    return ReadBlock(buffer, offset, count);
                }

                // Input is still left, so a non-final block is written and the next Read goes on.
                bits.WriteBlock(Bits, false);
                bits.Reset();
                return ReadBlock(buffer, offset, count);
            }

            // State 2 only drains what is left of the finished stream.
            if (State == 2)
            {
                return ReadBlock(buffer, offset, count);
            }

            return 0;
        }
    }
}
