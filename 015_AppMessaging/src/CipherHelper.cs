/*
 * Derives byte strings of a requested length from a secret and a seed or random value.
 * ApplyCipherOne and ApplyCipherTwo each wrap the secret in one keyed-hash object and pass it to
 * ExpandHash. ApplyCascadedCipher expands the two halves of the secret separately and XORs the two
 * outputs. DeriveKeyBytes chains a SHA1 hash into an MD5 hash on each pass and fills the output in
 * hash-sized chunks.
 */
using System;

namespace App.Messaging
{
    internal sealed partial class CipherHelper
    {
        public static byte[] ApplyCipherOne(byte[] secret, byte[] seed, int length)
        {
            return ExpandHash(new HmacSha2562(secret), seed, length);
        }

        public static byte[] ApplyCipherTwo(byte[] secret, byte[] seed, int length)
        {
            return ExpandHash(new HmacSha3842(secret), seed, length);
        }

        public static byte[] ApplyCascadedCipher(byte[] secret, byte[] seed, int length)
        {
            int secretLength = secret.Length;
            // Rounding up makes the halves overlap by one byte when the secret has an odd length.
            // For a 5-byte secret, halfLength is 3, so the first half takes bytes 0 to 2 and the
            // second half takes bytes 2 to 4.
            int halfLength = (int)Math.Ceiling(secretLength / 2.0);
            byte[] firstHalf = new byte[halfLength];
            byte[] secondHalf = new byte[halfLength];
            ArrayUtil.Copy(secret, 0, firstHalf, 0, halfLength);
            ArrayUtil.Copy(secret, secretLength - halfLength, secondHalf, 0, halfLength);
            Md5KeyGenerator md5Hmac = new Md5KeyGenerator(firstHalf);
            HmacBase sha1Hmac = new HmacSha12(secondHalf);
            byte[] md5Output = ExpandHash(md5Hmac, seed, length);
            byte[] sha1Output = ExpandHash(sha1Hmac, seed, length);
            byte[] result = new byte[md5Output.Length];
            for (int index = 0; index < result.Length; index++)
            {
                // The loop runs over md5Output's length and reads sha1Output at the same index, so
                // both expansions must return at least that many bytes.
                result[index] = (byte)(md5Output[index] ^ sha1Output[index]);
            }
            return result;
        }

        public static byte[] DeriveKeyBytes(byte[] secret, byte[] random, int length)
        {
            DigestBase md5 = DigestBase.CreateByName("MD5");
            DigestBase sha1 = DigestBase.CreateByName("SHA1");
            // The label byte and its repeat count grow together: pass one hashes one byte of 0x41,
            // pass two hashes two bytes of 0x42, and so on.
            byte label = 0x41;
            byte[] output = new byte[length];
            // Salt holds at most 100 label bytes, so the requested length may span at most 100
            // passes before labelLength exceeds the buffer.
            byte[] salt = new byte[100];
            int labelLength = 1, remaining = output.Length, offset = 0;
            while (remaining > 0)
            {
                for (int index = 0; index < labelLength; index++)
                {
                    salt[index] = label;
                }
                sha1.Reset();
                sha1.Transform(salt, 0, labelLength, salt, 0);
                sha1.Transform(secret, 0, secret.Length, secret, 0);
                sha1.ProcessBlock(random, 0, random.Length);
                byte[] sha1Hash = CryptoHelper.GetHash(sha1);

                md5.Reset();
                md5.Transform(secret, 0, secret.Length, secret, 0);
                md5.ProcessBlock(sha1Hash, 0, sha1Hash.Length);
                byte[] md5Hash = CryptoHelper.GetHash(md5);
                // Copies up to 16 bytes of the hash each pass; the last pass copies only what
                // remains of output.
                ArrayUtil.Copy(md5Hash, 0, output, offset, Math.Min(md5Hash.Length, remaining));
                remaining -= md5Hash.Length;
                offset += md5Hash.Length;

                labelLength++;
                label++;
            }
            return output;
        }
    }
}
