/*
 * Produces one digest from two: each block passed to HashCore goes through an Md5Digest2 and
 * through a digest obtained by name, and HashFinal joins their results. Reset swaps in new
 * instances of both, so each run starts fresh.
 */
using System;

namespace App.Messaging
{
	internal sealed class CombinedDigest : DigestBase
	{
		private DigestBase md5;

		private DigestBase sha1;

		public CombinedDigest()
		{
			HashSizeBits = 288;
			try
			{
				Reset();
			}
			catch (Exception)
			{
			}
		}

		protected override void HashCore(byte[] data, int offset, int count)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			md5.Transform(data, offset, count, data, offset);
			sha1.Transform(data, offset, count, data, offset);
		}

		protected override byte[] HashFinal()
		{
			byte[] rgbSeed = new byte[0];
			md5.ProcessBlock(rgbSeed, 0, rgbSeed.Length);
			sha1.ProcessBlock(rgbSeed, 0, rgbSeed.Length);
			byte[] md5Hash = CryptoHelper.GetHash(md5);
			byte[] sha1Hash = CryptoHelper.GetHash(sha1);
			// HashSizeBits of 288 gives a 36-byte buffer. The 16-byte MD5 value fills the front,
			// and the second hash follows at offset 16.
			HashBytes = new byte[HashSizeBits / 8];
			ArrayUtil.Copy(md5Hash, 0, HashBytes, 0, md5Hash.Length);
			ArrayUtil.Copy(sha1Hash, 0, HashBytes, md5Hash.Length, sha1Hash.Length);
			return HashBytes;
		}

		public override void Reset()
		{
			md5 = new Md5Digest2();
			sha1 = DigestBase.CreateByName("SHA1");
		}
	}
}
