using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using App.Messaging;

namespace EvdeFen.Sql
{
	/// <summary>
	/// Splits statement text into tokens: identifiers (plain, [x], "x" or `x`), keywords,
	/// strings ('x', with '' and backslash escapes), numbers, parameters (@name, :name, ?),
	/// operators and brackets. Comments (-- and /* */) are dropped. Positions are token indexes.
	/// </summary>
	public class SqlTokenizer
	{
		private static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"ALL", "ALTER", "AND", "ANY", "APPLY", "AS", "ASC", "BETWEEN", "BY", "CALL", "CASE", "CAST", "CREATE", "CROSS",
			"DELETE", "DESC", "DISTINCT", "DROP", "ELSE", "END", "ESCAPE", "EXCEPT", "EXEC", "EXECUTE", "EXISTS", "FETCH",
			"FROM", "FULL", "GROUP", "HAVING", "IN", "INNER", "INSERT", "INTERSECT", "INTO", "IS", "JOIN", "LEFT", "LIKE",
			"LIMIT", "NATURAL", "NOT", "OFFSET", "ON", "OR", "ORDER", "OUTER", "OVER", "PARTITION", "RIGHT", "SELECT", "SET",
			"SOME", "TABLE", "THEN", "TOP", "UNION", "UPDATE", "UPSERT", "USING", "VALUES", "WHEN", "WHERE", "WITH",
		};

		private readonly string _text;
		private readonly List<SqlToken> _tokens = new List<SqlToken>();
		private int _index;
		private int _mark;

		public SqlTokenizer(string text)
		{
			_text = text ?? "";
			Lex();
		}

		public string GetStatementText()
		{
			return _text;
		}

		/// <summary>
		/// The text from the last MarkStart up to the current position.
		/// </summary>
		public string GetMarkedText()
		{
			int start = _mark < _tokens.Count ? _tokens[_mark].Position : _text.Length;
			int end = _index < _tokens.Count ? _tokens[_index].Position : _text.Length;
			return _text.Substring(start, Math.Max(0, end - start)).Trim();
		}

		public void MarkStart()
		{
			_mark = _index;
		}

		public bool EOF()
		{
			return _index >= _tokens.Count;
		}

		public int CurrentPosition()
		{
			return _index;
		}

		public void Backtrack(int position)
		{
			_index = Math.Max(0, Math.Min(position, _tokens.Count));
		}

		/// <summary>
		/// The character offset of the next token (the text length at the end).
		/// </summary>
		public int CurrentCharPosition()
		{
			return _index < _tokens.Count ? _tokens[_index].Position : _text.Length;
		}

		public SqlToken NextToken()
		{
			if (_index >= _tokens.Count)
			{
				return SqlToken.Empty;
			}
			return _tokens[_index++];
		}

		public SqlToken LookaheadToken2()
		{
			return LookaheadToken(1);
		}

		/// <summary>
		/// The n-th token ahead without consuming it (1 is the next token).
		/// </summary>
		public SqlToken LookaheadToken(int n)
		{
			int at = _index + n - 1;
			return at >= 0 && at < _tokens.Count ? _tokens[at] : SqlToken.Empty;
		}

		public SqlToken LastToken()
		{
			int at = Math.Min(_index, _tokens.Count) - 1;
			return at >= 0 ? _tokens[at] : SqlToken.Empty;
		}

		/// <summary>
		/// Reads the next token and fails when the text has ended.
		/// </summary>
		public SqlToken EnsureNextToken()
		{
			SqlToken token = NextToken();
			if (token.IsEmpty())
			{
				throw MalformedSql("Unexpected end of statement.");
			}
			return token;
		}

		/// <summary>
		/// Reads the next token and fails unless it is the given keyword or symbol.
		/// </summary>
		public SqlToken EnsureNextToken(string expected)
		{
			SqlToken token = LookaheadToken2();
			if (!token.Equals(expected))
			{
				throw MalformedSql(token.IsEmpty()
					? string.Format("Expected '{0}' but the statement ended.", expected)
					: string.Format("Expected '{0}' but found '{1}'.", expected, token.Value));
			}
			return NextToken();
		}

		public SqlToken NextIdentifier()
		{
			SqlToken token = LookaheadToken2();
			if (!IsName(token))
			{
				throw MalformedSql(token.IsEmpty()
					? "Expected an identifier but the statement ended."
					: string.Format("Expected an identifier but found '{0}'.", token.Value));
			}
			return NextToken();
		}

		public SqlToken EnsureNextIdentifier(string expected)
		{
			SqlToken token = NextIdentifier();
			if (expected != null && !token.Equals(expected))
			{
				throw MalformedSql(string.Format("Expected '{0}' but found '{1}'.", expected, token.Value));
			}
			return token;
		}

		/// <summary>
		/// Whether the token can name something: an identifier, a keyword or a quoted name.
		/// </summary>
		public static bool IsName(SqlToken token)
		{
			return token.Kind == TokenKind.Identifier || token.Kind == TokenKind.Keyword
				|| token.Kind == TokenKind.Bool || token.Kind == TokenKind.Null;
		}

		/// <summary>
		/// The error for a statement that cannot be read, telling where reading stopped.
		/// </summary>
		public Exception MalformedSql(string message)
		{
			int position = _index < _tokens.Count ? _tokens[_index].Position : _text.Length;
			string near = position < _text.Length ? _text.Substring(position, Math.Min(20, _text.Length - position)) : "";
			string text = string.Format(CultureInfo.InvariantCulture, "Malformed SQL Statement: {0} (position {1}{2})", message, position,
				near.Length > 0 ? ", near '" + near + "'" : ", at the end");
			MirorelException error = new MirorelException("MalformedSQL", text);
			error.Data["Position"] = position;
			return error;
		}

		/// <summary>
		/// Puts text between single quotes, doubling the quotes and backslashes inside it.
		/// </summary>
		public static string Quote(string value)
		{
			if (value == null)
			{
				return "NULL";
			}
			return "'" + value.Replace("\\", "\\\\").Replace("'", "''") + "'";
		}

		/// <summary>
		/// The value's text between single quotes; NULL for a null value.
		/// </summary>
		public static string Quote(SqlValue value)
		{
			return Quote(value == null ? null : value.GetValueAsString());
		}

		public static bool IsKeyword(string word)
		{
			return word != null && Keywords.Contains(word);
		}

		private void Lex()
		{
			int i = 0;
			int n = _text.Length;
			while (i < n)
			{
				char c = _text[i];
				if (char.IsWhiteSpace(c))
				{
					i++;
					continue;
				}
				if (c == '-' && i + 1 < n && _text[i + 1] == '-')
				{
					while (i < n && _text[i] != '\n')
					{
						i++;
					}
					continue;
				}
				if (c == '/' && i + 1 < n && _text[i + 1] == '*')
				{
					int close = _text.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = close < 0 ? n : close + 2;
					continue;
				}
				int start = i;
				if ((c == 'N' || c == 'n') && i + 1 < n && _text[i + 1] == '\'')
				{
					i++;
					c = '\'';
				}
				if (c == '\'')
				{
					StringBuilder value = new StringBuilder();
					i++;
					bool closed = false;
					while (i < n)
					{
						char d = _text[i];
						if (d == '\\' && i + 1 < n)
						{
							value.Append(_text[i + 1]);
							i += 2;
							continue;
						}
						if (d == '\'')
						{
							if (i + 1 < n && _text[i + 1] == '\'')
							{
								value.Append('\'');
								i += 2;
								continue;
							}
							closed = true;
							i++;
							break;
						}
						value.Append(d);
						i++;
					}
					if (!closed)
					{
						throw Unterminated(start, "string");
					}
					_tokens.Add(new SqlToken(value.ToString(), TokenKind.Str, start, true, '\''));
					continue;
				}
				if (c == '"' || c == '[' || c == '`')
				{
					char close = c == '[' ? ']' : c;
					StringBuilder value = new StringBuilder();
					i++;
					bool closed = false;
					while (i < n)
					{
						char d = _text[i];
						if (d == close)
						{
							if (i + 1 < n && _text[i + 1] == close)
							{
								value.Append(close);
								i += 2;
								continue;
							}
							closed = true;
							i++;
							break;
						}
						value.Append(d);
						i++;
					}
					if (!closed)
					{
						throw Unterminated(start, "identifier");
					}
					_tokens.Add(new SqlToken(value.ToString(), TokenKind.Identifier, start, true, c));
					continue;
				}
				if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(_text[i + 1]) && !PreviousIsName()))
				{
					i = ReadNumber(i);
					_tokens.Add(new SqlToken(_text.Substring(start, i - start), TokenKind.Number, start));
					continue;
				}
				if (c == '@' || (c == ':' && i + 1 < n && IsNameStart(_text[i + 1])))
				{
					i++;
					if (c == '@' && i < n && _text[i] == '@')
					{
						i++;
					}
					while (i < n && IsNamePart(_text[i]))
					{
						i++;
					}
					_tokens.Add(new SqlToken(_text.Substring(start, i - start), TokenKind.Parameter, start));
					continue;
				}
				if (c == '?')
				{
					i++;
					_tokens.Add(new SqlToken("?", TokenKind.Parameter, start));
					continue;
				}
				if (IsNameStart(c))
				{
					while (i < n && IsNamePart(_text[i]))
					{
						i++;
					}
					string word = _text.Substring(start, i - start);
					TokenKind kind = TokenKind.Identifier;
					if (string.Equals(word, "NULL", StringComparison.OrdinalIgnoreCase))
					{
						kind = TokenKind.Null;
					}
					else if (string.Equals(word, "TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(word, "FALSE", StringComparison.OrdinalIgnoreCase))
					{
						kind = TokenKind.Bool;
					}
					else if (Keywords.Contains(word))
					{
						kind = TokenKind.Keyword;
					}
					_tokens.Add(new SqlToken(word, kind, start));
					continue;
				}
				switch (c)
				{
					case '(':
						_tokens.Add(new SqlToken("(", TokenKind.Open, start));
						i++;
						continue;
					case ')':
						_tokens.Add(new SqlToken(")", TokenKind.Close, start));
						i++;
						continue;
					case '.':
						_tokens.Add(new SqlToken(".", TokenKind.Dot, start));
						i++;
						continue;
					case '{':
						_tokens.Add(new SqlToken("{", TokenKind.ESCInitiator, start));
						i++;
						continue;
					case '}':
						_tokens.Add(new SqlToken("}", TokenKind.ESCTerminator, start));
						i++;
						continue;
				}
				string op = c.ToString();
				if (i + 1 < n)
				{
					string pair = _text.Substring(i, 2);
					if (pair == "<=" || pair == ">=" || pair == "<>" || pair == "!=" || pair == "||" || pair == "==" || pair == "::")
					{
						op = pair;
					}
				}
				i += op.Length;
				_tokens.Add(new SqlToken(op, TokenKind.Operator, start));
			}
		}

		private bool PreviousIsName()
		{
			if (_tokens.Count == 0)
			{
				return false;
			}
			SqlToken last = _tokens[_tokens.Count - 1];
			return last.Kind == TokenKind.Identifier || last.Kind == TokenKind.Close;
		}

		private int ReadNumber(int i)
		{
			int n = _text.Length;
			if (_text[i] == '0' && i + 1 < n && (_text[i + 1] == 'x' || _text[i + 1] == 'X'))
			{
				i += 2;
				while (i < n && Uri.IsHexDigit(_text[i]))
				{
					i++;
				}
				return i;
			}
			while (i < n && char.IsDigit(_text[i]))
			{
				i++;
			}
			if (i < n && _text[i] == '.' && !(i + 1 < n && _text[i + 1] == '.'))
			{
				i++;
				while (i < n && char.IsDigit(_text[i]))
				{
					i++;
				}
			}
			if (i < n && (_text[i] == 'e' || _text[i] == 'E'))
			{
				int j = i + 1;
				if (j < n && (_text[j] == '+' || _text[j] == '-'))
				{
					j++;
				}
				if (j < n && char.IsDigit(_text[j]))
				{
					i = j;
					while (i < n && char.IsDigit(_text[i]))
					{
						i++;
					}
				}
			}
			return i;
		}

		private static bool IsNameStart(char c)
		{
			return char.IsLetter(c) || c == '_' || c == '#';
		}

		private static bool IsNamePart(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$';
		}

		private Exception Unterminated(int position, string what)
		{
			string text = string.Format(CultureInfo.InvariantCulture, "Malformed SQL Statement: Unterminated {0} (position {1}).", what, position);
			MirorelException error = new MirorelException("MalformedSQL", text);
			error.Data["Position"] = position;
			return error;
		}
	}
}
