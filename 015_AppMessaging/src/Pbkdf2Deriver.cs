/*
 * Derives a key from password bytes and a salt with a keyed hash. Each output block XORs together
 * a chain of keyed-hash results, and the blocks are joined and cut to the requested size. Settings
 * go in through the setters, and GetBytes creates the keyed hash by name and runs DeriveKey;
 * keySize is in bits.
 */
using System;

namespace App.Messaging
{
	internal sealed class Pbkdf2Deriver
	{
		private string hashName = "HMACSHA1";

		private byte[] password = new byte[0];

		private byte[] salt = new byte[0];

		private static byte[] Empty = new byte[0];

		private int iterationCount;

		private int keySize;

		private byte[] derivedKey;

		public const int DefaultIterations = 200;

		public string GetHashName()
		{
			return hashName;
		}

		public void SetHashName(string value)
		{
			hashName = value;
		}

		public byte[] GetPassword()
		{
			return password;
		}

		public void SetPassword(byte[] value)
		{
			password = value;
		}

		public byte[] GetSalt()
		{
			return salt;
		}

		public void SetSalt(byte[] value)
		{
			salt = value;
		}

		public int GetIterationCount()
		{
			return iterationCount;
		}

		public void SetIterationCount(int value)
		{
			iterationCount = value;
		}

		public int GetKeySize()
		{
			return keySize;
		}

		public void SetKeySize(int value)
		{
			keySize = value;
		}

		public byte[] GetBytes()
		{
			return DeriveKey(CryptoHelper.CreateKeyedHashAlgorithm(GetHashName()), GetPassword(), GetSalt(), GetIterationCount(), GetKeySize());
		}

		public byte[] DeriveKey(KeyedHashBase hmac, byte[] passwordBytes, byte[] saltBytes, int iterations, int keyLength)
		{
			// keyLength arrives in bits, and a size that is not a multiple of 8 is rounded down.
			keyLength /= 8;
			int hashLength = CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8;
			derivedKey = new byte[keyLength];
			// Rejects more bytes than 2^32 - 1 blocks could hold, since the block number is
			// written in 4 bytes.
			if ((long)keyLength > (Math.Pow(2.0, 32.0) - 1.0) * (double)hashLength)
			{
				throw new MailException(200, "derived key too long");
			}
			if (passwordBytes == null)
			{
				passwordBytes = Pbkdf2Deriver.Empty;
			}
			if (saltBytes == null)
			{
				saltBytes = Pbkdf2Deriver.Empty;
			}
			// Example: 256 bits is 32 bytes; with a 20-byte hash that gives 2 blocks, so 40 bytes
			// are built and the first 32 are kept.
			int blockCount = this.CeilingDivide(keyLength, hashLength);
			byte[] output = new byte[blockCount * hashLength];
			int outputOffset = 0;
			for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
			{
				DeriveBlock(hmac, passwordBytes, saltBytes, iterations, blockIndex, output, outputOffset);
				outputOffset += hashLength;
			}
			PlatformUtils.CopyBytes(output, 0, this.derivedKey, 0, keyLength);
			return this.derivedKey;
		}

		private static void DeriveBlock(KeyedHashBase hmac, byte[] passwordBytes, byte[] saltBytes, int iterations, int blockIndex, byte[] output, int outputOffset)
		{
			// Block numbers start at 1 and are appended to the salt in big-endian order.
			blockIndex++;
			byte[] block = new byte[saltBytes.Length + 4];
			PlatformUtils.CopyBytes(saltBytes, 0, block, 0, saltBytes.Length);
			block[saltBytes.Length] = (byte)((4278190080L & (long)blockIndex) >> 24);
			block[saltBytes.Length + 1] = (byte)((16711680L & (long)blockIndex) >> 16);
			block[saltBytes.Length + 2] = (byte)((65280L & (long)blockIndex) >> 8);
			block[saltBytes.Length + 3] = (byte)(255L & (long)blockIndex);
			byte[] result = new byte[CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8];
			// The first pass hashes the salt plus the block number and each later pass hashes the
			// previous result; every result is XORed into result, which starts at zero. With
			// iterations of 0 the block stays all zeros. Each pass resets hmac and keys it with
			// the password again.
			for (int iteration = 0; iteration < iterations; iteration++)
			{
				hmac.Reset();
				CryptoHelper.SetKeyedHashKey(hmac, passwordBytes);
				hmac.ProcessBlock(block, 0, block.Length);
				block = CryptoHelper.GetHash(hmac);
				Pbkdf2Deriver.XorInto(result, block);
			}
			PlatformUtils.CopyBytes(result, 0, output, outputOffset, result.Length);
		}

		private static void XorInto(byte[] target, byte[] source)
		{
			for (int i = 0; i < target.Length; i++)
			{
				target[i] ^= source[i];
			}
		}

		private int CeilingDivide(int dividend, int divisor)
		{
			// Example: 32 / 20 gives 1, plus 1 for the remainder, so 2; 40 / 20 gives exactly 2.
			return dividend / divisor + ((dividend % divisor <= 0) ? 0 : 1);
		}
	}
}
