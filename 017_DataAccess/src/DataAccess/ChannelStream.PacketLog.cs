/*
 * Logs channel packet traffic. BuildRecordText writes a header with a label, the first payload
 * byte and a name chosen by that byte; when State.IsClosed is true, it follows this with a hex
 * dump of 16 bytes per row and their printable characters. Before the dump, TransformBytes may
 * swap in a copy of the packet in which a counted run of bytes is set to 42, so the caller's
 * buffer is left as it was. WriteMessage logs text only while State.IsRunning is true. DecodeRange
 * builds a plain hex listing of a byte range.
 */
namespace DataAccess
{
	internal abstract partial class ChannelStream : ProtocolSession2
	{
		/// <summary>
		/// Returns true when a equals any of three decoded strings, compared with
		/// SmpSessionTable.KeysEqual; the checks stop at the first match.
		/// </summary>
		private bool IsKnownName(string a)
		{
			return SmpSessionTable.KeysEqual<string, string>(a, ResponseParser.DecodeStringAlternate(6, 333566319, 'Y'), 'F', '(')
				|| SmpSessionTable.KeysEqual<string, string>(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(execmodel.IGroupValue), 2, 1094155046), '\u0011', '\u007F')
				|| SmpSessionTable.KeysEqual<string, string>(a, MelmeTro.core.MIMEPart.Ⴃ(null, 6, 'ª', 279019607), 'Ǝ', 'Ǡ');
		}

		/// <summary>
		/// The reader skips b bytes, then reads one byte and two text fields; what follows those
		/// decides whether a rewritten copy is returned.
		/// </summary>
		private byte[] TransformBytes(byte[] a, int b)
		{
			// All edits go to this copy, so the array a passed in is never changed.
			byte[] copy = new byte[a.Length];
			TimeHelper.CopyBlock(a, 0, copy, 0, copy.Length);
			ByteBuffer3 reader = new ByteBuffer3(copy);
			reader.ReadByteArray(b);
			reader.ReadByte();
			reader.ReadText();
			reader.ReadText();
			// If the record ends after the two text fields, there is nothing to rewrite and the
			// original array is returned.
			if (reader.GetRemaining() == 0)
			{
				return a;
			}
			string name = reader.ReadText();
			// Only records whose next text field equals this decoded name are rewritten; any other
			// name gets the original array back.
			if (!SmpSessionTable.KeysEqual<string, string>(name, TDS.Core.TDS_Token.DecodeCachedString(typeof(BitBuffer), 4, 1094167508), 'ˢ', 'ʌ'))
			{
				return a;
			}
			reader.ReadBool();
			int count = reader.ReadInt32();
			// Nothing advances the reader inside the loop, so each pass indexes from the same
			// start: the count bytes right after the Int32 count. A count of 0 changes nothing,
			// but the copy is still returned.
			for (int i = 0; i < count; i++)
			{
				copy[reader.GetPosition() + i] = 42;
			}
			return copy;
		}

		/// <summary>
		/// Flag b chooses between two decoded labels and a 5-byte header offset; a supplies the
		/// buffer and its length.
		/// </summary>
		private void BuildRecordText(ByteBuffer3 a, bool b)
		{
			// Nothing is built or logged unless fallbackActive is set.
			if (!fallbackActive)
			{
				return;
			}
			TextBuffer line = new TextBuffer();
			TextBuffer chars = new TextBuffer();
			line.Append(MelmeTro.core.ConnectionOption.DecodeString(15, 1116074701, 2));
			line.Append(b ? StringResolver.DecodeString(1L, null, 994110393, 3) : StringResolver.DecodeString(2L, null, 994110337, 6));
			line.Append(MelmeTro.Formatters.toitalic.Ⴃ(991480769, 'â', 1));
			int offset = b ? 5 : 0;
			byte[] data = (byte[])a.GetBuffer();
			int length = a.GetLength() - offset;
			// Rounds up to a multiple of 16 and always adds at least one pad slot: length 20 gives
			// 32, and length 32 gives 48.
			int padded = length + (16 - length % 16);
			// Packets whose first payload byte is 50 are passed through TransformBytes only when
			// the protocol flag is set. The copy it may return has the same length, so offset and
			// length still apply.
			if (this.IsProtocolFlagSet() && data[offset] == 50)
			{
				data = this.TransformBytes(data, offset);
			}
			line.Append(SqlExpression2.JoinStrings<object, object, object>(ReturnValueCommand.DecodeTableEntry(1079457833, 16, 4, 6L), (object)data[offset], MelmeTro.core.ConnectionOption.DecodeString(3, 1116023037, 7), 129, 150));
			string name = TDS.Core.TDS_Token.DecodeCachedString(typeof(EvdeFen.Sql.SqlOperationColumn), 4, 1094175640);
			// Maps the first payload byte to a decoded name. Byte values with no case keep the
			// default assigned just above.
			switch (data[offset])
			{
				case 1:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480792, '\u0001', 8);
					break;
				case 2:
					name = ResponseParser.DecodeStringAlternate(8, 333566222, '\'');
					break;
				case 3:
					name = DaemonDataSourceFactory.ResolveName('$', 3, 1485158164, typeof(TokenTypeA));
					break;
				case 4:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(14, 1, 675238420);
					break;
				case 5:
					name = ReturnValueCommand.DecodeTableEntry(1079319408, 28, 8, 4L);
					break;
				case 6:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480803, '\u0019', 4);
					break;
				case 20:
					name = ResponseParser.DecodeStringAlternate(8, 333566271, '\u0002');
					break;
				case 21:
					name = DaemonDataSourceFactory.ResolveName('µ', 3, 1485158268, typeof(MelmeTro.Formatters.mathmod));
					break;
				case 30:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(9, 7, 675238402);
					break;
				case 31:
					name = ReturnValueCommand.DecodeTableEntry(1079319440, 12, 2, 12L);
					break;
				case 32:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480589, '%', 3);
					break;
				case 33:
					name = ResponseParser.DecodeStringAlternate(0, 333566245, 'l');
					break;
				case 34:
					name = DaemonDataSourceFactory.ResolveName('j', 3, 1485158250, typeof(MelmeTro.core.j2cs.JavaVectorEnumeration));
					break;
				case 50:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(3, 5, 675238459);
					break;
				case 51:
					name = ReturnValueCommand.DecodeTableEntry(1079319433, 10, 1, 4L);
					break;
				case 52:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480622, '\u0083', 6);
					break;
				case 53:
					name = ResponseParser.DecodeStringAlternate(1, 333566401, 'Ê');
					break;
				case 54:
					name = DaemonDataSourceFactory.ResolveName('Á', 8, 1485158214, typeof(ParseState.PacketType));
					break;
				case 61:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(8, 2, 675238487);
					break;
				case 63:
					name = ReturnValueCommand.DecodeTableEntry(1079319460, 20, 7, 12L);
					break;
				case 64:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480624, '\u0082', 5);
					break;
				case 65:
					name = ResponseParser.DecodeStringAlternate(8, 333566454, '\'');
					break;
				case 66:
					name = DaemonDataSourceFactory.ResolveName('¦', 6, 1485158395, typeof(FileDialogHelper));
					break;
				case 80:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(10, 5, 675238567);
					break;
				case 81:
					name = ReturnValueCommand.DecodeTableEntry(1079319739, 23, 1, 3L);
					break;
				case 82:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480460, 'î', 0);
					break;
				case 90:
					name = ResponseParser.DecodeStringAlternate(7, 333566360, '\u0082');
					break;
				case 91:
					name = DaemonDataSourceFactory.ResolveName('C', 4, 1485157944, typeof(GroupEntity));
					break;
				case 92:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(12, 2, 675238617);
					break;
				case 93:
					name = ReturnValueCommand.DecodeTableEntry(1079319761, 9, 5, 14L);
					break;
				case 94:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480466, '«', 4);
					break;
				case 95:
					name = ResponseParser.DecodeStringAlternate(8, 333566398, 'Ý');
					break;
				case 96:
					name = DaemonDataSourceFactory.ResolveName('\u0015', 4, 1485157916, typeof(MelmeTro.Formatters.acos));
					break;
				case 97:
					name = nsoftware.IPWorks.ECertMgr.Ⴍ(7, 5, 675238655);
					break;
				case 98:
					name = ReturnValueCommand.DecodeTableEntry(1079319798, 26, 2, 13L);
					break;
				case 99:
					name = MelmeTro.Formatters.toitalic.Ⴃ(991480508, '4', 3);
					break;
				case 100:
					name = ResponseParser.DecodeStringAlternate(7, 333566033, '\u008C');
					break;
			}
			line.Append(name);
			line.Append(TDS.Core.TDS_Token.DecodeCachedString(typeof(RpcRequestHandler), 5, 1094158635));
			// The hex dump is added only in the closed state; otherwise the log line holds just
			// the header.
			if (State.IsClosed)
			{
				int column = 0;
				for (int i = 0; i < padded; i++)
				{
					char ch;
					// Pad slots past the real data emit a fixed decoded filler and a space in the
					// character column, which keeps the last row aligned.
					if (i >= length)
					{
						line.Append(ResponseParser.DecodeStringAlternate(8, 333518260, 'ì'));
						ch = ' ';
					}
					else
					{
						byte value = data[offset + i];
						line.Append(StringDecoder.Int64ToHexFlag(value, 1, true));
						// Bytes outside the range 32 to 126 appear as '.' in the character column.
						ch = value < 32 || value > 126 ? '.' : (char)value;
					}
					line.Append(' ');
					chars.Append(ch);
					column++;
					// Each row closes after 16 slots with its characters and the running count i +
					// 1, formatted with argument 4. Because padded is a multiple of 16, the final
					// partial row closes here as well.
					if (column >= 16)
					{
						line.Append(ResponseParser.DecodeStringAlternate(2, 333518270, 'Ã')).Append(chars.ToText());
						line.Append(DaemonDataSourceFactory.ResolveName('\u0081', 5, 1485138187, typeof(ExtendedEncoderHolder)));
						line.Append(StringDecoder.Int64ToHexFlag(i + 1, 4, true));
						line.Append(ResponseParser.DecodeStringAlternate(8, 333518260, 'À'));
						chars.Truncate(0);
						column = 0;
					}
				}
			}
			this.Log(line.ToText());
		}

		/// <summary>
		/// Does nothing unless State.IsRunning is true. When StringMatcher3.Matches returns false,
		/// a decoded suffix is appended before the decoded prefix is added and the result is
		/// logged.
		/// </summary>
		private void WriteMessage(string a)
		{
			if (!State.IsRunning)
			{
				return;
			}
			if (!StringMatcher3.Matches<string, string>(a, DaemonDataSourceFactory.ResolveName('²', 2, 1485138188, typeof(ResultExporter)), 'R', '3'))
			{
				a = QueryPreparationStatement.ConcatenateValues<string, string>(a, DaemonDataSourceFactory.ResolveName('ò', 0, 1485138190, typeof(EvdeFen.Functions.PATINDEX)), 156, 138);
			}
			this.Log(DaemonDataSourceFactory.ResolveName('\u00A0', 0, 1485157894, typeof(MelmeTro.core.EvalContext)) + a);
		}

		/// <summary>
		/// Lists the whole array by calling DecodeRange from 0 to a.Length.
		/// </summary>
		private string DecodeToString(byte[] a)
		{
			return this.DecodeRange(a, 0, a.Length);
		}

		private string DecodeRange(byte[] a, int b, int c)
		{
			TextBuffer text = new TextBuffer();
			// The loop's upper bound comes from TableBuilder.ComputeSlot, using a.Length and the
			// requested end b + c.
			int end = TableBuilder.ComputeSlot(a.Length, b + c, 303, 'Ŏ');
			int column = 0;
			for (int i = b; i < end; i++)
			{
				text.Append(StringDecoder.Int64ToHexFlag(a[i], 1, true));
				text.Append(ReturnValueCommand.DecodeTableEntry(1079453761, 21, 6, 3L));
				column++;
				// A break goes in after 16 bytes or at the array's last byte. This checks
				// a.Length, not end, so a range that stops early gets a closing break only on a
				// 16-byte boundary.
				if (column >= 16 || i + 1 >= a.Length)
				{
					text.Append(DaemonDataSourceFactory.ResolveName('ú', 4, 1485138186, typeof(MelmeTro.core.FuncAliasModifier)));
					column = 0;
				}
			}
			return text.ToText();
		}
	}
}
