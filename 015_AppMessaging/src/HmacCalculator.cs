using System;

namespace App.Messaging
{
	/// <summary>
	/// HMAC (RFC 2104) over a hash of 64-byte blocks: PrepareKey(hash, key) readies the key once (a key
	/// longer than a block is hashed), ComputeMac(hash, key, data) is the MAC of data under the readied key.
	/// </summary>
	internal abstract class HmacCalculator
	{
		private const int BlockLength = 64;

		public static byte[] PrepareKey(HashAlgorithmBase hash, byte[] key)
		{
			return key.Length > BlockLength ? hash.ComputeHash(key) : key;
		}

		/// <summary>
		/// H((K ^ opad) || H((K ^ ipad) || data)), K the key padded with zeros to a block.
		/// </summary>
		public static byte[] ComputeMac(HashAlgorithmBase hash, byte[] key, byte[] data)
		{
			byte[] inner = new byte[BlockLength + data.Length];
			byte[] outerPad = new byte[BlockLength];
			for (int i = 0; i < BlockLength; i++)
			{
				byte keyByte = i < key.Length ? key[i] : (byte)0;
				inner[i] = (byte)(keyByte ^ 0x36);
				outerPad[i] = (byte)(keyByte ^ 0x5C);
			}
			Array.Copy(data, 0, inner, BlockLength, data.Length);
			byte[] innerHash = hash.ComputeHash(inner);
			byte[] outer = new byte[BlockLength + innerHash.Length];
			Array.Copy(outerPad, 0, outer, 0, BlockLength);
			Array.Copy(innerHash, 0, outer, BlockLength, innerHash.Length);
			return hash.ComputeHash(outer);
		}
	}
}
