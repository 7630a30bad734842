/*
 * Encrypts and decrypts settings strings with a key and an initialization vector, both cut from
 * one derived byte array. Each public Encrypt or Decrypt call disposes the previous codec and
 * creates a new one from the key and IV. It then feeds the bytes through that codec in 32-byte
 * steps, ending with one ProcessBlock call. Results travel as Base64 over UTF-8 text, and the last
 * codecs created stay in fields until Release disposes them.
 */
using EvdeFen.Sql;
using EvdeFen.Util;
using EvdeFen.Util.Security;
using System;
using System.Data.Common;
using System.Security;

namespace App.Messaging
{
    sealed internal class Aes256Provider : SettingsEncryptor
    {
        public const string AlgorithmName = "AES256";

        private readonly byte[] m_abyKey;
        private readonly byte[] m_abyInitVector;

        private readonly SymmetricCipher2 m_block_cipher;

        /// <summary>
        /// Kept between calls only so the next call or Release can dispose it; every Encrypt or
        /// Decrypt replaces it.
        /// </summary>
        private IBlockCodec m_encryptor;
        private IBlockCodec m_decryptor;

        // Associate the symmetric key with the init vector
        private Aes256Provider(byte[] key, byte[] IV)
        {
            m_block_cipher = CryptoHelper.CreateSymmetricAlgorithm("aes");
            m_block_cipher.Padding = ResultState.Active;
            m_block_cipher.Mode = ReportKind.Errors;

            m_abyKey = key;
            m_abyInitVector = IV;
        }

        public static Aes256Provider CreateFromKeyString(string decryptionKey)
        {
            // Bytes 0 to 31 of the array returned for length 48 become the key and bytes 32 to 47
            // the IV. Array.Copy throws if that array holds fewer than 48 bytes.
            byte[] key = SettingsEncryptor.TruncateKey(decryptionKey, 48);
            byte[] K = new byte[32];
            byte[] V = new byte[16];

            Array.Copy(key, 0, K, 0, 32);
            Array.Copy(key, 32, V, 0, 16);

            return new Aes256Provider(K, V);
        }

        public override string GetKeyId()
        {
            return AlgorithmName;
        }

        // Use the generated key and IV to encrypt plain text
        public override string Encrypt(string i)
        {
            byte[] abyInputData = StringUtil.GetBytes(i, "utf-8");

            // each value starts from the init vector, as a decryptor made later expects
            if (m_encryptor != null) m_encryptor.Dispose();
            m_encryptor = m_block_cipher.CreateEncryptor(m_abyKey, m_abyInitVector);

            byte[] encrypt = Encrypt(abyInputData, m_encryptor);
            string str = StringUtil.ToBase64(encrypt);

            // Return the encrypted text
            return str;
        }

        // Use the generated key and IV to decrypt encrypted text
        public override string Decrypt(string ehstr)
        {
            byte[] inputs = StringUtil.FromBase64(ehstr);
            if (m_decryptor != null) m_decryptor.Dispose();
            m_decryptor = m_block_cipher.CreateDecryptor(m_abyKey, m_abyInitVector);
            byte[] abyInputData = Decrypt(inputs, m_decryptor);
            string str = StringUtil.GetString(abyInputData, "utf-8");

            // Return the plain text
            return str;
        }

        /// <summary>
        /// Disposes both codecs and nulls the fields, so a second call does nothing. A later
        /// Encrypt or Decrypt creates fresh codecs.
        /// </summary>
        public override void Release()
        {
            if (m_decryptor != null)
            {
                m_decryptor.Dispose();
                m_decryptor = null;

            }
            if (m_encryptor != null)
            {
                m_encryptor.Dispose();
                m_encryptor = null;

            }
        }

        /// <summary>
        /// Transforms whole 32-byte chunks while more than 32 bytes remain, then hands the rest (1
        /// to 32 bytes, or 0 for empty input) to ProcessBlock. For 70 bytes, chunks start at
        /// offsets 0 and 32, then 6 bytes go from offset 64. For exactly 64 bytes the loop runs
        /// once and the final call gets 32.
        /// </summary>
        private byte[] Encrypt(byte[] inputs, IBlockCodec encryptor)
        {
            byte[] output = new byte[inputs.Length];

            int rem = inputs.Length;
            int ir = 0;
            int ie = 0;

            while (rem>32)
            {
                int s = encryptor.Transform(inputs, ir, 32, output, ie);
                rem -= 32;
                ir += 32;
                // The output offset advances by the count Transform reports, not by a fixed 32.
                ie += s;
            }

            var work = encryptor.ProcessBlock(inputs, ir, rem);
            // Only rem bytes of the final result are copied, so the output array is exactly as
            // long as the input.
            Array.Copy(work, 0, output, ie, rem);

            return output;
        }

        /// <summary>
        /// Uses the same chunking as the Encrypt helper, run through the decryptor.
        /// </summary>
        private byte[] Decrypt(byte[] inputs, IBlockCodec decryptor)
        {
            byte[] output = new byte[inputs.Length];

            int rem = inputs.Length;
            int ir = 0;
            int ie = 0;

            while (rem > 32)
            {
                int s = decryptor.Transform(inputs, ir, 32, output, ie);
                rem -= 32;
                ir += 32;
                ie += s;
            }
            var work = decryptor.ProcessBlock(inputs, ir, rem);
            Array.Copy(work, 0, output, ie, rem);

            return output;
        }
    }
}
