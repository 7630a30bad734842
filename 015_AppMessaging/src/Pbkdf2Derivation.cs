/*
 * Derives a key from password bytes, salt and an iteration count with a keyed hash; SetKeyLength
 * gives the size in bits. DeriveKey reads the settings and calls ComputeDerivedKey. That method
 * builds as many hash-sized blocks as needed with ComputeBlock, copies the leading bytes into
 * derivedKey and also returns that array.
 */
using System;

namespace App.Messaging
{
    internal sealed class Pbkdf2Derivation
    {
        public const int ErrorCode = 200;

        private static byte[] empty = new byte[0];
        private string hashName = "HMACSHA1"; //$NON-NLS-1$
        private byte[] password = new byte[0];
        private byte[] salt = new byte[0];
        private int iterationCount;
        private int keyLength;
        private byte[] derivedKey;

        public String GetHashName()
        {
            return hashName;
        }

        public void SetHashName(String value)
        {
            hashName = value;
        }

        public byte[] GetPassword()
        {
            return password;
        }

        public void SetPassword(byte[] value)
        {
            password = value;
        }

        public byte[] GetSalt()
        {
            return salt;
        }

        public void SetSalt(byte[] value)
        {
            salt = value;
        }

        public int GetIterationCount()
        {
            return iterationCount;
        }

        public void SetIterationCount(int value)
        {
            iterationCount = value;
        }

        public int GetKeyLength()
        {
            return keyLength;
        }

        public void SetKeyLength(int value)
        {
            keyLength = value;
        }

        public byte[] DeriveKey()
        {
            return ComputeDerivedKey(CryptographyHelper.CreateKeyedHashAlgorithm(GetHashName()), GetPassword(), GetSalt(), GetIterationCount(), GetKeyLength());
        }

        public byte[] ComputeDerivedKey(SecretKey hash, byte[] passwordBytes, byte[] saltBytes, int iterations, int length)
        {
            // The bit length becomes bytes here, so 256 becomes 32, and any leftover bits below 8
            // are dropped.
            length /= 8;
            int hLen = CryptographyHelper.GetHashStateBits(hash) / 8;
            derivedKey = new byte[length];
            // Longer keys cannot be numbered by the 4-byte block index, so they raise
            // CodedException with ErrorCode 200.
            if (length > (Math.Pow(2, 32) - 1) * hLen)
            {
                throw new CodedException(Pbkdf2Derivation.ErrorCode, "derived key too long"); //$NON-NLS-1$
            }
            else
            {
                if (passwordBytes == null)
                {
                    passwordBytes = empty;
                }
                if (saltBytes == null)
                {
                    saltBytes = empty;
                }

                // For 32 bytes and a 20-byte hash, two blocks fill a 40-byte buffer and the first
                // 32 bytes are kept.
                int blockCount = CeilDiv(length, hLen);
                byte[] blocks = new byte[blockCount * hLen];

                int offset = 0;
                for (int i = 0; i < blockCount; i++)
                {
                    ComputeBlock(hash, passwordBytes, saltBytes, iterations, i, blocks, offset);
                    offset += hLen;
                }

                Platform.CopyBytes(blocks, 0, derivedKey, 0, length);
                return derivedKey;
            }
        }

        private static void ComputeBlock(SecretKey hash, byte[] passwordBytes, byte[] saltBytes, int iterations, int blockIndex, byte[] output, int outputOffset)
        {
            // Block numbers start at 1, so loop index 0 becomes 1. They are appended to the salt
            // most significant byte first.
            blockIndex++;
            byte[] block = new byte[saltBytes.Length + 4];
            Platform.CopyBytes(saltBytes, 0, block, 0, saltBytes.Length);
            block[saltBytes.Length] = (byte)((blockIndex & 0xFF000000) >> 24);
            block[saltBytes.Length + 1] = (byte)(((blockIndex & 0x00FF0000) >> 16));
            block[saltBytes.Length + 2] = (byte)(((blockIndex & 0x0000FF00) >> 8));
            block[saltBytes.Length + 3] = (byte)(blockIndex & 0x000000FF);
            byte[] result = new byte[CryptographyHelper.GetHashStateBits(hash) / 8];
            // The first pass hashes the salt plus the index, and each later pass hashes the
            // previous digest. Every digest is XORed into result, so an iteration count of 0
            // leaves the block all zero.
            for (int i = 0; i < iterations; i++)
            {
                hash.Initialize();
                // The key is set again after every Initialize, so each pass is keyed with the
                // password.
                CryptographyHelper.SetKeyedHashKey(hash, passwordBytes);
                hash.Process(block, 0, block.Length);
                block = CryptographyHelper.GetHashDigestBytes(hash);
                XorInto(result, block);
            }

            Platform.CopyBytes(result, 0, output, outputOffset, result.Length);
        }

        /// <summary>
        /// Both arrays hold one digest of the same hash, so their lengths match.
        /// </summary>
        private static void XorInto(byte[] target, byte[] source)
        {
            for (int i = 0; i < target.Length; i++)
            {
                target[i] ^= source[i];
            }
        }

        private int CeilDiv(int value, int divisor)
        {
            return value / divisor + (value % divisor > 0 ? 1 : 0);
        }
    }
}
