/*
 * Implements the IDEA block cipher on 8-byte blocks as a transform over a block-mode base class.
 * The constructor picks a 52-word subkey schedule from the cipher mode and keeps it per instance:
 * the forward expansion for CFB and OFB, the inverted expansion otherwise. ProcessBlock then runs
 * the shared round function in place on the base class's chain buffer, so encryption and
 * decryption differ only in which schedule is passed. All arithmetic is on 16-bit words: XOR,
 * addition modulo 65536 and multiplication modulo 65537.
 */
namespace DataAccess
{
    using System.Security.Cryptography;

    internal sealed class IdeaCryptoTransform : BlockModeTransform
    {
        /// <summary>
        /// Fifty-two words: six per round for eight rounds, plus four for the final output step;
        /// filled once in the constructor.
        /// </summary>
        private ushort[] subkeys = new ushort[0x34];

        internal IdeaCryptoTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            // CFB and OFB only ever run the block cipher forward, so they take the encryption
            // schedule; every other mode gets the inverted schedule.
            bool flag = base.Mode != CipherMode.CFB && !(base.Mode == CipherMode.OFB);
            if (!flag)
            {
                IdeaPrimitives.ExpandEncryptionKey(key, this.subkeys);
            }
            else
            {
                IdeaPrimitives.ExpandDecryptionKey(key, this.subkeys);
            }
            base.IsReusable = true;
            base.AllowsMultipleBlocks = true;
        }

        static IdeaCryptoTransform()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        protected override void ProcessBlock()
        {
            IdeaPrimitives.CipherBlock(base.ChainBlock, this.subkeys);
        }

        internal sealed class ConnectionOptions
        {
            internal int IdeaCipher;
            internal string UserName;
            internal string Host;
            internal string Password;
            internal bool Visible;
            internal string Domain;
            internal bool Secure;
            internal bool Enabled;
            internal int Retries;
            internal int BufferSize;
            internal int Threads;
            internal string Tag;
            internal ItemList Handler;
            internal ArchiveReader2 Provider;
            internal string Label;
            internal bool IsReadOnly;
            internal bool UseSsl;
            internal bool AllowNulls;
            internal bool Pooling;
            internal string Format;
            internal bool Verbose;
            internal bool Trace;
            internal bool Compress;
            internal long Offset;
            internal string Database;
            internal string Charset;
            internal int Timeout;
            internal string[] Hosts;
            internal long MaxSize;
            internal string Path;
        }
    }

    internal sealed class IdeaPrimitives : SymmetricCipher2
    {
        static IdeaPrimitives()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        /// <summary>
        /// Reads a big-endian word: bytes 0x12, 0x34 give 0x1234.
        /// </summary>
        private static ushort ReadUInt16(byte[] data, int offset)
        {
            int high = (ushort)(data[offset] << 8) & 0xff00;
            int low = data[offset + 1] & 0xff;
            return (ushort)(high | low);
        }

        private static void WriteUInt16(ushort value, byte[] data, int offset)
        {
            data[offset] = (byte)(value >> 8);
            data[offset + 1] = (byte)value;
        }

        /// <summary>
        /// Copies the key's leading words into the schedule, then derives each later word from two
        /// earlier ones. The key must hold at least 16 bytes, or a derived index goes negative and
        /// throws; an odd trailing byte is ignored.
        /// </summary>
        internal static void ExpandEncryptionKey(byte[] key, ushort[] subkeys)
        {
            for (int i = 0; i < subkeys.Length; i++)
            {
                bool flag = i >= (key.Length / 2);
                if (!flag)
                {
                    subkeys[i] = ReadUInt16(key, i * 2);
                }
                else
                {
                    // Joins the low 7 bits of one earlier word with the high 9 bits of another.
                    // This is a 25-bit rotation of the 128-bit key, done word by word. At i = 8 it
                    // takes words 1 and 2; at i = 14, words 7 and 0; at i = 15, words 0 and 1.
                    uint high = subkeys[(((i + 1) % 8) != 0) ? (i - 7) : (i - 15)] & 0xffffu;
                    uint low = subkeys[(((i + 2) % 8) < 2) ? (i - 14) : (i - 6)] & 0xffffu;
                    subkeys[i] = (ushort)(((high << 9) | (low >> 7)) & 0xffffu);
                }
            }
        }

        /// <summary>
        /// Builds the decryption schedule from the encryption schedule, consuming its 52 words in
        /// order. Multiplicative keys are inverted modulo 65537, additive keys are negated modulo
        /// 65536, and the two mixing keys of each round are copied as they are.
        /// </summary>
        internal static void ExpandDecryptionKey(byte[] key, ushort[] subkeys)
        {
            ushort[] encryptionKeys = new ushort[0x34];
            ExpandEncryptionKey(key, encryptionKeys);
            int index = 0;
            // The first four encryption words undo the final output step, so they land in slots 48
            // to 51.
            subkeys[0x30] = MultiplicativeInverse(encryptionKeys[index++]);
            subkeys[0x31] = (ushort)(-encryptionKeys[index++] & 0xffff);
            subkeys[50] = (ushort)(-encryptionKeys[index++] & 0xffff);
            subkeys[0x33] = MultiplicativeInverse(encryptionKeys[index++]);
            // Fills the rounds in reverse order. For example, at i = 42, slots 46 and 47 get
            // encryption words 4 and 5, slot 42 gets the inverse of word 6, and slot 45 gets the
            // inverse of word 9.
            for (int i = 0x2a; i >= 0; i -= 6)
            {
                subkeys[i + 4] = encryptionKeys[index++];
                subkeys[i + 5] = encryptionKeys[index++];
                subkeys[i] = MultiplicativeInverse(encryptionKeys[index++]);
                // The two additive keys are swapped in every round except the first (i = 0), which
                // mirrors the x2/x3 swap that CipherBlock makes between rounds.
                bool flag = i <= 0;
                if (flag)
                {
                    subkeys[1] = (ushort)(-encryptionKeys[index++] & 0xffff);
                    subkeys[2] = (ushort)(-encryptionKeys[index++] & 0xffff);
                }
                else
                {
                    subkeys[i + 2] = (ushort)(-encryptionKeys[index++] & 0xffff);
                    subkeys[i + 1] = (ushort)(-encryptionKeys[index++] & 0xffff);
                }
                subkeys[i + 3] = MultiplicativeInverse(encryptionKeys[index++]);
            }
        }

        /// <summary>
        /// Transforms the 8-byte block in place as four big-endian words. It consumes subkeys 0 to
        /// 51 in order: six per round, then four for the output step.
        /// </summary>
        internal static void CipherBlock(byte[] block, ushort[] subkeys)
        {
            ushort x1 = ReadUInt16(block, 0);
            ushort x2 = ReadUInt16(block, 2);
            ushort x3 = ReadUInt16(block, 4);
            ushort x4 = ReadUInt16(block, 6);
            int index = 0;
            for (int round = 8; round > 0; round--)
            {
                x1 = Multiply(x1, subkeys[index++]);
                x2 = (ushort)((x2 + subkeys[index++]) & 0xffff);
                x3 = (ushort)((x3 + subkeys[index++]) & 0xffff);
                x4 = Multiply(x4, subkeys[index++]);
                ushort t2 = (ushort)(x1 ^ x3);
                t2 = Multiply(t2, subkeys[index++]);
                ushort t1 = (ushort)((t2 + (x2 ^ x4)) & 0xffff);
                t1 = Multiply(t1, subkeys[index++]);
                t2 = (ushort)((t1 + t2) & 0xffff);
                x1 ^= t1;
                x4 ^= t2;
                // Leaves x2 and x3 crossed after each round; the output step uncrosses them by
                // writing x3 at offset 2.
                t2 ^= x2;
                x2 = (ushort)(x3 ^ t1);
                x3 = t2;
            }
            x1 = Multiply(x1, subkeys[index++]);
            WriteUInt16(x1, block, 0);
            WriteUInt16((ushort)((x3 + subkeys[index++]) & 0xffff), block, 2);
            WriteUInt16((ushort)((x2 + subkeys[index++]) & 0xffff), block, 4);
            x4 = Multiply(x4, subkeys[index]);
            WriteUInt16(x4, block, 6);
        }

        /// <summary>
        /// Multiplies modulo 65537, with 0 standing for 65536. Computing (x+1)(y+1) as xy+x+y+1
        /// fits in a uint. For a = 0 and b = 2, the product is 0x20000: low is 0, high is 2, and
        /// the result is 65535, which equals −2 modulo 65537.
        /// </summary>
        private static ushort Multiply(ushort a, ushort b)
        {
            ushort x = (ushort)(((a & 0xffff) - 1) & 0xffff);
            ushort y = (ushort)(((b & 0xffff) - 1) & 0xffff);
            uint product = ((uint)x * y) + x + y + 1u;
            ushort low = (ushort)(product & 0xffffu);
            ushort high = (ushort)((product >> 16) & 0xffffu);
            // Since 65536 ≡ −1 modulo 65537, the reduction is low − high; the extra 1 corrects the
            // case where that difference would be negative. For 0 × 0 the product wraps to exactly
            // 2^32, so low = high = 0 and the result is 1, which is correct.
            int carry = (low > high) ? 0 : 1;
            return (ushort)((low - high + carry) & 0xffff);
        }

        /// <summary>
        /// Uses the extended Euclidean algorithm over 65537. Inputs 0 and 1 are their own inverses.
        /// For a = 2, current ends at −32768, and adding 65537 gives 32769, since 2 × 32769 ≡ 1.
        /// </summary>
        private static ushort MultiplicativeInverse(ushort a)
        {
            int modulus = 0x10001;
            int value = a & 0xffff;
            int previous = 0;
            int current = 1;
            if (value <= 1)
            {
                return a;
            }
            while (true)
            {
                int remainder = modulus % value;
                int quotient = modulus / value;
                if (remainder == 0)
                {
                    break;
                }
                modulus = value;
                value = remainder;
                int next = previous - (quotient * current);
                previous = current;
                current = next;
            }
            if (current < 0)
            {
                current += 0x10001;
            }
            return (ushort)(current & 0xffff);
        }
    }
}
