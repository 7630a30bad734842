namespace App.Messaging
{
	/// <summary>
	/// Splits text into tokens at any of the delimiter characters (white space when none are
	/// given). Empty tokens are skipped.
	/// </summary>
	internal sealed class PathTokenizer
	{
		private readonly string text;
		private readonly string delimiters;
		private int position;

		public PathTokenizer(string value) : this(value, " \t\n\r\f")
		{
		}

		public PathTokenizer(string value, string delimiterChars)
		{
			text = value ?? "";
			delimiters = delimiterChars ?? " \t\n\r\f";
		}

		private void SkipDelimiters()
		{
			while (position < text.Length && delimiters.IndexOf(text[position]) >= 0)
				position++;
		}

		public bool HasMoreTokens()
		{
			SkipDelimiters();
			return position < text.Length;
		}

		public string NextToken()
		{
			SkipDelimiters();
			if (position >= text.Length)
				throw new System.InvalidOperationException("No more tokens.");
			int start = position;
			while (position < text.Length && delimiters.IndexOf(text[position]) < 0)
				position++;
			return text.Substring(start, position - start);
		}
	}
}
