/*
 * Computes MD4 digests as a .NET HashAlgorithm. Initialize loads the four starting state words.
 * HashCore copies input into a 64-byte buffer and runs ProcessBlock each time the buffer fills.
 * HashFinal pads the tail, appends the message length in bits and emits the 16-byte little-endian
 * digest. These methods share the state, buffer, bufferPosition and byteCount fields, so calls
 * must follow the base class order of Initialize, HashCore any number of times, then HashFinal
 * once; HashFinal zeroes the state, so Initialize must run again before reuse.
 */
using System;
using System.Drawing;
using nsoftware.IPWorksSSH;
using nsoftware.IPWorks;
using MelmeTro.core;
using MelmeTro.Formatters;
using System.Security.AccessControl;
using System.Data.SqlTypes;
using System.Linq.Expressions;
using System.Dynamic;
using System.Management;
using Microsoft.Win32;
using System.Runtime;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Collections.Concurrent;
using EvdeFen.Sql;
using Community.CsharpSqlite.SQLiteClient;
namespace DataAccess
{
    internal sealed class Md4HashAlgorithm : System.Security.Cryptography.HashAlgorithm
    {
        /// <summary>
        /// Chaining words a, b, c and d, carried from one 64-byte block to the next.
        /// </summary>
        private uint[] state = new uint[(4)];
        /// <summary>
        /// Holds the partial block; bufferPosition counts its filled bytes, from 0 to 64.
        /// </summary>
        private byte[] buffer = new byte[(64)];
        /// <summary>
        /// The current block decoded into sixteen 32-bit little-endian words.
        /// </summary>
        private uint[] block = new uint[(16)];
        int bufferPosition = 0;
        /// <summary>
        /// Total bytes fed in so far, turned into a bit count only during HashFinal.
        /// </summary>
        private long byteCount = 0;
        public Md4HashAlgorithm()
        {
            // 128 bits matches the 16-byte array that HashFinal returns.
            HashSizeValue = 128;
            toupper.Apply<HashAlgorithm>(this, 810, '̮');
        }
        public override void Initialize()
        {
            // Resetting the counters discards any partial block left from an earlier, unfinished
            // hash.
            bufferPosition = 0;
            byteCount = 0;
            // The standard MD4 starting chaining values.
            state[0] = 1732584193;
            state[1] = 4023233417;
            state[2] = 2562383102;
            state[3] = 271733878;
        }
        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            // Consumes the input in pieces: each pass copies count bytes into the free part of the
            // buffer and advances every cursor by the same amount.
            while (cbSize > 0)
            {
                int count = TableBuilder.ComputeSlot(cbSize, 64 - bufferPosition, 911, 'Ϯ');
                ByteArrayBridge.CopyBlock<Array, Array>(array, ibStart, buffer, bufferPosition, count, 518, 577);
                cbSize -= count;
                ibStart += count;
                byteCount += count;
                bufferPosition += count;
                // Only a full 64-byte block is compressed; leftover bytes stay buffered for the
                // next HashCore call or for HashFinal.
                if (bufferPosition == 64)
                {
                    ProcessBlock();
                    bufferPosition = 0;
                }
            }
        }
        protected override byte[] HashFinal()
        {
            // The 0x80 marker byte always follows the data. With 55 bytes buffered, the marker
            // lands at 55 and the length fills 56..63 of the same block. With 56 bytes buffered,
            // the position becomes 57, so this block is zero-filled and compressed, and the length
            // goes into a fresh block of zeros.
            buffer[bufferPosition++] = 128;
            if (bufferPosition > 56)
            {
                while (bufferPosition < 64)
                {
                    buffer[bufferPosition++] = 0;
                }
                ProcessBlock();
                bufferPosition = 0;
            }
            while (bufferPosition < 56)
            {
                buffer[bufferPosition++] = 0;
            }
            // MD4 appends the length in bits, not bytes.
            byteCount *= 8;
            // This loop runs exactly twice, writing the 64-bit count low half first into bytes 56
            // to 63.
            while (bufferPosition < 64)
            {
                buffer[bufferPosition++] = (byte)byteCount;
                buffer[bufferPosition++] = (byte)(byteCount >> 8);
                buffer[bufferPosition++] = (byte)(byteCount >> 16);
                buffer[bufferPosition++] = (byte)(byteCount >> 24);
                byteCount >>= 32;
            }
            ProcessBlock();
            HashValue = new byte[16];
            // Each state word is written low byte first, giving a[0..3], b, c, d; the state is
            // cleared as it is copied out.
            for (int i = 0, j = 0; i < 4; i++)
            {
                HashValue[j++] = (byte)(state[i]);
                HashValue[j++] = (byte)(state[i] >> 8);
                HashValue[j++] = (byte)(state[i] >> 16);
                HashValue[j++] = (byte)(state[i] >> 24);
                state[i] = 0;
            }
            return HashValue;
        }
        /// <summary>
        /// Compresses one 64-byte block into the state using three rounds of sixteen steps. Each
        /// rotate is written as a pair of shifts whose counts sum to 32, and uint additions wrap
        /// modulo 2^32.
        /// </summary>
        private void ProcessBlock()
        {
            int i = 0, j = 0;
            for (; i < 16; i++)
            {
                // Operands are evaluated left to right, so j walks bytes 4i to 4i+3 and the word
                // is assembled little-endian.
                block[i] = (uint)(buffer[j++] | buffer[j++] << 8 | buffer[j++] << 16 | (uint)buffer[j++] << 24);
            }
            uint a = state[0], b = state[1], c = state[2], d = state[3];
            // Round 1 uses the selection function (x & y) | (~x & z), takes the words in order 0
            // to 15 and adds no constant.
            a += (b & c | ~b & d) + block[0];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[1];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[2];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[3];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + block[4];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[5];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[6];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[7];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + block[8];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[9];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[10];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[11];
            b = b << 19 | b >> 13;
            a += (b & c | ~b & d) + block[12];
            a = a << 3 | a >> 29;
            d += (a & b | ~a & c) + block[13];
            d = d << 7 | d >> 25;
            c += (d & a | ~d & b) + block[14];
            c = c << 11 | c >> 21;
            b += (c & d | ~c & a) + block[15];
            b = b << 19 | b >> 13;
            // Round 2 uses the majority function, adds 1518500249 and takes the words column-wise:
            // 0, 4, 8, 12, then 1, 5, 9, 13, and so on.
            a += (b & c | b & d | c & d) + block[0] + 1518500249;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[4] + 1518500249;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[8] + 1518500249;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[12] + 1518500249;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + block[1] + 1518500249;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[5] + 1518500249;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[9] + 1518500249;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[13] + 1518500249;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + block[2] + 1518500249;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[6] + 1518500249;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[10] + 1518500249;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[14] + 1518500249;
            b = b << 13 | b >> 19;
            a += (b & c | b & d | c & d) + block[3] + 1518500249;
            a = a << 3 | a >> 29;
            d += (a & b | a & c | b & c) + block[7] + 1518500249;
            d = d << 5 | d >> 27;
            c += (d & a | d & b | a & b) + block[11] + 1518500249;
            c = c << 9 | c >> 23;
            b += (c & d | c & a | d & a) + block[15] + 1518500249;
            b = b << 13 | b >> 19;
            // Round 3 uses XOR parity, adds 1859775393 and takes the words in the order 0, 8, 4,
            // 12, 2, 10, 6, 14, then the odd words in the same pattern.
            a += (b ^ c ^ d) + block[0] + 1859775393;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[8] + 1859775393;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[4] + 1859775393;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[12] + 1859775393;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + block[2] + 1859775393;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[10] + 1859775393;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[6] + 1859775393;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[14] + 1859775393;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + block[1] + 1859775393;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[9] + 1859775393;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[5] + 1859775393;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[13] + 1859775393;
            b = b << 15 | b >> 17;
            a += (b ^ c ^ d) + block[3] + 1859775393;
            a = a << 3 | a >> 29;
            d += (a ^ b ^ c) + block[11] + 1859775393;
            d = d << 9 | d >> 23;
            c += (d ^ a ^ b) + block[7] + 1859775393;
            c = c << 11 | c >> 21;
            b += (c ^ d ^ a) + block[15] + 1859775393;
            b = b << 15 | b >> 17;
            // Adding the round results back into the previous state chains each block into the
            // next.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            bufferPosition = 0;
        }
        static Md4HashAlgorithm()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }
        /// <summary>
        /// counter is always 0, so XOR with it has no effect; the result is SystemBrushes.Highlight
        /// only when value ^ key equals 62, and null otherwise.
        /// </summary>
        internal static Brush GetHighlightBrush(char value, short key)
        {
            Brush brush;
            int counter = 0;
            if (((value ^ key) - 62 ^ counter) == 0)
            {
                brush = SystemBrushes.Highlight;
            }
            else
            {
                brush = null;
            }
            return brush;
        }
    }
}
