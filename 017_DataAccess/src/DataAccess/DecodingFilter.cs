namespace DataAccess
{
	internal static class DecodingFilter
	{
		internal static string FormatMessage<T0, T1>(T1 format, T0 arg, int key1, char key2) where T0 : class where T1 : class
		{
			return string.Format((string)(object)format, arg);
		}

		internal static string GetFullName(System.Reflection.AssemblyName name, int key1, char key2)
		{
			return name.FullName;
		}
	}
}
