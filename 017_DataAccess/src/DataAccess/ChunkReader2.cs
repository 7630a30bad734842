namespace DataAccess
{
	internal static class ChunkReader2
	{
		internal static string[] SplitText<T0>(T0 text, char[] separator, int key1, char key2) where T0 : class
		{
			return ((string)(object)text).Split(separator);
		}
	}
}
