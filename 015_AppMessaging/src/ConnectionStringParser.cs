using System;
using System.Text;

namespace App.Messaging
{
	/// <summary>
	/// One "key=value" pair of a connection string. RawKey is the key as written (trimmed), Key its
	/// lookup form (lower case, no spaces). Value is null when the pair has no '='.
	/// </summary>
	public class ConnectionStringPair
	{
		public string RawKey;

		public string Key;

		public string Value;

		public ConnectionStringPair(string rawKey, string value)
		{
			RawKey = rawKey;
			Key = StringUtil.ToKey(rawKey);
			Value = value;
		}
	}

	/// <summary>
	/// Reads "key=value" pairs one by one from a connection string. Pairs are split at the
	/// separator (';' unless set), empty pairs are skipped, and a value in double or single quotes
	/// may hold separators and '='; a doubled quote inside stands for one quote. In strict mode an
	/// unclosed quote is an error; otherwise the rest of the text is the value.
	/// </summary>
	public class ConnectionStringParser
	{
		private readonly string text;

		private int position;

		private char separator = ';';

		private bool strict;

		public ConnectionStringParser(string text)
		{
			this.text = text ?? "";
		}

		public void SetSeparator(char separator)
		{
			this.separator = separator;
		}

		public void SetStrictMode(bool strict)
		{
			this.strict = strict;
		}

		public ConnectionStringPair ReadNextPair()
		{
			while (position < text.Length)
			{
				int start = position;
				while (position < text.Length && text[position] != '=' && text[position] != separator)
				{
					position++;
				}
				string key = text.Substring(start, position - start).Trim();
				string value = null;
				if (position < text.Length && text[position] == '=')
				{
					position++;
					value = ReadValue();
				}
				// Skips the separator that ends this pair.
				if (position < text.Length)
				{
					position++;
				}
				if (key.Length == 0 && value == null)
				{
					continue;
				}
				return new ConnectionStringPair(key, value);
			}
			return null;
		}

		private string ReadValue()
		{
			while (position < text.Length && text[position] == ' ')
			{
				position++;
			}
			if (position < text.Length && (text[position] == '"' || text[position] == '\''))
			{
				char quote = text[position++];
				StringBuilder value = new StringBuilder();
				while (true)
				{
					if (position >= text.Length)
					{
						if (strict)
						{
							throw new ArgumentException(ErrorFactory2.Format("Unterminated quoted value in '{0}'.", new object[] { text }));
						}
						return value.ToString();
					}
					char c = text[position++];
					if (c == quote)
					{
						if (position < text.Length && text[position] == quote)
						{
							value.Append(quote);
							position++;
							continue;
						}
						break;
					}
					value.Append(c);
				}
				// Whatever stands between the closing quote and the separator is dropped.
				while (position < text.Length && text[position] != separator)
				{
					position++;
				}
				return value.ToString();
			}
			int start = position;
			while (position < text.Length && text[position] != separator)
			{
				position++;
			}
			return text.Substring(start, position - start).Trim();
		}
	}

	/// <summary>
	/// Builds a connection string from pairs: "key=value" joined by ';'. A value holding ';', '=',
	/// quotes or edge spaces is written in double quotes, inner double quotes doubled, so that
	/// ConnectionStringParser and DbConnectionStringBuilder read it back unchanged.
	/// </summary>
	public class ConnectionStringWriter
	{
		private readonly StringBuilder text = new StringBuilder();

		public void AppendKeyValue(string key, string value)
		{
			if (text.Length > 0)
			{
				text.Append(';');
			}
			text.Append(key).Append('=');
			if (value == null)
			{
				return;
			}
			if (value.IndexOfAny(new char[] { ';', '=', '"', '\'' }) >= 0 || value.Trim().Length != value.Length)
			{
				text.Append('"').Append(value.Replace("\"", "\"\"")).Append('"');
			}
			else
			{
				text.Append(value);
			}
		}

		public string ToConnectionString()
		{
			return text.ToString();
		}

		public override string ToString()
		{
			return ToConnectionString();
		}
	}
}
