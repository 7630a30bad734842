namespace MelmeTro.Formatters
{
	partial class lessthan
	{
		internal static int FindLastCharIndex<T0>(T0 text, char value, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).LastIndexOf(value);
		}

		internal static void AddConnectionEntry<T0, T1, T2>(T0 builder, T1 keyword, T2 value, char key1, char key2) where T0 : System.Data.Common.DbConnectionStringBuilder where T1 : class where T2 : class
		{
			builder.Add((string)(object)keyword, value);
		}
	}
}
