namespace DataAccess
{
	internal static class ConnectionSettings6
	{
		internal static float ParseFloat<T0>(T0 text, int key1, int key2) where T0 : class
		{
			return float.Parse((string)(object)text);
		}
	}
}
