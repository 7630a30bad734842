/*
 * RC4 helper whose every method, whatever its arguments, throws a plain Exception saying RC4 needs
 * UseCryptoAPI, so no RC4 data is ever produced here.
 */
using System;

namespace App.Messaging {
    internal sealed class Rc4Unavailable {
		public static byte[] Encrypt(byte[] data, byte[] key){
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
        public static byte[] Decrypt(byte[] data, byte[] key){
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static void EncryptStream(byte[] prefix, ByteStream input, ByteStream output, byte[] key, HashAlgorithmBase[] digests){
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static void DecryptStream(ByteStream input, ByteStream output, byte[] key){
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
        /// <summary>
        /// Even the length query throws, so callers cannot size buffers through this class first.
        /// </summary>
        public static int GetOutputLength(byte[] data, byte[] key){
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
	}	
}
