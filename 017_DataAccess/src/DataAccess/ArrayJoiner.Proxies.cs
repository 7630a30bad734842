namespace DataAccess
{
	partial class ArrayJoiner
	{
		internal static string JoinValues(object[] values, char first, char second)
		{
			// first and second are ignored; values are concatenated with no separator, so {1, "a"} gives
			// "1a".
			return string.Concat(values);
		}
	}
}
