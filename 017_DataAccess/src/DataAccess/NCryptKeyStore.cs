/*
 * Wraps Windows CNG key storage functions from ncrypt.dll and holds the key material for one
 * cipher instance. Static helpers map algorithm names to small integer ids, map each id to a fixed
 * code, and split an uncompressed elliptic-curve point into its two coordinates. CreateTransform
 * fills keyBlob, InputBuffer, OutputBuffer and state on first use and hands them out in a
 * CipherTransform2. ReleaseTransform copies such a transform back into those same fields.
 * BlockSize 3 and 4 send both calls to separate envelope methods instead.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class NCryptKeyStore : CipherAlgorithmBase2
	{
		public static string ProviderPath;
		public static string ProviderName;
		public static string AlgorithmNameOne;
		public static string AlgorithmNameTwo;
		public static string AlgorithmNameThree;
		public static string AlgorithmNameFour;
		public static string KeyNamePrefix;
		public static string ExportPolicyName;
		public static string AlgorithmName;
		public static string ContainerName2;
		public static int BoundNone;
		public static int BoundOne;
		public static int BoundTwo;
		public static int BoundThree;
		public static int AlternateBlobType;
		public static int BoundFive;
		public static int BoundEight;
		public static int BoundNine;
		public static int AssociatedDataBufferType;
		public static int BoundEleven;
		public static int BoundTwelve;
		private static string CachedValue;
		private static string AltKeyAlgorithmName;
		private static string ProviderHandleName;
		private static string ContainerName;
		private static int CachedFlags;
		private static byte[] EmptyBuffer;
		/// <summary>
		/// Null until CreateTransform generates a key or ReleaseTransform restores one;
		/// CreateTransform uses null to decide whether to build a key.
		/// </summary>
		private byte[] keyBlob;
		private CipherState2 state;
		private bool isExportable;
		private PaddingMode padding;
		private bool isFinalized;
		private byte[] pendingBuffer;
		private byte[] initVector;
		/// <summary>
		/// Struct holding key size, machine-key choice, init vector and TransformFlag; the setters
		/// below write its fields directly.
		/// </summary>
		private EvdeFen.Functions.FDWEEK.KeyParameters options;

		/// <summary>
		/// Each native call returns a uint status code. Strings are passed as UTF-16 because of
		/// CharSet.Unicode.
		/// </summary>
		[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
		private static extern uint NCryptOpenStorageProvider(out IntPtr providerHandle, string providerName, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptCreatePersistedKey(IntPtr providerHandle, out IntPtr keyHandle, string algorithmId, string keyName, int legacyKeySpec, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Unicode)]
		private static extern uint NCryptSetProperty(IntPtr handle, string property, byte[] input, int inputSize, uint flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptFinalizeKey(IntPtr keyHandle, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptExportKey(IntPtr keyHandle, IntPtr exportKeyHandle, string blobType, IntPtr parameterList, byte[] output, int outputSize, out int resultSize, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature", CharSet = CharSet.Unicode)]
		private static extern uint NCryptVerifySignature(IntPtr keyHandle, IntPtr paddingInfo, byte[] hash, int hashSize, byte[] signature, int signatureSize, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptImportKey(IntPtr providerHandle, IntPtr importKeyHandle, string blobType, IntPtr parameterList, out IntPtr keyHandle, byte[] data, int dataSize, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSecretAgreement", CharSet = CharSet.Unicode)]
		private static extern uint NCryptSecretAgreement(IntPtr privateKeyHandle, IntPtr publicKeyHandle, out IntPtr agreedSecretHandle, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptDeriveKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptDeriveKey(IntPtr sharedSecretHandle, string kdf, ref KeyDerivationParams parameterList, byte[] derivedKey, int derivedKeySize, out int resultSize, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = CharSet.Unicode)]
		private static extern uint NCryptFreeObject(IntPtr handle);

		/// <summary>
		/// Compares case-insensitively in a fixed order, so the first match wins. If two configured
		/// names are equal, the lower id is returned. An unknown name gives -1.
		/// </summary>
		public static int AlgorithmNameToId(string name)
		{
			if (StringDecoder.EqualsIgnoreCase(name, ProviderName))
			{
				return 0;
			}
			if (StringDecoder.EqualsIgnoreCase(name, AlgorithmNameOne))
			{
				return 1;
			}
			if (StringDecoder.EqualsIgnoreCase(name, AlgorithmNameTwo))
			{
				return 2;
			}
			if (StringDecoder.EqualsIgnoreCase(name, AlgorithmNameThree))
			{
				return 3;
			}
			if (StringDecoder.EqualsIgnoreCase(name, AlgorithmNameFour))
			{
				return 4;
			}
			return -1;
		}

		/// <summary>
		/// Reverses AlgorithmNameToId for ids 0 to 4. Any other id, including -1, returns a fixed
		/// decoded string instead of null.
		/// </summary>
		public static string IdToAlgorithmName(int id)
		{
			switch (id)
			{
			case 0:
				return ProviderName;
			case 1:
				return AlgorithmNameOne;
			case 2:
				return AlgorithmNameTwo;
			case 3:
				return AlgorithmNameThree;
			case 4:
				return AlgorithmNameFour;
			default:
				return ResponseParser.DecodeStringAlternate(3, 333513041, '2');
			}
		}

		/// <summary>
		/// Ids 0 and 3 share the value 32, so this mapping cannot be inverted. Ids outside 0 to 4
		/// give -1.
		/// </summary>
		public static int GetSeparatorCode(int id)
		{
			switch (id)
			{
			case 0:
				return 32;
			case 1:
				return 48;
			case 2:
				return 66;
			case 3:
				return 32;
			case 4:
				return 57;
			default:
				return -1;
			}
		}

		/// <summary>
		/// Expects a point whose marker byte is 4, the uncompressed SEC1 form, optionally preceded
		/// by one zero byte. The caller must allocate x and y with at least half bytes each, since
		/// the arrays are filled in place and not replaced.
		/// </summary>
		public static void SplitBufferInHalves(byte[] point, ref byte[] x, ref byte[] y)
		{
			int offset = 0;
			if (point[0] == 0)
			{
				offset++;
			}
			if (point[offset] != 4)
			{
				throw new AppException(nsoftware.IPWorks.ECertMgr.DecodeString(14, 7, 675226006));
			}
			// Half is taken from the full length even when a zero byte was skipped. For 65 bytes,
			// half is 32, x gets indexes 1 to 32 and y gets 33 to 64. For 66 bytes with a leading
			// zero, half is still 32, x gets 2 to 33 and y gets 34 to 65.
			int half = (point.Length - 1) / 2;
			Array.Copy(point, offset + 1, x, 0, half);
			Array.Copy(point, offset + 1 + half, y, 0, half);
		}

		public NCryptKeyStore()
		{
			base.OutputBuffer = null;
			keyBlob = null;
			base.InputBuffer = null;
			state = null;
			// Starts true, and SetShouldPad is the only method here that changes it.
			isExportable = true;
			IsPadded = false;
			base.IsEncrypting = false;
			RoundCount = 0;
			FeedbackSize = 0;
			options.KeySize = 0;
			padding = PaddingMode.PKCS7;
			BufferOffset = 0;
			isFinalized = false;
			options.UseMachineKey = false;
			IterationCount = 0;
			base.Nonce = null;
			base.AssociatedData = null;
			IsOpen = false;
			// Every instance starts with the shared static EmptyBuffer array, not a fresh one.
			initVector = EmptyBuffer;
			BlockSize = 0;
			// With TransformFlag true, CreateTransform builds a missing key through InitializeKey2
			// instead of ImportKeyBlob.
			options.TransformFlag = true;
		}

		public void SetTransformFlag(bool value)
		{
			options.TransformFlag = value;
		}

		public void SetShouldPad(bool value)
		{
			isExportable = value;
		}

		public void SetKeyLength(int value)
		{
			BufferOffset = value;
		}

		public void SetBlockSize(int value)
		{
			// Only 0 to 4 are accepted. The value is stored in RoundCount, not in BlockSize.
			if (value < 0 || value > 4)
			{
				throw new CryptographicException(MelmeTro.Formatters.toitalic.DecodeString(991502145, '¤', 2));
			}
			RoundCount = value;
		}

		public void SetFeedbackSize(int value)
		{
			// Accepts 0 to 5 inclusive; anything else throws before FeedbackSize changes.
			if (value < 0 || value > 5)
			{
				throw new CryptographicException(MelmeTro.core.ConnectionOption.DecodeString(11, 1116062074, 8));
			}
			FeedbackSize = value;
		}

		public void SetKeySize(int value)
		{
			// Only 0 or 1 is accepted.
			if (value < 0 || value > 1)
			{
				throw new CryptographicException(nsoftware.IPWorks.ECertMgr.DecodeString(10, 1, 675249719));
			}
			options.KeySize = value;
		}

		public void SetInitVector(byte[] value)
		{
			options.InitVector = value;
		}

		public void SetSalt(byte[] value)
		{
			Salt = value;
		}

		public void SetSessionKey(byte[] value)
		{
			base.SessionKey = value;
		}

		public void SetUseMachineKey(bool value)
		{
			options.UseMachineKey = value;
		}

		/// <summary>
		/// Stores into BlockSize. CreateTransform and ReleaseTransform treat this value as the
		/// mode: 3 and 4 take the envelope path.
		/// </summary>
		public void SetProviderMode(int value)
		{
			BlockSize = value;
		}

		public int GetProviderMode()
		{
			return BlockSize;
		}

		public void SetOpen(bool value)
		{
			IsOpen = value;
		}

		public override CipherTransform2 CreateTransform(bool includeHeader)
		{
			// Modes 3 and 4 skip the lazy key setup below entirely.
			if (BlockSize == 3 || BlockSize == 4)
			{
				return this.CreateKeyEnvelope(includeHeader);
			}
			if (keyBlob == null)
			{
				if (!options.TransformFlag)
				{
					// ImportKeyBlob fills a scratch transform, and its four parts become this
					// instance's key fields.
					CipherTransform2 generated = new CipherTransform2();
					generated.Position = BlockSize;
					ImportKeyBlob(generated);
					keyBlob = generated.Trailer;
					base.InputBuffer = generated.Digest;
					base.OutputBuffer = generated.Header;
					state = generated.Reader;
				}
				else
				{
					this.InitializeKey2();
				}
			}
			// The returned transform shares the keyBlob and InputBuffer arrays by reference, so
			// changes to them show through in this instance.
			CipherTransform2 transform = new CipherTransform2();
			transform.Position = BlockSize;
			transform.Trailer = keyBlob;
			transform.Digest = base.InputBuffer;
			// Without includeHeader, Header stays unset and OutputBuffer is not exposed.
			if (includeHeader)
			{
				transform.Header = base.OutputBuffer;
			}
			return transform;
		}

		public override void ReleaseTransform(CipherTransform2 transform)
		{
			if (transform.Position == 3 || transform.Position == 4)
			{
				this.RestoreFromEnvelope(transform);
				return;
			}
			// Both Trailer and Digest must be present, and neither may be all zero bytes, since
			// each is read as an unsigned magnitude and must not have sign zero.
			bool valid = transform.Trailer != null
				&& new BigNumber(1, transform.Trailer).Sign() != 0
				&& transform.Digest != null
				&& new BigNumber(1, transform.Digest).Sign() != 0;
			if (!valid)
			{
				throw new CryptographicException(TDS.Core.TDS_Token.DecodeCachedString(typeof(prirolor.RealDbDataAccess.BatchOperation2), 1, 1094128411));
			}
			// Copies are stored so that later edits to the caller's arrays cannot change this
			// instance's key.
			keyBlob = new byte[transform.Trailer.Length];
			Array.Copy(transform.Trailer, 0, keyBlob, 0, keyBlob.Length);
			base.InputBuffer = new byte[transform.Digest.Length];
			Array.Copy(transform.Digest, 0, base.InputBuffer, 0, base.InputBuffer.Length);
			// A missing Header leaves the current OutputBuffer unchanged instead of clearing it.
			if (transform.Header != null)
			{
				base.OutputBuffer = new byte[transform.Header.Length];
				Array.Copy(transform.Header, 0, base.OutputBuffer, 0, base.OutputBuffer.Length);
			}
			// The transform's Position becomes the mode, so a later CreateTransform builds the
			// same kind of transform.
			BlockSize = transform.Position;
			state = transform.Reader;
		}
	}
}
