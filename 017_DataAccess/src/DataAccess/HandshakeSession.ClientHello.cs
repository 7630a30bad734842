/*
 * Parses a client hello record from a ByteBuffer3 and sets up the handshake state that follows
 * from it. ReadPacketFields reads the fixed fields in order (version, 32 random bytes, session id,
 * cipher suite list, compression list), then an optional extension block. It matches the extension
 * contents against the configured group names and supported schemes. Then it builds a
 * CryptoContext2 and a key exchange object, and stores them all on context.LastSegment. It ends by
 * handing the cached session lookup to ExecuteCommand, or returns early after writing a reply
 * built from a hash of outputBuffer.
 */
using System;
using System.Collections;

namespace DataAccess {
	internal sealed partial class HandshakeSession : IStreamCodec {
		/// <summary>
		/// Reads fields strictly in wire order, so any reordering desynchronises the buffer. Width
		/// must be 2 or 10, and width 10 is refused with the 1/100 alert unless IsSecureMode holds.
		/// </summary>
		private void ReadPacketFields(ByteBuffer3 packet, int stringKey) {
			FireStatus(MelmeTro.Formatters.toitalic.Ⴃ(991521083, '§', 3));
			if (context.Width == 10 && !IsSecureMode()) {
				FireStatus(MelmeTro.core.ConnectionOption.DecodeString(stringKey, 1116061144, 8));
				WriteAlert(1, 100);
				return;
			}
			if (context.Width != 10 && context.Width != 2) {
				ReportError(DaemonDataSourceFactory.ResolveName('v', 3, 1485175728, typeof(nsoftware.IPWorks.DefaultEAtomEvents)));
			}
			FireStatus(ReadText());
			// A fresh state replaces LastSegment unless isCompressed is already set and the
			// existing segment has IsExtendedMasterSecret, in which case the earlier segment is
			// kept and reused.
			if (!isCompressed || context.LastSegment == null || !context.LastSegment.IsExtendedMasterSecret) {
				context.LastSegment = (TlsSessionState)CreateHandshakeState();
			}

			short version = packet.ReadInt16();
			// The raw value is stored before ValidateVersion may change it, so CompressionMethod
			// keeps what the client sent.
			context.LastSegment.CompressionMethod = version;
			version = ValidateVersion(version);
			context.LastSegment.ProtocolVersion = version;
			context.LastSegment.MacSecret = packet.ReadByteArray(32);
			byte[] sessionId = packet.ReadByteArray(packet.ReadByte());
			object cached = ReadMessage(sessionId);

			// The length prefix counts bytes, and each suite takes two, so a prefix of 8 gives 4
			// suites. The mask turns a negative short into its unsigned code, for example -16337
			// into 49199.
			int suiteCount = packet.ReadInt16() / 2;
			int[] suites = new int[suiteCount];
			for (int h = 0; h < suiteCount; h++) {
				suites[h] = packet.ReadInt16() & 65535;
			}
			FireStatus(ConvertCodesToString(suites));

			byte[] compressions = packet.ReadByteArray(packet.ReadByte());
			// Stays -1 unless some entry is 0. An empty or all-nonzero list therefore ends in the
			// 2/40 alert and an AppException.
			int compression = -1;
			for (int h = 0; h < compressions.Length; h++) {
				if (compressions[h] == 0) {
					compression = compressions[h];
					break;
				}
			}
			if (compression != 0) {
				WriteAlert(2, 40);
				throw new AppException(278, ResponseParser.DecodeStringAlternate(1, 333551405, 'B'));
			}

			ItemList extensionTypes = new ItemList();
			ItemList extensionData = new ItemList();
			// The extension block must be consumed exactly; any surplus or shortfall against the
			// remaining byte count is a protocol error 50.
			int remaining = packet.GetRemaining();
			if (remaining > 0) {
				int read = ReadBlock(packet, 2, 2, 2, extensionTypes, extensionData);
				if (read != remaining) {
					ThrowProtocolError(50, DaemonDataSourceFactory.ResolveName('W', 3, 1485152719, typeof(prirolor.SQLiteDataAccess)));
				}
			}

			ItemList keyShareGroups = new ItemList();
			ItemList keyShareData = new ItemList();
			ItemList primaryMatches = new ItemList();
			ItemList secondaryMatches = new ItemList();
			int signatureScheme = 0;

			// extensionTypes and extensionData are parallel lists, so index h pairs a type with
			// its body. Types not listed below are skipped.
			for (int h = 0; h < extensionTypes.CountItems(); h++) {
				int type = (int)extensionTypes.GetValueAt(h);
				byte[] data = (byte[])extensionData.GetValueAt(h);
				switch (type) {
				case 10: {
					ItemList groups = new ItemList();
					int groupsRead = ReadSegment(new ByteBuffer3(data), 2, 2, groups);
					if (groupsRead != data.Length) {
						ThrowProtocolError(50, MelmeTro.Formatters.toitalic.Ⴃ(991502753, '\u0018', 4));
					}
					// Each offered group is added at most once to each match list, in the client's
					// order, if any configured name maps to it through TokenToCode.
					string[] primaryNames = (string[])StringDecoder.SplitString(certificateFile, nsoftware.IPWorks.ECertMgr.Ⴍ(stringKey, 5, 675265679), true, false);
					string[] secondaryNames = (string[])StringDecoder.SplitString(certificatePath, nsoftware.IPWorks.ECertMgr.Ⴍ(15, 6, 675265676), true, false);
					for (int x = 0; x < groups.CountItems(); x++) {
						int group = (int)groups.GetValueAt(x);
						for (int cf = 0; cf < primaryNames.Length; cf++) {
							if (CipherTables.TokenToCode(primaryNames[cf]) == group) {
								MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(primaryMatches, (object)group, 9, 56);
								break;
							}
						}
						for (int cf = 0; cf < secondaryNames.Length; cf++) {
							if (CipherTables.TokenToCode(secondaryNames[cf]) == group) {
								MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(secondaryMatches, (object)group, 235, 218);
								break;
							}
						}
					}
					break;
				}
				case 13: {
					ItemList schemes = new ItemList();
					int schemesRead = ReadSegment(new ByteBuffer3(data), 2, 2, schemes);
					if (schemesRead != data.Length) {
						ThrowProtocolError(50, MelmeTro.core.ConnectionOption.DecodeString(10, 1116073980, 1));
					}
					// The first client scheme found in the supported list wins. It is written to
					// both MAC length fields and ends the outer loop. If none matches,
					// signatureScheme stays 0.
					ItemList supported = ReadResultSet(certificate, clientCertFile) as ItemList;
					for (int x = 0; x < schemes.CountItems(); x++) {
						int scheme = (int)schemes.GetValueAt(x);
						for (int cf = 0; cf < supported.CountItems(); cf++) {
							if (scheme == (int)supported.GetValueAt(cf)) {
								context.LastSegment.ClientMacLength = scheme;
								signatureScheme = scheme;
								break;
							}
						}
						if (signatureScheme != 0) {
							context.LastSegment.ServerMacLength = signatureScheme;
							break;
						}
					}
					if (isSecure) {
						WriteMessage(QueryPreparationStatement.ConcatenateValues<string, string>(DaemonDataSourceFactory.ResolveName('\u0091', 3, 1485152313, typeof(MelmeTro.core.SQLBrokerAppInfo)), CipherTables.ErrorMessageFor(context.LastSegment.ClientMacLength), 967, 977));
						WriteMessage(QueryPreparationStatement.ConcatenateValues<string, string>(TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.VariableBoundary.GreaterOrEqualEqual), 6, 1094144988), CipherTables.ErrorMessageFor(context.LastSegment.ServerMacLength), 569, 559));
					}
					break;
				}
				case 43: {
					ItemList versions = new ItemList();
					// Entries here have a one-byte list length and two-byte values, unlike the
					// other lists.
					ReadSegment(new ByteBuffer3(data), 1, 2, versions);
					for (int x = 0; x < versions.CountItems(); x++) {
						version = (short)((int)versions.GetValueAt(x) & 65535);
						try {
							// ValidateVersion throwing skips to the next entry. The first entry
							// that passes sets isCompressed and ProtocolVersion, and version keeps
							// the last entry tried.
							if (!TlsSessionState.IsTls13Version(version) || !HasTimeoutFlags()) {
								version = ValidateVersion(version);
							}
							isCompressed = TlsSessionState.IsTls13Version(version);
							context.LastSegment.ProtocolVersion = version;
						} catch (Exception) {
							continue;
						}
						break;
					}
					break;
				}
				case 45: {
					// The mode bytes are read only to check that the count matches the body
					// length; their values are discarded.
					ByteBuffer3 modes = new ByteBuffer3(data);
					int modeCount = modes.ReadByte();
					while (modeCount > 0) {
						modes.ReadByte();
						modeCount--;
					}
					if (modes.GetRemaining() != 0) {
						ThrowProtocolError(50, MelmeTro.core.MIMEPart.Ⴃ(null, 4, '"', 278946678));
					}
					break;
				}
				case 51: {
					int shareRead = ReadBlock(new ByteBuffer3(data), 2, 2, 2, keyShareGroups, keyShareData);
					if (shareRead != data.Length) {
						ThrowProtocolError(50, ResponseParser.DecodeStringAlternate(6, 333561797, 'v'));
					}
					break;
				}
				default:
					break;
				}
			}

			// When key is 12288, only a client that set isCompressed is accepted.
			if (key == 12288 && !isCompressed) {
				WriteAlert(2, 40);
				throw new AppException(278, StringResolver.DecodeString(11L, null, 994091610, 3));
			}
			if (isCompressed && signatureScheme == 0) {
				ThrowProtocolError(40, nsoftware.IPWorks.ECertMgr.Ⴍ(stringKey, 4, 675236548));
			}

			// The group list passed in depends on isCompressed: primaryMatches if set, otherwise
			// secondaryMatches. A null result means no usable suite, so the 2/40 alert is sent.
			CryptoContext2 cipher = CryptoContext2.Create(suites, certificate, isCompressed ? primaryMatches : secondaryMatches, serverName, hasPendingRead, useCompression, isCompressed, SelectProtocolVersion()) as CryptoContext2;
			if (cipher == null) {
				WriteAlert(2, 40);
				throw new AppException(278, StringResolver.DecodeString(13L, null, 994091676, 1));
			}
			FireStatus(TranslateCode(version));
			FireStatus(MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(MelmeTro.core.ConnectionOption.DecodeString(stringKey, 1116060180, 4), cipher, 'Ɩ', 452));

			// For version 771 or 770 the marker overwrites the tail of PreMasterSecret. With a
			// 32-byte array and an 8-byte marker, the copy starts at index 24.
			if (HasTimeoutFlags() && !TlsSessionState.IsTls13Version(version) && !isCompressed) {
				byte[] marker = null;
				if (version == 771) {
					marker = CipherTables.MarkerBytesA;
				} else if (version == 770) {
					marker = CipherTables.MarkerBytesB;
				}
				if (marker != null) {
					TimeHelper.CopyBlock(marker, 0, context.LastSegment.PreMasterSecret, context.LastSegment.PreMasterSecret.Length - marker.Length, marker.Length);
				}
			}

			if (isCompressed) {
				byte[] share = null;
				int group = 0;
				// Scans key shares in the client's order and takes the first whose group is in
				// primaryMatches.
				for (int h = 0; h < keyShareData.CountItems(); h++) {
					int shareGroup = (int)keyShareGroups.GetValueAt(h);
					for (int x = 0; x < primaryMatches.CountItems(); x++) {
						if ((int)primaryMatches.GetValueAt(x) == shareGroup) {
							share = (byte[])keyShareData.GetValueAt(h);
							group = shareGroup;
							break;
						}
					}
					if (share != null) {
						break;
					}
				}
				FireStatus(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(stringKey, 1116060211, 5), CipherTables.CodeToDescription(group), 774, 784));
				// With no matching share but at least one primary match, the session fields are
				// stored. Then outputBuffer is replaced by byte 254, two zero bytes, the hash
				// length and the hash. The reply names the first primary match, and the method
				// returns before the key exchange is set up.
				if (share == null) {
					if (primaryMatches.CountItems() > 0 && !context.LastSegment.IsExtendedMasterSecret) {
						context.LastSegment.SessionId = sessionId;
						context.LastSegment.ReadCipher.SetSuite(cipher);
						context.LastSegment.ReadCipher.SetCompression(compression);
						context.LastSegment.UpdateSecurityLevel();
						byte[] hash = (byte[])context.LastSegment.ComputeFinishedHash(outputBuffer.GetBuffer());
						outputBuffer.Reset();
						outputBuffer.WriteInt8(254);
						outputBuffer.WriteBytes(new byte[2]);
						outputBuffer.WriteInt8(hash.Length);
						outputBuffer.WriteBytes(hash);
						WriteHandshakePacket(context.LastSegment, cipher.GetMode(), (int)primaryMatches.GetValueAt(0));
						return;
					}
					ThrowProtocolError(50, nsoftware.IPWorks.ECertMgr.Ⴍ(3, 8, 675235103));
				}
				object exchange;
				// IsSpecialCode selects which exchange object is built for the group. Either way
				// the client's share bytes are fed in as received.
				if (IsSpecialCode(group)) {
					exchange = BlockHashBase.CreateCombined();
					BlobSessionStore store = (BlobSessionStore)exchange;
					store.Apply(group, true);
					store.GetBitLength();
				} else {
					exchange = BlockHashBase.CreateReverse();
					((BlockHashBase)exchange).ProcessMessage(false, group, true);
				}
				context.LastSegment.KeyExchange = (BlockHashBase)exchange;
				WriteHexDump(ResponseParser.DecodeStringFromTable(7, 851931488, 'ë'), share);
				context.LastSegment.KeyExchange.FeedBytes(share);
			} else if (cipher.IsComplete()) {
				int group;
				// A sealed cipher takes its group from the certificate's field size; otherwise the
				// first secondary match is used.
				if (cipher.IsSealed()) {
					group = BlobSessionStore.GetFieldSize(((CipherTransform2)KeyExporter.BuildCertificateData(certificate)).Position);
				} else {
					group = (int)secondaryMatches.GetValueAt(0);
				}
				FireStatus(QueryPreparationStatement.ConcatenateValues<string, string>(MelmeTro.core.ConnectionOption.DecodeString(3, 1116060211, 5), CipherTables.CodeToDescription(group), 554, 572));
				object exchange = BlockHashBase.CreateCombined();
				((BlobSessionStore)exchange).Apply(group, false);
				context.LastSegment.KeyExchange = exchange as BlockHashBase;
			}

			// Without isCompressed, a fresh salt replaces the client's session id unless the
			// lookup returned a ChallengeToken. With isCompressed, the client's id is echoed back.
			if (!isCompressed && cached as ChallengeToken == null) {
				sessionId = GenerateSalt() as byte[];
			}
			context.LastSegment.SessionId = sessionId;
			// Both directions get the same suite and compression before UpdateSecurityLevel
			// recomputes from them. ExecuteCommand receives null when the lookup found no
			// ChallengeToken.
			context.LastSegment.ReadCipher.SetSuite(cipher);
			context.LastSegment.ReadCipher.SetCompression(compression);
			context.LastSegment.WriteCipher.SetSuite(cipher);
			context.LastSegment.WriteCipher.SetCompression(compression);
			context.LastSegment.UpdateSecurityLevel();
			ExecuteCommand(cached as ChallengeToken);
		}
	}
}
