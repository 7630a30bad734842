/*
 * DES-style cipher base with 64-bit key and block sizes. It hands its mode and padding to
 * DesEncryptor and DesDecryptor and generates 8-byte keys and IVs from CryptoHelper's random
 * source. It refuses any key whose first eight bytes equal one of the four rows in WeakKeys or the
 * twelve in SemiWeakKeys.
 */
using System.Resources;
using System.Security.Cryptography;

namespace App.Messaging
{
	internal class WeakKeyCipher : SymmetricCipherBase
	{
		protected const int BlockSize3 = 8;
		public WeakKeyCipher()
		{
			legalKeySizes = new KeySizeRange[] { new KeySizeRange(64, 64, 0) };
			legalBlockSizes = new KeySizeRange[] { new KeySizeRange(64, 64, 0) };
			blockSize = 64;
			feedbackSize = 64;
			keySize = 64;
			cipherMode = ReportKind.Summary;
			paddingMode = ResultState.Pending;
		}
		public override IBlockCodec CreateDecryptor(byte[] g, byte[] i)
		{
			return new DesDecryptor(g, i, cipherMode, paddingMode);
		}
		public override IBlockCodec CreateEncryptor(byte[] g, byte[] i)
		{
			return new DesEncryptor(g, i, cipherMode, paddingMode);
		}
		public override void GenerateKey()
		{
			// keySize / 8 gives 8 bytes. The key goes through the overridden SetKey, so a
			// generated key that matches a table row is rejected there with CipherException.
			SetKey(CryptoHelper.GenerateRandomBytes(keySize / 8));
		}
		public override void GenerateIV()
		{
			SetIV(CryptoHelper.GenerateRandomBytes(feedbackSize / 8));
		}
		public override void SetKey(byte[] g)
		{
			// Runs before the base stores anything, so a rejected key leaves the previous key in
			// place.
			CheckWeakKey(g, 0);
			base.SetKey(g);
		}
		protected static void CheckWeakKey(byte[] g, int i)
		{
			// Both checks start at offset 0 whatever i holds, and g needs at least eight bytes.
			if (IsWeakKeyAt(g, 0) || IsSemiWeakKeyAt(g, 0))
			{
				throw new CipherException("Invalid key: too weak.");
			}
		}
		public static bool IsSemiWeakKey(byte[] g) { return IsSemiWeakKeyAt(g, 0); }
		/// <summary>
		/// Compares the eight bytes from offset i with each table row, leaving a row at the first
		/// mismatch; n reaching 8 means all eight matched. With fewer than eight bytes after i,
		/// indexing may throw.
		/// </summary>
		public static bool IsSemiWeakKeyAt(byte[] g, int i)
		{
			int l = 0;
			int n = 0;
			for (; l < SemiWeakKeys.Length; l++)
			{
				n = 0;
				for ( ; n < 8; n++)
				{
					if (SemiWeakKeys[l][n] != g[n + i])
					{
						break;
					}
				}
				if (n == 8)
				{
					return true;
				}
			}
			return false;
		}
		public static bool IsWeakKey(byte[] g) { return IsWeakKeyAt(g, 0); }
		/// <summary>
		/// Uses the same exact byte match as IsSemiWeakKeyAt, over the WeakKeys table.
		/// </summary>
		public static bool IsWeakKeyAt(byte[] g, int i)
		{
			int l = 0;
			int n = 0;
			for (; l < WeakKeys.Length; l++)
			{
				n = 0;
				for ( ; n < 8; n++)
				{
					if (WeakKeys[l][n] != g[n + i])
					{
						break;
					}
				}
				if (n == 8)
				{
					return true;
				}
			}
			return false;
		}
		private static byte[][] WeakKeys = {
			new byte[]{ 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01, 0x01 },
			new byte[]{ 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE, 0xFE },
			new byte[]{ 0x1F, 0x1F, 0x1F, 0x1F, 0x0E, 0x0E, 0x0E, 0x0E },
			new byte[]{ 0xE0, 0xE0, 0xE0, 0xE0, 0xF1, 0xF1, 0xF1, 0xF1 }
		};
		private static byte[][] SemiWeakKeys = {
			new byte[]{ 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE },
			new byte[]{ 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01, 0xFE, 0x01 },
			new byte[]{ 0x1F, 0xE0, 0x1F, 0xE0, 0x0E, 0xF1, 0x0E, 0xF1 },
			new byte[]{ 0xE0, 0x1F, 0xE0, 0x1F, 0xF1, 0x0E, 0xF1, 0x0E },
			new byte[]{ 0x01, 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1 },
			new byte[]{ 0xE0, 0x01, 0xE0, 0x01, 0xF1, 0x01, 0xF1, 0x01 },
			new byte[]{ 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E, 0xFE },
			new byte[]{ 0xFE, 0x1F, 0xFE, 0x1F, 0xFE, 0x0E, 0xFE, 0x0E },
			new byte[]{ 0x01, 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E },
			new byte[]{ 0x1F, 0x01, 0x1F, 0x01, 0x0E, 0x01, 0x0E, 0x01 },
			new byte[]{ 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1, 0xFE },
			new byte[]{ 0xFE, 0xE0, 0xFE, 0xE0, 0xFE, 0xF1, 0xFE, 0xF1 }
		};
	}
}
