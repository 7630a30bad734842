/*
 * Keeps a list of ConnectionEntry3 items in Context, each pairing a name (GetCrLf) with a value
 * (GetOsMajorVersion), and looks values up by position or by name. Name lookups scan in list order
 * and return the first match; on a miss they return a decoded fallback string when the channel is
 * not attached, and otherwise throw. InitializeFields sets the shared context and counters back to
 * zero, empties the lists and drops both sessions. ParseHeaderPacket picks an encoding name from
 * the stream's leading bytes, reads the rest of the header, decodes it and passes the text to
 * AppendText, as WriteText does.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;

namespace DataAccess
{
	internal partial class FileTransfer : DataChannelBase
	{
		/// <summary>
		/// Zeroes the counters and context fields, empties the three lists and attributeState, and
		/// replaces commandQueue and buffer with new empty instances, so that no state from earlier
		/// use carries over.
		/// </summary>
		private void InitializeFields()
		{
			Level = 0;
			context.IsNullable = false;
			Label = ResponseParser.DecodeStringAlternate(4, 333513046, '¢');
			context.Text = ResponseParser.DecodeStringAlternate(3, 333513041, '\u0096');
			context.Position = 0;
			context.Precision = 0;
			consumed = 0;
			context.Length = 0;
			context.Depth = 0;
			columnNumber = 0;
			context.Offset = 0;
			charCount = 0;
			RetryCount = 0;
			context.Index = 0;
			context.Width = 0;
			NextMonthRange2.ClearList<ArrayList>(ParentNode, 'Α', 992);
			NextMonthRange2.ClearList<ArrayList>(Context, 'ɞ', 559);
			NextMonthRange2.ClearList<ArrayList>(FirstChild, '\u03A2', 979);
			attributeState.ClearEntries();
			PrimarySession = null;
			SecondarySession = null;
			commandQueue = new App.Messaging.StringTable();
			buffer = new StringBuilder();
			SetServerName(ResponseParser.DecodeStringFromTable(7, 851957647, 'Ö'));
		}
		
		internal int GetRowCount()
		{
			int count = Context.CountItems();
			return count;
		}
		
		/// <summary>
		/// Casts the item at index to ConnectionEntry3, so Context must hold only that type; the
		/// index range is left to Context.GetItem.
		/// </summary>
		internal string GetColumnName(int index)
		{
			ConnectionEntry3 entry = (ConnectionEntry3)Context.GetItem(index);
			return entry.GetCrLf();
		}
		
		internal string GetColumnText(int index)
		{
			ConnectionEntry3 entry = (ConnectionEntry3)Context.GetItem(index);
			return entry.GetOsMajorVersion();
		}
		
		/// <summary>
		/// Linear scan: with duplicate names, the value of the earliest entry wins.
		/// </summary>
		internal string FindValueByName(string name)
		{
			for (int i = 0; i < Context.CountItems(); i++)
			{
				ConnectionEntry3 entry = (ConnectionEntry3)Context.GetItem(i);
				if (SmpSessionTable.KeysEqual<string, string>(entry.GetCrLf(), name, 'P', '>'))
				{
					return entry.GetOsMajorVersion();
				}
			}
			// A miss is tolerated only while the channel is detached; once attached, an unknown
			// name is error 107.
			if (!base.IsAttached)
			{
				return ResponseParser.DecodeStringAlternate(8, 333513050, 'b');
			}
			throw new AppException(107, MelmeTro.core.ConnectionOption.DecodeString(5, 1116072621, 5));
		}
		
		/// <summary>
		/// With ignoreCase false this is exactly FindValueByName; otherwise it repeats the same
		/// scan and miss handling with a case-insensitive comparison.
		/// </summary>
		internal string FindField(string name, bool ignoreCase)
		{
			if (!ignoreCase)
			{
				return FindValueByName(name);
			}
			for (int i = 0; i < Context.CountItems(); i++)
			{
				ConnectionEntry3 entry = (ConnectionEntry3)Context.GetItem(i);
				if (StringDecoder.EqualsIgnoreCase(entry.GetCrLf(), name))
				{
					return entry.GetOsMajorVersion();
				}
			}
			if (!base.IsAttached)
			{
				return ResponseParser.DecodeStringAlternate(0, 333513042, 'x');
			}
			throw new AppException(107, MelmeTro.core.ConnectionOption.DecodeString(3, 1116072621, 5));
		}
		
		/// <summary>
		/// Fails with error 210 unless context.IsEscaped is set and a secondary session exists.
		/// </summary>
		public void ResetCurrentRecord(bool moveToParent)
		{
			if (!context.IsEscaped || SecondarySession == null)
			{
				throw new AppException(210, ResponseParser.DecodeStringFromTable(0, 851903475, 'ô'));
			}
			if (moveToParent)
			{
				// When the session has a parent, it is unlinked from that parent and the parent
				// becomes current. A root session is cleared but kept.
				if (SecondarySession.GetTail() != null)
				{
					CacheNode parent = (CacheNode)SecondarySession.GetTail();
					parent.Unlink(SecondarySession);
					SecondarySession = parent;
				}
				else
				{
					SecondarySession.ClearAll();
				}
			}
			else
			{
				SecondarySession = null;
			}
			// Whichever branch ran, the column and label are reset afterwards.
			context.Column = null;
			context.Label = ResponseParser.DecodeStringAlternate(7, 333513045, '\u0096');
		}
		
		public string ReadValue(string name)
		{
			string result = FindValueByName(name);
			return result;
		}
		
		public void Flush()
		{
			FlushPending(true);
		}
		
		public void WriteText(string text)
		{
			AppendText(text);
		}
		
		public void WriteChars(char[] chars, int offset, int count)
		{
			Write(chars, offset, count);
		}
		
		/// <summary>
		/// Reads three bytes first; an exact three-byte match sets the encoding name and returns,
		/// leaving only those bytes consumed.
		/// </summary>
		private void ParseHeaderPacket(ByteStream stream)
		{
			fieldValue = ResponseParser.DecodeStringAlternate(4, 333513046, '\u008B');
			bool partialMark = false;
			bool markFound = true;
			ByteBuffer7 header = new ByteBuffer7();
			int first = stream.ReadByte() & 255;
			int second = stream.ReadByte() & 255;
			int third = stream.ReadByte() & 255;
			if (first == 239 && second == 187 && third == 191)
			{
				fieldValue = DaemonDataSourceFactory.ResolveName('ú', 7, 1485140384, typeof(execmodel.StatementExecutor));
				return;
			}
			// A fourth byte is read only when the three-byte check fails, so every later branch
			// compares four bytes.
			int fourth = stream.ReadByte() & 255;
			if (first == 0 && second == 0 && third == 254 && fourth == 255)
			{
				fieldValue = DaemonDataSourceFactory.ResolveName('t', 1, 1485123563, typeof(TypeRouter));
			}
			else if (first == 255 && second == 254 && third == 0 && fourth == 0)
			{
				fieldValue = MelmeTro.Formatters.toitalic.Ⴃ(991527370, 'ô', 7);
			}
			else if (first == 254 && second == 255)
			{
				fieldValue = ResponseParser.DecodeStringFromTable(7, 851941824, '·');
				// partialMark marks a two-byte signature: its two bytes are dropped and bytes
				// three and four become the start of the header text.
				partialMark = true;
			}
			else if (first == 255 && second == 254)
			{
				fieldValue = TDS.Core.TDS_Token.DecodeCachedString(typeof(NodeFactory.PairConverter), 0, 1094178070);
				partialMark = true;
			}
			else
			{
				// No recognised signature: an encoding is still chosen from the byte pattern, but
				// all four bytes belong to the text.
				markFound = false;
				if (first == 0 && second == 60 && third == 0 && fourth == 63)
				{
					fieldValue = ResponseParser.DecodeStringFromTable(7, 851941824, '$');
				}
				else if (first == 60 && second == 0 && third == 63 && fourth == 0)
				{
					fieldValue = TDS.Core.TDS_Token.DecodeCachedString(typeof(PageHandle), 0, 1094178070);
				}
				else
				{
					fieldValue = DaemonDataSourceFactory.ResolveName('I', 2, 1485140389, typeof(MySQL.Core.MySqlInitialHandshakePacket));
				}
			}
			if (markFound && !StringDecoder.IsNullOrEmpty(fieldValue))
			{
				// A full four-byte signature returns at once without reading or appending any
				// header text.
				if (!partialMark)
				{
					return;
				}
				header.WriteBuffer(new byte[] { (byte)third, (byte)fourth });
			}
			else
			{
				header.WriteBuffer(new byte[] { (byte)first, (byte)second, (byte)third, (byte)fourth });
			}
			byte current;
			// Reads at least one byte, then stops at byte 62 or when the stream reports nothing
			// available.
			do
			{
				current = (byte)(stream.ReadByte() & 255);
				header.WriteByte(current);
			}
			while (current != 62 && stream.Available() > 0);
			string text = StringDecoder.DecodeWithEncoding(header.ToArray(), fieldValue) as string;
			// Keeps adding one byte and decoding the whole buffer again until the text matches the
			// decoded pattern or input runs out, so a short stream yields partial text rather than
			// an error.
			while (!StringMatcher3.Matches<string, string>(text, TDS.Core.TDS_Token.DecodeCachedString(typeof(MelmeTro.Formatters.tolink), 7, 1094168028), '˘', 'ʹ') && stream.Available() > 0)
			{
				header.WriteByte((byte)(stream.ReadByte() & 255));
				text = StringDecoder.DecodeWithEncoding(header.ToArray(), fieldValue) as string;
			}
			AppendText(text);
		}
	}
}
