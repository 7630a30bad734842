namespace DataAccess
{
	internal static class StringCleaner
	{
		internal static string ToLower<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}

		internal static string Clean<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}

		internal static string Unquote<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}

		internal static string Normalize<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}
	}
}
