namespace DataAccess
{
	internal partial class ReaderCodec
	{
		/// <summary>
		/// What a SqlUpdateStatement2 parsed: its form, whether its optional prefix was given, and
		/// its key.
		/// </summary>
		internal sealed class ConfigEntry
		{
			internal Endpoint Source;

			internal bool IsActive;

			internal string Key;
		}
	}
}
