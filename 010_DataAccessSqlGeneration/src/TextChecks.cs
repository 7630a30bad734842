namespace DataAccess.SqlGeneration
{
	internal static class TextChecks
	{
		/// <summary>
		/// True when the text is null or empty.
		/// </summary>
		public static bool IsNullOrEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}
	}
}
