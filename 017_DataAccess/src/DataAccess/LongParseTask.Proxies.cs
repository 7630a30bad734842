namespace DataAccess
{
	partial class LongParseTask
	{
		internal static long ParseLong<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return long.Parse((string)(object)text);
		}
	}
}
