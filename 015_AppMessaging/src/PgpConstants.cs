/*
 * Collects named constants used across the messaging code: error codes, packet tags, signature and
 * subpacket types, algorithm ids, key flags, buffer sizes and default preference lists. Groups
 * reuse numbers; 24, for example, is both SubpacketExportable and SubpacketKeyServerPrefs, so a
 * bare value means something only once its group is known. The other classes here often write
 * these values as literals instead of by name, so changing a constant does not change those uses.
 */
namespace App.Messaging
{
    internal sealed class PgpConstants
    {
        /// <summary>
        /// Error codes run from 100 to 143 in steps of one. Other classes pass them to
        /// CodedException as hex literals: 0x77 is 119 ErrorSignatureNotValid, 0x84 is 132
        /// ErrorDecompressFailed and 0x85 is 133 ErrorCompressStream.
        /// </summary>
        public const int ErrorKeyNotFound = 100;
        public const int ErrorKeyExpired = 101;
        public const int ErrorKeyRevoked = 102;
        public const int ErrorKeyAlgorithm = 103;
        public const int ErrorPacketFormat = 104;
        public const int ErrorNoSource = 105;
        public const int ErrorNoSink = 106;
        public const int ErrorBadChecksum = 107;
        public const int ErrorPassphrase = 108;
        public const int ErrorDecryptFailed = 109;
        public const int ErrorSignatureFailed = 110;
        public const int ErrorIoFailed = 111;
        public const int ErrorTruncated = 112;
        public const int ErrorUnknownKey = 113;
        public const int ErrorUnsupportedVersion = 114;
        public const int ErrorMissingUserId = 115;
        public const int ErrorDuplicateKey = 116;
        public const int ErrorInvalidSubkey = 117;
        public const int ErrorBadLength = 118;
        public const int ErrorSignatureNotValid = 119;
        public const int ErrorRevocationNotValid = 120;
        public const int ErrorTimeInvalid = 121;
        public const int ErrorAlgorithmMismatch = 122;
        public const int ErrorSessionKey = 123;
        public const int ErrorKeyUsage = 124;
        public const int ErrorLimitExceeded = 125;
        public const int ErrorEmptyPacket = 126;
        public const int ErrorUnexpectedTag = 127;
        public const int ErrorBadArmor = 128;
        public const int ErrorBadHash = 129;
        public const int ErrorCompressFailed = 130;
        public const int ErrorEmptyData = 131;
        public const int ErrorDecompressFailed = 132;
        public const int ErrorCompressStream = 133;
        public const int ErrorEncryptFailed = 134;
        public const int ErrorDecryptUnsupported = 135;
        public const int ErrorSignUnsupported = 136;
        public const int ErrorVerifyUnsupported = 137;
        public const int ErrorKeyGenFailed = 138;
        public const int ErrorArgumentInvalid = 139;
        public const int ErrorStreamClosed = 140;
        public const int ErrorNotInitialized = 141;
        public const int ErrorAborted = 142;
        public const int ErrorUnknown = 143;
        /// <summary>
        /// Fixed version text.
        /// </summary>
        public const string VersionTag = "IPWorks! OpenPGP 2016";
        public const int DefaultFlag = 0;
        /// <summary>
        /// A .NET custom format: two-digit day, abbreviated month name, four-digit year and 24-hour
        /// time to the second.
        /// </summary>
        public const string DateTimeFormat = "dd-MMM-yyyy HH:mm:ss";
        public const string WildcardPattern = "*";
        /// <summary>
        /// Default file names for the public and secret key rings.
        /// </summary>
        public const string PublicKeyRingFileName = "pubring.gpg";
        public const string SecretKeyRingFileName = "secring.gpg";
        /// <summary>
        /// Packet tags: CompressedDataPacket sets tag 8 (TagCompressedData), and PgpSubkey treats
        /// tag 7 (TagSecretSubkey) as the secret key packet type.
        /// </summary>
        public const int TagReserved = 0;
        public const int TagPublicKeyEncSession = 1;
        public const int TagSignature = 2;
        public const int TagSymmetricSessionKey = 3;
        public const int TagOnePassSignature = 4;
        public const int TagSecretKey = 5;
        public const int TagPublicKey = 6;
        public const int TagSecretSubkey = 7;
        public const int TagCompressedData = 8;
        public const int TagSymmetricData = 9;
        public const int TagMarker = 10;
        public const int TagLiteralData = 11;
        public const int TagTrust = 12;
        public const int TagUserId = 13;
        public const int TagPublicSubkey = 14;
        public const int TagUserAttribute = 17;
        public const int TagSymmetricIntegrity = 18;
        public const int TagModificationDetection = 19;
        public const int TagPadding = 20;
        /// <summary>
        /// Signature type numbers; the sequence skips 1 and 8.
        /// </summary>
        public const int SigTypeBinary = 0;
        public const int SigTypeCanonicalText = 2;
        public const int SigTypeStandalone = 3;
        public const int SigTypeGenericCert = 4;
        public const int SigTypePersonaCert = 5;
        public const int SigTypeCasualCert = 6;
        public const int SigTypePositiveCert = 7;
        public const int SigTypeSubkeyBinding = 9;
        public const int SigTypePrimaryKeyBinding = 10;
        public const int SigTypeDirectKey = 11;
        public const int SigTypeKeyRevocation = 12;
        public const int SigTypeSubkeyRevocation = 16;
        public const int SigTypeCertRevocation = 20;
        public const int SigTypeTimestamp = 21;
        public const int SubpacketSignatureCreation = 22;
        public const int SubpacketSignatureExpiry = 23;
        public const int SubpacketExportable = 24;
        public const int SubpacketTrustSignature = 25;
        public const int SubpacketRegex = 26;
        public const int SubpacketRevocable = 27;
        public const int SubpacketKeyExpiry = 28;
        public const int SubpacketPlaceholder = 29;
        public const int SubpacketPreferredSymmetric = 30;
        public const int SubpacketRevocationKey = 31;
        public const int SubpacketIssuer = 32;
        /// <summary>
        /// This group restarts at 0, so it overlaps the tag and signature-type values; 31 and 32
        /// repeat SubpacketRevocationKey and SubpacketIssuer.
        /// </summary>
        public const int SubpacketNotationZero = 0;
        public const int SubpacketNotationOne = 1;
        public const int SubpacketNotationTwo = 2;
        public const int SubpacketPolicyUrl = 16;
        public const int SubpacketSignerUserId = 17;
        public const int SubpacketReasonForRevocation = 18;
        public const int SubpacketFeatures = 19;
        public const int SubpacketKeyServerPrefs = 24;
        public const int SubpacketPreferredKeyServer = 25;
        public const int SubpacketPrimaryUserId = 31;
        public const int SubpacketPolicy = 32;
        public const int SubpacketKeyFlagsExtended = 40;
        public const int SubpacketSignerKeyId = 0x30;
        public const int SubpacketSignatureTarget = 0x40;
        public const int SubpacketEmbeddedSignature = 80;
        /// <summary>
        /// The byte flags here and HashMd5 through HashRipeMd160 below carry the same numbers, 1 to
        /// 3.
        /// </summary>
        public const byte HashMd5Flag = 1;
        public const byte HashSha1Flag = 2;
        public const byte HashRipeMdFlag = 3;
        public const byte AlgRsaGeneral = 8;
        public const byte AlgRsaEncryptOnly = 9;
        public const byte AlgRsaSignOnly = 10;
        public const byte AlgElgamalEncrypt = 11;
        public const int CipherBlockSizeIndex = 7;
        public const byte HashMd5 = 1;
        public const byte HashSha1 = 2;
        public const byte HashRipeMd160 = 3;
        /// <summary>
        /// CipherNone uses 0xff (255), the largest byte value.
        /// </summary>
        public const byte CipherTripleDes = 0x10;
        public const byte CipherCast5 = 0x11;
        public const byte CipherNone = 0xff;
        public const int PacketVersion3 = 3;
        /// <summary>
        /// S2k modes are numbered 0 to 4.
        /// </summary>
        public const byte S2kSimple = 0;
        public const byte S2kSalted = 1;
        public const byte S2kIterated = 2;
        public const byte S2kGnu = 3;
        public const byte S2kGnuSerial = 4;
        public const byte CipherAes128 = 7;
        public const byte CipherAes192 = 8;
        public const byte CipherAes256 = 9;
        public const byte CipherTwofish = 10;
        public const int SessionKeyLength = 8;
        /// <summary>
        /// Trust levels run from 0 to 4; TrustFull is an int while the others are bytes.
        /// </summary>
        public const byte TrustUnknown = 0;
        public const byte TrustUndefined = 1;
        public const byte TrustNever = 2;
        public const byte TrustMarginal = 3;
        public const int TrustFull = 4;
        /// <summary>
        /// Key flags are single bits that combine with OR.
        /// </summary>
        public const int KeyFlagCertify = 1;
        public const int KeyFlagSign = 2;
        public const int KeyFlagEncryptComms = 4;
        public const int KeyFlagEncryptStorage = 8;
        /// <summary>
        /// 12 is KeyFlagEncryptComms (4) OR KeyFlagEncryptStorage (8).
        /// </summary>
        public const int KeyFlagEncrypt = 12;
        public const int KeyFlagSplit = 0x10;
        public const int KeyFlagAuth = 0x20;
        /// <summary>
        /// KeyFlagGroup is bit 0x80; bit 0x40 has no name here.
        /// </summary>
        public const int KeyFlagGroup = 0x80;
        public const int FileModeBinary = 0x62;
        public const int FileModeText = 0x74;
        public const int FileModeUtf8 = 0x75;
        public const int FileModeLocal = 0x6c;
        public const int SelfSignedFlag = 4;
        public const int KeyServerFlag = 8;
        public const int MaxPreferredSymmetric = 20;
        /// <summary>
        /// 0x20000 is 131072 bytes, the block size of PacketInputBuffer, PacketOutputBuffer and the
        /// CompressedDataPacket FillBuffer read.
        /// </summary>
        public const int BufferSize128K = 0x20000;
        /// <summary>
        /// 0x180000 is 1572864 bytes, twelve times ChunkSize.
        /// </summary>
        public const int MaxRawDataSize = 0x180000;
        public const int DefaultKeyWidth = 0x11;
        public const int ChunkSize = 0x20000;
        /// <summary>
        /// Compression ids match the CompressedDataPacket algorithm byte: 0 keeps data as it is, 1
        /// to 3 pick the stream classes there, and 4 falls to the default branches.
        /// </summary>
        public const int CompressionNone = 0;
        public const int CompressionZip = 1;
        public const int CompressionZlib = 2;
        public const int CompressionBzip2 = 3;
        public const int CompressionReserved = 4;
        public const int MagicIdentifier = 11994318;
        public const int LiteralModeZero = 0;
        public const int LiteralModeOne = 1;
        public const int OptionZero = 0;
        public const int OptionOne = 1;
        public const int OptionTwo = 2;
        public const int OptionThree = 3;
        public const int StatusZero = 0;
        public const int StatusOne = 1;
        public const int StatusTwo = 2;
        public const int StatusThree = 3;
        public const int StatusThirtyTwo = 0x20;
        public const int ModeZero = 0;
        public const int ModeOne = 1;
        public const int ModeTwo = 2;
        public const int ModeThree = 3;
        public const int LevelZero = 0;
        public const int LevelOne = 1;
        public const int LevelTwo = 2;

        /// <summary>
        /// Instances carry no state, because every member is a constant or a static field.
        /// </summary>
        public PgpConstants()
        {
        }

        /// <summary>
        /// Shared default preference lists. UserIdentity copies PreferredCiphers, PreferredHashes
        /// and PreferredCompressions with fixed counts 7, 8 and 4, their current lengths, so those
        /// counts must change with the arrays. SignUserId also reads PreferredCiphers[0]. The
        /// arrays are static and writable, so a change made through them is seen by every caller.
        /// </summary>
        public static byte[] PreferredCiphers = new byte[] { 2, 8, 9, 10, 11, 1, 3 };
        public static byte[] PreferredPublicKeyTypes = new byte[] { 1, 0x10, 0x11 };
        public static byte[] PreferredHashes = new byte[] { 3, 2, 9, 8, 7, 4, 10, 1 };
        public static byte[] PreferredCompressions = new byte[] { 1, 2, 3, 0 };
    }
}
