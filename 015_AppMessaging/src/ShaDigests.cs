/*
 * Computes SHA-1, SHA-224/256, SHA-384/512 and its truncated forms, Keccak/SHA-3 and SHAKE digests
 * by overriding Initialize, HashCore and HashFinal of HashAlgorithmBase, and also generates sieved
 * candidates from an arithmetic progression. In the SHA classes, HashCore collects input in a
 * fixed block buffer and calls ProcessBlock each time a block fills; HashFinal pads, compresses
 * the last block or blocks and writes the chaining words big-endian. The Keccak classes keep a 5x5
 * array of 64-bit lanes, absorb rate-sized blocks through AbsorbBlocks and Permute, and read
 * output little-endian from the rate lanes. Subclasses change only DigestSize, the rate or the
 * starting words, and their Clone methods copy state through CopyStateTo. Calls are expected in
 * the order Initialize, any number of HashCore calls, then HashFinal. PrimeCandidateGenerator
 * walks start + k*step up to a limit in windows and skips terms that a table of small primes
 * divides.
 */
using System;

namespace App.Messaging {
    /// <summary>
    /// Running SHA-1 state: five 32-bit chaining words in state, a 64-byte block buffer filled up
    /// to bufferOffset, and a 64-bit message length in bits split across bitCountHigh and
    /// bitCountLow.
    /// </summary>
    internal sealed class Sha1Digest : HashAlgorithmBase {
        /// <summary>
        /// Count of bytes of the current block already in buffer; ProcessBlock sets it back to 0,
        /// so it stays in 0..63 between HashCore calls.
        /// </summary>
        private int bufferOffset;
        /// <summary>
        /// Upper 32 bits of the bit count; HashCore increments it when bitCountLow wraps.
        /// </summary>
        private uint bitCountHigh;
        private uint bitCountLow;
        /// <summary>
        /// Set by HashFinal so that a repeated HashFinal skips padding and just re-reads state;
        /// Initialize clears it.
        /// </summary>
        private bool finalized;
        /// <summary>
        /// Only indices 0..4 are read or written by Initialize, ProcessBlock and HashFinal.
        /// </summary>
        private uint[] state = new uint[20];
        private byte[] buffer = new byte[64];
        /// <summary>
        /// 80-word message schedule held as a field and fully overwritten by every ProcessBlock
        /// call.
        /// </summary>
        private uint[] words = new uint[80];
        /// <summary>
        /// Sets DigestSize to 160 bits, then loads the starting chaining words; any exception from
        /// Initialize is swallowed.
        /// </summary>
        public Sha1Digest() {
            DigestSize = 160;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Creates a fresh instance and copies every field element by element, so the copy can keep
        /// hashing on its own; cloning after 70 bytes gives a copy with one block already
        /// compressed, bufferOffset 6 and bitCountLow 560.
        /// </summary>
        public object Clone() {
            Sha1Digest result = new Sha1Digest();
            for (int i = 0; i < 20; i++) {
                result.state[i] = state[i];
            }
            result.bufferOffset = this.bufferOffset;
            for (int j = 0; j < buffer.Length; j++) {
                result.buffer[j] = buffer[j];
            }
            result.bitCountHigh = this.bitCountHigh;
            result.bitCountLow = this.bitCountLow;
            result.finalized = this.finalized;
            for (int k = 0; k < words.Length; k++) {
                result.words[k] = words[k];
            }
            return result;
        }
        /// <summary>
        /// Resets the counters and offset and loads the five starting chaining words; old buffer
        /// bytes are left in place because bufferOffset 0 means none of them count.
        /// </summary>
        public override void Initialize() {
            bitCountLow = 0u;
            bitCountHigh = 0u;
            this.bufferOffset = 0;
            state[0] = 1732584193u;
            state[1] = 4023233417u;
            state[2] = 2562383102u;
            state[3] = 271733878u;
            state[4] = 3285377520u;
            finalized = false;
        }
        /// <summary>
        /// Pads and compresses only once, then wipes the buffer and bit count and sets finalized;
        /// the 20 output bytes come from state, so a second call returns the same digest.
        /// </summary>
        protected override byte[] HashFinal() {
            if (!finalized) {
                Pad();
                int i = 0;
                while (i < 64) {
                    buffer[i] = 0;
                    i++;
                }
                bitCountLow = 0u;
                bitCountHigh = 0u;
                finalized = true;
            }
            HashBuffer = new byte[20];
            int index = 0;
            while (index < 20) {
                // Each chaining word is written big-endian: for index 5, state[1] is shifted right
                // by 8 * (3 - 1) = 16 bits, giving its second-highest byte.
                HashBuffer[index] = (byte)(state[index >> 2] >> 8 * (3 - (index & 3)));
                index++;
            }
            return HashBuffer;
        }
        protected override void HashCore(byte[] data, int offset, int count) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            while (count > 0) {
                // The chunk is capped by the room left in the block: with bufferOffset 60 and
                // count 10, 4 bytes complete the block, it is compressed, and the next pass starts
                // a new block with the remaining 6.
                int chunk = Math.Min(count, 64 - this.bufferOffset);
                Platform.CopyBytes(data, offset, buffer, this.bufferOffset, chunk);
                offset += chunk;
                count -= chunk;
                this.bufferOffset += chunk;
                // Adds chunk * 8 bits to the low word; an unsigned result smaller than the old
                // value means it wrapped, so a carry goes into bitCountHigh.
                uint newCount = bitCountLow + (uint)(chunk * 8);
                if (newCount < bitCountLow) {
                    bitCountHigh++;
                    // When the high word wraps too, the loop exits before bitCountLow is updated
                    // or the block is processed.
                    if (bitCountHigh == 0u) {
                        break;
                    }
                }
                bitCountLow = newCount;
                if (this.bufferOffset == 64) {
                    this.ProcessBlock();
                }
            }
        }
        /// <summary>
        /// Compresses the 64-byte buffer into state over 80 steps and sets bufferOffset back to 0,
        /// which both HashCore and Pad rely on.
        /// </summary>
        private void ProcessBlock() {
            int i = 0;
            while (i < 16) {
                // Loads 16 big-endian words; each mask keeps the shifted byte in its own byte
                // position.
                words[i] = (uint)(buffer[i * 4] << 24 & 4278190080L);
                words[i] |= (uint)(buffer[i * 4 + 1] << 16 & 16711680L);
                words[i] |= (uint)(buffer[i * 4 + 2] << 8 & 65280L);
                words[i] |= (uint)(buffer[i * 4 + 3] & 255L);
                i++;
            }
            i = 16;
            do {
                // Every later schedule word is the XOR of the words 3, 8, 14 and 16 places back,
                // rotated left by one bit.
                uint mixed = words[i - 3] ^ words[i - 8] ^ words[i - 14] ^ words[i - 16];
                words[i] = mixed << 1 | mixed >> 31;
                i++;
            } while (i < 80);
            uint workA = state[0];
            uint workB = state[1];
            uint workC = state[2];
            uint workD = state[3];
            uint workE = state[4];
            i = 0;
            // Steps 0..19 use the choice function, where each bit of workB picks the matching bit
            // of workC or workD.
            do {
                uint rotated = workA << 5 | workA >> 27;
                uint function = (workB & workC) | (~workB & workD);
                uint temp = rotated + function + workE + words[i] + RoundConstants[0];
                workE = workD;
                workD = workC;
                // workB rotated left by 30 (the same as right by 2) becomes the new workC; all
                // four stages shift the registers this way.
                workC = (workB << 30 | workB >> 2);
                workB = workA;
                workA = temp;
                i++;
            } while (i < 20);
            i = 20;
            // Steps 20..39 and 60..79 use the plain parity of B, C and D and differ only in their
            // round constant.
            do {
                uint rotated = workA << 5 | workA >> 27;
                uint function = workB ^ workC ^ workD;
                uint temp = rotated + function + workE + words[i] + RoundConstants[1];
                workE = workD;
                workD = workC;
                workC = (workB << 30 | workB >> 2);
                workB = workA;
                workA = temp;
                i++;
            } while (i < 40);
            i = 40;
            // Steps 40..59 use the majority function: a bit is set when at least two of B, C and D
            // have it set.
            do {
                uint rotated = workA << 5 | workA >> 27;
                uint function = (workB & workC) | (workB & workD) | (workC & workD);
                uint temp = rotated + function + workE + words[i] + RoundConstants[2];
                workE = workD;
                workD = workC;
                workC = (workB << 30 | workB >> 2);
                workB = workA;
                workA = temp;
                i++;
            } while (i < 60);
            i = 60;
            do {
                uint rotated = workA << 5 | workA >> 27;
                uint function = workB ^ workC ^ workD;
                uint temp = rotated + function + workE + words[i] + RoundConstants[3];
                workE = workD;
                workD = workC;
                workC = (workB << 30 | workB >> 2);
                workB = workA;
                workA = temp;
                i++;
            } while (i < 80);
            // Adds the working registers back into the chaining words, wrapping modulo 2^32
            // through uint arithmetic.
            state[0] += workA;
            state[1] += workB;
            state[2] += workC;
            state[3] += workD;
            state[4] += workE;
            this.bufferOffset = 0;
        }
        /// <summary>
        /// Appends the 0x80 marker and zeros so that offsets 56..63 are free for the bit count,
        /// then compresses; when the marker leaves less than 8 free bytes, an extra block is
        /// needed.
        /// </summary>
        private void Pad() {
            // With bufferOffset 56..63 the length no longer fits: at 60 the marker goes to 60,
            // 61..63 are zeroed, that block is compressed, and a new block of 56 zeros then
            // carries the length.
            if (this.bufferOffset > 55) {
                buffer[this.bufferOffset++] = 128;
                while (this.bufferOffset < 64) {
                    buffer[this.bufferOffset++] = 0;
                }
                this.ProcessBlock();
                while (this.bufferOffset < 56) {
                    buffer[this.bufferOffset++] = 0;
                }
            } else {
                buffer[this.bufferOffset++] = 128;
                while (this.bufferOffset < 56) {
                    buffer[this.bufferOffset++] = 0;
                }
            }
            // Stores the 64-bit bit count big-endian, high word first, in the last 8 bytes of the
            // block.
            buffer[56] = (byte)(bitCountHigh >> 24);
            buffer[57] = (byte)(bitCountHigh >> 16);
            buffer[58] = (byte)(bitCountHigh >> 8);
            buffer[59] = (byte)bitCountHigh;
            buffer[60] = (byte)(bitCountLow >> 24);
            buffer[61] = (byte)(bitCountLow >> 16);
            buffer[62] = (byte)(bitCountLow >> 8);
            buffer[63] = (byte)bitCountLow;
            this.ProcessBlock();
        }
        /// <summary>
        /// One additive constant per 20-step stage, indexed 0..3 by ProcessBlock.
        /// </summary>
        private static uint[] RoundConstants = new uint[]{1518500249u, 1859775393u, 2400959708u, 3395469782u};
    }
    /// <summary>
    /// Reuses all of Sha256Digest's block handling with different starting words; with DigestSize
    /// 224, HashFinal emits 28 bytes taken from hashValues[0..6].
    /// </summary>
    internal sealed class Sha224Digest : Sha256Digest {
        /// <summary>
        /// The base constructor's Initialize call already dispatches to this class's override, so
        /// the call here repeats the same reset with DigestSize now set to 224.
        /// </summary>
        public Sha224Digest() {
            DigestSize = 224;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha224Digest digest = new Sha224Digest();
            CopyStateTo(digest);
            return digest;
        }
        /// <summary>
        /// The base reset of counters and flags must run first, because it also writes all eight
        /// chaining words, which are then overwritten here.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            hashValues[0] = 3238371032u;
            hashValues[1] = 914150663u;
            hashValues[2] = 812702999u;
            hashValues[3] = 4144912697u;
            hashValues[4] = 4290775857u;
            hashValues[5] = 1750603025u;
            hashValues[6] = 1694076839u;
            hashValues[7] = 3204075428u;
        }
    }
    /// <summary>
    /// Eight 32-bit chaining words, a 64-byte block buffer and a 64-bit bit count; hashValues is
    /// protected so Sha224Digest can load its own starting words.
    /// </summary>
    internal class Sha256Digest : HashAlgorithmBase {
        private int bufferOffset;
        private const int BlockBytes = 64;
        private uint bitCountHigh;
        private uint bitCountLow;
        private bool finalized;
        /// <summary>
        /// Set once the 64-bit bit count wraps; after that HashCore reads no further input.
        /// </summary>
        private bool overflow;
        protected uint[] hashValues = new uint[8];
        private byte[] buffer = new byte[64];
        public Sha256Digest() {
            DigestSize = 256;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Copies every mutable field into an existing instance; the Clone methods create their own
        /// type first, so DigestSize comes from that type's constructor and is not copied here.
        /// </summary>
        protected void CopyStateTo(Sha256Digest target) {
            for (int i = 0; i < hashValues.Length; i++) {
                target.hashValues[i] = hashValues[i];
            }
            target.bufferOffset = bufferOffset;
            for (int j = 0; j < buffer.Length; j++) {
                target.buffer[j] = buffer[j];
            }
            target.bitCountHigh = bitCountHigh;
            target.bitCountLow = bitCountLow;
            target.finalized = finalized;
            target.overflow = overflow;
        }
        public virtual object Clone() {
            Sha256Digest digest = new Sha256Digest();
            CopyStateTo(digest);
            return digest;
        }
        public override void Initialize() {
            bitCountLow = 0u;
            bitCountHigh = 0u;
            bufferOffset = 0;
            hashValues[0] = 1779033703u;
            hashValues[1] = 3144134277u;
            hashValues[2] = 1013904242u;
            hashValues[3] = 2773480762u;
            hashValues[4] = 1359893119u;
            hashValues[5] = 2600822924u;
            hashValues[6] = 528734635u;
            hashValues[7] = 1541459225u;
            finalized = false;
            overflow = false;
        }
        /// <summary>
        /// Rotates right by bits; callers pass counts from 2 to 25.
        /// </summary>
        private uint RotateRight(uint value, int bits) {
            return value >> bits | value << 32 - bits;
        }
        /// <summary>
        /// The output length follows DigestSize: 256 gives 32 bytes from all eight words, 224 gives
        /// 28 bytes from the first seven.
        /// </summary>
        protected override byte[] HashFinal() {
            if (!finalized) {
                Pad();
                for (int i = 0; i < buffer.Length; i++) {
                    buffer[i] = 0;
                }
                bitCountLow = 0u;
                bitCountHigh = 0u;
                finalized = true;
            }
            HashBuffer = new byte[DigestSize / 8];
            for (int k = 0; k < HashBuffer.Length; k++) {
                // (3 - (k & 3)) << 3 is the shift in bits for a big-endian byte: for k = 6,
                // hashValues[1] is shifted right by 8.
                HashBuffer[k] = (byte)(hashValues[k >> 2] >> (3 - (k & 3) << 3));
            }
            return HashBuffer;
        }
        /// <summary>
        /// Takes input one byte at a time: each byte goes into the buffer, adds 8 to the bit count
        /// with a carry into bitCountHigh, and a full 64-byte buffer triggers ProcessBlock.
        /// </summary>
        protected override void HashCore(byte[] data, int offset, int count) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            while (true) {
                // Decrements count before testing it, so exactly count bytes are read and a count
                // of 0 reads nothing.
                int remaining = count - 1;
                count = remaining;
                if (remaining < 0 || overflow)
                    break;
                buffer[bufferOffset++] = data[offset++];
                bitCountLow += 8u;
                // bitCountLow only ever holds multiples of 8, so a wrap lands exactly on 0 and is
                // carried into bitCountHigh.
                if (bitCountLow == 0u) {
                    bitCountHigh += 1u;
                    if (bitCountHigh == 0u) {
                        overflow = true;
                    }
                }
                if (bufferOffset == 64) {
                    ProcessBlock();
                }
            }
        }
        /// <summary>
        /// Builds a fresh 64-word schedule for each block (BlockBytes doubles as its length), runs
        /// 64 rounds and resets bufferOffset to 0.
        /// </summary>
        private void ProcessBlock() {
            uint[] schedule = new uint[BlockBytes];
            for (int i = 0; i < 16; i++) {
                schedule[i] = (uint)(this.buffer[i * 4] << 24 & 4278190080L);
                schedule[i] |= (uint)this.buffer[i * 4 + 1] << 16 & 16711680u;
                schedule[i] |= (uint)this.buffer[i * 4 + 2] << 8 & 65280u;
                schedule[i] |= this.buffer[i * 4 + 3] & 255u;
            }
            for (int i = 16; i < 64; i++) {
                // Each later schedule word adds the word 16 back, the word 7 back and the
                // small-sigma mixes of the words 15 and 2 back, all modulo 2^32.
                uint sigma0 = RotateRight(schedule[i - 15], 7) ^ RotateRight(schedule[i - 15], 18) ^ schedule[i - 15] >> 3;
                uint sigma1 = RotateRight(schedule[i - 2], 17) ^ RotateRight(schedule[i - 2], 19) ^ schedule[i - 2] >> 10;
                schedule[i] = schedule[i - 16] + sigma0 + schedule[i - 7] + sigma1;
            }
            uint workA = hashValues[0];
            uint workB = hashValues[1];
            uint workC = hashValues[2];
            uint workD = hashValues[3];
            uint workE = hashValues[4];
            uint workF = hashValues[5];
            uint workG = hashValues[6];
            uint workH = hashValues[7];
            // Each round shifts the eight registers down by one place; only workA and workE
            // receive new values, built from temp1 and temp2.
            for (int i = 0; i < 64; i++) {
                uint sum0 = RotateRight(workA, 2) ^ RotateRight(workA, 13) ^ RotateRight(workA, 22);
                uint majority = (workA & workB) ^ (workA & workC) ^ (workB & workC);
                uint temp2 = sum0 + majority;
                uint sum1 = RotateRight(workE, 6) ^ RotateRight(workE, 11) ^ RotateRight(workE, 25);
                uint choice = (workE & workF) ^ (~workE & workG);
                uint temp1 = workH + sum1 + choice + roundConstants[i] + schedule[i];
                workH = workG;
                workG = workF;
                workF = workE;
                workE = workD + temp1;
                workD = workC;
                workC = workB;
                workB = workA;
                workA = temp1 + temp2;
            }
            hashValues[0] += workA;
            hashValues[1] += workB;
            hashValues[2] += workC;
            hashValues[3] += workD;
            hashValues[4] += workE;
            hashValues[5] += workF;
            hashValues[6] += workG;
            hashValues[7] += workH;
            bufferOffset = 0;
        }
        /// <summary>
        /// Same layout as the SHA-1 padding: 0x80 marker, zero fill to offset 56 and a big-endian
        /// 64-bit bit count at 56..63, with an extra block when bufferOffset is 56 or more.
        /// </summary>
        private void Pad() {
            if (bufferOffset > 55) {
                buffer[bufferOffset++] = 128;
                while (bufferOffset < BlockBytes) {
                    buffer[bufferOffset++] = 0;
                }
                ProcessBlock();
                while (bufferOffset < 56) {
                    buffer[bufferOffset++] = 0;
                }
            } else {
                buffer[bufferOffset++] = 128;
                while (bufferOffset < 56) {
                    buffer[bufferOffset++] = 0;
                }
            }
            buffer[56] = (byte)(bitCountHigh >> 24);
            buffer[57] = (byte)(bitCountHigh >> 16);
            buffer[58] = (byte)(bitCountHigh >> 8);
            buffer[59] = (byte)bitCountHigh;
            buffer[60] = (byte)(bitCountLow >> 24);
            buffer[61] = (byte)(bitCountLow >> 16);
            buffer[62] = (byte)(bitCountLow >> 8);
            buffer[63] = (byte)bitCountLow;
            ProcessBlock();
        }
        /// <summary>
        /// One constant per round, indexed 0..63; the array is public and static, so a write to it
        /// affects every instance.
        /// </summary>
        public static uint[] roundConstants = new uint[]{1116352408u, 1899447441u, 3049323471u, 3921009573u, 961987163u, 1508970993u, 2453635748u, 2870763221u, 3624381080u, 310598401u, 607225278u, 1426881987u, 1925078388u, 2162078206u, 2614888103u, 3248222580u, 3835390401u, 4022224774u, 264347078u, 604807628u, 770255983u, 1249150122u, 1555081692u, 1996064986u, 2554220882u, 2821834349u, 2952996808u, 3210313671u, 3336571891u, 3584528711u, 113926993u, 338241895u, 666307205u, 773529912u, 1294757372u, 1396182291u, 1695183700u, 1986661051u, 2177026350u, 2456956037u, 2730485921u, 2820302411u, 3259730800u, 3345764771u, 3516065817u, 3600352804u, 4094571909u, 275423344u, 430227734u, 506948616u, 659060556u, 883997877u, 958139571u, 1322822218u, 1537002063u, 1747873779u, 1955562222u, 2024104815u, 2227730452u, 2361852424u, 2428436474u, 2756734187u, 3204031479u, 3329325298u};
    }
    /// <summary>
    /// LongDigest with its own starting words and DigestSize 384, so HashFinal emits 48 bytes taken
    /// from hashValues[0..5].
    /// </summary>
    internal sealed class Sha384Digest : LongDigest {
        public Sha384Digest() {
            DigestSize = 384;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha384Digest digest = new Sha384Digest();
            CopyStateTo(digest);
            return digest;
        }
        /// <summary>
        /// The base reset runs first and sets counters, flags and words; the eight words are then
        /// replaced.
        /// </summary>
        public override void Initialize() {
            base.Initialize();
            hashValues[0] = 14680500436340154072uL;
            hashValues[1] = 7105036623409894663uL;
            hashValues[2] = 10473403895298186519uL;
            hashValues[3] = 1526699215303891257uL;
            hashValues[4] = 7436329637833083697uL;
            hashValues[5] = 10282925794625328401uL;
            hashValues[6] = 15784041429090275239uL;
            hashValues[7] = 5167115440072839076uL;
        }
    }
    /// <summary>
    /// Rate 144 is set after the KeccakDigest constructor has run with rate 72 and Version 1;
    /// Version stays 1 unless SetVersion(2) is called, and the output is 28 bytes read from lanes
    /// 0..17.
    /// </summary>
    internal sealed class Sha3224Digest : KeccakDigest {
        public Sha3224Digest() {
            DigestSize = 224;
            this.RateBytes = 144;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha3224Digest digest = new Sha3224Digest();
            CopyStateTo(digest);
            return digest;
        }
    }
    /// <summary>
    /// Same pattern with a rate of 136 and a 32-byte output.
    /// </summary>
    internal sealed class Sha3256Digest : KeccakDigest {
        public Sha3256Digest() {
            DigestSize = 256;
            this.RateBytes = 136;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha3256Digest digest = new Sha3256Digest();
            CopyStateTo(digest);
            return digest;
        }
    }
    /// <summary>
    /// Same pattern with a rate of 104 and a 48-byte output.
    /// </summary>
    internal sealed class Sha3384Digest : KeccakDigest {
        public Sha3384Digest() {
            DigestSize = 384;
            this.RateBytes = 104;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha3384Digest digest = new Sha3384Digest();
            CopyStateTo(digest);
            return digest;
        }
    }
    /// <summary>
    /// Sponge over a 5x5 lane array indexed state[x][y]: input waits in InputBuffer until RateBytes
    /// bytes are available, is XORed into the first RateBytes / 8 lanes and then permuted; the
    /// defaults give a 72-byte rate and a 64-byte output.
    /// </summary>
    internal class KeccakDigest : HashAlgorithmBase {
        /// <summary>
        /// Values accepted by SetVersion: 1 selects KeccakPadding and 2 selects Sha3Padding as the
        /// domain byte in ApplyPadding.
        /// </summary>
        protected const int VersionOne = 1;
        protected const int VersionTwo = 2;
        public const int LaneBits = 64;
        protected ulong[][] state;
        protected byte[] InputBuffer;
        /// <summary>
        /// Number of pending bytes in InputBuffer; HashCore keeps it below RateBytes.
        /// </summary>
        protected int bufferLength;
        /// <summary>
        /// Bytes absorbed per permutation; it must be a multiple of 8 so each absorbed byte falls
        /// inside a whole lane.
        /// </summary>
        protected int RateBytes;
        protected int Version;
        public KeccakDigest() {
            DigestSize = 512;
            this.RateBytes = 72;
            Version = 1;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Only 1 and 2 are accepted; any other value throws CodedException and leaves Version
        /// unchanged.
        /// </summary>
        public void SetVersion(int version) {
            if (version != 1 && version != 2) {
                throw new CodedException("Invalid version.");
            }
            Version = version;
        }
        /// <summary>
        /// Copies lanes, pending input, rate, output size and version into target; target must
        /// already hold allocated state and InputBuffer arrays, which its constructor's Initialize
        /// provides.
        /// </summary>
        protected void CopyStateTo(KeccakDigest target) {
            for (int i = 0; i < 5; i++) {
                for (int j = 0; j < 5; j++) {
                    target.state[i][j] = state[i][j];
                }
            }
            // Copies the whole 168-byte buffer, so bytes past bufferLength are copied as well.
            Array.Copy(InputBuffer, 0, target.InputBuffer, 0, InputBuffer.Length);
            target.bufferLength = bufferLength;
            target.RateBytes = RateBytes;
            target.DigestSize = DigestSize;
            target.Version = Version;
        }
        public virtual object Clone() {
            KeccakDigest digest = new KeccakDigest();
            CopyStateTo(digest);
            return digest;
        }
        /// <summary>
        /// Pads the pending bytes to one block, absorbs it and reads the output; state is not
        /// reset, so another HashFinal starts from the already-permuted lanes.
        /// </summary>
        protected override byte[] HashFinal() {
            byte[] padded = ApplyPadding(InputBuffer, bufferLength);
            AbsorbBlocks(padded, RateBytes);
            HashBuffer = new byte[DigestSize / 8];
            int position = 0;
            for (int i = 0; i < 5; i++) {
                for (int j = 0; j < 5; j++) {
                    // Only lanes inside the rate are read, with x running fastest: rate 136
                    // exposes lanes 0..16, i.e. up to 136 bytes, more than the 32 needed for 256
                    // bits.
                    if (j + 5 * i < RateBytes / 8) {
                        ulong lane = state[j][i];
                        // Each lane gives its bytes low byte first, the same order ReadLane uses
                        // to load them.
                        for (int k = 0; k < 8 && position < DigestSize / 8; k++) {
                            HashBuffer[position] = (byte)lane;
                            position++;
                            lane >>= 8;
                        }
                    }
                }
            }
            return HashBuffer;
        }
        /// <summary>
        /// Input that still fits below a full block is only appended; otherwise the pending block
        /// is completed and absorbed, whole blocks are absorbed straight from data, and the tail is
        /// kept for later.
        /// </summary>
        protected override void HashCore(byte[] data, int offset, int count) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            // With rate 136 and bufferLength 100, count 30 is appended (bufferLength 130); count
            // 300 uses 36 bytes to finish the block, absorbs 264 - 264 % 136 = 136 bytes more and
            // keeps the last 128.
            if (count < RateBytes - bufferLength) {
                Array.Copy(data, offset, InputBuffer, bufferLength, count);
                bufferLength += count;
                return;
            }
            int consumed = 0;
            if (bufferLength > 0) {
                consumed = RateBytes - bufferLength;
                Array.Copy(data, offset, InputBuffer, bufferLength, consumed);
                AbsorbBlocks(InputBuffer, RateBytes);
            }
            if (count - consumed >= RateBytes) {
                // Rounds the rest down to whole blocks so the multiple-of-rate check in
                // AbsorbBlocks passes.
                byte[] blocks = new byte[count - consumed - (count - consumed) % RateBytes];
                Array.Copy(data, offset + consumed, blocks, 0, blocks.Length);
                AbsorbBlocks(blocks, blocks.Length);
            }
            bufferLength = (count - consumed) % RateBytes;
            if (bufferLength > 0) {
                // The leftover bytes are the last bufferLength bytes of the input and move to the
                // front of InputBuffer.
                Array.Copy(data, offset + count - bufferLength, InputBuffer, 0, bufferLength);
            }
        }
        /// <summary>
        /// Replaces the lanes and input buffer with new zeroed arrays and drops pending bytes;
        /// RateBytes, DigestSize and Version are left as they were.
        /// </summary>
        public override void Initialize() {
            bufferLength = 0;
            state = new ulong[5][];
            int i = 0;
            while (i < state.Length) {
                state[i] = new ulong[5];
                i++;
            }
            // Sized 168 because that is the largest rate used here (Shake128); a larger RateBytes
            // would overflow this buffer.
            InputBuffer = new byte[168];
        }
        /// <summary>
        /// Pads length bytes to the next multiple of RateBytes with a domain byte just after the
        /// data and 0x80 in the last byte; since bufferLength is below RateBytes, the result is
        /// exactly one block, e.g. rate 136 and length 10 put the domain byte at 10 and 0x80 at
        /// 135.
        /// </summary>
        private byte[] ApplyPadding(byte[] data, int length) {
            int paddedLength = length + RateBytes - length % RateBytes;
            byte[] padded = new byte[paddedLength];
            Array.Copy(data, 0, padded, 0, length);
            // When just one byte of the block is left, domain bits and the final 0x80 share it:
            // 0x01 | 0x80 = 129 for Keccak. This branch writes the domain value chosen by Version.
            if (length % RateBytes > RateBytes - 2) {
                padded[length] = (byte)((Version == 2 ? Sha3Padding : KeccakPadding) | 128);
            } else {
                if (Version == 2) {
                    padded[length] = Sha3Padding;
                } else {
                    padded[length] = KeccakPadding;
                }
                padded[paddedLength - 1] = 128;
            }
            return padded;
        }
        /// <summary>
        /// XORs the first RateBytes / 8 lanes of each block into state in lane order x + 5y and
        /// permutes once per block; a length that is not a whole number of blocks throws before
        /// state changes.
        /// </summary>
        protected void AbsorbBlocks(byte[] data, int length) {
            if (length % RateBytes != 0) {
                throw new CodedException("The message size must be an integral multiple of the block size.");
            }
            int laneCount = RateBytes / 8;
            for (int block = 0; block < length / RateBytes; block++) {
                for (int y = 0; y < 5; y++) {
                    for (int x = 0; x < 5; x++) {
                        if (x + 5 * y < laneCount) {
                            // Lane x + 5y of block b starts at byte (b * laneCount + x + 5y) * 8;
                            // for rate 136 (17 lanes), lane 2 of block 1 starts at (17 + 2) * 8 =
                            // 152.
                            state[x][y] ^= ReadLane(data, (x + block * laneCount + 5 * y) * 8);
                        }
                    }
                }
                Permute(state);
            }
        }
        /// <summary>
        /// Assembles 8 bytes little-endian: data[offset] is the lowest byte and data[offset + 7]
        /// the highest.
        /// </summary>
        private static ulong ReadLane(byte[] data, int offset) {
            return (ulong)(data[offset + 7] & 255) << 56 | (ulong)(data[offset + 6] & 255) << 48 | (ulong)(data[offset + 5] & 255) << 40 | (ulong)(data[offset + 4] & 255) << 32 | (ulong)(data[offset + 3] & 255) << 24 | (ulong)(data[offset + 2] & 255) << 16 | (ulong)(data[offset + 1] & 255) << 8 | (ulong)(data[offset] & 255);
        }
        /// <summary>
        /// Runs 24 rounds in place, each with its own entry from RoundConstants.
        /// </summary>
        private static void Permute(ulong[][] lanes) {
            for (int i = 0; i < 24; i++) {
                Round(lanes, RoundConstants[i]);
            }
        }
        /// <summary>
        /// One in-place round: theta mixes column parities into every lane, rho and pi rotate each
        /// lane and move it into rotated, chi combines neighbouring lanes back into lanes, and iota
        /// XORs the round constant into lane (0, 0).
        /// </summary>
        private static void Round(ulong[][] lanes, ulong roundConstant) {
            ulong[] parity = new ulong[5];
            ulong[] theta = new ulong[5];
            ulong[][] rotated = new ulong[5][];
            int i = 0;
            while (i < 5) {
                rotated[i] = new ulong[5];
                i++;
            }
            int column = 0;
            while (column < 5) {
                // Parity of column x is the XOR of its five lanes.
                parity[column] = (((lanes[column][0] ^ lanes[column][1]) ^ lanes[column][2]) ^ lanes[column][3]) ^ lanes[column][4];
                column++;
            }
            int thetaIndex = 0;
            do {
                // (x + 4) % 5 stands for x - 1 without going negative; column x gets the parity of
                // column x - 1 XOR the parity of column x + 1 rotated left by one.
                theta[thetaIndex] = parity[(thetaIndex + 4) % 5] ^ (parity[(thetaIndex + 1) % 5] << 1 | parity[(thetaIndex + 1) % 5] >> 63);
                thetaIndex++;
            } while (thetaIndex < 5);
            int x = 0;
            do {
                int y = 0;
                while (y < 5) {
                    lanes[x][y] = lanes[x][y] ^ theta[x];
                    y++;
                }
                x++;
            } while (x < 5);
            int rhoX = 0;
            do {
                int y = 0;
                do {
                    // Lane (x, y) is rotated left by RotationOffsets[x][y] and stored at (y, 2x +
                    // 3y mod 5); for an offset of 0 the right shift is by 64, which C# masks to 0,
                    // so the lane is ORed with itself and stays unchanged.
                    rotated[y][Mod(2 * rhoX + 3 * y, 5)] = lanes[rhoX][y] << (int)RotationOffsets[rhoX][y] | lanes[rhoX][y] >> 64 - (int)RotationOffsets[rhoX][y];
                    y++;
                } while (y < 5);
                rhoX++;
            } while (rhoX < 5);
            int chiX = 0;
            do {
                int y = 0;
                while (y < 5) {
                    // Each lane is XORed with the AND of the inverted next lane and the lane two
                    // along in the same row; it reads only rotated, so writes into lanes do not
                    // disturb later steps.
                    lanes[chiX][y] = rotated[chiX][y] ^ (~rotated[Mod(chiX + 1, 5)][y] & rotated[Mod(chiX + 2, 5)][y]);
                    y++;
                }
                chiX++;
            } while (chiX < 5);
            lanes[0][0] = lanes[0][0] ^ roundConstant;
        }
        /// <summary>
        /// Returns a remainder in 0..modulus - 1 even for a negative value, so Mod(-3, 5) is 2;
        /// Round passes only non-negative values with modulus 5.
        /// </summary>
        private static int Mod(int value, int modulus) {
            if (modulus < 0) {
                return Mod(-value, -modulus);
            }
            int result = value % modulus;
            if (result < 0) {
                result += modulus;
            }
            return result;
        }
        /// <summary>
        /// Domain byte placed right after the data by ApplyPadding: this one for Version 1,
        /// Sha3Padding for Version 2.
        /// </summary>
        protected static byte KeccakPadding = 1;
        protected static byte Padding2 = 2;
        protected static byte Padding4 = 4;
        protected static byte Padding5 = 5;
        protected static byte Sha3Padding = 6;
        protected static byte Padding7 = 7;
        /// <summary>
        /// 24 round constants, indexed by round number in Permute.
        /// </summary>
        public static ulong[] RoundConstants = new ulong[]{1uL, 32898uL, 9223372036854808714uL, 9223372039002292224uL, 32907uL, 2147483649uL, 9223372039002292353uL, 9223372036854808585uL, 138uL, 136uL, 2147516425uL, 2147483658uL, 2147516555uL, 9223372036854775947uL, 9223372036854808713uL, 9223372036854808579uL, 9223372036854808578uL, 9223372036854775936uL, 32778uL, 9223372039002259466uL, 9223372039002292353uL, 9223372036854808704uL, 2147483649uL, 9223372039002292232uL};
        /// <summary>
        /// Rotation amounts indexed [x][y] as read by the rho step in Round.
        /// </summary>
        public static ulong[][] RotationOffsets = new ulong[][]{new ulong[]{0uL, 36uL, 3uL, 41uL, 18uL}, new ulong[]{1uL, 44uL, 10uL, 45uL, 2uL}, new ulong[]{62uL, 6uL, 43uL, 15uL, 61uL}, new ulong[]{28uL, 55uL, 25uL, 21uL, 56uL}, new ulong[]{27uL, 20uL, 39uL, 8uL, 14uL}};
    }
    /// <summary>
    /// 64-bit-word counterpart of Sha256Digest: 128-byte blocks, eight 64-bit chaining words, 80
    /// rounds and a 128-bit bit count split across two ulongs; subclasses change only DigestSize
    /// and the starting words.
    /// </summary>
    internal class LongDigest : HashAlgorithmBase {
        private int bufferOffset;
        private ulong bitCountHigh;
        private ulong bitCountLow;
        private bool finalized;
        private bool overflow;
        protected ulong[] hashValues = new ulong[8];
        private byte[] buffer = new byte[128];
        public LongDigest() {
            DigestSize = 512;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Copies every mutable field into target; DigestSize comes from target's own constructor.
        /// </summary>
        protected void CopyStateTo(LongDigest target) {
            for (int i = 0; i < hashValues.Length; i++) {
                target.hashValues[i] = hashValues[i];
            }
            target.bufferOffset = bufferOffset;
            for (int j = 0; j < buffer.Length; j++) {
                target.buffer[j] = buffer[j];
            }
            target.bitCountHigh = bitCountHigh;
            target.bitCountLow = bitCountLow;
            target.finalized = finalized;
            target.overflow = overflow;
        }
        public virtual object Clone() {
            LongDigest digest = new LongDigest();
            CopyStateTo(digest);
            return digest;
        }
        public override void Initialize() {
            bitCountLow = 0uL;
            bitCountHigh = 0uL;
            bufferOffset = 0;
            hashValues[0] = 7640891576956012808uL;
            hashValues[1] = 13503953896175478587uL;
            hashValues[2] = 4354685564936845355uL;
            hashValues[3] = 11912009170470909681uL;
            hashValues[4] = 5840696475078001361uL;
            hashValues[5] = 11170449401992604703uL;
            hashValues[6] = 2270897969802886507uL;
            hashValues[7] = 6620516959819538809uL;
            finalized = false;
            overflow = false;
        }
        /// <summary>
        /// Rotates right by bits; callers here pass counts from 1 to 61.
        /// </summary>
        private ulong RotateRight(ulong value, int bits) {
            return value >> bits | value << 64 - bits;
        }
        /// <summary>
        /// Writes eight big-endian bytes per word up to DigestSize / 8 bytes: 224 bits gives words
        /// 0..2 whole plus the top four bytes of word 3.
        /// </summary>
        protected override byte[] HashFinal() {
            if (!finalized) {
                Pad();
                for (int i = 0; i < buffer.Length; i++) {
                    buffer[i] = 0;
                }
                bitCountLow = 0uL;
                bitCountHigh = 0uL;
                finalized = true;
            }
            HashBuffer = new byte[DigestSize / 8];
            int index = 0;
            while (index < HashBuffer.Length) {
                // (7 - (index & 7)) << 3 picks the byte: index 9 reads hashValues[1] shifted right
                // by 48.
                HashBuffer[index] = (byte)(hashValues[index >> 3] >> (7 - (index & 7) << 3));
                index++;
            }
            return HashBuffer;
        }
        /// <summary>
        /// Same byte-at-a-time loop as Sha256Digest, with a 128-byte block.
        /// </summary>
        protected override void HashCore(byte[] data, int offset, int count) {
            if (data == null) {
                throw new ArgumentNullException("data");
            }
            while (true) {
                int remaining = count - 1;
                count = remaining;
                if (remaining < 0 || overflow)
                    break;
                buffer[bufferOffset++] = data[offset++];
                // bitCountLow rises in steps of 8 and wraps exactly to 0, carrying into
                // bitCountHigh; when both wrap, overflow stops further input.
                bitCountLow += 8uL;
                if (bitCountLow == 0uL) {
                    bitCountHigh += 1uL;
                    if (bitCountHigh == 0uL) {
                        overflow = true;
                    }
                }
                if (bufferOffset == 128) {
                    ProcessBlock();
                }
            }
        }
        /// <summary>
        /// Builds an 80-word schedule from 16 big-endian 64-bit words, runs 80 rounds and adds the
        /// registers back modulo 2^64.
        /// </summary>
        private void ProcessBlock() {
            ulong[] schedule = new ulong[80];
            for (int i = 0; i < 16; i++) {
                // buffer[i * 8] becomes the top byte; the last four bytes are shifted as int, and
                // their long masks clear the sign extension that a byte of 0x80 or more shifted
                // left by 24 would bring.
                schedule[i] = (ulong)buffer[i * 8] << 56 & 18374686479671623680uL;
                schedule[i] |= (ulong)buffer[i * 8 + 1] << 48 & 71776119061217280uL;
                schedule[i] |= (ulong)buffer[i * 8 + 2] << 40 & 280375465082880uL;
                schedule[i] |= (ulong)buffer[i * 8 + 3] << 32 & 1095216660480uL;
                schedule[i] |= (ulong)(buffer[i * 8 + 4] << 24 & 4278190080L);
                schedule[i] |= (ulong)(buffer[i * 8 + 5] << 16 & 16711680L);
                schedule[i] |= (ulong)(buffer[i * 8 + 6] << 8 & 65280L);
                schedule[i] |= (ulong)(buffer[i * 8 + 7] & 255L);
            }
            for (int i = 16; i < 80; i++) {
                ulong sigma0 = RotateRight(schedule[i - 15], 1) ^ RotateRight(schedule[i - 15], 8) ^ schedule[i - 15] >> 7;
                ulong sigma1 = RotateRight(schedule[i - 2], 19) ^ RotateRight(schedule[i - 2], 61) ^ schedule[i - 2] >> 6;
                schedule[i] = schedule[i - 16] + sigma0 + schedule[i - 7] + sigma1;
            }
            ulong workA = hashValues[0];
            ulong workB = hashValues[1];
            ulong workC = hashValues[2];
            ulong workD = hashValues[3];
            ulong workE = hashValues[4];
            ulong workF = hashValues[5];
            ulong workG = hashValues[6];
            ulong workH = hashValues[7];
            for (int i = 0; i < 80; i++) {
                ulong sum0 = RotateRight(workA, 28) ^ RotateRight(workA, 34) ^ RotateRight(workA, 39);
                ulong majority = (workA & workB) ^ (workA & workC) ^ (workB & workC);
                ulong temp2 = sum0 + majority;
                ulong sum1 = RotateRight(workE, 14) ^ RotateRight(workE, 18) ^ RotateRight(workE, 41);
                ulong choice = (workE & workF) ^ (~workE & workG);
                ulong temp1 = workH + sum1 + choice + roundConstants[i] + schedule[i];
                workH = workG;
                workG = workF;
                workF = workE;
                workE = workD + temp1;
                workD = workC;
                workC = workB;
                workB = workA;
                workA = temp1 + temp2;
            }
            hashValues[0] += workA;
            hashValues[1] += workB;
            hashValues[2] += workC;
            hashValues[3] += workD;
            hashValues[4] += workE;
            hashValues[5] += workF;
            hashValues[6] += workG;
            hashValues[7] += workH;
            bufferOffset = 0;
        }
        /// <summary>
        /// Marker and zero fill up to offset 112, then the 128-bit bit count big-endian at
        /// 112..127, high ulong first; bufferOffset 112 or more forces an extra block.
        /// </summary>
        private void Pad() {
            if (bufferOffset > 111) {
                buffer[bufferOffset++] = 128;
                while (bufferOffset < 128) {
                    buffer[bufferOffset++] = 0;
                }
                ProcessBlock();
                while (bufferOffset < 112) {
                    buffer[bufferOffset++] = 0;
                }
            } else {
                buffer[bufferOffset++] = 128;
                while (bufferOffset < 112) {
                    buffer[bufferOffset++] = 0;
                }
            }
            buffer[112] = (byte)(bitCountHigh >> 56);
            buffer[113] = (byte)(bitCountHigh >> 48);
            buffer[114] = (byte)(bitCountHigh >> 40);
            buffer[115] = (byte)(bitCountHigh >> 32);
            buffer[116] = (byte)(bitCountHigh >> 24);
            buffer[117] = (byte)(bitCountHigh >> 16);
            buffer[118] = (byte)(bitCountHigh >> 8);
            buffer[119] = (byte)bitCountHigh;
            buffer[120] = (byte)(bitCountLow >> 56);
            buffer[121] = (byte)(bitCountLow >> 48);
            buffer[122] = (byte)(bitCountLow >> 40);
            buffer[123] = (byte)(bitCountLow >> 32);
            buffer[124] = (byte)(bitCountLow >> 24);
            buffer[125] = (byte)(bitCountLow >> 16);
            buffer[126] = (byte)(bitCountLow >> 8);
            buffer[127] = (byte)bitCountLow;
            ProcessBlock();
        }
        /// <summary>
        /// One constant per round, indexed 0..79 by ProcessBlock.
        /// </summary>
        public static ulong[] roundConstants = new ulong[]{4794697086780616226uL, 8158064640168781261uL, 13096744586834688815uL, 16840607885511220156uL, 4131703408338449720uL, 6480981068601479193uL, 10538285296894168987uL, 12329834152419229976uL, 15566598209576043074uL, 1334009975649890238uL, 2608012711638119052uL, 6128411473006802146uL, 8268148722764581231uL, 9286055187155687089uL, 11230858885718282805uL, 13951009754708518548uL, 16472876342353939154uL, 17275323862435702243uL, 1135362057144423861uL, 2597628984639134821uL, 3308224258029322869uL, 5365058923640841347uL, 6679025012923562964uL, 8573033837759648693uL, 10970295158949994411uL, 12119686244451234320uL, 12683024718118986047uL, 13788192230050041572uL, 14330467153632333762uL, 15395433587784984357uL, 489312712824947311uL, 1452737877330783856uL, 2861767655752347644uL, 3322285676063803686uL, 5560940570517711597uL, 5996557281743188959uL, 7280758554555802590uL, 8532644243296465576uL, 9350256976987008742uL, 10552545826968843579uL, 11727347734174303076uL, 12113106623233404929uL, 14000437183269869457uL, 14369950271660146224uL, 15101387698204529176uL, 15463397548674623760uL, 17586052441742319658uL, 1182934255886127544uL, 1847814050463011016uL, 2177327727835720531uL, 2830643537854262169uL, 3796741975233480872uL, 4115178125766777443uL, 5681478168544905931uL, 6601373596472566643uL, 7507060721942968483uL, 8399075790359081724uL, 8693463985226723168uL, 9568029438360202098uL, 10144078919501101548uL, 10430055236837252648uL, 11840083180663258601uL, 13761210420658862357uL, 14299343276471374635uL, 14566680578165727644uL, 15097957966210449927uL, 16922976911328602910uL, 17689382322260857208uL, 500013540394364858uL, 748580250866718886uL, 1242879168328830382uL, 1977374033974150939uL, 2944078676154940804uL, 3659926193048069267uL, 4368137639120453308uL, 4836135668995329356uL, 5532061633213252278uL, 6448918945643986474uL, 6902733635092675308uL, 7801388544844847127uL};
    }
    /// <summary>
    /// LongDigest with its own starting words, truncated by HashFinal to 28 bytes.
    /// </summary>
    internal sealed class Sha512224Digest : LongDigest {
        public Sha512224Digest() {
            DigestSize = 224;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha512224Digest digest = new Sha512224Digest();
            CopyStateTo(digest);
            return digest;
        }
        public override void Initialize() {
            base.Initialize();
            hashValues[0] = 10105294471447203234uL;
            hashValues[1] = 8350123849800275158uL;
            hashValues[2] = 2160240930085379202uL;
            hashValues[3] = 7466358040605728719uL;
            hashValues[4] = 1111592415079452072uL;
            hashValues[5] = 8638871050018654530uL;
            hashValues[6] = 4583966954114332360uL;
            hashValues[7] = 1230299281376055969uL;
        }
    }
    /// <summary>
    /// LongDigest with its own starting words, truncated by HashFinal to 32 bytes.
    /// </summary>
    internal sealed class Sha512256Digest : LongDigest {
        public Sha512256Digest() {
            DigestSize = 256;
            try {
                Initialize();
            } catch (Exception) {
            }
        }
        public override object Clone() {
            Sha512256Digest digest = new Sha512256Digest();
            CopyStateTo(digest);
            return digest;
        }
        public override void Initialize() {
            base.Initialize();
            hashValues[0] = 2463787394917988140uL;
            hashValues[1] = 11481187982095705282uL;
            hashValues[2] = 2563595384472711505uL;
            hashValues[3] = 10824532655140301501uL;
            hashValues[4] = 10819967247969091555uL;
            hashValues[5] = 13717434660681038226uL;
            hashValues[6] = 3098927326965381290uL;
            hashValues[7] = 1060366662362279074uL;
        }
    }
    /// <summary>
    /// Rate 168 with a default 256-bit output; the base constructors already ran Initialize, which
    /// does not read RateBytes, so changing the rate afterwards needs no second call.
    /// </summary>
    internal sealed class Shake128Digest : ShakeDigest {
        public Shake128Digest() {
            DigestSize = 256;
            this.RateBytes = 168;
            SecurityBits = 128;
        }
    }
    /// <summary>
    /// Rate 136 with a default 512-bit output.
    /// </summary>
    internal sealed class Shake256Digest : ShakeDigest {
        public Shake256Digest() {
            DigestSize = 512;
            this.RateBytes = 136;
            SecurityBits = 256;
        }
    }
    /// <summary>
    /// Output length comes from DigestSize, which SetOutputLength can change; HashFinal keeps
    /// permuting and reading rate-sized output until that many bytes exist.
    /// </summary>
    internal class ShakeDigest : KeccakDigest {
        protected int SecurityBits = 256;
        public ShakeDigest() {
            DigestSize = 512;
            this.RateBytes = 136;
        }
        /// <summary>
        /// DigestSize is in bits and HashFinal emits DigestSize / 8 bytes, so 100 gives 12 bytes.
        /// </summary>
        public void SetOutputLength(int bits) {
            DigestSize = bits;
        }
        /// <summary>
        /// Activator.CreateInstance on the runtime type makes a Shake128Digest clone as
        /// Shake128Digest through its parameterless constructor; state, rate, output size and
        /// SecurityBits are then copied over it.
        /// </summary>
        public override object Clone() {
            ShakeDigest digest = (ShakeDigest)Activator.CreateInstance(GetType());
            CopyStateTo(digest);
            digest.SecurityBits = SecurityBits;
            return digest;
        }
        /// <summary>
        /// The first pass absorbs the padded final block; each later pass absorbs a zero block,
        /// which leaves the lanes unchanged and only permutes, then reads the next RateBytes bytes.
        /// With rate 136 and 2000 bits, the 250 bytes come as 136 then 114.
        /// </summary>
        protected override byte[] HashFinal() {
            byte[] block = ApplyShakePadding(InputBuffer, bufferLength);
            HashBuffer = new byte[DigestSize / 8];
            int position = 0;
            while (position < DigestSize / 8) {
                AbsorbBlocks(block, RateBytes);
                for (int i = 0; i < 5; i++) {
                    for (int j = 0; j < 5; j++) {
                        if (j + 5 * i < RateBytes / 8) {
                            ulong lane = state[j][i];
                            for (int k = 0; k < 8 && position < DigestSize / 8; k++) {
                                HashBuffer[position] = (byte)lane;
                                position++;
                                lane >>= 8;
                            }
                        }
                    }
                }
                block = new byte[RateBytes];
            }
            return HashBuffer;
        }
        /// <summary>
        /// Writes 0x1F right after the data and XORs 0x80 into byte RateBytes - 1; with length
        /// below RateBytes both land in one block, and for length RateBytes - 1 they combine into
        /// 0x9F.
        /// </summary>
        private byte[] ApplyShakePadding(byte[] data, int length) {
            byte[] padded = new byte[length + RateBytes - length % RateBytes];
            Array.Copy(data, 0, padded, 0, length);
            padded[length] = 31;
            padded[RateBytes - 1] ^= 128;
            return padded;
        }
    }
    /// <summary>
    /// Walks current, current + step, ... up to upperBound in windows of at most MaxSieveSize
    /// terms, marks terms divisible by a small prime, and hands out the unmarked terms in order.
    /// </summary>
    internal sealed class PrimeCandidateGenerator {
        /// <summary>
        /// Length of smallPrimes; BuildSieve reads all SmallPrimeCount entries, so
        /// GenerateSmallPrimes has to fill exactly that many.
        /// </summary>
        private const int SmallPrimeCount = 3511;
        private const int MaxSmallPrime = 32719;
        private const int MaxSieveSize = 32768;
        private BigNumber2 current;
        private BigNumber2 upperBound;
        private BigNumber2 step;
        /// <summary>
        /// Slot in sieve of the next term to test; slot i stands for current + i * step.
        /// </summary>
        private int sieveIndex;
        private int[] smallPrimes;
        /// <summary>
        /// true marks a window term found divisible by a small prime.
        /// </summary>
        private bool[] sieve;
        /// <summary>
        /// The fields must be set before BuildSieve, which reads current, upperBound, step and the
        /// prime table.
        /// </summary>
        public PrimeCandidateGenerator(BigNumber2 start, BigNumber2 limit, BigNumber2 step) {
            smallPrimes = new int[SmallPrimeCount];
            current = start;
            upperBound = limit;
            this.step = step;
            sieveIndex = 0;
            GenerateSmallPrimes();
            BuildSieve();
        }
        /// <summary>
        /// Stores 1 at index 0, then keeps each odd number from 3 to MaxSmallPrime that none of the
        /// earlier primes at indices 1..divisorLimit - 1 divides; the cap of 54 only works while
        /// the largest tested prime squared is above MaxSmallPrime.
        /// </summary>
        private void GenerateSmallPrimes() {
            int divisorLimit = 1;
            int count = 0;
            int k = 0;
            smallPrimes[count++] = 1;
            int candidate = 3;
            while (candidate <= MaxSmallPrime) {
                k = 1;
                while (k < divisorLimit) {
                    if (candidate % smallPrimes[k] == 0) {
                        break;
                    }
                    k++;
                }
                if (k == divisorLimit) {
                    smallPrimes[count] = candidate;
                    divisorLimit = ((count < 54) ? count : 54);
                    count++;
                }
                candidate += 2;
            }
        }
        /// <summary>
        /// Returns current + i * step for the first unmarked slot i at or after sieveIndex and
        /// moves sieveIndex past it: with current 101, step 2 and slot 3 first unmarked, it returns
        /// 107 and sieveIndex becomes 4.
        /// </summary>
        public BigNumber2 NextCandidate() {
            int i = sieveIndex;
            for (; i < sieve.Length; i++) {
                if (!sieve[i]) {
                    break;
                }
            }
            sieveIndex = i;
            // When the window is exhausted, current advances by sieve.Length steps and a new
            // window is sieved; null is returned once current is past upperBound.
            if (sieveIndex == sieve.Length) {
                current = current.Add(step.Multiply(BigNumber2.ValueOf(sieve.Length)));
                if (current.CompareTo(upperBound) > 0) {
                    return null;
                }
                sieveIndex = 0;
                BuildSieve();
                return NextCandidate();
            }
            sieveIndex++;
            return current.Add(step.Multiply(BigNumber2.ValueOf(sieveIndex - 1)));
        }
        private void BuildSieve() {
            if (step.Equals(0)) {
                throw new CryptoException("m_Step should not be ZERO.");
            }
            // The window holds the terms from current to upperBound inclusive, capped at
            // MaxSieveSize: current 101, upperBound 151 and step 2 give 50 / 2 + 1 = 26 slots, so
            // no returned term exceeds upperBound.
            int size = upperBound.Subtract(current).Divide(step).Add(BigNumber2.One).IntValue();
            size = ((size < MaxSieveSize) ? size : MaxSieveSize);
            sieve = new bool[size];
            int i = 0;
            while (i < SmallPrimeCount) {
                // The inverse of step modulo the small prime lets MarkMultiples solve for the
                // first slot whose term that prime divides.
                BigNumber2 stepInverse = step.ModInverse(BigNumber2.ValueOf(smallPrimes[i]));
                MarkMultiples(sieve, smallPrimes[i], current, step, stepInverse.IntValue());
                i++;
            }
        }
        private void MarkMultiples(bool[] marks, int prime, BigNumber2 start, BigNumber2 stepSize, int inverse) {
            // A zero inverse from ModInverse means step shares a factor with prime, so no fixed residue
            // class exists and nothing is marked.
            if (inverse > 0) {
                BigNumber2 remainder = start.Mod(BigNumber2.ValueOf(prime));
                // Solves current + index * step ≡ 0 (mod prime) as index = (-current) * step^-1
                // mod prime; for current 101, step 2 and prime 3: 101 mod 3 = 2, the inverse is 2,
                // index = (3 - 2) * 2 % 3 = 2, and 101 + 2 * 2 = 105 is divisible by 3.
                int index = (prime - remainder.IntValue()) * inverse % prime;
                // When current fits in one 32-bit word and the first hit is the prime itself, that
                // term is prime, so marking starts one period later and the prime stays a
                // candidate.
                if ((start.BitLength() + 31) / 32 <= 1 && start.Add(stepSize.Multiply(BigNumber2.ValueOf(index))).IntValue() == prime) {
                    index += prime;
                }
                // Marks every prime-th slot from the first hit to the end of the window.
                while (index < sieve.Length) {
                    marks[index] = true;
                    index += prime;
                }
            }
        }
    }
}
