using System.Data.Common;
using MelmeTro.core.j2cs;


namespace DataAccess
{
	/// <summary>
	/// The parser's fields and its character state machine (017's twin of 015's MarkupParser):
	/// text goes to state.KeyBuffer, names and values to buffer, entity names to state.ValueBuffer
	/// and their values to state.Buffer; elements become TreeNode cursors while hasPendingData is set.
	/// </summary>
	internal sealed partial class EntityEncoder : DataSourceSettings
	{
		private static bool isInitialized;
		private static bool isLoaded;
		private static PatternMatcher2 defaultStatus;
		private nsoftware.core.IXmlpEvents handler;
		private ConversionException.ParseState state = new ConversionException.ParseState();
		private ByteBuffer buffer = new ByteBuffer(16);
		private JavaVector groupStack = new JavaVector();
		private JavaVector pendingItems = new JavaVector();
		private JavaHashtable entryTable = new JavaHashtable();
		internal JavaVector ItemList = new JavaVector();
		internal JavaVector Rows = new JavaVector();
		internal ByteBuffer BodyBuffer;
		internal TreeNode ActiveCursor;
		internal TreeNode Cursor;
		private bool hasPendingData;
		private bool isEnabled = true;
		private bool keepNewlines = true;
		private string currentName = "";
		private int options = 3;
		private int parseState;
		private char lastChar;
		private char prevChar;
		internal int Position;
		internal int fetchSize = 1;
		internal int maxRows;
		internal int columnCount;
		internal string hostName = "";
		internal string tableName = "";

		// the script's file name and directory, as the script elements read them
		internal string FilePath { get { return hostName; } }
		internal string BaseDirectory { get { return tableName; } }
		internal string Location { get { return tableName; } }

		public EntityEncoder(object listener, object owner) : base(owner)
		{
			if (listener is nsoftware.core.IXmlpEvents)
			{
				handler = (nsoftware.core.IXmlpEvents)listener;
			}
			state.KeyBuffer = new ByteBuffer();
			state.ValueBuffer = new ByteBuffer(16);
			state.Buffer = new ByteBuffer(16);
			state.Tokens = new JavaVector<string>();
			state.Label = "";
			state.IsStrict = true;
			ResetState();
		}

		/// <summary>
		/// Bit 1 ignores an attribute prefix that no namespace declares, bit 2 an element's.
		/// </summary>
		private bool IsOptionOne()
		{
			return (options & 1) != 0;
		}

		private bool IsOptionTwo()
		{
			return (options & 2) != 0;
		}

		private void ResetState()
		{
			parseState = 0;
			lastChar = ' ';
			prevChar = ' ';
			state.IsDirty = false;
			state.KeyBuffer.SetLength(0);
			state.ValueBuffer.SetLength(0);
			state.Buffer.SetLength(0);
			buffer.SetLength(0);
			state.Name = "";
			state.Text = "";
			Position = 0;
			state.Version = 0;
			pendingItems.Clear();
			groupStack.Clear();
			ActiveCursor = null;
			Cursor = null;
			ItemList.Clear();
			Rows.Clear();
			state.Mode = new ConnectionKey("", "");
			if (BodyBuffer != null)
			{
				BodyBuffer.SetLength(0);
			}
			if (state.OutputBuffer != null)
			{
				state.OutputBuffer.SetLength(0);
			}
		}

		/// <summary>
		/// States: 0 text, 1 element name, 2 after '&lt;', 3 in a tag, 4 attribute name, 5 after it,
		/// 6 before a value, 7 unquoted, 11 and 12 quoted values, 13 and 29 end tag, 8 after a tag,
		/// 14-17 entities, 18 junk after an end tag, 19-20 and 30-31 comments, 21 processing
		/// instruction, 22 '&lt;!', 23 and 26-28 DOCTYPE, 24-25 CDATA.
		/// </summary>
		private void WriteChar(char c)
		{
			switch (parseState)
			{
				case 8:
					if (IsWhitespace(c))
					{
						AppendChar2(c);
						break;
					}
					if (c == '<' || !IsDirty)
					{
						FlushSegment(2);
					}
					parseState = 0;
					goto case 0;
				case 0:
					if (c == '&')
					{
						state.ValueBuffer.SetLength(0);
						parseState = 14;
					}
					else if (c == '<')
					{
						state.Version = Position - 1;
						FlushSegment(1);
						buffer.SetLength(0);
						parseState = 2;
					}
					else
					{
						AppendChar2(c);
						if (c == '\n' && keepNewlines)
						{
							FlushSegment(3);
						}
					}
					break;
				case 2:
					state.Version = Position - 2;
					if (!IsNameStartChar(c) && c != '/' && c != '?' && c != '!')
					{
						AppendChar2('<');
						parseState = 0;
						WriteChar(c);
						return;
					}
					parseState = 1;
					goto case 1;
				case 1:
					if (IsNameChar(c))
					{
						buffer.Append(c);
						break;
					}
					if (c == '!' || c == '?')
					{
						buffer.SetLength(0);
						FlushSegment(0);
						parseState = c == '!' ? 22 : 21;
						break;
					}
					if (c == '/' && lastChar == '<')
					{
						parseState = 13;
						break;
					}
					if (state.IsDirty || !IsEmptyValue(buffer))
					{
						AppendChar2('<');
						AppendString(buffer.ToString());
						parseState = 0;
						WriteChar(c);
						return;
					}
					ReadRecord();
					if (c == '>')
					{
						EndTag();
					}
					else
					{
						parseState = 3;
					}
					break;
				case 3:
					if (IsWhitespace(c) || c == '/')
					{
						break;
					}
					if (c == '>')
					{
						EndTag();
						break;
					}
					buffer.Append(c);
					parseState = 4;
					break;
				case 4:
					if (IsWhitespace(c) || c == '>' || c == '=' || c == '/')
					{
						ReadLabel();
						if (IsWhitespace(c))
						{
							parseState = 5;
							break;
						}
						if (c != '=')
						{
							ProcessEntries();
						}
						if (c == '>')
						{
							EndTag();
							break;
						}
						parseState = c == '=' ? 6 : 5;
						break;
					}
					buffer.Append(c);
					break;
				case 5:
					if (IsWhitespace(c))
					{
						break;
					}
					if (c == '=')
					{
						parseState = 6;
						break;
					}
					ProcessEntries();
					if (c == '>')
					{
						EndTag();
						break;
					}
					buffer.Append(c);
					parseState = 4;
					break;
				case 6:
					if (IsWhitespace(c))
					{
						break;
					}
					if (c == '>')
					{
						if (state.IsClosed)
						{
							throw new ProtocolException(204, null);
						}
						ProcessEntries();
						EndTag();
					}
					else if (c == '\'' || c == '"')
					{
						parseState = c == '\'' ? 11 : 12;
					}
					else if (c == '&')
					{
						state.ValueBuffer.SetLength(0);
						parseState = 15;
					}
					else
					{
						buffer.Append(c);
						parseState = 7;
					}
					break;
				case 7:
					if (c == '&')
					{
						state.ValueBuffer.SetLength(0);
						parseState = 15;
						break;
					}
					if (IsWhitespace(c) || c == '>')
					{
						if (c == '>' && lastChar == '/')
						{
							buffer.SetLength(buffer.Length - 1);
						}
						ProcessEntries();
						if (c == '>')
						{
							EndTag();
						}
						else
						{
							parseState = 3;
						}
						break;
					}
					buffer.Append(c);
					break;
				case 11:
				case 12:
					if (c == '&')
					{
						state.ValueBuffer.SetLength(0);
						parseState = parseState == 11 ? 16 : 17;
					}
					else if (c == (parseState == 11 ? '\'' : '"'))
					{
						ProcessEntries();
						parseState = 3;
					}
					else
					{
						buffer.Append(c);
					}
					break;
				case 13:
					if (lastChar == '/' && !IsNameStartChar(c))
					{
						AppendString("</");
						parseState = 0;
						WriteChar(c);
						return;
					}
					if (IsNameChar(c))
					{
						buffer.Append(c);
						break;
					}
					parseState = 29;
					WriteChar(c);
					return;
				case 29:
					if (IsWhitespace(c))
					{
						break;
					}
					if (!IsEmptyValue(buffer))
					{
						AppendString("</");
						AppendString(buffer.ToString());
						parseState = 0;
						WriteChar(c);
						return;
					}
					CloseGroups(isLoaded);
					parseState = c == '>' ? 8 : 18;
					break;
				case 18:
					if (state.IsClosed)
					{
						throw new ProtocolException(204, null);
					}
					if (c == '>')
					{
						parseState = 0;
					}
					break;
				case 14:
				case 15:
				case 16:
				case 17:
					if (IsNameChar(c) || c == '#')
					{
						state.ValueBuffer.Append(c);
						break;
					}
					int next = parseState == 14 ? 0 : parseState == 15 ? 7 : parseState == 16 ? 11 : 12;
					if (state.OutputBuffer != null && (parseState == 14 || parseState == 16))
					{
						if (parseState == 14)
						{
							AppendString(state.ValueBuffer.ToString());
							AppendChar2(c);
						}
						else
						{
							buffer.Append('&');
							buffer.Append(state.ValueBuffer.ToString());
							buffer.Append(c);
						}
						state.ValueBuffer.SetLength(0);
					}
					else
					{
						WriteEntityReference(c);
						if (parseState == 14)
						{
							AppendString(state.Buffer.ToString());
						}
						else
						{
							buffer.Append(state.Buffer.ToString());
						}
					}
					parseState = next;
					if (c == ';')
					{
						break;
					}
					WriteChar(c);
					return;
				case 21:
					if (c == '>' && lastChar == '?')
					{
						if (buffer.Length > 0)
						{
							buffer.SetLength(buffer.Length - 1);
						}
						ParseValues();
						parseState = 8;
						break;
					}
					buffer.Append(c);
					break;
				case 19:
					if (c == '-')
					{
						buffer.SetLength(0);
						parseState = 20;
						break;
					}
					parseState = 23;
					buffer.Append(c);
					break;
				case 20:
					if (c == '-')
					{
						parseState = 30;
						break;
					}
					buffer.Append(c);
					break;
				case 30:
					if (c == '-')
					{
						if (state.OutputBuffer == null)
						{
							WriteTitle();
						}
						parseState = 31;
						break;
					}
					buffer.Append(lastChar);
					buffer.Append(c);
					parseState = 20;
					break;
				case 31:
					if (c != '>')
					{
						throw new ProtocolException(204, null);
					}
					if (state.OutputBuffer != null)
					{
						WriteTitle();
					}
					parseState = 8;
					break;
				case 25:
					if (c == '[')
					{
						parseState = 24;
						break;
					}
					if (c == '>' && lastChar == ']')
					{
						buffer.SetLength(buffer.Length - 1);
						WriteText();
						parseState = 0;
						break;
					}
					buffer.Append(c);
					break;
				case 24:
					if (c == '>' && lastChar == ']' && prevChar == ']')
					{
						state.KeyBuffer.SetLength(state.KeyBuffer.Length - 2);
						WriteText();
						parseState = 0;
						break;
					}
					state.KeyBuffer.Append(c);
					break;
				case 22:
					if (c == '[')
					{
						parseState = 25;
					}
					else if (c == '-')
					{
						buffer.Append(c);
						parseState = 19;
					}
					else if (c == '>')
					{
						parseState = 8;
					}
					else
					{
						parseState = 23;
						buffer.Append(c);
					}
					break;
				case 23:
					if (c == '>')
					{
						parseState = 8;
						WriteFooter();
						break;
					}
					if (c == '[' || c == '"' || c == '\'')
					{
						parseState = c == '[' ? 28 : c == '"' ? 27 : 26;
					}
					buffer.Append(c);
					break;
				case 26:
				case 27:
				case 28:
					if (c == (parseState == 26 ? '\'' : parseState == 27 ? '"' : ']'))
					{
						parseState = 23;
					}
					buffer.Append(c);
					break;
			}
			prevChar = lastChar;
			lastChar = c;
			RethrowPending();
		}

		/// <summary>
		/// A '>' ends the start tag: "/>" opens and closes an empty element.
		/// </summary>
		private void EndTag()
		{
			if (lastChar == '/')
			{
				FlushBuffer();
			}
			else
			{
				EmitNode(isLoaded);
			}
			parseState = 8;
		}
	}
}
