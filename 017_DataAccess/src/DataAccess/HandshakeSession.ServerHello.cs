/*
 * Builds the byte layouts of TLS-style hello handshake messages. BuildHelloExtensions assembles an
 * extension block from the configured lists (certificateFile, clientCertFile, certificatePath,
 * hostName) and from context flags. As it goes, it records the offered version codes in
 * context.CreatedAt, the group codes in outputStream and the generated key shares in
 * context.ExpiresAt. WriteMessage writes a type-2 frame from a TlsSessionState, and WriteFooter
 * writes an empty type-14 frame; each hands its frame to ProcessBuffer and then raises FireStatus.
 */
using System.Collections;

namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Returns the extension bytes without placing them in a frame; each block is added only
		/// when its condition holds, so the result can be empty.
		/// </summary>
		private ByteBuffer3 BuildHelloExtensions()
		{
			ByteBuffer3 a = new ByteBuffer3();
			ByteBuffer3 b;
			ByteBuffer3 c;
			if (this.HasTimeoutFlags())
			{
				b = new ByteBuffer3();
				// Cleared first so the list holds exactly the version codes written below, in the
				// same descending order.
				NextMonthRange2.ClearList<ArrayList>(this.context.CreatedAt, 'ʄ', 757);
				b.WriteInt16(772);
				MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.CreatedAt, 772, 928, 913);
				if (this.HasRetryFlags())
				{
					b.WriteInt16(771);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.CreatedAt, 771, 840, 889);
				}
				if (this.HasVerifyFlags())
				{
					b.WriteInt16(770);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.CreatedAt, 770, 553, 536);
				}
				if (this.HasCipherFlags())
				{
					b.WriteInt16(769);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.CreatedAt, 769, 111, 94);
				}
				if (this.HasSessionFlags())
				{
					b.WriteInt16(768);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.CreatedAt, 768, 647, 694);
				}
				// The version list goes out under type 43 with a one-byte length prefix.
				this.WriteBytes(a, 43, b.ToArray(), 1);

				c = new ByteBuffer3();
				ByteBuffer3 d = new ByteBuffer3();
				string[] groups = StringDecoder.SplitString(this.certificateFile, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 5, 675265679), true, false);
				NextMonthRange2.ClearList<ArrayList>(this.context.ExpiresAt, 'Ż', 266);
				NextMonthRange2.ClearList<ArrayList>(this.outputStream, '˒', 675);
				bool shareSent = false;
				// Every configured group is listed in c and recorded in outputStream, but only
				// selected groups also get a key share in d; a group is selected when its name is
				// in context.Comment, unless the flag below replaces that test.
				for (int f = 0; f < groups.Length; f++)
				{
					string group = groups[f];
					int code = CipherTables.TokenToCode(group);
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.outputStream, code, 602, 619);
					c.WriteInt16(code);
					bool selected = EvdeFen.Functions.ACOS.Contains<string, string>(this.context.Comment, group, 'ɮ', 538);
					if (this.context.LastSegment.IsExtendedMasterSecret)
					{
						// With IsExtendedMasterSecret set, the only share is for the group whose
						// code equals HandshakeMessageCount; for groups A, B, C with B matching,
						// the list is A, B, C and only B gets a share.
						selected = !shareSent && code == this.context.LastSegment.HandshakeMessageCount;
					}
					if (!selected)
					{
						continue;
					}
					BlockHashBase keyShare;
					// IsSpecialCode groups build their share through BlobSessionStore and the
					// others use the forward form; both give their bytes through GetFixedOutput.
					if (IsSpecialCode(code))
					{
						keyShare = BlockHashBase.CreateCombined();
						BlobSessionStore store = (BlobSessionStore)(object)keyShare;
						store.Apply(code, true);
						store.GetBitLength();
					}
					else
					{
						keyShare = BlockHashBase.CreateForward();
						keyShare.ProcessMessage(false, code, true);
					}
					MelmeTro.core.ValueResultSet.AddToList<object, ArrayList>(this.context.ExpiresAt, keyShare, 612, 597);
					// Each share is written as the group code, a 16-bit length and then the bytes.
					d.WriteInt16(code);
					byte[] keyData = keyShare.GetFixedOutput();
					d.WriteInt16(keyData.Length);
					d.WriteBytes(keyData);
					this.WriteHexDump(ResponseParser.DecodeStringFromTable(0, 851909694, '\u0098'), keyData);
					// In that flagged case exactly one share is sent, so no further group gets a
					// share; groups after it are still kept in the supported-groups list.
					if (this.context.LastSegment.IsExtendedMasterSecret)
					{
						shareSent = true;
					}
				}
				this.WriteBytes(a, 10, c.ToArray(), 2);
				this.WriteBytes(a, 51, d.ToArray(), 2);

				// Type 44 carries HandshakeHash and is written only when the flag is set and the
				// hash exists.
				if (this.HasTimeoutFlags() && this.context.LastSegment.IsExtendedMasterSecret && this.context.LastSegment.HandshakeHash != null)
				{
					this.WriteBytes(a, 44, this.context.LastSegment.HandshakeHash, 2);
				}
				c = new ByteBuffer3();
				// A one-entry list holding the value 1, sent under type 45.
				c.WriteInt8(1);
				this.WriteBytes(a, 45, c.ToArray(), 1);
			}

			if (IsUnusableName(this.context.Label))
			{
				byte[] name = StringDecoder.EncodeToBytesRaw(this.context.Label);
				// Written by hand as type 0, total length, list length, entry type 0, name length
				// and name; an 11-byte Label gives 0, 16, 14, 0, 11 and then the 11 bytes.
				a.WriteInt16(0);
				a.WriteInt16(name.Length + 1 + 2 + 2);
				a.WriteInt16(name.Length + 1 + 2);
				a.WriteInt8(0);
				a.WriteInt16(name.Length);
				a.WriteBytes(name);
			}

			if (this.HasTimeoutFlags())
			{
				c = new ByteBuffer3();
				string[] schemes = StringDecoder.SplitString(this.clientCertFile, nsoftware.IPWorks.ECertMgr.Ⴍ(11, 0, 675265674), true, false);
				for (int f = 0; f < schemes.Length; f++)
				{
					c.WriteInt16(CipherTables.ParseSchemeCode(schemes[f]));
				}
				this.WriteBytes(a, 13, c.ToArray(), 2);
			}

			// This block depends on the ECC suite check of context.ModifiedAt, not on
			// HasTimeoutFlags, so it can appear without the version block.
			if (CryptoContext2.HasEccCipherSuite(this.context.ModifiedAt))
			{
				c = new ByteBuffer3();
				string[] curves = StringDecoder.SplitString(this.certificatePath, nsoftware.IPWorks.ECertMgr.Ⴍ(5, 6, 675265676), true, false);
				for (int f = 0; f < curves.Length; f++)
				{
					int code = CipherTables.TokenToCode(curves[f]);
					c.WriteInt16(code);
				}
				this.WriteBytes(a, 10, c.ToArray(), 2);
				c.Reset();
				// LookupTable is copied one byte per entry under type 11.
				for (int f = 0; f < LookupTable.Length; f++)
				{
					c.WriteInt8(LookupTable[f]);
				}
				this.WriteBytes(a, 11, c.ToArray(), 1);
			}

			if (this.HasRetryFlags() && !StringDecoder.IsNullOrEmpty(this.context.Title))
			{
				byte[] entry = ParseEntry(this.context.Title);
				// An empty parse result writes nothing, so Title never yields a zero-length type
				// 13 block.
				if (entry.Length > 0)
				{
					a.WriteInt16(13);
					a.WriteInt16(entry.Length + 2);
					a.WriteInt16(entry.Length);
					a.WriteBytes(entry);
				}
			}

			if (!StringDecoder.IsNullOrEmpty(this.hostName))
			{
				string[] protocols = StringDecoder.SplitStringSimple(this.hostName, nsoftware.IPWorks.ECertMgr.Ⴍ(0, 2, 675265672));
				if (protocols.Length > 0)
				{
					b = new ByteBuffer3();
					for (int f = 0; f < protocols.Length; f++)
					{
						// Each protocol carries a one-byte length, so entries measuring over 255
						// are skipped rather than cut short; if every entry is skipped, type 16 is
						// still written with an inner length of zero.
						if (execmodel.ExistsExecutor.ParseOrLength<string>(protocols[f], 'ΐ', 'Τ') <= 255)
						{
							b.WriteByte((byte)(execmodel.ExistsExecutor.ParseOrLength<string>(protocols[f], 'Ǒ', 'ǥ') & 255));
							b.WriteBytes(StringDecoder.EncodeDefault(protocols[f]));
						}
					}
					byte[] list = b.ToArray();
					a.WriteInt16(16);
					a.WriteInt16(list.Length + 2);
					a.WriteInt16(list.Length);
					a.WriteBytes(list);
				}
			}
			return a;
		}

		private void WriteMessage(TlsSessionState a)
		{
			bool isTls13 = TlsSessionState.IsTls13Version(a.ProtocolVersion);
			ByteBuffer3 c = (ByteBuffer3)this.CreateFrame(2);
			// For a TLS 1.3 version, the fixed value 771 fills the version field, and the real
			// version is sent in the type 43 entry only when isCompressed is set.
			if (isTls13)
			{
				c.WriteInt16(771);
			}
			else
			{
				c.WriteShort(a.ProtocolVersion);
			}
			c.WriteBytes(a.PreMasterSecret);
			// The SessionId length is written as a single byte.
			c.WriteInt8(a.SessionId.Length);
			c.WriteBytes(a.SessionId);
			int suite = a.ReadCipher.Inner.GetMode();
			c.WriteInt16(suite);
			ByteBuffer3 e = new ByteBuffer3();
			ByteBuffer3 f;
			// Here the entries are built inline: type 51 holds the GetRoundIndex code with the
			// length-prefixed key bytes, and type 43 holds the actual version.
			if (this.isCompressed)
			{
				c.WriteInt8(a.ReadCipher.GetCompression());
				e.WriteInt16(51);
				f = new ByteBuffer3();
				f.WriteInt16(a.KeyExchange.GetRoundIndex());
				byte[] keyData = a.KeyExchange.GetFixedOutput();
				f.WriteInt16(keyData.Length);
				f.WriteBytes(keyData);
				e.WriteInt16(f.GetLength());
				e.WriteBytes(f.ToArray());
				f.Reset();
				f.WriteShort(a.ProtocolVersion);
				e.WriteInt16(43);
				e.WriteInt16(f.GetLength());
				e.WriteBytes(f.ToArray());
			}
			else
			{
				c.WriteInt8(a.ReadCipher.GetCompression());
				// Only ECC suites get the LookupTable type 11 entry in this branch.
				if (CryptoContext2.IsEccCipherSuite(suite))
				{
					f = new ByteBuffer3();
					for (int h = 0; h < LookupTable.Length; h++)
					{
						f.WriteInt8(LookupTable[h]);
					}
					this.WriteBytes(e, 11, f.ToArray(), 1);
				}
			}
			int length = e.GetLength();
			// An empty extension block is left out entirely, including its length field.
			if (length > 0)
			{
				c.WriteInt16(length);
				c.WriteBytes(e.ToArray());
			}
			// The frame is processed before the dump, and the dump runs only when isSecure is set.
			this.ProcessBuffer(c);
			if (this.isSecure)
			{
				this.WriteHexDump(ResponseParser.DecodeStringFromTable(2, 851931695, '²'), c.ToArray());
			}
			this.FireStatus(TDS.Core.TDS_Token.DecodeCachedString(typeof(EncryptingStream), 6, 1094138312));
		}

		private void WriteFooter()
		{
			// A type-14 frame with no body, sent as it is.
			ByteBuffer3 a = this.CreateFrame(14) as ByteBuffer3;
			this.ProcessBuffer(a);
			this.FireStatus(MelmeTro.Formatters.toitalic.Ⴃ(991522454, '-', 6));
		}
	}
}
