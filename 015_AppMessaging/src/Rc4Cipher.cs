/*
 * Provides RC4 entry points with the same shapes as the other cipher helpers. Each static method
 * throws System.Exception with one fixed message, so any caller gets that exception and no output.
 */
using System;

namespace App.Messaging
{
    internal sealed class Rc4Cipher
    {
        public static byte[] Encrypt(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static void EncryptStream(byte[] prefix, ByteStream2 input, ByteStream2 output, byte[] key, DigestBase[] digests)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static void DecryptStream(ByteStream2 input, ByteStream2 output, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public static int GetOutputSize(byte[] data, byte[] key)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }
        public Rc4Cipher()
        {
        }
    }
}
