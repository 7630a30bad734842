/*
 * Derives key bytes with a PBKDF2-style loop over a keyed hash. ComputeKey builds that hash from
 * the name held in state, which starts as "SHA256", and passes the salt as the hash key and the
 * output array as the seed to DeriveKey. DeriveKey splits the requested length into hash-sized
 * blocks, DeriveBlock fills each block by iterated hashing and XOR, and the leading bytes are
 * copied into state.Payload. Set the fields through the setters before calling ComputeKey; the
 * returned array is the one held in state, and each derivation replaces it with a new array.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    sealed class Pbkdf2Deriver
    {
        static readonly byte[] EmptyBytes;
        byte[] salt;
        static Pbkdf2Deriver()
        {
            QueryNormalizer2.RegisterResourceResolver();
            EmptyBytes = new byte[0];
        }
        byte[] output;
        int iterations;
        int keyLength;
        /// <summary>
        /// Holds both the name read by GetPassword and, in Payload, the most recently derived key.
        /// </summary>
        CacheNode.NamedBlob state;
        public Pbkdf2Deriver()
        {
            state = new CacheNode.NamedBlob();
            state.Name = "SHA256";
            salt = new byte[0];
            output = new byte[0];
        }
        public string GetPassword()
        {
            return state.Name;
        }

        public void SetPassword(string value)
        {
            state.Name = (value as string);
        }

        public byte[] GetSalt()
        {
            return salt;
        }

        public void SetSalt(byte[] value)
        {
            salt = value;
        }

        public byte[] GetOutput()
        {
            return (output);
        }

        public void SetOutput(byte[] value)
        {
            output = value;
        }

        public int GetIterations()
        {
            return iterations;
        }

        public void SetIterations(int value)
        {
            iterations = value;
        }

        public int GetKeyLength()
        {
            return keyLength;
        }

        public void SetKeyLength(int value)
        {
            keyLength = value;
        }

        public byte[] ComputeKey()
        {
            object result = DeriveKey(CryptoHelpers.CreateKeyedHash(this.GetPassword()), this.GetSalt(), this.GetOutput(), this.GetIterations(), this.GetKeyLength());
            return (result as byte[]);
        }

        public byte[] DeriveKey(KeyedHashAlgorithm algorithm, byte[] key, byte[] data, int iterationCount, int keyBits)
        {
            // The length arrives in bits and is turned into bytes, so 256 becomes 32; any
            // remainder below 8 bits is dropped.
            keyBits = keyBits / 8;
            int hashLength = CryptoHelpers.GetHashSize(algorithm) / 8;

            this.state.Payload = new byte[keyBits];
            // Rejects lengths that would need more blocks than the 4-byte block counter can
            // number.
            if (keyBits > (System.Math.Pow(2, 32) - 1) * hashLength)
            {
                throw new AppException(200, MelmeTro.Formatters.toitalic.DecodeString(991512259, '\u0010', 3));
            }
            if (key == null)
            {
                key = EmptyBytes;
            }
            if (data == null)
            {
                data = EmptyBytes;
            }
            // Rounds up, so a partial final block still gets a full hash block in the buffer.
            int blockCount = GetBlockCount(keyBits, hashLength);
            byte[] buffer = new byte[blockCount * hashLength];
            int offset = 0;
            int block = 0;
            while (block < blockCount)
            {
                DeriveBlock(algorithm, key, data, iterationCount, block, buffer, offset);
                offset += hashLength;
                block++;
            }
            // Keeps only the requested byte count, trimming the unused tail of the last block.
            NetworkUtilities.CopyBytes(buffer, 0, state.Payload, 0, keyBits);
            return (state.Payload);
        }

        static void DeriveBlock(KeyedHashAlgorithm algorithm, byte[] key, byte[] seed, int iterationCount, int blockIndex, byte[] destination, int destinationOffset)
        {
            // Block numbers start at 1 and are appended big-endian after the seed, so block 0
            // hashes the seed followed by 00 00 00 01.
            blockIndex++;
            object data = new byte[seed.Length + 4];
            NetworkUtilities.CopyBytes(seed, 0, ((byte[])data), 0, seed.Length);
            (data as byte[])[seed.Length] = (byte)((blockIndex & 4278190080) >> 24);
            (data as byte[])[seed.Length + 1] = (byte)((blockIndex & 16711680) >> 16);
            (data as byte[])[seed.Length + 2] = (byte)((blockIndex & 65280) >> 8);
            (data as byte[])[seed.Length + 3] = (byte)(blockIndex & 255);
            // Starts as zeros, so after one round it equals the first hash; with an iteration
            // count of 0 the block stays all zeros.
            byte[] result = new byte[CryptoHelpers.GetHashSize(algorithm) / 8];
            int round = 0;
            while (round < iterationCount)
            {
                // Each round resets and rekeys the algorithm before hashing, and the hash output
                // then becomes the next round's input.
                MelmeTro.Formatters.toupper.ResetAlgorithm<HashAlgorithm>(algorithm, 776, '\u030c');
                CryptoHelpers.ApplyHmacKey(algorithm, key);
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(algorithm, (data as byte[]), 0, ((byte[])data).Length, 77, 82);
                data = CryptoHelpers.ComputeHashBytes(algorithm);
                XorInto((result as byte[]), (data as byte[]));
                round++;
            }
            NetworkUtilities.CopyBytes(result, 0, destination, destinationOffset, result.Length);
        }

        static void XorInto(byte[] target, byte[] source)
        {
            int index;
            // The target's length drives the loop, so the source must be at least as long.
            for (index = 0; index < target.Length; index++)
            {
                target[index] ^= source[index];
            }
        }

        int GetBlockCount(int total, int blockSize)
        {
            // Ceiling division: total 40 with blockSize 32 gives 1 + 1 = 2 blocks.
            int count = total / blockSize + (total % blockSize > 0 ? 1 : 0);
            return count;
        }
    }
}
