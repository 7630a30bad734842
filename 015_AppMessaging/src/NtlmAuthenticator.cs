/*
 * Builds client-side NTLM negotiate and authenticate tokens, derives the signing and sealing keys
 * that follow from the negotiated flags, and decrypts sealed messages with an RC4 stream.
 * GenerateToken is the entry point: an empty input token starts a fresh log and yields a negotiate
 * message, a non-empty one is parsed as the server challenge and answered with an authenticate
 * message, and on the server side an empty token is returned. negotiatedFlags is shared state:
 * CreateNegotiateMessage sets it, CreateAuthenticateMessage replaces it with the server's flags,
 * and the key helpers read it, so keys exist only after a challenge has been processed.
 * UnsealMessage lazily builds one cached RC4 decryptor per direction, so sealed messages must
 * arrive in send order. LogToken writes a readable dump of NTLM, SPNEGO and Kerberos tokens into
 * the text log.
 */
using System;

namespace App.Messaging
{
    /// <summary>
    /// Holds the credentials, flags and derived keys of one exchange; the authenticate round reads
    /// the charset and workstation left behind by the negotiate round, so both rounds must go
    /// through the same instance.
    /// </summary>
    internal sealed class NtlmAuthenticator : EmptyArrays
    {
        /// <summary>
        /// Every message starts with this signature; the builders and parsers below spell the same
        /// literal instead of using the constant.
        /// </summary>
        private const string Signature = "NTLMSSP";
        /// <summary>
        /// Message type numbers that follow the signature; the code writes and tests the literals
        /// 1, 2 and 3 rather than these names.
        /// </summary>
        private const int TypeNegotiate = 1;
        private const int TypeChallenge = 2;
        private const int TypeAuthenticate = 3;
        /// <summary>
        /// One bit per constant of the 32-bit flags field, highest first; the top bit does not fit
        /// a positive int and lives in Negotiate56Flag at the end. Several methods test bits by
        /// literal value, e.g. 524288 for NegotiateExtendedSessionSecurity and 48 for NegotiateSign
        /// | NegotiateSeal.
        /// </summary>
        private const int NegotiateKeyExchange = 1073741824;
        private const int Negotiate128 = 536870912;
        private const int Reserved1 = 268435456;
        private const int Reserved2 = 134217728;
        private const int Reserved3 = 67108864;
        private const int NegotiateVersion = 33554432;
        private const int Reserved4 = 16777216;
        private const int NegotiateTargetInfo = 8388608;
        private const int RequestNonNtSessionKey = 4194304;
        private const int NegotiateIdentify = 2097152;
        private const int Reserved5 = 1048576;
        private const int NegotiateExtendedSessionSecurity = 524288;
        private const int TargetTypeShare = 262144;
        private const int TargetTypeServer = 131072;
        private const int TargetTypeDomain = 65536;
        private const int NegotiateAlwaysSign = 32768;
        private const int NegotiateLocalCall = 16384;
        private const int NegotiateWorkstationSupplied = 8192;
        private const int NegotiateDomainSupplied = 4096;
        private const int NegotiateAnonymous = 2048;
        private const int Reserved6 = 1024;
        private const int NegotiateNtlm = 512;
        private const int Reserved7 = 256;
        private const int NegotiateLmKey = 128;
        private const int NegotiateDatagram = 64;
        private const int NegotiateSeal = 32;
        private const int NegotiateSign = 16;
        private const int Reserved8 = 8;
        private const int RequestTarget = 4;
        private const int NegotiateOem = 2;
        private const int NegotiateUnicode = 1;
        /// <summary>
        /// Names passed to Encoding.GetEncoding; CharsetUnicode is used for the NT hash and the
        /// NTLMv2 user/domain hash whatever charset was negotiated.
        /// </summary>
        private const string CharsetAscii = "ASCII";
        private const string CharsetUnicode = "utf-16";
        /// <summary>
        /// Flags of the current exchange: the value sent in the negotiate message, then the
        /// server's flags minus cleared bits once a challenge is read; every key derivation
        /// branches on it.
        /// </summary>
        private int negotiatedFlags;
        /// <summary>
        /// When true, GenerateToken returns an empty token and UnsealMessage decrypts with the
        /// client's sealing key instead of the server's.
        /// </summary>
        private bool serverSide;
        /// <summary>
        /// RC4 decryptors created on first use and then reused, so the keystream position carries
        /// over from one unsealed message to the next.
        /// </summary>
        private IStreamCodec clientUnsealer;
        private IStreamCodec serverUnsealer;
        /// <summary>
        /// Set in CreateAuthenticateMessage only when the server's flags contain the sign or seal
        /// bit; until then they stay null.
        /// </summary>
        private byte[] clientSigningKey;
        private byte[] clientSealingKey;
        private byte[] serverSigningKey;
        private byte[] serverSealingKey;
        private bool lmKeyEnabled;
        private bool signRequested;
        private int state;
        /// <summary>
        /// Chooses the NTLMv2 branch of CreateAuthenticateMessage when true.
        /// </summary>
        private bool ntlm2Session;
        /// <summary>
        /// When true, CreateNegotiateMessage also asks for signing, sealing and key exchange.
        /// </summary>
        private bool sealRequested;
        /// <summary>
        /// Source of the channel-binding hash; while null, no binding pair is added to the NTLMv2
        /// blob.
        /// </summary>
        private CertificateHolder serverCertificate;
        /// <summary>
        /// Encoding for domain, user and workstation strings: starts as utf-8,
        /// CreateNegotiateMessage sets ASCII, and a challenge with the Unicode bit switches it to
        /// utf-16.
        /// </summary>
        private string charset = "utf-8";
        /// <summary>
        /// Credentials copied in by GenerateToken; CreateAuthenticateMessage reads these fields,
        /// not GenerateToken's parameters.
        /// </summary>
        private string user = "";
        private string domain = "";
        private string password = "";
        /// <summary>
        /// Filled from the upper-cased host name by CreateNegotiateMessage when still empty on the
        /// client side.
        /// </summary>
        private string workstation = "";
        private string serverName = "";
        /// <summary>
        /// In the plain (no extended session security, non-v2) path, true makes the LM response a
        /// copy of the NT response instead of one computed from the LM hash.
        /// </summary>
        private bool useNtResponse = true;
        /// <summary>
        /// Replaced by a new buffer whenever GenerateToken starts an exchange with an empty input
        /// token.
        /// </summary>
        private TextBuffer2 log = new TextBuffer2();

        /// <summary>
        /// Leaves lmKeyEnabled and signRequested at false.
        /// </summary>
        public NtlmAuthenticator(bool serverSide)
        {
            this.serverSide = serverSide;
        }


        public NtlmAuthenticator(bool serverSide, bool lmKeyEnabled, bool signRequested)
        {
            this.serverSide = serverSide;
            this.lmKeyEnabled = lmKeyEnabled;
            this.signRequested = signRequested;
        }

        /// <summary>
        /// Returns everything logged since the last GenerateToken call that started a new exchange.
        /// </summary>
        public string GetLog()
        {
            return log.GetText();
        }

        public bool GetUseNtResponse()
        {
            return useNtResponse;
        }

        public void SetUseNtResponse(bool value)
        {
            useNtResponse = value;
        }

        public bool GetSignRequested()
        {
            return signRequested;
        }

        public void SetSignRequested(bool value)
        {
            signRequested = value;
        }

        public bool GetLmKeyEnabled()
        {
            return lmKeyEnabled;
        }

        public void SetLmKeyEnabled(bool value)
        {
            lmKeyEnabled = value;
        }

        public void SetWorkstationName(string value)
        {
            workstation = value;
        }

        public string GetWorkstationName()
        {
            return workstation;
        }

        public void SetServerCertificate(CertificateHolder value)
        {
            serverCertificate = value;
        }

        public CertificateHolder GetServerCertificate()
        {
            return serverCertificate;
        }

        /// <summary>
        /// Null or empty text gives false; otherwise the text's Latin-1 bytes are searched for the
        /// KerberosOid byte sequence and the found position decides the result.
        /// </summary>
        public static bool IsNtlmOid(string value)
        {
            if (StringUtil2.IsNullOrEmpty(value))
            {
                return false;
            }
            return ByteBuffer4.IndexOfFromStart(StringUtil2.GetLatin1Bytes(value), KerberosOid) > 0;
        }

        /// <summary>
        /// Client side: an empty inputToken yields a negotiate message, any other input is treated
        /// as the server challenge and answered with an authenticate message. Server side: an empty
        /// array is returned. Each call logs its parameters and tokens.
        /// </summary>
        public byte[] GenerateToken(string protocol, string user, string domain, string password, string server, byte[] inputToken, object context)
        {
            // An empty input marks the start of an exchange, so the log of any earlier exchange is
            // dropped.
            if (inputToken == null || inputToken.Length == 0)
            {
                log = new TextBuffer2();
            }
            if (domain.Length == 0)
            {
                int separator = user.IndexOf("\\");
                if (separator > -1)
                {
                    domain = StringUtil2.Substring(user, 0, separator);
                    user = StringUtil2.Substring(user, separator + 1);
                }
            }

            // user, domain, password and server are all dereferenced here, so none may be null;
            // the stored copies are what CreateAuthenticateMessage uses.
            if (!user.Equals(this.user) || !domain.Equals(this.domain) || !password.Equals(this.password) || !server.Equals(this.serverName))
            {
                this.user = user;
                this.domain = domain;
                this.password = password;
                this.serverName = server;
            }
            // The finally block appends the closing log line even when token creation throws.
            try
            {
                log.Append("Getting authentication token.").Append("\r\n");
                log.Append("Parameters:").Append("\r\n");
                log.Append("\tprotocol=\"").Append(protocol).Append("\", user=\"").Append(user).Append("\"");
                log.Append(", domain=\"").Append(domain).Append("\", password(len)=\"").Append(password == null ? "null" : password.Length.ToString()).Append("\"");
                log.Append(", server=\"").Append(server).Append("\"");
                log.Append(", server side=\"").Append((object)serverSide).Append("\r\n");
                if (inputToken != null && inputToken.Length != 0)
                {
                    log.Append("Input token - ");
                    LogToken(inputToken, log);
                }
                // Only the client builds tokens; the first round has no input and the second
                // carries the server challenge.
                if (!serverSide)
                {
                    byte[] token = null;
                    if (inputToken == null || inputToken.Length == 0)
                    {
                        log.Append("Generating negotiate data.").Append("\r\n");
                        token = CreateNegotiateMessage();
                    }
                    else
                    {
                        log.Append("Generating authentication data.").Append("\r\n");
                        token = CreateAuthenticateMessage(inputToken);
                    }
                    log.Append("Generated token - ");
                    LogToken(token, log);
                    return token;
                }
                return EmptyArrays.Bytes;
            }
            finally
            {
                log.Append("Finished getting authentication token.").Append("\r\n");
            }
        }


        public string GetDescription()
        {
            return "";
        }

        public byte[] GetMessageSignature(byte[] message, int sequence, bool seal)
        {
            return (new byte[0]);
        }

        /// <summary>
        /// Creates the decryptor for server-to-client traffic once, and only after
        /// CreateAuthenticateMessage has set serverSealingKey; later calls keep the existing
        /// instance and its keystream state.
        /// </summary>
        private void EnsureServerUnsealer()
        {
            if (serverUnsealer == null && serverSealingKey != null)
            {
                Rc4Transform rc4 = new Rc4Transform();
                try
                {
                    rc4.SetKey(serverSealingKey);
                    serverUnsealer = rc4.CreateDecryptor();
                }
                catch (CryptoException ex)
                {
                    // Crypto failures reach callers as CodedException.
                    throw new CodedException(ex);
                }
            }
        }

        /// <summary>
        /// Mirror of EnsureServerUnsealer for the client-to-server sealing key, used when this
        /// instance is the server side.
        /// </summary>
        private void EnsureClientUnsealer()
        {
            if (clientUnsealer == null && clientSealingKey != null)
            {
                Rc4Transform rc4 = new Rc4Transform();
                try
                {
                    rc4.SetKey(clientSealingKey);
                    clientUnsealer = rc4.CreateDecryptor();
                }
                catch (CryptoException ex)
                {
                    throw new CodedException(ex);
                }
            }
        }

        /// <summary>
        /// Treats the first 16 bytes as the signature and RC4-decrypts the rest with the peer's
        /// sealing key. Because the decryptor is cached, each call continues the same keystream, so
        /// messages must be unsealed exactly once and in order.
        /// </summary>
        public byte[] UnsealMessage(byte[] message, int sequence, bool[] verified)
        {
            byte[] signature = StringUtil2.CopyRange(message, 0, 16);
            byte[] result = new byte[message.Length - signature.Length];
            IStreamCodec unsealer = null;
            // Each side decrypts what the other side sealed: the server uses the client's key and
            // the client uses the server's key.
            if (serverSide)
            {
                this.EnsureClientUnsealer();
                unsealer = clientUnsealer;
            }
            else
            {
                this.EnsureServerUnsealer();
                unsealer = serverUnsealer;
            }
            try
            {
                // With no sealing key yet, the returned array keeps its zero-filled contents of
                // length message.Length - 16.
                if (unsealer != null)
                {
                    unsealer.Transform(message, signature.Length, result.Length, result, 0);
                }
            }
            catch (System.Exception ex)
            {
                throw new CodedException(ex);
            }
            return result;
        }

        public int GetState()
        {
            return this.state;
        }

        public void SetState(int value)
        {
            this.state = value;
        }

        public void SetNtlm2Session(bool value)
        {
            ntlm2Session = value;
        }

        public bool IsNtlm2Session()
        {
            return ntlm2Session;
        }

        public void SetSealRequested(bool value)
        {
            sealRequested = value;
        }

        public bool IsSealRequested()
        {
            return sealRequested;
        }

        /// <summary>
        /// Writes the 8-byte version structure: major and minor bytes, a 16-bit build number, three
        /// zero bytes and the revision byte.
        /// </summary>
        private static void WriteVersion(PacketBuffer buffer)
        {
            buffer.AppendByte(VersionMajor);
            buffer.AppendByte(VersionMinor);
            buffer.AppendUInt16(VersionBuild);
            buffer.WriteBytes(new byte[3]);
            buffer.WriteByteValue(NtlmRevision);
        }

        /// <summary>
        /// Encodes value with charset and hands it to WriteOptionalBytes.
        /// </summary>
        private static void WriteOptionalField(PacketBuffer buffer, string value, string charset, int offset, int[] flags, int flag)
        {
            WriteOptionalBytes(buffer, EncodeString(value, charset), offset, flags, flag);
        }

        /// <summary>
        /// flags is a one-element array so the caller's flag word can be updated; an empty value
        /// writes nothing and leaves the flag unset.
        /// </summary>
        private static void WriteOptionalBytes(PacketBuffer buffer, byte[] value, int offset, int[] flags, int flag)
        {
            if (value.Length != 0)
            {
                WriteField(buffer, value, offset);
                flags[0] |= flag;
            }
        }

        private static void WriteStringField(PacketBuffer buffer, string value, string charset, int offset)
        {
            WriteField(buffer, EncodeString(value, charset), offset);
        }

        /// <summary>
        /// Fills the 8-byte security buffer at offset with length, maximum length and data
        /// position, then appends the data. The position is the buffer's valid length before
        /// appending, e.g. a 4-byte value on a 72-byte message gets lengths 4 and position 72.
        /// Empty values leave the header at zero.
        /// </summary>
        private static void WriteField(PacketBuffer buffer, byte[] value, int offset)
        {
            if (value.Length != 0)
            {
                buffer.WriteInt16(offset, (long)value.Length);
                buffer.WriteInt16(offset + 2, (long)value.Length);
                buffer.WriteInt32(offset + 4, (long)buffer.GetValidLength());
                buffer.WriteBytes(value);
            }
        }

        /// <summary>
        /// Header layout: 8-byte signature, type 1 at offset 8, flags at 12, domain buffer at 16,
        /// workstation buffer at 24, version at 32, payload from 40.
        /// </summary>
        private byte[] CreateNegotiateMessage()
        {
            PacketBuffer message = new LittleEndianPacketBuffer();
            message.WriteAsciiString("NTLMSSP");
            message.AppendInt32(1);
            message.AppendInt32(0);
            message.AppendInt64(0L);
            message.AppendInt64(0L);
            // Negotiate strings are always encoded as ASCII; a later challenge may switch this to
            // utf-16.
            charset = "ASCII";
            string hostName = "";
            // A failed host name lookup is ignored and leaves the host name empty.
            try
            {
                hostName = Platform.GetHostName();
            }
            catch (System.Exception)
            {
            }
            // The server side stores the host name as its own server name; the client only fills
            // an empty workstation from it.
            if (serverSide)
            {
                this.serverName = hostName;
            }
            else if (workstation.Length <= 0)
            {
                workstation = NormalizeWorkstation(hostName);
            }
            WriteVersion(message);
            // Base request: 56-bit, Negotiate128, NegotiateVersion, extended session security,
            // AlwaysSign, NTLM, RequestTarget, OEM and Unicode.
            int[] flags = new int[] { (int)Negotiate56Flag | 536870912 | 33554432 | 524288 | 32768 | 512 | 4 | 2 | 1 };
            if (IsSealRequested())
            {
                // Adds NegotiateSign (16), NegotiateSeal (32) and NegotiateKeyExchange.
                flags[0] = flags[0] | 16 | 32 | 1073741824;
            }
            // Stored before the Supplied bits are added, so negotiatedFlags never holds
            // NegotiateDomainSupplied or NegotiateWorkstationSupplied from this method.
            this.negotiatedFlags = flags[0];
            WriteOptionalField(message, domain, charset, 16, flags, NegotiateDomainSupplied);
            WriteOptionalField(message, workstation, charset, 24, flags, NegotiateWorkstationSupplied);
            // The flags are written last, after the optional fields have set their Supplied bits.
            message.WriteInt32(12, (long)flags[0]);
            return message.ToArray();
        }

        /// <summary>
        /// Parses the server challenge, checks that a charset and an NTLM variant were agreed, and
        /// then builds the authenticate message from the stored credentials. The response type and
        /// session key follow from ntlm2Session and the server's flags; signing and sealing keys
        /// are stored for later use.
        /// </summary>
        private byte[] CreateAuthenticateMessage(byte[] challengeMessage)
        {
            PacketBuffer reader = new LittleEndianPacketBuffer(challengeMessage);
            // Rejects tokens whose signature or message type does not match a challenge.
            if (!reader.ReadNullTerminatedString().Equals("NTLMSSP"))
            {
                throw new CodedException(0, "Could not process server's NTLM authentication token: invalid signature.");
            }
            if (reader.ReadInt32Next() != 2)
            {
                throw new CodedException(0, "Could not process server's NTLM authentication token: invalid message type.");
            }
            // Target name security buffer: length, ignored maximum length, offset.
            int targetNameLength = reader.ReadInt16Next();
            reader.ReadInt16Next();
            int targetNameOffset = reader.ReadInt32Next();
            int serverFlags = reader.ReadInt32Next();
            this.negotiatedFlags = serverFlags;
            // Unicode wins when offered and the OEM bit (2) is cleared; with neither Unicode nor
            // OEM the challenge is rejected.
            if ((serverFlags & 1) == 1)
            {
                this.negotiatedFlags &= -3;
                charset = "utf-16";
            }
            else if ((serverFlags & 2) != 2)
            {
                throw new CodedException(0, "Could not process server's NTLM authentication token: no charset negotiated.");
            }
            // At least one of extended session security (524288) or NTLM (512) must be offered.
            if ((serverFlags & 524288) != 524288 && (serverFlags & 512) != 512)
            {
                throw new CodedException(0, "Could not process server's NTLM authentication token: no NTLM version negotiated.");
            }
            if ((serverFlags & 524288) != 524288)
            {
                this.negotiatedFlags &= -524289;
            }
            // When RequestTarget is echoed, the target name bytes are decoded with the chosen
            // charset and NegotiateTargetInfo is added to negotiatedFlags; that bit, not
            // serverFlags, later decides whether the v2 LM response is left empty.
            if ((serverFlags & 4) == 4)
            {
                DecodeString(reader.ReadBytesAt(targetNameOffset, targetNameLength), charset);
                this.negotiatedFlags |= NegotiateTargetInfo;
            }
            // The 8-byte server challenge, followed by 8 further bytes that are skipped.
            byte[] serverChallenge = reader.ReadExactBytes(8);
            reader.ReadExactBytes(8);
            PacketBuffer targetInfoReader = null;
            ObjectList targetInfo = new ObjectList();
            // Target info is a list of AV pairs read until an Id of 0; the terminator itself is
            // not kept in targetInfo.
            if ((serverFlags & NegotiateTargetInfo) == NegotiateTargetInfo)
            {
                int targetInfoLength = reader.ReadInt16Next();
                reader.ReadInt16Next();
                int targetInfoOffset = reader.ReadInt32Next();
                targetInfoReader = new LittleEndianPacketBuffer(reader.ReadBytesAt(targetInfoOffset, targetInfoLength));
                AvPair pair = new AvPair(targetInfoReader);
                while (pair.Id != 0)
                {
                    targetInfo.AddElement(pair);
                    pair = new AvPair(targetInfoReader);
                }
            }
            // The version block is read only to move past it; its values are not used.
            if ((serverFlags & NegotiateVersion) == NegotiateVersion)
            {
                reader.ReadByte();
                reader.ReadByte();
                reader.ReadInt16Next();
                reader.ReadExactBytes(3);
                reader.ReadByte();
            }
            // Header layout: signature, type 3 at 8, then six zeroed security buffers at 12 (LM),
            // 20 (NT), 28 (domain), 36 (user), 44 (workstation) and 52 (session key), flags at 60,
            // version at 64, payload from 72.
            PacketBuffer message = new LittleEndianPacketBuffer();
            message.WriteAsciiString("NTLMSSP");
            message.AppendInt32(3);
            message.AppendInt64(0L);
            message.AppendInt64(0L);
            message.AppendInt64(0L);
            message.AppendInt64(0L);
            message.AppendInt64(0L);
            message.AppendInt64(0L);
            message.AppendInt32(this.negotiatedFlags);
            WriteVersion(message);
            // The NT hash is the MD4 of the UTF-16 password; every response path starts from it.
            byte[] ntHash = GetNtHash();
            byte[] ntResponse = null;
            byte[] lmResponse = null, encryptedSessionKey = EmptyArrays.Bytes, sessionKey = null;
            if (this.IsNtlm2Session())
            {
                byte[] clientChallenge = CryptographyHelper.GenerateRandomBytes(8);
                // The NTLMv2 hash is HMAC-MD5 keyed by the NT hash over UTF-16 of the upper-cased
                // user followed by the domain as given.
                byte[] ntlmV2Hash = HmacMd5(EncodeString(user.ToUpper() + domain, CharsetUnicode), ntHash);
                // With target info in the flags the LM response is sent empty; otherwise it is the
                // 24-byte LMv2 value (16-byte MAC plus 8-byte client challenge).
                if ((this.negotiatedFlags & NegotiateTargetInfo) == NegotiateTargetInfo)
                {
                    lmResponse = new byte[0];
                }
                else
                {
                    lmResponse = ComputeV2Response(ntlmV2Hash, clientChallenge, serverChallenge);
                }
                // When a server certificate is set, its binding hash is added as an AV pair with
                // Id 10.
                byte[] channelBinding = GetChannelBindingHash();
                if (channelBinding != null)
                {
                    targetInfo.Add(new AvPair(10, channelBinding));
                }
                // A default-constructed AvPair is appended after any binding pair, following the
                // server's pairs in the blob.
                targetInfo.Add(new AvPair());
                byte[] blob = CreateBlob(targetInfo, clientChallenge);
                // The NT response is the 16-byte MAC followed by the whole blob.
                ntResponse = ComputeV2Response(ntlmV2Hash, blob, serverChallenge);
                // Session keys are derived only when signing or sealing (mask 48) is negotiated;
                // otherwise sessionKey stays null.
                if ((this.negotiatedFlags & 48) != 0)
                {
                    // The base key is HMAC-MD5 over the MAC of serverChallenge plus blob, again
                    // keyed by the NTLMv2 hash.
                    byte[] baseKey = HmacMd5(StringUtil2.Concat(serverChallenge, blob), ntlmV2Hash);
                    baseKey = HmacMd5(baseKey, ntlmV2Hash);
                    sessionKey = baseKey;
                    // With key exchange, a random 16-byte session key is used and sent
                    // RC4-encrypted under the base key; without it the base key is the session key
                    // and no encrypted key is sent.
                    if ((this.negotiatedFlags & NegotiateKeyExchange) == NegotiateKeyExchange)
                    {
                        sessionKey = CryptographyHelper.GenerateRandomBytes(16);
                        encryptedSessionKey = Rc4Encrypt(baseKey, sessionKey, 0, sessionKey.Length);
                    }
                }
            }
            else
            {
                // Extended session security without NTLMv2: an 8-byte client nonce is mixed into
                // the challenge.
                if ((this.negotiatedFlags & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity)
                {
                    byte[] clientNonce = CryptographyHelper.GenerateRandomBytes(8);
                    PacketBuffer challenges = new LittleEndianPacketBuffer();
                    challenges.WriteBytes(serverChallenge);
                    challenges.WriteBytes(clientNonce);
                    // DesEncrypt reads only the first 8 bytes of its data, so only the first half
                    // of MD5(serverChallenge + nonce) serves as the challenge.
                    ntResponse = ComputeResponse(ntHash, Md5(challenges.ToArray()));
                    // The LM response is the nonce followed by 16 zero bytes, 24 bytes in all.
                    lmResponse = new byte[24];
                    ArrayUtil.Copy(clientNonce, 0, lmResponse, 0, 8);
                    for (int i = 8; i < 24; i++)
                    {
                        lmResponse[i] = 0;
                    }
                }
                else
                {
                    // Plain NTLM: three DES encryptions of the server challenge under keys cut
                    // from the NT hash.
                    ntResponse = ComputeResponse(ntHash, serverChallenge);
                    if (useNtResponse)
                    {
                        lmResponse = ntResponse;
                    }
                    else
                    {
                        lmResponse = ComputeResponse(GetLmHash(password), serverChallenge);
                    }
                }
                if ((this.negotiatedFlags & 48) != 0)
                {
                    // The user session key is MD4 of the NT hash.
                    byte[] userSessionKey = Md4(ntHash);
                    if ((this.negotiatedFlags & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity)
                    {
                        // The base key is HMAC-MD5 keyed by the user session key over the server
                        // challenge and the client nonce (the first 8 LM response bytes); in this
                        // branch a random session key is always generated and sent RC4-encrypted.
                        byte[] baseKey = HmacMd5(StringUtil2.Concat(serverChallenge, StringUtil2.CopyRange(lmResponse, 0, 8)), userSessionKey);
                        sessionKey = CryptographyHelper.GenerateRandomBytes(16);
                        encryptedSessionKey = Rc4Encrypt(baseKey, sessionKey, 0, sessionKey.Length);
                    }
                    else
                    {
                        // Without extended session security the key comes from GetSessionKey and
                        // no encrypted key is sent.
                        sessionKey = GetSessionKey(userSessionKey, lmResponse, serverChallenge);
                    }
                }
            }
            // Keys for each direction are stored for later signing and sealing; GetSigningKey
            // yields null without extended session security.
            if ((this.negotiatedFlags & 16) == 16)
            {
                clientSigningKey = GetSigningKey(sessionKey, "Client");
                serverSigningKey = GetSigningKey(sessionKey, "Server");
            }
            if ((this.negotiatedFlags & 32) == 32)
            {
                clientSealingKey = this.GetSealingKey(sessionKey, "Client");
                serverSealingKey = this.GetSealingKey(sessionKey, "Server");
            }
            // Payloads are appended in this order; an empty value, such as the empty v2 LM
            // response or the empty session key, leaves its security buffer zeroed.
            WriteStringField(message, domain, charset, 28);
            WriteStringField(message, user, charset, 36);
            WriteStringField(message, workstation, charset, 44);
            WriteField(message, lmResponse, 12);
            WriteField(message, ntResponse, 20);
            WriteField(message, encryptedSessionKey, 52);
            return message.ToArray();
        }

        /// <summary>
        /// Returns null without a server certificate. Otherwise the certificate's SHA-256 hash is
        /// prefixed with "tls-server-end-point:", placed as application data in a channel-bindings
        /// structure, and the MD5 of that structure's bytes is returned.
        /// </summary>
        private byte[] GetChannelBindingHash()
        {
            if (serverCertificate == null)
            {
                return null;
            }
            byte[] certificateHash = null;
            try
            {
                Sha256Digest digest = new Sha256Digest();
                digest.Initialize();
                certificateHash = digest.ComputeHash(serverCertificate.GetRawCertBytes());
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
            byte[] prefix = StringUtil2.GetUtf8Bytes("tls-server-end-point:");
            byte[] applicationData = new byte[prefix.Length + certificateHash.Length];
            ArrayUtil.Copy(prefix, 0, applicationData, 0, prefix.Length);
            ArrayUtil.Copy(certificateHash, 0, applicationData, prefix.Length, certificateHash.Length);
            return Md5(new ChannelBindingStruct() { ApplicationData = applicationData }.GetBytes());
        }

        /// <summary>
        /// Builds the client blob: two version bytes of 1, two zero bytes, four zero bytes, an
        /// 8-byte timestamp, the 8-byte client challenge, four zero bytes, each AV pair's bytes in
        /// list order, and a final four zero bytes.
        /// </summary>
        private static byte[] CreateBlob(ObjectList targetInfo, byte[] clientChallenge)
        {
            LittleEndianPacketBuffer blob = new LittleEndianPacketBuffer();
            blob.WriteByteValue(1);
            blob.WriteByteValue(1);
            blob.WriteByteValue(0);
            blob.WriteByteValue(0);
            blob.AppendInt32(0);
            // The millisecond clock is shifted to the 1601-based epoch of NTLM timestamps and
            // scaled to 100-nanosecond units; a clock value of 0 gives 11644473600000 * 10000 =
            // 116444736000000000.
            long timestamp = ArrayUtil.CurrentTimeMillis();
            timestamp += 11644473600000L;
            timestamp *= 10000;
            blob.AppendInt64(timestamp);
            blob.WriteBytes(clientChallenge);
            blob.AppendInt32(0);
            if (targetInfo != null)
            {
                for (int i = 0; i < targetInfo.Size(); i++)
                {
                    AvPair pair = (AvPair)targetInfo.Get(i);
                    blob.WriteBytes(pair.GetBytes());
                }
            }
            blob.AppendInt32(0);
            return blob.GetBuffer();
        }

        /// <summary>
        /// Any encoding or lookup failure becomes a CodedException naming the charset.
        /// </summary>
        private static byte[] EncodeString(string value, string charset)
        {
            try
            {
                return System.Text.Encoding.GetEncoding(charset).GetBytes(value);
            }
            catch (System.Exception ex)
            {
                throw new CodedException(ex, 0, "Could not get bytes for charset \"" + charset + "\".");
            }
        }

        private static string DecodeString(byte[] value, string charset)
        {
            try
            {
                return System.Text.Encoding.GetEncoding(charset).GetString(value, 0, value.Length);
            }
            catch (System.Exception ex)
            {
                throw new CodedException(ex, 0, "Could not get string for charset \"" + charset + "\".");
            }
        }

        /// <summary>
        /// Picks the non-extended session key from the flags. With LmKey (128), two DES encryptions
        /// of the first 8 LM response bytes under the first 7 LM hash bytes, with four fixed bytes
        /// appended for the second, are joined into 16 bytes. Otherwise the key comes from
        /// RequestNonNtSessionKey or is the user session key itself.
        /// </summary>
        private byte[] GetSessionKey(byte[] userSessionKey, byte[] lmResponse, byte[] serverChallenge)
        {
            byte[] result = null;
            byte[] lmHash = GetLmHash(password);
            if ((this.negotiatedFlags & 128) == 128)
            {
                byte[] key = StringUtil2.CopyRange(lmHash, 0, 7);
                byte[] data = StringUtil2.CopyRange(lmResponse, 0, 8);
                byte[] low = new byte[8];
                DesEncrypt(key, data, low, 0);
                byte[] high = new byte[8];
                DesEncrypt(StringUtil2.Concat(key, new byte[] { 189, 189, 189, 189 }), data, high, 0);
                result = StringUtil2.Concat(low, high);
            }
            else if ((this.negotiatedFlags & RequestNonNtSessionKey) == RequestNonNtSessionKey)
            {
                // The first seven LM hash bytes followed by eight zero bytes.
                result = StringUtil2.Concat(StringUtil2.CopyRange(lmHash, 0, 7), new byte[8]);
            }
            else
            {
                result = userSessionKey;
            }
            return result;
        }

        /// <summary>
        /// Only extended session security yields a signing key: MD5 over the session key followed
        /// by the side's magic text, including its trailing NUL. Any side other than "client"
        /// (case-insensitive) gets the server key. A null session key gives null.
        /// </summary>
        private byte[] GetSigningKey(byte[] sessionKey, string side)
        {
            if (sessionKey == null)
            {
                return null;
            }
            byte[] key = null;
            if ((this.negotiatedFlags & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity)
            {
                if (side.ToUpper().Equals("CLIENT"))
                {
                    key = Md5(StringUtil2.Concat(sessionKey, StringUtil2.GetLatin1Bytes(ClientSigningMagic)));
                }
                else
                {
                    key = Md5(StringUtil2.Concat(sessionKey, StringUtil2.GetLatin1Bytes(ServerSigningMagic)));
                }
            }
            else
            {
                key = null;
            }
            return key;
        }

        /// <summary>
        /// Sealing key derivation from the session key and flags; a null session key gives null.
        /// </summary>
        private byte[] GetSealingKey(byte[] sessionKey, string side)
        {
            if (sessionKey == null)
            {
                return null;
            }
            byte[] key = null;
            if ((this.negotiatedFlags & NegotiateExtendedSessionSecurity) == NegotiateExtendedSessionSecurity)
            {
                // With extended session security the key length follows the strongest flag: 16
                // bytes for Negotiate128, 7 for 56-bit, else 5; the shortened key is then hashed
                // with the side's sealing magic.
                if ((536870912 & this.negotiatedFlags) == 536870912)
                {
                    key = sessionKey;
                }
                else if ((this.negotiatedFlags & Negotiate56Flag) == Negotiate56Flag)
                {
                    key = StringUtil2.CopyRange(sessionKey, 0, 7);
                }
                else
                {
                    key = StringUtil2.CopyRange(sessionKey, 0, 5);
                }
                if (side.ToUpper().Equals("CLIENT"))
                {
                    key = Md5(StringUtil2.Concat(key, StringUtil2.GetLatin1Bytes(ClientSealingMagic)));
                }
                else
                {
                    key = Md5(StringUtil2.Concat(key, StringUtil2.GetLatin1Bytes(ServerSealingMagic)));
                }
            }
            else if ((this.negotiatedFlags & Negotiate56Flag) == Negotiate56Flag)
            {
                // Without extended session security both sides share an 8-byte key whose trailing
                // bytes are overwritten with fixed values that depend on the 56-bit flag.
                key = StringUtil2.CopyRange(sessionKey, 0, 8);
                key[key.Length - 1] = 160;
            }
            else
            {
                key = StringUtil2.CopyRange(sessionKey, 0, 8);
                key[5] = 229;
                key[6] = 56;
                key[7] = 176;
            }
            return key;
        }

        private static byte[] Md4(byte[] data)
        {
            try
            {
                return new Md4Hash().ComputeHash(data);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex, 0, "Could not create MD4 hash.");
            }
        }

        private static byte[] Md5(byte[] data)
        {
            try
            {
                return new Md5Hash().ComputeHash(data);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex, 0, "Could not create MD5 hash.");
            }
        }

        /// <summary>
        /// A new RC4 instance per call, so the cached unsealers' keystreams are not touched.
        /// </summary>
        private byte[] Rc4Encrypt(byte[] key, byte[] data, int offset, int length)
        {
            try
            {
                Rc4Transform rc4 = new Rc4Transform();
                rc4.SetKey(key);
                return rc4.CreateEncryptor().Process(data, offset, length);
            }
            catch (System.Exception ex)
            {
                throw new CodedException(ex);
            }
        }

        /// <summary>
        /// Spreads 56 key bits across 8 bytes, 7 bits per byte in the high bits, then sets each low
        /// bit so the byte has odd parity. Example: key[0] = 0xFF gives result[0] = 0xFE, whose
        /// seven high set bits are already odd, so its low bit stays 0. key must have at least 7
        /// bytes.
        /// </summary>
        private static byte[] ExpandDesKey(byte[] key)
        {
            byte[] result = new byte[8];
            result[0] = (byte)(key[0] & 254);
            result[1] = (byte)((key[0] << 7 | (key[1] & 255) >> 1) & 254);
            result[2] = (byte)((key[1] << 6 | (key[2] & 255) >> 2) & 254);
            result[3] = (byte)((key[2] << 5 | (key[3] & 255) >> 3) & 254);
            result[4] = (byte)((key[3] << 4 | (key[4] & 255) >> 4) & 254);
            result[5] = (byte)((key[4] << 3 | (key[5] & 255) >> 5) & 254);
            result[6] = (byte)((key[5] << 2 | (key[6] & 255) >> 6) & 254);
            result[7] = (byte)(key[6] << 1 & 254);
            // The XOR of bits 7 to 1 is 0 when their count is even, and setting bit 0 then makes
            // the total odd.
            for (int i = 0; i < result.Length; i++)
            {
                byte value = result[i];
                if (((value >> 7 ^ value >> 6 ^ value >> 5 ^ value >> 4 ^ value >> 3 ^ value >> 2 ^ value >> 1) & 1) == 0)
                {
                    result[i] |= 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Encrypts exactly 8 bytes of data in ECB mode into output at offset. Weak and semi-weak
        /// keys are not used; the 8 output bytes are zeroed instead.
        /// </summary>
        private static void DesEncrypt(byte[] key, byte[] data, byte[] output, int offset)
        {
            if (DesBase.IsWeakKey(key) || DesBase.IsSemiWeakKey(key))
            {
                for (int i = offset; i < offset + 8; i++)
                {
                    output[i] = 0;
                }
                return;
            }
            try
            {
                DesAlgorithm2 des = new DesAlgorithm2();
                CryptographyHelper.SetPaddingMode(des, CacheLevel.None);
                CryptographyHelper.SetInitialVector(des, CipherMode2.Ecb);
                CryptographyHelper.SetKeyBytes(des, key);
                des.CreateEncryptor().Transform(data, 0, 8, output, offset);
            }
            catch (System.Exception ex)
            {
                throw new CodedException(ex, 0, "Could not DES-encrypt data.");
            }
        }

        /// <summary>
        /// Splits a 16-byte hash into three 7-byte DES keys (bytes 0-6, 7-13, and bytes 14-15
        /// padded with five zeros) and encrypts the first 8 bytes of challenge under each, giving a
        /// 24-byte response.
        /// </summary>
        private static byte[] ComputeResponse(byte[] hash, byte[] challenge)
        {
            byte[] response = new byte[24];
            byte[] key1 = StringUtil2.CopyRange(hash, 0, 7);
            byte[] key2 = StringUtil2.CopyRange(hash, 7, 7);
            byte[] key3 = new byte[] { hash[14], hash[15], 0, 0, 0, 0, 0 };
            DesEncrypt(ExpandDesKey(key1), challenge, response, 0);
            DesEncrypt(ExpandDesKey(key2), challenge, response, 8);
            DesEncrypt(ExpandDesKey(key3), challenge, response, 16);
            return response;
        }

        /// <summary>
        /// Upper-cases the host name for use as the workstation name.
        /// </summary>
        private static string NormalizeWorkstation(string hostName)
        {
            return hostName.ToUpper();
        }

        private byte[] GetNtHash()
        {
            return Md4(EncodeString(password, CharsetUnicode));
        }

        /// <summary>
        /// Upper-cases the password, encodes it as US-ASCII, zero-pads or truncates it to 14 bytes,
        /// and encrypts LmMagic under a DES key made from each 7-byte half. Example: "abc" gives
        /// low = 'A','B','C' plus four zeros and high = seven zeros; characters past the fourteenth
        /// are ignored.
        /// </summary>
        private static byte[] GetLmHash(string password)
        {
            byte[] bytes = EncodeString(password.ToUpper(), "US-ASCII");
            byte[] low = new byte[7];
            byte[] high = new byte[7];
            int i = 0;
            int count = System.Math.Min(7, bytes.Length);
            for (; i < count; i++)
            {
                low[i] = bytes[i];
            }
            for (; i < 7; i++)
            {
                low[i] = 0;
            }
            count = System.Math.Min(14, bytes.Length);
            for (; i < count; i++)
            {
                high[i - 7] = bytes[i];
            }
            for (; i < 14; i++)
            {
                high[i - 7] = 0;
            }
            byte[] hash = new byte[16];
            DesEncrypt(ExpandDesKey(low), LmMagic, hash, 0);
            DesEncrypt(ExpandDesKey(high), LmMagic, hash, 8);
            return hash;
        }

        /// <summary>
        /// The data comes first and the key second, the reverse of many HMAC helpers.
        /// </summary>
        private static byte[] HmacMd5(byte[] data, byte[] key)
        {
            try
            {
                HmacMd52 hmac = new HmacMd52(key);
                return hmac.ComputeHash(data);
            }
            catch (CryptoException ex)
            {
                throw new CodedException(ex);
            }
        }

        /// <summary>
        /// HMAC-MD5 keyed by hash over serverChallenge followed by clientData, returned as the MAC
        /// followed by clientData. An 8-byte client challenge yields 24 bytes; a blob yields 16
        /// bytes plus the blob length.
        /// </summary>
        private static byte[] ComputeV2Response(byte[] hash, byte[] clientData, byte[] serverChallenge)
        {
            byte[] input = new byte[serverChallenge.Length + clientData.Length];
            ArrayUtil.Copy(serverChallenge, 0, input, 0, serverChallenge.Length);
            ArrayUtil.Copy(clientData, 0, input, serverChallenge.Length, clientData.Length);
            byte[] mac = HmacMd5(input, hash);
            byte[] response = new byte[mac.Length + clientData.Length];
            ArrayUtil.Copy(mac, 0, response, 0, mac.Length);
            ArrayUtil.Copy(clientData, 0, response, mac.Length, clientData.Length);
            return response;
        }

        /// <summary>
        /// Hex text of the bytes, or an empty string for null or empty input.
        /// </summary>
        private static string FormatRaw(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return "";
            }
            return StringUtil2.ToLatin1String(StringUtil2.HexEncode(data, false));
        }

        /// <summary>
        /// Appends a readable dump of a token to log and never throws on a malformed token: parse
        /// errors are logged as text. A null log does nothing; an empty token logs only that it is
        /// empty. Every other token ends with its raw hex.
        /// </summary>
        internal static void LogToken(byte[] token, TextBuffer2 log)
        {
            if (log == null)
            {
                return;
            }
            if (token == null || token.Length == 0)
            {
                log.Append("Token is empty.").Append("\r\n");
                return;
            }
            // Tokens in this branch are parsed as NTLM: signature, message type, then the fields
            // of that type.
            if (ByteBuffer4.StartsWith(token, StringUtil2.GetLatin1Bytes("")))
            {
                log.Append("Found NTLM token:").Append("\r\n");
                log.Append("\tLength: ").Append((object)token.Length).Append("\r\n");
                try
                {
                    PacketBuffer reader = new LittleEndianPacketBuffer(token);
                    string signature = reader.ReadNullTerminatedString();
                    int messageType = reader.ReadInt32Next();
                    log.Append("\tNTLMSSP Signature: " + signature).Append("\r\n");
                    if (messageType == 2)
                    {
                        log.Append("\tNTLM Message Type: Challenge").Append("\r\n");
                        int targetNameLength = reader.ReadInt16Next();
                        int targetNameMaxLength = reader.ReadInt16Next();
                        int targetNameOffset = reader.ReadInt32Next();
                        int flags = reader.ReadInt32Next();
                        log.Append("\tFlags: ").Append(StringUtil2.ToHexString(flags)).Append("\r\n");
                        // Strings in a challenge are decoded as utf-16 when the Unicode bit is
                        // set, otherwise as ASCII.
                        string charset = "ASCII";
                        if ((flags & 1) == 1)
                        {
                            charset = "utf-16";
                        }
                        LogString("Target Name", reader, targetNameOffset, targetNameLength, targetNameMaxLength, charset, log);
                        byte[] challenge = reader.ReadExactBytes(8);
                        log.Append("\tChallenge: ").Append(StringUtil2.ToLatin1String(Base64Codec.Encode(challenge, true))).Append("\r\n");
                        // The 8 bytes after the challenge are read only when bit 16384
                        // (NegotiateLocalCall) is set.
                        if ((flags & 16384) == 16384)
                        {
                            byte[] reserved = reader.ReadExactBytes(8);
                            log.Append("\tReserved: ").Append(StringUtil2.ToLatin1String(Base64Codec.Encode(reserved, true))).Append("\r\n");
                        }
                        // Bit 8388608 (NegotiateTargetInfo) announces the AV pair list; the lesser
                        // of length and maximum length is read.
                        if ((flags & 8388608) == 8388608)
                        {
                            int infoLength = reader.ReadInt16Next();
                            int infoMaxLength = reader.ReadInt16Next();
                            int infoOffset = reader.ReadInt32Next();
                            if (infoLength > 0)
                            {
                                byte[] info = reader.ReadBytesAt(infoOffset, infoLength < infoMaxLength ? infoLength : infoMaxLength);
                                log.Append("\tTarget Information: ");
                                PacketBuffer infoReader = new LittleEndianPacketBuffer(info);
                                AvPair pair = new AvPair(infoReader);
                                while (pair.Id != 0)
                                {
                                    log.Append("Type: ");
                                    switch (pair.Id)
                                    {
                                        case 1:
                                            log.Append("1 (Server name)");
                                            break;
                                        case 2:
                                            log.Append("2 (Domain name)");
                                            break;
                                        case 3:
                                            log.Append("3 (DNS server name)");
                                            break;
                                        case 4:
                                            log.Append("4 (DNS domain name)");
                                            break;
                                        case 7:
                                            log.Append("7 (Timestamp)");
                                            break;
                                        default:
                                            log.Append((object)pair.Id);
                                            break;
                                    }
                                    string data = StringUtil2.GetString(pair.Data, "utf-16");
                                    // Id 7 holds a timestamp in 100-nanosecond units from the
                                    // 1601-based epoch; skipping the 4-byte pair header and
                                    // reversing the CreateBlob arithmetic gives Unix-epoch
                                    // milliseconds.
                                    if (pair.Id == 7)
                                    {
                                        LittleEndianPacketBuffer timestampReader = new LittleEndianPacketBuffer(pair.GetBytes());
                                        timestampReader.ReadExactBytes(4);
                                        data = new CommandEncoder(timestampReader.ReadInt64Next() / 10000L - 11644473600000L).ToString();
                                    }
                                    log.Append(", Data: ").Append(data);
                                    log.Append("\t");
                                    pair = new AvPair(infoReader);
                                }
                                log.Append("\r\n");
                            }
                        }
                        // Bit 33554432 (NegotiateVersion) announces the version block.
                        if ((flags & 33554432) == 33554432)
                        {
                            LogVersion(reader, log);
                        }
                    }
                    else if (messageType == 1)
                    {
                        log.Append("\tNTLM Message Type: Negotiate").Append("\r\n");
                        int flags = reader.ReadInt32Next();
                        log.Append("\tFlags: ").Append(StringUtil2.ToHexString(flags)).Append("\r\n");
                        // A negotiate message longer than 16 bytes has domain and workstation
                        // buffers.
                        if (reader.GetValidLength() > 16)
                        {
                            int domainLength = reader.ReadInt16Next();
                            int domainMaxLength = reader.ReadInt16Next();
                            int domainOffset = reader.ReadInt32Next();
                            int payloadStart = domainOffset;
                            int workstationLength = reader.ReadInt16Next();
                            int workstationMaxLength = reader.ReadInt16Next();
                            int workstationOffset = reader.ReadInt32Next();
                            // payloadStart is the lowest payload offset, the first byte past the
                            // fixed header.
                            if (payloadStart > workstationOffset)
                            {
                                payloadStart = workstationOffset;
                            }
                            // The version is read only when header room remains before the
                            // payload, or when no payload offset is set and bytes remain. For a
                            // message from CreateNegotiateMessage with a domain, the cursor is at
                            // 32 and the payload at 40, so the version is logged.
                            if (reader.GetReadOffset() < payloadStart || payloadStart <= 0 && reader.Remaining() > 0)
                            {
                                LogVersion(reader, log);
                            }
                            // Negotiate strings are decoded as ASCII, matching
                            // CreateNegotiateMessage.
                            LogString("Supplied Domain", reader, domainOffset, domainLength, domainMaxLength, "ASCII", log);
                            LogString("Supplied Workstation", reader, workstationOffset, workstationLength, workstationMaxLength, "ASCII", log);
                        }
                    }
                    else if (messageType == 3)
                    {
                        log.Append("\tNTLM Message Type: Authenticate").Append("\r\n");
                        int lmLength = reader.ReadInt16Next();
                        int lmMaxLength = reader.ReadInt16Next();
                        int lmOffset = reader.ReadInt32Next();
                        // The lowest of the five payload offsets marks where the fixed header
                        // ends.
                        int payloadStart = lmOffset;
                        int ntLength = reader.ReadInt16Next();
                        int ntMaxLength = reader.ReadInt16Next();
                        int ntOffset = reader.ReadInt32Next();
                        if (payloadStart > ntOffset)
                        {
                            payloadStart = ntOffset;
                        }
                        int domainLength = reader.ReadInt16Next();
                        int domainMaxLength = reader.ReadInt16Next();
                        int domainOffset = reader.ReadInt32Next();
                        if (payloadStart > domainOffset)
                        {
                            payloadStart = domainOffset;
                        }
                        int userLength = reader.ReadInt16Next();
                        int userMaxLength = reader.ReadInt16Next();
                        int userOffset = reader.ReadInt32Next();
                        if (payloadStart > userOffset)
                        {
                            payloadStart = userOffset;
                        }
                        int workstationLength = reader.ReadInt16Next();
                        int workstationMaxLength = reader.ReadInt16Next();
                        int workstationOffset = reader.ReadInt32Next();
                        if (payloadStart > workstationOffset)
                        {
                            payloadStart = workstationOffset;
                        }
                        int keyLength = 0;
                        int keyMaxLength = 0;
                        int keyOffset = 0;
                        int flags = 0;
                        // The session key buffer, flags and version are read only while header
                        // room remains. For a message from CreateAuthenticateMessage with all
                        // strings present, payload starts at 72: the cursor moves from 52 to 64
                        // and then reads the version. A zero offset from an empty field makes
                        // payloadStart 0, and remaining bytes decide instead.
                        if (reader.GetReadOffset() < payloadStart || payloadStart <= 0 && reader.Remaining() > 0)
                        {
                            keyLength = reader.ReadInt16Next();
                            keyMaxLength = reader.ReadInt16Next();
                            keyOffset = reader.ReadInt32Next();
                            flags = reader.ReadInt32Next();
                            log.Append("\tFlags: ").Append(StringUtil2.ToHexString(flags)).Append("\r\n");
                            if (reader.GetReadOffset() < payloadStart || payloadStart <= 0 && reader.Remaining() > 0)
                            {
                                LogVersion(reader, log);
                            }
                        }
                        // With no flags read, flags stays 0 and strings decode as ASCII.
                        string charset = "ASCII";
                        if ((flags & 1) == 1)
                        {
                            charset = "utf-16";
                        }
                        LogString("Domain Name", reader, domainOffset, domainLength, domainMaxLength, charset, log);
                        LogString("User", reader, userOffset, userLength, userMaxLength, charset, log);
                        LogString("Workstation", reader, workstationOffset, workstationLength, workstationMaxLength, charset, log);
                        LogBytes("LM/LMv2 Response", reader, lmOffset, lmLength, lmMaxLength, log);
                        LogBytes("NTLM/NTLMv2 Response", reader, ntOffset, ntLength, ntMaxLength, log);
                        LogBytes("Session Key", reader, keyOffset, keyLength, keyMaxLength, log);
                    }
                }
                catch (System.Exception ex)
                {
                    // Parse failures become a log line so logging never breaks token generation.
                    log.Append("Log token error: " + CodedException.GetMessage(ex)).Append("\r\n");
                }
            }
            else if ((token[0] & 96) == 96)
            {
                // GSS-API branch: reads the outer header and the mechanism OID, then inspects
                // SPNEGO content.
                log.Append("Found GSS-API token:").Append("\r\n");
                try
                {
                    Asn1Writer node = new Asn1Writer(token);
                    node.ReadHeader();
                    string oid = node.ReadOidString();
                    log.Append("\tOID: ").Append(oid).Append("\r\n");
                    if (oid != null && oid.Equals("1.3.6.1.5.5.2"))
                    {
                        log.Append("\tFound SPNEGO token. ");
                        node = node.ReadChild();
                        // Explicit tag 160 marks NegTokenInit and 161 NegTokenTarg; only
                        // NegTokenInit is walked further.
                        if (node.GetExplicitTag() == 160)
                        {
                            log.Append("Init token (NegTokenInit):").Append("\r\n");
                            node = node.ReadChild();
                            while (!node.IsAtEnd())
                            {
                                Asn1Writer child = node.ReadChild();
                                if (child.GetExplicitTag() == 160)
                                {
                                    log.Append("\t\tFound mech types: ").Append("\r\n");
                                    child = child.ReadChild();
                                    while (!child.IsAtEnd())
                                    {
                                        log.Append("\t\t\t").Append(child.ReadOidString()).Append("\r\n");
                                    }
                                }
                                else if (child.GetExplicitTag() == 162)
                                {
                                    // Tag 162 carries the mechanism token, which is decoded
                                    // further only when it has a GSS header with the Kerberos OID.
                                    byte[] mechToken = child.ReadContentBytes();
                                    log.Append("\t\tFound mech token, length is ").Append((object)mechToken.Length).Append(".");
                                    if (mechToken.Length != 0 && (mechToken[0] & 96) == 96)
                                    {
                                        Asn1Writer mechNode = new Asn1Writer(mechToken);
                                        mechNode.ReadHeader();
                                        string mechOid = mechNode.ReadOidString();
                                        if (mechOid != null && mechOid.Equals("1.2.840.113554.1.2.2"))
                                        {
                                            log.Append(" Kerberos ");
                                            // The first byte of the two-byte token id selects the
                                            // Kerberos message kind; the second is skipped.
                                            int tokenType = mechNode.ReadByte();
                                            mechNode.ReadByte();
                                            if (tokenType == 1)
                                            {
                                                log.Append("KRB_AP_REQ token:").Append("\r\n");
                                                LogKerberosToken(mechNode, log, "\t\t\t");
                                            }
                                            else if (tokenType == 2)
                                            {
                                                log.Append("KRB_AP_REP token:").Append("\r\n");
                                                LogKerberosToken(mechNode, log, "\t\t\t");
                                            }
                                            else if (tokenType == 3)
                                            {
                                                log.Append("KRB_ERROR token:").Append("\r\n");
                                                LogKerberosToken(mechNode, log, "\t\t\t");
                                            }
                                            else
                                            {
                                                log.Append("Unknown type(").Append((object)tokenType).Append(")").Append("\r\n");
                                            }
                                        }
                                        else
                                        {
                                            log.Append("\t\tUnknown mech token, OID is ").Append(mechOid).Append("\r\n");
                                        }
                                    }
                                    else
                                    {
                                        log.Append("\r\n");
                                    }
                                }
                            }
                        }
                        else if (node.GetExplicitTag() == 161)
                        {
                            log.Append("Response token (NegTokenTarg).").Append("\r\n");
                        }
                        else
                        {
                            log.Append("Unknown token type (").Append(node.GetExplicitTag()).Append(").").Append("\r\n");
                        }
                    }
                    else
                    {
                        log.Append("Unknown token OID.");
                    }
                }
                catch (System.Exception ex)
                {
                    log.Append("Log token error: " + CodedException.GetMessage(ex)).Append("\r\n");
                }
            }
            else
            {
                log.Append("Unknown token type.").Append("\r\n");
            }
            // The raw hex follows every non-empty token, whatever branch logged it.
            log.Append("\tRaw Data: ").Append(FormatRaw(token)).Append("\r\n");
        }

        /// <summary>
        /// Reads and logs the 8-byte version block in the same order WriteVersion writes it, moving
        /// the reader past it.
        /// </summary>
        private static void LogVersion(PacketBuffer reader, TextBuffer2 log)
        {
            log.Append("\tOS Version: Version ");
            log.Append(reader.ReadByte());
            log.Append('.');
            log.Append(reader.ReadByte());
            log.Append(" (Build ");
            log.Append((object)reader.ReadInt16Next());
            log.Append("); ");
            reader.ReadExactBytes(3);
            log.Append("NTLM Current Revision ");
            log.Append(reader.ReadByte()).Append("\r\n");
        }

        /// <summary>
        /// Decodes the lesser of length and maximum length bytes at offset; a zero or negative
        /// length logs nothing.
        /// </summary>
        private static void LogString(string name, PacketBuffer reader, int offset, int length, int maxLength, string charset, TextBuffer2 log)
        {
            if (length > 0)
            {
                byte[] data = reader.ReadBytesAt(offset, length < maxLength ? length : maxLength);
                log.Append("\t" + name + ": ").Append(DecodeString(data, charset)).Append("\r\n");
            }
        }

        /// <summary>
        /// Same bounds as LogString, but the bytes are logged via StringUtil2.Encode instead of
        /// decoded as text.
        /// </summary>
        private static void LogBytes(string name, PacketBuffer reader, int offset, int length, int maxLength, TextBuffer2 log)
        {
            if (length > 0)
            {
                byte[] data = reader.ReadBytesAt(offset, length < maxLength ? length : maxLength);
                log.Append("\t" + name + ": ").Append(StringUtil2.ToLatin1String(StringUtil2.Encode(8, data, true))).Append("\r\n");
            }
        }

        /// <summary>
        /// Walks the ASN.1 structure of a Kerberos message and logs its protocol version and
        /// message type. For an AP-REQ it also logs the options, the ticket's version, realm and
        /// principal name parts, and the authenticator's encryption type. A null token or log does
        /// nothing.
        /// </summary>
        private static void LogKerberosToken(Asn1Writer token, TextBuffer2 log, string indent)
        {
            if ((token == null) || (log == null))
            {
                return;
            }
            if (indent == null)
            {
                indent = "";
            }
            token = token.ReadChild();
            token.ReadHeader();
            Asn1Writer element = token.ReadChild();
            log.Append(indent).Append("Pvno : ").Append(element.ReadInteger()).Append("\r\n");
            element = token.ReadChild();
            int messageType = element.ReadInteger();
            log.Append(indent).Append("NSG Type : ");
            if (messageType == 14)
            {
                log.Append("AP-REQ (14)").Append("\r\n");
                element = token.ReadChild();
                log.Append(indent).Append("APOptions: ");
                byte[] options = element.ReadContentBytes();
                // The two option bits are taken from the fourth byte from the end; shorter option
                // data is logged as unknown.
                if ((options != null) && (options.Length >= 4))
                {
                    log.Append("use-session-key(").Append((options[options.Length - 4] & 64) == 64 ? "1" : "0").Append(") ");
                    log.Append("mutual-required(").Append((options[options.Length - 4] & 32) == 32 ? "1" : "0").Append(") ");
                    log.Append(StringUtil2.ToLatin1String(StringUtil2.Encode(8, options, true))).Append("\r\n");
                }
                else
                {
                    log.Append("Unknown").Append("\r\n");
                }
                element = token.ReadChild();
                Asn1Writer ticket = element.ReadChild();
                ticket.ReadHeader();
                element = ticket.ReadChild();
                log.Append(indent).Append("Ticket: ").Append("\r\n");
                log.Append(indent).Append("\tTkt-vno: ").Append(element.ReadInteger()).Append("\r\n");
                element = ticket.ReadChild();
                log.Append(indent).Append("\tRealm: ").Append(StringUtil2.ToLatin1String(element.ReadContentBytes())).Append("\r\n");
                element = ticket.ReadChild();
                element.ReadHeader();
                // The principal name type is logged first, then each name part until its sequence
                // ends.
                log.Append(indent).Append("\tPrincipal Name: type(").Append(element.ReadChild().ReadInteger()).Append(")").Append("\r\n");
                element = element.ReadChild();
                element.ReadHeader();
                while (!element.IsAtEnd())
                {
                    log.Append(indent).Append("\t\tName: ").Append(StringUtil2.ToLatin1String(element.ReadContentBytes())).Append("\r\n");
                }
                element = token.ReadChild();
                element = element.ReadChild();
                element.ReadHeader();
                log.Append(indent).Append("Authenticator Encryption Type: ").Append(element.ReadInteger()).Append("\r\n");
            }
            else if (messageType == 30)
            {
                log.Append("KRB-ERROR (30)").Append("\r\n");
            }
            else
            {
                log.Append("Unknown (").Append((object)messageType).Append(")").Append("\r\n");
            }
        }

        /// <summary>
        /// Magic texts for the signing and sealing keys; the trailing NUL is part of the bytes
        /// hashed with the session key.
        /// </summary>
        private static string ClientSigningMagic = "session key to client-to-server signing key magic constant\0";
        private static string ClientSealingMagic = "session key to client-to-server sealing key magic constant\0";
        private static string ServerSigningMagic = "session key to server-to-client signing key magic constant\0";
        private static string ServerSealingMagic = "session key to server-to-client sealing key magic constant\0";
        /// <summary>
        /// The top flag bit, kept as uint because it exceeds int range; CreateNegotiateMessage
        /// casts it into the int flag word.
        /// </summary>
        private static uint Negotiate56Flag = 2147483648u;
        /// <summary>
        /// Version fields written into every outgoing negotiate and authenticate message.
        /// </summary>
        private static byte VersionMajor = 0;
        private static byte VersionMinor = 0;
        private static int VersionBuild = 0;
        private static int NtlmRevision = 15;
        /// <summary>
        /// Fixed 8-byte plaintext that GetLmHash encrypts under each half of the password.
        /// </summary>
        private static byte[] LmMagic = new byte[] { 75, 71, 83, 33, 64, 35, 36, 37 };
        /// <summary>
        /// Byte sequence that IsNtlmOid looks for in the text it is given.
        /// </summary>
        private static byte[] KerberosOid = new byte[] { 42, 134, 72, 134, 247, 18, 1, 2, 2 };
    }
}
