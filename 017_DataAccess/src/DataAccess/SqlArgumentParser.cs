/*
 * Splits a text line into successive arguments: space-separated words, double-quoted strings with
 * backslash escapes, parenthesized groups that may nest, and literals whose length is given in
 * braces. A parser instance keeps a cursor and an end bound over one string, and each ParseClause
 * call consumes one argument and advances the cursor; HasMore reports whether any text is left.
 * ReadQuoted and QuoteValue are static helpers that undo and apply the same quote escaping.
 */
using System;
using System.Data;
using System.Linq;

namespace DataAccess
{
	internal sealed class SqlArgumentParser
	{
		private string text;

		private NetworkUtilities.ParseState state;

		private int position = 0;

		/// <summary>
		/// Runs once, before the first instance or static member is used.
		/// </summary>
		static SqlArgumentParser()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		internal SqlArgumentParser(string text) : this(text, false)
		{
		}

		/// <summary>
		/// The end bound starts at the text length. With stripParentheses, a leading '(' and a
		/// trailing ')' are each excluded independently, so "(a b)" is scanned from index 1 up to
		/// 4.
		/// </summary>
		internal SqlArgumentParser(string text, bool stripParentheses)
		{
			this.text = text;
			this.state.Value = text.Length;
			if (stripParentheses)
			{
				bool flag = this.state.Value > 0;
				if (flag)
				{
					bool flag2 = 40 == text[0];
					if (flag2)
					{
						this.position++;
					}
					bool flag3 = 41 == text[this.state.Value - 1];
					if (flag3)
					{
						this.state.Value--;
					}
				}
			}
		}

		internal string ReadText()
		{
			return this.ParseClause(true);
		}

		/// <summary>
		/// Reads one argument at the cursor and leaves the cursor on the next one. An empty
		/// remainder returns a fixed fallback string. Any exception, such as an index past the
		/// text, moves the cursor to the end and returns a second fallback.
		/// </summary>
		internal string ParseClause(bool topLevel)
		{
			if (!this.HasMore())
			{
				return ResponseParser.DecodeStringAlternate(6, 333513044, '\u000B');
			}
			string result;
			try
			{
				int start = this.position;
				char current = this.text[this.position++];
				while (current == ' ')
				{
					current = this.text[this.position++];
				}
				if (current == '{')
				{
					// A literal gives its length in braces, and the cursor then skips the closing
					// brace, a marker whose length comes from ResolveName, and that many
					// characters of body.
					int close = UploadSession.FindIndex(this.text, '}', this.position, 'ǭ', 509);
					int length = ColumnReader2.ParseIntOrZero(StringDecoder.Substring(this.text, start + 1, close));
					this.position = close + 1 + DaemonDataSourceFactory.ResolveName('5', 8, 1485138182, typeof(BodyFilter)).Length + length;
					int end = this.position;
					if (this.position < this.state.Value && this.text[this.position] == ' ')
					{
						this.position++;
					}
					result = StringDecoder.Substring(this.text, close + 1 + DaemonDataSourceFactory.ResolveName('¾', 3, 1485138189, typeof(NodeFactory.PairConverter)).Length, end);
				}
				else if (current == '"')
				{
					TextBuffer buffer = new TextBuffer();
					// ReadQuoted stops on the closing quote; the +2 steps over that quote and the
					// separating space.
					this.position = ReadQuoted(this.text, this.position, buffer) + 2;
					result = buffer.ToText();
				}
				else if (current == '(')
				{
					int depth = 1;
					while (depth != 0 && this.position < this.state.Value)
					{
						char next = this.text[this.position++];
						if (next == '"')
						{
							this.position = UploadSession.FindIndex(this.text, '"', this.position, '$', 52);
							// A quote preceded by an odd run of backslashes is escaped, so the
							// search resumes after it. With an even run, such as two backslashes,
							// the backslashes escape each other and the quote closes the string.
							while (this.text[this.position - 1] == '\\')
							{
								int backslashes = 1;
								while (this.text[this.position - 1 - backslashes] == '\\')
								{
									backslashes++;
								}
								if (backslashes % 2 == 0)
								{
									break;
								}
								this.position = UploadSession.FindIndex(this.text, '"', this.position + 1, 'Ȃ', 530);
							}
							this.position++;
						}
						else if (next == '(')
						{
							depth++;
						}
						else if (next == ')')
						{
							depth--;
						}
						else if (next == '{')
						{
							int close = UploadSession.FindIndex(this.text, '}', this.position, '̪', 826);
							int length = ColumnReader2.ParseIntOrZero(StringDecoder.Substring(this.text, this.position, close));
							this.position = close + 1 + DaemonDataSourceFactory.ResolveName('\u008F', 1, 1485138191, typeof(FeedJsonWriter)).Length + length;
						}
					}
					int end = this.position;
					if (this.position < this.state.Value && this.text[this.position] == ' ')
					{
						this.position++;
					}
					// The returned group keeps its outer parentheses and its raw, still-escaped
					// contents.
					result = StringDecoder.Substring(this.text, start, end);
				}
				else
				{
					this.position = UploadSession.FindIndex(this.text, ' ', this.position, '̆', 790) + 1;
					// A search result of -1 gives 0 here, meaning there is no further space, so
					// the word runs to the end bound.
					if (this.position == 0)
					{
						this.position = this.state.Value + 1;
					}
					result = StringDecoder.Substring(this.text, start, this.position - 1);
				}
			}
			catch (Exception)
			{
				this.position = this.state.Value;
				result = ResponseParser.DecodeStringAlternate(4, 333513046, 'ä');
			}
			return result;
		}

		/// <summary>
		/// Ignores the cursor. Returns the text between the last quote in the whole string and the
		/// nearest earlier quote that has no backslash directly before it.
		/// </summary>
		internal string ParseQuotedName()
		{
			if (!this.HasMore())
			{
				return ResponseParser.DecodeStringAlternate(3, 333513041, '}');
			}
			try
			{
				int closing = MelmeTro.Formatters.lessthan.FindLastCharIndex(this.text, '"', 668, 671);
				int opening = NumericParser.FindLastIndex(this.text, '"', closing - 1, '̄', 835);
				while (this.text[opening - 1] == '\\')
				{
					opening = NumericParser.FindLastIndex(this.text, '"', opening - 1, 'H', 15);
				}
				return StringDecoder.Substring(this.text, opening + 1, closing);
			}
			catch (Exception)
			{
				return ResponseParser.DecodeStringAlternate(6, 333513044, '¬');
			}
		}

		/// <summary>
		/// Unescapes from index until an unescaped quote and returns that quote's index, or the
		/// text length if none is found. A backslash before a quote or backslash yields only the
		/// second character; before any other character both are kept, so a\"b\q becomes a"b\q.
		/// </summary>
		internal static int ReadQuoted(string text, int index, TextBuffer buffer)
		{
			while (index < text.Length)
			{
				char current = text[index];
				if (current == '"')
				{
					break;
				}
				if (current == '\\' && index < text.Length - 1)
				{
					index++;
					char next = text[index];
					if (next != '"' && next != '\\')
					{
						buffer.Append(current);
					}
					current = next;
				}
				buffer.Append(current);
				index++;
			}
			return index;
		}

		/// <summary>
		/// With trimEnds, a quote or backslash at the first or last position is dropped rather than
		/// escaped, so "x" becomes "x" again, not "\"x\"".
		/// </summary>
		internal static string QuoteValue(string value, bool trimEnds)
		{
			TextBuffer buffer = new TextBuffer();
			for (int index = 0; index < value.Length; index++)
			{
				char current = value[index];
				if (current == '\\' || current == '"')
				{
					bool escape = !trimEnds || (index != 0 && index + 1 != value.Length);
					if (escape)
					{
						buffer.Append('\\');
						buffer.Append(current);
					}
				}
				else
				{
					buffer.Append(current);
				}
			}
			return "\"" + buffer.ToText() + "\"";
		}

		internal bool HasMore()
		{
			return this.position < this.state.Value;
		}

		internal static int CountItems<T0>(T0 items, char first, char second) where T0 : InternalDataCollectionBase
		{
			if ((second ^ first) == 92)
			{
				return items.Count;
			}
			return 4;
		}
	}
}
