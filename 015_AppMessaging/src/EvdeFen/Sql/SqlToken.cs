using System;

namespace EvdeFen.Sql
{
	/// <summary>
	/// One token of a statement. Quoted identifiers and string literals hold their text without
	/// quotes. Equals with a string compares the text of an unquoted token ignoring case, so it
	/// tests for keywords; the empty token marks the end of the text.
	/// </summary>
	public sealed class SqlToken
	{
		public readonly string Value;
		public readonly TokenKind Kind;
		public readonly int Position;
		public readonly bool Quoted;
		public readonly char QuoteChar;

		internal static readonly SqlToken Empty = new SqlToken("", TokenKind.Operator, -1, false, '\0');

		public SqlToken(string value, TokenKind kind, int position)
			: this(value, kind, position, false, '\0')
		{
		}

		public SqlToken(string value, TokenKind kind, int position, bool quoted, char quoteChar)
		{
			Value = value;
			Kind = kind;
			Position = position;
			Quoted = quoted;
			QuoteChar = quoteChar;
		}

		public bool WasQuoted
		{
			get { return Quoted; }
		}

		public bool IsEmpty()
		{
			return Value.Length == 0 && Kind == TokenKind.Operator;
		}

		public bool IsParameter()
		{
			return Kind == TokenKind.Parameter;
		}

		public bool IsIdentifier()
		{
			return Kind == TokenKind.Identifier || Kind == TokenKind.Keyword;
		}

		public override bool Equals(object obj)
		{
			if (obj is string)
			{
				return !Quoted && Kind != TokenKind.Str && string.Equals(Value, (string)obj, StringComparison.OrdinalIgnoreCase);
			}
			SqlToken other = obj as SqlToken;
			return other != null && other.Kind == Kind && other.Quoted == Quoted && string.Equals(other.Value, Value, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return Value.ToUpperInvariant().GetHashCode();
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
