/*
 * Provides ECDSA signing and verification, ECDH key agreement with several key-derivation options,
 * and a hybrid encryption scheme on the P-256, P-384 and P-521 curves. Signing, verification, key
 * generation and agreement run either through Windows CNG in ncrypt.dll or through managed
 * big-integer arithmetic, depending on useCng; encryption always uses the managed code. Key state
 * lives in publicX, publicY and privateKey, filled by ImportParameters, ImportKeyBlob or lazy
 * generation in ExportParameters. Every CNG call rebuilds a key blob from those fields, imports it
 * and frees the handles afterwards. Encryption is a session spread over the shared
 * cipherTransform, hmac and pendingData fields: InitializeCipher or InitializeDecrypt starts it,
 * ProcessEncrypt or ProcessDecrypt streams data, and FinalizeEncrypt or FinalizeDecrypt ends it,
 * so calls on one instance must follow that order and cannot interleave.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace App.Messaging {
    /// <summary>
    /// Elliptic curve signing, key agreement and encryption on the NIST prime curves.
    /// </summary>
    sealed class EcdsaCng : EcdsaBase {
        /// <summary>
        /// Represents the unknown/invalid curve.
        /// </summary>
        public const int NoneIndex = -1;
        /// <summary>
        /// Represents the secp256r1 curve.
        /// </summary>
        public const int CurveP256Index = 0;
        /// <summary>
        /// Represents the secp384r1 curve.
        /// </summary>
        public const int CurveP384Index = 1;
        /// <summary>
        /// Represents the secp521r1 curve.
        /// </summary>
        public const int CurveP521Index = 2;
        /// <summary>
        /// Represents the OID of an EC public key.
        /// </summary>
        public const string OidEcPublicKey = "1.2.840.10045.2.1";
        /// <summary>
        /// Represents the OID for secp256r1.
        /// </summary>
        public const string OidPrime256v1 = "1.2.840.10045.3.1.7";
        /// <summary>
        /// Represents the OID for secp384r1.
        /// </summary>
        public const string OidSecp384r1 = "1.3.132.0.34";
        /// <summary>
        /// Represents the OID for secp521r1.
        /// </summary>
        public const string OidSecp521r1 = "1.3.132.0.35";
        /// <summary>
        /// Hash algorithm : SHA1
        /// </summary>
        public const int Sha1HashId = 0;
        /// <summary>
        /// Hash algorithm : SHA256
        /// </summary>
        public const int Sha256HashId = 1;
        /// <summary>
        /// Hash algorithm : SHA384
        /// </summary>
        public const int Sha384HashId = 2;
        /// <summary>
        /// Hash algorithm : SHA512
        /// </summary>
        public const int Sha512HashId = 3;
        /// <summary>
        /// Hash algorithm : MD2
        /// </summary>
        public const int Md2HashId = 4;
        /// <summary>
        /// Hash algorithm : MD4
        /// </summary>
        public const int Md4HashId = 5;
        /// <summary>
        /// Hash algorithm : MD5
        /// </summary>
        public const int Md5HashId = 6;
        /// <summary>
        /// Hash algorithm : HMAC SHA1
        /// </summary>
        public const int HmacSha1Id = 7;
        /// <summary>
        /// Hash algorithm : HMAC SHA256
        /// </summary>
        public const int HmacSha256Id = 8;
        /// <summary>
        /// Hash algorithm : HMAC SHA384
        /// </summary>
        public const int HmacSha384Id = 9;
        /// <summary>
        /// Hash algorithm : HMAC SHA512
        /// </summary>
        public const int HmacSha512Id = 10;
        /// <summary>
        /// Hash algorithm : HMAC MD5
        /// </summary>
        public const int HmacMd5Id = 11;
        /// <summary>
        /// Hash algorithm : TLS 1.0 PRF
        /// </summary>
        public const int TlsPrfId = 12;
        /// <summary>
        /// Number of hash algorithm identifiers.
        /// </summary>
        public const int HashIdCount = 13;
        public const int Sha1DigestIndex = 0;
        public const int Sha224DigestIndex = 1;
        public const int Sha256DigestIndex = 1;
        public const int Sha384DigestIndex = 1;
        /// <summary>
        /// Values accepted by SetHashAlgorithm, and by SetHmacAlgorithm, which also allows 5.
        /// SetupCipher turns them into digest or HMAC names, and for the key-derivation digest any
        /// value past Sha384Algorithm falls to the SHA-512 branch.
        /// </summary>
        public const int Sha1Algorithm = 0;
        public const int Sha224Algorithm = 1;
        public const int Sha256Algorithm = 2;
        public const int Sha384Algorithm = 3;
        public const int Sha512Algorithm = 4;
        /// <summary>
        /// Cipher selectors. SetEncryptionAlgorithm accepts only TripleDesCipher and AesCipher, and
        /// SetupCipher builds 3DES with a 192-bit key for 0 and AES for anything else.
        /// </summary>
        public const int TripleDesCipher = 0;
        public const int AesCipher = 1;
        public const int Aes192Cipher = 2;
        public const int Aes256Cipher = 3;
        public const int Rc2Cipher = 4;
        public const int DesCipher = 5;
        public const int NoPadding = 0;
        public const int PkcsPadding = 1;
        /// <summary>
        /// Compared with keyOrder in SetupCipher: ZeroKeyIndex places the cipher key first in the
        /// derived material, and any other value places the MAC key first.
        /// </summary>
        public const int ZeroKeyIndex = 0;
        public const int OneKeyIndex = 1;
        /// <summary>
        /// Hashing
        /// </summary>
        public static string HashKind = "HASH";
        /// <summary>
        /// HMAC
        /// </summary>
        public static string HmacKind = "HMAC";
        /// <summary>
        /// TLSPRF
        /// </summary>
        public static string TlsPrfKind = "TLS_PRF";

        /// <summary>
        /// SP800_56A_CONCAT
        /// </summary>
        public static string ConcatKind = "SP800_56A_CONCAT";

        /// <summary>
        /// BufferType values written into the NCryptBuffer entries that DeriveKeyCng and
        /// DeriveKeySp800Cng pass to NCryptDeriveKey. They are static and not readonly, so changing
        /// one changes what every later derivation in the process sends.
        /// </summary>
        public static int BufferHashAlgorithm = 0;
        public static int BufferHashSecret = 1;
        public static int BufferSharedInfo = 2;
        public static int BufferHmacKey = 3;
        public static int BufferTlsLabel = 4;
        public static int BufferTlsSeed = 5;
        public static int BufferAlgorithmId = 8;
        public static int BufferPartyUInfo = 9;
        public static int BufferPartyVInfo = 10;
        public static int BufferPrivInfo = 11;
        public static int BufferEcdhSuppPubInfo = 12;

        /// <summary>
        /// BCRYPT_ECDSA_P256_ALGORITHM
        /// </summary>
        static string P256AlgorithmName = "ECDSA_P256";
        /// <summary>
        /// BCRYPT_ECDSA_P384_ALGORITHM
        /// </summary>
        static string P384AlgorithmName = "ECDSA_P384";
        /// <summary>
        /// BCRYPT_ECDSA_P521_ALGORITHM
        /// </summary>
        static string P521AlgorithmName = "ECDSA_P521";
        /// <summary>
        /// Key storage provider opened by OpenProvider for every CNG operation; keys are imported
        /// into it for each call and freed again afterwards.
        /// </summary>
        static string ProviderName = "Microsoft Software Key Storage Provider";
        /// <summary>
        /// Written as the Export Policy property of keys made by GenerateKeyCng before
        /// NCryptFinalizeKey; that method then exports the private blob.
        /// </summary>
        static int ExportPolicy = 2;
        /// <summary>
        /// Curve selector shared by signing, blob building, agreement checks and encryption. The
        /// constructor sets P-256, and SetCurveIndex leaves it unchanged for values outside 0 to 2.
        /// </summary>
        private int curveIndex;
        // for ECDSA and key agreement
        private byte[] privateKey, publicX, publicY;
        /// <summary>
        /// Curve arithmetic parameters for the managed paths. EnsureCurve creates or reloads them
        /// for curveIndex, and ImportParameters or managed key generation may replace them.
        /// </summary>
        private CurveParams curve;
        /// <summary>
        /// Selects CNG or managed code for key generation, signing, verification and key agreement;
        /// the encryption methods never read it.
        /// </summary>
        private bool useCng;
        /// <summary>
        /// Only SignHashManaged reads this; VerifyHashManaged detects DER by inspecting the
        /// signature bytes.
        /// </summary>
        private bool rawSignature = true;
        /// <summary>
        /// When set, CheckCurve runs ValidatePublicKey on the current key before each managed sign,
        /// verify or derivation.
        /// </summary>
        private bool validateKey;
        /// <summary>
        /// hashAlgorithm picks the digest for DeriveKeyMaterial, hmacAlgorithm the MAC and
        /// encryptionAlgorithm the cipher. kdfIterations only decides whether the KDF counter
        /// starts at 0 or at 1.
        /// </summary>
        private int hashAlgorithm, hmacAlgorithm, encryptionAlgorithm, kdfIterations;
        // for key encryption
        private bool extendedHashing, includeLength;
        /// <summary>
        /// Passed to DeriveKeyMaterial as the extra data hashed after the secret and counter; null
        /// is treated as empty.
        /// </summary>
        private byte[] salt;
        /// <summary>
        /// macLabel is fed into the MAC by ComputeMac at finalization. initVector replaces the
        /// default IV in SetupCipher when it is non-empty.
        /// </summary>
        private byte[] macLabel, initVector;
        /// <summary>
        /// Decides in SetupCipher which of the two derived keys comes first in the KDF output; see
        /// ZeroKeyIndex.
        /// </summary>
        private int keyOrder;
        /// <summary>
        /// Session state built by SetupCipher: cipherTransform encrypts or decrypts whole blocks
        /// and hmac authenticates the ciphertext. FinalizeEncrypt clears both, and ProcessEncrypt
        /// starts a new session when both are null.
        /// </summary>
        private IBlockCodec cipherTransform;
        private HmacBase hmac;
        /// <summary>
        /// Padding mode handed to the cipher in SetupCipher.
        /// </summary>
        private ResultState paddingState = ResultState.Ready;

        // decrypt
        private byte[] ephemeralPublicKey;
        /// <summary>
        /// Input bytes carried between streaming calls: the partial block while encrypting, and the
        /// held-back last block plus MAC while decrypting.
        /// </summary>
        private byte[] pendingData;
        /// <summary>
        /// Byte length of the encoded ephemeral public key that leads the ciphertext, set by
        /// InitializeDecrypt.
        /// </summary>
        private int pointLength;
        /// <summary>
        /// P/Invoke entry points into CNG. Each returns a status where 0 means success. Callers
        /// pass nonzero values to ThrowOnError, except VerifyHashCng, which treats any nonzero
        /// result as a failed verification.
        /// </summary>
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptOpenStorageProvider(out IntPtr provider, string providerName, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptCreatePersistedKey(IntPtr provider, out IntPtr key, string algorithm, string keyName, int legacyKeySpec, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptSetProperty(IntPtr handle, string property, byte[] value, int size, uint flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptFinalizeKey(IntPtr key, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptExportKey(IntPtr key, IntPtr exportKey, string blobType, IntPtr parameters, byte[] output, int outputSize, out int resultSize, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptSignHash(IntPtr key, IntPtr paddingInfo, byte[] hash, int hashSize, byte[] signature, int signatureSize, out int resultSize, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptVerifySignature(IntPtr key, IntPtr paddingInfo, byte[] hash, int hashSize, byte[] signature, int signatureSize, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptImportKey(IntPtr provider, IntPtr importKey, string blobType, IntPtr parameters, out IntPtr key, byte[] data, int dataSize, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptSecretAgreement(IntPtr privateKey, IntPtr publicKey, out IntPtr secret, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptDeriveKey(IntPtr secret, string kdf, ref NCryptBufferDesc parameters, byte[] derivedKey, int derivedKeySize, out int resultSize, int flags);
        [DllImport("ncrypt.dll", CharSet = CharSet.Unicode)]
        static extern uint NCryptFreeObject(IntPtr handle);
        /// <summary>
        /// Managed mirror of one native KDF parameter buffer: a byte length, a type taken from the
        /// Buffer* fields, and a pointer to unmanaged memory that the caller owns and must free.
        /// </summary>
        struct NCryptBuffer {
            public int BufferLength;
            public int BufferType;
            public IntPtr BufferPointer;
        }
        /// <summary>
        /// Header passed by reference to NCryptDeriveKey. BufferArray points into a pinned
        /// NCryptBuffer array, and BufferCount says how many leading entries are read. Flags is 0
        /// in every use here.
        /// </summary>
        struct NCryptBufferDesc {
            public int Flags;
            public int BufferCount;
            public IntPtr BufferArray;
        }
        /// <summary>
        /// Maps a curve index to the shared static CurveParams instance held in b, R or j. Any
        /// other index yields null, so callers must check the result.
        /// </summary>
        public static CurveParams GetCurve(int index) {
            if (index == CurveP256Index) {
                return CurveParams.b;
            }
            if (index == CurveP384Index) {
                return CurveParams.R;
            }
            if (index == CurveP521Index) {
                return CurveParams.j;
            }
            return null;
        }
        /// <summary>
        /// Identifies a curve by comparing six byte-array fields of the given parameters (hye, r,
        /// f, C, a, E) against each static instance in turn. Every field must match, and the
        /// comparison ignores leading zero bytes, so a value stored with an extra 0x00 still
        /// matches. Returns NoneIndex when no instance matches.
        /// </summary>
        public static int FindCurveIndex(CurveParams parameters) {
            if (BytesEqual(parameters.hye, CurveParams.b.hye) && BytesEqual(parameters.r, CurveParams.b.r) && BytesEqual(parameters.f, CurveParams.b.f) && BytesEqual(parameters.C, CurveParams.b.C) && BytesEqual(parameters.a, CurveParams.b.a) && BytesEqual(parameters.E, CurveParams.b.E)) {
                return CurveP256Index;
            }
            if (BytesEqual(parameters.hye, CurveParams.R.hye) && BytesEqual(parameters.r, CurveParams.R.r) && BytesEqual(parameters.f, CurveParams.R.f) && BytesEqual(parameters.C, CurveParams.R.C) && BytesEqual(parameters.a, CurveParams.R.a) && BytesEqual(parameters.E, CurveParams.R.E)) {
                return CurveP384Index;
            }
            if (BytesEqual(parameters.hye, CurveParams.j.hye) && BytesEqual(parameters.r, CurveParams.j.r) && BytesEqual(parameters.f, CurveParams.j.f) && BytesEqual(parameters.C, CurveParams.j.C) && BytesEqual(parameters.a, CurveParams.j.a) && BytesEqual(parameters.E, CurveParams.j.E))
                return CurveP521Index;
            return NoneIndex;
        }
        /// <summary>
        /// Two references to the same array, including two nulls, count as equal; exactly one null
        /// counts as unequal. Otherwise both arrays are compared after
        /// CryptoHelper.StripLeadingZero.
        /// </summary>
        static bool BytesEqual(byte[] first, byte[] second) {
            if (first == second) {
                return true;
            }
            if (first == null || second == null)
                return false;
            return ByteBuffer5.ArraysEqual(CryptoHelper.StripLeadingZero(first), CryptoHelper.StripLeadingZero(second));
        }
        /// <summary>
        /// Accepts only the three curve OIDs this class handles, compared without regard to case;
        /// the generic EC public key OID is not accepted.
        /// </summary>
        public static bool IsSupportedOid(string oid) {
            return StringUtilities.EqualsIgnoreCase(oid, OidPrime256v1) || StringUtilities.EqualsIgnoreCase(oid, OidSecp384r1) || StringUtilities.EqualsIgnoreCase(oid, OidSecp521r1);
        }
        /// <summary>
        /// Inverse of GetOidFromCurveIndex; an unknown OID gives NoneIndex.
        /// </summary>
        public static int CurveIndexFromOid(string oid) {
            if (StringUtilities.EqualsIgnoreCase(oid, OidPrime256v1)) {
                return CurveP256Index;
            }
            if (StringUtilities.EqualsIgnoreCase(oid, OidSecp384r1)) {
                return CurveP384Index;
            }
            if (StringUtilities.EqualsIgnoreCase(oid, OidSecp521r1)) {
                return CurveP521Index;
            }
            return NoneIndex;
        }
        /// <summary>
        /// Returns an empty string rather than null for an unknown index.
        /// </summary>
        public static string GetOidFromCurveIndex(int index) {
            if (index == CurveP256Index) return OidPrime256v1;
            if (index == CurveP384Index) return OidSecp384r1;
            if (index == CurveP521Index) return OidSecp521r1;
            return "";
        }
        /// <summary>
        /// Byte length of one coordinate or scalar. 256 and 384 bits divide evenly into 32 and 48
        /// bytes, while 521 bits rounds up to 66 bytes. An unknown index returns NoneIndex (-1), so
        /// any length computed from it is negative.
        /// </summary>
        public static int GetCoordinateSize(int index) {
            if (index == CurveP256Index) {
                return 32;
            }
            if (index == CurveP384Index) {
                return 48;
            }
            if (index == CurveP521Index) {
                return 66;
            }
            return NoneIndex;
        }
        /// <summary>
        /// Builds the uncompressed encoding 0x04 || x || y with no padding, so the coordinates must
        /// already have equal full length; for P-256, two 32-byte coordinates give 65 bytes. Asking
        /// for a compressed point throws, after the output array has been allocated.
        /// </summary>
        public static byte[] EncodePoint(bool compressed, byte[] x, byte[] y) {
            byte[] point = new byte[x.Length + y.Length + 1];
            if (compressed)
                throw new MailException("Unsupported compressed point.");
            else {
                point[0] = 0x04;
                ArrayUtil.Copy(x, 0, point, 1, x.Length);
                ArrayUtil.Copy(y, 0, point, 1 + x.Length, y.Length);
            }
            return point;
        }
        /// <summary>
        /// Splits an uncompressed point into x and y, which the caller must allocate with enough
        /// room. One leading zero byte is skipped, but the size is still (point.Length - 1) / 2, so
        /// a 66-byte P-256 input with that extra zero yields (66 - 1) / 2 = 32 by integer division.
        /// Any other prefix than 0x04 is rejected.
        /// </summary>
        public static void DecodePoint(byte[] point, ref byte[] x, ref byte[] y) {
            int start = 0;
            if (point[0] == 0)
                ++start;
            if (point[start] == 0x04) {
                int size = (point.Length - 1) / 2;
                ArrayUtil.Copy(point, start + 1, x, 0, size);
                ArrayUtil.Copy(point, start + 1 + size, y, 0, size);
            } else
                throw new MailException("Unsupported compressed point.");
        }
        /// <summary>
        /// Defaults to P-256 and the CNG path. No key exists until one is imported or
        /// ExportParameters generates one.
        /// </summary>
        public EcdsaCng() {
            curveIndex = CurveP256Index;
            useCng = true;
        }
        /// <summary>
        /// Sets whether CNG or the managed implementation is used.
        /// </summary>
        public void SetUseCng(bool enabled) {
            useCng = enabled;
        }
        /// <summary>
        /// Sets whether signatures made without CNG are raw (r followed by s) or DER-encoded.
        /// </summary>
        /// <param name="rawFormat">
        /// |true| : raw
        /// |false|: DER
        /// </param>
        public void SetRawSignatureFormat(bool rawFormat) {
            rawSignature = rawFormat;
        }
        /// <summary>
        /// Sets whether check the validity of key or not
        /// </summary>
        public void SetValidateOnUse(bool validate) {
            validateKey = validate;
        }
        /// <summary>
        /// Sets the counter mode of the key derivation; zero starts the counter at zero, otherwise at one.
        /// </summary>
        public void SetKdfIterations(int count) {
            kdfIterations = count;
        }

        /// <summary>
        /// Sets whether the private scalar is scaled by the curve cofactor when computing the shared secret for encryption.
        /// </summary>
        public void SetExtendedHashing(bool enabled) {
            extendedHashing = enabled;
        }
        /// <summary>
        /// Sets whether the ephemeral public key and the MAC label length are included when encrypting.
        /// </summary>
        public void SetIncludeLength(bool enabled) {
            includeLength = enabled;
        }
        /// <summary>
        /// Sets the hash algorithm used to derive the encryption keys.
        /// </summary>
        /// <param name="id">
        /// One of Sha1Algorithm, Sha224Algorithm, Sha256Algorithm, Sha384Algorithm, Sha512Algorithm.
        /// </param>
        public void SetHashAlgorithm(int id) {
            // Accepts 0 to 4, matching Sha1Algorithm through Sha512Algorithm. Anything else throws
            // and keeps the previous value.
            if (id < 0 || id > 4)
                throw new CipherException("Invalid hash algorithm");
            else
                hashAlgorithm = id;
        }
        /// <summary>
        /// Sets the HMAC algorithm used to protect the encrypted data.
        /// </summary>
        /// <param name="id">
        /// 0 to 4 select HMAC with SHA1, SHA224, SHA256, SHA384 or SHA512; 5 selects HMAC with RIPEMD160.
        /// </param>
        public void SetHmacAlgorithm(int id) {
            if (id < 0 || id > 5) {
                throw new CipherException("Invalid HMAC algorithm");
            }
            hmacAlgorithm = id;
        }
        /// <summary>
        /// Sets the encryption algorithm used to encrypt the data.
        /// </summary>
        /// <param name="id">
        /// One of TripleDesCipher, AesCipher.
        /// </param>
        public void SetEncryptionAlgorithm(int id) {
            // Only TripleDesCipher and AesCipher pass this check.
            if (id < 0 || id > 1) {
                throw new CipherException("Invalid encryption algorithm");
            }
            encryptionAlgorithm = id;
        }
        /// <summary>
        /// A null or empty array makes SetupCipher fall back to its own block-sized IV.
        /// </summary>
        public void SetInitVector(byte[] data) {
            initVector = data;
        }
        /// <summary>
        /// Sets salt.
        /// </summary>
        /// <param name="data">
        /// The data used to set salt.
        /// </param>
        public void SetSalt(byte[] data) {
            salt = data;
        }
        /// <summary>
        /// Sets the label added to the MAC.
        /// </summary>
        /// <param name="data">
        /// The data used to set the label.
        /// </param>
        public void SetMacLabel(byte[] data) {
            macLabel = data;
        }
        /// <summary>
        /// Sets whether the ephemeral public key and the MAC label length are included.
        /// </summary>
        public void SetIncludeLengthField(bool enabled) {
            // Writes the same field as SetIncludeLength.
            includeLength = enabled;
        }
        /// <summary>
        /// Sets the curve used to sign the hashed data.
        /// </summary>
        /// <param name="index">
        /// One of CurveP256Index, CurveP384Index, CurveP521Index.
        /// </param>
        public void SetCurveIndex(int index) {
            // Out-of-range values are ignored without an error, leaving the previous curve in
            // place.
            if (index >= CurveP256Index && index <= CurveP521Index) {
                curveIndex = index;
            }
        }

        /// <summary>
        /// Gets the curve used to sign the hashed data.
        /// </summary>
        public int GetCurveIndex() {
            return curveIndex;
        }
        public override string GetAlgorithmOid() {
            return null;
        }
        public override string GetAlgorithmName() {
            return null;
        }
        /// <summary>
        /// Exports the EC parameters, including the private key if requested.
        /// </summary>
        /// <param name="includePrivate">Specifies whether to include private parameters.
        /// </param>
        /// <returns>
        /// An EccParameters object that contains the current EC key.
        /// </returns>
        public override EccParameters ExportParameters(bool includePrivate) {
            EccParameters result;
            if (publicX == null) {
                if (useCng)
                    GenerateKeyCng();
                else {
                    EccParameters generated = new EccParameters();
                    generated.A = curveIndex;
                    GenerateKeyPair(generated);
                    publicX = generated.P;
                    publicY = generated.X;
                    privateKey = generated.I;
                    curve = generated.p;
                }
            }
            result = new EccParameters();
            result.A = curveIndex;
            result.P = publicX;
            result.X = publicY;
            if (includePrivate)
                result.I = privateKey;
            return result;
        }
        /// <summary>
        /// Imports the EC key from the given parameters.
        /// </summary>
        public override void ImportParameters(EccParameters parameters) {
            // Rejects a missing coordinate, or one that BigNumber.IntValue reports as zero, before
            // anything is stored, so a failed import leaves the previous key intact.
            if (parameters.P == null || new BigNumber(1, parameters.P).IntValue() == 0 || parameters.X == null || new BigNumber(1, parameters.X).IntValue() == 0)
                throw new CipherException("Specified ECC parameters are invalid.");
            // The arrays are copied, so later changes by the caller do not alter the held key.
            publicX = new byte[parameters.P.Length];
            ArrayUtil.Copy(parameters.P, 0, publicX, 0, publicX.Length);
            publicY = new byte[parameters.X.Length];
            ArrayUtil.Copy(parameters.X, 0, publicY, 0, publicY.Length);
            if (parameters.I != null) {
                privateKey = new byte[parameters.I.Length];
                ArrayUtil.Copy(parameters.I, 0, privateKey, 0, privateKey.Length);
                // private key.
            } else {
                // Importing public-only parameters clears any earlier private key, after which
                // signing and agreement throw.
                privateKey = null;
            }
            // The curve index is taken from the parameters as given and is not checked here.
            curveIndex = parameters.A;
            curve = parameters.p;
        }
        // Sign

        /// <summary>
        /// Hashes the data with the given hash algorithm and signs the hash.
        /// </summary>
        public byte[] SignData(byte[] data, object hashAlgorithmOrName) {
            // Accepts either a hash name or a DigestBase instance, resolved by GetHashAlgorithm.
            DigestBase digest = GetHashAlgorithm(hashAlgorithmOrName);
            return SignHash(digest.ComputeHash(data));
        }
        /// <summary>
        /// Hashes the data with SHA-1 and signs the hash.
        /// </summary>
        public byte[] SignDataDefault(byte[] data) {
            DigestBase digest = new Sha1Digest3();
            return SignHash(digest.ComputeHash(data));
        }
        /// <summary>
        /// Verifies a signature over the SHA-1 hash of the data.
        /// </summary>
        /// <returns>
        /// |true| if signature is the valid digital signature; otherwise, |false|.
        /// </returns>
        public bool VerifyData(byte[] data, byte[] signature) {
            DigestBase digest = new Sha1Digest3();
            return VerifyHash(digest.ComputeHash(data), signature);
        }
        /// <summary>
        /// Checks the key state, then dispatches on useCng. The CNG route returns whatever format
        /// NCryptSignHash produces, while the managed route follows rawSignature.
        /// </summary>
        public byte[] SignHash(byte[] hash) {
            if (hash == null)
                throw new System.ArgumentNullException("rgbHash");
            if (publicX == null || publicY == null)
                throw new CipherException("ECC parameters not set.");
            if (privateKey == null)
                throw new CipherException("Cannot sign without a private key.");
            if (useCng)
                return SignHashCng(hash);
            else
                return SignHashManaged(hash);
        }
        /// <summary>
        /// Unlike SignHash, needs only the public coordinates.
        /// </summary>
        public bool VerifyHash(byte[] hash, byte[] signature) {
            if (hash == null)
                throw new System.ArgumentNullException("rgbHash");
            if (signature == null)
                throw new System.ArgumentNullException("rgbSignature");
            if (publicX == null || publicY == null)
                throw new CipherException("ECC parameters not set.");
            if (useCng)
                return VerifyHashCng(hash, signature);
            else
                return VerifyHashManaged(hash, signature);
        }
        // Key agreement
        /// <summary>
        /// Computes the shared secret with the other party's public key using ECDH and derives a key from it.
        /// </summary>
        public byte[] DeriveKeyFromAgreement(EccParameters otherKey, int hashId, byte[] secretPrepend, byte[] secretAppend, byte[] hmacKey) {
            // Chooses the CNG KDF from hashId: 7 to 11 select HMAC, 12 selects TLS_PRF, and
            // everything else selects plain HASH. For example, hashId 8 gives HMAC with hash name
            // SHA256. The managed path makes the same split inside DeriveKeyManaged.
            if (useCng) {
                string kdf = HashKind;
                if (hashId >= HmacSha1Id && hashId <= HmacMd5Id) kdf = HmacKind;
                else if (hashId == TlsPrfId) kdf = TlsPrfKind;
                return DeriveKeyCng(otherKey, kdf, hashId, secretPrepend, secretAppend, hmacKey);
            }
            return DeriveKeyManaged(otherKey, hashId, secretPrepend, secretAppend, hmacKey);
        }

        /// <summary>
        /// Computes the shared secret with the other party's public key using ECDH and derives a key with the SP 800-56A concatenation KDF.
        /// </summary>
        public byte[] DeriveKeySp800(EccParameters otherKey, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            // Both routes require algorithmId, partyUInfo and partyVInfo; the two supplementary
            // values are optional.
            if (useCng)
                return DeriveKeySp800Cng(otherKey, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
            else
                return DeriveKeySp800Managed(otherKey, algorithmId, partyUInfo, partyVInfo, suppPubInfo, suppPrivInfo);
        }
        // Encryption and Decryption
        static string GetHashName(int hashId) {
            // Turns an ID into the hash name passed to CNG or CryptoHelper. Plain and HMAC IDs for
            // the same hash share a name. TlsPrfId gives an empty string, which DeriveKeyCng does
            // not send because its TLS_PRF buffers omit the hash name; unknown IDs also give an
            // empty string.
            switch (hashId) {
            case Sha1HashId:
            case HmacSha1Id:
                return "SHA1";
            case Sha256HashId:
            case HmacSha256Id:
                return "SHA256";
            case Sha384HashId:
            case HmacSha384Id:
                return "SHA384";
            case Sha512HashId:
            case HmacSha512Id:
                return "SHA512";
            case Md2HashId:
                return "MD2";
            case Md4HashId:
                return "MD4";
            case Md5HashId:
            case HmacMd5Id:
                return "MD5";
            case TlsPrfId:
                return "";
            }
            return "";
        }

        /// <summary>
        /// Preconditions shared by all agreement paths: a full local key pair, a peer with both
        /// coordinates, and the same curve index on both sides. The curve check matters for CNG,
        /// because the peer's blob is built with this object's curveIndex.
        /// </summary>
        private void CheckAgreementKeys(EccParameters otherKey) {
            if (publicX == null || publicY == null)
                throw new CipherException("ECC parameters not set.");
            if (privateKey == null)
                throw new CipherException("Cannot compute agreement without a private key.");
            if (otherKey == null || otherKey.P == null || otherKey.X == null)
                throw new CipherException("ECDH public key not set.");
            if (curveIndex != otherKey.A)
                throw new CipherException("This operation must be performed with the same curve.");
        }

        /// <summary>
        /// Runs ECDH through CNG and derives the key with NCryptDeriveKey. Parameters travel as a
        /// list of buffers: the hash name for HASH and HMAC, the HMAC key for HMAC, then
        /// secretPrepend and secretAppend, which TLS_PRF uses as label and seed. All unmanaged
        /// copies and the secret handle are released in the finally block, even when a call fails.
        /// </summary>
        private byte[] DeriveKeyCng(EccParameters otherKey, string kdf, int hashId, byte[] secretPrepend, byte[] secretAppend, byte[] hmacKey) {
            CheckAgreementKeys(otherKey);
            if (kdf == TlsPrfKind) {
                if (secretPrepend == null || secretAppend == null || secretAppend.Length == 0 || secretPrepend.Length == 0) {
                    throw new CipherException("TLSSeed and TLSLabel must be set.");
                }
            }
            // TLS_PRF requires a seed of exactly 64 bytes. The check above already guarantees that
            // secretAppend is non-null here.
            if (kdf == TlsPrfKind && secretAppend.Length != 64) {
                throw new CipherException("TLSSeed must be 64 bytes long.");
            }
            if (kdf == TlsPrfKind) {
                if (secretPrepend == null || secretPrepend.Length == 0) {
                    throw new CipherException("TLSLabel must be specified.");
                }
            }
            string hashName = GetHashName(hashId);
            byte[] derived = null;
            uint status = 0;
            // Every pointer starts at IntPtr.Zero, so the finally block frees only what was
            // allocated before a failure.
            IntPtr secretHandle = IntPtr.Zero, prependPtr = IntPtr.Zero, appendPtr = IntPtr.Zero, hmacKeyPtr = IntPtr.Zero, hashNamePtr = IntPtr.Zero;
            GCHandle pin = new GCHandle();
            try {
                secretHandle = CreateSecretAgreement(otherKey);
                NCryptBuffer[] buffers = null;
                // The buffer counts match what is filled below. HASH sends hash name, prepend and
                // append; HMAC adds the key; TLS_PRF sends only label and seed.
                if (kdf == HashKind) {
                    buffers = new NCryptBuffer[3];
                } else if (kdf == HmacKind) {
                    buffers = new NCryptBuffer[4];
                } else {
                    buffers = new NCryptBuffer[2];
                }
                int index = 0;
                if (kdf != TlsPrfKind) {
                    buffers[index].BufferType = BufferHashAlgorithm;
                    // Length in bytes of the UTF-16 string including its terminator: SHA256 gives
                    // (6 + 1) * 2 = 14.
                    buffers[index].BufferLength = (hashName.Length + 1) * 2;
                    hashNamePtr = Marshal.StringToCoTaskMemUni(hashName);
                    buffers[index].BufferPointer = hashNamePtr;
                    ++index;
                }
                if (kdf == HmacKind) {
                    buffers[index].BufferType = BufferHmacKey;
                    // A null or empty HMAC key is sent as a zero-length buffer with a null
                    // pointer.
                    buffers[index].BufferLength = hmacKey == null ? 0 : hmacKey.Length;
                    if (hmacKey != null && hmacKey.Length != 0) {
                        hmacKeyPtr = Marshal.AllocHGlobal(hmacKey.Length);
                        Marshal.Copy(hmacKey, 0, hmacKeyPtr, hmacKey.Length);
                    }
                    buffers[index].BufferPointer = hmacKeyPtr;
                    ++index;
                }
                // The same two slots carry label and seed for TLS_PRF, or the prepended and
                // appended data for HASH and HMAC.
                buffers[index].BufferType = kdf == TlsPrfKind ? BufferTlsLabel : BufferHashSecret;
                buffers[index].BufferLength = secretPrepend == null ? 0 : secretPrepend.Length;
                if (secretPrepend != null && secretPrepend.Length != 0) {
                    prependPtr = Marshal.AllocHGlobal(secretPrepend.Length);
                    Marshal.Copy(secretPrepend, 0, prependPtr, secretPrepend.Length);
                }
                buffers[index].BufferPointer = prependPtr;
                ++index;
                buffers[index].BufferType = kdf == TlsPrfKind ? BufferTlsSeed : BufferSharedInfo;
                buffers[index].BufferLength = secretAppend == null ? 0 : secretAppend.Length;
                if (secretAppend != null && secretAppend.Length != 0) {
                    appendPtr = Marshal.AllocHGlobal(secretAppend.Length);
                    Marshal.Copy(secretAppend, 0, appendPtr, secretAppend.Length);
                }
                buffers[index].BufferPointer = appendPtr;
                ++index;
                // The array is pinned so the address stored in the descriptor stays valid while
                // native code reads it; it is unpinned in the finally block.
                pin = GCHandle.Alloc(buffers, GCHandleType.Pinned);
                NCryptBufferDesc desc = new NCryptBufferDesc();
                desc.BufferCount = buffers.Length;
                desc.BufferArray = Marshal.UnsafeAddrOfPinnedArrayElement(buffers, 0);
                desc.Flags = 0;
                int size = 0;
                // The first call, with a null output, only asks for the required size; the second
                // fills a buffer of exactly that size.
                status = NCryptDeriveKey(secretHandle, kdf, ref desc, null, 0, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                derived = new byte[size];
                status = NCryptDeriveKey(secretHandle, kdf, ref desc, derived, derived.Length, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
            } finally {
                // Each buffer is released with the routine that matches its allocation:
                // AllocHGlobal memory with FreeHGlobal, and the string from StringToCoTaskMemUni
                // with FreeCoTaskMem.
                if (appendPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(appendPtr);
                if (prependPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(prependPtr);
                if (hmacKeyPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(hmacKeyPtr);
                if (hashNamePtr != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(hashNamePtr);
                if (pin.IsAllocated)
                    pin.Free();
                FreeHandle(ref secretHandle);
            }
            return derived;
        }

        /// <summary>
        /// Follows the same pattern as DeriveKeyCng for the SP800_56A_CONCAT KDF. The three
        /// mandatory values always fill the first slots, and each supplementary value adds a slot
        /// only when it is non-empty.
        /// </summary>
        private byte[] DeriveKeySp800Cng(EccParameters otherKey, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            CheckAgreementKeys(otherKey);
            if (algorithmId == null || algorithmId.Length == 0)
                throw new CipherException("AlgorithmID must be specified.");
            if (partyUInfo == null || partyUInfo.Length == 0)
                throw new CipherException("PartyUInfo must be specified.");
            if (partyVInfo == null || partyVInfo.Length == 0)
                throw new CipherException("PartyVInfo  must be specified.");
            IntPtr secretHandle = IntPtr.Zero, algorithmIdPtr = IntPtr.Zero, partyUPtr = IntPtr.Zero, partyVPtr = IntPtr.Zero, suppPubPtr = IntPtr.Zero, suppPrivPtr = IntPtr.Zero;
            byte[] derived = null;
            uint status = 0;
            // Sized for the maximum of five entries. desc.BufferCount is set from count, so unused
            // trailing entries are never read.
            NCryptBuffer[] buffers = new NCryptBuffer[5];
            GCHandle pin = new GCHandle();
            int count = 0;
            try {
                secretHandle = CreateSecretAgreement(otherKey);
                algorithmIdPtr = Marshal.AllocHGlobal(algorithmId.Length);
                Marshal.Copy(algorithmId, 0, algorithmIdPtr, algorithmId.Length);
                buffers[count].BufferType = BufferAlgorithmId;
                buffers[count].BufferLength = algorithmId.Length;
                buffers[count].BufferPointer = algorithmIdPtr;
                ++count;
                partyUPtr = Marshal.AllocHGlobal(partyUInfo.Length);
                Marshal.Copy(partyUInfo, 0, partyUPtr, partyUInfo.Length);
                buffers[count].BufferType = BufferPartyUInfo;
                buffers[count].BufferLength = partyUInfo.Length;
                buffers[count].BufferPointer = partyUPtr;
                ++count;
                partyVPtr = Marshal.AllocHGlobal(partyVInfo.Length);
                Marshal.Copy(partyVInfo, 0, partyVPtr, partyVInfo.Length);
                buffers[count].BufferType = BufferPartyVInfo;
                buffers[count].BufferLength = partyVInfo.Length;
                buffers[count].BufferPointer = partyVPtr;
                ++count;
                if (suppPubInfo != null && suppPubInfo.Length != 0) {
                    suppPubPtr = Marshal.AllocHGlobal(suppPubInfo.Length);
                    Marshal.Copy(suppPubInfo, 0, suppPubPtr, suppPubInfo.Length);
                    buffers[count].BufferType = BufferPrivInfo;
                    buffers[count].BufferLength = suppPubInfo.Length;
                    buffers[count].BufferPointer = suppPubPtr;
                    ++count;
                }
                if (suppPrivInfo != null && suppPrivInfo.Length != 0) {
                    suppPrivPtr = Marshal.AllocHGlobal(suppPrivInfo.Length);
                    Marshal.Copy(suppPrivInfo, 0, suppPrivPtr, suppPrivInfo.Length);
                    buffers[count].BufferType = BufferEcdhSuppPubInfo;
                    buffers[count].BufferLength = suppPrivInfo.Length;
                    buffers[count].BufferPointer = suppPrivPtr;
                    ++count;
                }
                pin = GCHandle.Alloc(buffers, GCHandleType.Pinned);
                NCryptBufferDesc desc = new NCryptBufferDesc();
                desc.BufferCount = count;
                desc.BufferArray = Marshal.UnsafeAddrOfPinnedArrayElement(buffers, 0);
                desc.Flags = 0;
                int size = 0;
                // Two-call pattern again: a size query, then the real derivation.
                status = NCryptDeriveKey(secretHandle, ConcatKind, ref desc, null, 0, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                derived = new byte[size];
                status = NCryptDeriveKey(secretHandle, ConcatKind, ref desc, derived, derived.Length, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
            } finally {
                if (algorithmIdPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(algorithmIdPtr);
                if (partyUPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(partyUPtr);
                if (partyVPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(partyVPtr);
                if (suppPubPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(suppPubPtr);
                if (suppPrivPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(suppPrivPtr);
                if (pin.IsAllocated)
                    pin.Free();
                FreeHandle(ref secretHandle);
            }
            return derived;
        }

        /// <summary>
        /// Imports this object's key pair as a private key-exchange blob and the peer's coordinates
        /// as a public one, both into the provider opened by the first import, then computes the
        /// raw agreement. Provider and key handles are freed here, but the returned secret handle
        /// belongs to the caller, which frees it after NCryptDeriveKey.
        /// </summary>
        private IntPtr CreateSecretAgreement(EccParameters otherKey) {
            IntPtr secret = IntPtr.Zero;
            IntPtr privateHandle = IntPtr.Zero, publicHandle = IntPtr.Zero, provider = IntPtr.Zero;
            try {
                ImportCngKey(publicX, publicY, privateKey, true, true, ref privateHandle, ref provider);
                ImportCngKey(otherKey.P, otherKey.X, null, false, true, ref publicHandle, ref provider);
                uint status = NCryptSecretAgreement(privateHandle, publicHandle, out secret, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                return secret;
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref publicHandle);
                FreeHandle(ref privateHandle);
            }

        }
        // CNG Key
        /// <summary>
        /// Loads the key from a CNG ECC key blob.
        /// </summary>
        public void ImportKeyBlob(byte[] blob) {
            // The header is 8 bytes, and its fourth byte is the digit written by BuildKeyBlob.
            // Even digits mark blobs that also carry the private scalar, giving three equal parts
            // after the header; odd digits give two. A 104-byte private blob gives (104 - 8) / 3 =
            // 32-byte parts.
            bool hasPrivate = ((blob[3] % 2) == 0);
            int parts = hasPrivate ? 3 : 2;
            int size = (blob.Length - 8) / parts;
            // Anything shorter than a P-256 coordinate is rejected. curveIndex is not updated from
            // the blob, so it must already match the key.
            if (size < 32)
                throw new MailException("Invalid CNGKey");
            publicX = new byte[size];
            publicY = new byte[size];
            int offset = 8;
            ArrayUtil.Copy(blob, offset, publicX, 0, publicX.Length);
            offset += size;
            ArrayUtil.Copy(blob, offset, publicY, 0, publicY.Length);
            if (hasPrivate) {
                privateKey = new byte[size];
                offset += size;
                ArrayUtil.Copy(blob, offset, privateKey, 0, privateKey.Length);
            }
        }
        /// <summary>
        /// Return the CNG Key.
        /// </summary>
        public byte[] ExportKeyBlob(bool includePrivate, bool keyExchange) {
            // Without a key, returns a shared empty array instead of generating a key.
            if (publicX != null && publicX.Length != 0) {
                return BuildKeyBlob(publicX, publicY, privateKey, includePrivate, keyExchange);
            }
            return EmptyBytes;
        }
        /// <summary>
        /// Clears the key.
        /// </summary>
        public void ResetKey() {
            // After clearing, ExportParameters generates a fresh key on its next call.
            publicX = null;
            publicY = null;
            privateKey = null;
        }

        static byte[] EmptyBytes = new byte[0];

        /// <summary>
        /// Builds a CNG ECC key blob. The magic is EC, then K for key exchange or S for signing,
        /// then a digit for the curve and private flag. It is followed by the coordinate size as a
        /// 4-byte little-endian integer, then x, y and, for private blobs, d, each padded or
        /// trimmed to that size.
        /// </summary>
        private byte[] BuildKeyBlob(byte[] x, byte[] y, byte[] d, bool includePrivate, bool keyExchange) {
            TextBuilder builder = new TextBuilder();
            builder.Append("EC");
            builder.Append(keyExchange ? 'K' : 'S');
            int size = GetCoordinateSize(curveIndex);
            if (curveIndex == CurveP256Index) {
                builder.Append(includePrivate ? "2" : "1");
            } else if (curveIndex == CurveP384Index) {
                builder.Append(includePrivate ? "4" : "3");
            } else if (curveIndex == CurveP521Index) {
                builder.Append(includePrivate ? "6" : "5");
            } else {
                // Throws for any curveIndex outside the three supported curves, before the
                // coordinates are written.
                throw new MailException(702, "Not supported curve.");
            }
            builder.Append(StringUtilities.ToLittleEndian(size, 4));
            builder.Append(PadOrTrimBytes(x, size));
            builder.Append(PadOrTrimBytes(y, size));
            if (includePrivate) {
                builder.Append(PadOrTrimBytes(d, size));
            }
            return builder.GetBytes();
        }
        /// <summary>
        /// Left-pads the value with zero bytes up to the length, or removes leading zero bytes while it is longer.
        /// </summary>
        public static byte[] PadOrTrimBytes(byte[] value, int length) {
            // A null value, or one that already has the right length, is returned as is and not
            // copied. Shorter values get leading zeros: a 31-byte x for P-256 becomes 32 bytes.
            // Longer values lose leading bytes only while those bytes are zero, so a 33-byte value
            // starting with 0x00 becomes 32 bytes, but a longer value with a nonzero first byte
            // comes back unchanged.
            if (value == null || value.Length == length)
                return value;
            if (value.Length < length) {
                ByteBuffer5 buffer = new ByteBuffer5();
                while ((buffer.CountBytes() + value.Length) < length) {
                    buffer.Append((byte)0);
                }
                buffer.AppendBytes(value);
                return buffer.ToArray();
            }
            while ((value.Length != 0) && (value[0] == 0x00) && (value.Length > length))
                value = CryptoHelper.StripLeadingZero(value);
            return value;
        }

        /// <summary>
        /// CNG algorithm name for the current curve; an empty string for an unknown index.
        /// </summary>
        string GetCngAlgorithmName() {
            if (curveIndex == CurveP256Index) {
                return P256AlgorithmName;
            }
            if (curveIndex == CurveP384Index) {
                return P384AlgorithmName;
            }
            if (curveIndex == CurveP521Index) {
                return P521AlgorithmName;
            }
            return "";
        }

        /// <summary>
        /// Opens the provider only while the handle is still zero, which lets several imports share
        /// one provider handle.
        /// </summary>
        void OpenProvider(ref IntPtr provider) {
            uint status = 0;
            if (provider.Equals(IntPtr.Zero)) {
                status = NCryptOpenStorageProvider(out provider, ProviderName, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
            }
        }

        /// <summary>
        /// Turns a nonzero CNG status into a MailException. Three codes get fixed messages, and the
        /// rest are shown in lowercase hex, so status 0x8009000f becomes Inner Error: 0x8009000f.
        /// </summary>
        void ThrowOnError(uint status) {
            if (status == 0) {
                return;
            }
            if (status == 0x80090026) {
                throw new MailException("Inner Error: The supplied handle is invalid.");
            }
            if (status == 0x80090028 || status == 0x80090029) {
                throw new MailException("Inner Error: The buffer supplied to a function was too small.");
            }
            if (status == 0x80090027) {
                throw new MailException("Inner Error: The parameter is incorrect.");
            }
            throw new MailException("Inner Error: 0x" + System.Convert.ToString((long)status, 16));
        }

        /// <summary>
        /// Imports the key as a private signing blob, asks CNG for the signature size, then signs
        /// into a buffer of that size. The handles are freed even when signing fails.
        /// </summary>
        private byte[] SignHashCng(byte[] hash) {
            byte[] signature = null;
            IntPtr provider = IntPtr.Zero, key = IntPtr.Zero;
            ImportCngKey(publicX, publicY, privateKey, true, false, ref key, ref provider);
            uint status = 0;
            int size = 0;
            try {
                status = NCryptSignHash(key, IntPtr.Zero, hash, hash.Length, null, 0, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                signature = new byte[size];
                status = NCryptSignHash(key, IntPtr.Zero, hash, hash.Length, signature, signature.Length, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref key);
            }
            return signature;
        }

        /// <summary>
        /// Imports the key as a public signing blob and returns true only for status 0, so any
        /// nonzero result from NCryptVerifySignature, including one for a malformed signature, is a
        /// failed verification rather than an exception. Import errors still throw.
        /// </summary>
        private bool VerifyHashCng(byte[] hash, byte[] signature) {
            IntPtr provider = IntPtr.Zero, key = IntPtr.Zero;
            try {
                ImportCngKey(publicX, publicY, privateKey, false, false, ref key, ref provider);
                return (NCryptVerifySignature(key, IntPtr.Zero, hash, hash.Length, signature, signature.Length, 0) == 0);
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref key);
            }
        }

        /// <summary>
        /// Creates an unnamed key for the current curve in the software provider, sets its export
        /// policy and finalizes it. It then exports the key as a private blob, using the usual size
        /// query, and loads that blob into the key fields through ImportKeyBlob.
        /// </summary>
        private void GenerateKeyCng() {
            uint status = 0;
            IntPtr provider = IntPtr.Zero, key = IntPtr.Zero;
            try {
                OpenProvider(ref provider);
                status = NCryptCreatePersistedKey(provider, out key, GetCngAlgorithmName(), null, 0, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                byte[] policy = BitConverter.GetBytes(ExportPolicy);
                status = NCryptSetProperty(key, "Export Policy", policy, policy.Length, 0x80000000);
                if (status != 0) {
                    ThrowOnError(status);
                }
                status = NCryptFinalizeKey(key, 0);
                if (status != 0) {
                    ThrowOnError(status);
                    return;
                }

                int size = 0;
                status = NCryptExportKey(key, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, null, 0, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                byte[] blob = new byte[size];
                status = NCryptExportKey(key, IntPtr.Zero, "ECCPRIVATEBLOB", IntPtr.Zero, blob, blob.Length, out size, 0);
                if (status != 0) {
                    ThrowOnError(status);
                }
                ImportKeyBlob(blob);
            } finally {
                FreeHandle(ref provider);
                FreeHandle(ref key);
            }
        }

        /// <summary>
        /// Serializes the coordinates with BuildKeyBlob, opens the provider if needed, and releases
        /// any handle already in key before importing, so a caller passing a used handle does not
        /// leak it. The blob type follows isPrivate, and the magic inside the blob follows
        /// keyExchange.
        /// </summary>
        private void ImportCngKey(byte[] x, byte[] y, byte[] d, bool isPrivate, bool keyExchange, ref IntPtr key, ref IntPtr provider) {
            byte[] blob = BuildKeyBlob(x, y, d, isPrivate, keyExchange);
            OpenProvider(ref provider);
            FreeHandle(ref key);
            uint status = NCryptImportKey(provider, IntPtr.Zero, isPrivate ? "ECCPRIVATEBLOB" : "ECCPUBLICBLOB", IntPtr.Zero, out key, blob, blob.Length, 0);
            if (status != 0) {
                ThrowOnError(status);
            }
        }
        /// <summary>
        /// Frees only non-zero handles and then zeroes the variable, so a second call on the same
        /// variable does nothing.
        /// </summary>
        private void FreeHandle(ref IntPtr handle) {
            if (handle != IntPtr.Zero) {
                NCryptFreeObject(handle);
                handle = IntPtr.Zero;
            }
        }
        public override void SetKeyName(string name) {
        }
        public override string GetOidValue(bool value) {
            return "";
        }
        /// <summary>
        /// Gets the name of a digital signature algorithm.
        /// </summary>
        public override string AlgorithmName {
            get {
                return "ECDsa";
            }
        }
        /// <summary>
        /// Gets the name of a key exchange algorithm.
        /// </summary>
        public override string ExchangeAlgorithmName {
            get {
                return null;
            }
        }
        ~EcdsaCng() {
        }
        protected override void DisposeCore(bool disposing) { }

        /// <summary>
        /// A name is resolved through CryptoHelper and an existing DigestBase is used directly; any
        /// other object type throws.
        /// </summary>
        static DigestBase GetHashAlgorithm(object algorithm) {
            if (algorithm == null)
                throw new System.ArgumentNullException("halg");
            DigestBase digest;
            if (algorithm is string) {
                digest = CryptoHelper.CreateHashAlgorithm((string)algorithm);
            } else if (algorithm is DigestBase) {
                digest = (DigestBase)algorithm;
            } else {
                throw new System.ArgumentException("EC requires a hash.");
            }
            return digest;
        }

        /// <summary>
        /// Creates curve parameters on first use, and calls F with curveIndex whenever x() differs
        /// from it, so a changed curve index is picked up before the next managed operation.
        /// </summary>
        void EnsureCurve() {
            if (curve == null) {
                curve = new CurveParams();
            }
            if (curve.x() != curveIndex) {
                curve.F(curveIndex);
            }
        }
        /// <summary>
        /// Throws when curve is null or F() returns false, and also when validateKey is set and
        /// ValidatePublicKey rejects the current key.
        /// </summary>
        void CheckCurve() {
            if (curve == null || !curve.F()) {
                throw new CipherException("Invalid curve parameters");
            }
            if (validateKey && !ValidatePublicKey(curve, privateKey, publicX, publicY)) {
                throw new CipherException("The key is invalid");
            }
        }
        static void GenerateKeyPair(EccParameters parameters) {
            if (parameters.p == null) {
                parameters.p = new CurveParams();
            }
            CurveParams curveParams = parameters.p;
            if (curveParams.x() != parameters.A) {
                curveParams.F(parameters.A);
            }
            LargeInteger2 gx = new LargeInteger2();
            LargeInteger2 gy = new LargeInteger2();
            LargeInteger2 coefA = new LargeInteger2();
            LargeInteger2 coefB = new LargeInteger2();
            LargeInteger2 order = new LargeInteger2();
            LargeInteger2 prime = new LargeInteger2();
            LargeInteger2 scalar = new LargeInteger2();
            LargeInteger2 pointX = new LargeInteger2();
            LargeInteger2 pointY = new LargeInteger2();
            LargeInteger2 random = new LargeInteger2();
            LargeInteger2.FromBytes(curveParams.hye, 0, curveParams.hye.Length, prime);
            LargeInteger2.FromBytes(curveParams.E, 0, curveParams.E.Length, order);
            CurveParams.p(curveParams.C, prime, ref gx);
            CurveParams.p(curveParams.a, prime, ref gy);
            CurveParams.p(curveParams.r, prime, ref coefA);
            CurveParams.p(curveParams.f, prime, ref coefB);
            // Retries until the scalar is nonzero.
            do {
                LargeInteger2.FillRandom(random, order.WordCount);
                LargeInteger2.Remainder(random, order, ref scalar);
            } while (LargeInteger2.IsZero(scalar));
            // hym selects between two EcPointMath routines; any other value throws.
            if (curveParams.hym == 24577) {
                EcPointMath.S(gx, gy, prime, coefA, scalar, curveParams.J, ref pointX, ref pointY);
            } else if (curveParams.hym == 24578) {
                EcPointMath.j(gx, gy, coefA, coefB, prime, scalar, curveParams.J, ref pointX, ref pointY);
            } else
                throw (new CipherException("Unsupported field"));
            parameters.I = EcPointMath.B(scalar);
            parameters.P = EcPointMath.B(pointX);
            parameters.X = EcPointMath.B(pointY);
        }
        /// <summary>
        /// Managed ECDSA signing. It loads the curve values into big integers, prepares the digest,
        /// draws a nonce k, derives r from the point computed with k, and sets s = (d * r + digest)
        /// * k^-1 mod order. The result is either r followed by s or a DER SEQUENCE of two
        /// INTEGERs, depending on rawSignature.
        /// </summary>
        byte[] SignHashManaged(byte[] hash) {
            EnsureCurve();
            byte[] orderBytes = curve.E;
            byte[] primeBytes = curve.hye;
            byte[] key = privateKey;
            byte[] coefABytes = curve.r;
            byte[] coefBBytes = curve.f;
            byte[] baseXBytes = curve.C;
            byte[] baseYBytes = curve.a;
            int curveFlag = curve.J;
            int fieldType = curve.hym;
            // Every curve value and the private key must be present and non-empty before any
            // arithmetic starts.
            if (orderBytes == null || orderBytes.Length == 0 || primeBytes == null || primeBytes.Length == 0 || key == null || key.Length == 0 || coefABytes == null || coefABytes.Length == 0 || coefBBytes == null || coefBBytes.Length == 0 || baseXBytes == null || baseXBytes.Length == 0 || baseYBytes == null || baseYBytes.Length == 0) {
                throw (new CipherException("Bad key material."));
            }
            CheckCurve();
            LargeInteger2 digest = new LargeInteger2();
            LargeInteger2 gx = new LargeInteger2();
            LargeInteger2 gy = new LargeInteger2();
            LargeInteger2 coefA = new LargeInteger2();
            LargeInteger2 coefB = new LargeInteger2();
            LargeInteger2 order = new LargeInteger2();
            LargeInteger2 prime = new LargeInteger2();
            LargeInteger2 d = new LargeInteger2();
            LargeInteger2 r = new LargeInteger2();
            LargeInteger2 s = new LargeInteger2();
            LargeInteger2 pointX = new LargeInteger2();
            LargeInteger2 temp = new LargeInteger2();
            LargeInteger2 k = new LargeInteger2();
            LargeInteger2 kInverse = new LargeInteger2();
            LargeInteger2 remainder = new LargeInteger2();
            LargeInteger2.FromBytes(primeBytes, 0, primeBytes.Length, prime);
            LargeInteger2.FromBytes(orderBytes, 0, orderBytes.Length, order);
            CurveParams.p(baseXBytes, prime, ref gx);
            CurveParams.p(baseYBytes, prime, ref gy);
            CurveParams.p(coefABytes, prime, ref coefA);
            CurveParams.p(coefBBytes, prime, ref coefB);
            // Byte length of the order, used to size the random nonce.
            int orderLength = (LargeInteger2.BitLength(order) + 7) >> 3;
            LargeInteger2.FromBytes(hash, 0, hash.Length, digest);
            LargeInteger2.FromBytes(key, 0, key.Length, d);
            byte[] rBytes, sBytes, signature;
            if (!rawSignature) {
                if (LargeInteger2.IsGreater(order, digest)) {
                    LargeInteger2.Remainder(digest, order, ref remainder);
                    LargeInteger2.CopyFrom(ref digest, remainder);
                }
            } else {
                // Keeps only the leftmost order-length bits of a longer hash: a SHA-512 hash on
                // P-384 has 512 - 384 = 128 bits shifted out. A hash no longer than the order is
                // left unchanged.
                int shift = (hash.Length << 3) - LargeInteger2.BitLength(order);
                if (shift > 0) {
                    LargeInteger2.ShiftRightBits(digest, shift);
                }
            }
            do {
                // (orderLength + 3) >> 2 rounds the byte length up to groups of four: 32 bytes
                // give 8, and 66 bytes give 17.
                LargeInteger2.FillRandom(k, orderLength + 3 >> 2);
                LargeInteger2.Remainder(k, order, ref remainder);
                // A zero remainder is replaced by 1, so k is never zero.
                if (LargeInteger2.IsZero(remainder)) {
                    LargeInteger2.AddSmall(remainder, 1, k);
                } else {
                    LargeInteger2.CopyFrom(ref k, remainder);
                }
                if (fieldType == 24577) {
                    EcPointMath.S(gx, gy, prime, coefA, k, curveFlag, ref pointX, ref temp);
                } else if (fieldType == 24578) {
                    EcPointMath.j(gx, gy, coefA, coefB, prime, k, curveFlag, ref pointX, ref temp);
                } else
                    throw (new CipherException("Unsupported field"));
                // ECDSA does not allow r = 0, so in that case a new k is drawn.
                LargeInteger2.Remainder(pointX, order, ref r);
            } while (LargeInteger2.IsZero(r));
            LargeInteger2.ModInverse(k, order, ref remainder, ref kInverse);
            // pointX and temp are reused as scratch space: temp = d * r, pointX = temp + digest,
            // then s = pointX * kInverse mod order.
            LargeInteger2.Multiply(d, r, ref temp);
            LargeInteger2.Add(temp, digest, pointX);
            LargeInteger2.Multiply(pointX, kInverse, ref temp);
            LargeInteger2.Remainder(temp, order, ref s);
            rBytes = EcPointMath.B(r);
            sBytes = EcPointMath.B(s);
            // The raw form is r followed by s at whatever lengths EcPointMath.B returns, with no
            // padding to a fixed width.
            if (rawSignature) {
                signature = new byte[rBytes.Length + sBytes.Length];
                ArrayUtil.Copy(rBytes, 0, signature, 0, rBytes.Length);
                ArrayUtil.Copy(sBytes, 0, signature, rBytes.Length, sBytes.Length);
            } else {
                // The DER content is the two value lengths plus two 2-byte INTEGER headers. Two
                // 32-byte values give 68 and a 70-byte signature; two 66-byte values give 136,
                // which needs the long form 0x81 and gives 139 bytes.
                int sequenceLength = rBytes.Length + sBytes.Length + 4;
                signature = new byte[sequenceLength + (sequenceLength > 127 ? 3 : 2)];
                int pos = 0;
                signature[pos++] = 0x30;
                if (sequenceLength > 127) {
                    signature[pos++] = 0x81;
                }
                signature[pos++] = (byte)(sequenceLength & 0xFF);
                signature[pos++] = 0x02;
                signature[pos++] = (byte)(rBytes.Length & 0xFF);
                ArrayUtil.Copy(rBytes, 0, signature, pos, rBytes.Length);
                pos += rBytes.Length;
                signature[pos++] = 0x02;
                signature[pos++] = (byte)(sBytes.Length & 0xFF);
                ArrayUtil.Copy(sBytes, 0, signature, pos, sBytes.Length);
            }
            return signature;
        }

        /// <summary>
        /// Managed ECDSA verification. It splits the signature into r and s, checks sizes and
        /// ranges, computes u1 = digest / s and u2 = r / s modulo order, and combines the points
        /// from u1 with the base values and from u2 with the public key. It accepts only when that
        /// result's x reduced modulo order equals r. Malformed or out-of-range input returns false;
        /// missing curve values throw.
        /// </summary>
        bool VerifyHashManaged(byte[] hash, byte[] signature) {
            EnsureCurve();
            CheckCurve();
            byte[] rBytes, sBytes;
            // The format is detected from the bytes themselves, so DER and raw signatures are both
            // accepted whatever rawSignature says.
            bool isDer = CryptoHelper.IsValidDerSequence(signature);
            byte[] orderBytes, primeBytes, coefABytes, coefBBytes, baseXBytes, baseYBytes, keyX, keyY;
            int curveFlag, fieldType;
            LargeInteger2 digest, gx, gy, coefA, coefB, order, prime, qx, qy, r, s, sInverse, x1, y1, x2, y2, u1, u2, temp;
            int coordinateLength;
            if (isDer) {
                // pos points at r's length byte: index 3 after a one-byte SEQUENCE length, index 4
                // after the 0x81 long form. For 30 44 02 20 ..., pos is 3, totalLength is 0x44 =
                // 68 and r is 32 bytes.
                int pos = signature[1] == 0x81 ? 4 : 3;
                int totalLength = signature[pos - 2];
                rBytes = new byte[signature[pos++]];
                ArrayUtil.Copy(signature, pos, rBytes, 0, rBytes.Length);
                // Skips r's value and the 0x02 tag of s, landing on s's length byte.
                pos += rBytes.Length + 1;
                int sLength = signature[pos++];
                if (sLength <= 0) {
                    return false;
                }
                sBytes = new byte[sLength];
                ArrayUtil.Copy(signature, pos, sBytes, 0, sBytes.Length);
                // The SEQUENCE length must equal both value lengths plus their two 2-byte headers.
                if (totalLength != (sBytes.Length + rBytes.Length + 4)) {
                    return false;
                }
            } else {
                // Raw form: r is the first coordinate-size bytes and s is the rest, for example 32
                // and 32 bytes of a 64-byte P-256 signature.
                int half = GetCoordinateSize(curveIndex);
                rBytes = new byte[half];
                ArrayUtil.Copy(signature, 0, rBytes, 0, half);
                int sLength = signature.Length - half;
                if (sLength <= 0) {
                    return false;
                }
                sBytes = new byte[sLength];
                ArrayUtil.Copy(signature, half, sBytes, 0, signature.Length - half);
            }
            orderBytes = curve.E;
            primeBytes = curve.hye;
            coefABytes = curve.r;
            coefBBytes = curve.f;
            baseXBytes = curve.C;
            baseYBytes = curve.a;
            keyX = publicX;
            keyY = publicY;
            curveFlag = curve.J;
            fieldType = curve.hym;
            if (orderBytes == null || orderBytes.Length == 0 || primeBytes == null || primeBytes.Length == 0 || coefABytes == null || coefABytes.Length == 0 || coefBBytes == null || coefBBytes.Length == 0 || baseXBytes == null || baseXBytes.Length == 0 || baseYBytes == null || baseYBytes.Length == 0 || keyX == null || keyX.Length == 0 || keyY == null || keyY.Length == 0) {
                throw (new CipherException("Bad key material."));
            }
            digest = new LargeInteger2();
            gx = new LargeInteger2();
            gy = new LargeInteger2();
            coefA = new LargeInteger2();
            coefB = new LargeInteger2();
            order = new LargeInteger2();
            prime = new LargeInteger2();
            qx = new LargeInteger2();
            qy = new LargeInteger2();
            r = new LargeInteger2();
            s = new LargeInteger2();
            sInverse = new LargeInteger2();
            x1 = new LargeInteger2();
            y1 = new LargeInteger2();
            x2 = new LargeInteger2();
            y2 = new LargeInteger2();
            u1 = new LargeInteger2();
            u2 = new LargeInteger2();
            temp = new LargeInteger2();
            LargeInteger2.FromBytes(primeBytes, 0, primeBytes.Length, prime);
            LargeInteger2.FromBytes(orderBytes, 0, orderBytes.Length, order);
            CurveParams.p(baseXBytes, prime, ref gx);
            CurveParams.p(baseYBytes, prime, ref gy);
            CurveParams.p(coefABytes, prime, ref coefA);
            CurveParams.p(coefBBytes, prime, ref coefB);
            coordinateLength = LargeInteger2.BitLength(prime) + 7 >> 3;
            // Public coordinates longer than the prime's byte length end verification early with
            // false.
            if (keyX.Length > coordinateLength || keyY.Length > coordinateLength) {
                return false;
            }
            CurveParams.p(keyX, prime, ref qx);
            CurveParams.p(keyY, prime, ref qy);
            LargeInteger2.FromBytes(hash, 0, hash.Length, digest);
            LargeInteger2.FromBytes(rBytes, 0, rBytes.Length, r);
            LargeInteger2.FromBytes(sBytes, 0, sBytes.Length, s);
            if (!isDer && (hash.Length << 3) <= LargeInteger2.BitLength(order)) {
                if (LargeInteger2.IsGreater(order, digest)) {
                    LargeInteger2.Remainder(digest, order, ref temp);
                    LargeInteger2.CopyFrom(ref digest, temp);
                }
            } else {
                int shift = (hash.Length << 3) - LargeInteger2.BitLength(order);
                if (shift > 0) {
                    LargeInteger2.ShiftRightBits(digest, shift);
                }
            }
            // r and s must be nonzero and must not be greater than order.
            if (LargeInteger2.IsGreater(r, order) || LargeInteger2.IsGreater(s, order) || LargeInteger2.IsZero(r) || LargeInteger2.IsZero(s)) {
                return false;
            }
            // u1 and u2 share sInverse from a single modular inversion. gx and gy are then
            // overwritten with the combined point.
            LargeInteger2.ModInverse(s, order, ref temp, ref sInverse);
            LargeInteger2.Multiply(sInverse, digest, ref temp);
            LargeInteger2.Remainder(temp, order, ref u1);
            LargeInteger2.Multiply(sInverse, r, ref temp);
            LargeInteger2.Remainder(temp, order, ref u2);

            if (fieldType == 24577) {
                EcPointMath.S(gx, gy, prime, coefA, u1, curveFlag, ref x1, ref y1);
                EcPointMath.S(qx, qy, prime, coefA, u2, curveFlag, ref x2, ref y2);
                EcPointMath.B(x1, y1, x2, y2, prime, coefA, curveFlag, ref gx, ref gy);
            } else if (fieldType == 24578) {
                EcPointMath.j(gx, gy, coefA, coefB, prime, u1, curveFlag, ref x1, ref y1);
                EcPointMath.j(qx, qy, coefA, coefB, prime, u2, curveFlag, ref x2, ref y2);
                EcPointMath.k(x1, y1, x2, y2, coefA, prime, curveFlag, ref gx, ref gy);
            } else
                throw (new CipherException("Unsupported field"));
            // An empty x from the point combination ends verification with false before the
            // comparison.
            if (gx.WordCount == 0) {
                return false;
            }
            LargeInteger2.Remainder(gx, order, ref temp);
            return LargeInteger2.IsEqualTo(temp, r);
        }

        /// <summary>
        /// Managed counterpart of DeriveKeyCng. The shared value from ComputeSharedSecret goes to
        /// TlsPrf, with secretPrepend as label and secretAppend as seed, for a 48-byte result. For
        /// other IDs it is hashed as secretPrepend, secret, secretAppend with the digest from
        /// CreateDigest, keyed with hmacKey for HMAC IDs. Null extra data counts as empty.
        /// </summary>
        byte[] DeriveKeyManaged(EccParameters otherKey, int hashId, byte[] secretPrepend, byte[] secretAppend, byte[] hmacKey) {
            EnsureCurve();
            CheckCurve();
            CheckAgreementKeys(otherKey);
            byte[] secret = ComputeSharedSecret(privateKey, otherKey, false);
            byte[] derived;
            if (hashId == TlsPrfId) {
                derived = TlsPrf(secret, secretPrepend, secretAppend, 48);
            } else {
                DigestBase digest = CreateDigest(hashId);
                if ((hashId >= HmacSha1Id) && (hashId <= HmacMd5Id)) {
                    ((KeyedHashBase)digest).Capacity = hmacKey;
                }
                if (secretPrepend == null) secretPrepend = EmptyBytes;
                if (secretAppend == null) secretAppend = EmptyBytes;
                digest.Transform(secretPrepend, 0, secretPrepend.Length, secretPrepend, 0);
                digest.Transform(secret, 0, secret.Length, secret, 0);
                digest.ProcessBlock(secretAppend, 0, secretAppend.Length);
                derived = CryptoHelper.GetHash(digest);
            }
            return derived;
        }

        byte[] DeriveKeySp800Managed(EccParameters otherKey, byte[] algorithmId, byte[] partyUInfo, byte[] partyVInfo, byte[] suppPubInfo, byte[] suppPrivInfo) {
            EnsureCurve();
            CheckCurve();
            CheckAgreementKeys(otherKey);
            if (algorithmId == null || algorithmId.Length == 0)
                throw new CipherException("AlgorithmID must be specified.");
            if (partyUInfo == null || partyUInfo.Length == 0)
                throw new CipherException("PartyUInfo must be specified.");
            if (partyVInfo == null || partyVInfo.Length == 0)
                throw new CipherException("PartyVInfo  must be specified.");
            byte[] secret = ComputeSharedSecret(privateKey, otherKey, false);
            // otherInfo is the plain concatenation of algorithmId, partyUInfo, partyVInfo and then
            // the supplementary values when present, with no length prefixes. It goes to ConcatKdf
            // with SHA-256 for a fixed 32-byte key.
            int position = algorithmId.Length + partyUInfo.Length + partyVInfo.Length + (suppPubInfo != null ? suppPubInfo.Length : 0) + (suppPrivInfo != null ? suppPrivInfo.Length : 0);
            byte[] otherInfo = new byte[position];
            position = 0;
            ArrayUtil.Copy(algorithmId, 0, otherInfo, position, algorithmId.Length);
            position += algorithmId.Length;
            ArrayUtil.Copy(partyUInfo, 0, otherInfo, position, partyUInfo.Length);
            position += partyUInfo.Length;
            ArrayUtil.Copy(partyVInfo, 0, otherInfo, position, partyVInfo.Length);
            position += partyVInfo.Length;
            if (suppPubInfo != null) {
                ArrayUtil.Copy(suppPubInfo, 0, otherInfo, position, suppPubInfo.Length);
                position += suppPubInfo.Length;
            }
            if (suppPrivInfo != null) {
                ArrayUtil.Copy(suppPrivInfo, 0, otherInfo, position, suppPrivInfo.Length);
            }
            return ConcatKdf(secret, CryptoHelper.CreateHashAlgorithm("SHA256"), 32, otherInfo);
        }

        /// <summary>
        /// Single-step concatenation KDF: block i is the hash of a 4-byte counter starting at 1,
        /// the secret and otherInfo, written at offset (i - 1) * hashLength. The block count is
        /// length / hashLength, with a minimum of one; SHA-256 with 32 bytes needs one block.
        /// </summary>
        static byte[] ConcatKdf(byte[] secret, DigestBase digest, int length, byte[] otherInfo) {
            int hashLength = CryptoHelper.GetHashSizeBits(digest) / 8;
            int blocks = length / hashLength;
            if (blocks < 1)
                blocks = 1;
            byte[] output = new byte[length];
            if (otherInfo == null)
                otherInfo = EmptyBytes;
            for (int counter = 1; counter <= blocks; counter++) {
                byte[] counterBytes = StringUtilities.FromInt(counter, 4);
                // Reset clears the digest state left from the previous counter.
                digest.Reset();
                digest.Transform(counterBytes, 0, counterBytes.Length, counterBytes, 0);
                digest.Transform(secret, 0, secret.Length, secret, 0);
                digest.ProcessBlock(otherInfo, 0, otherInfo.Length);
                ArrayUtil.Copy(CryptoHelper.GetHash(digest), 0, output, (counter - 1) * hashLength, hashLength);
            }
            return output;
        }

        /// <summary>
        /// Prefixes the seed with the label when a label is given, then passes the secret, the
        /// combined seed and the output length to CipherHelper.ApplyCascadedCipher.
        /// </summary>
        static byte[] TlsPrf(byte[] secret, byte[] label, byte[] seed, int length) {
            byte[] labelSeed = seed;
            if (label != null && label.Length != 0) {
                labelSeed = new byte[seed.Length + label.Length];
                ArrayUtil.Copy(label, 0, labelSeed, 0, label.Length);
                ArrayUtil.Copy(seed, 0, labelSeed, label.Length, seed.Length);
            }
            return CipherHelper.ApplyCascadedCipher(secret, labelSeed, length);
        }

        /// <summary>
        /// Static point step used for agreement and encryption. It builds curve parameters for
        /// publicKey.A when they are absent, passes the peer coordinates and the scalar to the
        /// EcPointMath routine chosen by hym, and returns the encoded x result, cut to its last
        /// (B() + 7) &gt;&gt; 3 bytes when it is longer.
        /// </summary>
        public static byte[] ComputeSharedSecret(byte[] scalarBytes, EccParameters publicKey, bool useCofactor) {
            // The created parameters are stored back into publicKey.p, so the caller's object is
            // changed.
            if (publicKey.p == null) {
                publicKey.p = new CurveParams();
                publicKey.p.F(publicKey.A);
            }
            CurveParams curveParams = publicKey.p;
            byte[] keyX = publicKey.P;

            byte[] keyY = publicKey.X;
            byte[] privateBytes = scalarBytes;
            byte[] orderBytes = curveParams.E;
            byte[] primeBytes = curveParams.hye;
            byte[] coefABytes = curveParams.r;
            byte[] coefBBytes = curveParams.f;
            int curveFlag = curveParams.J;
            int fieldType = curveParams.hym;

            LargeInteger2 px = new LargeInteger2();
            LargeInteger2 py = new LargeInteger2();
            LargeInteger2 coefA = new LargeInteger2();
            LargeInteger2 coefB = new LargeInteger2();
            LargeInteger2 order = new LargeInteger2();
            LargeInteger2 prime = new LargeInteger2();
            LargeInteger2 scalar = new LargeInteger2();
            LargeInteger2 sx = new LargeInteger2();
            LargeInteger2 sy = new LargeInteger2();
            LargeInteger2.FromBytes(keyX, 0, keyX.Length, px);
            LargeInteger2.FromBytes(keyY, 0, keyY.Length, py);
            LargeInteger2.FromBytes(orderBytes, 0, orderBytes.Length, order);
            LargeInteger2.FromBytes(privateBytes, 0, privateBytes.Length, scalar);
            LargeInteger2.FromBytes(primeBytes, 0, primeBytes.Length, prime);
            LargeInteger2.FromBytes(coefABytes, 0, coefABytes.Length, coefA);
            LargeInteger2.FromBytes(coefBBytes, 0, coefBBytes.Length, coefB);
            if (useCofactor && curveParams.hyg > 1) {
                LargeInteger2 original = new LargeInteger2();
                LargeInteger2.CopyFrom(ref original, scalar);
                for (int i = 2; i < curveParams.hyg; i++) {
                    LargeInteger2.Add(scalar, original, scalar);
                }
            }
            if (fieldType == 24577) {
                EcPointMath.S(px, py, prime, coefA, scalar, curveFlag, ref sx, ref sy);
            } else if (fieldType == 24578) {
                EcPointMath.j(px, py, coefA, coefB, prime, scalar, curveFlag, ref sx, ref sy);
            } else
                throw (new CipherException("Unsupported field"));
            byte[] result = EcPointMath.B(sx);
            int size = curveParams.B();
            size = size + 7 >> 3;
            // Extra leading bytes are dropped, but a shorter result is returned without left
            // padding.
            if (result.Length > size) {
                byte[] trimmed = new byte[size];
                ArrayUtil.Copy(result, result.Length - size, trimmed, 0, size);
                return trimmed;
            }
            return result;
        }

        /// <summary>
        /// Plain and HMAC IDs map to digests or keyed digests; TlsPrfId and unknown IDs fall back
        /// to SHA-1.
        /// </summary>
        static DigestBase CreateDigest(int hashId) {
            switch (hashId) {
            case Sha1HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Sha1HashId));
            case HmacSha1Id:
                return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA1");
            case Sha256HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Sha256HashId));
            case HmacSha256Id:
                return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA256");
            case Sha384HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Sha384HashId));
            case HmacSha384Id:
                return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA384");
            case Sha512HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Sha512HashId));
            case HmacSha512Id:
                return CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA512");
            case Md2HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Md2HashId));
            case Md4HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Md4HashId));
            case Md5HashId:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Md5HashId));
            case HmacMd5Id:
                return CryptoHelper.CreateKeyedHashAlgorithm("HMACMD5");
            default:
                return CryptoHelper.CreateHashAlgorithm(GetHashName(Sha1HashId));
            }
        }

        /// <summary>
        /// Starts an encryption session. It generates an ephemeral key pair on the current curve,
        /// encodes its public point with CurveParams.w into ephemeralPublicKey for output, and sets
        /// up cipher and MAC keys from the ephemeral private scalar and the held public key. Only
        /// the public key is needed, so encryption works without a private key.
        /// </summary>
        public void InitializeCipher() {
            if (publicX == null || publicY == null) {
                throw (new CipherException("ECC key not set."));
            }
            EccParameters ephemeral = new EccParameters();
            ephemeral.A = curveIndex;
            GenerateKeyPair(ephemeral);
            CurveParams ephemeralCurve = ephemeral.p;
            ephemeralPublicKey = CurveParams.w(ephemeral.P, ephemeral.X, ephemeralCurve, false, false);
            EccParameters peer = new EccParameters();
            peer.P = publicX;
            peer.X = publicY;
            peer.A = curveIndex;
            SetupCipher(ephemeral.I, peer, ephemeralPublicKey, true);
        }

        /// <summary>
        /// One-shot encryption whose output is the ephemeral public key, the ciphertext and the
        /// MAC. The buffer allows for one block of padding even when the length is an exact
        /// multiple: with 16-byte blocks, both 100 and 96 bytes of input reserve 112 ciphertext
        /// bytes. Input is fed in chunks of 64 KiB.
        /// </summary>
        public byte[] EncryptData(byte[] data) {
            int length = data.Length, remaining = length;
            int offset = 0, written = 0;
            // Called before sizing so that hmac and cipherTransform exist; ProcessEncrypt then
            // finds them set and does not start another session.
            InitializeCipher();
            int macLength = CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8;
            int blockSize = CryptoHelper.GetInputBlockSize(cipherTransform);
            byte[] output = new byte[ephemeralPublicKey.Length + macLength + length + blockSize - (length % blockSize)];

            while (remaining > 0) {
                int chunk = Math.Min(65536, remaining);
                byte[] part = ProcessEncrypt(data, offset, chunk);
                ArrayUtil.Copy(part, 0, output, written, part.Length);
                written += part.Length;
                offset += chunk;
                remaining -= chunk;
            }
            byte[] tail = FinalizeEncrypt();
            ArrayUtil.Copy(tail, 0, output, written, tail.Length);
            return output;
        }

        /// <summary>
        /// One-shot decryption. The whole input goes through ProcessDecrypt, which keeps back the
        /// last block and the MAC, and FinalizeDecrypt checks the MAC before returning the rest.
        /// </summary>
        public byte[] DecryptData(byte[] data) {
            InitializeDecrypt();
            int length = data.Length;
            byte[] plain = ProcessDecrypt(data, 0, length);
            byte[] tail = FinalizeDecrypt();
            if (tail == null || tail.Length == 0) {
                return plain;
            }
            byte[] result = new byte[plain.Length + tail.Length];
            ArrayUtil.Copy(plain, 0, result, 0, plain.Length);
            ArrayUtil.Copy(tail, 0, result, plain.Length, tail.Length);
            return result;
        }

        /// <summary>
        /// Streaming encryption step. On the first call of a session the encoded ephemeral key is
        /// written first and then cleared, so it is emitted only once. Whole blocks are encrypted
        /// and fed to the MAC as ciphertext, and any partial block stays in pendingData for the
        /// next call or for FinalizeEncrypt.
        /// </summary>
        public byte[] ProcessEncrypt(byte[] data, int offset, int count) {
            if (count == 0) {
                return EmptyBytes;
            }
            bool hasHeader = false;
            // A session starts automatically only when none exists, so calling this after
            // FinalizeEncrypt uses a new ephemeral key.
            if (cipherTransform == null && hmac == null) {
                InitializeCipher();
            }
            if (ephemeralPublicKey != null) {
                hasHeader = true; // public key
            }
            int blockSize = CryptoHelper.GetInputBlockSize(cipherTransform);
            int pendingLength = pendingData == null ? 0 : pendingData.Length;
            int outputLength;
            if (hasHeader) {
                outputLength = ephemeralPublicKey.Length + count / blockSize * blockSize;
            } else {
                outputLength = (count + pendingLength) / blockSize * blockSize;
            }
            byte[] output = new byte[outputLength];
            int written = 0;
            if (hasHeader) {
                ArrayUtil.Copy(ephemeralPublicKey, 0, output, written, ephemeralPublicKey.Length);
                written += ephemeralPublicKey.Length;
                ephemeralPublicKey = null;
            }
            int processed, remaining;
            byte[] input;
            int inputOffset;
            // Leftover bytes from the previous call are joined with the new data, so blocks can
            // span call boundaries. With 16-byte blocks, 8 pending bytes plus 40 new ones make 48,
            // all of which are encrypted.
            if (pendingLength > 0) {
                remaining = pendingLength + count;
                inputOffset = 0;
                input = new byte[remaining];
                ArrayUtil.Copy(pendingData, 0, input, 0, pendingLength);
                ArrayUtil.Copy(data, offset, input, pendingLength, count);
                pendingData = null;
            } else {
                input = data;
                inputOffset = offset;
                remaining = count;
            }
            // remaining / blockSize * blockSize rounds down to whole blocks: with 40 bytes and
            // 16-byte blocks, 32 are encrypted and 8 are carried over.
            while (remaining / blockSize > 0) {
                try {
                    processed = cipherTransform.Transform(input, inputOffset, remaining / blockSize * blockSize, output, written);
                } catch (Exception ex) {
                    throw new CipherException(ex.Message);
                }
                // The MAC runs over the ciphertext just written, in place.
                hmac.Transform(output, written, processed, output, written);
                written += processed;
                inputOffset += processed;
                remaining -= processed;
            }
            if (remaining > 0) {
                pendingData = new byte[remaining];
                ArrayUtil.Copy(input, inputOffset, pendingData, 0, remaining);
            }
            return output;
        }

        /// <summary>
        /// Encrypts the pending partial block with padding through ProcessBlock, adds it to the
        /// MAC, and appends the tag from ComputeMac. Clearing the session fields afterwards makes
        /// the next ProcessEncrypt start a fresh session.
        /// </summary>
        public byte[] FinalizeEncrypt() {
            int blockSize = CryptoHelper.GetInputBlockSize(cipherTransform);
            int pendingLength = pendingData == null ? 0 : pendingData.Length;
            // Room for one padded block plus the MAC.
            byte[] output = new byte[blockSize + CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8];
            int written = 0;
            if (pendingData == null) {
                pendingData = EmptyBytes;
            }
            byte[] final;
            try {
                final = cipherTransform.ProcessBlock(pendingData, 0, pendingLength);
            } catch (Exception ex) {
                throw new CipherException(ex.Message);
            }
            ArrayUtil.Copy(final, 0, output, written, final.Length);
            written += final.Length;
            hmac.Transform(final, 0, final.Length, final, 0);
            byte[] mac = ComputeMac(hmac, macLabel, includeLength);
            ArrayUtil.Copy(mac, 0, output, written, mac.Length);
            cipherTransform = null;
            hmac = null;
            pendingData = null;
            return output;
        }
        /// <summary>
        /// Starts a decryption session, which requires the private key. The cipher is set up only
        /// once ProcessDecrypt has read the whole ephemeral key from the input. pointLength is
        /// twice a coordinate byte length plus one prefix byte; the coordinate length is computed
        /// from CurveParams.x applied to hye, with rounding that depends on hym.
        /// </summary>
        public void InitializeDecrypt() {
            if (publicX == null || publicY == null || privateKey == null) {
                throw (new CipherException("ECC key not set."));
            }
            ephemeralPublicKey = null;
            EnsureCurve();
            if (curve.hym == 24577) {
                pointLength = (CurveParams.x(curve.hye) + 7 >> 3 << 1) + 1;
            } else {
                pointLength = (CurveParams.x(curve.hye) + 7 - 1 >> 3 << 1) + 1;
            }
        }

        /// <summary>
        /// Streaming decryption step. Bytes first fill ephemeralPublicKey until pointLength is
        /// reached, possibly across calls. The key is then checked for the 0x04 prefix, split into
        /// x and y, and used with the private key to set up the cipher. After that, the MAC length
        /// plus at least one block is always held back in pendingData, so FinalizeDecrypt has the
        /// tag and the padded last block.
        /// </summary>
        public byte[] ProcessDecrypt(byte[] data, int offset, int count) {
            if (count == 0) {
                return EmptyBytes;
            }
            int chunk, available, inputOffset;
            byte[] input;
            if (ephemeralPublicKey == null || ephemeralPublicKey.Length < pointLength) {
                int headerLength = ephemeralPublicKey == null ? 0 : ephemeralPublicKey.Length;
                chunk = Math.Min(count, pointLength - headerLength);
                byte[] header = new byte[chunk + headerLength];
                if (headerLength > 0) {
                    ArrayUtil.Copy(ephemeralPublicKey, 0, header, 0, headerLength);
                }
                ArrayUtil.Copy(data, offset, header, headerLength, chunk);
                offset += chunk;
                ephemeralPublicKey = header;
                // Only a complete header leads to cipher setup; a partial header is kept for the
                // next call.
                if (pointLength == ephemeralPublicKey.Length) {
                    if (ephemeralPublicKey[0] != 4) {
                        throw (new CipherException("Public key not found"));
                    }
                    int coordinateLength = pointLength - 1 >> 1;
                    byte[] x = new byte[coordinateLength];
                    byte[] y = new byte[coordinateLength];
                    ArrayUtil.Copy(ephemeralPublicKey, 1, x, 0, coordinateLength);
                    ArrayUtil.Copy(ephemeralPublicKey, 1 + coordinateLength, y, 0, coordinateLength);
                    EccParameters peer = new EccParameters();
                    peer.P = x;
                    peer.X = y;
                    peer.A = curveIndex;
                    SetupCipher(privateKey, peer, ephemeralPublicKey, false);
                }
                chunk = count - chunk;
                if (chunk > 0) {
                    pendingData = new byte[chunk];
                    ArrayUtil.Copy(data, offset, pendingData, 0, chunk);
                    input = pendingData;
                    inputOffset = 0;
                    available = chunk;
                } else {
                    // The data ended inside the header, so nothing can be decrypted yet.
                    return EmptyBytes;
                }
            } else {
                int pendingLength = pendingData == null ? 0 : pendingData.Length;
                if (pendingLength > 0) {
                    available = pendingLength + count;
                    inputOffset = 0;
                    input = new byte[available];
                    ArrayUtil.Copy(pendingData, 0, input, 0, pendingLength);
                    ArrayUtil.Copy(data, offset, input, pendingLength, count);
                } else {
                    input = data;
                    inputOffset = offset;
                    available = count;
                }
            }
            int macLength = CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8;
            if (available < macLength) {
                return EmptyBytes;
            }
            available -= macLength;
            int blockSize = CryptoHelper.GetInputBlockSize(cipherTransform);
            // One block is subtracted so the last block is never released here. With 100 bytes
            // available, a 32-byte MAC and 16-byte blocks, 68 / 16 - 1 = 3 blocks (48 bytes) are
            // decrypted and 20 + 32 = 52 bytes are kept.
            int blocks = available / blockSize - 1;
            byte[] output = new byte[blocks * blockSize];
            int written = 0;
            hmac.Transform(input, inputOffset, output.Length, input, 0);
            while (blocks > 0) {
                try {
                    chunk = cipherTransform.Transform(input, inputOffset, output.Length, output, written);
                } catch (Exception ex) {
                    throw new CipherException(ex.Message);
                }
                written += chunk;
                inputOffset += chunk;
                available -= chunk;
                blocks = available / blockSize - 1;
            }
            // The MAC bytes are added back, so pendingData holds the undecrypted tail and the tag
            // together.
            available += macLength;
            pendingData = new byte[available];
            ArrayUtil.Copy(input, inputOffset, pendingData, 0, available);
            return output;
        }

        /// <summary>
        /// Checks the MAC over everything before the tag, then decrypts and unpads the held-back
        /// bytes. The tag comparison ORs the XOR of every byte pair without stopping early, and a
        /// mismatch throws before any held-back data is decrypted.
        /// </summary>
        public byte[] FinalizeDecrypt() {
            if (pendingData == null || hmac == null) {
                throw (new CipherException("Invalid cipher."));
            }
            int macLength = CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8;
            if (pendingData == null || pendingData.Length < macLength) {
                throw (new CipherException("Invalid cipher."));
            }
            int dataLength = pendingData.Length - macLength;
            hmac.Transform(pendingData, 0, dataLength, pendingData, 0);
            byte[] mac = ComputeMac(hmac, macLabel, includeLength);
            int difference = 0;
            for (int i = 0; i < mac.Length; i++) {
                difference |= mac[i] ^ pendingData[dataLength + i];
            }
            if (difference != 0) {
                throw (new CipherException("Invalid MAC value"));
            }
            byte[] plain;
            try {
                plain = cipherTransform.ProcessBlock(pendingData, 0, dataLength);
            } catch (Exception ex) {
                throw new CipherException(ex.Message);
            }
            return plain;
        }

        /// <summary>
        /// Derives the session keys for either direction. It picks the KDF digest, the cipher with
        /// its key size, and the HMAC from the settings, then computes the shared x value and
        /// optionally prefixes it with the encoded ephemeral key. DeriveKeyMaterial stretches the
        /// result to the cipher key length plus the MAC length: AES-128 with HMAC-SHA256 needs 16 +
        /// 32 = 48 bytes.
        /// </summary>
        void SetupCipher(byte[] scalar, EccParameters peer, byte[] ephemeral, bool encrypt) {
            DigestBase kdfDigest;
            if (hashAlgorithm == Sha1Algorithm) {
                kdfDigest = CryptoHelper.CreateHashAlgorithm("SHA1");
            } else if (hashAlgorithm == Sha224Algorithm) {
                kdfDigest = CryptoHelper.CreateHashAlgorithm("SHA224");
            } else if (hashAlgorithm == Sha256Algorithm) {
                kdfDigest = CryptoHelper.CreateHashAlgorithm("SHA256");
            } else if (hashAlgorithm == Sha384Algorithm) {
                kdfDigest = CryptoHelper.CreateHashAlgorithm("SHA384");
            } else {
                kdfDigest = CryptoHelper.CreateHashAlgorithm("SHA512");
            }
            SymmetricCipher2 cipher;
            if (encryptionAlgorithm == TripleDesCipher) {
                cipher = SymmetricCipher2.Create("3DES");
                CryptoHelper.SetBlockMode(cipher, ReportKind.Summary);
                CryptoHelper.SetKeySize(cipher, 192);
            } else {
                cipher = SymmetricCipher2.Create("AES");
                CryptoHelper.SetBlockMode(cipher, ReportKind.Summary);
                if (encryptionAlgorithm == AesCipher) {
                    CryptoHelper.SetKeySize(cipher, 128);
                } else {
                    CryptoHelper.SetKeySize(cipher, 256);
                }
            }
            // hmacAlgorithm values 0 to 4 reuse the Sha*Algorithm constants; 5 falls through to
            // RIPEMD160.
            if (hmacAlgorithm == Sha1Algorithm) {
                hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA1");
            } else if (hmacAlgorithm == Sha224Algorithm) {
                hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA224");
            } else if (hmacAlgorithm == Sha256Algorithm) {
                hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA256");
            } else if (hmacAlgorithm == Sha384Algorithm) {
                hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA384");
            } else if (hmacAlgorithm == Sha512Algorithm) {
                hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACSHA512");
            } else {
                hmac = (HmacBase)CryptoHelper.CreateKeyedHashAlgorithm("HMACRIPEMD160");
            }
            hmac.Reset();
            int macLength = CryptoHelper.GetHashSizeBits((DigestBase)hmac) / 8;
            int keyLength = CryptoHelper.GetKeySize(cipher) / 8;
            byte[] material;
            // extendedHashing is passed as the useCofactor flag of ComputeSharedSecret.
            byte[] secret = ComputeSharedSecret(scalar, peer, extendedHashing);
            // Both sides must agree on includeLength, because it changes the KDF input to the
            // ephemeral key followed by the secret.
            if (includeLength) {
                material = new byte[ephemeral.Length + secret.Length];
                ArrayUtil.Copy(ephemeral, 0, material, 0, ephemeral.Length);
                ArrayUtil.Copy(secret, 0, material, ephemeral.Length, secret.Length);
                secret = material;
            }
            material = DeriveKeyMaterial(secret, salt, kdfDigest, keyLength + macLength, kdfIterations);
            byte[] cipherKey = new byte[keyLength];
            byte[] macKey = new byte[macLength];
            // Both parties must use the same keyOrder; otherwise the cipher and MAC keys end up
            // swapped.
            if (keyOrder == ZeroKeyIndex) {
                ArrayUtil.Copy(material, 0, cipherKey, 0, keyLength);
                ArrayUtil.Copy(material, keyLength, macKey, 0, macLength);
            } else {
                ArrayUtil.Copy(material, 0, macKey, 0, macLength);
                ArrayUtil.Copy(material, macLength, cipherKey, 0, keyLength);
            }
            byte[] iv;
            if (initVector != null && initVector.Length != 0) {
                iv = initVector;
            } else {
                iv = new byte[CryptoHelper.GetBlockSize(cipher) / 8];
            }
            CryptoHelper.SetPadding(cipher, paddingState);
            if (encrypt) {
                cipherTransform = (IBlockCodec)cipher.CreateEncryptor(cipherKey, iv);
            } else {
                cipherTransform = (IBlockCodec)cipher.CreateDecryptor(cipherKey, iv);
            }
            // The MAC key is installed last, after the cipher transform exists.
            hmac.SetKey(macKey);
        }

        /// <summary>
        /// Finishes a MAC. It appends the label when one is set and, if addLength, the label's bit
        /// length as 8 big-endian bytes (a 16-byte label gives 128), or eight zero bytes without a
        /// label. It then closes the hash with an empty final block. Encrypt and decrypt call this
        /// with the same fields, so the tags match.
        /// </summary>
        static byte[] ComputeMac(HmacBase mac, byte[] label, bool addLength) {
            if (label != null) {
                mac.Transform(label, 0, label.Length, label, 0);
            }
            if (addLength) {
                byte[] lengthBytes;
                if (label != null) {
                    lengthBytes = StringUtilities.ToBigEndian(label.Length * 8L, 8);
                } else {
                    lengthBytes = new byte[8];
                }
                mac.Transform(lengthBytes, 0, lengthBytes.Length, lengthBytes, 0);
            }
            mac.ProcessBlock(EmptyBytes, 0, 0);
            return CryptoHelper.GetHash(mac);
        }

        /// <summary>
        /// Counter-mode hash KDF: each block is the hash of the secret, a 4-byte counter and
        /// otherInfo. lastCounter is length divided by the hash size, rounded up; counterMode 0
        /// starts at 0 and lowers lastCounter so the block count stays the same. For 48 bytes with
        /// SHA-256 the blocks are 1 and 2, or 0 and 1, and only 48 - 32 = 16 bytes of the last
        /// block are kept.
        /// </summary>
        static byte[] DeriveKeyMaterial(byte[] secret, byte[] otherInfo, DigestBase digest, int length, int counterMode) {
            int hashLength = CryptoHelper.GetHashSizeBits(digest) / 8;
            int lastCounter = (length - 1) / hashLength + 1;
            int counter;
            if (counterMode == 0) {
                counter = 0;
                lastCounter--;
            } else {
                counter = 1;
            }
            if (otherInfo == null) {
                otherInfo = EmptyBytes;
            }
            byte[] output = new byte[length];
            int position = 0;
            for (; counter <= lastCounter; ++counter) {
                byte[] counterBytes = StringUtilities.FromInt(counter, 4);
                digest.Reset();
                digest.Transform(secret, 0, secret.Length, secret, 0);
                digest.Transform(counterBytes, 0, counterBytes.Length, counterBytes, 0);
                digest.ProcessBlock(otherInfo, 0, otherInfo.Length);
                byte[] block = CryptoHelper.GetHash(digest);
                if (counter == lastCounter) {
                    ArrayUtil.Copy(block, 0, output, position, length - position);
                } else {
                    ArrayUtil.Copy(block, 0, output, position, hashLength);
                }
                position += hashLength;
            }
            return output;
        }

        /// <summary>
        /// Checks a key against the curve. Given coordinates go through the EcPointMath checks
        /// chosen by hym. A given private value must be less than order, and if coordinates are
        /// also given they must match what EcPointMath produces from that value and the base
        /// values. An empty private key with missing coordinates returns false, while a private key
        /// alone passes on the order check only.
        /// </summary>
        public static bool ValidatePublicKey(CurveParams parameters, byte[] key, byte[] x, byte[] y) {
            int xLength = x == null ? 0 : x.Length;
            int yLength = y == null ? 0 : y.Length;
            int keyLength = key == null ? 0 : key.Length;
            if (keyLength == 0) {
                if (xLength == 0 || yLength == 0) {
                    return false; // no key provided
                }
            }
            LargeInteger2 coefA = new LargeInteger2();
            LargeInteger2 coefB = new LargeInteger2();
            LargeInteger2 prime = new LargeInteger2();
            LargeInteger2 gx = new LargeInteger2();
            LargeInteger2 gy = new LargeInteger2();
            LargeInteger2 rx = new LargeInteger2();
            LargeInteger2 ry = new LargeInteger2();
            LargeInteger2 order = new LargeInteger2();
            LargeInteger2 d = new LargeInteger2();
            LargeInteger2 qx = new LargeInteger2();
            LargeInteger2 qy = new LargeInteger2();
            LargeInteger2.FromBytes(parameters.hye, 0, parameters.hye.Length, prime);
            LargeInteger2.FromBytes(parameters.E, 0, parameters.E.Length, order);
            CurveParams.p(parameters.r, prime, ref coefA);
            CurveParams.p(parameters.f, prime, ref coefB);
            CurveParams.p(parameters.C, prime, ref gx);
            CurveParams.p(parameters.a, prime, ref gy);
            if (xLength > 0) {
                CurveParams.p(x, prime, ref qx);
            }
            if (yLength > 0) {
                CurveParams.p(y, prime, ref qy);
            }
            if (keyLength > 0) {
                LargeInteger2.FromBytes(key, 0, key.Length, d);
            }
            bool valid = false;
            if (xLength > 0 && yLength > 0) {
                if (parameters.hym == 24577) {
                    valid = (EcPointMath.B(qx, prime, prime) == -1) && (EcPointMath.B(qy, prime, prime) == -1);
                } else {
                    valid = (EcPointMath.y(qx, prime, prime) == -1) && (EcPointMath.y(qy, prime, prime) == -1);
                }
                if (!valid) return false;
                if (parameters.hym == 24577) {
                    valid = EcPointMath.p(qx, qy, coefA, coefB, prime, parameters.J);
                } else {
                    valid = EcPointMath.w(qx, qy, coefA, coefB, prime, parameters.J);
                }
                if (!valid) return false;
            }
            if (keyLength > 0) {
                valid = LargeInteger2.IsGreater(order, d);
                if (!valid) return false;
                if (xLength > 0 && yLength > 0) {
                    if (parameters.hym == 24577) {
                        EcPointMath.S(gx, gy, prime, coefA, d, parameters.J, ref rx, ref ry);
                        valid = ((EcPointMath.B(qx, rx, prime) == 0) && (EcPointMath.B(qy, ry, prime) == 0));
                    } else {
                        EcPointMath.j(gx, gy, coefA, coefB, prime, d, parameters.J, ref rx, ref ry);
                        valid = ((EcPointMath.y(qx, rx, prime) == 0) && (EcPointMath.y(qy, ry, prime) == 0));
                    }
                }
            }
            return valid;
        }
    }
}
