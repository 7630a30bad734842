/*
 * Wraps the "3des" algorithm obtained from CryptographyHelper for one-shot and streamed encryption
 * and decryption, setting Padding to CacheLevel.Memory first in every method. Each method hands
 * the codec a fresh copy of the IV. The stream methods move data through buffers of 1000 cipher
 * blocks, pass full buffers through Transform and leave the final partial buffer to Process.
 * EncryptStream also feeds the same plaintext into any caller-supplied digests, which it
 * initializes itself.
 */
using System;
using System.IO;

namespace App.Messaging {
    internal sealed class TripleDesHelper {
        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv){
            // generate encryptor object
            SymmetricAlgorithm algorithm = CryptographyHelper.CreateSymmetricAlgorithm("3des");
			algorithm.Padding = CacheLevel.Memory;
			
            // The encryptor receives ivCopy rather than iv, so the caller's array is never handed
            // to it.
            byte[] ivCopy = new byte[iv.Length];
            System.Array.Copy(iv,0,ivCopy,0,iv.Length);

            return algorithm.CreateEncryptor(key,ivCopy).Process(data,0,data.Length);
        }
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv){
            // generate decryptor object
            SymmetricAlgorithm algorithm = CryptographyHelper.CreateSymmetricAlgorithm("3des");
			algorithm.Padding = CacheLevel.Memory;
			
            byte[] ivCopy = new byte[iv.Length];
            System.Array.Copy(iv,0,ivCopy,0,iv.Length);
            
            return algorithm.CreateDecryptor(key,ivCopy).Process(data,0,data.Length);
        }
		public static void EncryptStream(byte[] prefix, ByteStream input, ByteStream output, byte[] key, byte[] iv, HashAlgorithmBase[] digests){
			IStreamCodec codec = null;
			
			// symmetric encryptor object
            SymmetricAlgorithm algorithm = CryptographyHelper.CreateSymmetricAlgorithm("3des");
			algorithm.Padding = CacheLevel.Memory;
            
            byte[] ivCopy = new byte[iv.Length];
            System.Array.Copy(iv,0,ivCopy,0,iv.Length);
			codec = algorithm.CreateEncryptor(key,ivCopy);
         
            // Each buffer holds 1000 blocks; with an 8-byte BlockSize that is 8000 input bytes per
            // Transform call.
            byte[] inBuffer = new byte[codec.BlockSize * 1000];
            byte[] outBuffer = new byte[codec.OutputBlockSize * 1000];

			int count = 0;
			int written = 0;
			// prefix must be non-null and fit in inBuffer; its bytes count as the start of the
			// plaintext and are encrypted and hashed like the rest.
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
						// Digests see plaintext, not ciphertext, and use inBuffer as their own
						// output buffer.
						digests[j].Transform(inBuffer,0,count,inBuffer,0);
					}
				}
				
				output.WriteRange(outBuffer,0,written);
				count = 0;
			}
			output.WriteBytes(codec.Process(inBuffer,0,count));
			for (int k = 0; k < digests.Length; k++) {
				if (digests[k] != null){
					// Finishes each digest on the same tail bytes that went to Process, so every
					// digest covers the prefix plus all input.
					digests[k].Process(inBuffer,0,count);
				}
			}
		}
		public static void DecryptStream(ByteStream input, ByteStream output, byte[] key, byte[] iv){
			IStreamCodec codec = null;
			
            // symmetric decryptor object
            SymmetricAlgorithm algorithm = CryptographyHelper.CreateSymmetricAlgorithm("3des");
			algorithm.Padding = CacheLevel.Memory;
            
            byte[] ivCopy = new byte[iv.Length];
            System.Array.Copy(iv,0,ivCopy,0,iv.Length);
			codec = algorithm.CreateDecryptor(key,ivCopy);
			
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
				// read till timeout streams will most likely not have data to the end
				// mark - so put a try for io exception that timed out and if not then
				// pass it along
				if (!((ex is System.IO.IOException) && (ex.Message.IndexOf("timed out") >= 0))) {
					throw new CodedException(ex);
				}
			}
			// count is -1 only if ReadBytes returned -1, and that case is passed to Process as 0
			// bytes.
			output.WriteBytes(codec.Process(inBuffer,0,count == -1 ? 0 : count));
		}
        public static int GetOutputLength(byte[] key, byte[] iv){
            SymmetricAlgorithm algorithm = CryptographyHelper.CreateSymmetricAlgorithm("3des");
			algorithm.Padding = CacheLevel.Memory;
            
			byte[] ivCopy = new byte[iv.Length];
            System.Array.Copy(iv,0,ivCopy,0,iv.Length);
			// Returns the encryptor's BlockSize, not the length of any ciphertext.
			return algorithm.CreateEncryptor(key,ivCopy).BlockSize;
		}
	}	
}
