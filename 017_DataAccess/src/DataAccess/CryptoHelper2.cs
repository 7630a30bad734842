/*
 * Derives byte arrays of a requested length from a secret and a seed. The first three public
 * methods build keyed hash objects over the secret and pass them to ExpandHash, which chains hash
 * outputs until the output is full. XorCipherBlocks does this once per half of the secret and XORs
 * the two streams. DeriveKeyBytes instead runs an inner and an outer hash each round, with a
 * prefix that grows by one byte per round.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace DataAccess
{
    internal sealed class CryptoHelper2
    {
        public static byte[] ComputeHashBytes(byte[] secret, byte[] seed, int length)
        {
            ConnectionStateProbe hmac = new ConnectionStateProbe(secret);
            return ExpandHash(hmac, seed, length);
        }

        public static byte[] ComputeKeyedHashBytes(byte[] secret, byte[] seed, int length)
        {
            CertificateHolder hmac = new CertificateHolder(secret);
            return ExpandHash(hmac, seed, length);
        }

        public static byte[] XorCipherBlocks(byte[] secret, byte[] seed, int length)
        {
            int secretLength = secret.Length;
            // firstHalf is read from the start of the secret and secondHalf from its end, so if
            // the rounded halfLength exceeds half of an odd length, the middle byte lands in both
            // halves.
            int halfLength = (int)CacheExpiryScheduler.RoundValue(secretLength / 2d, 189, 'å');
            byte[] firstHalf = new byte[halfLength];
            byte[] secondHalf = new byte[halfLength];
            ByteArrayBridge.CopyBytes<Array, Array>(secret, 0, firstHalf, 0, halfLength, 725, 658);
            ByteArrayBridge.CopyBytes<Array, Array>(secret, secretLength - halfLength, secondHalf, 0, halfLength, 957, 1018);

            HmacAlgorithm firstHash = new HmacAlgorithm(firstHalf);
            TruncatedKeyedHash secondHash = new TruncatedKeyedHash(secondHalf);
            byte[] firstOutput = ExpandHash(firstHash, seed, length);
            byte[] secondOutput = ExpandHash(secondHash, seed, length);

            byte[] result = new byte[firstOutput.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = (byte)(firstOutput[i] ^ secondOutput[i]);
            }
            return result;
        }

        public static byte[] DeriveKeyBytes(byte[] secret, byte[] seed, int length)
        {
            // innerHash absorbs the prefix, the secret and the seed, while outerHash absorbs the
            // secret and then the inner digest.
            HashAlgorithm outerHash = (HashAlgorithm)ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079458857, 16, 4, 13L), 529, 'ɍ');
            HashAlgorithm innerHash = (HashAlgorithm)ResultListBase.CreateHasher<string>(ReturnValueCommand.DecodeTableEntry(1079448491, 15, 8, 14L), 515, 'ɟ');
            // The label starts at byte 65 and rises each round as the prefix grows, so round one
            // hashes one 65 byte, round two hashes two 66 bytes and round three hashes three 67
            // bytes.
            byte label = 65;
            byte[] output = new byte[length];
            byte[] prefix = new byte[100];
            int prefixLength = 1;
            int remaining = output.Length;
            int offset = 0;

            while (remaining > 0)
            {
                for (int i = 0; i < prefixLength; i++)
                {
                    prefix[i] = label;
                }

                MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(innerHash, 926, 'Κ');
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(innerHash, prefix, 0, prefixLength, prefix, 0, 'ĸ', 262);
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(innerHash, secret, 0, secret.Length, secret, 0, 'ɲ', 588);
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(innerHash, seed, 0, seed.Length, 930, 957);
                byte[] innerDigest = (byte[])CryptoHelpers.ComputeHashBytes(innerHash);

                MelmeTro.Formatters.toupper.InitializeHash<HashAlgorithm>(outerHash, 231, 'ã');
                PushPatternMocker.TransformHashBlock<HashAlgorithm>(outerHash, secret, 0, secret.Length, secret, 0, 'C', 125);
                execmodel.VariableRange.ComputeHashBytes<HashAlgorithm>(outerHash, innerDigest, 0, innerDigest.Length, 777, 790);
                byte[] outerDigest = (byte[])CryptoHelpers.ComputeHashBytes(outerHash);

                // Copies a full digest, except that the last copy is cut to the bytes still
                // needed.
                ByteArrayBridge.CopyBytes<Array, Array>(outerDigest, 0, output, offset, Math.Min(outerDigest.Length, remaining), 826, 893);
                // remaining drops by a full digest even after a shortened last copy, so it can go
                // negative, which ends the loop. With length 40 and a 16-byte digest, the copies
                // are 16, 16 and 8 bytes.
                remaining -= outerDigest.Length;
                offset += outerDigest.Length;
                prefixLength++;
                label++;
            }
            return output;
        }

        /// <summary>
        /// Each round hashes the previous chained value to get next, then hashes next followed by
        /// the seed to get an output block. The first round chains from the seed itself.
        /// </summary>
        private static byte[] ExpandHash(SecureKeyedHashBase hmac, byte[] seed, int length)
        {
            byte[] output = new byte[length];
            byte[] previous = seed;
            int hashLength = MelmeTro.Formatters.lfind.GetHashSize<HashAlgorithm>(hmac, 'Ĺ', 'Ĺ') / 8;
            // The first hashLength bytes of buffer hold the chained value and the rest hold the
            // seed. The seed is written once and stays fixed, and only the front is overwritten
            // each round.
            byte[] buffer = new byte[hashLength + seed.Length];
            ByteArrayBridge.CopyBytes<Array, Array>(seed, 0, buffer, hashLength, seed.Length, 713, 654);
            int remaining = length;
            int offset = 0;

            while (remaining > 0)
            {
                byte[] next = (byte[])BlockEncoder.Combine<Array>(MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hmac, previous, 161, 241), 78, 12);
                ByteArrayBridge.CopyBytes<Array, Array>(next, 0, buffer, 0, next.Length, 617, 558);
                byte[] block = (byte[])BlockEncoder.Combine<Array>(MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(hmac, buffer, 794, 842), 65, 3);
                // ComputeSlot derives count from the block length and the bytes still needed, and
                // offset and remaining both move by that count.
                int count = TableBuilder.ComputeSlot(block.Length, remaining, 355, 'Ă');
                Array.Copy(block, 0, output, offset, count);
                offset += count;
                remaining -= count;
                previous = next;
            }
            return output;
        }

        internal static void ActivateForm<T0>(T0 form, char code1, short code2) where T0 : Form
        {
            // The form is activated only when code1 XOR code2 equals 48, and any other pair leaves
            // it untouched.
            if ((code1 ^ code2) == 48)
            {
                form.Activate();
            }
        }
    }
}
