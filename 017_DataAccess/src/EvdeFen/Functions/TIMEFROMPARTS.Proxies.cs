namespace EvdeFen.Functions
{
	partial class TIMEFROMPARTS
	{
		internal static string FormatInt<T0>(ref int value, T0 format, int key1, int key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}

		internal static string FormatValue<T0>(ref int value, T0 format, int key1, int key2) where T0 : class
		{
			return value.ToString((string)(object)format);
		}
	}
}
