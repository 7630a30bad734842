namespace App.Messaging
{
	/// <summary>
	/// Splits text into tokens at any of the delimiter characters. Empty tokens (between two
	/// delimiters in a row) are skipped unless SetSkipEmpty(false) is set; with returnDelimiters
	/// each delimiter is a token of its own.
	/// </summary>
	internal sealed class QueryStringTokenizer
	{
		private string text = "";
		private string delimiters = "";
		private bool returnDelimiters;
		private bool skipEmpty = true;
		private int position;
		private bool pendingEmpty;

		public QueryStringTokenizer()
		{
		}

		public QueryStringTokenizer(string value, string delimiterChars, bool returnDelimiters)
		{
			Reset(value, delimiterChars);
			this.returnDelimiters = returnDelimiters;
		}

		/// <summary>
		/// Starts over on new text and delimiters.
		/// </summary>
		public void Reset(string value, string delimiterChars)
		{
			text = value ?? "";
			delimiters = delimiterChars ?? "";
			position = 0;
			pendingEmpty = false;
		}

		/// <summary>
		/// Whether empty tokens are skipped (true at first).
		/// </summary>
		public void SetSkipEmpty(bool skip)
		{
			skipEmpty = skip;
		}

		private bool IsDelimiter(int at)
		{
			return delimiters.IndexOf(text[at]) >= 0;
		}

		/// <summary>
		/// Whether another token follows.
		/// </summary>
		public bool HasMoreTokens()
		{
			if (returnDelimiters || !skipEmpty)
			{
				return position < text.Length || pendingEmpty;
			}
			while (position < text.Length && IsDelimiter(position))
			{
				position++;
			}
			return position < text.Length;
		}

		/// <summary>
		/// The next token.
		/// </summary>
		public string NextToken()
		{
			if (!HasMoreTokens())
			{
				throw new System.InvalidOperationException("No more tokens.");
			}
			if (pendingEmpty)
			{
				pendingEmpty = false;
				return "";
			}
			if (returnDelimiters && IsDelimiter(position))
			{
				return text.Substring(position++, 1);
			}
			int start = position;
			while (position < text.Length && !IsDelimiter(position))
			{
				position++;
			}
			string token = text.Substring(start, position - start);
			if (!returnDelimiters && !skipEmpty && position < text.Length)
			{
				// The delimiter ends this token; a delimiter at the very end leaves one empty
				// token after it.
				position++;
				pendingEmpty = position == text.Length;
			}
			return token;
		}
	}
}
