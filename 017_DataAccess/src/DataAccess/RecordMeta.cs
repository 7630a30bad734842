namespace DataAccess
{
	internal static class RecordMeta
	{
		internal static string FormatUInt32<T0>(ref uint value, T0 format, int key1, int key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}
	}
}
