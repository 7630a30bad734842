namespace DataAccess
{
	partial class StringConverter2
	{
		internal static string ToLowerOrFullPath<T0>(T0 text, int key1, int key2) where T0 : class
		{
			if ((key1 ^ key2) == 28)
			{
				return System.IO.Path.GetFullPath((string)(object)text);
			}
			return ((string)(object)text).ToLower();
		}

		internal static string Normalize<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return ((string)(object)text).ToLower();
		}

		internal static string ToPathString<T0>(T0 text, char key1, char key2) where T0 : class
		{
			return System.IO.Path.GetFullPath((string)(object)text);
		}
	}
}
