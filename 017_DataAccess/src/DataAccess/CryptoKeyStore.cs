/*
 * Holds the key material and negotiated parameters for one secured connection: the version,
 * session and MAC keys, the peer and local certificates, sequence values, and two PageHandle
 * cipher slots for writing and reading. IsEnabled selects the side this object plays, and that
 * choice decides which slot gets the first or second block, which label and MAC table are used,
 * and which certificate signs or encrypts. KeyKind is taken from the write slot's current entry by
 * UpdateKeyKind and then picks the hash and key-derivation routines. RSA and DSA parameters are
 * read from the certificates on demand. A process-wide 512-bit RSA key is generated lazily and
 * used instead of the peer key when HasLargeRsaKey is true.
 */
using System;
using System.Security.Cryptography;

namespace DataAccess
{
    internal sealed class CryptoKeyStore
    {
        public short Version;
        public short Revision;
        public byte[] KeyData;
        public byte[] SessionKey;
        public byte[] Nonce;
        public byte[] MacKey;
        public Certificate PeerKey;
        /// <summary>
        /// Once setRSAPublicKey stores a value here, GetPublicRsaParameters returns it for any RSA
        /// certificate instead of reading that certificate's key.
        /// </summary>
        private RSAParameters serverPublicKey;
        public CipherTransform4 Handshake;
        public byte[] WriteKey;
        public byte[] ReadKey;
        public byte[] WriteIv;
        public byte[] ReadIv;
        public byte[] Secret;
        public byte[] Random;
        public int SendSequence;
        public byte[] Payload;
        public int ReceiveSequence;
        public bool IsAuthenticated;
        public int HeaderLength;
        /// <summary>
        /// Role switch that defaults to true and is read by the Process*Blocks methods, GetLabel,
        /// ComputeMac and GetRsaKeySize to swap read/write or local/peer choices.
        /// </summary>
        public bool IsEnabled = true;
        public bool IsClosed = false;
        public Certificate LocalKey = null;
        /// <summary>
        /// Stays 0 until UpdateKeyKind runs; ComputeHash, DecryptKeyBlock and SignData branch on
        /// values 0, 1 and 2.
        /// </summary>
        public int KeyKind = 0;
        private bool keysInitialized = false;
        public PageHandle WriteCipher = new PageHandle();
        public PageHandle ReadCipher = new PageHandle();
        /// <summary>
        /// Created once per process by GetSharedRsaParameters and shared by every instance; it
        /// includes the private components.
        /// </summary>
        private static RSAParameters sharedRsaParameters;
        private static readonly object sharedRsaLock = new object();
        private static bool sharedRsaGenerated = false;

        public CryptoKeyStore()
        {
        }

        public bool IsVersion768()
        {
            return Version == 768;
        }

        public bool IsAtLeastVersion769()
        {
            return Version >= 769;
        }

        public bool IsAtLeastVersion770()
        {
            return Version >= 770;
        }

        public bool IsVersion771()
        {
            return Version == 771;
        }

        public bool IsKnownVersion()
        {
            return IsSupportedVersion(Version);
        }

        /// <summary>
        /// Returns the current cache entry of the read slot when read is true, otherwise the
        /// current entry of the write slot.
        /// </summary>
        public CacheEntry SelectCipherState(bool read)
        {
            return read ? ReadCipher.Current : WriteCipher.Current;
        }

        public bool CanDecryptRecords()
        {
            return ReadCipher.IsDirty();
        }

        public bool CanEncryptRecords()
        {
            return WriteCipher.IsDirty();
        }

        public void setRSAPublicKey(RSAParameters value)
        {
            this.serverPublicKey = value;
            this.keysInitialized = true;
        }

        /// <summary>
        /// When Handshake is set, its length is returned. Otherwise, if no large RSA key is in
        /// play, the modulus of the local public key (IsEnabled) or the peer private key is
        /// measured, and any exception gives 0. A large key reports 512, the size of the shared
        /// key.
        /// </summary>
        public int GetRsaKeySize()
        {
            if (Handshake != null)
            {
                return Handshake.GetBitLength();
            }
            if (!HasLargeRsaKey())
            {
                try
                {
                    RSAParameters parameters = IsEnabled ? GetPublicRsaParameters(LocalKey) : GetPrivateRsaParameters(PeerKey);
                    return new BigNumber4(1, parameters.Modulus).GetBitCount();
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 512;
        }

        /// <summary>
        /// With IsEnabled true the pair goes to the read slot, otherwise to the write slot;
        /// ProcessReadBlocks does the reverse, so the two calls always fill opposite slots.
        /// </summary>
        public void ProcessWriteBlocks(byte[] first, byte[] second)
        {
            if (IsEnabled)
            {
                ReadCipher.WriteKeyValue(first, second);
            }
            else
            {
                WriteCipher.WriteKeyValue(first, second);
            }
        }

        public void ProcessReadBlocks(byte[] first, byte[] second)
        {
            if (IsEnabled)
            {
                WriteCipher.WriteKeyValue(first, second);
            }
            else
            {
                ReadCipher.WriteKeyValue(first, second);
            }
        }

        /// <summary>
        /// Crosses the pair by role: with IsEnabled true the write slot takes second and the read
        /// slot takes first; with false the assignment flips.
        /// </summary>
        public void ProcessCombinedBlocks(byte[] first, byte[] second)
        {
            if (IsEnabled)
            {
                WriteCipher.WriteData(second);
                ReadCipher.WriteData(first);
            }
            else
            {
                WriteCipher.WriteData(first);
                ReadCipher.WriteData(second);
            }
        }

        public void ProcessMacBlocks(byte[] first, byte[] second)
        {
            if (IsEnabled)
            {
                WriteCipher.WriteFooter(second);
                ReadCipher.WriteFooter(first);
            }
            else
            {
                WriteCipher.WriteFooter(first);
                ReadCipher.WriteFooter(second);
            }
        }

        /// <summary>
        /// Only these five values count as known; IsKnownVersion applies this to Version and
        /// SignData uses it to pick the hash and to skip length adjustment.
        /// </summary>
        public static bool IsSupportedVersion(short version)
        {
            return version == 772 || version == 32530 || version == 32531 || version == 32532 || version == 32533;
        }

        /// <summary>
        /// Must run before ComputeHash, DecryptKeyBlock or SignData rely on KeyKind, because the
        /// value comes from the write slot's current entry at the time of the call.
        /// </summary>
        public void UpdateKeyKind()
        {
            KeyKind = WriteCipher.Current.ShouldHandleMessage((int)Version);
        }

        public byte[] ComputeHash(byte[] data)
        {
            HashAlgorithm algorithm;
            // Any KeyKind other than 0, 1 or 2 raises ProtocolException 276 instead of falling
            // back to a default hash.
            switch (KeyKind)
            {
                case 0:
                    algorithm = CryptoHelper.CreateHashAlgorithmByName(ReturnValueCommand.DecodeTableEntry(1079442566, 17, 7, 7L));
                    break;
                case 1:
                    algorithm = CryptoHelper.CreateHashAlgorithm(ResponseParser.DecodeStringAlternate(4, 333546369, '{'));
                    break;
                case 2:
                    algorithm = CryptoHelper.CreateHashAlgorithm(nsoftware.IPWorks.ECertMgr.DecodeString(4, 8, 675225974));
                    break;
                default:
                    throw new ProtocolException(276, MelmeTro.core.ConnectionOption.DecodeString(1, 1116056014, 6));
            }
            return algorithm.ComputeHash(data);
        }

        /// <summary>
        /// Builds 64 bytes of 0x20, then a role-dependent block table, a zero byte and the hash of
        /// data, and hashes the result with an algorithm named from a sequence value. For example,
        /// with IsEnabled true and own true, BlockTableB is appended and ReceiveSequence names the
        /// hash.
        /// </summary>
        public byte[] ComputeMac(byte[] data, bool own)
        {
            byte[] transcriptHash = this.ComputeHash(data);
            ByteBuffer2 content = new ByteBuffer2();
            for (int i = 0; i < 64; i++)
            {
                content.WriteByte(32);
            }
            if (IsEnabled)
            {
                content.SetBytes(own ? ResourceTables.BlockTableB : ResourceTables.BlockTableA);
            }
            else
            {
                content.SetBytes(own ? ResourceTables.BlockTableA : ResourceTables.BlockTableB);
            }
            content.WriteByte(0);
            content.SetBytes(transcriptHash);
            string hashName = ResourceTables.FormatStatusText(own ? ReceiveSequence : SendSequence);
            return CryptoHelper.CreateHashAlgorithm(hashName).ComputeHash(content.ToArray());
        }

        /// <summary>
        /// own and IsEnabled are compared, so own true on the enabled side and own false on the
        /// other side pick the same table; Version 768 uses a separate pair of tables.
        /// </summary>
        public byte[] GetLabel(bool own)
        {
            bool matches = own == IsEnabled;
            if (IsVersion768())
            {
                return matches ? ResourceTables.OctonaryTable : ResourceTables.NonaryTable;
            }
            return matches ? ResourceTables.SecondaryTable : ResourceTables.TertiaryTable;
        }

        public CacheEntry2 CreateSessionState()
        {
            return new CacheEntry2(KeyData, SessionKey);
        }

        /// <summary>
        /// Copies version, session, MAC and certificate state but not the cipher slots, sequence
        /// values, IsEnabled or the read/write keys. Array fields are assigned by reference, so
        /// both objects then share the same arrays.
        /// </summary>
        public void CopyStateFrom(CryptoKeyStore other)
        {
            Nonce = other.Nonce;
            Revision = other.Revision;
            IsClosed = other.IsClosed;
            SessionKey = other.SessionKey;
            serverPublicKey = other.serverPublicKey;
            keysInitialized = other.keysInitialized;
            PeerKey = other.PeerKey;
            LocalKey = other.LocalKey;
            Version = other.Version;
            MacKey = other.MacKey;
            KeyData = other.KeyData;
            KeyKind = other.KeyKind;
        }

        /// <summary>
        /// Returns false unless the write slot's current entry is a text type. It returns true when
        /// there is no peer key, when the peer modulus is over 512 bits (1024 gives true, 512 gives
        /// false), or when reading the key throws CryptographicException; other exceptions
        /// propagate.
        /// </summary>
        public bool HasLargeRsaKey()
        {
            if (!WriteCipher.Current.IsTextType())
            {
                return false;
            }
            if (PeerKey == null)
            {
                return true;
            }
            try
            {
                RSAParameters parameters = GetPrivateRsaParameters(PeerKey);
                return new BigNumber4(1, parameters.Modulus).GetBitCount() > 512;
            }
            catch (CryptographicException)
            {
                return true;
            }
        }

        /// <summary>
        /// Double-checked lock: the flag is tested again inside the lock so concurrent first
        /// callers generate the key only once. ExportParameters(true) keeps the private parts
        /// needed by EncryptRsaKey.
        /// </summary>
        public static RSAParameters GetSharedRsaParameters()
        {
            if (!sharedRsaGenerated)
            {
                lock (sharedRsaLock)
                {
                    if (!sharedRsaGenerated)
                    {
                        RSA rsa = (RSA)CryptoHelper.CreateAsymmetricAlgorithm(nsoftware.IPWorks.ECertMgr.DecodeString(4, 2, 675227299));
                        CryptoHelper.ConfigureAsymmetric(rsa, 512);
                        sharedRsaParameters = rsa.ExportParameters(true);
                        sharedRsaGenerated = true;
                    }
                }
            }
            return sharedRsaParameters;
        }

        /// <summary>
        /// A non-empty prefix is placed before the seed; an empty prefix passes the seed unchanged
        /// to DecryptKeyBlock.
        /// </summary>
        public byte[] DecryptRsaPayload(byte[] secret, byte[] prefix, byte[] seed, int length)
        {
            byte[] combined = seed;
            if (prefix.Length > 0)
            {
                combined = ResourceTables.ConcatBytes(prefix, seed);
            }
            return this.DecryptKeyBlock(secret, combined, length);
        }

        /// <summary>
        /// Version 768 is checked first and overrides KeyKind; after that KeyKind 1 and 2 have
        /// their own routines, and 0 or any other value uses DecryptWithMac.
        /// </summary>
        public byte[] DecryptKeyBlock(byte[] secret, byte[] seed, int length)
        {
            if (IsVersion768())
            {
                return PbkdfHelper.DeriveKey(secret, seed, length);
            }
            if (KeyKind == 1)
            {
                return PbkdfHelper.EncryptBlocks(secret, seed, length);
            }
            if (KeyKind == 2)
            {
                return PbkdfHelper.DecryptBlocks(secret, seed, length);
            }
            return PbkdfHelper.DecryptWithMac(secret, seed, length);
        }

        /// <summary>
        /// Requires LocalKey to be an RSA certificate (type 1), else ProtocolException 278. The
        /// 16-bit length prefix is written only when Version is at least 769.
        /// </summary>
        public void WriteMessage(byte[] data, BinaryBuffer output)
        {
            Certificate key = LocalKey;
            if (key.GetKeyType() != 1)
            {
                throw new ProtocolException(278, StringResolver.DecodeString(5L, null, 994094683, 7));
            }
            byte[] encrypted = CryptoHelper.EncryptAsymmetric(this.GetPublicRsaParameters(key), data, false);
            int length = encrypted.Length;
            if (IsAtLeastVersion769())
            {
                output.WriteInt16(length);
            }
            // Because length equals encrypted.Length, the start offset is 0 and the whole
            // ciphertext is written.
            output.WriteRange(encrypted, encrypted.Length - length, length);
        }

        /// <summary>
        /// Requires PeerKey to be type 1. When HasLargeRsaKey is true, the shared 512-bit key is
        /// used instead of the certificate's own key, and one leading zero byte is dropped from the
        /// output.
        /// </summary>
        public byte[] EncryptRsaKey(byte[] data)
        {
            Certificate key = PeerKey;
            if (key.GetKeyType() != 1)
            {
                throw new ProtocolException(278, StringResolver.DecodeString(13L, null, 994094684, 0));
            }
            RSAParameters parameters = this.HasLargeRsaKey() ? GetSharedRsaParameters() : this.GetPrivateRsaParameters(key);
            return TrimLeadingZero(CryptoHelper.DecryptAsymmetric(parameters, data, false));
        }

        public bool VerifySignature(byte[] data, byte[] signature, string hashName)
        {
            return VerifySignatureWithKey(LocalKey, data, signature, hashName);
        }

        /// <summary>
        /// Type 1 keys verify with RSA and any other type goes to DSA, where GetPublicDsaParameters
        /// rejects anything but type 2.
        /// </summary>
        public bool VerifySignatureWithKey(Certificate key, byte[] data, byte[] signature, string hashName)
        {
            if (key.GetKeyType() == 1)
            {
                return CryptoHelper.VerifySignature(this.GetPublicRsaParameters(key), signature, data, hashName);
            }
            return CryptoHelper.VerifySignature(this.GetPublicDsaParameters(key), signature, data, hashName);
        }

        public byte[] SignData(byte[] data)
        {
            Certificate key = PeerKey;
            // For a non-RSA key the raw signature is split into a fixed 20-byte r and the rest as
            // s, then written as a sequence of two elements each tagged 2. A 40-byte signature
            // gives 20 and 20.
            if (key.GetKeyType() != 1)
            {
                byte[] dsaSignature = CryptoHelper.SignHashData(this.GetPrivateDsaParameters(key), data, ReturnValueCommand.DecodeTableEntry(1079448487, 3, 4, 13L));
                byte[] r = new byte[20];
                byte[] s = new byte[dsaSignature.Length - r.Length];
                TimeHelper.CopyBlock(dsaSignature, 0, r, 0, r.Length);
                TimeHelper.CopyBlock(dsaSignature, r.Length, s, 0, s.Length);
                ByteBuffer4 encoder = new ByteBuffer4();
                encoder.StartSequence();
                encoder.WriteTagged(r, 2);
                encoder.WriteTagged(s, 2);
                return encoder.ToArray();
            }

            RSAParameters parameters = this.GetPrivateRsaParameters(key);
            int modulusLength = parameters.Modulus.Length;
            string hashName;
            // Known versions name the hash from ReceiveSequence; others choose by KeyKind, where 0
            // and values other than 1 and 2 keep the first name.
            if (this.IsKnownVersion())
            {
                hashName = ResourceTables.FormatStatusText(ReceiveSequence);
            }
            else
            {
                hashName = ReturnValueCommand.DecodeTableEntry(1079442569, 23, 8, 2L);
                if (KeyKind == 1)
                {
                    hashName = ResponseParser.DecodeStringAlternate(3, 333546374, '`');
                }
                if (KeyKind == 2)
                {
                    hashName = nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675225974);
                }
            }
            byte[] signature = CryptoHelper.SignHashData(parameters, data, hashName);
            // For unknown versions the signature is padded or trimmed by one byte toward the
            // modulus length; with a 128-byte modulus, a 127-byte signature gains a leading zero
            // and a 129-byte one loses its first byte if that byte is zero.
            if (this.IsKnownVersion() || signature.Length == modulusLength)
            {
                return signature;
            }
            if (signature.Length >= modulusLength)
            {
                return TrimLeadingZero(signature);
            }
            return CryptoHelper.AddLeadingZero(signature);
        }

        /// <summary>
        /// Removes at most one zero byte, so {0,0,5} becomes {0,5}. An empty array fails on
        /// data[0].
        /// </summary>
        public static byte[] TrimLeadingZero(byte[] data)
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
        /// Modulus and D are always filled. Exponent and the CRT values are added only when the
        /// private key is also an IFullNode, otherwise they stay null.
        /// </summary>
        private RSAParameters GetPrivateRsaParameters(Certificate key)
        {
            if (key == null)
            {
                throw new ProtocolException(278, MelmeTro.core.MIMEPart.ResolveString(null, 4, '\u0012', 278934307));
            }
            RSAParameters parameters = default(RSAParameters);
            IChildLinked privateKey = (IChildLinked)key.GetPrivateKey();
            parameters.Modulus = this.ToUnsignedBytes(privateKey.GetSibling());
            parameters.D = this.ToUnsignedBytes(privateKey.GetChildLink());
            IFullNode fullKey = privateKey as IFullNode;
            if (fullKey != null)
            {
                parameters.Exponent = this.ToUnsignedBytes(fullKey.GetFullA());
                parameters.P = this.ToUnsignedBytes(fullKey.GetFullB());
                parameters.Q = this.ToUnsignedBytes(fullKey.GetFullC());
                parameters.DP = this.ToUnsignedBytes(fullKey.GetFullD());
                parameters.DQ = this.ToUnsignedBytes(fullKey.GetFullE());
                parameters.InverseQ = this.ToUnsignedBytes(fullKey.GetFullF());
            }
            return parameters;
        }

        /// <summary>
        /// The null and type checks run before the stored override, so a setRSAPublicKey value is
        /// never returned for a missing or non-RSA certificate. A null public key yields empty
        /// parameters.
        /// </summary>
        private RSAParameters GetPublicRsaParameters(Certificate key)
        {
            if (key == null || key.GetKeyType() != 1)
            {
                throw new ProtocolException(278, MelmeTro.core.ConnectionOption.DecodeString(14, 1116056044, 3));
            }
            if (keysInitialized)
            {
                return serverPublicKey;
            }
            INodeLinked publicKey = (INodeLinked)key.GetAsymmetricKey();
            RSAParameters parameters = default(RSAParameters);
            if (publicKey != null)
            {
                parameters.Modulus = this.ToUnsignedBytes(publicKey.GetSibling());
                parameters.Exponent = this.ToUnsignedBytes(publicKey.GetNodeLink());
            }
            return parameters;
        }

        private DSAParameters GetPrivateDsaParameters(Certificate key)
        {
            if (key == null)
            {
                throw new ProtocolException(278, MelmeTro.core.MIMEPart.ResolveString(null, 3, 'Á', 278934308));
            }
            // If the private key is null, X and the domain values stay unset; note that G comes
            // from NodeC and Q from NodeB.
            IComposite privateKey = (IComposite)key.GetPrivateKey();
            DSAParameters parameters = default(DSAParameters);
            object domain = null;
            if (privateKey != null)
            {
                parameters.X = this.ToUnsignedBytes(privateKey.GetComposite());
                domain = privateKey.GetParent();
            }
            INodeCollection domainParameters = domain as INodeCollection;
            if (domainParameters != null)
            {
                parameters.P = this.ToUnsignedBytes(domainParameters.GetNodeA());
                parameters.G = this.ToUnsignedBytes(domainParameters.GetNodeC());
                parameters.Q = this.ToUnsignedBytes(domainParameters.GetNodeB());
            }
            return parameters;
        }

        /// <summary>
        /// Only type 2 certificates are accepted; P, G and Q are filled only when the public key's
        /// parent is an INodeCollection.
        /// </summary>
        private DSAParameters GetPublicDsaParameters(Certificate key)
        {
            if (key == null || key.GetKeyType() != 2)
            {
                throw new ProtocolException(278, DaemonDataSourceFactory.ResolveName('±', 3, 1485170386, typeof(NullCriteriaFormulaRewriter)));
            }
            ICompositeWriter publicKey = (ICompositeWriter)key.GetAsymmetricKey();
            DSAParameters parameters = default(DSAParameters);
            if (publicKey != null)
            {
                parameters.Y = this.ToUnsignedBytes(publicKey.GetCompositeWriter());
                INodeCollection domainParameters = publicKey.GetParent() as INodeCollection;
                if (domainParameters != null)
                {
                    parameters.P = this.ToUnsignedBytes(domainParameters.GetNodeA());
                    parameters.G = this.ToUnsignedBytes(domainParameters.GetNodeC());
                    parameters.Q = this.ToUnsignedBytes(domainParameters.GetNodeB());
                }
            }
            return parameters;
        }

        /// <summary>
        /// Null maps to null; otherwise the value is rebuilt with sign 1 and one leading zero byte,
        /// if present, is removed, as the RSA and DSA parameter fields take.
        /// </summary>
        private byte[] ToUnsignedBytes(BigNumber4 value)
        {
            if (value == null)
            {
                return null;
            }
            return TrimLeadingZero(new BigNumber4(1, value.GetBytes()).GetBytes());
        }
    }
}
