using System;
using System.IO;

namespace App.Messaging {
    /// <summary>
    /// RC2 over arrays and streams with the given key size in bits. Every entry point refuses to
    /// run in FIPS mode.
    /// </summary>
    internal sealed class Rc2Helper {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int keySize){
            // ensure module is not in FIPS compliant mode if this algorithm is to be used
            if (AuthenticatorSettings.FipsMode) {
                throw new CryptoException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
            }
            
            // generate encryptor object
			Rc2KeySchedule rc2 = new Rc2KeySchedule();
			rc2.KeySize = keySize;
			rc2.Padding = CacheLevel.Memory;
			SymmetricAlgorithm algorithm = rc2;
            
            return algorithm.CreateEncryptor(key,iv).Process(data,0,data.Length);
        }
		public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int keySize){
			// ensure module is not in FIPS compliant mode if this algorithm is to be used
			if (AuthenticatorSettings.FipsMode) {
				throw new CryptoException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			
			Rc2KeySchedule rc2 = new Rc2KeySchedule();
			rc2.KeySize = keySize;
			rc2.Padding = CacheLevel.Memory;
			SymmetricAlgorithm algorithm = rc2;

			return algorithm.CreateDecryptor(key,iv).Process(data,0,data.Length);
		}
		/// <summary>
		/// The prefix is encrypted ahead of the input and must fit in the first buffer of
		/// BlockSize*1000 bytes. Digests cover the plaintext, prefix included, and each non-null
		/// digest is initialised first.
		/// </summary>
		public static void EncryptStream(byte[] prefix, ByteStream input, ByteStream output, byte[] key, byte[] iv, int keySize, HashAlgorithmBase[] digests){
			// ensure module is not in FIPS compliant mode if this algorithm is to be used
			if (AuthenticatorSettings.FipsMode) {
				throw new CryptoException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			
			IStreamCodec codec = null;
			
			Rc2KeySchedule rc2 = new Rc2KeySchedule();
			rc2.KeySize = keySize;
			rc2.Padding = CacheLevel.Memory;
			SymmetricAlgorithm algorithm = rc2;
			codec = algorithm.CreateEncryptor(key,iv);
         
            // Input is worked through in full buffers of 1000 blocks. Only the last, shorter part
            // goes to Process, which adds the padding.
            byte[] inBuffer = new byte[codec.BlockSize * 1000];
            byte[] outBuffer = new byte[codec.OutputBlockSize * 1000];

			int count = 0;
			int written = 0;
			if (prefix.Length != 0) {
				System.Array.Copy(prefix,inBuffer,prefix.Length);
				count = prefix.Length;
			}

			// reset the digest
			for (int i = 0; i < digests.Length; i++) {
				if (digests[i] != null){
					digests[i].Initialize();
				}
			}
			
			// do the encryption
			while ((count = count + Math.Max(0, input.ReadInto(inBuffer,count,inBuffer.Length - count))) > 0){
				if (count != inBuffer.Length) {
					break;
				}
				written = codec.Transform(inBuffer,0,count,outBuffer,0);
				
				// update the hash as we go
				for (int j = 0; j < digests.Length; j++) {
					if (digests[j] != null){
						// Digests are fed the same plaintext that was just encrypted, before the
						// counter is cleared.
						digests[j].Transform(inBuffer,0,count,inBuffer,0);
					}
				}
				
				output.WriteRange(outBuffer,0,written);
				count = 0;
			}
			output.WriteBytes(codec.Process(inBuffer,0,count));
			for (int k = 0; k < digests.Length; k++) {
				if (digests[k] != null){
					digests[k].Process(inBuffer,0,count);
				}
			}
		}
		/// <summary>
		/// Full buffers are decrypted as they arrive and the last partial one goes to Process,
		/// which removes the padding.
		/// </summary>
		public static void DecryptStream(ByteStream input, ByteStream output, byte[] key, byte[] iv, int keySize){
			// ensure module is not in FIPS compliant mode if this algorithm is to be used
			if (AuthenticatorSettings.FipsMode) {
				throw new CryptoException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			
			IStreamCodec codec = null;
			
			Rc2KeySchedule rc2 = new Rc2KeySchedule();
			rc2.KeySize = keySize;
			rc2.Padding = CacheLevel.Memory;
			SymmetricAlgorithm algorithm = rc2;
			codec = algorithm.CreateDecryptor(key,iv);
			
			byte[] inBuffer = new byte[codec.BlockSize * 1000];
			byte[] outBuffer = new byte[codec.OutputBlockSize * 1000];
			
			int count = 0;
			try {
				while ((count = input.ReadBytes(inBuffer)) > 0) {
					if (count != inBuffer.Length) {
						break;
					}
					
					int written = codec.Transform(inBuffer,0,count,outBuffer,0);
					output.WriteRange(outBuffer,0,written);
					count = 0;
				}
			}
			catch (System.Exception ex){
				// read-till-timeout streams will likely not be perfect...
				if (!((ex is System.IO.IOException) && (ex.Message.IndexOf("timed out") >= 0))) {
					throw new CodedException(ex);
				}
			}
			output.WriteBytes(codec.Process(inBuffer,0,count == -1 ? 0 : count));
		}
        /// <summary>
        /// Despite its name, this returns the cipher block size, which the key and iv must suit.
        /// </summary>
        public static int GetOutputLength(byte[] key, byte[] iv, int keySize){
			// ensure module is not in FIPS compliant mode if this algorithm is to be used
			if (AuthenticatorSettings.FipsMode) {
				throw new CryptoException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			
			Rc2KeySchedule rc2 = new Rc2KeySchedule();
			rc2.KeySize = keySize;
			rc2.Padding = CacheLevel.Memory;
			
			return rc2.CreateEncryptor(key,iv).BlockSize;
		}
	}	
}
