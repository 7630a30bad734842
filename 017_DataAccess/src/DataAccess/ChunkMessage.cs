/*
 * Defines two binary message layouts and a key derivation helper. ChunkMessage writes a 16-bit
 * version and a 16-bit length-prefixed payload through NativeBinaryBuffer, and its reader
 * constructor reads the same layout back from a BinaryBuffer. Envelope writes an Int32 prefix, a
 * length-prefixed header, an Int32 marker, and then a length-prefixed body and footer. KeyDeriver
 * builds a key of the requested length in the manner of PBKDF2: DeriveKey splits the length into
 * 20-byte blocks, ComputeBlock chains HMAC rounds over the salt plus a block index and XORs them
 * together, and the blocks are joined and the last one is cut short.
 */
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using nsoftware.IPWorksSSH;

namespace DataAccess
{
    internal sealed class ChunkMessage
    {
        public int Version = 0;
        public byte[] Payload = ProtocolDefaults.EmptyBytes;

        /// <summary>
        /// A null Payload writes a zero length and no bytes, so null and empty payloads serialize
        /// to the same bytes.
        /// </summary>
        public byte[] Serialize()
        {
            NativeBinaryBuffer writer = new NativeBinaryBuffer();
            writer.WriteInt16(Version);

            if (Payload != null)
            {
                writer.WriteInt16(Payload.Length);
                writer.WriteAll(Payload);
            }
            else
            {
                writer.WriteInt16(0);
            }

            return (byte[])writer.ToArray();
        }

        /// <summary>
        /// Reads the fields in the order Serialize writes them: the version, then the length, then
        /// that many payload bytes.
        /// </summary>
        internal ChunkMessage(BinaryBuffer reader)
        {
            Version = reader.ReadInt16();
            int length = reader.ReadInt16();
            Payload = reader.ReadBytes(length);
        }

        public ChunkMessage()
        {
        }

        /// <summary>
        /// Keeps a reference to the caller's array, so later changes to it show up in Payload.
        /// </summary>
        public ChunkMessage(int algorithm, byte[] encryptedKey)
        {
            Version = algorithm;
            Payload = encryptedKey;
        }

        internal sealed class HandleHolder
        {
            internal IntPtr Handle;

            internal HandleHolder()
            {
            }
        }
    }

    internal sealed class Envelope
    {
        public int Prefix = 0;
        public int Marker = 0;

        public byte[] Header;
        public byte[] Body;
        public byte[] Footer;

        /// <summary>
        /// Every array is preceded by its Int32 length, and a null array writes length 0, so null
        /// and empty encode the same. Marker sits between the header and the body.
        /// </summary>
        public byte[] Encode()
        {
            NativeBinaryBuffer writer = new NativeBinaryBuffer();
            writer.WriteInt32(Prefix);

            if (Header != null)
            {
                writer.WriteInt32(Header.Length);
                writer.WriteAll(Header);
            }
            else
            {
                writer.WriteInt32(0);
            }

            writer.WriteInt32(Marker);

            if (Body != null)
            {
                writer.WriteInt32(Body.Length);
                writer.WriteAll(Body);
            }
            else
            {
                writer.WriteInt32(0);
            }

            if (Footer != null)
            {
                writer.WriteInt32(Footer.Length);
                writer.WriteAll(Footer);
            }
            else
            {
                writer.WriteInt32(0);
            }

            return (byte[])writer.ToArray();
        }

        internal static bool GroupSucceeded<T0>(T0 group, char key1, short key2) where T0 : Group
        {
            return group.Success;
        }

        internal static string GetNamespaceName<T0>(T0 type, char key1, short key2) where T0 : Type
        {
            return type.Namespace;
        }
    }

    internal sealed class KeyDeriver
    {
        /// <summary>
        /// Secret is the HMAC key, Salt begins each block's input, and Iterations is how many
        /// chained HMAC rounds each block runs.
        /// </summary>
        internal byte[] Secret = null;
        internal byte[] Salt = null;
        internal int Iterations = 0;
    
        public KeyDeriver()
        {
        }

        public KeyDeriver(byte[] key, byte[] ctr, int iter)
        {
            Secret = key;
            Salt = ctr;
            Iterations = iter;
        }

        private byte[] ComputeHmac(byte[] key, byte[] data)
        {
            byte[] hmac = (byte[])EvdeFen.Functions.RAND.ComputeHash<HashAlgorithm>(new KeyedHashVariantC(key), data, 'ͦ', '͔');
            return hmac;
        }

        private byte[] ComputeBlock(byte[] password, byte[] salt, int count)
        {
            // U is the salt followed by four index bytes. Only the last of them is set, to the low
            // byte of count.
            byte[] U = new byte[salt.Length + 4];
            Buffer.BlockCopy(salt, 0, U, 0, salt.Length);
            U[salt.Length + 3] = (byte)count;

            byte[] T = new byte[20];

            // Each round feeds the previous HMAC output back in and XORs it into T. If Iterations
            // is zero, T stays all zeros.
            for (int i = 1; i <= Iterations; i++)
            {
                U = ComputeHmac(password, U);
                for (int c = 0; c < U.Length; c++)
                {
                    T[c] ^= U[c];
                }
            }

            return T;
        }

        public byte[] DeriveKey(int count)
        {
            byte[] derivedKeyBytes = new byte[count];

            int hashSize = 20;

            // With count 50: tBlocks = 1 + 49/20 = 3, tLastBlockSize = 60 − 50 = 10, and
            // tFirstBlockSize = 10. The third block copies 10 bytes at offset 40. With count 0,
            // tBlocks is 1 and no bytes are copied.
            int tBlocks = 1 + (count - 1) / hashSize;
            int tLastBlockSize = hashSize * tBlocks - count;
            int tFirstBlockSize = hashSize - tLastBlockSize;

            for (int block = 0; block < tBlocks; block++)
            {
                byte[] T = ComputeBlock(Secret, Salt, block + 1);

                int blockSize = hashSize;
                // Only the final block is shortened. Each earlier block copies all 20 bytes at
                // offset 20 × block.
                if (block + 1 == tBlocks)
                    blockSize = tFirstBlockSize;

                // copy required length for last block
                Buffer.BlockCopy(T, 0, derivedKeyBytes, hashSize * block, blockSize);
            }

            return derivedKeyBytes;
        }
    }
}
