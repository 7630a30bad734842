namespace MelmeTro.core
{
	/// <summary>
	/// The engine's error messages by area, as the connection's pieces name them; the text is the
	/// one 015's connection gives for the same error.
	/// </summary>
	internal static class MsgRes
	{
		internal static class Provider
		{
			internal const string DUPLICATE_COLUMN_ERROR_MESSAGE = "The column name [{0}] already exists.";
		}
	}
}
