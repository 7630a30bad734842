/*
 * Wraps one 256-bit key around an AesEnvelope so settings strings can be turned into Base64
 * ciphertext and back. FromKeyString derives the key. Encrypt and Decrypt each convert between
 * UTF-8 text and bytes around a single envelope call. No per-call objects are held, so Release has
 * nothing to free.
 */
using EvdeFen.Sql;
using EvdeFen.Util;
using EvdeFen.Util.Security;
using System;

namespace App.Messaging
{
    sealed internal class Aes256KeyProvider : SettingsEncryptor
    {

        public const string KeyOnlyAlgorithmName = "AES256PK";

        private readonly byte[] m_abyKey;

        private readonly AesEnvelope m_block_cipher;

        // Associate the symmetric key with the cipher
        private Aes256KeyProvider(byte[] key)
        {
            m_block_cipher = new AesEnvelope();

            m_abyKey = key;
        }

        public static Aes256KeyProvider FromKeyString(string decryptionKey)
        {
            // Only bytes 0 to 31 of the array TruncateKey returns for length 48 are kept as the
            // key. Array.Copy throws if that array holds fewer than 32 bytes.
            byte[] key = SettingsEncryptor.TruncateKey(decryptionKey, 48);
            byte[] K = new byte[32];

            Array.Copy(key, 0, K, 0, 32);

            return new Aes256KeyProvider(K);
        }

        public override string GetKeyId()
        {
            return KeyOnlyAlgorithmName;
        }

        // Use the generated key to encrypt plain text
        public override string Encrypt(string i)
        {
            byte[] abyInputData = StringUtil.GetBytes(i, "utf-8");

            byte[] encrypt = m_block_cipher.Encrypt(m_abyKey, abyInputData);
            string str = StringUtil.ToBase64(encrypt);

            // Return the encrypted text
            return str;
        }

        // Use the generated key to decrypt encrypted text
        public override string Decrypt(string ehstr)
        {
            // The input has to be Base64 text produced by Encrypt with the same key; the decrypted
            // bytes are read back as UTF-8.
            byte[] inputs = StringUtil.FromBase64(ehstr);
            byte[] abyInputData = m_block_cipher.Decrypt(m_abyKey, inputs);
            string str = StringUtil.GetString(abyInputData, "utf-8");

            // Return the plain text
            return str;
        }

        public override void Release()
        {
        }
    }
}
