/*
 * Builds and sends the key-exchange and signature handshake frames of a session, writing each into
 * a frame from CreateFrame and handing it to ProcessBuffer. SendAuthenticationReply and
 * SendSessionInfo encode exchange parameters and, unless the read cipher's IsModeAllowed returns
 * true, sign them with HashCredentials. ProcessState picks one of three senders by the write
 * cipher's key type, and each sender draws on the KeyExchange object held in context.LastSegment.
 * SendSignedCredentials signs the bytes returned by GetBufferedBytes and sends nothing when no
 * certificate is set.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		private void SendAuthenticationReply()
		{
			BlockHashBase exchange = BlockHashBase.CreateReverse();
			exchange.ProcessMessage(this.context.LastSegment.ReadCipher.Inner.IsFinalized(), this.bufferSize, false);
			// The values run through TlsSessionState.RemoveLeadingZero before they are
			// length-prefixed; the generator is written unchanged.
			byte[] prime = TlsSessionState.RemoveLeadingZero(exchange.GetBufferBytes());
			byte[] generator = exchange.GetInputBytes();
			byte[] publicValue = TlsSessionState.RemoveLeadingZero(exchange.ReadForward());
			// The extra 6 bytes hold three 16-bit length prefixes, so lengths of 128, 1 and 128
			// give a capacity of 263.
			var parameters = new ByteBuffer3(prime.Length + generator.Length + publicValue.Length + 6);
			parameters.WriteInt16(prime.Length);
			parameters.WriteBytes(prime);
			parameters.WriteInt16(generator.Length);
			parameters.WriteBytes(generator);
			parameters.WriteInt16(publicValue.Length);
			parameters.WriteBytes(publicValue);
			// The same parameter bytes are both copied into the frame and passed to
			// HashCredentials, so the signature covers exactly what was sent.
			byte[] parameterBytes = parameters.ToArray();
			ByteBuffer3 frame = this.CreateFrame(12);
			frame.WriteBytes(parameterBytes);
			if (!this.context.LastSegment.ReadCipher.Inner.IsModeAllowed())
			{
				// IsInitialized decides which hash name is used and, under IsTls12, which
				// algorithm strings are chosen.
				bool alternateKey = this.context.LastSegment.ReadCipher.Inner.IsInitialized();
				string hashName = alternateKey
					? ReturnValueCommand.DecodeTableEntry(1079442560, 9, 1, 5L)
					: ReturnValueCommand.DecodeTableEntry(1079448491, 25, 8, 5L);
				// Only under IsTls12 are algorithm identifier bytes from ParseEntry written
				// between the parameters and the signature.
				if (this.context.LastSegment.IsTls12())
				{
					string algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.core.SQLBrokerSSHGatewayInfo), 3, 1094184769);
					if (alternateKey)
					{
						// SecurityLevel values 1 and 2 replace both the algorithm and hashName;
						// any other level keeps the defaults chosen above.
						if (this.context.LastSegment.SecurityLevel == 1)
						{
							algorithm = MelmeTro.core.ConnectionOption.DecodeString(3, 1116046150, 3);
							hashName = ResponseParser.DecodeStringAlternate(2, 333546375, '7');
						}
						else if (this.context.LastSegment.SecurityLevel == 2)
						{
							algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.LAST_YEAR), 3, 1094128605);
							hashName = nsoftware.IPWorks.ECertMgr.Ⴍ(6, 0, 675225982);
						}
					}
					frame.WriteBytes(ParseEntry(QueryPreparationStatement.ConcatenateValues<string, string>(
						algorithm,
						alternateKey ? StringResolver.DecodeString(10L, null, 994091948, 4) : StringResolver.DecodeString(14L, null, 994091959, 6),
						273,
						263)));
				}
				// The signature goes into the frame after a 16-bit length.
				byte[] signature = this.HashCredentials(parameterBytes, hashName);
				frame.WriteInt16(signature.Length);
				frame.WriteBytes(signature);
			}
			// Storing the exchange here lets SendCipherData and SendHashedPayload call Finish,
			// ReadForward and GetOutputBytes on it later.
			this.context.LastSegment.KeyExchange = exchange;
			this.ProcessBuffer(frame);
			this.FireStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(SettingsLoader), 4, 1094138263));
		}

		private void SendSessionInfo()
		{
			// The cast throws InvalidCastException if KeyExchange holds a different type.
			var keyExchange = (BlobSessionStore)this.context.LastSegment.KeyExchange;
			keyExchange.GetBitLength();
			byte[] publicValue = keyExchange.ReadForward();
			var parameters = new ByteBuffer3();
			// The parameters are a fixed first byte of 3, a 16-bit GetCount value, then the public
			// value behind a one-byte length, so the public value must stay under 256 bytes.
			parameters.WriteInt8(3);
			parameters.WriteInt16(keyExchange.GetCount());
			parameters.WriteInt8(publicValue.Length);
			parameters.WriteBytes(publicValue);
			byte[] parameterBytes = parameters.ToArray();
			ByteBuffer3 frame = this.CreateFrame(12);
			frame.WriteBytes(parameterBytes);
			if (!this.context.LastSegment.ReadCipher.Inner.IsModeAllowed())
			{
				string hashName = ReturnValueCommand.DecodeTableEntry(1079442565, 16, 4, 13L);
				if (this.context.LastSegment.IsTls12())
				{
					// hashId is assigned on every branch, so it is always set before it is
					// written.
					int hashId;
					if (this.context.LastSegment.SecurityLevel == 1)
					{
						hashId = 4;
						hashName = MelmeTro.core.ConnectionOption.DecodeString(10, 1116046150, 3);
					}
					else if (this.context.LastSegment.SecurityLevel == 2)
					{
						hashId = 5;
						hashName = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IAtomEvents), 7, 1094128601);
					}
					else
					{
						hashId = 2;
						hashName = TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.getfilectime), 2, 1094184768);
					}
					// A read cipher key type of 11 selects 3; any other key type selects 1.
					int signatureId = this.context.LastSegment.ReadCipher.Inner.GetKeyType() == 11 ? 3 : 1;
					// Both identifiers go in as single bytes ahead of the length-prefixed
					// signature, and only under IsTls12.
					frame.WriteInt8(hashId);
					frame.WriteInt8(signatureId);
				}
				byte[] signature = this.HashCredentials(parameterBytes, hashName);
				frame.WriteInt16(signature.Length);
				frame.WriteBytes(signature);
			}
			this.ProcessBuffer(frame);
			this.FireStatus(MelmeTro.core.ConnectionOption.DecodeString(14, 1116072534, 0));
		}

		private void ProcessState()
		{
			// The switch uses the write cipher's key type; HandshakeSession.ProcessHandshakeState
			// runs after whichever sender is chosen.
			switch (this.context.LastSegment.WriteCipher.Inner.GetKeyType())
			{
			case 1:
				this.SendPort();
				break;
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				this.SendCipherData();
				break;
			default:
				this.SendHashedPayload();
				break;
			}
			this.ProcessHandshakeState(this.context.LastSegment);
		}

		private void SendPort()
		{
			// The 48 bytes are random apart from the first two, which take the high and low byte
			// of CompressionMethod; for example, 0x0303 gives 0x03 and 0x03.
			byte[] secret = CryptoHelpers.CreateRandomBytes(48);
			secret[0] = (byte)(this.context.LastSegment.CompressionMethod >> 8);
			secret[1] = (byte)(this.context.LastSegment.CompressionMethod & 0xff);
			// The secret goes to WriteCertificateVerify before it is encrypted into the frame;
			// ClearBuffer is called only after both.
			this.WriteCertificateVerify(secret);
			ByteBuffer3 frame = this.CreateFrame(16);
			this.context.LastSegment.WriteEncryptedPayload(secret, frame);
			this.ProcessBuffer(frame);
			this.FireStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(WrappedValue), 6, 1094138207));
			this.ClearBuffer(secret);
		}

		private void SendCipherData()
		{
			// Finish must run before ReadForward and GetOutputBytes so that the public value and
			// secret come from a completed exchange.
			this.context.LastSegment.KeyExchange.Finish();
			byte[] publicValue = this.context.LastSegment.KeyExchange.ReadForward();
			int length = publicValue.Length;
			ByteBuffer3 frame = this.CreateFrame(16);
			// A one-byte length prefix limits the public value to 255 bytes.
			frame.WriteInt8(length);
			frame.WriteBytes(publicValue);
			this.ProcessBuffer(frame);
			this.FireStatus(ReturnValueCommand.DecodeTableEntry(1079326413, 13, 8, 6L));
			byte[] secret = this.context.LastSegment.KeyExchange.GetOutputBytes();
			this.WriteCertificateVerify(secret);
			this.ClearBuffer(secret);
		}

		private void SendHashedPayload()
		{
			this.context.LastSegment.KeyExchange.Finish();
			byte[] publicValue = this.context.LastSegment.KeyExchange.GetFixedOutput();
			ByteBuffer3 frame = this.CreateFrame(16);
			// An odd-length value loses its first byte: 65 bytes are sent as length 64 followed by
			// bytes 1 through 64, while even lengths go out whole.
			if ((publicValue.Length & 1) != 0)
			{
				frame.WriteInt16(publicValue.Length - 1);
				frame.WriteRange(publicValue, 1, publicValue.Length - 1);
			}
			else
			{
				frame.WriteInt16(publicValue.Length);
				frame.WriteBytes(publicValue);
			}
			this.ProcessBuffer(frame);
			this.FireStatus(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 4, 675224243));
			byte[] secret = this.context.LastSegment.KeyExchange.GetOutputBytes();
			// RemoveLeadingZero is applied only to the value handed to WriteCertificateVerify;
			// ClearBuffer receives the original array.
			this.WriteCertificateVerify(TlsSessionState.RemoveLeadingZero(secret));
			this.ClearBuffer(secret);
		}

		private void SendSignedCredentials()
		{
			// Without a certificate no frame is built or sent.
			if (this.certificate == null)
			{
				return;
			}
			ByteBuffer3 frame = this.CreateFrame(15);
			byte[] handshakeBytes = this.GetBufferedBytes();
			this.WriteHexDump(StringResolver.DecodeString(4L, null, 994091951, 8), handshakeBytes);
			byte[] digest = null;
			// The digest depends on the protocol: IsSsl3 uses DeriveKeys with WriteKeyMaterial,
			// IsTls13 uses ComputeMac, and otherwise a peer key type of 1 uses ComputeFinishedHash
			// while any other type uses a named hash.
			if (this.context.LastSegment.IsSsl3())
			{
				digest = this.DeriveKeys(null, this.context.LastSegment.WriteKeyMaterial, handshakeBytes);
			}
			else if (this.context.LastSegment.IsTls13())
			{
				digest = this.context.LastSegment.ComputeMac(handshakeBytes, true);
			}
			else if (this.context.LastSegment.PeerPublicKey.GetKeyType() == 1)
			{
				digest = this.context.LastSegment.ComputeFinishedHash(handshakeBytes);
			}
			else
			{
				digest = MelmeTro.Formatters.md5hash.ComputeHash<HashAlgorithm>(
					CryptoHelpers.CreateHashNamed(ReturnValueCommand.DecodeTableEntry(1079448480, 25, 3, 14L)),
					handshakeBytes,
					831,
					879);
			}
			this.WriteHexDump(StringResolver.DecodeString(1L, null, 994092028, 2), digest);
			// ExtractSignedPayload turns the digest into the signature bytes that end the frame.
			byte[] signature = this.context.LastSegment.ExtractSignedPayload(digest);
			this.WriteHexDump(ResponseParser.DecodeStringAlternate(4, 333551236, '\u0080'), signature);
			// IsTls12 adds algorithm identifier bytes, IsTls13 adds the 16-bit ServerMacLength,
			// and other versions add nothing before the signature.
			if (this.context.LastSegment.IsTls12())
			{
				bool primaryKey = this.context.LastSegment.PeerPublicKey.GetKeyType() == 1;
				string algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.IPWorksEncrypt.EAES), 3, 1094184769);
				if (primaryKey)
				{
					if (this.context.LastSegment.SecurityLevel == 1)
					{
						algorithm = MelmeTro.core.ConnectionOption.DecodeString(8, 1116046150, 3);
					}
					else if (this.context.LastSegment.SecurityLevel == 2)
					{
						algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(ReplicateStatement.JoinStep.ReplicateJob), 8, 1094128598);
					}
				}
				frame.WriteBytes(ParseEntry(QueryPreparationStatement.ConcatenateValues<string, string>(
					algorithm,
					primaryKey ? StringResolver.DecodeString(5L, null, 994091951, 7) : StringResolver.DecodeString(3L, null, 994091952, 1),
					991,
					969)));
			}
			else if (this.context.LastSegment.IsTls13())
			{
				frame.WriteInt16(this.context.LastSegment.ServerMacLength);
			}
			// The signature always ends the frame behind a 16-bit length, whichever branch ran
			// above.
			frame.WriteInt16(signature.Length);
			frame.WriteBytes(signature);
			this.ProcessBuffer(frame);
		}
	}
}
