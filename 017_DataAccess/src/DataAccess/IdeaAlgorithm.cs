/*
 * Provides the IDEA block cipher through the SymmetricCipherBase value fields. The constructor
 * sets a 128-bit key, a 64-bit block, CBC and no padding. Each Create call builds an IdeaEncryptor
 * or IdeaDecryptor from the given key and IV, plus the mode, padding and feedback size current at
 * that call. Key expansion and block arithmetic live in IdeaKeyMath.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace DataAccess
{
	internal class IdeaAlgorithm : SymmetricCipherBase
	{
		internal sealed class KeyCache
		{
			internal KeyCache()
			{
			}

			internal int Count;

			internal ArrayList Items;
		}

		internal sealed class KeyHolder
		{
			internal KeyHolder()
			{
			}

			internal BaseCommand Key;
		}

		public IdeaAlgorithm()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			// Mode, padding and feedback size are copied here, so settings changed after this call
			// do not reach the returned transform.
			object result = new IdeaDecryptor(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
			return result as ICryptoTransform;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			object result = new IdeaEncryptor(key, iv, this.ModeValue, this.PaddingValue, this.FeedbackSizeValue);
			return result as ICryptoTransform;
		}

		public override void GenerateKey()
		{
			// 128 / 8 gives a 16-byte random key; GenerateIV likewise makes 64 / 8 = 8 bytes, one
			// block.
			this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			this.SetIVBytes(CryptoHelpers.CreateRandomBytes(this.BlockSizeValue / 8));
		}

		public override void SetKeyBytes(byte[] key)
		{
			base.SetKeyBytes(key);
		}

		static IdeaAlgorithm()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal static Type ResolveType<T0>(T0 typeName, bool throwOnError, bool ignoreCase, char _, short __) where T0 : class
		{
			return Type.GetType(typeName as string, throwOnError, ignoreCase);
		}
	}
}
