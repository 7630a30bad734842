namespace App.Messaging
{
	/// <summary>
	/// Splits text into tokens at any of the delimiter characters, in the manner of Java's
	/// StringTokenizer: runs of delimiters are skipped (or, with returnDelimiters, each delimiter
	/// is a token of its own). The default delimiters are space, tab, CR, LF and form feed.
	/// HasMoreTokens tells whether a token is left; NextToken gives it.
	/// </summary>
	internal sealed class PathSplitter
	{
		private readonly string text;
		private readonly string delimiters;
		private readonly bool returnDelimiters;
		private int position;

		public PathSplitter(string text) : this(text, " \t\n\r\f", false)
		{
		}

		public PathSplitter(string text, string delimiters) : this(text, delimiters, false)
		{
		}

		public PathSplitter(string text, string delimiters, bool returnDelimiters)
		{
			this.text = text ?? "";
			this.delimiters = delimiters;
			this.returnDelimiters = returnDelimiters;
		}

		private bool IsDelimiter(int index)
		{
			return delimiters.IndexOf(text[index]) >= 0;
		}

		private int SkipDelimiters(int index)
		{
			if (!returnDelimiters)
			{
				while (index < text.Length && IsDelimiter(index))
				{
					index++;
				}
			}
			return index;
		}

		public bool HasMoreTokens()
		{
			return SkipDelimiters(position) < text.Length;
		}

		/// <summary>
		/// The next token; InvalidOperationException when none is left.
		/// </summary>
		public string NextToken()
		{
			position = SkipDelimiters(position);
			if (position >= text.Length)
			{
				throw new System.InvalidOperationException("No more tokens.");
			}
			int start = position;
			if (returnDelimiters && IsDelimiter(position))
			{
				position++;
			}
			else
			{
				while (position < text.Length && !IsDelimiter(position))
				{
					position++;
				}
			}
			return text.Substring(start, position - start);
		}
	}
}
