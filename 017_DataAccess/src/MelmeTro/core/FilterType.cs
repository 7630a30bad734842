namespace MelmeTro.core
{
	/// <summary>
	/// The kinds of a FilterItemInfo (the LIKE pattern kinds): NONE matches anything, EQUALS names
	/// one exact value; the other kinds have a leading or trailing '%'.
	/// </summary>
	internal static class FilterType
	{
		public const int NONE = 0;
		public const int EQUALS = 1;
	}
}
