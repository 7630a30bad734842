namespace DataAccess
{
	internal static class SerializedLoader
	{
		internal static System.DateTime GetLastAccessTime<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return System.IO.File.GetLastAccessTime((string)(object)path);
		}

		internal static char ToUpperInvariantChar(char c, int key1, char key2)
		{
			return char.ToUpperInvariant(c);
		}
	}
}
