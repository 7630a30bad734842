using System;
using System.Text;

namespace EvdeFen.Util.Security
{
    /// <summary>
    /// Encrypts and decrypts setting values as text with a key derived from a key string.
    /// </summary>
    internal abstract class SettingsEncryptor
    {
        /// <summary>
        /// The UTF-8 bytes of the key string cut or filled with zeros to the given length.
        /// </summary>
        public static byte[] TruncateKey(string key, int length)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key ?? "");
            byte[] result = new byte[length];
            Array.Copy(bytes, result, Math.Min(bytes.Length, length));
            return result;
        }

        /// <summary>The name of the algorithm, stored beside encrypted values.</summary>
        public abstract string GetKeyId();

        public abstract string Encrypt(string text);

        public abstract string Decrypt(string text);

        /// <summary>Frees what the encryptor holds.</summary>
        public abstract void Release();
    }
}
