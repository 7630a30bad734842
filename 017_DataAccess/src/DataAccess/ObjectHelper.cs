namespace DataAccess
{
	internal static class ObjectHelper
	{
		internal static string GetValueOr<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string ToText<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string ConvertToString<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string GetText<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string BufferToString<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string Unwrap<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string AsString<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string Describe<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}

		internal static string FormatValue<T0>(T0 value, int key1, char key2) where T0 : class
		{
			return value.ToString();
		}
	}
}
