namespace MelmeTro.core
{
	internal static class BasicCSVEvents
	{
		internal static string FormatDateTime<T0>(ref System.DateTime value, T0 format, int key1, int key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}
	}
}
