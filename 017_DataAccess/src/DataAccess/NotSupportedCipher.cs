/*
 * Offers decrypt and encrypt entry points that never process their data: each always throws an
 * Exception whose message comes from a decoded table entry.
 */
using System;

namespace DataAccess
{
	internal sealed class NotSupportedCipher
	{
		public NotSupportedCipher()
		{
		}

		static NotSupportedCipher()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		public static byte[] DecryptUnsupported(byte[] data, byte[] key)
		{
			throw new Exception(ReturnValueCommand.DecodeTableEntry(1079433307, 26, 0, 4L));
		}

		public static byte[] EncryptUnsupported(byte[] data, byte[] key)
		{
			throw new Exception(ReturnValueCommand.DecodeTableEntry(1079433307, 25, 0, 14L));
		}
	}
}
