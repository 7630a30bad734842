/*
 * Wraps and unwraps key material with AES in a six-round key-wrap scheme. The input is split into
 * 64-bit blocks, and a 64-bit check value starts as the IV. Each step encrypts the check value
 * joined with one block, XORs a running step number into the high half, and stores the low half
 * back. Unwrap runs the same steps in reverse with AES decryption and accepts the result only if
 * the final check value equals the IV.
 */
namespace App.Messaging
{
    internal sealed class AesKeyWrap
    {
        // The default IV.
        private static byte[] DefaultIv =
            new byte[] { 0xa6, 0xa6, 0xa6, 0xa6, 0xa6, 0xa6, 0xa6, 0xa6 };

        /// <summary>
        /// Writes the value big-endian: step 12 becomes seven zero bytes followed by 0x0C.
        /// </summary>
        private static void WriteUInt64(ulong value, byte[] buffer, int offset)
        {
            for (int i = 7; i >= 0; i--)
            {
                buffer[offset + i] = (byte)(value & 0xffUL);
                value >>= 8;
            }
        }

        public byte[] Wrap(byte[] key, byte[] input, int offset, int length)
        {
            return WrapCore(key, null, input, offset, length);
        }

        public byte[] WrapCore(byte[] key, byte[] iv, byte[] input, int offset, int length)
        {
            // A null or empty iv falls back to DefaultIv.
            if (iv == null || iv.Length == 0)
            {
                iv = DefaultIv;
            }
            // At least two 64-bit blocks are required, so a 16-byte input is the smallest
            // accepted. The iv must be exactly one 8-byte block.
            if (length < 16 || length % 8 != 0 || iv.Length != 8)
            {
                throw new CipherException("Invalid length.");
            }
            AesAlgorithm2 aes = new AesAlgorithm2(){ Padding = ResultState.Pending, Mode = ReportKind.Detail };
            aes.SetKey(key);
            // The key was set just above, so this call does not generate one.
            IBlockCodec encryptor = aes.CreateEncryptorWithDefaults();
            // The output is the check value followed by the wrapped blocks, 8 bytes longer than
            // the input.
            byte[] output = new byte[length + 8];
            byte[] block = new byte[16];
            int blockCount = length / 8;
            ArrayUtil.Copy(iv, 0, output, 0, 8);
            ArrayUtil.Copy(input, offset, output, 8, length);
            for (int round = 0; round <= 5; round++)
            {
                for (int index = 1; index <= blockCount; index++)
                {
                    ArrayUtil.Copy(output, 0, block, 0, 8);
                    ArrayUtil.Copy(output, index * 8, block, 8, 8);
                    encryptor.Transform(block, 0, block.Length, block, 0);
                    // The step number is index + blockCount * round. For a 16-byte input
                    // (blockCount 2) it runs 1 to 12 over the six rounds.
                    WriteUInt64((ulong)(index + blockCount * round), output, 0);
                    for (int i = 0; i < 8; i++)
                    {
                        // The high half of the AES output, XORed with the step number, becomes the
                        // new check value.
                        output[i] ^= block[i];
                    }
                    ArrayUtil.Copy(block, 8, output, index * 8, 8);
                }
            }
            return output;
        }

        public byte[] Unwrap(byte[] key, byte[] input, int offset, int length)
        {
            return UnwrapCore(key, null, input, offset, length);
        }

        public byte[] UnwrapCore(byte[] key, byte[] iv, byte[] input, int offset, int length)
        {
            if (iv == null || iv.Length == 0)
            {
                iv = DefaultIv;
            }
            if (length < 16 || length % 8 != 0 || iv.Length != 8)
            {
                throw new CipherException("Invalid length.");
            }
            AesAlgorithm2 aes = new AesAlgorithm2(){ Padding = ResultState.Pending, Mode = ReportKind.Detail };
            aes.SetKey(key);
            IBlockCodec decryptor = aes.CreateDecryptorUnchecked();
            // Removes the leading 8-byte check value: a 24-byte input yields 16 bytes.
            byte[] output = new byte[length - 8];
            byte[] check = new byte[8];
            byte[] block = new byte[16];
            // The check block is excluded, so 24 bytes give a blockCount of 2.
            int blockCount = length / 8 - 1;
            ArrayUtil.Copy(input, offset, check, 0, 8);
            ArrayUtil.Copy(input, offset + 8, output, 0, output.Length);
            for (int round = 5; round >= 0; round--)
            {
                for (int index = blockCount; index > 0; index--)
                {
                    // Step numbers run in reverse, so a 24-byte input starts at 2 + 2 * 5 = 12 and
                    // ends at 1.
                    WriteUInt64((ulong)(index + blockCount * round), block, 0);
                    for (int i = 0; i < 8; i++)
                    {
                        block[i] ^= check[i];
                    }
                    // The offset is (index - 1) * 8 because output has no check block in front,
                    // unlike in WrapCore.
                    ArrayUtil.Copy(output, (index -1) * 8, block, 8, 8);
                    decryptor.Transform(block, 0, block.Length, block, 0);
                    ArrayUtil.Copy(block, 0, check, 0, 8);
                    ArrayUtil.Copy(block, 8, output, (index - 1) * 8, 8);
                }
            }
            // Every byte of the recovered check value must equal the IV, or the whole unwrap
            // fails.
            for (int i = 0; i < 8; i++)
            {
                if (iv[i] != check[i])
                {
                    throw new CipherException("Integrity check failed.");
                }
            }
            return output;
        }
    }
}
