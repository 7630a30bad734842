/*
 * Encrypts and decrypts with modular exponentiation over one modulus, a base value, a private
 * exponent and the public value base^exponent mod modulus. SplitBlocks pads the input and turns it
 * into a pair of numbers, and JoinBlocks turns such a pair back into the original bytes. The key
 * must exist before either call: CreateRoundKey generates one on first use, or LoadRoundKey
 * installs one. Decryption also needs the private exponent.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class ManagedRsa : BlockAsymmetricAlgorithm
	{
		/// <summary>
		/// Base raised to the private exponent mod workState; encryption raises it to each
		/// ephemeral exponent.
		/// </summary>
		private BigNumber4 publicValue;
		/// <summary>
		/// First holds the base and Second the private exponent; Second stays null when only public
		/// parts were loaded.
		/// </summary>
		private EventForwarder2.FieldPair keyPair;

		public ManagedRsa()
			: this(false)
		{
		}

		/// <summary>
		/// When locked is true, LoadRoundKey checks the loaded modulus length against the legal
		/// sizes of 512 to 4096 bits in steps of 64.
		/// </summary>
		public ManagedRsa(bool locked)
		{
			workState = null;
			keyPair.First = null;
			publicValue = null;
			keyPair.Second = null;
			isLocked = locked;
			LegalKeySizesValue = new KeySizes[] { new KeySizes(512, 4096, 64) };
			KeySizeValue = 1024;
		}

		public override byte[] JoinBlocks(byte[][] blocks)
		{
			return Decrypt(blocks);
		}

		public override byte[][] SplitBlocks(byte[] data)
		{
			return PadAndEncrypt(data);
		}

		/// <summary>
		/// Exports modulus as Key, base as Iv, public value as Salt and, only if includePrivate,
		/// the private exponent as Nonce; LoadRoundKey reads the same mapping.
		/// </summary>
		public override KeyMaterial4 CreateRoundKey(bool includePrivate)
		{
			if (keyPair.First == null)
			{
				this.GenerateKey(true);
			}
			KeyMaterial4 key = new KeyMaterial4();
			key.Key = CryptoHelper.GetUnsignedBytes(workState);
			key.Iv = CryptoHelper.GetUnsignedBytes(keyPair.First);
			key.Salt = CryptoHelper.GetUnsignedBytes(publicValue);
			if (includePrivate)
			{
				key.Nonce = CryptoHelper.GetUnsignedBytes(keyPair.Second);
			}
			return key;
		}

		/// <summary>
		/// Needs a nonzero Key plus Iv and Salt, and Nonce is optional; KeySize becomes the modulus
		/// bit length, so a 128-byte Key whose top bit is set gives 1024.
		/// </summary>
		public override void LoadRoundKey(KeyMaterial4 parameters)
		{
			BigNumber4 modulus = null;
			if (parameters.Key != null)
			{
				modulus = new BigNumber4(1, parameters.Key);
			}
			bool valid = modulus != null && modulus.IntValue() != 0 && parameters.Iv != null && parameters.Salt != null;
			if (!valid)
			{
				throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(1, 1116052531, 0));
			}
			if (isLocked && !CryptoHelper.IsValidKeySize(LegalKeySizesValue, modulus.BitLength()))
			{
				CryptoHelper.ValidateKeySizes(LegalKeySizesValue);
			}
			KeySizeValue = modulus.BitLength();
			workState = modulus;
			keyPair.First = new BigNumber4(1, parameters.Iv);
			if (parameters.Salt != null)
			{
				publicValue = new BigNumber4(1, parameters.Salt);
			}
			if (parameters.Nonce != null)
			{
				keyPair.Second = new BigNumber4(1, parameters.Nonce);
			}
		}

		public override string KeyExchangeAlgorithm
		{
			get
			{
				return null;
			}
		}

		public override string SignatureAlgorithm
		{
			get
			{
				return TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.BaseValue.StringEqualityOperation), 2, 1094128878) as string;
			}
		}

		~ManagedRsa()
		{
			Dispose(false);
		}

		protected override void Dispose(bool disposing)
		{
		}

		private byte[] Decrypt(byte[][] blocks)
		{
			if (blocks == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(2, 333546227, '"'));
			}
			if (blocks.Length != 2)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 7, 675225725));
			}
			if (keyPair.First == null)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 4, 675225745));
			}
			if (keyPair.Second == null)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 4, 675225779));
			}
			// Bytes per block, rounding bits up: a 1024-bit modulus gives 128.
			int blockLength = (workState.BitLength() + 7) / 8;
			BigNumber4 first = new BigNumber4(1, blocks[0]);
			BigNumber4 second = new BigNumber4(1, blocks[1]);
			// first^(p-1-x) times second mod p cancels the second^... factor second·y^k mod p,
			// because first is g^k and y is g^x; this relies on exponents reducing mod p-1.
			BigNumber4 value = first.ModPow(workState.Subtract(BigNumber4.One).Subtract(keyPair.Second), workState);
			value = value.Multiply(second).Mod(workState);
			byte[] decoded = value.ToByteArray();
			if (decoded.Length > blockLength)
			{
				throw new CryptographicException(ResponseParser.DecodeStringFromTable(3, 851926208, '\u0091'));
			}
			if (decoded[0] > 2)
			{
				object message = DaemonDataSourceFactory.ResolveName('\u0089', 2, 1485171565, typeof(nsoftware.core.IMxEvents));
				throw new CryptographicException((string)message);
			}
			// Scans for the zero separator that ends the random padding, starting after the type
			// byte at decoded[0].
			int index = 1;
			while (index < decoded.Length && decoded[index] != 0)
			{
				index++;
			}
			// An index below 9 means fewer than eight padding bytes, and an index equal to the
			// length means no separator; both are rejected.
			if (index < 9)
			{
				throw new CryptographicException(MelmeTro.Formatters.toitalic.Ⴃ(991511161, '\t', 7));
			}
			if (index == decoded.Length)
			{
				throw new CryptographicException(ResponseParser.DecodeStringAlternate(3, 333546232, 'Æ'));
			}
			byte[] result = new byte[decoded.Length - index - 1];
			TimeHelper.CopyBlock(decoded, index + 1, result, 0, result.Length);
			return result;
		}

		/// <summary>
		/// Builds the layout 0, 2, nonzero random bytes, 0, data. Data may be at most blockLength -
		/// 11 bytes, so a 128-byte block takes up to 117, which leaves 8 random bytes at indexes 2
		/// to 9 and the separator at 10.
		/// </summary>
		public byte[][] PadAndEncrypt(byte[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException(ResponseParser.DecodeStringAlternate(4, 333546229, 'v'));
			}
			if (keyPair.First == null)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675225746));
			}
			int blockLength = (workState.BitLength() + 7) / 8;
			if (data.Length > blockLength - 11)
			{
				throw new CryptographicException(MelmeTro.core.MIMEPart.Ⴃ(null, 8, '+', 278921529));
			}
			byte[] padded = new byte[blockLength];
			padded[1] = 2;
			CryptoHelper.FillRandomSegment(padded, 2, blockLength - data.Length - 3);
			int index = 2;
			// Random zeros are replaced by 1 so that Decrypt cannot stop at a false separator
			// inside the padding.
			do
			{
				if (padded[index] == 0)
				{
					padded[index] = 1;
				}
				index++;
			}
			while (index < blockLength - data.Length - 1);
			TimeHelper.CopyBlock(data, 0, padded, blockLength - data.Length, data.Length);
			BigNumber4 message = new BigNumber4(1, padded);
			BigNumber4 ephemeral = new BigNumber4(1, CryptoHelper.CreateRandomBytes(KeySizeValue - 1));
			// The ephemeral exponent is redrawn until it does not exceed p-1.
			while (ephemeral.CompareTo(workState.Subtract(BigNumber4.One)) > 0)
			{
				ephemeral = new BigNumber4(1, CryptoHelper.CreateRandomBytes(KeySizeValue - 1));
			}
			byte[][] result = new byte[2][];
			// The ciphertext pair is base^k mod p followed by message·public^k mod p.
			result[0] = keyPair.First.ModPow(ephemeral, workState).ToByteArray();
			BigNumber4 shared = publicValue.ModPow(ephemeral, workState);
			result[1] = message.Multiply(shared).Mod(workState).ToByteArray();
			return result;
		}

		/// <summary>
		/// With fast set, order is built from KeySize - 1 bits; otherwise its bit count comes from
		/// GetPrimeCertainty.
		/// </summary>
		private void GenerateKey(bool fast)
		{
			Random random = new SecureRandom();
			int bits = KeySizeValue - 1;
			if (!fast)
			{
				bits = this.GetPrimeCertainty(KeySizeValue);
			}
			BigNumber4 order = new BigNumber4(bits, 100, random);
			workState = new BigNumber4(KeySizeValue, 100, random);
			bool weak;
			// The base is redrawn while either its power by a fresh random number or its power by
			// order reduces to 1.
			do
			{
				keyPair.First = new BigNumber4(KeySizeValue / 2, random);
				BigNumber4 square = keyPair.First.ModPow(new BigNumber4(2, random), workState);
				BigNumber4 power = keyPair.First.ModPow(order, workState);
				weak = square.IntValue() == 1 || power.IntValue() == 1;
			}
			while (weak);
			// The private exponent must stay below p-1.
			do
			{
				keyPair.Second = new BigNumber4(KeySizeValue, random);
			}
			while (keyPair.Second.CompareTo(workState.Subtract(BigNumber4.One)) >= 0);
			publicValue = keyPair.First.ModPow(keyPair.Second, workState);
		}

		/// <summary>
		/// Step table from key size to a bit count, for example 1024 gives 165. Above 5120 it
		/// returns keySize / 8 + 200, so 6000 gives 950.
		/// </summary>
		private int GetPrimeCertainty(int keySize)
		{
			if (keySize <= 512)
			{
				return 119;
			}
			if (keySize <= 768)
			{
				return 145;
			}
			if (keySize <= 1024)
			{
				return 165;
			}
			if (keySize <= 1280)
			{
				return 183;
			}
			if (keySize <= 1536)
			{
				return 198;
			}
			if (keySize <= 1792)
			{
				return 212;
			}
			if (keySize <= 2048)
			{
				return 225;
			}
			if (keySize <= 2304)
			{
				return 237;
			}
			if (keySize <= 2560)
			{
				return 249;
			}
			if (keySize <= 2816)
			{
				return 249;
			}
			if (keySize <= 3072)
			{
				return 259;
			}
			if (keySize <= 3328)
			{
				return 269;
			}
			if (keySize <= 3584)
			{
				return 279;
			}
			if (keySize <= 3840)
			{
				return 288;
			}
			if (keySize <= 4096)
			{
				return 296;
			}
			if (keySize <= 4352)
			{
				return 305;
			}
			if (keySize <= 4608)
			{
				return 313;
			}
			if (keySize <= 4864)
			{
				return 320;
			}
			if (keySize <= 5120)
			{
				return 328;
			}
			return keySize / 8 + 200;
		}

		static ManagedRsa()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Random subclass whose Sample takes the top 53 bits of an 8-byte RandomNumberGenerator
		/// draw and divides them by 2^53, giving a double in [0, 1).
		/// </summary>
		private sealed class SecureRandom : Random
		{
			private readonly RandomNumberGenerator generator = RandomNumberGenerator.Create();

			protected override double Sample()
			{
				byte[] buffer = new byte[8];
				generator.GetBytes(buffer);
				return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
			}

			public override int Next()
			{
				return (int)(Sample() * int.MaxValue);
			}

			public override int Next(int minValue, int maxValue)
			{
				// System.Random throws ArgumentOutOfRangeException in this case, so the base call
				// keeps that contract.
				if (minValue > maxValue)
				{
					return base.Next(minValue, maxValue);
				}
				// Widened to long so that a range such as int.MinValue to int.MaxValue does not
				// overflow.
				long range = (long)maxValue - minValue;
				return (int)((long)(Sample() * range) + minValue);
			}

			public override void NextBytes(byte[] buffer)
			{
				generator.GetBytes(buffer);
			}
		}

		/// <summary>
		/// Returns text from startIndex onward and ignores both keys; the cast fails unless T0 is
		/// actually a string.
		/// </summary>
		internal static string DecodeConstant<T0>(T0 text, int startIndex, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).Substring(startIndex);
		}
	}
}
