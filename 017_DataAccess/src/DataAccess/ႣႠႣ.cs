namespace DataAccess
{
	/// <summary>
	/// The growing list of texts ConfigTables.SplitTokens collects: ႨႥ appends one, ႭႣ hands them
	/// out as a string array.
	/// </summary>
	internal sealed class ႣႠႣ
	{
		private readonly System.Collections.Generic.List<string> items = new System.Collections.Generic.List<string>();

		internal void ႨႥ(string text)
		{
			items.Add(text);
		}

		internal object ႭႣ()
		{
			return items.ToArray();
		}
	}
}
