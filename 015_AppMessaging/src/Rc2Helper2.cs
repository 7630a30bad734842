/*
 * Runs RC2 through Rc2Algorithm2, either on a whole array with a single ProcessBlock call or
 * streamed between ByteStream2 objects in chunks. Each call builds a fresh cipher and sets KeySize
 * and Padding before creating its encryptor or decryptor, which serves that call only. In the
 * stream methods, full chunks go through Transform and the last, shorter chunk goes through
 * ProcessBlock, which finishes the output.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// RC2 through Rc2Algorithm2. Every method throws CipherException while PlatformInfo.FipsMode is
    /// set.
    /// </summary>
    internal sealed class Rc2Helper2
    {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (PlatformInfo.FipsMode)
            {
                throw new CipherException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            SymmetricCipher2 cipher = new Rc2Algorithm2();
            cipher.KeySize = keySize;
            cipher.Padding = ResultState.Ready;
            return cipher.CreateEncryptor(key, iv).ProcessBlock(data, 0, data.Length);
        }
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int keySize)
        {
            if (PlatformInfo.FipsMode)
            {
                throw new CipherException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            SymmetricCipher2 cipher = new Rc2Algorithm2();
            cipher.KeySize = keySize;
            cipher.Padding = ResultState.Ready;
            return cipher.CreateDecryptor(key, iv).ProcessBlock(data, 0, data.Length);
        }
        /// <summary>
        /// Encrypts in chunks sized to 1000 times the transform's InputBlockSize. The prefix is encrypted
        /// first, as if read from input. Non-null digests are reset, then fed the plaintext.
        /// </summary>
        public static void EncryptStream(byte[] prefix, ByteStream2 input, ByteStream2 output, byte[] key, byte[] iv, int keySize, DigestBase[] digests)
        {
            if (PlatformInfo.FipsMode)
            {
                throw new CipherException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            IBlockCodec transform = null;
            SymmetricCipher2 cipher = new Rc2Algorithm2();
            cipher.KeySize = keySize;
            cipher.Padding = ResultState.Ready;
            transform = cipher.CreateEncryptor(key, iv);
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
            int read = 0;
            int written = 0;
            // The prefix must fit in inBuffer or Array.Copy throws. The first Read then fills the
            // buffer after it.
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
            // Each pass fills inBuffer from read onward, and a negative Read result counts as 0.
            // The loop resets read to 0 only after a full chunk, so read always holds the bytes
            // currently buffered.
            for (; (read = read + Math.Max(0, input.Read(inBuffer, read, inBuffer.Length - read))) > 0; read = 0)
            {
                // A short fill ends the loop. With an 8000-byte chunk and 17000 bytes in all, two
                // chunks go through Transform and 1000 bytes go to ProcessBlock.
                if (read != inBuffer.Length)
                {
                    break;
                }
                written = transform.Transform(inBuffer, 0, read, outBuffer, 0);
                for (int index = 0; index < digests.Length; index++)
                {
                    if (digests[index] != null)
                    {
                        // Digests see plaintext, because Transform wrote to outBuffer and left
                        // inBuffer as it was read.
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
                    // Digests finish on the same final bytes the cipher received.
                    digests[index].ProcessBlock(inBuffer, 0, read);
                }
            }
        }
        public static void DecryptStream(ByteStream2 input, ByteStream2 output, byte[] key, byte[] iv, int keySize)
        {
            if (PlatformInfo.FipsMode)
            {
                throw new CipherException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            IBlockCodec transform = null;
            SymmetricCipher2 cipher = new Rc2Algorithm2();
            cipher.KeySize = keySize;
            cipher.Padding = ResultState.Ready;
            transform = cipher.CreateDecryptor(key, iv);
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            int read = 0;
            // ReadOrMinusOne returns -1 at the end. A read shorter than the buffer also stops the
            // loop, and that data becomes the final block.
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
            // Maps -1 to 0 so ProcessBlock still runs and finishes the output, on an empty final
            // block if need be.
            output.WriteBytes(transform.ProcessBlock(inBuffer, 0, read == -1 ? 0 : read));
        }
        public static int GetBlockSize(byte[] key, byte[] iv, int keySize)
        {
            if (PlatformInfo.FipsMode)
            {
                throw new CipherException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            SymmetricCipher2 cipher = new Rc2Algorithm2();
            cipher.KeySize = keySize;
            cipher.Padding = ResultState.Ready;
            // This is the InputBlockSize of an encryptor built with these settings.
            return cipher.CreateEncryptor(key, iv).InputBlockSize;
        }
        public Rc2Helper2()
        {
        }
    }
}
