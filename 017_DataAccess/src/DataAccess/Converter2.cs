namespace DataAccess
{
	internal static class Converter2
	{
		internal static System.Net.IPHostEntry GetHostEntry<T0>(T0 host, char key1, char key2) where T0 : class
		{
			return System.Net.Dns.GetHostEntry((string)(object)host);
		}

		internal static long ParseLong<T0>(T0 text, int fromBase, int key1, char key2) where T0 : class
		{
			return System.Convert.ToInt64((string)(object)text, fromBase);
		}

		internal static long ToInt64<T0>(T0 text, int fromBase, int key1, char key2) where T0 : class
		{
			return System.Convert.ToInt64((string)(object)text, fromBase);
		}
	}
}
