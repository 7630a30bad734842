namespace DataAccess
{
	internal sealed partial class ChannelSession4
	{
		/// <summary>
		/// Splits length bytes of a handshake record into messages, each a type byte, a 24-bit
		/// length and the body (HandshakeSession.ReadChunk2 is its twin). A message longer than
		/// what remains is kept in context.Iv, which ProcessMessage joins to the next record.
		/// </summary>
		private void ႠႨ(BinaryBuffer record, int length)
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
				case 20:
					{
						ReadFinished(message, length);
						AppendPayload(type, message, start, length + 4);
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
		/// (ႣႠႠ, as FlushBuffers takes it), and the extensions. The session id offered again
		/// (KeyData) resumes the session: the keys come from its kept SessionKey and the state
		/// is 8; else the new id is kept for the next resumption.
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
			store.WriteCipher.ႣႠႠ(suite);
			store.ReadCipher.ႣႠႠ(suite);
			if (store.KeyData != null && sessionId.Length != 0 && StringDecoder.BytesEqualLength(store.KeyData, sessionId))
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
		/// An empty chain ends the handshake.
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
						store.ႳႠႳ(parameters);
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
	}
}
