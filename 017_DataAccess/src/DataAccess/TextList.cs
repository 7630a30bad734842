namespace DataAccess
{
	/// <summary>
	/// The growing list of texts ConfigTables.SplitTokens collects: Add appends one, ToArray hands them
	/// out as a string array.
	/// </summary>
	internal sealed class TextList
	{
		private readonly System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();

		internal void Add(string text)
		{
			items.Add(text);
		}

		internal object ToArray()
		{
			return items.ToArray();
		}
	}
}
