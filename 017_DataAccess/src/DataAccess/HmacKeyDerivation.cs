/*
 * Expands a seed to any number of bytes by hashing the seed followed by a four-byte big-endian
 * counter, then joining one digest per counter value and cutting the last digest short. The hash
 * algorithm is looked up by name. The constructor sets a default name, and SetSecret can replace
 * it before DeriveKey is called.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Stretches a seed into a key of the requested length using a counter-based hash.
    /// </summary>
    internal sealed class HmacKeyDerivation : HmacDigestBase
    {
        /// <summary>
        /// Holds the name of the hash algorithm used for the derivation
        /// </summary>
        private FeedSession.StringHolder hashName = new FeedSession.StringHolder();

        static HmacKeyDerivation()
        {
            QueryNormalizer2.RegisterResourceResolver();
        }

        public HmacKeyDerivation()
        {
            hashName.Text = ReturnValueCommand.DecodeTableEntry(1079448481, 0, 2, 1L);
        }

        public void SetSecret(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(MelmeTro.core.ConnectionOption.DecodeString(13, 1116022935, 3));
            }
            hashName.Text = value;
        }

        public override byte[] DeriveKey(byte[] seed, int length)
        {
            if (seed == null)
            {
                throw new ArgumentNullException(nsoftware.IPWorks.ECertMgr.DecodeString(length, 3, 675226361));
            }
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(StringResolver.DecodeString(6L, null, 994137217, 0));
            }

            byte[] result = new byte[length];
            // A new hash object is built on each call from whatever name is current, so a
            // SetSecret call affects only later derivations.
            HashAlgorithm hash = CryptoHelpers.CreateHash(hashName.Text);
            byte[] counterBytes = new byte[4];
            // Hash size in bits becomes bytes per round. With a 32-byte digest and length 70, the
            // loop runs for counters 0, 1 and 2 and copies 32, 32 and then 6 bytes.
            int blockSize = CryptoHelpers.GetHashSize(hash) / 8;
            int counter = 0;

            // A length of 0 skips the loop and returns an empty array.
            for (int offset = 0; offset < length; offset += blockSize)
            {
                // The counter is written most significant byte first, so counter 1 becomes 00 00
                // 00 01.
                counterBytes[0] = (byte)(counter >> 24);
                counterBytes[1] = (byte)(counter >> 16);
                counterBytes[2] = (byte)(counter >> 8);
                counterBytes[3] = (byte)counter;

                byte[] discard = new byte[seed.Length];
                // The seed is hashed first and the counter closes the hash; the copy written into
                // discard is never read.
                hash.TransformBlock(seed, 0, seed.Length, discard, 0);
                hash.TransformFinalBlock(counterBytes, 0, 4);
                byte[] digest = CryptoHelpers.ComputeHashBytes(hash);

                // Only the final round can need fewer bytes than a full digest.
                if (blockSize > length - offset)
                {
                    Array.Copy(digest, 0, result, offset, length - offset);
                }
                else
                {
                    Array.Copy(digest, 0, result, offset, blockSize);
                }

                // The hash is reset so the next counter value starts from a clean state.
                hash.Initialize();
                counter++;
            }

            return result;
        }

        internal static int ComputeOffset(short selector, int key)
        {
            return ((key ^ selector) - 31) == 0 ? RuntimeHelpers.OffsetToStringData : 8;
        }
    }
}
