/*
 * Implements elliptic-curve signing, key agreement with key derivation, and a streaming hybrid
 * encryption scheme. Signing, verification, key generation and key agreement each have two back
 * ends chosen by nativeProviderEnabled: CNG through ncrypt.dll, or managed LargeInteger and
 * EcPointArithmetic code over CurveParams2. Key material lives in instance fields (publicX,
 * publicY and privateKey for curves 0-2, edPublicKey and edPrivateKey for curves 3-4), so keys
 * must be imported or generated before signing, verifying, deriving or decrypting. Native paths
 * rebuild a key blob from those fields and import it into a fresh provider handle per call.
 * Encryption and decryption keep cipher, hmac, pendingData and ephemeralPublicKey between calls,
 * so each EncryptBlocks or DecryptBlocks run must end with the matching Finalize call.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Messaging
{
	internal sealed partial class EcdsaCng2 : EcdsaAlgorithmBase
	{
		/// <summary>
		/// Native entry points in ncrypt.dll. Each returns a status code where zero means success,
		/// and callers pass any non-zero code to CheckStatus. Handles are nint values owned by the
		/// caller and released with FreeHandle.
		/// </summary>
		[DllImport("ncrypt.dll", EntryPoint = "NCryptOpenStorageProvider", CharSet = CharSet.Unicode)]
		private static extern uint NCryptOpenStorageProvider(out nint provider, string providerName, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptCreatePersistedKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptCreatePersistedKey(nint provider, out nint key, string algorithmId, string keyName, int legacyKeySpec, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSetProperty", CharSet = CharSet.Unicode)]
		private static extern uint NCryptSetProperty(nint handle, string property, byte[] input, int inputLength, uint flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptFinalizeKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptFinalizeKey(nint key, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSignHash", CharSet = CharSet.Unicode)]
		private static extern uint NCryptSignHash(nint key, nint paddingInfo, byte[] hash, int hashLength, byte[] signature, int signatureLength, out int result, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptVerifySignature", CharSet = CharSet.Unicode)]
		private static extern uint NCryptVerifySignature(nint key, nint paddingInfo, byte[] hash, int hashLength, byte[] signature, int signatureLength, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptImportKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptImportKey(nint provider, nint importKey, string blobType, nint parameterList, out nint key, byte[] data, int dataLength, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptSecretAgreement", CharSet = CharSet.Unicode)]
		private static extern uint NCryptSecretAgreement(nint privateKey, nint publicKey, out nint agreedSecret, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptDeriveKey", CharSet = CharSet.Unicode)]
		private static extern uint NCryptDeriveKey(nint sharedSecret, string kdf, ref NcryptBufferDesc parameterList, byte[] derivedKey, int derivedKeyLength, out int result, int flags);

		/// <summary>
		/// Bound to the NCryptExportKey entry point under the name I. GenerateCngKey calls it once
		/// with no output buffer to learn the size, then again to fill the buffer.
		/// </summary>
		[DllImport("ncrypt.dll", EntryPoint = "NCryptExportKey", CharSet = CharSet.Unicode)]
		private static extern uint I(nint key, nint exportKey, string blobType, nint parameterList, byte[] output, int outputLength, out int result, int flags);

		[DllImport("ncrypt.dll", EntryPoint = "NCryptFreeObject", CharSet = CharSet.Unicode)]
		private static extern uint NCryptFreeObject(nint handle);

		/// <summary>
		/// Matches the five curve OIDs case-insensitively. GetCurveIdFromOid walks the same list in
		/// the same order, so any OID accepted here maps to a non-negative id there.
		/// </summary>
		public static bool IsSupportedCurveOid(string oid)
		{
			return StringUtil2.EqualsIgnoreCase(oid, OidNistP256) || StringUtil2.EqualsIgnoreCase(oid, OidSecp384r1) || StringUtil2.EqualsIgnoreCase(oid, OidSecp521r1) || StringUtil2.EqualsIgnoreCase(oid, OidEd25519) || StringUtil2.EqualsIgnoreCase(oid, OidEd448);
		}

		/// <summary>
		/// Returns the curve id used throughout the class (0-4). Any other OID gives -1, which
		/// equals UnknownCurveId.
		/// </summary>
		public static int GetCurveIdFromOid(string oid)
		{
			if(StringUtil2.EqualsIgnoreCase(oid, OidNistP256))
			{
				return 0;
			}
			if(StringUtil2.EqualsIgnoreCase(oid, OidSecp384r1))
			{
				return 1;
			}
			if(StringUtil2.EqualsIgnoreCase(oid, OidSecp521r1))
			{
				return 2;
			}
			if(StringUtil2.EqualsIgnoreCase(oid, OidEd25519))
			{
				return 3;
			}
			if(StringUtil2.EqualsIgnoreCase(oid, OidEd448))
			{
				return 4;
			}
			return -1;
		}

		/// <summary>
		/// Inverse of GetCurveIdFromOid. An id outside 0-4 gives an empty string rather than
		/// throwing.
		/// </summary>
		public static string GetCurveOid(int curve)
		{
			if(curve == 0)
			{
				return OidNistP256;
			}
			if(curve == 1)
			{
				return OidSecp384r1;
			}
			if(curve == 2)
			{
				return OidSecp521r1;
			}
			if(curve == 3)
			{
				return OidEd25519;
			}
			if(curve == 4)
			{
				return OidEd448;
			}
			return "";
		}

		/// <summary>
		/// Byte length of one coordinate or key for each curve id. It is used to fit coordinates,
		/// split fixed-width signatures and size key blobs. For example, curve 2 gives 66 and curve
		/// 4 gives 57; unknown ids give -1.
		/// </summary>
		public static int GetCoordinateSize(int curve)
		{
			if(curve == 0)
			{
				return 32;
			}
			if(curve == 1)
			{
				return 48;
			}
			if(curve == 2)
			{
				return 66;
			}
			if(curve == 3)
			{
				return 32;
			}
			if(curve == 4)
			{
				return 57;
			}
			return -1;
		}

		/// <summary>
		/// Fits both coordinates to the curve's coordinate size with DsaPublicKey.FitToSize before
		/// encoding, so integers of varying byte length give a fixed-width point. A CryptoException
		/// from the encoder is rewrapped as CodedException.
		/// </summary>
		public static byte[] ComputeCurvePoint(bool compressed, byte[] x, byte[] y, int curve)
		{
			int size = GetCoordinateSize(curve);
			x = DsaPublicKey.FitToSize(x, size);
			y = DsaPublicKey.FitToSize(y, size);
			CurveParams2 parameters = CurveParams2.GetNamedCurve(curve);
			try
			{
				return CurveParams2.EncodePoint(x, y, parameters, compressed, false);
			}
			catch(CryptoException exception)
			{
				throw new CodedException((Exception)exception);
			}
		}

		/// <summary>
		/// Leaves the key untouched when its curve is unknown. The point must be longer than one
		/// coordinate. X and Y are allocated at coordinate size first because
		/// SplitUncompressedPoint copies into existing arrays rather than allocating.
		/// </summary>
		public static void ImportEcPoint(byte[] point, DsaPublicKey key)
		{
			if(key.curveId == UnknownCurveId)
			{
				return;
			}
			int size = GetCoordinateSize(key.curveId);
			if(size >= point.Length)
			{
				throw new CodedException("Invalid point.");
			}
			key.publicX = new byte[size];
			key.publicY = new byte[size];
			SplitUncompressedPoint(point, ref key.publicX, ref key.publicY);
		}

		/// <summary>
		/// Accepts only the form marked by byte 4, optionally preceded by one zero byte. Each
		/// coordinate gets half of the bytes after the first, so a 65-byte point without the zero
		/// byte yields 32-byte X and Y. Any other marker throws.
		/// </summary>
		public static void SplitUncompressedPoint(byte[] point, ref byte[] x, ref byte[] y)
		{
			int offset = 0;
			if(point[0] == 0)
			{
				offset++;
			}
			if(point[offset] == 4)
			{
				int length = (point.Length - 1) / 2;
				System.Array.Copy(point, offset + 1, x, 0, length);
				System.Array.Copy(point, offset + 1 + length, y, 0, length);
				return;
			}
			throw new CodedException("Unsupported compressed point.");
		}

		/// <summary>
		/// Mirrors the native buffer record that NCryptDeriveKey reads: a length, a type code from
		/// the Buffer* fields and a pointer to unmanaged bytes. Sequential layout keeps the field
		/// order the native side expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct NcryptBuffer
		{
			public int BufferLength;
			public int BufferType;
			public nint BufferPointer;
		}

		/// <summary>
		/// Descriptor passed by reference to NCryptDeriveKey. BuffersPointer must point at a pinned
		/// NcryptBuffer array, and BufferCount says how many of its entries are read.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct NcryptBufferDesc
		{
			public int Flags;
			public int BufferCount;
			public nint BuffersPointer;
		}

		/// <summary>
		/// Value GetCurveIdFromOid returns for unrecognized OIDs; ImportEcPoint treats it as
		/// nothing to import.
		/// </summary>
		public const int UnknownCurveId = -1;

		public static string OidEcPublicKey = "1.2.840.10045.2.1";

		/// <summary>
		/// These OIDs are static fields that are not readonly, so assigning one changes matching
		/// and GetCurveOid results for every instance.
		/// </summary>
		public static string OidNistP256 = "1.2.840.10045.3.1.7";

		public static string OidSecp384r1 = "1.3.132.0.34";

		public static string OidSecp521r1 = "1.3.132.0.35";

		public static string OidEd25519 = "1.3.6.1.4.1.11591.15.1";

		public static string OidEd448 = "1.3.6.1.4.1.11591.15.2";

		/// <summary>
		/// Curve ids. Most of the class compares curveId against the literal numbers, so these
		/// names and the literals must stay in step.
		/// </summary>
		public const int CurveNistP256 = 0;

		public const int CurveNistP384 = 1;

		public const int CurveNistP521 = 2;

		public const int CurveEd25519 = 3;

		public const int CurveEd448 = 4;

		/// <summary>
		/// Algorithm selectors for DeriveKeyMaterial: 0-6 are plain digests, 7-11 are HMAC variants
		/// and 12 is the TLS PRF. GetHashName and CreateKdfHash switch on the same numbers, and
		/// DeriveKeyMaterial picks the native KDF by the ranges 7-11 and 12.
		/// </summary>
		public const int DigestSha1 = 0;

		public const int DigestSha256 = 1;

		public const int DigestSha384 = 2;

		public const int DigestSha512 = 3;

		public const int DigestMd2 = 4;

		public const int DigestMd4 = 5;

		public const int DigestMd5 = 6;

		public const int HmacSha1 = 7;

		public const int HmacSha256 = 8;

		public const int HmacSha384 = 9;

		public const int HmacSha512 = 10;

		public const int HmacMd5 = 11;

		public const int TlsPrfKdf = 12;

		/// <summary>
		/// DeriveKeyMaterial has no branch of its own for 13. The native path puts it in the HASH
		/// branch with the empty name from GetHashName, and the managed path gets CreateKdfHash's
		/// SHA1 default.
		/// </summary>
		public const int ConcatKdf = 13;

		public const int KeyFlagNone = 0;

		public const int KeyFlagSet = 1;

		public const int KeyFlagEnabled = 1;

		public const int KeyFlagActive = 1;

		public const int CipherModeEcb = 0;

		public const int CipherModeCbc = 1;

		public const int CipherModeCfb = 2;

		public const int CipherModeOfb = 3;

		public const int CipherModeCts = 4;

		public const int PaddingNone = 0;

		public const int PaddingPkcs7 = 1;

		public const int PaddingZeros = 2;

		public const int PaddingAnsiX923 = 3;

		public const int PaddingIso10126 = 4;

		public const int PaddingCustom = 5;

		public const int SignatureP1363Format = 0;

		public const int SignatureDerFormat = 1;

		/// <summary>
		/// Values for keyLayout. InitializeCipher puts the cipher key first in the derived bytes
		/// for 0 and the MAC key first for any other value.
		/// </summary>
		public const int KeyLayoutKeyFirst = 0;

		public const int KeyLayoutIvFirst = 1;

		/// <summary>
		/// KDF names passed as the kdf argument of NCryptDeriveKey. DeriveKeyMaterialNative also
		/// compares against them to decide which buffers to build.
		/// </summary>
		public static string Hash = "HASH";

		public static string Hmac = "HMAC";

		public static string TlsPrf = "TLS_PRF";

		public static string Sp80056aConcat = "SP800_56A_CONCAT";

		/// <summary>
		/// Buffer type codes written into NcryptBuffer.BufferType. Each tells the native KDF how to
		/// read the attached bytes: hash name, prepend or append data, HMAC key, TLS label or seed,
		/// or the concatenation-KDF fields.
		/// </summary>
		public static int BufferHashAlgorithm = 0;

		public static int BufferSecretPrepend = 1;

		public static int BufferSecretAppend = 2;

		public static int BufferHmacKey = 3;

		public static int BufferTlsLabel = 4;

		public static int BufferTlsSeed = 5;

		public static int BufferAlgorithmId = 8;

		public static int BufferPartyUInfo = 9;

		public static int BufferPartyVInfo = 10;

		public static int BufferSuppPubInfo = 11;

		public static int BufferSuppPrivInfo = 12;

		/// <summary>
		/// Key state for curve ids 0-2: the private scalar and the public coordinates as byte
		/// arrays. Null means not yet generated or imported.
		/// </summary>
		private byte[] privateKey;

		private byte[] publicX;

		private byte[] publicY;

		/// <summary>
		/// Selects the curve for every operation. Ids 0-2 use publicX, publicY and privateKey; ids
		/// 3-4 use edPublicKey and edPrivateKey.
		/// </summary>
		private int curveId;

		/// <summary>
		/// Set by LoadCurveParameters from curveId before managed operations, and copied from the
		/// parameters in ImportParameters.
		/// </summary>
		private CurveParams2 curveParams;

		/// <summary>
		/// Chooses CNG over the managed arithmetic for key generation, signing, verification and
		/// key derivation. The EdDSA sign and verify methods throw while it is true.
		/// </summary>
		private bool nativeProviderEnabled;

		/// <summary>
		/// True gives signatures as r and s concatenated at fixed width; false gives DER.
		/// SignHashManaged also uses it to force truncation of an oversized hash.
		/// </summary>
		private bool useP1363Format = true;

		/// <summary>
		/// Makes CheckCurveParameters check the stored pair with ValidateKeyPair. It is also passed
		/// to SignatureEngine.ValidateKeyPair on EdDSA import.
		/// </summary>
		private bool validateKeys;

		/// <summary>
		/// When true, and DER output is selected for signing or the signature is not DER on
		/// verification, a hash larger than the order is reduced modulo the order instead of being
		/// truncated to the order's bit length.
		/// </summary>
		private bool reduceHash;

		/// <summary>
		/// InitializeCipher's KDF hash choice: 0 SHA1, 1 SHA224, 2 SHA256, 3 SHA384, otherwise
		/// SHA512. These indexes differ from the Digest* constants.
		/// </summary>
		private int kdfHashAlgorithm;

		/// <summary>
		/// InitializeCipher's HMAC choice: 0 SHA1, 1 SHA224, 2 SHA256, 3 SHA384, 4 SHA512,
		/// otherwise RIPEMD160.
		/// </summary>
		private int hmacAlgorithm;

		/// <summary>
		/// InitializeCipher's cipher choice: 0 gives 3DES with a 192-bit key, 1 gives AES-128 and
		/// any other value gives AES-256.
		/// </summary>
		private int cipherAlgorithm;

		/// <summary>
		/// Passed to DeriveKdfBytes. 0 starts the counter at 0; anything else starts it at 1.
		/// </summary>
		private int kdfMode;

		/// <summary>
		/// Passed as the useCofactor flag of ComputeEcdhSecret when the encryption keys are
		/// derived.
		/// </summary>
		private bool reduceInput;

		/// <summary>
		/// When true, the ephemeral point bytes are placed before the ECDH secret ahead of key
		/// derivation, and the bit length of macData is added to the MAC as 8 bytes.
		/// </summary>
		private bool prependPayload;

		/// <summary>
		/// Shared info fed to DeriveKdfBytes after the secret and counter; null is treated as
		/// empty.
		/// </summary>
		private byte[] kdfSalt;

		/// <summary>
		/// Extra data added to the MAC after the ciphertext in ComputeMac.
		/// </summary>
		private byte[] macData;

		/// <summary>
		/// IV for the symmetric cipher. When null or empty, a newly allocated array of one block is
		/// used instead.
		/// </summary>
		private byte[] initVector;

		private int keyLayout;

		/// <summary>
		/// Cipher transform and MAC created by InitializeCipher. Both persist across a whole
		/// encrypt or decrypt stream, and FinalizeEncryption clears them.
		/// </summary>
		private IStreamCodec cipher;

		private HmacBase2 hmac;

		/// <summary>
		/// On encryption, the encoded ephemeral point still to be written at the front of the
		/// output; it is nulled once written. On decryption, the header bytes collected so far
		/// until ephemeralKeyLength is reached.
		/// </summary>
		private byte[] ephemeralPublicKey;

		/// <summary>
		/// Bytes carried between streaming calls: the partial block on encryption, or the held-back
		/// tail (last block plus MAC) on decryption.
		/// </summary>
		private byte[] pendingData;

		/// <summary>
		/// Expected length of the received ephemeral point, set by InitializeDecryption: one marker
		/// byte plus two coordinates.
		/// </summary>
		private int ephemeralKeyLength;

		/// <summary>
		/// Key state for curve ids 3-4: 32-byte keys for id 3 and 57-byte keys for id 4.
		/// </summary>
		private byte[] edPrivateKey;

		private byte[] edPublicKey;

		/// <summary>
		/// Passed to CryptographyHelper.SetPaddingMode in InitializeCipher.
		/// </summary>
		private CacheLevel paddingMode = CacheLevel.Memory;

		/// <summary>
		/// When true, EdDSA signing and verification use the prehashed variants, and SignHash and
		/// VerifyHash send their input straight to the EdDSA path.
		/// </summary>
		private bool prehashed;

		/// <summary>
		/// Context bytes for the EdDSA variants. Curve id 3 uses the plain variant when this is
		/// null or empty.
		/// </summary>
		private byte[] contextBytes = EmptyBytes;

		/// <summary>
		/// CNG algorithm names for curve ids 0-2, returned by GetNativeAlgorithmName when a
		/// persisted key is created.
		/// </summary>
		private static string AlgorithmEcdsaP256 = "ECDSA_P256";

		private static string AlgorithmEcdsaP384 = "ECDSA_P384";

		private static string AlgorithmEcdsaP521 = "ECDSA_P521";

		/// <summary>
		/// Provider name that OpenProvider opens for every native call.
		/// </summary>
		private static string StorageProviderName = "Microsoft Software Key Storage Provider";

		/// <summary>
		/// Written as 4 bytes to the key's export-policy property in GenerateCngKey before the key
		/// is finalized; GenerateCngKey then exports the private blob.
		/// </summary>
		private static int ExportPolicyValue = 2;

		/// <summary>
		/// Shared zero-length array returned for empty results and used in place of null inputs.
		/// </summary>
		private static byte[] EmptyBytes = new byte[0];

		/// <summary>
		/// Starts on curve 0 with the CNG back end; useP1363Format is already true from its
		/// initializer.
		/// </summary>
		public EcdsaCng2()
		{
			curveId = 0;
			nativeProviderEnabled = true;
		}

		public void SetNativeProviderEnabled(bool value)
		{
			nativeProviderEnabled = value;
		}

		public bool IsNativeProviderEnabled()
		{
			return nativeProviderEnabled;
		}

		public void SetUseP1363Format(bool value)
		{
			useP1363Format = value;
		}

		public void SetValidateKeys(bool value)
		{
			validateKeys = value;
		}

		public bool IsValidateKeys()
		{
			return validateKeys;
		}

		public void SetKdfMode(int value)
		{
			kdfMode = value;
		}

		public void SetReduceInput(bool value)
		{
			reduceInput = value;
		}

		/// <summary>
		/// Range-checked to 0-4; kdfHashAlgorithm lists what each index selects.
		/// </summary>
		public void SetHashAlgorithm(int value)
		{
			if(value < 0 || value > 4)
			{
				throw new CryptoException("Invalid hash algorithm");
			}
			kdfHashAlgorithm = value;
		}

		/// <summary>
		/// Range-checked to 0-5; hmacAlgorithm lists what each index selects.
		/// </summary>
		public void SetHmacAlgorithm(int value)
		{
			if(value < 0 || value > 5)
			{
				throw new CryptoException("Invalid HMAC algorithm");
			}
			hmacAlgorithm = value;
		}

		/// <summary>
		/// Range-checked to 0-1; cipherAlgorithm lists what each index selects.
		/// </summary>
		public void SetCipherAlgorithm(int value)
		{
			if(value < 0 || value > 1)
			{
				throw new CryptoException("Invalid encryption algorithm");
			}
			cipherAlgorithm = value;
		}

		public void SetInitVector(byte[] value)
		{
			initVector = value;
		}

		public void SetKdfSalt(byte[] value)
		{
			kdfSalt = value;
		}

		public void SetMacData(byte[] value)
		{
			macData = value;
		}

		public void SetPrependPayload(bool value)
		{
			prependPayload = value;
		}

		/// <summary>
		/// Only stores the id. Loaded key arrays are neither cleared nor checked, so changing
		/// curves with keys loaded pairs those keys with the new id.
		/// </summary>
		public void SetCurveId(int value)
		{
			curveId = value;
		}

		public int GetCurveId()
		{
			return curveId;
		}

		public bool IsPrehashed()
		{
			return prehashed;
		}

		public void SetPrehashed(bool value)
		{
			prehashed = value;
		}

		public byte[] GetContextBytes()
		{
			return contextBytes;
		}

		public void SetContextBytes(byte[] value)
		{
			contextBytes = value;
		}

		public override string GetKeyExchangeName()
		{
			return null;
		}

		public override string GetSignatureName()
		{
			return null;
		}

		/// <summary>
		/// For curves 0-2, creates a key pair on first export. CNG generates one and exports it
		/// into the fields, or GenerateKey fills a temporary DsaPublicKey whose values are then
		/// adopted. The returned object holds references to the field arrays, not copies, and
		/// carries the private value only when asked.
		/// </summary>
		public override DsaPublicKey ExportParameters(bool includePrivate)
		{
			if(curveId == 3 || curveId == 4)
			{
				return ExportEdDsaParameters(includePrivate);
			}
			DsaPublicKey parameters;
			if(publicX == null)
			{
				if(nativeProviderEnabled)
				{
					GenerateCngKey();
				}
				else
				{
					DsaPublicKey generated = new DsaPublicKey();
					generated.curveId = curveId;
					GenerateKey(generated);
					publicX = generated.publicX;
					publicY = generated.publicY;
					privateKey = generated.privateValue;
					curveParams = generated.curveParams;
				}
			}
			parameters = new DsaPublicKey();
			parameters.curveId = curveId;
			parameters.publicX = publicX;
			parameters.publicY = publicY;
			if(includePrivate)
			{
				parameters.privateValue = privateKey;
			}
			return parameters;
		}

		/// <summary>
		/// EdDSA parameters are handed off by curve id. For the other curves, a null coordinate, or
		/// one whose BigNumber2 IntValue is zero, is rejected. The arrays are copied so later
		/// changes by the caller do not reach this instance. A missing private value clears any
		/// earlier one, so importing a public key alone leaves the object able to verify only.
		/// </summary>
		public override void ImportParameters(DsaPublicKey parameters)
		{
			if(parameters.curveId == 3 || parameters.curveId == 4)
			{
				ImportEdDsaParameters(parameters);
				return;
			}
			if(parameters.publicX == null || new BigNumber2(1, parameters.publicX).IntValue() == 0 || parameters.publicY == null || new BigNumber2(1, parameters.publicY).IntValue() == 0)
			{
				throw new CryptoException("Specified ECC parameters are invalid.");
			}
			publicX = new byte[parameters.publicX.Length];
			System.Array.Copy(parameters.publicX, 0, publicX, 0, publicX.Length);
			publicY = new byte[parameters.publicY.Length];
			System.Array.Copy(parameters.publicY, 0, publicY, 0, publicY.Length);
			if(parameters.privateValue != null)
			{
				privateKey = new byte[parameters.privateValue.Length];
				System.Array.Copy(parameters.privateValue, 0, privateKey, 0, privateKey.Length);
			}
			else
			{
				privateKey = null;
			}
			curveId = parameters.curveId;
			curveParams = parameters.curveParams;
		}

		/// <summary>
		/// Fills in missing EdDSA keys. It derives the public key from a stored private key, or
		/// generates a new pair (32 bytes for id 3, 57 for id 4) when neither key exists. A stored
		/// public key without a private one is returned as it is.
		/// </summary>
		public DsaPublicKey ExportEdDsaParameters(bool includePrivate)
		{
			if(curveId != 3 && curveId != 4)
			{
				throw new CryptoException("Invalid Curve.");
			}
			bool isEd25519 = curveId == 3;
			if(edPublicKey == null && edPrivateKey != null)
			{
				edPublicKey = SignatureEngine.DerivePublicKeyBytes(edPrivateKey);
			}
			else if(edPublicKey == null && edPrivateKey == null)
			{
				if(isEd25519)
				{
					edPublicKey = new byte[32];
					edPrivateKey = new byte[32];
					SignatureEngine.GenerateKeyPair(edPublicKey, edPrivateKey);
				}
				else
				{
					edPublicKey = new byte[57];
					edPrivateKey = new byte[57];
					SignatureEngine.GenerateWideKeyPair(edPublicKey, edPrivateKey);
				}
			}
			DsaPublicKey parameters = new DsaPublicKey();
			parameters.curveId = curveId;
			parameters.publicKeyBytes = edPublicKey;
			if(includePrivate)
			{
				parameters.privateKeyBytes = edPrivateKey;
			}
			return parameters;
		}

		/// <summary>
		/// Validation runs first on the raw inputs, with validateKeys passed through. A missing
		/// public key is derived from the private one. The curve id is then inferred from the
		/// public key length: 32 gives 3 and any other length gives 4.
		/// </summary>
		public void ImportEdDsaParameters(DsaPublicKey parameters)
		{
			if(!SignatureEngine.ValidateKeyPair(parameters.publicKeyBytes, parameters.privateKeyBytes, validateKeys))
			{
				throw new CryptoException("Specified EdDSA parameters are invalid.");
			}
			edPrivateKey = parameters.privateKeyBytes;
			edPublicKey = parameters.publicKeyBytes;
			if(edPrivateKey != null && edPublicKey == null)
			{
				edPublicKey = SignatureEngine.DerivePublicKeyBytes(edPrivateKey);
			}
			curveId = edPublicKey.Length == 32 ? 3 : 4;
		}

		/// <summary>
		/// EdDSA curves sign the raw message. Other curves hash it with the resolved algorithm and
		/// go through SignHash, which picks CNG or managed code.
		/// </summary>
		public byte[] SignData(byte[] data, object hashAlgorithm)
		{
			if(this.IsEdDsaCurve())
			{
				return SignEdDsaMessage(data);
			}
			HashAlgorithmBase hash = ResolveHashAlgorithm(hashAlgorithm);
			return SignHash(hash.ComputeHash(data));
		}

		/// <summary>
		/// Same as SignData with a fixed SHA-1 digest for non-EdDSA curves.
		/// </summary>
		public byte[] SignDataDefaultHash(byte[] data)
		{
			if(this.IsEdDsaCurve())
			{
				return SignEdDsaMessage(data);
			}
			HashAlgorithmBase hash = new Sha1Digest();
			return SignHash(hash.ComputeHash(data));
		}

		public bool VerifyDataDefaultHash(byte[] data, byte[] signature)
		{
			if(this.IsEdDsaCurve())
			{
				return this.VerifyEdDsaMessage(data, signature);
			}
			HashAlgorithmBase hash = new Sha1Digest();
			return VerifyHash(hash.ComputeHash(data), signature);
		}

		public bool VerifyData(byte[] data, byte[] signature, HashAlgorithmBase hash)
		{
			if(this.IsEdDsaCurve())
			{
				return this.VerifyEdDsaMessage(data, signature);
			}
			return VerifyHash(hash.ComputeHash(data), signature);
		}

		/// <summary>
		/// The prehashed EdDSA case signs the given bytes directly. Otherwise it requires a hash,
		/// both public coordinates and a private key before choosing the back end, because both
		/// back ends read all three.
		/// </summary>
		public byte[] SignHash(byte[] hash)
		{
			if(prehashed && this.IsEdDsaCurve())
			{
				return SignEdDsaMessage(hash);
			}
			if(hash == null)
			{
				throw new System.ArgumentNullException("rgbHash");
			}
			if(publicX == null || publicY == null)
			{
				throw new CryptoException("ECC parameters not set.");
			}
			if(privateKey == null)
			{
				throw new CryptoException("Cannot sign without a private key.");
			}
			if(nativeProviderEnabled)
			{
				return SignHashWithCng(hash);
			}
			return SignHashManaged(hash);
		}

		/// <summary>
		/// Mirrors SignHash but needs only the public coordinates, so an imported public key is
		/// enough to verify.
		/// </summary>
		public bool VerifyHash(byte[] hash, byte[] signature)
		{
			if(prehashed && this.IsEdDsaCurve())
			{
				return this.VerifyEdDsaMessage(hash, signature);
			}
			if(hash == null)
			{
				throw new System.ArgumentNullException("rgbHash");
			}
			if(signature == null)
			{
				throw new System.ArgumentNullException("rgbSignature");
			}
			if(publicX == null || publicY == null)
			{
				throw new CryptoException("ECC parameters not set.");
			}
			if(nativeProviderEnabled)
			{
				return VerifyHashWithCng(hash, signature);
			}
			return this.VerifyHashManaged(hash, signature);
		}

		/// <summary>
		/// Native path: algorithms 7-11 use the HMAC KDF, 12 uses the TLS PRF, and all others use
		/// the HASH KDF with GetHashName(algorithm) as the digest. Managed path:
		/// DeriveKeyMaterialManaged computes the same shapes itself. For 12, labelOrPrepend and
		/// seedOrAppend are the TLS label and seed; otherwise they are the bytes hashed before and
		/// after the secret.
		/// </summary>
		public byte[] DeriveKeyMaterial(DsaPublicKey otherKey, int algorithm, byte[] labelOrPrepend, byte[] seedOrAppend, byte[] hmacKey)
		{
			if(nativeProviderEnabled)
			{
				string kdfName = Hash;
				if(algorithm >= HmacSha1 && algorithm <= HmacMd5)
				{
					kdfName = Hmac;
				}
				else if(algorithm == TlsPrfKdf)
				{
					kdfName = TlsPrf;
				}
				return this.DeriveKeyMaterialNative(otherKey, kdfName, algorithm, labelOrPrepend, seedOrAppend, hmacKey);
			}
			return DeriveKeyMaterialManaged(otherKey, algorithm, labelOrPrepend, seedOrAppend, hmacKey);
		}

		/// <summary>
		/// The native path accepts only SHA256 (compared after ToUpper) or an empty name. The
		/// managed path turns an empty name into SHA256 and passes any other name to
		/// CreateHashAlgorithm.
		/// </summary>
		public byte[] DeriveSecretWithKdf(DsaPublicKey otherKey, string hashName, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo)
		{
			if(nativeProviderEnabled)
			{
				if(hashName != null && hashName.Length > 0 && !hashName.ToUpper().Equals("SHA256"))
				{
					throw new CryptoException("Unsupported KDF Hash algorithm.");
				}
				return DeriveConcatKdfNative(otherKey, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
			}
			if(hashName == null || hashName.Length == 0)
			{
				hashName = "SHA256";
			}
			return this.DeriveConcatKdfManaged(otherKey, hashName, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
		}

		/// <summary>
		/// Maps digest and HMAC selectors to the hash name written into the native HASH or HMAC
		/// buffer: 0 and 7 give SHA1, 1 and 8 SHA256, 2 and 9 SHA384, 3 and 10 SHA512, 6 and 11
		/// MD5. The TLS PRF and unknown ids give an empty string.
		/// </summary>
		internal static string GetHashName(int algorithm)
		{
			switch (algorithm)
			{
				case 0:
				case HmacSha1:
				{
					return "SHA1";
				}
				case 1:
				case HmacSha256:
				{
					return "SHA256";
				}
				case 2:
				case HmacSha384:
				{
					return "SHA384";
				}
				case 3:
				case HmacSha512:
				{
					return "SHA512";
				}
				case 4:
				{
					return "MD2";
				}
				case 5:
				{
					return "MD4";
				}
				case 6:
				case HmacMd5:
				{
					return "MD5";
				}
				case 12:
				{
					return "";
				}
				default:
				{
					return "";
				}
			}
		}

		/// <summary>
		/// Preconditions shared by both agreement back ends: our full key pair, the peer's
		/// coordinates, and matching curve ids.
		/// </summary>
		private void CheckAgreementKeys(DsaPublicKey otherKey)
		{
			if(publicX == null || publicY == null)
			{
				throw new CryptoException("ECC parameters not set.");
			}
			if(privateKey == null)
			{
				throw new CryptoException("Cannot compute agreement without a private key.");
			}
			if(otherKey == null || otherKey.publicX == null || otherKey.publicY == null)
			{
				throw new CryptoException("ECDH public key not set.");
			}
			if(curveId != otherKey.curveId)
			{
				throw new CryptoException("This operation must be performed with the same curve.");
			}
		}

		/// <summary>
		/// The TLS checks run before any native handle is created, so bad input fails before
		/// anything needs freeing. The first check guarantees a non-empty label and seed, and the
		/// seed must then be exactly 64 bytes.
		/// </summary>
		private byte[] DeriveKeyMaterialNative(DsaPublicKey otherKey, string kdfName, int algorithm, byte[] labelOrPrepend, byte[] seedOrAppend, byte[] hmacKey)
		{
			this.CheckAgreementKeys(otherKey);
			if(kdfName == TlsPrf)
			{
				if(labelOrPrepend == null || seedOrAppend == null || seedOrAppend.Length == 0 || labelOrPrepend.Length == 0)
				{
					throw new CryptoException("TLSSeed and TLSLabel must be set.");
				}
			}
			if(kdfName == TlsPrf && seedOrAppend.Length != 64)
			{
				throw new CryptoException("TLSSeed must be 64 bytes long.");
			}
			if(kdfName == TlsPrf && (labelOrPrepend == null || labelOrPrepend.Length == 0))
			{
				throw new CryptoException("TLSLabel must be specified.");
			}
			string hashName = GetHashName(algorithm);
			byte[] derived = null;
			uint status = 0;
			nint agreement = System.IntPtr.Zero;
			nint labelPointer = System.IntPtr.Zero;
			nint seedPointer = System.IntPtr.Zero;
			nint hmacKeyPointer = System.IntPtr.Zero;
			nint hashNamePointer = System.IntPtr.Zero;
			GCHandle buffersHandle = new GCHandle();
			NcryptBufferDesc descriptor = new NcryptBufferDesc();
			try
			{
				// The agreement handle, and every unmanaged block the buffers point at, are
				// released in the finally block.
				agreement = this.CreateSecretAgreement(otherKey);
				// Buffer count per KDF: HASH takes hash name, prepend and append (3); HMAC adds
				// the HMAC key (4); TLS_PRF takes only label and seed (2). The entries below are
				// filled in order, and in each case the final index equals the array length.
				NcryptBuffer[] buffers = null;
				if(kdfName == Hash)
				{
					buffers = new NcryptBuffer[3];
				}
				else if(kdfName == Hmac)
				{
					buffers = new NcryptBuffer[4];
				}
				else
				{
					buffers = new NcryptBuffer[2];
				}
				int index = 0;
				if(kdfName != TlsPrf)
				{
					buffers[index].BufferType = BufferHashAlgorithm;
					// Byte length of the UTF-16 name including its two-byte terminator; SHA256 has
					// 6 characters, so (6 + 1) * 2 = 14.
					buffers[index].BufferLength = (hashName.Length + 1) * 2;
					hashNamePointer = Marshal.StringToCoTaskMemUni(hashName);
					buffers[index].BufferPointer = hashNamePointer;
					index++;
				}
				if(kdfName == Hmac)
				{
					buffers[index].BufferType = BufferHmacKey;
					// A null or empty HMAC key is sent with length 0 and a zero pointer.
					buffers[index].BufferLength = (hmacKey == null ? 0 : hmacKey.Length);
					if(hmacKey != null && hmacKey.Length != 0)
					{
						hmacKeyPointer = Marshal.AllocHGlobal(hmacKey.Length);
						Marshal.Copy(hmacKey, 0, hmacKeyPointer, hmacKey.Length);
					}
					buffers[index].BufferPointer = hmacKeyPointer;
					index++;
				}
				// The same slot carries the TLS label or the bytes placed before the secret,
				// depending on the KDF. Empty input gives a zero pointer and length.
				buffers[index].BufferType = (kdfName == TlsPrf ? BufferTlsLabel : BufferSecretPrepend);
				buffers[index].BufferLength = (labelOrPrepend == null ? 0 : labelOrPrepend.Length);
				if(labelOrPrepend != null && labelOrPrepend.Length != 0)
				{
					labelPointer = Marshal.AllocHGlobal(labelOrPrepend.Length);
					Marshal.Copy(labelOrPrepend, 0, labelPointer, labelOrPrepend.Length);
				}
				buffers[index].BufferPointer = labelPointer;
				index++;
				buffers[index].BufferType = (kdfName == TlsPrf ? BufferTlsSeed : BufferSecretAppend);
				buffers[index].BufferLength = (seedOrAppend == null ? 0 : seedOrAppend.Length);
				if(seedOrAppend != null && seedOrAppend.Length != 0)
				{
					seedPointer = Marshal.AllocHGlobal(seedOrAppend.Length);
					Marshal.Copy(seedOrAppend, 0, seedPointer, seedOrAppend.Length);
				}
				buffers[index].BufferPointer = seedPointer;
				index++;
				// Pinning keeps the array's address fixed while native code reads the entries
				// through the descriptor.
				buffersHandle = GCHandle.Alloc(buffers, GCHandleType.Pinned);
				descriptor.BufferCount = buffers.Length;
				descriptor.BuffersPointer = buffersHandle.AddrOfPinnedObject();
				descriptor.Flags = 0;
				int resultLength = 0;
				// Two-call pattern: the first call, with a null output, only reports the needed
				// length; the second fills an array of that size.
				status = NCryptDeriveKey(agreement, kdfName, ref descriptor, null, 0, out resultLength, 0);
				if(status != 0)
				{
					this.CheckStatus(status);
				}
				derived = new byte[resultLength];
				status = NCryptDeriveKey(agreement, kdfName, ref descriptor, derived, derived.Length, out resultLength, 0);
				if(status != 0)
				{
					this.CheckStatus(status);
				}
			}
			finally
			{
				if(seedPointer != System.IntPtr.Zero)
				{
					Marshal.FreeHGlobal(seedPointer);
				}
				if(labelPointer != System.IntPtr.Zero)
				{
					Marshal.FreeHGlobal(labelPointer);
				}
				if(hmacKeyPointer != System.IntPtr.Zero)
				{
					Marshal.FreeHGlobal(hmacKeyPointer);
				}
				if(hashNamePointer != System.IntPtr.Zero)
				{
					Marshal.FreeCoTaskMem(hashNamePointer);
				}
				if(buffersHandle.IsAllocated)
				{
					buffersHandle.Free();
				}
				this.FreeHandle(ref agreement);
			}
			return derived;
		}

		/// <summary>
		/// The required fields are checked after CheckAgreementKeys but before any handle is
		/// opened. The optional supplemental fields are added only when non-empty, so BufferCount
		/// comes from index rather than from the array length of five.
		/// </summary>
		private byte[] DeriveConcatKdfNative(DsaPublicKey otherKey, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo)
		{
			this.CheckAgreementKeys(otherKey);
			if(algorithmId == null || algorithmId.Length == 0)
			{
				throw new CryptoException("AlgorithmID must be specified.");
			}
			if(partyUInfo == null || partyUInfo.Length == 0)
			{
				throw new CryptoException("PartyUInfo must be specified.");
			}
			if(partyVInfo == null || partyVInfo.Length == 0)
			{
				throw new CryptoException("PartyVInfo  must be specified.");
			}
			nint agreement = System.IntPtr.Zero;
			nint algorithmIdPointer = System.IntPtr.Zero;
			nint partyUPointer = System.IntPtr.Zero;
			nint partyVPointer = System.IntPtr.Zero;
			nint suppPubPointer = System.IntPtr.Zero;
			nint suppPrivPointer = System.IntPtr.Zero;
			byte[] derived = null;
			uint status = 0;
			NcryptBuffer[] buffers = new NcryptBuffer[5];
			GCHandle buffersHandle = new GCHandle();
			int index = 0;
			try
			{
				agreement = this.CreateSecretAgreement(otherKey);
				algorithmIdPointer = Marshal.AllocHGlobal(algorithmId.Length);
				Marshal.Copy(algorithmId, 0, algorithmIdPointer, algorithmId.Length);
				buffers[index].BufferType = BufferAlgorithmId;
				buffers[index].BufferLength = algorithmId.Length;
				buffers[index].BufferPointer = algorithmIdPointer;
				index++;
				partyUPointer = Marshal.AllocHGlobal(partyUInfo.Length);
				Marshal.Copy(partyUInfo, 0, partyUPointer, partyUInfo.Length);
				buffers[index].BufferType = BufferPartyUInfo;
				buffers[index].BufferLength = partyUInfo.Length;
				buffers[index].BufferPointer = partyUPointer;
				index++;
				partyVPointer = Marshal.AllocHGlobal(partyVInfo.Length);
				Marshal.Copy(partyVInfo, 0, partyVPointer, partyVInfo.Length);
				buffers[index].BufferType = BufferPartyVInfo;
				buffers[index].BufferLength = partyVInfo.Length;
				buffers[index].BufferPointer = partyVPointer;
				index++;
				if(suppPubInfo != null && suppPubInfo.Length != 0)
				{
					suppPubPointer = Marshal.AllocHGlobal(suppPubInfo.Length);
					Marshal.Copy(suppPubInfo, 0, suppPubPointer, suppPubInfo.Length);
					buffers[index].BufferType = BufferSuppPubInfo;
					buffers[index].BufferLength = suppPubInfo.Length;
					buffers[index].BufferPointer = suppPubPointer;
					index++;
				}
				if(suppPrivInfo != null && suppPrivInfo.Length != 0)
				{
					suppPrivPointer = Marshal.AllocHGlobal(suppPrivInfo.Length);
					Marshal.Copy(suppPrivInfo, 0, suppPrivPointer, suppPrivInfo.Length);
					buffers[index].BufferType = BufferSuppPrivInfo;
					buffers[index].BufferLength = suppPrivInfo.Length;
					buffers[index].BufferPointer = suppPrivPointer;
					index++;
				}
				buffersHandle = GCHandle.Alloc(buffers, GCHandleType.Pinned);
				NcryptBufferDesc descriptor = new NcryptBufferDesc();
				descriptor.BufferCount = index;
				descriptor.BuffersPointer = buffersHandle.AddrOfPinnedObject();
				descriptor.Flags = 0;
				int resultLength = 0;
				status = NCryptDeriveKey(agreement, Sp80056aConcat, ref descriptor, null, 0, out resultLength, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
				derived = new byte[resultLength];
				status = NCryptDeriveKey(agreement, Sp80056aConcat, ref descriptor, derived, derived.Length, out resultLength, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
			}
			finally
			{
				// Pointers for required fields are freed without a check; the optional ones only
				// when allocated.
				Marshal.FreeHGlobal(algorithmIdPointer);
				Marshal.FreeHGlobal(partyUPointer);
				Marshal.FreeHGlobal(partyVPointer);
				if(suppPubPointer != System.IntPtr.Zero)
				{
					Marshal.FreeHGlobal(suppPubPointer);
				}
				if(suppPrivPointer != System.IntPtr.Zero)
				{
					Marshal.FreeHGlobal(suppPrivPointer);
				}
				if(buffersHandle.IsAllocated)
				{
					buffersHandle.Free();
				}
				this.FreeHandle(ref agreement);
			}
			return derived;
		}

		/// <summary>
		/// Imports our private key and the peer's public key into one provider handle; the second
		/// import reuses it because OpenProvider skips a non-zero handle. It then runs the
		/// agreement and frees both key handles and the provider. The returned agreement handle
		/// belongs to the caller, who frees it.
		/// </summary>
		private nint CreateSecretAgreement(DsaPublicKey otherKey)
		{
			nint agreement = System.IntPtr.Zero;
			nint ownKey = System.IntPtr.Zero;
			nint otherKeyHandle = System.IntPtr.Zero;
			nint provider = System.IntPtr.Zero;
			nint result;
			try
			{
				// Both imports build key-exchange blobs ('K' tag) because forKeyExchange is true.
				this.ImportKeyHandle(publicX, publicY, privateKey, true, true, ref ownKey, ref provider);
				this.ImportKeyHandle(otherKey.publicX, otherKey.publicY, null, false, true, ref otherKeyHandle, ref provider);
				uint status = NCryptSecretAgreement(ownKey, otherKeyHandle, out agreement, 0);
				if(status != 0)
				{
					this.CheckStatus(status);
				}
				result = agreement;
			}
			finally
			{
				this.FreeHandle(ref provider);
				this.FreeHandle(ref otherKeyHandle);
				this.FreeHandle(ref ownKey);
			}
			return result;
		}

		/// <summary>
		/// Parses an 8-byte header followed by equal-length fields: X and Y, plus the private
		/// scalar when byte 3 is even. For a header built here as "ECS2", the digit '2' has code
		/// 50, which is even, so a 104-byte blob splits into (104 - 8) / 3 = 32 bytes per field.
		/// Fields shorter than 32 bytes are rejected, and curveId is left unchanged.
		/// </summary>
		public void ImportCngKeyBlob(byte[] blob)
		{
			byte magic = blob[3];
			bool hasPrivate = magic % 2 == 0;
			int parts = (hasPrivate ? 3 : 2);
			int length = (blob.Length - 8) / parts;
			if(length < 32)
			{
				throw new CodedException("Invalid CNGKey");
			}
			publicX = new byte[length];
			publicY = new byte[length];
			int offset = 8;
			System.Array.Copy(blob, offset, publicX, 0, publicX.Length);
			offset += length;
			System.Array.Copy(blob, offset, publicY, 0, publicY.Length);
			if(hasPrivate)
			{
				privateKey = new byte[length];
				offset += length;
				System.Array.Copy(blob, offset, privateKey, 0, privateKey.Length);
			}
		}

		/// <summary>
		/// Returns an empty array when no key is loaded. Otherwise it builds the blob from the
		/// fields, and BuildKeyBlob throws for curves other than 0-2.
		/// </summary>
		public byte[] ExportCngKeyBlob(bool includePrivate, bool forKeyExchange)
		{
			if(publicX != null && publicX.Length != 0)
			{
				return this.BuildKeyBlob(publicX, publicY, privateKey, includePrivate, forKeyExchange);
			}
			return EmptyBytes;
		}

		/// <summary>
		/// Drops every key reference, so the next ExportParameters generates a new pair.
		/// </summary>
		public void ClearKeyMaterial()
		{
			publicX = null;
			publicY = null;
			privateKey = null;
			edPublicKey = null;
			edPrivateKey = null;
		}

		/// <summary>
		/// Header: "EC", then 'K' for key exchange or 'S' for signing, then a digit from 1 to 6 for
		/// the curve and for whether the private part follows (odd for public, even for private).
		/// The coordinate size follows as 4 little-endian bytes. Each field is fitted to that size,
		/// and the private field is appended only when includePrivate is set.
		/// </summary>
		private byte[] BuildKeyBlob(byte[] x, byte[] y, byte[] d, bool includePrivate, bool forKeyExchange)
		{
			TextBuffer2 blob = new TextBuffer2();
			blob.Append("EC");
			blob.Append(forKeyExchange ? 'K' : 'S');
			int size = GetCoordinateSize(curveId);
			if(curveId == 0)
			{
				blob.Append(includePrivate ? "2" : "1");
			}
			else if(curveId == 1)
			{
				blob.Append(includePrivate ? "4" : "3");
			}
			else
			{
				if(curveId != 2)
				{
					throw new CodedException(702, "Not supported curve.");
				}
				blob.Append(includePrivate ? "6" : "5");
			}
			blob.Append(StringUtil2.ToLittleEndian(size, 4));
			blob.Append(DsaPublicKey.FitToSize(x, size));
			blob.Append(DsaPublicKey.FitToSize(y, size));
			if(includePrivate)
			{
				blob.Append(DsaPublicKey.FitToSize(d, size));
			}
			return blob.GetBytes();
		}

		/// <summary>
		/// Curves outside 0-2 give an empty name, which NCryptCreatePersistedKey then receives as
		/// is.
		/// </summary>
		private string GetNativeAlgorithmName()
		{
			if(curveId == 0)
			{
				return AlgorithmEcdsaP256;
			}
			if(curveId == 1)
			{
				return AlgorithmEcdsaP384;
			}
			if(curveId == 2)
			{
				return AlgorithmEcdsaP521;
			}
			return "";
		}

		/// <summary>
		/// Opens the provider only when the handle is zero, so callers can pass one already-open
		/// handle through several imports.
		/// </summary>
		private void OpenProvider(ref nint provider)
		{
			uint status = 0;
			if(provider.Equals(System.IntPtr.Zero))
			{
				status = NCryptOpenStorageProvider(out provider, StorageProviderName, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
			}
		}

		/// <summary>
		/// Turns a non-zero native status into a CodedException. Three known values get fixed text,
		/// and two values share the buffer-size message. Any other value appears in lowercase hex,
		/// so 255 becomes "Inner Error: 0xff". Zero returns without effect.
		/// </summary>
		private void CheckStatus(uint status)
		{
			if(status == 0)
			{
				return;
			}
			if(status == 2148073510u)
			{
				throw new CodedException("Inner Error: The supplied handle is invalid.");
			}
			if(status == 2148073512u || status == 2148073513u)
			{
				throw new CodedException("Inner Error: The buffer supplied to a function was too small.");
			}
			if(status == 2148073511u)
			{
				throw new CodedException("Inner Error: The parameter is incorrect.");
			}
			throw new CodedException(string.Concat("Inner Error: 0x", System.Convert.ToString((long)status, 16)));
		}

		/// <summary>
		/// Imports the stored private key as a signing blob (forKeyExchange false), asks for the
		/// signature length, signs, and converts the result to DER when useP1363Format is false.
		/// </summary>
		private byte[] SignHashWithCng(byte[] hash)
		{
			byte[] signature = null;
			nint provider = System.IntPtr.Zero;
			nint key = System.IntPtr.Zero;
			this.ImportKeyHandle(publicX, publicY, privateKey, true, false, ref key, ref provider);
			uint status = 0;
			int length = 0;
			try
			{
				status = NCryptSignHash(key, System.IntPtr.Zero, hash, hash.Length, null, 0, out length, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
				signature = new byte[length];
				status = NCryptSignHash(key, System.IntPtr.Zero, hash, hash.Length, signature, signature.Length, out length, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
				if(!useP1363Format)
				{
					signature = ConvertP1363ToDer(signature);
				}
			}
			finally
			{
				this.FreeHandle(ref provider);
				this.FreeHandle(ref key);
			}
			return signature;
		}

		/// <summary>
		/// A DER signature is first converted to the fixed-width form passed to the native call;
		/// one that does not decode as DER passes unchanged. Any non-zero native status counts as a
		/// failed verification rather than an exception.
		/// </summary>
		private bool VerifyHashWithCng(byte[] hash, byte[] signature)
		{
			signature = ConvertDerToP1363(signature, curveId);
			nint provider = System.IntPtr.Zero;
			nint key = System.IntPtr.Zero;
			bool valid;
			try
			{
				this.ImportKeyHandle(publicX, publicY, privateKey, false, false, ref key, ref provider);
				valid = NCryptVerifySignature(key, System.IntPtr.Zero, hash, hash.Length, signature, signature.Length, 0) == 0;
			}
			finally
			{
				this.FreeHandle(ref provider);
				this.FreeHandle(ref key);
			}
			return valid;
		}

		/// <summary>
		/// Creates a key of the curve's CNG algorithm, sets its export policy, finalizes it, and
		/// exports the private blob with the size-then-fill pattern. ImportCngKeyBlob parses that
		/// blob into publicX, publicY and privateKey. Both handles are freed in finally, so only
		/// the copied bytes remain.
		/// </summary>
		private void GenerateCngKey()
		{
			uint status = 0;
			nint provider = System.IntPtr.Zero;
			nint key = System.IntPtr.Zero;
			try
			{
				this.OpenProvider(ref provider);
				status = NCryptCreatePersistedKey(provider, out key, this.GetNativeAlgorithmName(), null, 0, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
				byte[] policy = System.BitConverter.GetBytes(ExportPolicyValue);
				// The policy value and the flag are passed to NCryptSetProperty as they stand;
				// this happens before NCryptFinalizeKey, which follows.
				status = NCryptSetProperty(key, "Export Policy", policy, policy.Length, 2147483648u);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
				status = NCryptFinalizeKey(key, 0);
				if(status != 0u)
				{
					this.CheckStatus(status);
				}
				else
				{
					int blobLength = 0;
					status = I(key, System.IntPtr.Zero, "ECCPRIVATEBLOB", System.IntPtr.Zero, null, 0, out blobLength, 0);
					if(status != 0u)
					{
						this.CheckStatus(status);
					}
					byte[] blob = new byte[blobLength];
					status = I(key, System.IntPtr.Zero, "ECCPRIVATEBLOB", System.IntPtr.Zero, blob, blob.Length, out blobLength, 0);
					if(status != 0u)
					{
						this.CheckStatus(status);
					}
					this.ImportCngKeyBlob(blob);
				}
			}
			finally
			{
				this.FreeHandle(ref provider);
				this.FreeHandle(ref key);
			}
		}

		/// <summary>
		/// Frees any handle already in key before the import overwrites it, so callers can reuse
		/// the variable. The blob type name follows includePrivate, matching the odd or even digit
		/// BuildKeyBlob wrote.
		/// </summary>
		private void ImportKeyHandle(byte[] x, byte[] y, byte[] d, bool includePrivate, bool forKeyExchange, ref nint key, ref nint provider)
		{
			byte[] blob = this.BuildKeyBlob(x, y, d, includePrivate, forKeyExchange);
			this.OpenProvider(ref provider);
			this.FreeHandle(ref key);
			uint status = NCryptImportKey(provider, System.IntPtr.Zero, includePrivate ? "ECCPRIVATEBLOB" : "ECCPUBLICBLOB", System.IntPtr.Zero, out key, blob, blob.Length, 0);
			if(status != 0u)
			{
				this.CheckStatus(status);
			}
		}

		/// <summary>
		/// Sets the handle to zero after freeing, so a second call on the same variable does
		/// nothing.
		/// </summary>
		private void FreeHandle(ref nint handle)
		{
			if(handle != System.IntPtr.Zero)
			{
				NCryptFreeObject(handle);
				handle = System.IntPtr.Zero;
			}
		}

		public override void SetKeyName(string name)
		{
		}

		public override string GetKeyExportName(bool includePrivate)
		{
			return "";
		}

		public override string AlgorithmName
		{
			get
			{
				return "ECDsa";
			}
		}

		public override string ExchangeName
		{
			get
			{
				return null;
			}
		}

		~EcdsaCng2()
		{
		}

		protected override void DisposeCore(bool disposing)
		{
		}

		/// <summary>
		/// Takes either a hash name, created through CryptographyHelper, or a HashAlgorithmBase
		/// instance used as is; null and any other type throw.
		/// </summary>
		private static HashAlgorithmBase ResolveHashAlgorithm(object hashAlgorithm)
		{
			if(hashAlgorithm == null)
			{
				throw new System.ArgumentNullException("halg");
			}
			HashAlgorithmBase hash;
			if(!(hashAlgorithm is string))
			{
				if(!(hashAlgorithm is HashAlgorithmBase))
				{
					throw new System.ArgumentException("EC requires a hash.");
				}
				hash = (HashAlgorithmBase)hashAlgorithm;
			}
			else
			{
				hash = CryptographyHelper.CreateHashAlgorithm((string)hashAlgorithm);
			}
			return hash;
		}

		/// <summary>
		/// Looked up from curveId before each managed operation, replacing any curveParams copied
		/// in by ImportParameters.
		/// </summary>
		private void LoadCurveParameters()
		{
			curveParams = CurveParams2.GetNamedCurve(curveId);
		}

		/// <summary>
		/// Throws when the curve lookup failed or, with validateKeys on, when the stored pair fails
		/// ValidateKeyPair.
		/// </summary>
		private void CheckCurveParameters()
		{
			if(curveParams == null || !curveParams.IsValid())
			{
				throw new CryptoException("Invalid curve parameters");
			}
			if(validateKeys && !ValidateKeyPair(curveParams, privateKey, publicX, publicY))
			{
				throw new CryptoException("The key is invalid");
			}
		}

		/// <summary>
		/// Draws a random value, reduces it modulo the order and retries on zero, so the secret
		/// lies in 1..order-1. The public point is the generator multiplied by the secret. Field
		/// type 24577 uses Multiply, 24578 uses the binary routines, and any other type throws.
		/// </summary>
		private static void GenerateKey(DsaPublicKey key)
		{
			CurveParams2 parameters = key.GetCurveParams();
			LargeInteger generatorX = new LargeInteger();
			LargeInteger generatorY = new LargeInteger();
			LargeInteger curveA = new LargeInteger();
			LargeInteger curveB = new LargeInteger();
			LargeInteger order = new LargeInteger();
			LargeInteger fieldPrime = new LargeInteger();
			LargeInteger secret = new LargeInteger();
			LargeInteger publicPointX = new LargeInteger();
			LargeInteger publicPointY = new LargeInteger();
			LargeInteger random = new LargeInteger();
			LargeInteger.ReadBytes(parameters.Prime, 0, parameters.Prime.Length, fieldPrime);
			LargeInteger.ReadBytes(parameters.Order, 0, parameters.Order.Length, order);
			CurveParams2.ReadFieldValue(parameters.BaseX, fieldPrime, ref generatorX);
			CurveParams2.ReadFieldValue(parameters.BaseY, fieldPrime, ref generatorY);
			CurveParams2.ReadFieldValue(parameters.CurveA, fieldPrime, ref curveA);
			CurveParams2.ReadFieldValue(parameters.CurveB, fieldPrime, ref curveB);
			do
			{
				LargeInteger.SetRandom(random, order.Length);
				LargeInteger.Modulo(random, order, ref secret);
			}
			while (LargeInteger.IsZero(secret));
			// The secret is written at the order's byte length (a 256-bit order gives 32 bytes).
			// Coordinates use the prime's byte length, counting one bit less for the binary field
			// type, so a 164-bit value gives (164 + 6) >> 3 = 21 bytes.
			int secretLength = (CurveParams2.BitLength(parameters.Order) + 7 >> 3);
			int coordinateLength = 0;
			if(parameters.FieldType == 24577)
			{
				coordinateLength = (CurveParams2.BitLength(parameters.Prime) + 7 >> 3);
				EcPointArithmetic.Multiply(generatorX, generatorY, fieldPrime, curveA, secret, parameters.FieldSize, ref publicPointX, ref publicPointY);
			}
			else if(parameters.FieldType != 24578)
			{
				throw new CryptoException("Unsupported field");
			}
			else
			{
				coordinateLength = (CurveParams2.BitLength(parameters.Prime) + 7 - 1 >> 3);
				EcPointArithmetic.MultiplyBinary(generatorX, generatorY, curveA, curveB, fieldPrime, secret, parameters.FieldSize, ref publicPointX, ref publicPointY);
			}
			key.privateValue = EcPointArithmetic.ToBytes(secret, secretLength);
			key.publicX = EcPointArithmetic.ToBytes(publicPointX, coordinateLength);
			key.publicY = EcPointArithmetic.ToBytes(publicPointY, coordinateLength);
		}

		/// <summary>
		/// Managed ECDSA signing. It checks that every curve value and the private key are present
		/// and converts them to LargeInteger. The hash is then truncated or reduced, the nonce loop
		/// repeats until r is non-zero, and s = (d * r + e) * k^-1 mod n.
		/// </summary>
		private byte[] SignHashManaged(byte[] hash)
		{
			this.LoadCurveParameters();
			byte[] orderBytes = curveParams.Order;
			byte[] primeBytes = curveParams.Prime;
			byte[] secretBytes = privateKey;
			byte[] curveABytes = curveParams.CurveA;
			byte[] curveBBytes = curveParams.CurveB;
			byte[] generatorXBytes = curveParams.BaseX;
			byte[] generatorYBytes = curveParams.BaseY;
			int curveParameter = curveParams.FieldSize;
			int fieldType = curveParams.FieldType;
			if(orderBytes == null || orderBytes.Length == 0 || primeBytes == null || primeBytes.Length == 0 || secretBytes == null || secretBytes.Length == 0 || curveABytes == null || curveABytes.Length == 0 || curveBBytes == null || curveBBytes.Length == 0 || generatorXBytes == null || generatorXBytes.Length == 0 || generatorYBytes == null || generatorYBytes.Length == 0)
			{
				throw new CryptoException("Bad key material.");
			}
			this.CheckCurveParameters();
			LargeInteger hashValue = new LargeInteger();
			LargeInteger generatorX = new LargeInteger();
			LargeInteger generatorY = new LargeInteger();
			LargeInteger curveA = new LargeInteger();
			LargeInteger curveB = new LargeInteger();
			LargeInteger order = new LargeInteger();
			LargeInteger fieldPrime = new LargeInteger();
			LargeInteger secret = new LargeInteger();
			LargeInteger pointX = new LargeInteger();
			LargeInteger signatureR = new LargeInteger();
			LargeInteger signatureS = new LargeInteger();
			LargeInteger product = new LargeInteger();
			LargeInteger nonce = new LargeInteger();
			LargeInteger nonceInverse = new LargeInteger();
			LargeInteger remainder = new LargeInteger();
			LargeInteger.ReadBytes(primeBytes, 0, primeBytes.Length, fieldPrime);
			LargeInteger.ReadBytes(orderBytes, 0, orderBytes.Length, order);
			CurveParams2.ReadFieldValue(generatorXBytes, fieldPrime, ref generatorX);
			CurveParams2.ReadFieldValue(generatorYBytes, fieldPrime, ref generatorY);
			CurveParams2.ReadFieldValue(curveABytes, fieldPrime, ref curveA);
			CurveParams2.ReadFieldValue(curveBBytes, fieldPrime, ref curveB);
			int orderLength = (LargeInteger.BitLength(order) + 7 >> 3);
			LargeInteger.ReadBytes(hash, 0, hash.Length, hashValue);
			LargeInteger.ReadBytes(secretBytes, 0, secretBytes.Length, secret);
			if(this.useP1363Format || !this.reduceHash)
			{
				// Keeps the hash's leftmost bits. A 64-byte hash against a 256-bit order shifts
				// right by 512 - 256 = 256; a hash no longer than the order stays whole.
				int shift = (hash.Length << 3) - LargeInteger.BitLength(order);
				if(shift > 0)
				{
					LargeInteger.ShiftRight(hashValue, shift);
				}
			}
			else if(LargeInteger.IsGreater(hashValue, order))
			{
				LargeInteger.Modulo(hashValue, order, ref remainder);
				LargeInteger.CopyFrom(ref hashValue, remainder);
			}
			do
			{
				// The random size is orderLength divided by four and rounded up (32 bytes gives
				// 8). The value is reduced modulo the order, and a zero result becomes 1, so the
				// nonce is never zero.
				LargeInteger.SetRandom(nonce, orderLength + 3 >> 2);
				LargeInteger.Modulo(nonce, order, ref remainder);
				if(LargeInteger.IsZero(remainder))
				{
					LargeInteger.AddScalar(remainder, 1u, nonce);
				}
				else
				{
					LargeInteger.CopyFrom(ref nonce, remainder);
				}
				if(fieldType == 24577)
				{
					EcPointArithmetic.Multiply(generatorX, generatorY, fieldPrime, curveA, nonce, curveParameter, ref pointX, ref product);
				}
				else if(fieldType != 24578)
				{
					throw new CryptoException("Unsupported field");
				}
				else
				{
					EcPointArithmetic.MultiplyBinary(generatorX, generatorY, curveA, curveB, fieldPrime, nonce, curveParameter, ref pointX, ref product);
				}
				// r is the x-coordinate of k * G reduced modulo the order; a zero r restarts the
				// loop with a new nonce.
				LargeInteger.Modulo(pointX, order, ref signatureR);
			}
			while (LargeInteger.IsZero(signatureR));
			// The second output of ExtendedGcd is used as the nonce's inverse modulo the order.
			LargeInteger.ExtendedGcd(nonce, order, ref remainder, ref nonceInverse);
			LargeInteger.Multiply(secret, signatureR, ref product);
			LargeInteger.Add(product, hashValue, pointX);
			LargeInteger.Multiply(pointX, nonceInverse, ref product);
			LargeInteger.Modulo(product, order, ref signatureS);
			// Both halves are written at the order's byte length, so the fixed-width form is twice
			// that, e.g. 64 bytes for a 32-byte order.
			byte[] rBytes = EcPointArithmetic.ToBytes(signatureR, orderLength);
			byte[] sBytes = EcPointArithmetic.ToBytes(signatureS, orderLength);
			byte[] signature = null;
			if(this.useP1363Format)
			{
				signature = new byte[rBytes.Length + sBytes.Length];
				System.Array.Copy(rBytes, 0, signature, 0, rBytes.Length);
				System.Array.Copy(sBytes, 0, signature, rBytes.Length, sBytes.Length);
			}
			else
			{
				signature = CryptographyHelper.EncodeDerSignature(rBytes, sBytes);
			}
			return signature;
		}

		/// <summary>
		/// Managed ECDSA verification. A signature that is not DER is split at the coordinate size:
		/// on curve 0, 64 bytes give 32 each for r and s, and an input no longer than the
		/// coordinate size fails. r and s must be non-zero and not greater than the order. Then u1
		/// = e / s and u2 = r / s modulo the order, and the signature holds when the x-coordinate
		/// of u1 * G + u2 * Q, reduced modulo the order, equals r.
		/// </summary>
		private bool VerifyHashManaged(byte[] hash, byte[] signature)
		{
			this.LoadCurveParameters();
			this.CheckCurveParameters();
			KeyParts parts = new KeyParts();
			bool isDer = CryptographyHelper.TryDecodeDerIntegers(signature, parts);
			if(!isDer)
			{
				int size = GetCoordinateSize(curveId);
				parts.Primary = new byte[size];
				System.Array.Copy(signature, 0, parts.Primary, 0, size);
				int length = signature.Length - size;
				if(length <= 0)
				{
					return false;
				}
				parts.Secondary = new byte[length];
				System.Array.Copy(signature, size, parts.Secondary, 0, length);
			}
			byte[] orderBytes = curveParams.Order;
			byte[] primeBytes = curveParams.Prime;
			byte[] curveABytes = curveParams.CurveA;
			byte[] curveBBytes = curveParams.CurveB;
			byte[] generatorXBytes = curveParams.BaseX;
			byte[] generatorYBytes = curveParams.BaseY;
			byte[] publicXBytes = publicX;
			byte[] publicYBytes = publicY;
			int curveParameter = curveParams.FieldSize;
			int fieldType = curveParams.FieldType;
			if(orderBytes == null || orderBytes.Length == 0 || primeBytes == null || primeBytes.Length == 0 || curveABytes == null || curveABytes.Length == 0 || curveBBytes == null || curveBBytes.Length == 0 || generatorXBytes == null || generatorXBytes.Length == 0 || generatorYBytes == null || generatorYBytes.Length == 0 || publicXBytes == null || publicXBytes.Length == 0 || publicYBytes == null || publicYBytes.Length == 0)
			{
				throw new CryptoException("Bad key material.");
			}
			LargeInteger hashValue = new LargeInteger();
			LargeInteger u2PointY = new LargeInteger();
			LargeInteger resultX = new LargeInteger();
			LargeInteger resultY = new LargeInteger();
			LargeInteger curveA = new LargeInteger();
			LargeInteger order = new LargeInteger();
			LargeInteger u1PointX = new LargeInteger();
			LargeInteger curveB = new LargeInteger();
			LargeInteger publicPointX = new LargeInteger();
			LargeInteger publicPointY = new LargeInteger();
			LargeInteger signatureR = new LargeInteger();
			LargeInteger signatureS = new LargeInteger();
			LargeInteger u1PointY = new LargeInteger();
			LargeInteger u1 = new LargeInteger();
			LargeInteger inverseS = new LargeInteger();
			LargeInteger u2 = new LargeInteger();
			LargeInteger fieldPrime = new LargeInteger();
			LargeInteger u2PointX = new LargeInteger();
			LargeInteger temp = new LargeInteger();
			LargeInteger.ReadBytes(primeBytes, 0, primeBytes.Length, fieldPrime);
			LargeInteger.ReadBytes(orderBytes, 0, orderBytes.Length, order);
			CurveParams2.ReadFieldValue(generatorXBytes, fieldPrime, ref resultX);
			CurveParams2.ReadFieldValue(generatorYBytes, fieldPrime, ref resultY);
			CurveParams2.ReadFieldValue(curveABytes, fieldPrime, ref curveA);
			CurveParams2.ReadFieldValue(curveBBytes, fieldPrime, ref curveB);
			int coordinateLength = (LargeInteger.BitLength(fieldPrime) + 7 >> 3);
			// Public coordinates longer than the prime's byte length fail here instead of being
			// reduced by ReadFieldValue.
			if(publicXBytes.Length > coordinateLength || publicYBytes.Length > coordinateLength)
			{
				return false;
			}
			CurveParams2.ReadFieldValue(publicXBytes, fieldPrime, ref publicPointX);
			CurveParams2.ReadFieldValue(publicYBytes, fieldPrime, ref publicPointY);
			LargeInteger.ReadBytes(hash, 0, hash.Length, hashValue);
			LargeInteger.ReadBytes(parts.Primary, 0, parts.Primary.Length, signatureR);
			LargeInteger.ReadBytes(parts.Secondary, 0, parts.Secondary.Length, signatureS);
			// Same hash preparation as signing, except that a DER input, not useP1363Format,
			// forces truncation.
			if(isDer || !this.reduceHash)
			{
				int shift = (hash.Length << 3) - LargeInteger.BitLength(order);
				if(shift > 0)
				{
					LargeInteger.ShiftRight(hashValue, shift);
				}
			}
			else if(LargeInteger.IsGreater(hashValue, order))
			{
				LargeInteger.Modulo(hashValue, order, ref temp);
				LargeInteger.CopyFrom(ref hashValue, temp);
			}
			if(LargeInteger.IsGreater(signatureR, order) || LargeInteger.IsGreater(signatureS, order))
			{
				return false;
			}
			if(LargeInteger.IsZero(signatureR) || LargeInteger.IsZero(signatureS))
			{
				return false;
			}
			LargeInteger.ExtendedGcd(signatureS, order, ref temp, ref inverseS);
			LargeInteger.Multiply(inverseS, hashValue, ref temp);
			LargeInteger.Modulo(temp, order, ref u1);
			LargeInteger.Multiply(inverseS, signatureR, ref temp);
			LargeInteger.Modulo(temp, order, ref u2);
			if(fieldType == 24577)
			{
				EcPointArithmetic.Multiply(resultX, resultY, fieldPrime, curveA, u1, curveParameter, ref u1PointX, ref u1PointY);
				EcPointArithmetic.Multiply(publicPointX, publicPointY, fieldPrime, curveA, u2, curveParameter, ref u2PointX, ref u2PointY);
				EcPointArithmetic.Add(u1PointX, u1PointY, u2PointX, u2PointY, fieldPrime, curveA, curveParameter, ref resultX, ref resultY);
			}
			else
			{
				if(fieldType != 24578)
				{
					throw new CryptoException("Unsupported field");
				}
				EcPointArithmetic.MultiplyBinary(resultX, resultY, curveA, curveB, fieldPrime, u1, curveParameter, ref u1PointX, ref u1PointY);
				EcPointArithmetic.MultiplyBinary(publicPointX, publicPointY, curveA, curveB, fieldPrime, u2, curveParameter, ref u2PointX, ref u2PointY);
				EcPointArithmetic.AddBinary(u1PointX, u1PointY, u2PointX, u2PointY, curveA, fieldPrime, curveParameter, ref resultX, ref resultY);
			}
			// An empty x result fails before the final comparison.
			if(resultX.Length == 0)
			{
				return false;
			}
			LargeInteger.Modulo(resultX, order, ref temp);
			return LargeInteger.IsEqualTo(temp, signatureR);
		}

		/// <summary>
		/// The TLS checks come first. Then the curve, our pair and the peer point are validated
		/// before the shared x-coordinate is computed. The TLS PRF output is fixed at 48 bytes;
		/// other algorithms hash prepend || secret || append once, so the result is one digest
		/// long.
		/// </summary>
		private byte[] DeriveKeyMaterialManaged(DsaPublicKey otherKey, int algorithm, byte[] labelOrPrepend, byte[] seedOrAppend, byte[] hmacKey)
		{
			if(algorithm == TlsPrfKdf)
			{
				if(labelOrPrepend == null || seedOrAppend == null || seedOrAppend.Length == 0 || labelOrPrepend.Length == 0)
				{
					throw new CryptoException("TLSSeed and TLSLabel must be set.");
				}
				if(seedOrAppend.Length != 64)
				{
					throw new CryptoException("TLSSeed must be 64 bytes long.");
				}
				if(labelOrPrepend == null || labelOrPrepend.Length == 0)
				{
					throw new CryptoException("TLSLabel must be specified.");
				}
			}
			this.LoadCurveParameters();
			this.CheckCurveParameters();
			this.CheckAgreementKeys(otherKey);
			this.CheckPeerPoint(otherKey.publicX, otherKey.publicY);
			byte[] secret = ComputeEcdhSecret(privateKey, otherKey, false);
			byte[] derived;
			if(algorithm == TlsPrfKdf)
			{
				derived = ComputeTlsPrf(secret, labelOrPrepend, seedOrAppend, 48);
			}
			else
			{
				HashAlgorithmBase hash = CreateKdfHash(algorithm);
				// For 7-11 the HMAC key is set on the keyed hash before any data is processed.
				if(algorithm >= HmacSha1 && algorithm <= HmacMd5)
				{
					((SecretKey)(object)hash).h = hmacKey;
				}
				// Null prepend or append data counts as empty, so in that case the hash covers
				// only the secret.
				labelOrPrepend = labelOrPrepend ?? EmptyBytes;
				seedOrAppend = seedOrAppend ?? EmptyBytes;
				hash.Transform(labelOrPrepend, 0, labelOrPrepend.Length, labelOrPrepend, 0);
				hash.Transform(secret, 0, secret.Length, secret, 0);
				hash.Process(seedOrAppend, 0, seedOrAppend.Length);
				derived = CryptographyHelper.GetHashDigestBytes(hash);
			}
			return derived;
		}

		/// <summary>
		/// Builds otherInfo as algorithmId || partyUInfo || partyVInfo || suppPubInfo ||
		/// suppPrivInfo, skipping null supplemental fields. It asks ComputeConcatKdf for one
		/// digest's worth of output, e.g. 32 bytes with SHA256.
		/// </summary>
		private byte[] DeriveConcatKdfManaged(DsaPublicKey otherKey, string hashName, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo)
		{
			this.LoadCurveParameters();
			this.CheckCurveParameters();
			this.CheckAgreementKeys(otherKey);
			this.CheckPeerPoint(otherKey.publicX, otherKey.publicY);
			if(algorithmId == null || algorithmId.Length == 0)
			{
				throw new CryptoException("AlgorithmID must be specified.");
			}
			if(partyUInfo == null || partyUInfo.Length == 0)
			{
				throw new CryptoException("PartyUInfo must be specified.");
			}
			if(partyVInfo == null || partyVInfo.Length == 0)
			{
				throw new CryptoException("PartyVInfo  must be specified.");
			}
			byte[] secret = ComputeEcdhSecret(privateKey, otherKey, false);
			int length = algorithmId.Length + partyUInfo.Length + partyVInfo.Length + (suppPubInfo != null ? suppPubInfo.Length : 0) + (suppPrivInfo != null ? suppPrivInfo.Length : 0);
			byte[] otherInfo = new byte[length];
			length = 0;
			System.Array.Copy(algorithmId, 0, otherInfo, length, algorithmId.Length);
			length += algorithmId.Length;
			System.Array.Copy(partyUInfo, 0, otherInfo, length, partyUInfo.Length);
			length += partyUInfo.Length;
			System.Array.Copy(partyVInfo, 0, otherInfo, length, partyVInfo.Length);
			length += partyVInfo.Length;
			if(suppPubInfo != null)
			{
				System.Array.Copy(suppPubInfo, 0, otherInfo, length, suppPubInfo.Length);
				length += suppPubInfo.Length;
			}
			if(suppPrivInfo != null)
			{
				System.Array.Copy(suppPrivInfo, 0, otherInfo, length, suppPrivInfo.Length);
			}
			HashAlgorithmBase hash = CryptographyHelper.CreateHashAlgorithm(hashName);
			int hashLength = CryptographyHelper.GetHashStateBits(hash) / 8;
			return ComputeConcatKdf(secret, hash, hashLength, otherInfo);
		}

		/// <summary>
		/// Checks only the point, with no private value, against the current curveParams, so
		/// LoadCurveParameters must run first; a null curveParams also fails.
		/// </summary>
		private void CheckPeerPoint(byte[] x, byte[] y)
		{
			if(curveParams == null || !ValidateKeyPair(curveParams, null, x, y))
			{
				throw new CryptoException("Invalid public key.");
			}
		}

		/// <summary>
		/// Each round hashes counter || secret || otherInfo with a 4-byte big-endian counter
		/// starting at 1, and writes one whole digest. rounds is keyLength / hashLength rounded
		/// down, with a minimum of 1. With keyLength 32 and a 32-byte digest there is exactly one
		/// round, with counter 1.
		/// </summary>
		internal static byte[] ComputeConcatKdf(byte[] secret, HashAlgorithmBase hash, int keyLength, byte[] otherInfo)
		{
			int hashLength = CryptographyHelper.GetHashStateBits(hash) / 8;
			int rounds = keyLength / hashLength;
			if(rounds < 1)
			{
				rounds = 1;
			}
			byte[] output = new byte[keyLength];
			if(otherInfo == null)
			{
				otherInfo = EmptyBytes;
			}
			for (int counter = 1; counter <= rounds; counter++)
			{
				byte[] counterBytes = StringUtil2.ToBigEndian(counter, 4);
				hash.Initialize();
				hash.Transform(counterBytes, 0, counterBytes.Length, counterBytes, 0);
				hash.Transform(secret, 0, secret.Length, secret, 0);
				hash.Process(otherInfo, 0, otherInfo.Length);
				System.Array.Copy(CryptographyHelper.GetHashDigestBytes(hash), 0, output, (counter - 1) * hashLength, hashLength);
			}
			return output;
		}

		/// <summary>
		/// Places the label before the seed. The seed is used alone when the label is null or
		/// empty.
		/// </summary>
		internal static byte[] ComputeTlsPrf(byte[] secret, byte[] label, byte[] seed, int length)
		{
			byte[] labelAndSeed = seed;
			if(label != null && label.Length != 0)
			{
				labelAndSeed = new byte[seed.Length + label.Length];
				System.Array.Copy(label, 0, labelAndSeed, 0, label.Length);
				System.Array.Copy(seed, 0, labelAndSeed, label.Length, seed.Length);
			}
			return KeyDerivation2.TlsPrf(secret, labelAndSeed, length);
		}

		/// <summary>
		/// Multiplies the peer point by our secret on the peer key's curve and returns only the
		/// x-coordinate. Results longer than the field's byte length keep their rightmost bytes; a
		/// 521-bit field keeps (521 + 7) &gt;&gt; 3 = 66. Shorter results are returned at their raw
		/// width.
		/// </summary>
		public static byte[] ComputeEcdhSecret(byte[] secretKey, DsaPublicKey otherKey, bool useCofactor)
		{
			CurveParams2 parameters = otherKey.GetCurveParams();
			byte[] otherXBytes = otherKey.publicX;
			byte[] otherYBytes = otherKey.publicY;
			byte[] secretBytes = secretKey;
			byte[] orderBytes = parameters.Order;
			byte[] primeBytes = parameters.Prime;
			byte[] curveABytes = parameters.CurveA;
			byte[] curveBBytes = parameters.CurveB;
			int curveParameter = parameters.FieldSize;
			int fieldType = parameters.FieldType;
			LargeInteger otherX = new LargeInteger();
			LargeInteger otherY = new LargeInteger();
			LargeInteger curveA = new LargeInteger();
			LargeInteger curveB = new LargeInteger();
			LargeInteger order = new LargeInteger();
			LargeInteger fieldPrime = new LargeInteger();
			LargeInteger secret = new LargeInteger();
			LargeInteger sharedX = new LargeInteger();
			LargeInteger sharedY = new LargeInteger();
			LargeInteger.ReadBytes(otherXBytes, 0, otherXBytes.Length, otherX);
			LargeInteger.ReadBytes(otherYBytes, 0, otherYBytes.Length, otherY);
			LargeInteger.ReadBytes(orderBytes, 0, orderBytes.Length, order);
			LargeInteger.ReadBytes(secretBytes, 0, secretBytes.Length, secret);
			LargeInteger.ReadBytes(primeBytes, 0, primeBytes.Length, fieldPrime);
			LargeInteger.ReadBytes(curveABytes, 0, curveABytes.Length, curveA);
			LargeInteger.ReadBytes(curveBBytes, 0, curveBBytes.Length, curveB);
			// useCofactor changes the scalar only when the curve's cofactor is above 1.
			if(useCofactor && parameters.Cofactor > 1)
			{
				LargeInteger original = new LargeInteger();
				LargeInteger.CopyFrom(ref original, secret);
				for (int i = 2; i < parameters.Cofactor; i++)
				{
					LargeInteger.Add(secret, original, secret);
				}
			}
			if(fieldType == 24577)
			{
				EcPointArithmetic.Multiply(otherX, otherY, fieldPrime, curveA, secret, curveParameter, ref sharedX, ref sharedY);
			}
			else
			{
				if(fieldType != 24578)
				{
					throw new CryptoException("Unsupported field");
				}
				EcPointArithmetic.MultiplyBinary(otherX, otherY, curveA, curveB, fieldPrime, secret, curveParameter, ref sharedX, ref sharedY);
			}
			// The raw width is four bytes per unit of sharedX.Length, before any trimming.
			int rawLength = sharedX.Length * 4;
			byte[] shared = EcPointArithmetic.ToBytes(sharedX, rawLength);
			int fieldLength = parameters.GetFieldSize();
			fieldLength = fieldLength + 7 >> 3;
			if(shared.Length <= fieldLength)
			{
				return shared;
			}
			byte[] trimmed = new byte[fieldLength];
			System.Array.Copy(shared, shared.Length - fieldLength, trimmed, 0, fieldLength);
			return trimmed;
		}

		/// <summary>
		/// Same numbering as GetHashName. Cases 7-11 create keyed hashes whose key the caller sets,
		/// and any other value, 13 included, gets SHA1.
		/// </summary>
		private static HashAlgorithmBase CreateKdfHash(int algorithm)
		{
			HashAlgorithmBase hash;
			switch (algorithm)
			{
				case 0:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("SHA1");
					break;
				}
				case 1:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("SHA256");
					break;
				}
				case 2:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("SHA384");
					break;
				}
				case 3:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("SHA512");
					break;
				}
				case 4:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("MD2");
					break;
				}
				case 5:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("MD4");
					break;
				}
				case 6:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("MD5");
					break;
				}
				case HmacSha1:
				{
					hash = CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA1");
					break;
				}
				case HmacSha256:
				{
					hash = CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA256");
					break;
				}
				case HmacSha384:
				{
					hash = CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA384");
					break;
				}
				case HmacSha512:
				{
					hash = CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA512");
					break;
				}
				case HmacMd5:
				{
					hash = CryptographyHelper.CreateKeyedHashAlgorithm("HMACMD5");
					break;
				}
				default:
				{
					hash = CryptographyHelper.CreateHashAlgorithm("SHA1");
					break;
				}
			}
			return hash;
		}

		/// <summary>
		/// Starts an encryption. It generates a fresh ephemeral pair on the stored curve and keeps
		/// its encoded point (GetPublicPoint(false)) for the output header. It then derives cipher
		/// and MAC keys from the ephemeral secret and the recipient's public key, so only the
		/// recipient's public key is needed.
		/// </summary>
		public void PrepareCipherState()
		{
			if(publicX == null || publicY == null)
			{
				throw new CryptoException("ECC key not set.");
			}
			DsaPublicKey ephemeral = new DsaPublicKey();
			ephemeral.curveId = curveId;
			GenerateKey(ephemeral);
			ephemeralPublicKey = ephemeral.GetPublicPoint(false);
			DsaPublicKey recipient = new DsaPublicKey();
			recipient.publicX = publicX;
			recipient.publicY = publicY;
			recipient.curveId = curveId;
			this.InitializeCipher(ephemeral.privateValue, recipient, ephemeralPublicKey, true);
		}

		/// <summary>
		/// One-shot encryption: the header and ciphertext come from EncryptBlocks in 64 KiB chunks,
		/// then the padded final block and the MAC from FinalizeEncryption. The output is sized as
		/// header + MAC + data rounded up to the next whole block, so with 16-byte blocks both 40
		/// and 32 data bytes reserve 48 ciphertext bytes.
		/// </summary>
		public byte[] EncryptData(byte[] data)
		{
			int length = data.Length;
			int remaining = length;
			int inputOffset = 0;
			int outputOffset = 0;
			this.PrepareCipherState();
			int macLength = CryptographyHelper.GetHashStateBits((HashAlgorithmBase)this.hmac) / 8;
			int blockSize = CryptographyHelper.GetTransformBlockSize(this.cipher);
			byte[] output = new byte[this.ephemeralPublicKey.Length + macLength + length + blockSize - length % blockSize];
			while (remaining > 0)
			{
				int chunk = Math.Min(65536, remaining);
				byte[] encrypted = this.EncryptBlocks(data, inputOffset, chunk);
				System.Array.Copy(encrypted, 0, output, outputOffset, encrypted.Length);
				outputOffset += encrypted.Length;
				inputOffset += chunk;
				remaining -= chunk;
			}
			byte[] final = this.FinalizeEncryption();
			System.Array.Copy(final, 0, output, outputOffset, final.Length);
			return output;
		}

		/// <summary>
		/// One-shot decryption of the whole input. FinalizeDecryption throws on a MAC mismatch, so
		/// no plaintext is returned for an altered message.
		/// </summary>
		public byte[] DecryptData(byte[] data)
		{
			this.InitializeDecryption();
			int length = data.Length;
			byte[] decrypted = this.DecryptBlocks(data, 0, length);
			byte[] final = this.FinalizeDecryption();
			if(final != null && final.Length != 0)
			{
				byte[] output = new byte[decrypted.Length + final.Length];
				System.Array.Copy(decrypted, 0, output, 0, decrypted.Length);
				System.Array.Copy(final, 0, output, decrypted.Length, final.Length);
				return output;
			}
			return decrypted;
		}

		/// <summary>
		/// Streaming encryption step. The first call after setup writes the ephemeral header before
		/// the ciphertext and then clears it so later calls do not repeat it. Only whole blocks are
		/// encrypted, and any tail waits in pendingData for the next call. With 16-byte blocks and
		/// nothing carried over, 40 input bytes give 32 bytes out and 8 pending.
		/// </summary>
		public byte[] EncryptBlocks(byte[] data, int offset, int count)
		{
			if(count == 0)
			{
				return EmptyBytes;
			}
			bool hasHeader = false;
			// Creates a fresh ephemeral key and cipher state when no stream is in progress.
			if(this.cipher == null && this.hmac == null)
			{
				this.PrepareCipherState();
			}
			if(this.ephemeralPublicKey != null)
			{
				hasHeader = true;
			}
			int blockSize = CryptographyHelper.GetTransformBlockSize(this.cipher);
			int pendingLength = (this.pendingData == null ? 0 : this.pendingData.Length);
			int outputLength;
			if(hasHeader)
			{
				outputLength = this.ephemeralPublicKey.Length + count / blockSize * blockSize;
			}
			else
			{
				outputLength = (count + pendingLength) / blockSize * blockSize;
			}
			byte[] output = new byte[outputLength];
			int outputOffset = 0;
			if(hasHeader)
			{
				System.Array.Copy(this.ephemeralPublicKey, 0, output, outputOffset, this.ephemeralPublicKey.Length);
				outputOffset += this.ephemeralPublicKey.Length;
				this.ephemeralPublicKey = null;
			}
			byte[] input;
			int inputOffset;
			int remaining;
			if(pendingLength > 0)
			{
				remaining = pendingLength + count;
				inputOffset = 0;
				input = new byte[remaining];
				System.Array.Copy(this.pendingData, 0, input, 0, pendingLength);
				System.Array.Copy(data, offset, input, pendingLength, count);
				this.pendingData = null;
			}
			else
			{
				input = data;
				inputOffset = offset;
				remaining = count;
			}
			while (remaining / blockSize > 0)
			{
				int processed;
				try
				{
					processed = this.cipher.Transform(input, inputOffset, remaining / blockSize * blockSize, output, outputOffset);
				}
				catch (System.Exception exception)
				{
					throw new CryptoException(exception.Message);
				}
				// Each encrypted run is added to the MAC, so the MAC covers ciphertext, not
				// plaintext.
				this.hmac.Transform(output, outputOffset, processed, output, outputOffset);
				outputOffset += processed;
				inputOffset += processed;
				remaining -= processed;
			}
			if(remaining > 0)
			{
				this.pendingData = new byte[remaining];
				System.Array.Copy(input, inputOffset, this.pendingData, 0, remaining);
			}
			return output;
		}

		/// <summary>
		/// Encrypts the carried tail with padding, adds that final ciphertext to the MAC and
		/// appends the MAC. It then resets cipher, hmac and pendingData, so the next EncryptBlocks
		/// starts a new message with a new ephemeral key. The output is sized for one block plus
		/// the MAC.
		/// </summary>
		public byte[] FinalizeEncryption()
		{
			int blockSize = CryptographyHelper.GetTransformBlockSize(this.cipher);
			int length = (this.pendingData == null ? 0 : this.pendingData.Length);
			byte[] output = new byte[blockSize + CryptographyHelper.GetHashStateBits((HashAlgorithmBase)this.hmac) / 8];
			int outputOffset = 0;
			if(this.pendingData == null)
			{
				this.pendingData = EmptyBytes;
			}
			byte[] finalBlock;
			try
			{
				finalBlock = this.cipher.Process(this.pendingData, 0, length);
			}
			catch (System.Exception exception)
			{
				throw new CryptoException(exception.Message);
			}
			System.Array.Copy(finalBlock, 0, output, outputOffset, finalBlock.Length);
			outputOffset += finalBlock.Length;
			this.hmac.Transform(finalBlock, 0, finalBlock.Length, finalBlock, 0);
			byte[] mac = ComputeMac(this.hmac, this.macData, this.prependPayload);
			System.Array.Copy(mac, 0, output, outputOffset, mac.Length);
			this.cipher = null;
			this.hmac = null;
			this.pendingData = null;
			return output;
		}

		/// <summary>
		/// Must run before DecryptBlocks, and it needs the private key. It clears any earlier
		/// header and sets ephemeralKeyLength to 1 + 2 * coordinate bytes, e.g. 65 for a 256-bit
		/// prime; for the binary field type it counts one bit less, as GenerateKey does.
		/// </summary>
		public void InitializeDecryption()
		{
			if(publicX == null || publicY == null || privateKey == null)
			{
				throw new CryptoException("ECC key not set.");
			}
			ephemeralPublicKey = null;
			LoadCurveParameters();
			if(curveParams.FieldType == 24577)
			{
				this.ephemeralKeyLength = (CurveParams2.BitLength(curveParams.Prime) + 7 >> 3 << 1) + 1;
				return;
			}
			this.ephemeralKeyLength = (CurveParams2.BitLength(curveParams.Prime) + 7 - 1 >> 3 << 1) + 1;
		}

		/// <summary>
		/// Streaming decryption step. Leading bytes go into the ephemeral header, possibly over
		/// several calls, until it reaches ephemeralKeyLength. Once complete, its first byte must
		/// be 4; its halves become the sender point, which is validated before the cipher keys are
		/// derived. After that, the MAC plus one whole block is always held back so
		/// FinalizeDecryption can remove padding and compare the MAC.
		/// </summary>
		public byte[] DecryptBlocks(byte[] data, int offset, int count)
		{
			if(count == 0)
			{
				return EmptyBytes;
			}
			int processed;
			int available;
			byte[] input;
			int inputOffset;
			if(this.ephemeralPublicKey == null || this.ephemeralPublicKey.Length < this.ephemeralKeyLength)
			{
				int headerLength = (this.ephemeralPublicKey == null ? 0 : this.ephemeralPublicKey.Length);
				processed = Math.Min(count, this.ephemeralKeyLength - headerLength);
				byte[] header = new byte[processed + headerLength];
				if(headerLength > 0)
				{
					System.Array.Copy(this.ephemeralPublicKey, 0, header, 0, headerLength);
				}
				System.Array.Copy(data, offset, header, headerLength, processed);
				offset += processed;
				this.ephemeralPublicKey = header;
				if(this.ephemeralKeyLength == this.ephemeralPublicKey.Length)
				{
					if(this.ephemeralPublicKey[0] != 4)
					{
						throw new CryptoException("Public key not found");
					}
					int coordinateLength = this.ephemeralKeyLength - 1 >> 1;
					byte[] x = new byte[coordinateLength];
					byte[] y = new byte[coordinateLength];
					System.Array.Copy(this.ephemeralPublicKey, 1, x, 0, coordinateLength);
					System.Array.Copy(this.ephemeralPublicKey, 1 + coordinateLength, y, 0, coordinateLength);
					this.CheckPeerPoint(x, y);
					DsaPublicKey sender = new DsaPublicKey();
					sender.publicX = x;
					sender.publicY = y;
					sender.curveId = curveId;
					this.InitializeCipher(this.privateKey, sender, this.ephemeralPublicKey, false);
				}
				processed = count - processed;
				if(processed <= 0)
				{
					return EmptyBytes;
				}
				this.pendingData = new byte[processed];
				System.Array.Copy(data, offset, this.pendingData, 0, processed);
				input = this.pendingData;
				inputOffset = 0;
				available = processed;
			}
			else
			{
				int pendingLength = (this.pendingData == null ? 0 : this.pendingData.Length);
				if(pendingLength > 0)
				{
					available = pendingLength + count;
					inputOffset = 0;
					input = new byte[available];
					System.Array.Copy(this.pendingData, 0, input, 0, pendingLength);
					System.Array.Copy(data, offset, input, pendingLength, count);
				}
				else
				{
					input = data;
					inputOffset = offset;
					available = count;
				}
			}
			int macLength = CryptographyHelper.GetHashStateBits((HashAlgorithmBase)this.hmac) / 8;
			byte[] output = EmptyBytes;
			if(available > macLength)
			{
				int payloadLength = available - macLength;
				int blockSize = CryptographyHelper.GetTransformBlockSize(this.cipher);
				// Keeps the last whole block back. With 100 bytes available, a 32-byte MAC and
				// 16-byte blocks, 68 / 16 - 1 = 3 blocks (48 bytes) are decrypted and 52 stay
				// pending.
				int blocks = payloadLength / blockSize - 1;
				if(blocks > 0)
				{
					output = new byte[blocks * blockSize];
					int outputOffset = 0;
					// Ciphertext is added to the MAC before it is decrypted, matching the
					// encryption side, which adds ciphertext after encrypting.
					this.hmac.Transform(input, inputOffset, output.Length, input, 0);
					while (blocks > 0)
					{
						try
						{
							processed = this.cipher.Transform(input, inputOffset, output.Length, output, outputOffset);
						}
						catch (System.Exception exception)
						{
							throw new CryptoException(exception.Message);
						}
						outputOffset += processed;
						inputOffset += processed;
						available -= processed;
						payloadLength -= processed;
						blocks = payloadLength / blockSize - 1;
					}
				}
			}
			// Every byte not decrypted, including bytes left over after the header on the first
			// pass, becomes the new pending data.
			this.pendingData = new byte[available];
			System.Array.Copy(input, inputOffset, this.pendingData, 0, available);
			return output;
		}

		/// <summary>
		/// The last MAC-length bytes of pendingData are the received MAC, and the bytes before them
		/// are the final ciphertext, which is decrypted with padding removed and added to the MAC.
		/// The comparison ORs together the XOR of each byte pair, so it always covers the full MAC
		/// before deciding.
		/// </summary>
		public byte[] FinalizeDecryption()
		{
			if(this.hmac == null)
			{
				throw new CryptoException("Invalid cipher.");
			}
			int macLength = CryptographyHelper.GetHashStateBits((HashAlgorithmBase)this.hmac) / 8;
			if(this.pendingData == null || this.pendingData.Length < macLength)
			{
				throw new CryptoException("Invalid cipher.");
			}
			int length = this.pendingData.Length - macLength;
			byte[] output = EmptyBytes;
			if(length > 0)
			{
				try
				{
					output = this.cipher.Process(this.pendingData, 0, length);
				}
				catch (System.Exception exception)
				{
					throw new CryptoException(exception.Message);
				}
				this.hmac.Transform(this.pendingData, 0, length, this.pendingData, 0);
			}
			byte[] mac = ComputeMac(this.hmac, this.macData, this.prependPayload);
			int difference = 0;
			for (int i = 0; i < mac.Length; i++)
			{
				difference |= mac[i] ^ this.pendingData[length + i];
			}
			if(difference != 0)
			{
				throw new CryptoException("Invalid MAC value");
			}
			return output;
		}

		/// <summary>
		/// Derives the session keys: the ECDH secret, optionally preceded by the ephemeral point,
		/// is stretched by DeriveKdfBytes to cipher key length plus MAC length and then split by
		/// keyLayout. A 16-byte AES key with a 32-byte MAC length requests 48 bytes; layout 0 gives
		/// bytes 0-15 to the cipher and 16-47 to the MAC. Both sides pass the same ephemeral point
		/// bytes, so encryption and decryption derive identical keys.
		/// </summary>
		private void InitializeCipher(byte[] secretKey, DsaPublicKey otherKey, byte[] ephemeralKey, bool encrypt)
		{
			HashAlgorithmBase kdfHash;
			if(this.kdfHashAlgorithm == 0)
			{
				kdfHash = CryptographyHelper.CreateHashAlgorithm("SHA1");
			}
			else if(this.kdfHashAlgorithm == 1)
			{
				kdfHash = CryptographyHelper.CreateHashAlgorithm("SHA224");
			}
			else if(this.kdfHashAlgorithm != 2)
			{
				kdfHash = (this.kdfHashAlgorithm == 3 ? CryptographyHelper.CreateHashAlgorithm("SHA384") : CryptographyHelper.CreateHashAlgorithm("SHA512"));
			}
			else
			{
				kdfHash = CryptographyHelper.CreateHashAlgorithm("SHA256");
			}
			SymmetricAlgorithm symmetric;
			if(this.cipherAlgorithm == 0)
			{
				symmetric = CryptographyHelper.CreateSymmetricAlgorithm("3DES");
				CryptographyHelper.SetInitialVector(symmetric, CipherMode2.y);
				CryptographyHelper.SetKeySize(symmetric, 192);
			}
			else
			{
				symmetric = CryptographyHelper.CreateSymmetricAlgorithm("AES");
				CryptographyHelper.SetInitialVector(symmetric, CipherMode2.y);
				if(this.cipherAlgorithm == 1)
				{
					CryptographyHelper.SetKeySize(symmetric, 128);
				}
				else
				{
					CryptographyHelper.SetKeySize(symmetric, 256);
				}
			}
			if(this.hmacAlgorithm == 0)
			{
				this.hmac = (HmacBase2)(object)CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA1");
			}
			else if(this.hmacAlgorithm == 1)
			{
				this.hmac = (HmacBase2)(object)CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA224");
			}
			else if(this.hmacAlgorithm != 2)
			{
				this.hmac = (this.hmacAlgorithm == 3 ? (HmacBase2)(object)CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA384") : (this.hmacAlgorithm == 4 ? (HmacBase2)(object)CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA512") : (HmacBase2)(object)CryptographyHelper.CreateKeyedHashAlgorithm("HMACRIPEMD160")));
			}
			else
			{
				this.hmac = (HmacBase2)(object)CryptographyHelper.CreateKeyedHashAlgorithm("HMACSHA256");
			}
			this.hmac.Initialize();
			int macKeyLength = CryptographyHelper.GetHashStateBits((HashAlgorithmBase)this.hmac) / 8;
			int cipherKeyLength = CryptographyHelper.GetKeySize(symmetric) / 8;
			// reduceInput is passed as the useCofactor flag.
			byte[] keyMaterial = ComputeEcdhSecret(secretKey, otherKey, this.reduceInput);
			if(this.prependPayload)
			{
				byte[] combined = new byte[ephemeralKey.Length + keyMaterial.Length];
				System.Array.Copy(ephemeralKey, 0, combined, 0, ephemeralKey.Length);
				System.Array.Copy(keyMaterial, 0, combined, ephemeralKey.Length, keyMaterial.Length);
				keyMaterial = combined;
			}
			keyMaterial = DeriveKdfBytes(keyMaterial, this.kdfSalt, kdfHash, cipherKeyLength + macKeyLength, this.kdfMode);
			byte[] cipherKey = new byte[cipherKeyLength];
			byte[] macKey = new byte[macKeyLength];
			if(this.keyLayout != 0)
			{
				System.Array.Copy(keyMaterial, 0, macKey, 0, macKeyLength);
				System.Array.Copy(keyMaterial, macKeyLength, cipherKey, 0, cipherKeyLength);
			}
			else
			{
				System.Array.Copy(keyMaterial, 0, cipherKey, 0, cipherKeyLength);
				System.Array.Copy(keyMaterial, cipherKeyLength, macKey, 0, macKeyLength);
			}
			// Without a configured IV, both sides use a newly allocated block-sized array, so they
			// get the same IV without it being stored in the output.
			byte[] iv = (this.initVector != null && this.initVector.Length != 0 ? this.initVector : new byte[CryptographyHelper.GetBlockSize(symmetric) / 8]);
			CryptographyHelper.SetPaddingMode(symmetric, this.paddingMode);
			if(!encrypt)
			{
				this.cipher = symmetric.CreateDecryptor(cipherKey, iv);
			}
			else
			{
				this.cipher = symmetric.CreateEncryptor(cipherKey, iv);
			}
			this.hmac.SetKey(macKey);
		}

		/// <summary>
		/// Managed-only EdDSA signing. Key length selects the variant: 32-byte keys give a 64-byte
		/// signature and 57-byte keys a 114-byte one. prehashed and contextBytes choose between the
		/// plain, context and prehash forms; the 57-byte forms always receive contextBytes.
		/// </summary>
		public byte[] SignEdDsaMessage(byte[] message)
		{
			if(nativeProviderEnabled)
			{
				throw new CryptoException("EdDSA is not available in CNG.");
			}
			if(edPrivateKey == null || edPublicKey == null || edPrivateKey.Length != edPublicKey.Length)
			{
				throw new CryptoException("Bad key material.");
			}
			byte[] signature;
			if(edPrivateKey.Length != 32)
			{
				if(edPrivateKey.Length != 57)
				{
					throw new CryptoException("Bad key material.");
				}
				signature = new byte[114];
				if(prehashed)
				{
					SignatureEngine.SignWideWithContext(message, 0, message.Length, true, contextBytes, edPublicKey, edPrivateKey, signature);
				}
				else
				{
					SignatureEngine.SignWideMessage(message, 0, message.Length, contextBytes, edPublicKey, edPrivateKey, signature);
				}
			}
			else
			{
				signature = new byte[64];
				if(!prehashed)
				{
					if(contextBytes == null || contextBytes.Length == 0)
					{
						SignatureEngine.SignMessage(message, 0, message.Length, edPublicKey, edPrivateKey, signature);
					}
					else
					{
						SignatureEngine.SignWithContext(message, 0, message.Length, contextBytes, edPublicKey, edPrivateKey, signature);
					}
				}
				else
				{
					SignatureEngine.SignPrehashed(message, 0, message.Length, true, contextBytes, edPublicKey, edPrivateKey, signature);
				}
			}
			return signature;
		}

		/// <summary>
		/// Checks that the public key length fits the curve id (32 for 3, 57 for 4) and that the
		/// signature length fits the key (64 or 114). It then calls the same variant signing would
		/// have used. Any mismatch returns false rather than throwing.
		/// </summary>
		public bool VerifyEdDsaMessage(byte[] message, byte[] signature)
		{
			if(nativeProviderEnabled)
			{
				throw new CryptoException("EdDSA is not available in CNG.");
			}
			if(curveId == 3)
			{
				if(edPublicKey == null || edPublicKey.Length != 32)
				{
					return false;
				}
			}
			else
			{
				if(curveId != 4)
				{
					return false;
				}
				if(edPublicKey == null || edPublicKey.Length != 57)
				{
					return false;
				}
			}
			if(edPublicKey.Length != 32)
			{
				if(edPublicKey.Length != 57)
				{
					return false;
				}
				if(signature.Length != 114)
				{
					return false;
				}
				if(prehashed)
				{
					return SignatureEngine.VerifyWideWithContext(message, 0, message.Length, true, contextBytes, edPublicKey, signature);
				}
				return SignatureEngine.VerifyWide(message, 0, message.Length, contextBytes, edPublicKey, signature);
			}
			if(signature.Length != 64)
			{
				return false;
			}
			if(prehashed)
			{
				return SignatureEngine.VerifyPrehashed(message, 0, message.Length, true, contextBytes, edPublicKey, signature);
			}
			if(contextBytes == null || contextBytes.Length == 0)
			{
				return SignatureEngine.VerifyMessage(message, 0, message.Length, edPublicKey, signature);
			}
			return SignatureEngine.VerifyWithContext(message, 0, message.Length, contextBytes, edPublicKey, signature);
		}

		private bool IsEdDsaCurve()
		{
			if(this.curveId == 4)
			{
				return true;
			}
			return this.curveId == 3;
		}

		/// <summary>
		/// Finishes the MAC with macData and then, when appendLength is set, macData's length in
		/// bits as 8 big-endian bytes (8 zero bytes when macData is null); 16 bytes of macData add
		/// the value 128. The empty final Process call closes the hash before the digest is read.
		/// </summary>
		private static byte[] ComputeMac(HmacBase2 mac, byte[] sharedInfo, bool appendLength)
		{
			if(sharedInfo != null)
			{
				mac.Transform(sharedInfo, 0, sharedInfo.Length, sharedInfo, 0);
			}
			if(appendLength)
			{
				byte[] lengthBytes;
				if(sharedInfo == null)
				{
					lengthBytes = new byte[8];
				}
				else
				{
					lengthBytes = StringUtil2.ToBigEndian(sharedInfo.Length * 8L, 8);
				}
				mac.Transform(lengthBytes, 0, lengthBytes.Length, lengthBytes, 0);
			}
			mac.Process(EmptyBytes, 0, 0);
			return CryptographyHelper.GetHashDigestBytes((HashAlgorithmBase)mac);
		}

		/// <summary>
		/// Counter-mode KDF: each round hashes secret || 4-byte big-endian counter || sharedInfo,
		/// and the last round copies only the bytes still needed. For 48 bytes with a 32-byte
		/// digest, lastCounter is 47 / 32 + 1 = 2. Mode 1 runs counters 1 and 2, mode 0 runs 0 and
		/// 1, and each copies 32 then 16 bytes.
		/// </summary>
		private static byte[] DeriveKdfBytes(byte[] secret, byte[] sharedInfo, HashAlgorithmBase hash, int length, int mode)
		{
			int hashLength = CryptographyHelper.GetHashStateBits(hash) / 8;
			int lastCounter = (length - 1) / hashLength + 1;
			int counter;
			if(mode == 0)
			{
				counter = 0;
				lastCounter--;
			}
			else
			{
				counter = 1;
			}
			if(sharedInfo == null)
			{
				sharedInfo = EmptyBytes;
			}
			byte[] output = new byte[length];
			int written = 0;
			while (counter <= lastCounter)
			{
				byte[] counterBytes = StringUtil2.ToBigEndian(counter, 4);
				hash.Initialize();
				hash.Transform(secret, 0, secret.Length, secret, 0);
				hash.Transform(counterBytes, 0, counterBytes.Length, counterBytes, 0);
				hash.Process(sharedInfo, 0, sharedInfo.Length);
				byte[] digest = CryptographyHelper.GetHashDigestBytes(hash);
				if(counter == lastCounter)
				{
					System.Array.Copy(digest, 0, output, written, length - written);
				}
				else
				{
					System.Array.Copy(digest, 0, output, written, hashLength);
				}
				written += hashLength;
				counter++;
			}
			return output;
		}

		/// <summary>
		/// Returns the input unchanged when it is not DER. Otherwise it fits r and s to the curve's
		/// coordinate size and concatenates them, e.g. 64 bytes for curve 0.
		/// </summary>
		protected static byte[] ConvertDerToP1363(byte[] signature, int curve)
		{
			KeyParts parts = new KeyParts();
			if(!CryptographyHelper.TryDecodeDerIntegers(signature, parts))
			{
				return signature;
			}
			int size = GetCoordinateSize(curve);
			parts.Primary = DsaPublicKey.FitToSize(parts.Primary, size);
			parts.Secondary = DsaPublicKey.FitToSize(parts.Secondary, size);
			byte[] output = new byte[parts.Primary.Length + parts.Secondary.Length];
			System.Array.Copy(parts.Primary, 0, output, 0, parts.Primary.Length);
			System.Array.Copy(parts.Secondary, 0, output, parts.Primary.Length, parts.Secondary.Length);
			return output;
		}

		/// <summary>
		/// Splits a fixed-width signature into equal halves for r and s, e.g. 96 bytes into 48 and
		/// 48, and DER-encodes them.
		/// </summary>
		protected static byte[] ConvertP1363ToDer(byte[] signature)
		{
			byte[] r = new byte[signature.Length / 2];
			byte[] s = new byte[r.Length];
			System.Array.Copy(signature, 0, r, 0, r.Length);
			System.Array.Copy(signature, r.Length, s, 0, s.Length);
			return CryptographyHelper.EncodeDerSignature(r, s);
		}

		/// <summary>
		/// Needs either a secret or both coordinates. Coordinates must compare below the prime and
		/// lie on the curve, a secret must be smaller than the order, and when all are given,
		/// secret * G must equal the point. With only a secret, only the order check runs; with
		/// only coordinates, only the curve checks run.
		/// </summary>
		public static bool ValidateKeyPair(CurveParams2 parameters, byte[] secretKey, byte[] x, byte[] y)
		{
			int xLength = (x == null ? 0 : x.Length);
			int yLength = (y == null ? 0 : y.Length);
			int secretLength = (secretKey == null ? 0 : secretKey.Length);
			if(secretLength == 0 && (xLength == 0 || yLength == 0))
			{
				return false;
			}
			LargeInteger curveA = new LargeInteger();
			LargeInteger curveB = new LargeInteger();
			LargeInteger fieldPrime = new LargeInteger();
			LargeInteger generatorX = new LargeInteger();
			LargeInteger generatorY = new LargeInteger();
			LargeInteger computedX = new LargeInteger();
			LargeInteger computedY = new LargeInteger();
			LargeInteger order = new LargeInteger();
			LargeInteger secret = new LargeInteger();
			LargeInteger pointX = new LargeInteger();
			LargeInteger pointY = new LargeInteger();
			LargeInteger.ReadBytes(parameters.Prime, 0, parameters.Prime.Length, fieldPrime);
			LargeInteger.ReadBytes(parameters.Order, 0, parameters.Order.Length, order);
			CurveParams2.ReadFieldValue(parameters.CurveA, fieldPrime, ref curveA);
			CurveParams2.ReadFieldValue(parameters.CurveB, fieldPrime, ref curveB);
			CurveParams2.ReadFieldValue(parameters.BaseX, fieldPrime, ref generatorX);
			CurveParams2.ReadFieldValue(parameters.BaseY, fieldPrime, ref generatorY);
			if(xLength > 0)
			{
				CurveParams2.ReadFieldValue(x, fieldPrime, ref pointX);
			}
			if(yLength > 0)
			{
				CurveParams2.ReadFieldValue(y, fieldPrime, ref pointY);
			}
			if(secretLength > 0)
			{
				LargeInteger.ReadBytes(secretKey, 0, secretKey.Length, secret);
			}
			bool valid = false;
			if(xLength > 0 && yLength > 0)
			{
				valid = (parameters.FieldType == 24577 ? EcPointArithmetic.Compare(pointX, fieldPrime, fieldPrime) == -1 && EcPointArithmetic.Compare(pointY, fieldPrime, fieldPrime) == -1 : EcPointArithmetic.CompareBinary(pointX, fieldPrime, fieldPrime) == -1 && EcPointArithmetic.CompareBinary(pointY, fieldPrime, fieldPrime) == -1);
				if(!valid)
				{
					return false;
				}
				valid = (parameters.FieldType == 24577 ? EcPointArithmetic.IsOnCurve(pointX, pointY, curveA, curveB, fieldPrime, parameters.FieldSize) : EcPointArithmetic.IsOnBinaryCurve(pointX, pointY, curveA, curveB, fieldPrime, parameters.FieldSize));
				if(!valid)
				{
					return false;
				}
			}
			if(secretLength > 0)
			{
				valid = LargeInteger.IsGreater(order, secret);
				if(!valid)
				{
					return false;
				}
				if(xLength > 0 && yLength > 0)
				{
					if(parameters.FieldType == 24577)
					{
						EcPointArithmetic.Multiply(generatorX, generatorY, fieldPrime, curveA, secret, parameters.FieldSize, ref computedX, ref computedY);
						valid = (EcPointArithmetic.Compare(pointX, computedX, fieldPrime) == 0 && EcPointArithmetic.Compare(pointY, computedY, fieldPrime) == 0);
					}
					else
					{
						EcPointArithmetic.MultiplyBinary(generatorX, generatorY, curveA, curveB, fieldPrime, secret, parameters.FieldSize, ref computedX, ref computedY);
						valid = (EcPointArithmetic.CompareBinary(pointX, computedX, fieldPrime) == 0 && EcPointArithmetic.CompareBinary(pointY, computedY, fieldPrime) == 0);
					}
				}
			}
			return valid;
		}

		/// <summary>
		/// Static counterpart of IsEdDsaCurve for a key object: true for curve ids 3 and 4.
		/// </summary>
		public static bool IsEdDsaCurveId(DsaPublicKey key)
		{
			return key.curveId == 4 || key.curveId == 3;
		}
	}
}
