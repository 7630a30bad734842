/*
 * Derives byte strings from a password, a salt and an iteration count, with a diversifier byte of
 * 1, 2 or 3 separating key, initialisation vector and integrity output. The three public derive
 * methods differ only in that byte, and all of them go through DeriveBytes. The setters change the
 * hash name, password and salt used by later calls, so they must run before deriving.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Derives key material from a password, a salt and an iteration count.
    /// </summary>
    internal sealed class HttpAuthenticator
    {
        /// <summary>
        /// The salt mixed into every derivation
        /// </summary>
        private byte[] salt;

        /// <summary>
        /// The name of the hash algorithm used for the derivation
        /// </summary>
        private string hashName;

        /// <summary>
        /// The password the key material is derived from
        /// </summary>
        private string password;

        static HttpAuthenticator()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public HttpAuthenticator()
        {
            // The salt starts empty, so derivation uses only the password until SetKey supplies a
            // salt.
            hashName = ReturnValueCommand.DecodeTableEntry(1079458862, 30, 3, 1L);
            password = ResponseParser.DecodeStringAlternate(5, 333513047, 'ë');
            salt = new byte[0];
        }

        public void SetUserName(string value)
        {
            // The value is stored as the hash algorithm name that DeriveBytes passes to
            // CreateHash.
            hashName = value;
        }

        public void SetPassword(string value)
        {
            password = value;
        }

        /// <summary>
        /// Sets the salt used when deriving key material
        /// </summary>
        /// <param name="value">The salt bytes</param>
        public void SetKey(byte[] value)
        {
            // The array reference is stored as given, and DeriveBytes treats a null salt the same
            // as an empty one.
            salt = value;
        }

        /// <summary>
        /// Derives key bytes (diversifier 1)
        /// </summary>
        public byte[] ComputeInnerDigest(int iterations, int length)
        {
            // The 64-byte diversifier is hashed ahead of salt and password, so the same inputs
            // give different bytes for each diversifier value.
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                diversifier[i] = 1;
            }
            return DeriveBytes(iterations, diversifier, length);
        }

        /// <summary>
        /// Derives initialisation vector bytes (diversifier 2)
        /// </summary>
        public byte[] ComputeOuterDigest(int iterations, int length)
        {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                diversifier[i] = 2;
            }
            return DeriveBytes(iterations, diversifier, length);
        }

        /// <summary>
        /// Derives integrity key bytes (diversifier 3)
        /// </summary>
        public byte[] ComputeFinalDigest(int iterations, int length)
        {
            byte[] diversifier = new byte[64];
            for (int i = 0; i < 64; i++)
            {
                diversifier[i] = 3;
            }
            return DeriveBytes(iterations, diversifier, length);
        }

        private byte[] DeriveBytes(int iterations, byte[] diversifier, int length)
        {
            HashAlgorithm hash = CryptoHelpers.CreateHash(hashName);
            int blockSize = hash.HashSize / 8;

            byte[] saltBlock;
            // The salt is repeated to fill a whole multiple of 64 bytes. An 8-byte salt becomes
            // eight copies in 64 bytes, and a 70-byte salt becomes 128 bytes that wrap back to its
            // start at index 70.
            if (salt != null && salt.Length != 0)
            {
                saltBlock = new byte[64 * (int)Math.Ceiling(salt.Length / 64d)];
                for (int i = 0; i < saltBlock.Length; i++)
                {
                    saltBlock[i] = salt[i % salt.Length];
                }
            }
            else
            {
                saltBlock = DataChannelBase.EmptyBytes;
            }

            byte[] passwordBytes = GetPasswordBytes();
            byte[] passwordBlock;
            // The password bytes are padded the same way, and an empty password adds nothing to
            // the input.
            if (passwordBytes != null && passwordBytes.Length != 0)
            {
                passwordBlock = new byte[64 * (int)Math.Ceiling(passwordBytes.Length / 64d)];
                for (int i = 0; i < passwordBlock.Length; i++)
                {
                    passwordBlock[i] = passwordBytes[i % passwordBytes.Length];
                }
            }
            else
            {
                passwordBlock = DataChannelBase.EmptyBytes;
            }

            ByteBuffer7 buffer = new ByteBuffer7();
            buffer.WriteBuffer(saltBlock);
            buffer.WriteBuffer(passwordBlock);
            byte[] input = buffer.ToArray();
            // The number of digest rounds is rounded up, so 24 bytes from a 20-byte digest needs 2
            // rounds.
            int blocks = (int)Math.Ceiling((double)length / (double)blockSize);

            byte[] output = DataChannelBase.EmptyBytes;
            for (int block = 0; block < blocks; block++)
            {
                hash.Initialize();
                // Each round hashes the diversifier and then the current input, and rehashes the
                // digest iterations minus one more times. An iteration count of 1 or less gives a
                // single hash.
                hash.TransformBlock(diversifier, 0, diversifier.Length, diversifier, 0);
                hash.TransformFinalBlock(input, 0, input.Length);
                byte[] digest = CryptoHelpers.ComputeHashBytes(hash);
                for (int i = 1; i < iterations; i++)
                {
                    hash.Initialize();
                    digest = hash.ComputeHash(digest);
                }

                // The digest is repeated cyclically to fill exactly 64 bytes for the addition
                // below.
                byte[] digestBlock = new byte[64];
                for (int i = 0; i < digestBlock.Length; i++)
                {
                    digestBlock[i] = digest[i % digest.Length];
                }

                // Each 64-byte chunk of input, read as a big-endian number, has the digest block
                // plus one added to it. A carry out of the first byte is dropped, and the changed
                // input feeds the next round.
                for (int j = 0; j < input.Length / 64; j++)
                {
                    int carry = 1;
                    for (int k = 63; k >= 0; k--)
                    {
                        carry += (input[j * 64 + k] & 255) + (digestBlock[k] & 255);
                        input[j * 64 + k] = (byte)carry;
                        carry = carry >> 8;
                    }
                }

                byte[] previous = StringDecoder.CloneBytes(output);
                // Output grows by one full digest per round; any excess is trimmed at the end.
                output = new byte[previous.Length + digest.Length];
                Array.Copy(previous, 0, output, 0, previous.Length);
                Array.Copy(digest, 0, output, previous.Length, digest.Length);
            }

            buffer = new ByteBuffer7();
            buffer.WriteBuffer(output);
            // Only the first length bytes are returned, so with 24 requested from two 20-byte
            // digests the last 16 are dropped.
            return buffer.Slice(0, length);
        }

        /// <summary>
        /// Encodes the password as two bytes per character followed by a terminating null
        /// </summary>
        private byte[] GetPasswordBytes()
        {
            // An empty password yields no bytes at all, not even the terminator.
            if (password.Length == 0)
            {
                return DataChannelBase.EmptyBytes;
            }
            // One extra character of space is allocated. GetBytes fills only the password's
            // characters, so the final two bytes stay zero; for example, "abc" gives 8 bytes.
            byte[] bytes = new byte[(password.Length + 1) * 2];
            PacketCipher.GetEncoding(452, 444).GetBytes(password, 0, password.Length, bytes, 0);
            return bytes;
        }
    }
}
