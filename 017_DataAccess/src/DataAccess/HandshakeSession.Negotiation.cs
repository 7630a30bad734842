/*
 * Builds and parses the messages of a session handshake. NegotiateSecureLogin reads an incoming
 * message, picks a cipher from the listed suites and cuts or pads the peer key to 32 bytes. It
 * stores these on a new context.LastSegment and then calls ExecuteCommand, which sends the replies
 * in an order set by isCompressed and by whether a token is passed. ReadResultSet filters a
 * delimited list of scheme codes by a descriptor's key type. WriteHandshakePacket and
 * SendSessionMessage each build a frame and pass it to ProcessBuffer.
 */
using System.Collections;

namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Splits b, converts each part with ParseSchemeCode, and keeps in input order only the
		/// codes allowed for the key type. A null descriptor gives key type 0, which matches
		/// neither branch, so the list comes back empty.
		/// </summary>
		private static ItemList ReadResultSet(ConnectionDescriptor a, string b)
		{
			string[] parts = StringDecoder.SplitString(b, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 2, 675265672), true, false) as string[];
			int[] codes = new int[parts.Length];
			for (int e = 0; e < parts.Length; e++)
			{
				codes[e] = CipherTables.ParseSchemeCode(parts[e]);
			}
			ItemList list = new ItemList();
			int keyType = 0;
			if (a != null)
			{
				keyType = a.GetKeyType();
			}
			if (keyType == 1)
			{
				for (int h = 0; h < codes.Length; h++)
				{
					int code = codes[h];
					// For key type 1, six fixed codes pass: input codes 1025 and 1027 give a list
					// holding only 1025.
					if (code == 1025 || code == 1281 || code == 1537 || code == 2052 || code == 2053 || code == 2054)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, (object)code, 333, 380);
					}
				}
			}
			else if (keyType == 3)
			{
				// Position picks the single accepted code: 0 takes 1027, 1 takes 1283 and 2 takes
				// 1539, while 2055 and 2056 pass for any Position.
				int curve = ((CipherTransform2)KeyExporter.BuildCertificateData(a)).Position;
				for (int h = 0; h < codes.Length; h++)
				{
					int code = codes[h];
					if (curve == 0 && code == 1027)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, (object)code, 743, 726);
					}
					else if (curve == 1 && code == 1283)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, (object)code, 944, 897);
					}
					else if (curve == 2 && code == 1539)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, (object)code, 971, 1018);
					}
					else if (code == 2055 || code == 2056)
					{
						MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(list, (object)code, 461, 508);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// Writes frame type 2: a fixed 16-bit value, KeyBytes, the length-prefixed session id, b,
		/// then the read cipher's compression byte.
		/// </summary>
		private void WriteHandshakePacket(TlsSessionState a, int b, int c)
		{
			ByteBuffer3 frame = this.CreateFrame(2) as ByteBuffer3;
			frame.WriteInt16(771);
			frame.WriteBytes(CipherTables.KeyBytes);
			frame.WriteInt8(a.SessionId.Length);
			frame.WriteBytes(a.SessionId);
			frame.WriteInt16(b);
			frame.WriteInt8(a.ReadCipher.GetCompression());
			ByteBuffer3 extensions = new ByteBuffer3();
			// Two extension entries follow, each written as type, length 2 and a 16-bit value: c
			// under 51 and ProtocolVersion under 43.
			extensions.WriteInt16(51);
			extensions.WriteInt16(2);
			extensions.WriteInt16(c);
			extensions.WriteInt16(43);
			extensions.WriteInt16(2);
			extensions.WriteShort(a.ProtocolVersion);
			// The block length is written before its bytes so the reader can find where the block
			// ends.
			frame.WriteInt16(extensions.GetLength());
			frame.WriteBytes(extensions.ToArray());
			this.ProcessBuffer(frame);
			this.FireStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Functions.DATE_TRUNC), 5, 1094133570));
			a.IsExtendedMasterSecret = true;
		}

		private void NegotiateSecureLogin(ByteBuffer3 a)
		{
			this.FireStatus(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 7, 675224426));
			short version = a.ReadInt16();
			// Versions below 768 are rejected before any session state is created.
			if (version < 768)
			{
				throw new AppException(278, TDS.Core.TDS_Token.DecodeCachedString(typeof(TimedLoader), 7, 1094138060));
			}
			// A new state replaces LastSegment, keeping the raw version in CompressionMethod
			// before ValidateVersion may change it.
			this.context.LastSegment = (TlsSessionState)this.CreateHandshakeState();
			this.context.LastSegment.CompressionMethod = version;
			version = this.ValidateVersion(version);
			this.context.LastSegment.ProtocolVersion = version;
			// Each suite takes 3 bytes (ReadInt24), so a field of 9 gives 3 suites.
			int count = a.ReadInt16() / 3;
			int sessionIdLength = a.ReadInt16();
			int keyLength = a.ReadInt16();
			int[] suites = new int[count];
			for (int g = 0; g < count; g++)
			{
				suites[g] = a.ReadInt24();
			}
			this.FireStatus(ConvertCodesToString(suites));
			CryptoContext2 cipher = CryptoContext2.Create(suites, this.certificate, null, this.serverName, this.hasPendingRead, this.useCompression, false, this.SelectProtocolVersion()) as CryptoContext2;
			if (cipher == null)
			{
				// Alert 2, 40 is sent before throwing, when no suite fits.
				this.WriteAlert(2, 40);
				throw new AppException(278, StringResolver.DecodeString(6L, null, 994091675, 6));
			}
			this.FireStatus(TranslateCode(version));
			this.FireStatus(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(MelmeTro.core.ConnectionOption.DecodeString(1, 1116060182, 6), cipher, '\u032A', 888));
			// The peer's session id is read only to move past it, and a generated salt becomes the
			// session id.
			a.ReadByteArray(sessionIdLength);
			byte[] sessionId = (byte[])this.GenerateSalt();
			byte[] key = a.ReadByteArray(keyLength) as byte[];
			// Keys under 16 bytes fail. A 20-byte key is copied to offset 12 of a zeroed 32-byte
			// array, and a 40-byte key keeps its last 32 bytes, taken from offset 8.
			if (keyLength < 16)
			{
				throw new AppException(278, nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675224500));
			}
			if (keyLength < 32)
			{
				byte[] padded = new byte[32];
				TimeHelper.CopyBlock(key, 0, padded, padded.Length - keyLength, keyLength);
				key = padded;
			}
			else if (keyLength > 32)
			{
				byte[] trimmed = new byte[32];
				TimeHelper.CopyBlock(key, key.Length - trimmed.Length, trimmed, 0, trimmed.Length);
				key = trimmed;
			}
			this.context.LastSegment.SessionId = sessionId;
			this.context.LastSegment.MacSecret = key;
			// Both directions get the same suite and compression 0 before UpdateSecurityLevel.
			this.context.LastSegment.ReadCipher.SetSuite(cipher);
			this.context.LastSegment.WriteCipher.SetSuite(cipher);
			this.context.LastSegment.ReadCipher.SetCompression(0);
			this.context.LastSegment.WriteCipher.SetCompression(0);
			this.context.LastSegment.UpdateSecurityLevel();
			this.ExecuteCommand(null);
		}

		private void SendSessionMessage(TlsSessionState a)
		{
			ByteBuffer3 frame = this.CreateFrame(8) as ByteBuffer3;
			ByteBuffer3 extensions = new ByteBuffer3();
			frame.WriteInt16(extensions.GetLength());
			frame.WriteBytes(extensions.ToArray());
			this.ProcessBuffer(frame);
			this.FireStatus(nsoftware.IPWorks.ECertMgr.Ⴍ(1, 5, 675224539));
		}

		private void ExecuteCommand(ChallengeToken a)
		{
			// LastSegment is written first on both paths.
			this.WriteMessage(this.context.LastSegment);
			if (!this.isCompressed)
			{
				this.context.Width = 8;
				if (this.context.FirstSegment == null)
				{
					this.context.FirstSegment = this.CreateHandshakeState() as TlsSessionState;
				}
				// With a token, its nonce becomes the write key material, then the state, client
				// certificate and finished message are sent, and no buffer is used.
				if (a != null)
				{
					this.context.LastSegment.WriteKeyMaterial = a.GetNonce();
					this.flagged = true;
					this.ProcessHandshakeState(this.context.LastSegment);
					this.SendClientCertificate();
					this.WriteFinishedMessage(this.context.LastSegment);
					return;
				}
				// The finally block releases the buffer even when a send throws.
				this.InitializeBuffer();
				try
				{
					if (this.certificate != null && !this.context.LastSegment.ReadCipher.Inner.IsModeAllowed())
					{
						this.SendCertificateChain();
					}
					this.RunStateMachine();
					if (this.hasPendingRead && !this.context.LastSegment.ReadCipher.Inner.IsModeAllowed())
					{
						this.SendHandshakeRecords();
					}
					this.WriteFooter();
				}
				finally
				{
					this.ReleaseBuffer();
				}
				return;
			}
			// Width becomes 8 only after WriteHandshake(true) succeeds.
			this.ProcessHandshake();
			this.SendSessionMessage(this.context.LastSegment);
			if (this.context.LastSegment.IsResumed)
			{
				this.SendHandshakeRecords();
			}
			this.SendCertificateChain();
			this.SendSignedCredentials();
			this.WriteFinishedMessage(this.context.LastSegment);
			this.WriteHandshake(true);
			this.context.Width = 8;
		}
	}
}
