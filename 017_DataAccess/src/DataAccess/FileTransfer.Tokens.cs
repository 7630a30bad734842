/*
 * Checks a candidate name against two excluded keys, looks it up as a column and, when it resolves
 * to a CacheNode, makes that node the current secondary session. Token methods flush pending text
 * from the shared buffer, between columnNumber and context.Offset, to the character and whitespace
 * handlers, and mirror it into the session content when escaping is on. The mode decides whether
 * trailing flag-bit characters go out as ignorable whitespace. DecodeEntity turns named and
 * numeric entity references into single characters.
 */
using System;
using System.Text;

namespace DataAccess
{
	internal partial class FileTransfer : DataChannelBase
	{
		public void ValidateInput(string a)
		{
			bool b = (a != null)
				&& !SmpSessionTable.KeysEqual(a, ResponseParser.DecodeStringAlternate(7, 333513045, 'Ó'), '+', 'E')
				&& !SmpSessionTable.KeysEqual(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(nsoftware.core.IHtmlmailerEvents), 5, 1094158635), '̭', '̓');
			// Throws code 207 when a is null, matches either excluded key, or TryLoadEntry returns
			// false; TryLoadEntry can also throw code 210 itself.
			if (!b || !TryLoadEntry(a))
				throw new AppException(207, ReturnValueCommand.DecodeTableEntry(1079389923, 13, 1, 15L));
		}

		public bool TryLoadEntry(string a)
		{
			bool b = (a != null)
				&& !SmpSessionTable.KeysEqual(a, ResponseParser.DecodeStringAlternate(4, 333513046, '\u0084'), 'Ǣ', 'ƌ')
				&& !SmpSessionTable.KeysEqual(a, TDS.Core.TDS_Token.DecodeCachedString(typeof(Community.CsharpSqlite.SQLiteClient.SqliteExecutionException), 8, 1094158630), 'ć', 'ũ');
			if (!b)
				return false;

			// Null or excluded names return false before this check, so only accepted names can
			// throw here.
			if (PrimarySession == null)
				throw new AppException(210, nsoftware.IPWorks.ECertMgr.DecodeString(6, 5, 675274709));

			Object c = FindColumn(a);
			if (c is CacheNode)
			{
				SecondarySession = (CacheNode)c;
				Context = SecondarySession.Names;
				FirstChild = SecondarySession.Values;
				// When hasValue is unset, the name stored in context comes from the node rather
				// than from the caller's string.
				if (!hasValue)
				{
					a = SecondarySession.GetCrLf();

					context.Name = (string)a;
				}
			}
			// Any other lookup result, null included, leaves the session fields untouched and
			// reports false.
			return c is CacheNode;
		}

		protected internal bool IsNameChar(char a)
		{
			// Bit 0 of the per-character table marks the class; indexing by the char value
			// requires the table to cover that value.
			return ((context.Buffer[a] & 0x1) != 0);
		}

		private void BeginToken(string a)
		{
			if (a.Length > 0)
				this.ForwardCharacters(a);
			if (context.IsEscaped && (SecondarySession != null))
				SecondarySession.Content = QueryPreparationStatement.ConcatenateValues(SecondarySession.Content, a, 184, 174);
			consumed = context.Length;
			columnNumber = context.Offset;
		}

		private void ScanTokens(int a)
		{
			string b;
			int c;

			// Text is pending only when columnNumber lags context.Offset; otherwise the start
			// resyncs to context.Position unless the object is not disposed and Level is 8.
			if (columnNumber < context.Offset)
			{
				switch (a) {
				case 0:
					b = this.GetTrailingText();
					this.ForwardCharacters(b);
					if (context.IsEscaped && (SecondarySession != null))
						SecondarySession.Content = QueryPreparationStatement.ConcatenateValues(SecondarySession.Content, b, 505, 495);
					break;
				case 1:
					this.ForwardIgnorableWhitespace(this.GetTrailingText());
					break;
				case 2:
					c = context.Offset;
					if (!isDisposed)
					{
						// Walks back over trailing flagged characters: with columnNumber 0, Offset
						// 5 and the last two flagged, c becomes 3, so three chars are forwarded
						// and two go out as whitespace.
						for (; c > columnNumber; c--)
						{
							if ((context.Buffer[buffer[c - 1]] & 0x1) == 0)
								break;
						}
					}
					if (c > columnNumber)
					{
						b = buffer.ToString(columnNumber, c - columnNumber);
						this.ForwardCharacters(b);
						if (context.IsEscaped && (SecondarySession != null))
							SecondarySession.Content = QueryPreparationStatement.ConcatenateValues(SecondarySession.Content, b, 966, 976);
					}
					if (c < context.Offset)
						this.ForwardIgnorableWhitespace(buffer.ToString(c, context.Offset - c));
					break;
				case 3:
					for (c = context.Offset; c > columnNumber; c--)
					{
						if ((context.Buffer[buffer[c - 1]] & 0x1) == 0)
							break;
					}
					if (c > columnNumber)
					{
						b = buffer.ToString(columnNumber, c - columnNumber);
						this.ForwardCharacters(b);
						consumed = context.Length;
						if (context.IsEscaped && (SecondarySession != null))
							SecondarySession.Content += b;
					}
					// Flagged trailing characters stay pending because columnNumber stops at c,
					// and the early return skips the common reset below.
					columnNumber = c;
					return;
				default:
					break;
				}
				consumed = context.Length;
				columnNumber = context.Offset;
			}
			else if (isDisposed || (Level != 8))
			{
				columnNumber = context.Position;
			}
		}

		private void DecodeEntity(System.Text.StringBuilder a, int b, int c, TextBuffer d)
		{
			#region chars
			// e is the entity name length, from b inclusive to c exclusive.
			int e = c - b;

			if ((e == 2) && (a[b] == 'l') && (a[b + 1] == 't'))
				d.Append('<');
			else if ((e == 2) && (a[b] == 'g') && (a[b + 1] == 't'))
				d.Append('>');
			else if ((e == 3) && (a[b] == 'a') && (a[b + 1] == 'm') && (a[b + 2] == 'p'))
				d.Append('&');
			else if ((e == 4) && (a[b] == 'a') && (a[b + 1] == 'p') && (a[b + 2] == 'o') && (a[b + 3] == 's'))
				d.Append('\'');
			else if ((e == 4) && (a[b] == 'q') && (a[b + 1] == 'u') && (a[b + 2] == 'o') && (a[b + 3] == 't'))
				d.Append('"');
			else if ((e > 0) && (a[b] == '#'))
			{
				// "#x41" parses hex from b+2 and "#65" decimal from b+1, both giving 'A'; a failed
				// parse or index is swallowed and appends nothing.
				try
				{
					if (a[b + 1] == 'x')
						d.Append((char)StringDecoder.ParseHexLong(a.ToString(b + 2, c - (b + 2))));
					else
						d.Append((char)int.Parse(a.ToString(b + 1, c - (b + 1))));
				}
				catch (Exception) {}
			}
			#endregion
		}

	}

}
