/*
 * Holds the per-connection state of a TLS handshake (negotiated version, session id, secrets, key
 * pairs and the read and write cipher transforms) and does the key and signature work on it.
 * IsInitialized acts as a role flag: the cipher key and IV setters, SelectKeyBlock and ComputeMac
 * each pick the opposite side depending on it. SecurityLevel, set by UpdateSecurityLevel from the
 * read cipher and the version, picks the hash in ComputeFinishedHash and the derivation routine in
 * DecryptWithMode. RSA key material comes from the ConnectionDescriptor keys, from a value stored
 * by SetRsaParameters, or from one 512-bit temporary key that every instance shares.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class TlsSessionState
    {
        /// <summary>
        /// Role flag, true by default. When true, the write side gets the client-named keys and IVs
        /// and the read side gets the server-named ones; when false the pairing flips.
        /// </summary>
        public bool IsInitialized;
        public bool IsResumed;
        /// <summary>
        /// Wire version: 768 (0x0300) is SSL 3.0, and 769 to 772 run from TLS 1.0 to TLS 1.3, as
        /// the Is* checks below compare.
        /// </summary>
        public short ProtocolVersion;
        public short CompressionMethod;
        public byte[] SessionId;
        public byte[] WriteKeyMaterial;
        public byte[] MacSecret;
        public byte[] PreMasterSecret;
        public ConnectionDescriptor LocalPublicKey;
        /// <summary>
        /// Set by UpdateSecurityLevel. The values 0, 1 and 2 choose the hash and the derivation
        /// routine; ComputeFinishedHash throws on any other value.
        /// </summary>
        public int SecurityLevel;
        public ConnectionDescriptor PeerPublicKey;
        /// <summary>
        /// Override for the local RSA public key. It is only returned once rsaParametersState.IsSet
        /// is true.
        /// </summary>
        private RSAParameters rsaParameters;
        public BlockHashBase KeyExchange;
        public HashTransform ReadCipher;
        public HashTransform WriteCipher;
        public byte[] ClientRandom;
        public byte[] ServerRandom;
        // The traffic keys and IVs of the two key blocks HandshakeSession.WriteHandshake derives.
        public byte[] FirstTrafficKey;
        public byte[] FirstTrafficIv;
        public byte[] SecondTrafficKey;
        public byte[] SecondTrafficIv;
        // The TLS 1.3 exporter master secret, derived beside the traffic keys (nothing reads it).
        public byte[] ExporterMasterSecret;
        /// <summary>
        /// Used as a signature scheme code: CodeToName turns it into a hash name in ComputeMac, and
        /// IsRsaPssScheme tests it for verification.
        /// </summary>
        public int ClientMacLength;
        public byte[] FinishedLabel;
        /// <summary>
        /// Signature scheme code for the signing and MAC side, read by ComputeMac,
        /// ExtractSignedPayload and IsRsaPssScheme.
        /// </summary>
        public int ServerMacLength;
        public bool IsExtendedMasterSecret;
        public bool CertificateRequested;
        public bool KeyExchangeReceived;
        public int NamedGroup;
        public int HandshakeMessageCount;
        public byte[] HandshakeHash;
        /// <summary>
        /// One 512-bit RSA key pair, private parts included, created lazily by LoadRsaParameters
        /// and shared by all instances.
        /// </summary>
        private static RSAParameters temporaryRsaParameters;
        private static object temporaryRsaLock;
        private static bool temporaryRsaCreated;
        private FormatterStateHolder.ConnectionStateFlags rsaParametersState;

        public bool IsSsl3()
        {
            return ProtocolVersion == 768;
        }

        public bool IsTls10OrLater()
        {
            // True for 769 and every higher value, TLS 1.3 (772) included.
            return ProtocolVersion >= 769;
        }

        public bool IsTls11OrLater()
        {
            return ProtocolVersion >= 770;
        }

        public bool IsTls12()
        {
            return ProtocolVersion == 771;
        }

        public bool IsTls13()
        {
            return IsTls13Version(ProtocolVersion);
        }

        /// <summary>
        /// true selects the write cipher's inner context, false the read cipher's.
        /// </summary>
        public CryptoContext2 SelectCipherKey(bool useWriteCipher)
        {
            return useWriteCipher ? WriteCipher.Inner : ReadCipher.Inner;
        }

        public bool IsWriteCipherReady()
        {
            return WriteCipher.IsFinished();
        }

        public bool IsReadCipherReady()
        {
            return ReadCipher.IsFinished();
        }

        public void SetRsaParameters(RSAParameters parameters)
        {
            rsaParameters = parameters;
            rsaParametersState.IsSet = true;
        }

        /// <summary>
        /// Gives the key exchange object's bit length if there is one, else 512 when HasValidRsaKey
        /// holds. Otherwise it gives the modulus bit length of the local key (role true) or the
        /// peer key (role false). Any exception on the way, such as a key of the wrong type, gives
        /// 0.
        /// </summary>
        public int GetKeyExchangeSize()
        {
            if (KeyExchange != null)
            {
                return KeyExchange.GetBitLength();
            }
            if (HasValidRsaKey())
            {
                return 512;
            }
            try
            {
                RSAParameters parameters = IsInitialized ? GetPublicRsaParameters(LocalPublicKey) : GetPrivateRsaParameters(PeerPublicKey);
                return new BigNumber(1, parameters.Modulus).BitLength();
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Mirror of InitializeCiphers: the same key and IV go to the write cipher when
        /// IsInitialized is true and to the read cipher when it is false.
        /// </summary>
        public void ReinitializeCiphers(byte[] key, byte[] iv)
        {
            if (IsInitialized)
            {
                WriteCipher.WriteBlock(key, iv);
            }
            else
            {
                ReadCipher.WriteBlock(key, iv);
            }
        }

        /// <summary>
        /// Opposite side from ReinitializeCiphers, so calling both with their own key and IV sets
        /// up each direction once.
        /// </summary>
        public void InitializeCiphers(byte[] key, byte[] iv)
        {
            if (IsInitialized)
            {
                ReadCipher.WriteBlock(key, iv);
            }
            else
            {
                WriteCipher.WriteBlock(key, iv);
            }
        }

        /// <summary>
        /// With IsInitialized true, read takes serverKey and write takes clientKey. With it false,
        /// read takes clientKey and write takes serverKey.
        /// </summary>
        public void SwapCipherKeys(byte[] clientKey, byte[] serverKey)
        {
            if (IsInitialized)
            {
                ReadCipher.Write(serverKey);
                WriteCipher.Write(clientKey);
            }
            else
            {
                ReadCipher.Write(clientKey);
                WriteCipher.Write(serverKey);
            }
        }

        /// <summary>
        /// Same pairing as SwapCipherKeys, so a key and its IV always land on the same cipher.
        /// </summary>
        public void SetCipherIvs(byte[] clientIv, byte[] serverIv)
        {
            if (IsInitialized)
            {
                ReadCipher.Read(serverIv);
                WriteCipher.Read(clientIv);
            }
            else
            {
                ReadCipher.Read(clientIv);
                WriteCipher.Read(serverIv);
            }
        }

        public static bool IsTls13Version(int version)
        {
            return version == 772;
        }

        public void UpdateSecurityLevel()
        {
            // Derives the level from the read cipher's inner context and the version, so the read
            // cipher must be set up before this call.
            SecurityLevel = ReadCipher.Inner.MapStatusCode((int)ProtocolVersion);
        }

        /// <summary>
        /// Hashes data with one of three hash algorithms chosen by SecurityLevel. Any level other
        /// than 0, 1 or 2 throws AppException 276.
        /// </summary>
        public byte[] ComputeFinishedHash(byte[] data)
        {
            switch (SecurityLevel)
            {
                case 0:
                    return CryptoHelpers.CreateHashNamed(ReturnValueCommand.DecodeTableEntry(1079442561, 5, 0, 13L)).ComputeHash(data);
                case 1:
                    return CryptoHelpers.CreateHash(ResponseParser.DecodeStringAlternate(6, 333546371, 'j')).ComputeHash(data);
                case 2:
                    return CryptoHelpers.CreateHash(nsoftware.IPWorks.ECertMgr.DecodeString(15, 4, 675225978)).ComputeHash(data);
                default:
                    throw new AppException(276, MelmeTro.core.ConnectionOption.DecodeString(5, 1116056009, 1));
            }
        }

        /// <summary>
        /// Builds the layout of TLS 1.3 CertificateVerify content: 64 bytes of 0x20, a context
        /// table chosen by role and direction, one 0x00 byte, then the SecurityLevel hash of data.
        /// The whole buffer is hashed again with the hash named by the scheme code.
        /// </summary>
        public byte[] ComputeMac(byte[] data, bool forSigning)
        {
            byte[] hash = ComputeFinishedHash(data);
            ByteBuffer7 buffer = new ByteBuffer7();
            for (int i = 0; i < 64; i++)
            {
                buffer.WriteByte((byte)32);
            }
            // The role flag and forSigning together pick the table. Role true with signing, or
            // role false with verifying, both use BlockTableI, so the two peers agree on each
            // direction.
            if (IsInitialized)
            {
                if (forSigning)
                {
                    buffer.WriteBuffer(CipherTables.BlockTableI);
                }
                else
                {
                    buffer.WriteBuffer(CipherTables.BlockTableH);
                }
            }
            else
            {
                if (forSigning)
                {
                    buffer.WriteBuffer(CipherTables.BlockTableH);
                }
                else
                {
                    buffer.WriteBuffer(CipherTables.BlockTableI);
                }
            }
            buffer.WriteByte((byte)0);
            buffer.WriteBuffer(hash);
            // Signing uses the server-side scheme code and verifying uses the client-side one.
            int scheme = forSigning ? ServerMacLength : ClientMacLength;
            string hashName = (string)(object)CipherTables.CodeToName(scheme);
            return CryptoHelpers.CreateHash(hashName).ComputeHash(buffer.ToArray());
        }

        /// <summary>
        /// Picks one of two label tables for the sender or the receiver, with its own pair for SSL
        /// 3.0. Flipping IsInitialized swaps the result, so both ends select matching blocks.
        /// </summary>
        public byte[] SelectKeyBlock(bool sender)
        {
            if (sender)
            {
                if (IsSsl3())
                {
                    return IsInitialized ? CipherTables.KeyMaterialI : CipherTables.KeyMaterialJ;
                }
                return IsInitialized ? CipherTables.KeyMaterialC : CipherTables.KeyMaterialD;
            }
            if (IsSsl3())
            {
                return IsInitialized ? CipherTables.KeyMaterialJ : CipherTables.KeyMaterialI;
            }
            return IsInitialized ? CipherTables.KeyMaterialD : CipherTables.KeyMaterialC;
        }

        public ChallengeToken CreateCipherStream()
        {
            return new ChallengeToken(SessionId, WriteKeyMaterial);
        }

        /// <summary>
        /// Copies only the session-level fields, for example when reusing a session. Ciphers,
        /// randoms, traffic keys, handshake counters and KeyExchange are left as they are. Arrays
        /// and keys are shared by reference, not duplicated.
        /// </summary>
        public void CopyFrom(TlsSessionState other)
        {
            MacSecret = other.MacSecret;
            CompressionMethod = other.CompressionMethod;
            IsResumed = other.IsResumed;
            WriteKeyMaterial = other.WriteKeyMaterial;
            rsaParameters = other.rsaParameters;
            rsaParametersState.IsSet = other.rsaParametersState.IsSet;
            PeerPublicKey = other.PeerPublicKey;
            LocalPublicKey = other.LocalPublicKey;
            ProtocolVersion = other.ProtocolVersion;
            PreMasterSecret = other.PreMasterSecret;
            SessionId = other.SessionId;
            SecurityLevel = other.SecurityLevel;
        }

        /// <summary>
        /// Returns false until the read cipher's inner context is finalized. After that it returns
        /// true when there is no peer key, when the peer modulus is longer than 512 bits, or when
        /// reading the peer key throws CryptographicException. It returns false for a modulus of
        /// 512 bits or less.
        /// </summary>
        public bool HasValidRsaKey()
        {
            if (!ReadCipher.Inner.IsFinalized())
            {
                return false;
            }
            if (PeerPublicKey == null)
            {
                return true;
            }
            try
            {
                RSAParameters parameters = GetPrivateRsaParameters(PeerPublicKey);
                return new BigNumber(1, parameters.Modulus).BitLength() > 512;
            }
            catch (CryptographicException)
            {
                return true;
            }
        }

        /// <summary>
        /// Double-checked lock: the flag is tested again inside the lock, so concurrent first
        /// callers generate the key only once. The flag is set only after the parameters are
        /// stored.
        /// </summary>
        public static RSAParameters LoadRsaParameters()
        {
            if (!temporaryRsaCreated)
            {
                lock (temporaryRsaLock)
                {
                    if (!temporaryRsaCreated)
                    {
                        RSA rsa = (RSA)CryptoHelpers.CreateAsymmetric(nsoftware.IPWorks.ECertMgr.DecodeString(10, 6, 675227303));
                        CryptoHelpers.ApplyAsymmetricSize(rsa, 512);
                        // Exports with private parts, since DecryptPreMasterSecret decrypts with
                        // this key.
                        temporaryRsaParameters = rsa.ExportParameters(true);
                        temporaryRsaCreated = true;
                    }
                }
            }
            return temporaryRsaParameters;
        }

        /// <summary>
        /// An empty label leaves the seed as it is; otherwise the label is prepended. For example,
        /// a 13-byte label and a 64-byte seed give a 77-byte input.
        /// </summary>
        public byte[] DecryptKeyBlock(byte[] secret, byte[] label, byte[] seed, int length)
        {
            byte[] input = seed;
            if (label.Length > 0)
            {
                input = CipherTables.ConcatBytes(label, seed);
            }
            return DecryptWithMode(secret, input, length);
        }

        /// <summary>
        /// SSL 3.0 is checked first, whatever SecurityLevel is. Then level 1 and level 2 each have
        /// their own routine, and level 0 or any other value falls through to the last routine.
        /// </summary>
        public byte[] DecryptWithMode(byte[] secret, byte[] seed, int length)
        {
            if (IsSsl3())
            {
                return CryptoHelper2.DeriveKeyBytes(secret, seed, length);
            }
            if (SecurityLevel == 1)
            {
                return CryptoHelper2.ComputeHashBytes(secret, seed, length);
            }
            if (SecurityLevel == 2)
            {
                return CryptoHelper2.ComputeKeyedHashBytes(secret, seed, length);
            }
            return CryptoHelper2.XorCipherBlocks(secret, seed, length);
        }

        /// <summary>
        /// Encrypts data with the local RSA public key, which must be of type 1 or AppException 278
        /// is thrown. From TLS 1.0 on, the ciphertext is prefixed with a 16-bit length; SSL 3.0
        /// writes it bare.
        /// </summary>
        public void WriteEncryptedPayload(byte[] data, ByteBuffer3 output)
        {
            if (LocalPublicKey.GetKeyType() != 1)
            {
                throw new AppException(278, StringResolver.DecodeString(11L, null, 994094681, 5));
            }
            byte[] encrypted = (byte[])(object)CryptoHelpers.EncryptDsa(GetPublicRsaParameters(LocalPublicKey), data, false);
            int length = encrypted.Length;
            if (IsTls10OrLater())
            {
                output.WriteInt16(length);
            }
            // The offset encrypted.Length - length is always 0, so the whole ciphertext is
            // written. For example, a 128-byte result writes 0x0080 and then 128 bytes under TLS.
            output.WriteRange(encrypted, encrypted.Length - length, length);
        }

        /// <summary>
        /// Requires an RSA peer key. It decrypts with the shared temporary key when HasValidRsaKey
        /// holds, and with the peer's private parameters otherwise, then strips one leading zero
        /// byte.
        /// </summary>
        public byte[] DecryptPreMasterSecret(byte[] data)
        {
            if (PeerPublicKey.GetKeyType() != 1)
            {
                throw new AppException(278, StringResolver.DecodeString(2L, null, 994094681, 5));
            }
            RSAParameters parameters = HasValidRsaKey() ? LoadRsaParameters() : GetPrivateRsaParameters(PeerPublicKey);
            return RemoveLeadingZero(CryptoHelpers.EncryptDsaAlt(parameters, data, false));
        }

        public bool VerifySignature(byte[] data, byte[] signature, string hashName)
        {
            return VerifySignatureWithKey(LocalPublicKey, data, signature, hashName);
        }

        /// <summary>
        /// The key type picks the algorithm: 1 is RSA (PSS only for a TLS 1.3 PSS scheme in
        /// ClientMacLength), 3 is ECDSA, and any other type goes to DSA, whose parameter reader
        /// throws unless the type is 2.
        /// </summary>
        public bool VerifySignatureWithKey(ConnectionDescriptor key, byte[] data, byte[] signature, string hashName)
        {
            if (key.GetKeyType() == 1)
            {
                return CryptoHelpers.VerifyCore(GetPublicRsaParameters(key), signature, data, hashName, IsRsaPssScheme(ClientMacLength), hashName, -1);
            }
            if (key.GetKeyType() == 3)
            {
                return CryptoHelpers.VerifySignature(GetEcdsaKey(key), signature, data, hashName);
            }
            return CryptoHelpers.VerifySignature(GetPublicDsaParameters(key), signature, data, hashName);
        }

        /// <summary>
        /// Produces a signature over data with the private material held in PeerPublicKey. For RSA
        /// and ECDSA, the hash comes from SecurityLevel, and under TLS 1.3 it is replaced by the
        /// name of ServerMacLength.
        /// </summary>
        public byte[] ExtractSignedPayload(byte[] data)
        {
            ConnectionDescriptor key = PeerPublicKey;
            string hashName;
            if (key.GetKeyType() == 1)
            {
                hashName = ReturnValueCommand.DecodeTableEntry(1079442565, 24, 4, 15L);
                if (SecurityLevel == 1)
                {
                    hashName = ResponseParser.DecodeStringAlternate(1, 333546372, '1');
                }
                if (SecurityLevel == 2)
                {
                    hashName = nsoftware.IPWorks.ECertMgr.DecodeString(3, 8, 675225974);
                }
                RSAParameters parameters = GetPrivateRsaParameters(key);
                if (IsTls13())
                {
                    hashName = CipherTables.CodeToName(ServerMacLength);
                }
                return (byte[])(object)CryptoHelpers.EncryptRsaData(parameters, data, hashName, IsRsaPssScheme(ServerMacLength));
            }
            if (key.GetKeyType() == 3)
            {
                hashName = ReturnValueCommand.DecodeTableEntry(1079442566, 4, 7, 15L);
                if (SecurityLevel == 1)
                {
                    hashName = ResponseParser.DecodeStringAlternate(6, 333546371, 'M');
                }
                if (SecurityLevel == 2)
                {
                    hashName = nsoftware.IPWorks.ECertMgr.DecodeString(15, 4, 675225978);
                }
                if (IsTls13())
                {
                    hashName = CipherTables.CodeToName(ServerMacLength);
                }
                return (byte[])(object)CryptoHelpers.EncryptRsaDataFull(GetEcdsaKey(key), data, hashName, false, null, 0, true);
            }
            // The DSA result is split into a 20-byte r and the rest as s, then written as a
            // sequence of two elements with tag 2 (DER INTEGER). For example, a 40-byte result
            // gives two 20-byte integers. A result shorter than 20 bytes throws when s is
            // allocated.
            byte[] signature = (byte[])(object)CryptoHelpers.SignWithPlain(GetPrivateDsaParameters(key), data, ReturnValueCommand.DecodeTableEntry(1079448482, 13, 1, 12L));
            byte[] r = new byte[20];
            byte[] s = new byte[signature.Length - r.Length];
            TimeHelper.CopyBlock(signature, 0, r, 0, r.Length);
            TimeHelper.CopyBlock(signature, r.Length, s, 0, s.Length);
            ByteBuffer4 encoder = new ByteBuffer4();
            encoder.StartSequence();
            encoder.WriteElement(r, 2);
            encoder.WriteElement(s, 2);
            return encoder.ToArray();
        }

        /// <summary>
        /// Strips at most one leading zero byte. For example, {0x00, 0x00, 0x05} becomes {0x00,
        /// 0x05}. An empty array throws on the index.
        /// </summary>
        public static byte[] RemoveLeadingZero(byte[] data)
        {
            if (data[0] == 0)
            {
                byte[] trimmed = new byte[data.Length - 1];
                TimeHelper.CopyBlock(data, 1, trimmed, 0, trimmed.Length);
                return trimmed;
            }
            return data;
        }

        /// <summary>
        /// Always fills Modulus and D. The public exponent and the CRT parts (P, Q, DP, DQ,
        /// InverseQ) are filled only when the reader also implements IRecordSetSource. A null key
        /// throws AppException 278.
        /// </summary>
        private RSAParameters GetPrivateRsaParameters(ConnectionDescriptor key)
        {
            if (key == null)
            {
                throw new AppException(278, MelmeTro.core.MIMEPart.DecodeString(null, 1, 'Î', 278934310));
            }
            RSAParameters parameters = default(RSAParameters);
            IBlockStreamReader reader = (IBlockStreamReader)key.GetRecordSet();
            parameters.Modulus = ToUnsignedBytes(reader.GetHeaderSource());
            parameters.D = ToUnsignedBytes(reader.GetStreamSource());
            if (reader is IRecordSetSource)
            {
                IRecordSetSource source = (IRecordSetSource)reader;
                parameters.Exponent = ToUnsignedBytes(source.GetRecordSetA());
                parameters.P = ToUnsignedBytes(source.GetRecordSetB());
                parameters.Q = ToUnsignedBytes(source.GetRecordSetC());
                parameters.DP = ToUnsignedBytes(source.GetRecordSetD());
                parameters.DQ = ToUnsignedBytes(source.GetRecordSetE());
                parameters.InverseQ = ToUnsignedBytes(source.GetRecordSetF());
            }
            return parameters;
        }

        /// <summary>
        /// Accepts only a non-null key of type 1. Once SetRsaParameters has run, the stored
        /// parameters are returned whatever key is passed.
        /// </summary>
        private RSAParameters GetPublicRsaParameters(ConnectionDescriptor key)
        {
            if (key == null || key.GetKeyType() != 1)
            {
                throw new AppException(278, MelmeTro.core.ConnectionOption.DecodeString(13, 1116056044, 3));
            }
            if (rsaParametersState.IsSet)
            {
                return rsaParameters;
            }
            IDataBlockReader reader = (IDataBlockReader)key.GetRecord();
            RSAParameters parameters = default(RSAParameters);
            // With no record, Modulus and Exponent stay null.
            if (reader != null)
            {
                parameters.Modulus = ToUnsignedBytes(reader.GetHeaderSource());
                parameters.Exponent = ToUnsignedBytes(reader.GetBlockSource());
            }
            return parameters;
        }

        /// <summary>
        /// X comes from the writer, and P, G and Q come from its cursor. A missing writer or cursor
        /// leaves those members null.
        /// </summary>
        private DSAParameters GetPrivateDsaParameters(ConnectionDescriptor key)
        {
            if (key == null)
            {
                throw new AppException(278, MelmeTro.core.MIMEPart.DecodeString(null, 0, '\u0016', 278934311));
            }
            IRecordSetWriter writer = (IRecordSetWriter)key.GetRecordSet();
            DSAParameters parameters = default(DSAParameters);
            IRecordSetCursor cursor = null;
            if (writer != null)
            {
                parameters.X = ToUnsignedBytes(writer.GetWriterSet());
                cursor = writer.GetCursor();
            }
            if (cursor != null)
            {
                parameters.P = ToUnsignedBytes(cursor.GetFirstRecordSet());
                parameters.G = ToUnsignedBytes(cursor.GetPreviousRecordSet());
                parameters.Q = ToUnsignedBytes(cursor.GetNextRecordSet());
            }
            return parameters;
        }

        /// <summary>
        /// Same as the private reader, but it reads Y, requires key type 2 and reads from GetRecord
        /// instead of GetRecordSet.
        /// </summary>
        private DSAParameters GetPublicDsaParameters(ConnectionDescriptor key)
        {
            if (key == null || key.GetKeyType() != 2)
            {
                throw new AppException(278, DaemonDataSourceFactory.ResolveName('ä', 1, 1485170384, typeof(TimedLoader)));
            }
            IRecordSetReader reader = (IRecordSetReader)key.GetRecord();
            DSAParameters parameters = default(DSAParameters);
            IRecordSetCursor cursor = null;
            if (reader != null)
            {
                parameters.Y = ToUnsignedBytes(reader.GetReaderSet());
                cursor = reader.GetCursor();
            }
            if (cursor != null)
            {
                parameters.P = ToUnsignedBytes(cursor.GetFirstRecordSet());
                parameters.G = ToUnsignedBytes(cursor.GetPreviousRecordSet());
                parameters.Q = ToUnsignedBytes(cursor.GetNextRecordSet());
            }
            return parameters;
        }

        private CipherTransform2 GetEcdsaKey(ConnectionDescriptor key)
        {
            return (CipherTransform2)KeyExporter.BuildCertificateData(key);
        }

        /// <summary>
        /// Null passes through. Otherwise the value goes through a positive-sign BigNumber, and the
        /// one zero sign byte that its big-endian form may add is stripped.
        /// </summary>
        private byte[] ToUnsignedBytes(BigNumber value)
        {
            if (value == null)
            {
                return null;
            }
            return RemoveLeadingZero(new BigNumber(1, value.ToByteArray()).ToByteArray());
        }

        /// <summary>
        /// Only TLS 1.3 counts. 2052, 2053 and 2054 (0x0804 to 0x0806) are the TLS 1.3 rsa_pss_rsae
        /// scheme codes.
        /// </summary>
        private bool IsRsaPssScheme(int scheme)
        {
            if (!IsTls13())
            {
                return false;
            }
            return scheme == 2052 || scheme == 2053 || scheme == 2054;
        }

        public TlsSessionState()
        {
            // The flags holder must exist before IsSet is assigned below and before any
            // GetPublicRsaParameters call.
            rsaParametersState = new FormatterStateHolder.ConnectionStateFlags();
            IsInitialized = true;
            IsResumed = false;
            LocalPublicKey = null;
            SecurityLevel = 0;
            rsaParametersState.IsSet = false;
            ReadCipher = new HashTransform();
            WriteCipher = new HashTransform();
        }

        static TlsSessionState()
        {
            QueryNormalizer2.RegisterResourceResolver();
            // Creates the lock that LoadRsaParameters takes before any instance can call it.
            temporaryRsaLock = new object();
            temporaryRsaCreated = false;
        }
    }
}
