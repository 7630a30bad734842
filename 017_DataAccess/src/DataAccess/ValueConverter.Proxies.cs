namespace DataAccess
{
	partial class ValueConverter
	{
		internal static string GetValueOr<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string FormatPattern<T0, T1>(T1 format, T0 arg, int key1, char key2) where T0 : class where T1 : class
		{
			return string.Format((string)(object)format, arg);
		}

		internal static string Format<T0, T1>(T1 format, T0 arg, int key1, char key2) where T0 : class where T1 : class
		{
			return string.Format((string)(object)format, arg);
		}

		internal static string Apply<T0, T1>(T1 format, T0 arg, int key1, char key2) where T0 : class where T1 : class
		{
			return string.Format((string)(object)format, arg);
		}
	}
}
