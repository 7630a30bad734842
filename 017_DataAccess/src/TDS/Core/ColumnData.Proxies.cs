namespace TDS.Core
{
	partial class ColumnData
	{
		internal static object GetRegistryValue<T0, T1, T2>(object key, T0 name, T2 defaultValue, char key1, int key2) where T0 : class where T1 : class where T2 : class
		{
			return ((Microsoft.Win32.RegistryKey)(object)key).GetValue((string)(object)name, defaultValue);
		}
	}
}
