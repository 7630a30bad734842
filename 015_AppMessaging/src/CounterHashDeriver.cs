/*
 * Stretches a seed into a mask of any requested length. It hashes the seed followed by a 4-byte
 * big-endian counter, appends each digest to the output, and truncates the last one. The hash
 * name, SHA1 unless set, picks the algorithm for each Transform call.
 */
using System;

namespace App.Messaging
{
	internal sealed class CounterHashDeriver : BlockTransform
	{
		private string hashName;

		public string HashName
		{
			get
			{
				return GetHashName();
			}
			set
			{
				SetHashName(value);
			}
		}

		public CounterHashDeriver()
		{
			hashName = "SHA1";
		}

		public string GetHashName()
		{
			return hashName;
		}

		public void SetHashName(string value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}
			hashName = value;
		}

		public override byte[] Transform(byte[] seed, int length)
		{
			if (seed == null)
			{
				throw new ArgumentNullException("rgbSeed");
			}
			if (length < 0)
			{
				throw new Exception("Argument cannot be neagtive (cbReturn).");
			}
			byte[] mask = new byte[length];
			DigestBase hash = CryptoHelper.CreateHashAlgorithm(hashName);
			byte[] counterBytes = new byte[4];
			int hashLength = CryptoHelper.GetHashSizeBits(hash) / 8;
			int counter = 0;
			int offset = 0;
			// With a 20-byte digest and length 50, counters 0, 1 and 2 write at offsets 0, 20 and
			// 40, and the last copy keeps only 10 bytes. A length of 0 returns an empty array.
			while (offset < length)
			{
				counterBytes[0] = (byte)(counter >> 24);
				counterBytes[1] = (byte)(counter >> 16);
				counterBytes[2] = (byte)(counter >> 8);
				counterBytes[3] = (byte)counter;
				byte[] seedCopy = new byte[seed.Length];
				hash.Transform(seed, 0, seed.Length, seedCopy, 0);
				hash.ProcessBlock(counterBytes, 0, 4);
				byte[] digest = CryptoHelper.GetHash(hash);
				if (hashLength <= length - offset)
				{
					ArrayUtil.Copy(digest, 0, mask, offset, hashLength);
				}
				else
				{
					ArrayUtil.Copy(digest, 0, mask, offset, length - offset);
				}
				// Clears the hash so the next counter value is hashed with the seed alone.
				hash.Reset();
				counter++;
				offset += hashLength;
			}
			return mask;
		}
	}
}
