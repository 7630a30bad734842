namespace DataAccess
{
	internal static class ConnectionEntry2
	{
		internal static string FormatUnsigned<T0>(ref uint value, T0 format, int key1, char key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}
	}
}
