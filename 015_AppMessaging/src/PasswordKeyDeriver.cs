/*
 * Turns a password and salt into key and IV bytes by hashing. Hash names containing "hmac" go to
 * Pbkdf2Derivation; other names use a chained digest loop in which each output block hashes the
 * previous block's digest again. An instance keeps hashName, password and salt set through its
 * accessors, and FillBytes fills the key and then the IV from one derived run. The static
 * DeriveKeyBytes needs no instance.
 */
using System;

namespace App.Messaging
{
    internal sealed class PasswordKeyDeriver
    {
        private static byte[] empty = new byte[0];
        private string hashName = "MD5"; //$NON-NLS-1$
        private string password = ""; //$NON-NLS-1$
        private byte[] salt = new byte[0];

        public String GetHashName()
        {
            return hashName;
        }

        public void SetHashName(String value)
        {
            hashName = value;
        }

        public String GetPassword()
        {
            return password;
        }

        public void SetPassword(String value)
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

        public void FillBytes(byte[] key, byte[] iv)
        {
            // One iteration means each block is a single digest, with no re-hashing.
            FillBytesCore(1, key, iv, false);
        }

        public void FillBytesWithIterations(int iterations, byte[] key, byte[] iv)
        {
            FillBytesCore(iterations, key, iv, false);
        }

        /// <summary>
        /// Derives key.Length plus iv.Length bytes in one run, so the IV continues where the key
        /// stops rather than starting a fresh derivation. A null array is skipped and takes no
        /// bytes.
        /// </summary>
        public void FillBytesCore(int iterations, byte[] key, byte[] iv, bool passwordFirst)
        {
            int total = 0;
            if (key != null)
            {
                total += key.Length;
            }

            if (iv != null)
            {
                total += iv.Length;
            }

            byte[] derived = DeriveKeyBytesCore(iterations, hashName, password, salt, total, passwordFirst);
            int offset = 0;
            if (key != null)
            {
                Array.Copy(derived, offset, key, 0, key.Length);
                offset += key.Length;
            }

            if (iv != null)
            {
                Array.Copy(derived, offset, iv, 0, iv.Length);
                offset += iv.Length;
            }
        }

        public static byte[] DeriveKeyBytes(int iterations, String hashName, String password, byte[] salt, int length)
        {
            return DeriveKeyBytesCore(iterations, hashName, password, salt, length, false);
        }

        public static byte[] DeriveKeyBytesCore(int iterations, String hashName, String password, byte[] salt, int length, bool passwordFirst)
        {
            // The test ignores case and matches anywhere in the name, so "HMACSHA1" takes this
            // branch. hashName must not be null, because ToLower is called on it. The key length
            // is passed in bits.
            if (hashName.ToLower().IndexOf("hmac") >= 0)
            {
                Pbkdf2Derivation pbkdf2 = new Pbkdf2Derivation();
                pbkdf2.SetHashName(hashName);
                pbkdf2.SetKeyLength(length * 8);
                pbkdf2.SetPassword(StringUtil2.GetLatin1Bytes(password));
                pbkdf2.SetIterationCount(iterations);
                pbkdf2.SetSalt(salt);
                return pbkdf2.DeriveKey();
            }
            else
            {
                HashAlgorithmBase hash = CryptographyHelper.CreateHashAlgorithm(hashName);
                // A null or empty password is hashed as no bytes, and a null salt is handled the
                // same way.
                byte[] passwordBytes = empty;
                if (password != null && password.Length > 0)
                {
                    passwordBytes = StringUtil2.GetLatin1Bytes(password);
                }

                if (salt == null)
                {
                    salt = empty;
                }

                byte[] result = new byte[length];
                byte[] digest = empty;
                int blockCount = 0;
                int digestIndex = 0;
                int position = 0;
                // Example with MD5 (16-byte digest), a 16-byte key and a 16-byte IV: total 32
                // gives two passes. D1 hashes password and salt, and D2 hashes D1, password and
                // salt; each is re-hashed iterations-1 times. The key gets D1 and the IV gets D2.
                // A length of 0 skips the loop and returns an empty array.
                while (position < length)
                {
                    hash.Initialize();

                    // passwordFirst only moves the previous digest after the password. On the
                    // first pass the digest is empty, so the order changes nothing there.
                    if (!passwordFirst)
                    {
                        hash.Transform(digest, 0, digest.Length, digest, 0);
                    }
                    hash.Transform(passwordBytes, 0, passwordBytes.Length, passwordBytes, 0);
                    if (passwordFirst)
                    {
                        hash.Transform(digest, 0, digest.Length, digest, 0);
                    }
                    hash.Process(salt, 0, salt.Length);
                    digest = CryptographyHelper.GetHashDigestBytes(hash);
                    // An iterations value of 1 or less keeps the single digest. Each extra round
                    // hashes the previous digest alone, without password or salt.
                    for (int round = 1; round < iterations; round++)
                    {
                        hash.Initialize();
                        digest = hash.ComputeHash(digest);
                    }

                    // The last pass copies only the bytes still needed, so the tail of its digest
                    // is dropped.
                    while (position < length && digestIndex < digest.Length)
                    {
                        result[position++] = digest[digestIndex++];
                    }

                    blockCount++;
                    digestIndex = 0;
                }

                return result;
            }
        }
    }
}
