/*
 * Encrypts and decrypts with the cipher CryptoHelper returns for "3des", either on whole arrays
 * with a single ProcessBlock call or streamed between ByteStream2 objects in chunks. Each method
 * builds its own cipher and sets Padding. It then hands the encryptor or decryptor a fresh copy of
 * iv rather than the caller's array. The stream methods pass full chunks to Transform and the
 * last, shorter chunk to ProcessBlock.
 */
using System;

namespace App.Messaging
{
    internal sealed class TripleDesHelper2
    {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            SymmetricCipher2 cipher = CryptoHelper.CreateSymmetricAlgorithm("3des");
            cipher.Padding = ResultState.Ready;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            return cipher.CreateEncryptor(key, ivCopy).ProcessBlock(data, 0, data.Length);
        }
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            SymmetricCipher2 cipher = CryptoHelper.CreateSymmetricAlgorithm("3des");
            cipher.Padding = ResultState.Ready;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            return cipher.CreateDecryptor(key, ivCopy).ProcessBlock(data, 0, data.Length);
        }
        /// <summary>
        /// Encrypts in chunks sized to 1000 times the transform's InputBlockSize. The prefix is encrypted
        /// first, as if read from input. Non-null digests are reset, then fed the plaintext.
        /// </summary>
        public static void EncryptStream(byte[] prefix, ByteStream2 input, ByteStream2 output, byte[] key, byte[] iv, DigestBase[] digests)
        {
            IBlockCodec transform = null;
            SymmetricCipher2 cipher = CryptoHelper.CreateSymmetricAlgorithm("3des");
            cipher.Padding = ResultState.Ready;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            transform = cipher.CreateEncryptor(key, ivCopy);
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
            int read = 0;
            int written = 0;
            // The prefix must fit in inBuffer, and it counts as already read, so the first Read
            // fills the buffer after it.
            if (prefix.Length != 0)
            {
                Array.Copy(prefix, inBuffer, prefix.Length);
                read = prefix.Length;
            }
            for (int index = 0; index < digests.Length; index++)
            {
                if (digests[index] != null)
                {
                    digests[index].Reset();
                }
            }
            // read holds the bytes buffered so far, because a negative Read result adds nothing
            // and read goes back to 0 only after a full chunk is written.
            for (; (read = read + Math.Max(0, input.Read(inBuffer, read, inBuffer.Length - read))) > 0; read = 0)
            {
                // Stops on the first short fill. An input ending exactly at a chunk boundary reads
                // 0 on the next pass instead.
                if (read != inBuffer.Length)
                {
                    break;
                }
                written = transform.Transform(inBuffer, 0, read, outBuffer, 0);
                for (int index = 0; index < digests.Length; index++)
                {
                    if (digests[index] != null)
                    {
                        // The plaintext in inBuffer is still intact for the digests, since
                        // Transform wrote its output to outBuffer.
                        digests[index].Transform(inBuffer, 0, read, inBuffer, 0);
                    }
                }
                output.Write(outBuffer, 0, written);
            }
            // An input that ended with nothing buffered leaves read at 0, so an empty final block is
            // processed.
            output.WriteBytes(transform.ProcessBlock(inBuffer, 0, read));
            for (int index = 0; index < digests.Length; index++)
            {
                if (digests[index] != null)
                {
                    digests[index].ProcessBlock(inBuffer, 0, read);
                }
            }
        }
        public static void DecryptStream(ByteStream2 input, ByteStream2 output, byte[] key, byte[] iv)
        {
            IBlockCodec transform = null;
            SymmetricCipher2 cipher = CryptoHelper.CreateSymmetricAlgorithm("3des");
            cipher.Padding = ResultState.Ready;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            transform = cipher.CreateDecryptor(key, ivCopy);
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            int read = 0;
            // A read shorter than the buffer is taken as the last one and handled by ProcessBlock
            // below.
            while ((read = input.ReadOrMinusOne(inBuffer)) > 0)
            {
                byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
                if (read != inBuffer.Length)
                {
                    break;
                }
                int written = transform.Transform(inBuffer, 0, read, outBuffer, 0);
                output.Write(outBuffer, 0, written);
            }
            // With -1 mapped to 0, ProcessBlock always runs once to finish the decrypted output.
            output.WriteBytes(transform.ProcessBlock(inBuffer, 0, read == -1 ? 0 : read));
        }
        public static int GetBlockSize(byte[] key, byte[] iv)
        {
            SymmetricCipher2 cipher = CryptoHelper.CreateSymmetricAlgorithm("3des");
            cipher.Padding = ResultState.Ready;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            // This is the InputBlockSize of an encryptor built with these settings.
            return cipher.CreateEncryptor(key, ivCopy).InputBlockSize;
        }
        public TripleDesHelper2()
        {
        }
    }
}
