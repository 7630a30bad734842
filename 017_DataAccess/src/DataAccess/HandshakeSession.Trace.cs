/*
 * Builds readable trace text for a session: a label for an integer code, a list of the option
 * groups that are switched on, and hex dumps of raw bytes and record pairs. Each method gathers
 * fixed text pieces in a buffer and, apart from the two text builders, passes the result to
 * FireStatus. WriteMessage and WriteHexDump emit only while isSecure is set, and ProcessPair only
 * while closing is set, so nothing is traced when these fields are false.
 */
namespace DataAccess
{
	internal sealed partial class HandshakeSession : IStreamCodec
	{
		/// <summary>
		/// Starts with a fixed prefix and then adds one piece chosen by the code; the result is
		/// always prefix plus exactly one piece.
		/// </summary>
		internal static string TranslateCode(int a)
		{
			TextBuffer text = new TextBuffer();
			text.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522233, 'à', 5));
			switch (a)
			{
				// The four codes 768 to 771 each have their own fixed piece; every other value
				// falls to the default branch.
				case 771:
					text.Append(MelmeTro.Formatters.toitalic.Ⴃ(991522630, '\u001F', 3));
					break;
				case 770:
					text.Append(StringResolver.DecodeString(9L, null, 994091922, 0));
					break;
				case 769:
					text.Append(ResponseParser.DecodeStringFromTable(6, 851932811, 'g'));
					break;
				case 768:
					text.Append(ResponseParser.DecodeStringFromTable(5, 851932801, 'Y'));
					break;
				default:
					// Only the low 16 bits are tested, so 66307 (65536 + 771) reaches this check
					// as 771 instead of matching case 771.
					if (TlsSessionState.IsTls13Version((short)(a & 65535)))
					{
						text.Append(StringResolver.DecodeString(11L, null, 994092074, 3));
					}
					else
					{
						// Codes that fail the check are written as a number between two fixed
						// pieces, so unknown values still show up in the trace.
						text.Append(SqlExpression2.JoinStrings<object, object, object>(TDS.Core.TDS_Token.DecodeCachedString(typeof(PrivilegeValue), 2, 1094132390), a, MelmeTro.core.ConnectionOption.DecodeString(12, 1116023039, 5), 740, 755));
					}
					break;
			}
			return text.ToText();
		}

		/// <summary>
		/// Each flag test that passes appends its own piece after the prefix, in this fixed order;
		/// several can appear together, and with no flags set the result is the prefix alone.
		/// </summary>
		internal string ReadText()
		{
			TextBuffer text = new TextBuffer();
			text.Append(MelmeTro.core.ConnectionOption.DecodeString(6, 1116059707, 0));
			if (this.HasTimeoutFlags())
			{
				text.Append(MelmeTro.core.MIMEPart.Ⴃ(null, 3, '£', 278936919));
			}
			if (this.HasRetryFlags())
			{
				text.Append(ResponseParser.DecodeStringFromTable(3, 851932828, '¼'));
			}
			if (this.HasVerifyFlags())
			{
				text.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(LogServiceAdapter), 5, 1094138125));
			}
			if (this.HasCipherFlags())
			{
				text.Append(StringResolver.DecodeString(4L, null, 994092068, 6));
			}
			if (this.HasSessionFlags())
			{
				text.Append(ResponseParser.DecodeStringFromTable(3, 851932807, '\u0097'));
			}
			return text.ToText();
		}

		internal void WriteMessage(string a)
		{
			// Messages are dropped silently unless isSecure is set.
			if (isSecure)
			{
				this.FireStatus(QueryPreparationStatement.ConcatenateValues<string, string>(StringResolver.DecodeString(12L, null, 994161694, 8), a, 418, 436));
			}
		}

		internal void WriteHexDump(string a, byte[] b)
		{
			if (!isSecure)
			{
				return;
			}
			// Header line carrying the caller's label a and the byte count of b.
			string text = ArrayJoiner.JoinValues(new object[]
			{
				StringResolver.DecodeString(2L, null, 994161687, 1),
				a,
				ResponseParser.DecodeStringFromTable(8, 851932825, '\u0007'),
				b.Length,
				MelmeTro.core.MIMEPart.Ⴃ(null, 7, 'ð', 278936997)
			}, 'ɉ', 'ȣ');
			// hexDigits is indexed by nibble values 0 to 15, so it must hold at least 16
			// characters.
			string hexDigits = ResponseParser.DecodeStringAlternate(3, 333551972, '\u0086');
			string ascii = ResponseParser.DecodeStringAlternate(4, 333513046, '\u008A');
			int i;
			for (i = 0; i < b.Length; i++)
			{
				// Each byte becomes two digits, high nibble first; for 0xAB the indexes are 10 and
				// 11.
				text = ArrayJoiner.JoinValues(new object[]
				{
					text,
					EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(hexDigits, (b[i] & 255) >> 4, 'Ȝ', 626),
					EvdeFen.Sql.SqlMergeUpdateSpec.CharAt<string>(hexDigits, b[i] & 15, 'ͩ', 775),
					ReturnValueCommand.DecodeTableEntry(1079453766, 29, 1, 8L)
				}, 'ά', 'φ');
				// Only bytes 32 to 126 are copied into the text column; any other byte shows as
				// '.', so control bytes cannot break the trace line.
				if (b[i] >= 32 && b[i] <= 126)
				{
					ascii = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ascii, (char)b[i], 'ɝ', 527);
				}
				else
				{
					ascii = MelmeTro.core.SQLBrokerSettingsBuilder.Concat2<object, object>(ascii, '.', 'ʉ', 731);
				}
				// After every 16th byte the text column is appended and a new row starts; e.g. 40
				// bytes give two full rows, leaving 8 bytes pending.
				if ((i + 1) % 16 == 0)
				{
					text = EvdeFen.Functions.MINUTE.Concat4<string, string, string, string>(text, ResponseParser.DecodeStringFromTable(5, 851932842, 'u'), ascii, DaemonDataSourceFactory.ResolveName('-', 3, 1485138189, typeof(MelmeTro.Formatters.yuirte)), 'τ', 'Ϙ');
					ascii = ResponseParser.DecodeStringAlternate(8, 333513050, '-');
				}
			}
			// A leftover partial row is finished here; after an exact multiple of 16 bytes the
			// column has just been reset.
			if (execmodel.ExistsExecutor.ParseOrLength<string>(ascii, 'Ȭ', 'Ș') > 0)
			{
				// Padding repeats 16 minus the column's current length, so the trailing text
				// column lines up with the full rows above it.
				for (i = 0; i < 16 - ascii.Length; i++)
				{
					text = QueryPreparationStatement.ConcatenateValues<string, string>(text, MelmeTro.core.MIMEPart.Ⴃ(null, 1, '?', 278928987), 250, 236);
				}
				text = text + ResponseParser.DecodeStringFromTable(1, 851932846, '\v') + ascii;
			}
			this.FireStatus(text);
		}

		/// <summary>
		/// Emits nothing unless closing is set. The first byte of a selects the description, and b,
		/// when given, is dumped before a.
		/// </summary>
		internal void ProcessPair(ByteBuffer3 a, ByteBuffer3 b, bool c)
		{
			if (!closing)
			{
				return;
			}
			byte[] record = a.ToArray();
			byte[] payload = (b != null) ? b.ToArray() : DataChannelBase.EmptyBytes;
			ByteBuffer6 output = new ByteBuffer6();
			ByteBuffer6 description = new ByteBuffer6();
			// a must hold at least one byte, and at least six when this byte is 22, or the
			// indexing below throws.
			int contentType = record[0];
			if (contentType == 22)
			{
				int handshakeType = record[5];
				switch (handshakeType)
				{
					case 0:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 8, 675234991));
						break;
					case 1:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(2, 2, 675235151));
						break;
					case 2:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 6, 675235182));
						break;
					case 4:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(0, 1, 675235048));
						break;
					case 6:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(7, 4, 675235015));
						break;
					case 8:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(4, 7, 675235641));
						break;
					case 11:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(5, 3, 675235252));
						break;
					case 12:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(12, 2, 675235287));
						break;
					case 13:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 5, 675235326));
						break;
					case 14:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 2, 675234900));
						break;
					case 15:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(9, 1, 675234816));
						break;
					case 16:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(8, 3, 675234951));
						break;
					case 20:
						description.AppendText(nsoftware.IPWorks.ECertMgr.Ⴍ(13, 7, 675234937));
						break;
					// Sub-types without their own piece are written with their number.
					default:
						description.AppendFormat(nsoftware.IPWorks.ECertMgr.Ⴍ(15, 0, 675235653), new object[]
						{
							handshakeType
						});
						break;
				}
			}
			else if (contentType == 20)
			{
				description.AppendText(ReturnValueCommand.DecodeTableEntry(1079326502, 24, 5, 8L));
			}
			else if (contentType == 21)
			{
				description.AppendText(StringResolver.DecodeString(15L, null, 994110343, 8));
			}
			else if (contentType == 23)
			{
				description.AppendText(DaemonDataSourceFactory.ResolveName('Å', 8, 1485153190, typeof(TdsSession2)));
			}
			else
			{
				description.AppendFormat(DaemonDataSourceFactory.ResolveName('\u0095', 2, 1485153278, typeof(UpsertQueryHandler)), new object[]
				{
					contentType
				});
			}
			// c selects one of two labels. The size is the payload length when it is non-zero,
			// else the record length; with an empty payload and a 53-byte record it is 53.
			output.AppendFormat(MelmeTro.Formatters.toitalic.Ⴃ(991502426, 'G', 1), new object[]
			{
				c ? StringResolver.DecodeString(6L, null, 994110386, 8) : StringResolver.DecodeString(4L, null, 994110341, 2),
				description.GetText(),
				(payload.Length > 0) ? payload.Length : record.Length
			});
			// A non-null but empty b still takes this branch and writes an empty dump plus the
			// record-length line.
			if (b != null)
			{
				output.AppendHexDump(payload);
				output.AppendFormat(ResponseParser.DecodeStringFromTable(7, 851903443, '\u001A'), new object[]
				{
					record.Length
				});
			}
			output.AppendHexDump(record);
			this.FireStatus(output.GetText());
		}

		/// <summary>
		/// True only for 23, 24 and 25; every other value returns false.
		/// </summary>
		public static bool IsSpecialCode(int a)
		{
			return a == 23 || a == 24 || a == 25;
		}
	}
}
