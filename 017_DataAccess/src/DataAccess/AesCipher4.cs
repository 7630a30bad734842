/*
 * Wraps a CipherEngine in two stream transforms behind a BlockCipher front end with 128-bit
 * blocks. The shared cipherState holds a stream position and a final-block flag. SetOffset and
 * SetEnabled change that state, and each call to CreateEncryptorCore or CreateDecryptorCore copies
 * the current values into the new transform, so the setters must be called before the transform is
 * created. CreateEncryptorCore yields an AesDecryptor, which drives the engine's Encrypt on each
 * block. CreateDecryptorCore yields an AesEncryptor, which drives Decrypt and also receives a tag.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed class AesCipher4 : BlockCipher
	{
		public AesCipher4()
		{
			// State starts at position 0 with the final flag off, and a transform created without
			// a prior SetOffset or SetEnabled call gets these values.
			this.cipherState = new AesCipher.AesEncryptor.CipherState();
			this.cipherState.Position = 0L;
			this.cipherState.IsFinal = false;
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(256, 256, 0)
			};
			this.LegalKeySizes = new KeySizes[]
			{
				new KeySizes(128, 128, 64)
			};
			this.KeySizeValue = 256;
			this.BlockSizeValue = 128;
			this.FeedbackSizeValue = 128;
			this.cipherState.IsFinal = false;
			// Any CryptographicException from SetKeyBits(128) is ignored, so construction still
			// finishes if that key length is refused.
			try
			{
				this.SetKeyBits(128);
			}
			catch (CryptographicException)
			{
			}
		}

		protected override bool IsValidBitLength(int bits)
		{
			// Only 64 and 96 pass; every other length, 128 included, returns false.
			bool result = bits == 64 || bits == 96;
			return result;
		}

		public override void GenerateKey()
		{
			// KeySizeValue is 256 after construction, so this draws 32 random bytes unless the key
			// size is changed.
			this.SetKeyBytes(CryptoHelpers.CreateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV is always 12 random bytes (96 bits), whatever BlockSizeValue holds.
			this.SetIVBytes(CryptoHelpers.CreateRandomBytes(12));
		}

		public void SetOffset(long offset)
		{
			this.cipherState.Position = offset;
		}

		public void SetEnabled(bool enabled)
		{
			this.cipherState.IsFinal = enabled;
		}

		public override ICryptoStreamTransform CreateEncryptorCore(byte[] key, byte[] iv, byte[] data)
		{
			// Position and IsFinal are read here, so later SetOffset or SetEnabled calls do not
			// reach this transform; the key-bit count comes from GetKeyBits, not from the key
			// array's length.
			ICryptoTransform cryptoTransform = new AesCipher4.AesDecryptor(key, iv, data, this.GetKeyBits(), this.cipherState.Position, this.cipherState.IsFinal);
			return (ICryptoStreamTransform)((object)cryptoTransform);
		}

		public override ICryptoStreamTransform CreateDecryptorCore(byte[] key, byte[] iv, byte[] data, byte[] tag)
		{
			// Unlike the other factory, this passes the tag and no key-bit count to the transform.
			object obj = new AesCipher4.AesEncryptor(key, iv, data, tag, this.cipherState.Position, this.cipherState.IsFinal);
			return (ICryptoStreamTransform)obj;
		}

		private AesCipher.AesEncryptor.CipherState cipherState;

		internal sealed class AesDecryptor : BlockCipherTransform, ICryptoStreamTransform, ICryptoTransform, IDisposable
		{
			/// <summary>
			/// The base is given 16-byte sizes, CBC mode and no padding.
			/// </summary>
			internal AesDecryptor(byte[] key, byte[] iv, byte[] data, int keyBits, long position, bool isFinal) : base(iv, 16, 16, CipherMode.CBC, PaddingMode.None, 16)
			{
				this.context = new FileReadStream.FileHandleInfo();
				this.context.Handle = new CipherEngine();
				this.ReuseEnabled = true;
				this.MultiBlockEnabled = true;
				this.FinalBlockPending = true;
				// Exceptions from Configure or SetFinalBlock are swallowed, so a failure there is
				// not reported to the caller.
				try
				{
					// A null tag and true as the last flag are passed here; AesEncryptor passes
					// its tag and false.
					this.context.Handle.Configure(key, iv, data, null, keyBits, position, true);
					this.context.Handle.SetFinalBlock(isFinal);
				}
				catch (Exception)
				{
				}
			}

			public override void ResetState(byte[] input, byte[] output, int count)
			{
				this.context.Handle.SetBuffers(input, output, null, count);
			}

			protected override void EncryptBlock()
			{
				// Each block in InputBuffer is replaced by the engine's Encrypt output.
				this.InputBuffer = this.context.Handle.Encrypt(this.InputBuffer);
			}

			public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				object obj = this.context.Handle.Transform(inputBuffer, inputOffset, inputCount);
				return (byte[])obj;
			}

			public byte[] GetOutput()
			{
				// Returns whatever the engine reports as its IV.
				object obj = this.context.Handle.GetIv();
				return (byte[])obj;
			}

			public void SetInput(byte[] input)
			{
				// This transform takes no input through SetInput: every call throws AppException.
				throw new AppException(MelmeTro.core.ConnectionOption.DecodeString(8, 1116062033, 6));
			}

			private FileReadStream.FileHandleInfo context;

			internal sealed class DecryptorState
			{
				internal PrivilegeDescriptor state;
			}
		}

		internal sealed class AesEncryptor : ModeTransformBase, ICryptoStreamTransform, ICryptoTransform, IDisposable
		{
			internal AesEncryptor(byte[] key, byte[] iv, byte[] data, byte[] tag, long position, bool isFinal) : base(iv, 16, 16, CipherMode.CBC, PaddingMode.None, 16)
			{
				this.cipher = new CipherEngine();
				this.ReuseEnabled = true;
				this.MultiBlockEnabled = true;
				this.FinalBlockPending = true;
				try
				{
					// 16 is passed where AesDecryptor passes the key-bit count, along with the
					// caller's tag and false as the last flag; failures are swallowed as in
					// AesDecryptor.
					this.cipher.Configure(key, iv, data, tag, 16, position, false);
					this.cipher.SetFinalBlock(isFinal);
				}
				catch (Exception)
				{
				}
			}

			public override void ApplyIv(byte[] input, byte[] output, byte[] extra, int count)
			{
				this.cipher.SetBuffers(input, output, extra, count);
			}

			protected override void ProcessBlock()
			{
				// Each block in InputBuffer is replaced by the engine's Decrypt output.
				this.InputBuffer = this.cipher.Decrypt(this.InputBuffer);
			}

			public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				object result = this.cipher.Transform(inputBuffer, inputOffset, inputCount);
				return (byte[])result;
			}

			public byte[] GetOutput()
			{
				object obj = this.cipher.GetIv();
				return (byte[])obj;
			}

			public void SetInput(byte[] input)
			{
				// Unlike AesDecryptor.SetInput, this hands the bytes to the engine as its IV.
				this.cipher.SetIv(input);
			}

			private CipherEngine cipher;
		}
	}
}
