using System;
using System.Collections.Generic;

namespace DataAccess
{
	/// <summary>
	/// The scanner of the XML parser (015's XmlMarkupParser.ParseTo and the steps it takes). Level
	/// is the state: 0 text, 1 tag name, 2 after '&lt;', 3 in a tag, 4 attribute name, 5 after it,
	/// 6 before a value, 7 unquoted value, 8 after markup, 11/12 quoted values, 13 end tag,
	/// 14-17 entities in text and values, 18 after an end tag, 19-31 comments, declarations,
	/// processing instructions and marked sections. The offsets into the buffer: consumed and
	/// context.Length (raw markup), columnNumber and context.Offset (text), charCount and
	/// RetryCount (a name or value), context.Index and context.Width (an entity), context.Precision
	/// (the '&lt;' of a tag). When the input runs out the state and offsets stay, so the next
	/// Advance resumes where this one stopped.
	/// </summary>
	internal partial class FileTransfer : DataChannelBase
	{
		private void InitSections()
		{
			ParentNode = new ItemList();
			attributeState = new NodeList();
			Context = new ItemList();
			FirstChild = new ItemList();
			InitializeFields();
		}

		/// <summary>
		/// As 015's NoOpText, which its twin of ConnectionSettings4.Connect calls with a namespace
		/// before parsing: it does nothing.
		/// </summary>
		public void Reset(string text)
		{
		}

		public string GetTokenText()
		{
			return buffer.ToString(consumed, context.Length - consumed);
		}

		public string GetTrailingText()
		{
			return buffer.ToString(columnNumber, context.Offset - columnNumber);
		}

		public string GetPendingText()
		{
			return buffer.ToString(charCount, RetryCount - charCount);
		}

		private string GetSourceText(int start, int end)
		{
			return buffer.ToString(start, end - start);
		}

		/// <summary>
		/// An attribute value with entities is built in attributeList: its literal parts and
		/// replacements first, the literal tail here.
		/// </summary>
		public string TakePendingText()
		{
			if (IsBlocked)
			{
				if (charCount < RetryCount)
				{
					attributeList.Append(GetPendingText());
				}
				return attributeList.ToText();
			}
			return RetryCount > charCount ? GetPendingText() : "";
		}

		private bool GetHeaderVisible()
		{
			return (flagBits & 1) != 0;
		}

		/// <summary>
		/// Closes an element: pending text first, then the node's end offsets, the end event, and
		/// with the element stack on the check that the name closes the innermost open element.
		/// </summary>
		private void ProcessEnd(bool a)
		{
			ScanTokens(0);
			string name = a ? Label : commandQueue.Intern(buffer, charCount, RetryCount);
			if (context.IsNullable && StringDecoder.EqualsIgnoreCase(name, StringResolver.DecodeString(4L, null, 994126867, 7)))
			{
				context.IsNullable = false;
			}
			if (context.IsEscaped || context.IsQuoted)
			{
				PageData obj = context.IsQuoted ? ResolveName(name, false) : new PageData(context.IsIdentity ? name : ParseKeyPart(name));
				CacheNode node = SecondarySession;
				if (context.IsEscaped && node != null)
				{
					node.Rank = context.Position;
					node.Weight = a ? node.Size3 : context.Precision;
					// Whitespace alone is kept as the node's text only when whitespace is preserved.
					if (isDisposed && node.Content.Length == 0 && node.Weight > node.Size3)
					{
						bool blank = true;
						for (int i = node.Size3; blank && i < node.Weight; i++)
						{
							blank = (context.Buffer[buffer[i]] & 1) != 0;
						}
						if (blank)
						{
							node.SetText(ExtractText(node.Size3, node.Weight));
						}
					}
				}
				CacheNode parent = node == null ? null : node.GetTail();
				ForwardEndElement(obj.Suffix, obj.BasePath, name, a);
				if (context.IsEscaped && parent != null)
				{
					SecondarySession = parent;
				}
				if (context.IsQuoted)
				{
					if (ParentNode.IsEmpty() || !name.Equals(ParentNode.PeekLast()))
					{
						throw new AppException(201, name);
					}
					ParentNode.RemoveIndex(ParentNode.CountItems() - 1);
					List<CellReader> scope = attributeState.GetEntries();
					if (scope != null)
					{
						foreach (CellReader entry in scope)
						{
							ForwardEndPrefixMapping(entry.GetSecondValue());
						}
					}
					attributeState.RemoveLastEntry();
				}
			}
			else
			{
				ForwardEndElement("", context.IsIdentity ? name : ParseKeyPart(name), name, a);
			}
			charCount = context.Position;
			consumed = context.Length;
		}

		/// <summary>
		/// A start tag's name is resolved and kept; an end tag takes the kept one when the names
		/// match.
		/// </summary>
		private PageData ResolveName(string name, bool opening)
		{
			if (opening)
			{
				PageData opened = ParseElementName(name);
				context.Pending.Push(opened);
				return opened;
			}
			if (context.Pending.Count == 0)
			{
				throw new AppException(201, name);
			}
			PageData info = context.Pending.Peek();
			if (!info.FullPath.Equals(name))
			{
				return ParseElementName(name);
			}
			return context.Pending.Pop();
		}

		private PageData ParseElementName(string name)
		{
			string prefix = "";
			string localName = name;
			int index = name.IndexOf(':');
			if (index > 0)
			{
				prefix = name.Substring(0, index);
				localName = name.Substring(index + 1);
			}
			return new PageData(prefix, localName, ResolveElementPrefix(prefix, name), name);
		}

		/// <summary>
		/// An element's prefix must be declared; an unprefixed element without a default
		/// namespace is in none.
		/// </summary>
		private string ResolveElementPrefix(string prefix, string name)
		{
			CellReader entry = attributeState.FindEntry(prefix);
			if (entry != null)
			{
				return entry.GetFirstValue();
			}
			if (prefix.Length == 0)
			{
				return prefix;
			}
			if ((flagBits & 2) == 0)
			{
				throw new AppException(202, name);
			}
			FireError(202, name);
			return "";
		}

		private bool ReadChar(int end, out char ch)
		{
			if (context.Position == end)
			{
				ch = '\0';
				return false;
			}
			ch = buffer[context.Position++];
			return true;
		}

		/// <summary>
		/// Reads an entity's name characters; false when the input runs out first.
		/// </summary>
		private bool ScanEntity(int end, ref char ch)
		{
			while ((context.Buffer[ch] & 4) != 0 || ch == '#')
			{
				if (!ReadChar(end, out ch))
				{
					return false;
				}
			}
			context.Length = context.Position;
			context.Width = context.Position - 1;
			return true;
		}

		/// <summary>
		/// Character data up to '&lt;' or '&amp;'; true when the state changed, false when the
		/// input ran out.
		/// </summary>
		private bool ScanText(char ch, int end)
		{
			while (true)
			{
				if (ch == '&' && !IsPending)
				{
					context.Offset = context.Position - 1;
					context.Index = context.Position;
					Level = 14;
					return true;
				}
				if (ch == '<')
				{
					context.Length = context.Position - 1;
					context.Offset = context.Position - 1;
					charCount = context.Position;
					ScanTokens(2);
					Level = 2;
					// The node built for the last element keeps its attribute list.
					if (!IsConnected)
					{
						Context = new ItemList();
					}
					return true;
				}
				if (ch == '\n' && isBusy)
				{
					context.Length = context.Position;
					context.Offset = context.Position;
					ScanTokens(3);
				}
				if (!ReadChar(end, out ch))
				{
					return false;
				}
			}
		}

		/// <summary>
		/// The name after '&lt;'; the character that ends it tells a declaration ('!'), a
		/// processing instruction ('?'), an end tag ('/' right after '&lt;') or a start tag.
		/// </summary>
		private bool ScanTagName(char ch, int end)
		{
			while ((context.Buffer[ch] & 4) != 0)
			{
				if (!ReadChar(end, out ch))
				{
					return false;
				}
			}
			context.Length = context.Position;
			if (ch == '!' || ch == '?')
			{
				charCount = context.Position;
				ScanTokens(0);
				Level = ch == '!' ? 22 : 21;
				return true;
			}
			if (ch == '/' && buffer[context.Position - 2] == '<')
			{
				Level = 13;
				charCount = context.Position;
				return true;
			}
			// Inside a script element a '<' that opens no end tag is text.
			if (context.IsNullable)
			{
				columnNumber--;
				Level = 0;
				context.Position--;
				return true;
			}
			RetryCount = context.Position - 1;
			FlushOutput();
			if (ch == '>')
			{
				columnNumber = context.Position;
				CloseStartTag();
				return true;
			}
			Level = 3;
			return true;
		}

		/// <summary>
		/// Ends a start tag at its '&gt;': "&lt;a/&gt;" gives a start and an end.
		/// </summary>
		private void CloseStartTag()
		{
			if (buffer[context.Position - 2] == '/')
			{
				InitializeState();
			}
			else
			{
				ProcessColumns(false);
			}
			Level = 8;
		}

		private void CloseEndTag(char ch)
		{
			if ((context.Buffer[ch] & 1) != 0)
			{
				return;
			}
			context.Length = context.Position;
			ProcessEnd(false);
			Level = ch != '>' ? 18 : 8;
		}

		private void EmitComment()
		{
			ScanTokens(0);
			ForwardComment(GetPendingText());
			consumed = context.Length;
		}

		private void EmitDocType()
		{
			ScanTokens(0);
			ForwardMeta(GetPendingText());
			consumed = context.Length;
		}

		/// <summary>
		/// A "&lt;?...?&gt;" instruction: its pseudo-attributes are read with the declaration
		/// pattern, and the encoding named there is kept.
		/// </summary>
		private void EmitDeclaration()
		{
			ScanTokens(0);
			string declaration = charCount < RetryCount ? GetPendingText() : "";
			int space = declaration.IndexOf(' ');
			if (space > -1)
			{
				MatchCursor match = sharedConfig.Match(declaration.Substring(space + 1));
				if (match.IsExhausted())
				{
					do
					{
						string name = match.GetGroupValue(1);
						string value = match.GetGroupValue(3);
						if (StringDecoder.EqualsIgnoreCase(name, "encoding"))
						{
							fieldValue = value;
						}
						if (IsConnected)
						{
							ForwardNotification(name, value);
						}
						else
						{
							AddRecord(name, "", "", value);
						}
					}
					while (match.AdvanceMatch());
				}
			}
			ForwardProcessingInstruction(declaration);
			if (!IsConnected)
			{
				Context.Clear();
			}
			consumed = context.Length;
			charCount = context.Position;
		}

		private void EmitMarkedSection()
		{
			string keyword = GetPendingText();
			string content = context.Offset > columnNumber ? GetTrailingText() : "";
			ForwardSpecialSection(keyword.Trim(), content);
			if (context.IsEscaped && keyword.Equals("CDATA") && SecondarySession != null)
			{
				SecondarySession.Content += content;
			}
			consumed = context.Length;
			columnNumber = context.Position;
			charCount = context.Position;
		}

		private void ParseDocument(int end)
		{
			while (context.Position != end)
			{
				char ch = buffer[context.Position++];
				string text;
				switch (Level)
				{
					case 8:
						while ((context.Buffer[ch] & 1) != 0)
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						// Whitespace after markup is reported apart unless it is preserved as text.
						if (ch == '<' || !isDisposed)
						{
							context.Length = context.Position - 1;
							context.Offset = context.Position - 1;
							charCount = context.Position - 1;
							ScanTokens(1);
						}
						Level = 0;
						if (!ScanText(ch, end))
						{
							return;
						}
						break;
					case 0:
						if (!ScanText(ch, end))
						{
							return;
						}
						break;
					case 14:
						if (!ScanEntity(end, ref ch))
						{
							return;
						}
						ScanTokens(0);
						text = EscapeText(ch);
						context.Offset = context.Position;
						BeginToken(text);
						Level = 0;
						// Without ';' the character that ended the name is read again as text.
						if (ch != ';')
						{
							columnNumber--;
							context.Position--;
						}
						break;
					case 15:
						if (!ScanEntity(end, ref ch))
						{
							return;
						}
						text = EscapeText(ch);
						if (RetryCount > charCount)
						{
							attributeList.Append(GetPendingText());
						}
						attributeList.Append(text);
						Level = 7;
						if (ch != ';')
						{
							context.Position--;
						}
						else
						{
							charCount = context.Position;
						}
						break;
					case 16:
					case 17:
						if (!ScanEntity(end, ref ch))
						{
							return;
						}
						text = EscapeText(ch);
						attributeList.Append(GetPendingText());
						attributeList.Append(text);
						RetryCount = context.Width;
						charCount = context.Width;
						Level -= 5;
						if (ch != ';')
						{
							context.Position--;
						}
						else
						{
							charCount = context.Position;
						}
						break;
					case 21:
						while (!(ch == '>' && buffer[context.Position - 2] == '?'))
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						context.Length = context.Position;
						RetryCount = context.Position - 2;
						EmitDeclaration();
						Level = 8;
						break;
					case 19:
						if (ch == '-')
						{
							charCount = context.Position;
							Level = 20;
						}
						else
						{
							Level = 23;
						}
						break;
					case 20:
						while (ch != '-')
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						Level = 30;
						break;
					case 30:
						if (ch == '-')
						{
							context.Length = context.Position + 1;
							RetryCount = context.Position - 2;
							EmitComment();
							Level = 31;
						}
						else
						{
							Level = 20;
						}
						break;
					case 31:
						// HTML comments allow spaces and further dashes after "--".
						if (context.HasValue)
						{
							if (ch == '-')
							{
								Level = 19;
								break;
							}
							if (char.IsWhiteSpace(ch))
							{
								break;
							}
						}
						if (ch != '>')
						{
							throw new AppException(204, GetSourceText(context.Precision, context.Position));
						}
						columnNumber = context.Position;
						Level = 8;
						break;
					case 25:
						while (ch != '[' && !(ch == '>' && buffer[context.Position - 2] == ']'))
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						if (ch == '[')
						{
							Level = 24;
							columnNumber = context.Position;
							RetryCount = context.Position - 1;
						}
						else
						{
							context.Length = context.Position;
							RetryCount = context.Position - 2;
							EmitMarkedSection();
							Level = 0;
						}
						break;
					case 24:
						while (!(ch == '>' && buffer[context.Position - 2] == ']' && buffer[context.Position - 3] == ']'))
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						context.Length = context.Position;
						context.Offset = context.Position - 3;
						EmitMarkedSection();
						Level = 0;
						break;
					case 22:
						if (ch == '-')
						{
							Level = 19;
						}
						else if (ch == '>')
						{
							columnNumber = context.Position;
							Level = 8;
						}
						else if (ch == '[')
						{
							charCount = context.Position;
							Level = 25;
						}
						else
						{
							Level = 23;
						}
						break;
					case 23:
						// Quoted strings and an internal subset may hold a '>'.
						while (ch != '>' && ch != '[' && ch != '"' && ch != '\'')
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						if (ch == '>')
						{
							context.Length = context.Position;
							RetryCount = context.Position - 1;
							EmitDocType();
							Level = 8;
						}
						else
						{
							Level = ch == '[' ? 28 : ch == '"' ? 27 : 26;
						}
						break;
					case 26:
					case 27:
					case 28:
						char close = Level == 28 ? ']' : Level == 27 ? '"' : '\'';
						while (ch != close)
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						Level = 23;
						break;
					case 2:
						context.Precision = context.Position - 2;
						// A '<' that opens no markup, as in "a < b", is text.
						if ((context.Buffer[ch] & 2) == 0 && ch != '/' && ch != '?' && ch != '!')
						{
							columnNumber = context.Position - 2;
							Level = 0;
							context.Position--;
							break;
						}
						Level = 1;
						if (!ScanTagName(ch, end))
						{
							return;
						}
						break;
					case 1:
						if (!ScanTagName(ch, end))
						{
							return;
						}
						break;
					case 3:
						while ((context.Buffer[ch] & 1) != 0 || ch == '/')
						{
							columnNumber = context.Position;
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						if (ch == '>')
						{
							context.Length = context.Position;
							columnNumber = context.Position;
							CloseStartTag();
						}
						else
						{
							charCount = context.Position - 1;
							Level = 4;
						}
						break;
					case 4:
						while ((context.Buffer[ch] & 1) == 0 && ch != '>' && ch != '=' && ch != '/')
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						RetryCount = context.Position - 1;
						RefreshCurrentValue();
						if ((context.Buffer[ch] & 1) != 0)
						{
							Level = 5;
							charCount = context.Position;
						}
						else if (ch == '=')
						{
							Level = 6;
						}
						else
						{
							// A name without '=' is an attribute with an empty value.
							RetryCount = context.Position - 1;
							ProcessRecord();
							if (ch == '>')
							{
								columnNumber = context.Position;
								CloseStartTag();
							}
							else
							{
								Level = 5;
							}
						}
						break;
					case 5:
						while ((context.Buffer[ch] & 1) != 0)
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						charCount = context.Position - 1;
						if (ch == '=')
						{
							Level = 6;
						}
						else
						{
							RetryCount = context.Position - 1;
							if (ch == '>')
							{
								context.Length = context.Position;
								ProcessRecord();
								CloseStartTag();
							}
							else
							{
								ProcessRecord();
								charCount = context.Position - 1;
								Level = 4;
							}
						}
						break;
					case 6:
						while ((context.Buffer[ch] & 1) != 0)
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						switch (ch)
						{
							case '>':
								if (context.IsQuoted)
								{
									throw new AppException(204, GetSourceText(context.Precision, context.Position));
								}
								context.Length = context.Position;
								RetryCount = context.Position - 1;
								ProcessRecord();
								CloseStartTag();
								break;
							case '\'':
							case '"':
								Level = ch == '\'' ? 11 : 12;
								charCount = context.Position;
								break;
							case '&':
								Level = 15;
								context.Index = context.Position;
								IsBlocked = true;
								attributeList.Truncate(0);
								break;
							default:
								charCount = context.Position - 1;
								Level = 7;
								break;
						}
						break;
					case 7:
						while (ch != '&' && ch != '>' && (context.Buffer[ch] & 1) == 0)
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						if (ch == '&')
						{
							Level = 15;
							context.Index = context.Position;
							break;
						}
						// In "a=b/>" the '/' belongs to the tag, not to the value.
						RetryCount = context.Position - 1;
						bool selfClosing = buffer[context.Position - 2] == '/';
						if (ch == '>' && selfClosing)
						{
							RetryCount = context.Position - 2;
						}
						context.Length = context.Position;
						ProcessRecord();
						if (ch == '>')
						{
							columnNumber = context.Position;
							CloseStartTag();
						}
						else
						{
							Level = 3;
						}
						break;
					case 11:
					case 12:
						char quote = Level == 11 ? '\'' : '"';
						while (ch != quote && !(ch == '&' && !IsPending))
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						RetryCount = context.Position - 1;
						if (ch == quote)
						{
							ProcessRecord();
							Level = 3;
							break;
						}
						if (!IsBlocked)
						{
							IsBlocked = true;
							attributeList.Truncate(0);
						}
						context.Index = context.Position;
						Level += 5;
						break;
					case 13:
						// "</ " opens no end tag and is text.
						if (buffer[context.Position - 2] == '/' && (context.Buffer[ch] & 2) == 0)
						{
							columnNumber--;
							Level = 0;
							context.Position--;
							break;
						}
						while ((context.Buffer[ch] & 4) != 0)
						{
							if (!ReadChar(end, out ch))
							{
								return;
							}
						}
						Level = 29;
						RetryCount = context.Position - 1;
						CloseEndTag(ch);
						break;
					case 29:
						CloseEndTag(ch);
						break;
					case 18:
						if (context.IsQuoted)
						{
							throw new AppException(204, GetSourceText(context.Precision, context.Position));
						}
						if (ch == '>')
						{
							Level = 0;
						}
						break;
				}
			}
		}
	}
}
