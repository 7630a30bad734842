/*
 * Derives key, IV or MAC-key bytes from a password and salt with block-based hashing. A 64-byte
 * diversifier filled with 1, 2 or 3 selects the purpose. Salt and password are each stretched to a
 * multiple of 64 bytes and joined into one input. Every output block hashes the diversifier and
 * then the input, re-hashes the result iterations-1 times, and then adds it back into the input so
 * the next block differs. hashName, password and salt are set through the accessors before a
 * Derive method is called.
 */
using System;

namespace App.Messaging
{
    internal sealed class Pkcs12KeyDerivation
    {
        private const int BlockLength = 64; // 計算で 64 を使用するのでハードコードしておく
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

        public byte[] DeriveKey(int iterations, int length)
        {
            byte[] diversifier = new byte[BlockLength];
            for (int index = 0; index < BlockLength; index++)
            {
                diversifier[index] = 0x01;
            }

            return DeriveCore(iterations, diversifier, length);
        }

        public byte[] DeriveIv(int iterations, int length)
        {
            byte[] diversifier = new byte[BlockLength];
            for (int index = 0; index < BlockLength; index++)
            {
                diversifier[index] = 0x02;
            }

            return DeriveCore(iterations, diversifier, length);
        }

        public byte[] DeriveMacKey(int iterations, int length)
        {
            byte[] diversifier = new byte[BlockLength];
            for (int index = 0; index < BlockLength; index++)
            {
                diversifier[index] = 0x03;
            }

            return DeriveCore(iterations, diversifier, length);
        }

        private byte[] DeriveCore(int iterations, byte[] diversifier, int length)
        {
            HashAlgorithmBase hash = CryptographyHelper.CreateHashAlgorithm(hashName);
            int hLen = hash.HashSize / 8;

            byte[] saltP = null;
            if (salt == null || salt.Length == 0)
            {
                saltP = AuthenticatorSettings.EmptyBytes;
            }
            else
            {
                // The salt is repeated to fill a whole number of 64-byte blocks. For example, an
                // 8-byte salt becomes eight copies (64 bytes), and a 70-byte salt fills 128 bytes
                // by wrapping back to its start.
                saltP = new byte[BlockLength * (int)Math.Ceiling((double)salt.Length / BlockLength)];
                for (int index = 0; index < saltP.Length; index++)
                {
                    saltP[index] = salt[index % salt.Length];
                }
            }

            byte[] passP = null;
            byte[] rgbpass = GetPasswordBytes();
            if (rgbpass == null || rgbpass.Length == 0)
            {
                passP = AuthenticatorSettings.EmptyBytes;
            }
            else
            {
                passP = new byte[BlockLength * (int)Math.Ceiling((double)rgbpass.Length / BlockLength)];
                for (int index = 0; index < passP.Length; index++)
                {
                    passP[index] = rgbpass[index % rgbpass.Length];
                }
            }

            ByteBuffer4 buffer = new ByteBuffer4();
            buffer.Append(saltP);
            buffer.Append(passP);

            byte[] input = buffer.ToArray();
            // Counts the blocks needed to cover length. For example, 24 bytes with a 20-byte
            // digest gives 2 blocks (40 bytes), which are later trimmed to 24.
            int countBlock = (int)Math.Ceiling((double)length / (double)hLen);
            byte[] rk = AuthenticatorSettings.EmptyBytes;
            for (int block = 0; block < countBlock; block++)
            {
                hash.Initialize();
                hash.Transform(diversifier, 0, diversifier.Length, diversifier, 0);
                hash.Process(input, 0, input.Length);
                byte[] t = CryptographyHelper.GetHashDigestBytes(hash); // U1
                for (int round = 1; round < iterations; round++)
                {
                    hash.Initialize();
                    t = hash.ComputeHash(t);
                }

                // The digest is repeated out to 64 bytes so it can be added to each 64-byte chunk
                // of input.
                byte[] expanded = new byte[BlockLength];
                for (int index = 0; index < expanded.Length; index++)
                {
                    expanded[index] = t[index % t.Length];
                }

                // Each chunk becomes chunk plus expanded plus 1, added as a 64-byte big-endian
                // number. carry starts at 1 to supply the plus 1, and a carry out of byte 0 is
                // discarded, so the sum wraps modulo 2^512. This only changes input for the next
                // block.
                for (int chunk = 0; chunk < input.Length / BlockLength; chunk++)
                {
                    int carry = 1;
                    for (int position = 63; position >= 0; position--)
                    {
                        carry += (input[chunk * BlockLength + position] & 0xFF) + (expanded[position] & 0xFF);
                        input[chunk * BlockLength + position] = (byte)carry;
                        carry >>= 8;
                    }
                }

                // rk grows by one digest per block and ends at countBlock times hLen bytes.
                byte[] previous = StringUtil2.CloneBytes(rk);
                rk = new byte[previous.Length + t.Length];
                Array.Copy(previous, 0, rk, 0, previous.Length);
                Array.Copy(t, 0, rk, previous.Length, t.Length);
            }

            ByteBuffer4 pk = new ByteBuffer4();
            pk.Append(rk);
            // Only the leading length bytes of rk are returned.
            return pk.GetRange(0, length);
        }

        private byte[] GetPasswordBytes()
        {
            if (password.Length == 0)
            {
                return AuthenticatorSettings.EmptyBytes;
            }
            else
            {
                // Allocates two bytes per UTF-16 character plus two more. GetBytes fills only the
                // characters, so the last two bytes stay zero: "ab" gives 00 61 00 62 00 00. An
                // empty password gives no bytes, not the two zeros.
                byte[] bytes = new byte[(password.Length + 1) * 2];
                System.Text.Encoding.BigEndianUnicode.GetBytes(password, 0, password.Length, bytes, 0);
                return bytes;
            }
        }
    }
}
