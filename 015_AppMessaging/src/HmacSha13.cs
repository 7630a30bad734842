/*
 * Generates an AES keystream by encrypting a 16-byte counter and XORs it into data, one 16-byte
 * block at a time. The counter starts with byte 0 set to 1 and advances after every block.
 * Successive ProcessBlocks and XorKeystream calls therefore continue the same stream and must be
 * made in data order. Failures inside the transform are reported as IOException.
 */
using System;
using System.IO;
using System.Resources;

namespace App.Messaging
{
	sealed internal class HmacSha13
	{
		internal SymmetricCipher2 Cipher;

		internal IBlockCodec Transform;

		internal byte[] Counter = new byte[16];

		internal int BlockSize = 16;
		
		public HmacSha13(byte[] key)
		{
			Cipher = CryptoHelper.CreateSymmetricAlgorithm("aes");
			CryptoHelper.SetBlockMode(Cipher, ReportKind.Detail);
			// The encryptor is created with an all-zero 16-byte second argument. Each block's
			// uniqueness comes from the counter.
			Transform = Cipher.CreateEncryptor(key, (new byte[BlockSize]));
			for(int index=1; index<this.Counter.Length; index++) {
				Counter[index] = 0;
			}
			Counter[0] = 1;
		}
		
		public int GetBlockSize()
		{
			return BlockSize;
		}
		
		private void IncrementCounter()
		{
			// Byte 0 is the least significant byte. It carries into the next byte only when it
			// wraps to 0, so FF 00 … becomes 00 01 ….
			for(int index=0; index<Counter.Length; index++) {
				Counter[index] = (byte) ((Counter[index]+1) & 0xff);
				if(Counter[index] != 0) break;
			}
		}
		
		public byte[] NextKeystreamBlock()
		{
			byte[] block = new byte[Counter.Length];
			Transform.Transform(Counter, 0, 16, block, 0);
			IncrementCounter();
			return block;
		}
		
		public void XorKeystream(byte[] data)
		{
			// Only exactly one 16-byte block is accepted here. Longer data goes through
			// ProcessBlocks.
			if(data.Length != Counter.Length) {
				throw new IOException("Wrong data size for AES encryption.");
			}
			try {
				byte[] keystream = NextKeystreamBlock();
				for(int index=0; index<data.Length; index++) {
					data[index] ^= keystream[index];
				}
			}
			catch(Exception) {
				throw new IOException("Unable to get keystream block.");
			}
		}
		
		public void ProcessBuffer(byte[] data)
		{
			ProcessBlocks(data, 0, data.Length);
		}
		
		public void ProcessBlocks(byte[] data, int offset, int count)
		{
			// The length must be a whole number of blocks. For example, 32 consumes two counter
			// values, while 20 throws before any keystream is used.
			if(count % this.BlockSize != 0) {
				throw new IOException("EncryptData: Block size mismatch.");
			}
			try {
				while(count>0) {
					byte[] keystream = NextKeystreamBlock();
					for(int index=0; index<keystream.Length; index++) {
						data[offset+index] ^= keystream[index];
					}
					offset = offset + this.BlockSize;
					count = count - this.BlockSize;
				}
			}
			catch(Exception) {
				throw new IOException("EncryptData: Unable to encrypt data.");
			}
		}
		
	} /*HmacSha13*/
}
