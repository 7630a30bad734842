namespace DataAccess
{
	internal static class KeyEncoding
	{
		internal static string CombinePath<T0, T1>(T0 path1, T1 path2, int key1, int key2) where T0 : class where T1 : class
		{
			return System.IO.Path.Combine((string)(object)path1, (string)(object)path2);
		}
	}
}
