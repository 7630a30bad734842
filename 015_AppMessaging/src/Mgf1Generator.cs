/*
 * Expands a seed into a mask of any requested length. It hashes the seed followed by a 4-byte
 * big-endian counter that starts at 0, and joins the digests in order. The hash named by HashName,
 * SHA1 unless set, is created once per Transform call and re-initialized after each digest.
 */
using System;

namespace App.Messaging
{
    internal sealed class Mgf1Generator : ByteTransform
    {
        private string hashName;

        public Mgf1Generator()
        {
            hashName = "SHA1"; //$NON-NLS-1$
        }

        public String GetHashName()
        {
            return hashName;
        }

        public void SetHashName(String value)
        {
            if (value == null)
            {
                throw new System.ArgumentNullException("value"); //$NON-NLS-1$
            }
            hashName = value;
        }

        public String HashName { get { return GetHashName(); } set { SetHashName(value); } }

        public override byte[] Transform(byte[] seed, int length)
        {
            if (seed == null)
            {
                throw new System.ArgumentNullException("rgbSeed"); //$NON-NLS-1$
            }

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException("Argument cannot be neagtive (cbReturn)."); //$NON-NLS-1$
            }

            byte[] result = new byte[length];
            HashAlgorithmBase hash = CryptographyHelper.CreateHashAlgorithm(hashName);
            byte[] counterBytes = new byte[4];
            int hashLength = CryptographyHelper.GetHashStateBits(hash) / 8;
            int counter = 0;
            byte[] digest;
            for (int offset = 0; offset < length; )
            {
                // The counter is written most significant byte first, so counter 1 gives the bytes
                // 0, 0, 0, 1.
                counterBytes[0] = (byte)(counter >> 24);
                counterBytes[1] = (byte)(counter >> 16);
                counterBytes[2] = (byte)(counter >> 8);
                counterBytes[3] = (byte)(counter);
                byte[] scratch = new byte[seed.Length];
                hash.Transform(seed, 0, seed.Length, scratch, 0);
                hash.Process(counterBytes, 0, 4);
                digest = CryptographyHelper.GetHashDigestBytes(hash);

                // Only the last digest is cut short: for length 50 and a 20-byte digest, counters
                // 0, 1 and 2 copy 20, 20 and 10 bytes.
                if (hashLength <= length - offset)
                {
                    Array.Copy(digest, 0, result, offset, hashLength);
                }
                else
                {
                    Array.Copy(digest, 0, result, offset, length - offset);
                }

                // Re-initializing is needed because the same hash object serves every counter
                // value.
                hash.Initialize();
                counter++;
                offset += hashLength;
            }
            return result;
        }
    }
}
