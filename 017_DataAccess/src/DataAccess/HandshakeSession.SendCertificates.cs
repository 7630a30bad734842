/*
 * Builds and sends outgoing handshake messages, alerts and cipher switches, all over the shared
 * context and its FirstSegment and LastSegment. Most senders write into a frame from CreateFrame
 * and pass it to ProcessBuffer, then report through FireStatus. Alerts and the one-byte cipher
 * switch go through SendPacket instead. RunStateMachine chooses which key-exchange sender runs
 * from the read cipher's key type. SendClientCertificate moves cipher state from LastSegment into
 * FirstSegment, so it must run before code that relies on FirstSegment.WriteCipher.
 */
using System.Security.Cryptography;

namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec {
		private void SendHandshakeRecords() {
			ByteBuffer3 frame = CreateFrame(13);
			// A one-byte count of 2 is followed by exactly two one-byte entries.
			frame.WriteInt8(2);
			frame.WriteInt8(1);
			frame.WriteInt8(2);
			// Only for TLS 1.2 is a two-byte-length-prefixed algorithm list inserted before the
			// name list.
			if (context.LastSegment.IsTls12()) {
				byte[] algorithms = ParseEntry(ResponseParser.DecodeStringFromTable(3, 851931244, 'À'));
				frame.WriteInt16(algorithms.Length);
				frame.WriteBytes(algorithms);
			}
			CertEventSink sink = new CertEventSink();
			ItemList authorities = sink.BuildCertResult() as ItemList;
			// The list length is written as zero first and patched at the end, because the total
			// is known only after the loop.
			int lengthPosition = frame.GetPosition();
			frame.WriteInt16(0);
			int totalLength = 0;
			for (int index = 0; index < authorities.CountItems(); index++) {
				byte[] name = (byte[])authorities.GetValueAt(index);
				// Names stop once the next one, with its 2-byte prefix, would push the frame past
				// 16384 bytes; later names are dropped.
				if (frame.GetPosition() + name.Length + 2 > 16384) {
					FireStatus(ResponseParser.DecodeStringAlternate(3, 333551299, 'æ'));
					break;
				}
				frame.WriteInt16(name.Length);
				frame.WriteBytes(name);
				// Each name adds its length plus 2; names of 100 and 50 bytes give a patched total
				// of 154.
				totalLength += name.Length + 2;
			}
			frame.WriteInt16At(lengthPosition, totalLength);
			ProcessBuffer(frame);
			context.Width = 3;
			FireStatus(MelmeTro.core.MIMEPart.Ⴃ(null, 4, '\u0091', 278936573));
		}

		private void SendClientCertificate() {
			ByteBuffer3 message = new ByteBuffer3();
			// The single byte 1 is sent as packet type 20 before the write cipher is activated
			// below.
			message.WriteInt8(1);
			SendPacket(20, context.LastSegment.ProtocolVersion, message);
			if (!context.IsActive) {
				checksum = context.LastSegment.CreateCipherStream();
				checksum.SetLabel(context.Label);
				Dispatch(context.LastSegment.CreateCipherStream());
			}
			// When active with an existing FirstSegment, only its write cipher is swapped;
			// otherwise the whole LastSegment becomes FirstSegment.
			if (context.IsActive && context.FirstSegment != null) {
				context.FirstSegment.WriteCipher = context.LastSegment.WriteCipher;
			} else {
				context.FirstSegment = context.LastSegment;
			}
			context.FirstSegment.WriteCipher.Activate();
			FireStatus(nsoftware.IPWorks.ECertMgr.Ⴍ(11, 4, 675224186));
		}

		private void WriteFinishedMessage(TlsSessionState session) {
			// The key block and ProcessMessage both get true, and ProcessMessage's output is the
			// whole frame body.
			byte[] keyBlock = session.SelectKeyBlock(true) as byte[];
			ByteBuffer3 frame = CreateFrame(20);
			frame.WriteBytes(ProcessMessage(session, keyBlock, true));
			ProcessBuffer(frame);
			FireStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(MimeSession), 3, 1094138344));
		}

		private void ResetCipherStates(TlsSessionState session) {
			// Suites are reset from each inner cipher's mode before keys are loaded. The first key
			// and IV go to reinitialization and the second to initialization, and both ciphers are
			// activated only once all of this is done.
			session.ReadCipher.SetSuite(session.ReadCipher.Inner.GetMode());
			session.WriteCipher.SetSuite(session.WriteCipher.Inner.GetMode());
			session.ReinitializeCiphers(session.FirstTrafficKey, session.FirstTrafficIv);
			session.InitializeCiphers(session.SecondTrafficKey, session.SecondTrafficIv);
			session.SetCipherIvs(session.FirstTrafficIv, session.SecondTrafficIv);
			session.ReadCipher.Activate();
			session.WriteCipher.Activate();
		}

		private void WriteAlert(int level, int description) {
			ByteBuffer3 alert = new ByteBuffer3(2);
			alert.WriteInt8(level);
			alert.WriteInt8(description);
			// LastSegment's version is used when LastSegment exists; otherwise FirstSegment's,
			// which must then be non-null.
			short snapshotType = context.LastSegment?.ProtocolVersion ?? context.FirstSegment.ProtocolVersion;
			SendPacket(21, snapshotType, alert);
		}

		private byte[] GetBufferedBytes()
		{
			return outputBuffer.ToArray();
		}

		private void SendCertificateChain() {
			ByteBuffer3 frame = CreateFrame(11);
			// In compressed mode the body starts with a one-byte length and FinishedLabel's bytes,
			// or a zero length when the label is null.
			if (isCompressed) {
				frame.WriteInt8(context.LastSegment.FinishedLabel == null ? 0 : context.LastSegment.FinishedLabel.Length);
				if (context.LastSegment.FinishedLabel != null) {
					frame.WriteBytes(context.LastSegment.FinishedLabel);
				}
			}
			if (certificate == null) {
				// Without a certificate, an empty list of 24-bit length zero is sent.
				frame.WriteInt24(0);
				if (context.LastSegment.IsInitialized && context.LastSegment.IsResumed) {
					FireStatus(MelmeTro.core.ConnectionOption.DecodeString(5, 1116072460, 3));
				}
			} else {
				ByteBuffer3 entries = new ByteBuffer3();
				ConnectionDescriptor[] chain = null;
				try {
					chain = certificate.ReadEntries(context.Author);
				} catch (AppException) {
					RaiseError(279, MelmeTro.core.MIMEPart.Ⴃ(null, 5, 'ù', 278936538));
					chain = new ConnectionDescriptor[] { certificate };
				}
				for (int index = 0; index < chain.Length; index++) {
					// For chains longer than one the last entry is left out; with 3 entries only
					// indices 0 and 1 are written, while a single entry is still sent.
					if (index == chain.Length - 1 && index > 0) {
						break;
					}
					byte[] encoded = chain[index].GetEncoded() as byte[];
					// Entries with no encoding are skipped rather than written with a zero length.
					if (encoded == null || encoded.Length <= 0) {
						continue;
					}
					entries.WriteInt24(encoded.Length);
					entries.WriteBytes(encoded);
					// Compressed mode follows each entry with a 16-bit zero.
					if (isCompressed) {
						entries.WriteInt16(0);
					}
				}
				frame.WriteInt24(entries.GetLength());
				frame.WriteRange(entries.GetBuffer(), 0, entries.GetLength());
			}
			ProcessBuffer(frame);
			FireStatus(ResponseParser.DecodeStringFromTable(7, 851931250, '\u0002'));
		}

		private void RunStateMachine() {
			// Key types 2 and 3 send RSA parameters only when the key is valid, 5 to 10 and 11 to
			// 13 have their own senders, and any other type sends nothing.
			switch (context.LastSegment.ReadCipher.Inner.GetKeyType()) {
			case 2:
			case 3:
				if (context.LastSegment.HasValidRsaKey()) {
					SendRsaPublicKey();
				}
				break;
			case 5:
			case 6:
			case 7:
			case 8:
			case 9:
			case 10:
				SendAuthenticationReply();
				break;
			case 11:
			case 12:
			case 13:
				SendSessionInfo();
				break;
			}
		}

		private void SendRsaPublicKey()
		{
			RSAParameters rSAParameters = TlsSessionState.LoadRsaParameters();
			// Leading zeros are stripped from both the modulus and the exponent, so the written
			// lengths are the trimmed ones.
			byte[] array = TlsSessionState.RemoveLeadingZero(rSAParameters.Modulus);
			byte[] array2 = TlsSessionState.RemoveLeadingZero(rSAParameters.Exponent);
			context.LastSegment.SetRsaParameters(rSAParameters);
			// The capacity is both values plus their two 2-byte prefixes; a 256-byte modulus and a
			// 3-byte exponent give 263.
			ByteBuffer3 parameters = new ByteBuffer3(array.Length + array2.Length + 4);
			parameters.WriteInt16(array.Length);
			parameters.WriteBytes(array);
			parameters.WriteInt16(array2.Length);
			parameters.WriteBytes(array2);
			byte[] dBProperty = parameters.ToArray();
			ByteBuffer3 txtMessageOut = CreateFrame(12);
			txtMessageOut.WriteBytes(dBProperty);
			bool strongCipher = context.LastSegment.ReadCipher.Inner.IsInitialized();
			string text = strongCipher ? ReturnValueCommand.DecodeTableEntry(1079442567, 24, 6, 10L) : ReturnValueCommand.DecodeTableEntry(1079448487, 12, 4, 5L);
			if (context.LastSegment.IsTls12())
			{
				string algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(CompositeWriter), 7, 1094184773);
				// Security levels 1 and 2 override both the algorithm and the hash text, but only
				// when strongCipher is true.
				if (strongCipher && context.LastSegment.SecurityLevel == 1)
				{
					algorithm = MelmeTro.core.ConnectionOption.DecodeString(15, 1116046151, 2);
					text = ResponseParser.DecodeStringAlternate(6, 333546371, '\0');
				}
				if (strongCipher && context.LastSegment.SecurityLevel == 2)
				{
					algorithm = TDS.Core.TDS_Token.DecodeCachedString(typeof(TransferChannel), 1, 1094128607);
					text = nsoftware.IPWorks.ECertMgr.Ⴍ(11, 3, 675225981);
				}
				txtMessageOut.WriteBytes(ParseEntry(QueryPreparationStatement.ConcatenateValues<string, string>(algorithm, strongCipher ? StringResolver.DecodeString(5L, null, 994091950, 6) : StringResolver.DecodeString(13L, null, 994091957, 4), 548, 562)));
			}
			// The hash covers only the encoded RSA parameters and not the algorithm bytes, and it
			// is written with a 16-bit length prefix.
			byte[] array3 = HashCredentials(dBProperty, text);
			txtMessageOut.WriteInt16(array3.Length);
			txtMessageOut.WriteBytes(array3);
			ProcessBuffer(txtMessageOut);
			FireStatus(DaemonDataSourceFactory.ResolveName('\u008F', 8, 1485175963, typeof(UserPrivilegeQuery)));
		}
	}
}
