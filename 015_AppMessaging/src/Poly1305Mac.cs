/*
 * Computes a Poly1305 authenticator over a byte stream. SetKey loads and clamps the r half of the
 * key and keeps the s half. Update and FinalBlock pass data through ProcessInput, which sends
 * whole 16-byte blocks to ProcessBlocks and holds up to 15 leftover bytes in buffer between calls.
 * ProcessBlocks adds each block into the accumulator h and multiplies it by r modulo 2^130-5.
 * Finish absorbs the padded tail, reduces h fully, adds s, stores the 16-byte tag, and clears h
 * and the buffer so the same key can authenticate another message.
 */
namespace App.Messaging {
    using System;

    /// <remarks>
    /// Poly1305 message authentication code.
    /// </remarks>

    internal sealed class Poly1305Mac {
        private const int BlockSize = 16;
        private const int CarryShift = 31;
        private const int KeySizeBits = 128;
        /// <summary>
        /// The s half of the key as four little-endian words. It is added only once, at the end,
        /// modulo 2^128.
        /// </summary>
        private uint[] sKey = new uint[4];
        private uint[] rKey = new uint[4];
        /// <summary>
        /// Accumulator limbs of 32 bits each. h[4] holds bits 128 and up, and is kept to two or
        /// three bits after each block's reduction.
        /// </summary>
        private uint[] h = new uint[5];
        private byte[] buffer = new byte[16];
        /// <summary>
        /// Number of pending bytes in buffer, from 0 to 15 between calls.
        /// </summary>
        private int bufferLength;
        private byte[] tag = new byte[0];

        public int GetKeySize() {
            return KeySizeBits;
        }

        public byte[] GetTag() {
            return tag;
        }

        /// <returns>exact copy of this digest</returns>
        public object Clone() {
            Poly1305Mac other = new Poly1305Mac();

            // Copies the keys, the accumulator and the pending bytes so the copy can carry on with
            // the same message independently.
            ArrayUtil.Copy(sKey, 0, other.sKey, 0, sKey.Length);
            ArrayUtil.Copy(rKey, 0, other.rKey, 0, rKey.Length);
            ArrayUtil.Copy(h, 0, other.h, 0, h.Length);
            ArrayUtil.Copy(buffer, 0, other.buffer, 0, buffer.Length);
            other.bufferLength = bufferLength;
            return other;
        }

        /// <remarks>
        /// Initialises the Poly1305 MAC.
        /// expects 32 bytes of key: 16 bytes of r, and 16 bytes of s
        /// </remarks>
        public void SetKey(byte[] key) {
            // Reads key bytes 0 to 15 as r and bytes 16 to 31 as s. A key shorter than 32 bytes
            // throws on indexing.
            LoadWords(key, 0, BlockSize, rKey);
            LoadWords(key, BlockSize, BlockSize, sKey);

            ClampR();
        }

        public void Reset() {
            // Clears only the message state. The key stays loaded.
            bufferLength = 0;
            for (int i = 0; i < h.Length; i++)
                h[i] = 0;
        }

        /// <returns>length of input</returns>
        public int Update(byte[] data, int offset, int length) {
            ProcessInput(data, offset, length);

            return length;
        }

        public void FinalBlock(byte[] data, int offset, int length) {
            ProcessInput(data, offset, length);

            tag = Finish();
        }

        private void ProcessInput(byte[] data, int offset, int length) {
            if (data == null)
                throw new ArgumentNullException("data");

            int n;
            // Tops up a partly filled buffer first. Example: bufferLength 10 and length 20 take 6
            // bytes to finish one block, leaving 14 bytes.
            if (bufferLength > 0) {
                n = BlockSize - bufferLength;
                if (length >= n) {
                    ArrayUtil.Copy(data, offset, buffer, bufferLength, n);
                    ProcessBlocks(buffer, BlockSize, 0, 1);
                    offset += n;
                    length -= n;
                } else {
                    ArrayUtil.Copy(data, offset, buffer, bufferLength, length);
                    bufferLength += length;
                    return;
                }
            }

            // Continuing that example, n = 14 and length becomes 0, so no direct blocks are
            // processed and 14 bytes are buffered.
            n = length % BlockSize;        // bytes leftover that less than 16
            length -= n;

            if (length >= BlockSize) {
                ProcessBlocks(data, length, offset, 1);
                offset += length;
            }

            if (n > 0) {
                ArrayUtil.Copy(data, offset, buffer, 0, n);
            }

            bufferLength = n;
        }

        private byte[] Finish() {
            uint[] g = new uint[5];
            uint mask;
            ulong f;

            if (bufferLength > 0) {
                // The partial block gets an explicit 0x01 byte after the data, then zeros. It is
                // processed with padBit 0 because the marker already sits inside the 128 bits.
                buffer[bufferLength++] = 0x01;
                for (int i = bufferLength; i < BlockSize; ++i) {
                    buffer[i] = 0x00;
                }
                ProcessBlocks(buffer, BlockSize, 0, 0);
            }

            // g = h + 5. It reaches 2^130 exactly when h is at least p = 2^130 - 5, and then its
            // low 128 bits equal h - p.
            g[0] = (uint) (f = (h[0] & 0xffffffffUL) + 5);
            g[1] = (uint) (f = (h[1] & 0xffffffffUL) + (f >> 32));
            g[2] = (uint) (f = (h[2] & 0xffffffffUL) + (f >> 32));
            g[3] = (uint) (f = (h[3] & 0xffffffffUL) + (f >> 32));
            g[4] = (uint) (h[4] + (f >> 32));

            // mask becomes all ones when g carried into bit 130, and zero otherwise. This picks g
            // or h without branching.
            mask = (uint) - (int) (g[4] >> 2);
            g[0] &= mask;
            g[1] &= mask;
            g[2] &= mask;
            g[3] &= mask;

            mask = ~mask;
            h[0] = (h[0] & mask) | g[0];
            h[1] = (h[1] & mask) | g[1];
            h[2] = (h[2] & mask) | g[2];
            h[3] = (h[3] & mask) | g[3];

            // Adds s with carries and drops the final carry, so the tag is (h + s) mod 2^128.
            h[0] = (uint) (f = (h[0] & 0xffffffffUL) + (sKey[0] & 0xffffffffUL));
            h[1] = (uint) (f = (h[1] & 0xffffffffUL) + (f >> 32) + (sKey[1] & 0xffffffffUL));
            h[2] = (uint) (f = (h[2] & 0xffffffffUL) + (f >> 32) + (sKey[2] & 0xffffffffUL));
            h[3] = (uint) (f = (h[3] & 0xffffffffUL) + (f >> 32) + (sKey[3] & 0xffffffffUL));

            // Serialises only h[0..3]. Bits at 2^128 and above are discarded.
            tag = ToBytes(h);

            // Wiping here lets the next message start fresh under the same key without calling
            // Reset.
            h[0] = h[1] = h[2] = h[3] = h[4] = 0;
            bufferLength = 0;

            return tag;
        }

        private byte[] ToBytes(uint[] words) {
            uint i, j;
            byte[] bs = new byte[BlockSize];
            i = 0;
            j = 0;
            while (j < 16) {
                bs[j++] = (byte) ((words[i] >> 0) & 0xff);
                bs[j++] = (byte) ((words[i] >> 8) & 0xff);
                bs[j++] = (byte) ((words[i] >> 16) & 0xff);
                bs[j++] = (byte) ((words[i] >> 24) & 0xff);
                i += 1;
            }

            return bs;
        }

        private void LoadWords(byte[] bs, int offset, int length, uint[] words) {
            length += offset;
            int k = 0;
            for (int pos = offset; pos < length;) {
                // Builds each word little-endian from four bytes. length must therefore be a
                // multiple of 4.
                words[k] = (((uint) bs[pos++] << 0) & 0x000000ff) | (((uint) bs[pos++] << 8) & 0x0000ff00) | (((uint) bs[pos++] << 16) & 0x00ff0000) | (((uint) bs[pos++] << 24) & 0xff000000);
                k += 1;
            }
        }

        private void ClampR() {
            // Clears the top four bits of every word and the low two bits of words 1 to 3. Those
            // low zeros make the 5/4 multipliers below exact.
            rKey[0] &= 0x0fffffff;
            rKey[1] &= 0x0ffffffc;
            rKey[2] &= 0x0ffffffc;
            rKey[3] &= 0x0ffffffc;
        }

        private void ProcessBlocks(byte[] bs, int length, int offset, uint padBit) {
            uint hPlus, iPlus, jPlus;

            // Because 2^130 ≡ 5 mod p, a product landing at 2^128 or above wraps back multiplied
            // by 5/4. hPlus = r1 + r1/4 = 5·r1/4, which is exact only because r1 is a multiple of
            // 4.
            hPlus = rKey[1] + (rKey[1] >> 2);
            iPlus = rKey[2] + (rKey[2] >> 2);
            jPlus = rKey[3] + (rKey[3] >> 2);
            while (length >= 16) {
                uint r = (uint) ((bs[offset++] & 0xff) | ((bs[offset++] << 8) & 0xff00) | ((bs[offset++] << 16) & 0xff0000)) | (((uint) bs[offset++] << 24) & 0xff000000);
                ulong c = ((h[0] & 0xffffffffUL) + r);
                h[0] = (uint) c;
                r = (uint) ((bs[offset++] & 0xff) | ((bs[offset++] << 8) & 0xff00) | ((bs[offset++] << 16) & 0xff0000)) | (((uint) bs[offset++] << 24) & 0xff000000);
                ulong d = ((h[1] & 0xffffffffUL) + (c >> 32) + r);
                h[1] = (uint) d;
                r = (uint) ((bs[offset++] & 0xff) | ((bs[offset++] << 8) & 0xff00) | ((bs[offset++] << 16) & 0xff0000)) | (((uint) bs[offset++] << 24) & 0xff000000);
                ulong e = ((h[2] & 0xffffffffUL) + (d >> 32) + r);
                h[2] = (uint) e;
                r = (uint) ((bs[offset++] & 0xff) | ((bs[offset++] << 8) & 0xff00) | ((bs[offset++] << 16) & 0xff0000)) | (((uint) bs[offset++] << 24) & 0xff000000);
                ulong f = ((h[3] & 0xffffffffUL) + (e >> 32) + r);
                h[3] = (uint) f;
                // padBit adds 2^128 for full blocks, acting as the implicit 0x01 byte after 16
                // data bytes.
                h[4] += (uint) (f >> 32) + padBit;

                // Schoolbook multiply of h by r in four column sums. The cross terms at or above
                // 2^128 use the 5/4 multipliers, so every column fits the same 32-bit position
                // range.
                c = (h[0] & 0xffffffffUL) * rKey[0] + (h[1] & 0xffffffffUL) * jPlus + (h[2] & 0xffffffffUL) * iPlus + (h[3] & 0xffffffffUL) * hPlus;
                d = (h[0] & 0xffffffffUL) * rKey[1] + (h[1] & 0xffffffffUL) * rKey[0] + (h[2] & 0xffffffffUL) * jPlus + (h[3] & 0xffffffffUL) * iPlus + (ulong) h[4] * hPlus;
                e = (h[0] & 0xffffffffUL) * rKey[2] + (h[1] & 0xffffffffUL) * rKey[1] + (h[2] & 0xffffffffUL) * rKey[0] + (h[3] & 0xffffffffUL) * jPlus + (ulong) h[4] * iPlus;
                f = (h[0] & 0xffffffffUL) * rKey[3] + (h[1] & 0xffffffffUL) * rKey[2] + (h[2] & 0xffffffffUL) * rKey[1] + (h[3] & 0xffffffffUL) * rKey[0] + (ulong) h[4] * jPlus;
                // The top limb times r0 is small because h[4] is small after the previous
                // reduction.
                h[4] = h[4] * rKey[0];

                h[0] = (uint) c;
                d += (c >> 32);
                h[1] = (uint) d;
                e += (d >> 32);
                h[2] = (uint) e;
                f += (e >> 32);
                h[3] = (uint) f;
                h[4] += (uint) (f >> 32);

                // Equals 5·(h[4] >> 2), because h[4] & ~3 is 4·(h[4] >> 2). Example: h[4] = 13
                // gives u = 3 + 12 = 15, and h[4] becomes 1.
                uint u = (h[4] >> 2) + (uint) (h[4] & ~3UL);
                h[4] &= 0x00000003;

                h[0] += u;
                // Yields 1 exactly when the preceding addition wrapped below u, and 0 otherwise.
                // CarryShift moves that top bit to bit 0 without a branch.
                u = (h[0] ^ ((h[0] ^ u) | ((h[0] - u) ^ u))) >> CarryShift;
                h[1] += u;
                u = (h[1] ^ ((h[1] ^ u) | ((h[1] - u) ^ u))) >> CarryShift;
                h[2] += u;
                u = (h[2] ^ ((h[2] ^ u) | ((h[2] - u) ^ u))) >> CarryShift;
                h[3] += u;
                u = (h[3] ^ ((h[3] ^ u) | ((h[3] - u) ^ u))) >> CarryShift;
                h[4] += u;

                length -= 16;
            }
        }
    }
}
