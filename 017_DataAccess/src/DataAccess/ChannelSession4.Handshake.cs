namespace DataAccess
{
	internal sealed partial class ChannelSession4
	{
		/// <summary>
		/// Splits length bytes of a handshake record into messages, each a type byte, a 24-bit
		/// length and the body (HandshakeSession.ReadChunk2 is its twin). A message longer than
		/// what remains is kept in context.Iv, which ProcessMessage joins to the next record.
		/// </summary>
		private void ProcessHandshakeRecord(BinaryBuffer record, int length)
		{
			do
			{
				int start = record.GetPosition();
				int size = record.ReadInt24At(start + 1) + 4;
				if (size == length)
				{
					ParseHandshakeMessage(record);
					context.Iv = null;
					length -= size;
				}
				else if (size >= length)
				{
					context.Iv = record.ReadTail(start);
					length = 0;
				}
				else
				{
					ParseHandshakeMessage(new BinaryBuffer(record.ReadBytes(size)));
					context.Iv = null;
					length -= size;
				}
			}
			while (length > 0);
		}

		/// <summary>
		/// Hands one handshake message to its handler by its wire type (HandshakeSession.ParseFields
		/// is its twin); the whole message, header included, joins the running handshake data.
		/// </summary>
		private void ParseHandshakeMessage(BinaryBuffer message)
		{
			int start = message.GetPosition();
			byte type = message.ReadByte();
			int length = message.ReadInt24();
			switch (type)
			{
				case 0:
					{
						ReadHelloRequest();
						break;
					}
				case 1:
					{
						outputBuffer = new BinaryBuffer();
						AppendPayload(type, message, start, length + 4);
						ReadClientHello(message, length);
						break;
					}
				case 2:
					{
						AppendPayload(type, message, start, length + 4);
						ReadServerHello(message, length);
						break;
					}
				case 6:
					{
						AppendPayload(type, message, start, length + 4);
						ParseEntries(message, length);
						break;
					}
				case 11:
					{
						AppendPayload(type, message, start, length + 4);
						ReadCertificate(message);
						break;
					}
				case 12:
					{
						AppendPayload(type, message, start, length + 4);
						ReadServerKeyExchange(message);
						break;
					}
				case 13:
					{
						AppendPayload(type, message, start, length + 4);
						ReadCertificateRequest(message);
						break;
					}
				case 14:
					{
						AppendPayload(type, message, start, length + 4);
						ReadServerHelloDone();
						break;
					}
				case 15:
					{
						ReadCertificateVerify(message);
						AppendPayload(type, message, start, length + 4);
						break;
					}
				case 16:
					{
						AppendPayload(type, message, start, length + 4);
						ReadClientKeyExchange(message, length);
						break;
					}
				case 20:
					{
						ReadFinished(message, length);
						AppendPayload(type, message, start, length + 4);
						// The side whose finished comes second answers the peer's: the server of a
						// new session, the client of a resumed one (IsClosed).
						if (context.IsOpen == IsClosed)
						{
							WriteSessionState();
							WriteHttpRequest(context.Transform);
						}
						retryCount = 10;
						break;
					}
				default:
					{
						WriteLine(MelmeTro.core.SQLBrokerSettingsBuilder.CombineValues<object, object>(ResponseParser.DecodeStringFromTable(0, 851931683, 'v'), type, 'ɂ', 528));
						break;
					}
			}
		}

		/// <summary>
		/// The peer's hello request (HandshakeSession.WriteAlert(buffer, length) is its twin): only
		/// an established session (count 10) answers it, with a new hello when renegotiation is
		/// enabled, else with the warning alert 100 (no renegotiation).
		/// </summary>
		private void ReadHelloRequest()
		{
			if (retryCount == 10)
			{
				if (!IsEnabledState())
				{
					SendIntPair(1, 100);
				}
				else
				{
					BuildServerResponse();
				}
			}
		}

		/// <summary>
		/// The server's hello done (HandshakeSession.RestoreSession is its twin): the client's
		/// flight goes out: its certificate and its proof when one was
		/// requested, the key exchange with the keys derived from it, the change cipher spec and
		/// the finished message.
		/// </summary>
		private void ReadServerHelloDone()
		{
			retryCount = 8;
			if (context.Transform.IsClosed)
			{
				SendKeyExchange();
			}
			DispatchOutgoing();
			if (context.Transform.IsClosed)
			{
				SendVerifyMessage();
			}
			WriteSessionState();
			WriteHttpRequest(context.Transform);
		}

		/// <summary>
		/// The peer's finished message (HandshakeSession.SendFinished is its twin), taken only in
		/// state 8: its verify data must be what ComputeFinishedData makes of the handshake so far
		/// under the peer's label, or the fatal alert 40 goes out. It joins the handshake data
		/// after the check, and the session is established (state 10, as BuildErrorMessage sets it).
		/// </summary>
		private void ReadFinished(BinaryBuffer message, int length)
		{
			if (retryCount != 8)
			{
				ThrowError(10, ReturnValueCommand.DecodeTableEntry(1079433754, 12, 3, 9L));
			}
			byte[] received = message.ReadBytes(length);
			byte[] expected = ComputeFinishedData(context.Transform, context.Transform.GetLabel(false), false);
			if (!StringDecoder.BytesEqualLength(expected, received))
			{
				ThrowError(40, DaemonDataSourceFactory.ResolveName('\n', 8, 1485175808, typeof(MelmeTro.core.ConfigSetting)));
			}
		}

		/// <summary>
		/// The server's certificate request (HandshakeSession.ReadByteBlock is its twin), as
		/// WriteParameterList writes it: the certificate types, the signature algorithms under
		/// version 771, the authorities' names; the certificate is then requested (IsClosed) and
		/// the state is 3.
		/// </summary>
		private void ReadCertificateRequest(BinaryBuffer message)
		{
			message.ReadBytes(message.ReadByte());
			if (context.Transform.IsVersion771())
			{
				message.ReadBytes(message.ReadInt16());
			}
			message.ReadBytes(message.ReadInt16());
			context.Transform.IsClosed = true;
			retryCount = 3;
		}

		/// <summary>
		/// The server's hello (HandshakeSession.ParseRecord is its twin), as WriteRequestBody
		/// writes it: the version, the server random (MacKey, as CreateKeyStore keeps it beside
		/// the client's Nonce), the session id and compression unless IsReady, the suite, which
		/// must be one BuildServerResponse offered (context.SecondList) and goes to both ciphers
		/// (SetSuite, as FlushBuffers takes it), and the extensions. The session id offered again
		/// (KeyData) resumes the session: the keys come from its kept SessionKey and the state
		/// is 8 (IsClosed marks the session resumed); else the new id is kept for the next
		/// resumption.
		/// </summary>
		private void ReadServerHello(BinaryBuffer message, int length)
		{
			CryptoKeyStore store = context.Transform;
			store.Version = message.ReadInt16();
			store.MacKey = message.ReadBytes(32);
			length -= 36;
			byte[] sessionId = DeferredResult.EmptyBytes;
			if (!IsReady)
			{
				sessionId = message.ReadBytes(message.ReadByte());
				length -= sessionId.Length + 1;
			}
			int suite = message.ReadInt16() & 65535;
			if (!IsReady)
			{
				message.ReadByte();
				length--;
			}
			if (length > 0)
			{
				message.ReadBytes(message.ReadInt16());
			}
			if (!context.SecondList.Contains(suite))
			{
				ThrowError(47, CipherTables.LookupName(47, true));
			}
			store.WriteCipher.SetSuite(suite);
			store.ReadCipher.SetSuite(suite);
			IsClosed = store.KeyData != null && sessionId.Length != 0 && StringDecoder.BytesEqualLength(store.KeyData, sessionId);
			if (IsClosed)
			{
				ProcessKeyExchange(store);
				retryCount = 8;
			}
			else
			{
				store.KeyData = sessionId;
			}
		}

		/// <summary>
		/// The server's certificate (HandshakeSession.ProcessRecord is its twin), as SendKeyExchange
		/// writes it: when IsReady, a request context with a one-byte length; then the
		/// chain with a 24-bit length, each entry a 24-bit length, its bytes and, when IsReady, a
		/// 16-bit extensions length. The first entry is the server's certificate, which MatchRecord
		/// checks with the chain (through ConditionEvaluator); it becomes the store's LocalKey,
		/// whose key CryptoKeyStore verifies the server's signature and encrypts the secret with.
		/// An empty chain ends the handshake. The server, given the client's certificate, waits
		/// for its proof (state 4).
		/// </summary>
		private void ReadCertificate(BinaryBuffer message)
		{
			if (IsReady)
			{
				message.ReadBytes(message.ReadByte());
			}
			MelmeTro.core.j2cs.JavaVector chain = new MelmeTro.core.j2cs.JavaVector();
			int listLength = message.ReadInt24();
			int read = 0;
			while (read < listLength)
			{
				int length = message.ReadInt24();
				chain.Add(message.ReadBytes(length));
				read += length + 3;
				if (IsReady)
				{
					read += message.ReadBytes(message.ReadInt16()).Length + 2;
				}
			}
			if (chain.Size() == 0)
			{
				throw new ProtocolException(276, MelmeTro.core.ConnectionOption.DecodeString(10, 1116060337, 4));
			}
			Certificate certificate = new Certificate((byte[])chain.Get(0));
			MatchRecord(certificate, chain);
			context.Transform.LocalKey = certificate;
			if (!context.IsOpen)
			{
				retryCount = 4;
			}
		}

		/// <summary>
		/// The server's key exchange (HandshakeSession.DispatchRecordType is its twin), by the
		/// suite's kind as ProcessMessages chooses it: the RSA key (SendPublicKey: modulus and
		/// exponent, each with a 16-bit length) becomes the store's RSA key; else the
		/// Diffie-Hellman values (SendSessionKey: prime, generator, server value) go to the
		/// client's side of CipherTransform4, which SendEncryptedData answers with. The signature
		/// (after the algorithm bytes under version 771, unsent for AEAD-mode suites) is checked
		/// by VerifySignature over the parameters, with the writers' hash name.
		/// </summary>
		private void ReadServerKeyExchange(BinaryBuffer message)
		{
			CryptoKeyStore store = context.Transform;
			CacheEntry suite = store.ReadCipher.Ⴐ;
			bool numeric = suite.IsNumericType();
			bool signed = true;
			string hashName;
			int start = message.GetPosition();
			switch (suite.GetFeedbackSize())
			{
				case 2:
				case 3:
					{
						System.Security.Cryptography.RSAParameters parameters = new System.Security.Cryptography.RSAParameters();
						parameters.Modulus = message.ReadBytes(message.ReadInt16());
						parameters.Exponent = message.ReadBytes(message.ReadInt16());
						store.setRSAPublicKey(parameters);
						hashName = numeric ? ReturnValueCommand.DecodeTableEntry(1079442564, 20, 5, 2L) : ReturnValueCommand.DecodeTableEntry(1079448482, 27, 1, 14L);
						break;
					}
				default:
					{
						CipherTransform4 handshake = CipherTransform4.CreateDefault();
						handshake.SetInput(message.ReadBytes(message.ReadInt16()));
						handshake.SetOutput(message.ReadBytes(message.ReadInt16()));
						handshake.SetCarryFromBytes(message.ReadBytes(message.ReadInt16()));
						store.Handshake = handshake;
						signed = !suite.IsAeadMode();
						hashName = numeric ? ReturnValueCommand.DecodeTableEntry(1079442565, 11, 4, 8L) : ReturnValueCommand.DecodeTableEntry(1079448480, 18, 3, 3L);
						break;
					}
			}
			byte[] signedData = ByteConverter.SliceBytes(message.GetBuffer(), start, message.GetPosition() - start);
			if (signed)
			{
				if (store.IsVersion771())
				{
					message.ReadBytes(2);
				}
				VerifySignature(signedData, message, hashName);
			}
		}

		/// <summary>
		/// The client's hello in the two-byte-header format (HandshakeSession.NegotiateSecureLogin
		/// is its twin), as WriteHandshakeMessage writes it: the version (kept as received in
		/// Revision, resolved in Version), the three list lengths, the suites (three bytes each),
		/// the session id, read only to pass it (a new one is made), and the challenge, the
		/// client's random (Nonce) padded or cut to 32 bytes. The suite is the first of the offered
		/// that the server's certificate takes (alert 40 when none); then the server's flight.
		/// </summary>
		private void ReadServerResponse(BinaryBuffer message)
		{
			short version = message.ReadInt16();
			context.Transform = CreateKeyStore();
			CryptoKeyStore store = context.Transform;
			store.Revision = version;
			store.Version = ResolveVersion(version);
			int count = message.ReadInt16() / 3;
			int sessionIdLength = message.ReadInt16();
			int keyLength = message.ReadInt16();
			int[] suites = new int[count];
			for (int i = 0; i < count; i++)
			{
				suites[i] = message.ReadInt24();
			}
			WriteLine(BuildEscapedText(suites));
			CacheEntry suite = CacheEntry.FindMatch(suites, context.Options, Key, context.HasPadding, context.HasValue, false);
			if (suite == null)
			{
				ThrowError(40, CipherTables.LookupName(40, true));
			}
			message.ReadBytes(sessionIdLength);
			store.KeyData = GenerateRandomKey();
			byte[] key = message.ReadBytes(keyLength);
			if (keyLength < 16)
			{
				throw new ProtocolException(278, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675224500));
			}
			store.Nonce = new byte[32];
			if (keyLength < 32)
			{
				System.Array.Copy(key, 0, store.Nonce, 32 - keyLength, keyLength);
			}
			else
			{
				System.Array.Copy(key, keyLength - 32, store.Nonce, 0, 32);
			}
			store.WriteCipher.SetSuite(suite.GetId());
			store.ReadCipher.SetSuite(suite.GetId());
			SendServerHello(store, null);
		}

		/// <summary>
		/// The server's flight after the client's hello (HandshakeSession.ExecuteCommand is its
		/// twin, below version 772): the server hello, the certificate, the key exchange, the
		/// certificate request when the client's certificate is asked for and not an AEAD-mode
		/// suite, and the hello done; the state is then 8. A resumed session (IsClosed) sends the
		/// server hello, then the change cipher spec and the finished message with the keys made
		/// from its kept master secret.
		/// </summary>
		private void SendServerHello(CryptoKeyStore store, CacheEntry2 resumed)
		{
			WriteRequestBody(store);
			retryCount = 8;
			IsClosed = resumed != null;
			if (IsClosed)
			{
				store.SessionKey = resumed.GetSessionKey();
				ProcessKeyExchange(store);
				WriteSessionState();
				WriteHttpRequest(store);
				return;
			}
			SendKeyExchange();
			ProcessMessages();
			if (context.HasPadding && !store.WriteCipher.Ⴐ.IsAeadMode())
			{
				WriteParameterList();
			}
			WriteHeader();
		}

		/// <summary>
		/// The client's hello (HandshakeSession.ReadPacketFields is its twin, below version 772), as
		/// BuildServerResponse writes it: the version (kept as received in Revision, resolved in
		/// Version), the client's random (Nonce, beside the server's MacKey that CreateKeyStore
		/// made), the session id, the suites (two bytes each), the compression methods, which must
		/// hold the null one (alert 40), and the extensions, whose block must fill the rest
		/// (alert 50). An established session takes a new hello only with renegotiation enabled,
		/// else it answers with the warning alert 100. The suite is the first of the offered that
		/// the server's certificate takes (alert 40 when none); a session id the store knows
		/// (LoadToken) resumes that session, else a new id is made; then the server's flight.
		/// </summary>
		private void ReadClientHello(BinaryBuffer message, int length)
		{
			if (retryCount == 10 && !IsEnabledState())
			{
				SendIntPair(1, 100);
				return;
			}
			if (retryCount != 10 && retryCount != 2)
			{
				ThrowError(10, DaemonDataSourceFactory.ResolveName('v', 3, 1485175728, typeof(nsoftware.IPWorks.DefaultEAtomEvents)));
			}
			int end = message.GetPosition() + length;
			short version = message.ReadInt16();
			context.Transform = CreateKeyStore();
			CryptoKeyStore store = context.Transform;
			store.Revision = version;
			store.Version = ResolveVersion(version);
			store.Nonce = message.ReadBytes(32);
			byte[] sessionId = message.ReadBytes(message.ReadByte());
			CacheEntry2 cached = sessionId.Length != 0 ? LoadToken(sessionId) : null;
			int[] suites = new int[message.ReadInt16() / 2];
			for (int i = 0; i < suites.Length; i++)
			{
				suites[i] = message.ReadInt16() & 65535;
			}
			WriteLine(BuildEscapedText(suites));
			if (System.Array.IndexOf(message.ReadBytes(message.ReadByte()), (byte)0) < 0)
			{
				SendIntPair(2, 40);
				throw new ProtocolException(278, ResponseParser.DecodeStringAlternate(1, 333551405, 'B'));
			}
			int remaining = end - message.GetPosition();
			if (remaining > 0 && ReadValues(message, 2, 2, 2, new MelmeTro.core.j2cs.JavaVector(), new MelmeTro.core.j2cs.JavaVector()) != remaining)
			{
				ThrowError(50, DaemonDataSourceFactory.ResolveName('W', 3, 1485152719, typeof(prirolor.SQLiteDataAccess)));
			}
			CacheEntry suite = CacheEntry.FindMatch(suites, context.Options, Key, context.HasPadding, context.HasValue, false);
			if (suite == null)
			{
				ThrowError(40, CipherTables.LookupName(40, true));
			}
			store.KeyData = cached != null ? sessionId : GenerateRandomKey();
			store.WriteCipher.SetSuite(suite.GetId());
			store.ReadCipher.SetSuite(suite.GetId());
			SendServerHello(store, cached);
		}

		/// <summary>
		/// The client's key exchange (HandshakeSession.ProcessHandshakeMessage is its twin), taken
		/// in state 8, or 4 after the client's certificate, by the suite's kind as DispatchOutgoing
		/// writes it: the premaster secret under the server's key (SendSequence: a 16-bit length
		/// from version 769), whose first two bytes must repeat the version the client offered,
		/// else 48 random bytes take its place and the handshake fails only at the finished check;
		/// or the client's Diffie-Hellman value (SendEncryptedData), which the server's side of
		/// CipherTransform4 (SendSessionKey) turns into the shared secret. The master secret and
		/// the keys follow, as DispatchOutgoing makes them on the client.
		/// </summary>
		private void ReadClientKeyExchange(BinaryBuffer message, int length)
		{
			if (retryCount != 8 && retryCount != 4)
			{
				ThrowError(10, ReturnValueCommand.DecodeTableEntry(1079433734, 10, 2, 7L));
			}
			CryptoKeyStore store = context.Transform;
			switch (store.ReadCipher.Ⴐ.GetFeedbackSize())
			{
				case 1:
				case 2:
					{
						int size = store.IsAtLeastVersion769() ? message.ReadInt16() : length;
						byte[] secret = store.EncryptRsaKey(message.ReadBytes(size));
						if (secret[0] != (byte)(store.Revision >> 8) || secret[1] != (byte)(store.Revision & 255))
						{
							secret = CryptoHelper.CreateRandomBytes(48);
							WriteLine(ReturnValueCommand.DecodeTableEntry(1079433787, 22, 3, 0L));
						}
						ComputeSessionKey(secret);
						ZeroFill(secret);
						break;
					}
				default:
					{
						byte[] value = message.ReadBytes(message.ReadInt16());
						if (value.Length == 0)
						{
							if (store.LocalKey == null)
							{
								throw new ProtocolException(276, ResponseParser.DecodeStringAlternate(7, 333551124, 'E'));
							}
							throw new ProtocolException(278, MelmeTro.Formatters.toitalic.DecodeString(991522568, 'ß', 2));
						}
						store.Handshake.SetCarryFromBytes(value);
						byte[] shared = store.Handshake.GetFinalOutput();
						ComputeSessionKey(CryptoKeyStore.TrimLeadingZero(shared));
						ZeroFill(shared);
						break;
					}
			}
			ProcessKeyExchange(store);
		}

		/// <summary>
		/// The client's certificate verify (HandshakeSession.ComputeResponse is its twin), taken
		/// only in state 4, as SendVerifyMessage writes it: the two algorithm bytes under version
		/// 771, the signature scheme under the later versions, then the signature with a 16-bit
		/// length. The handshake so far, this message not yet in it, is hashed as SendVerifyMessage
		/// hashes it, by the client's certificate (LocalKey); the signature must verify under that
		/// certificate with the hash CryptoKeyStore.SignData names, or the handshake fails; the
		/// state is then 8.
		/// </summary>
		private void ReadCertificateVerify(BinaryBuffer message)
		{
			if (retryCount != 4)
			{
				ThrowError(10, ResponseParser.DecodeStringAlternate(0, 333551535, '\''));
			}
			CryptoKeyStore store = context.Transform;
			string hashName = null;
			if (store.IsVersion771())
			{
				message.ReadBytes(2);
			}
			else if (store.IsKnownVersion())
			{
				hashName = ResourceTables.FormatStatusText(message.ReadInt16());
			}
			byte[] signature = message.ReadBytes(message.ReadInt16());
			byte[] payload = GetPayloadBytes();
			bool rsa = store.LocalKey.GetKeyType() == 1;
			byte[] hash;
			if (store.IsVersion768())
				hash = ComputeSsl3Hash(null, store.SessionKey, payload);
			else if (store.IsKnownVersion())
				hash = store.ComputeMac(payload, false);
			else if (rsa)
				hash = store.ComputeHash(payload);
			else
				hash = MelmeTro.Formatters.md5hash.ComputeDigest<System.Security.Cryptography.HashAlgorithm>(CryptoHelper.CreateHashAlgorithmByName(ReturnValueCommand.DecodeTableEntry(1079448480, 26, 3, 10L)), payload, 497, 417);
			if (hashName == null)
			{
				if (!rsa)
					hashName = ReturnValueCommand.DecodeTableEntry(1079448487, 3, 4, 13L);
				else if (store.KeyKind == 1)
					hashName = ResponseParser.DecodeStringAlternate(3, 333546374, '`');
				else if (store.KeyKind == 2)
					hashName = nsoftware.IPWorks.ECertMgr.DecodeString(9, 8, 675225974);
				else
					hashName = ReturnValueCommand.DecodeTableEntry(1079442569, 23, 8, 2L);
			}
			if (!store.VerifySignature(hash, signature, hashName))
			{
				throw new ProtocolException(276, ResponseParser.DecodeStringAlternate(4, 333551175, 'V'));
			}
			retryCount = 8;
		}
	}
}
