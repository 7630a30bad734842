namespace MelmeTro.core
{
	/// <summary>
	/// The tokens of the next pages a paged call returned.
	/// </summary>
	public class PageTokenList
	{
		private readonly string[] tokens;

		public PageTokenList(string[] tokens)
		{
			this.tokens = tokens;
		}

		public string[] GetTokens()
		{
			return tokens;
		}
	}
}
