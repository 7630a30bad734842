namespace DataAccess
{
	internal static partial class ResponseFactory
	{
		internal static void CloseKey<T0>(object key, char key1, char key2) where T0 : class
		{
			((Microsoft.Win32.RegistryKey)(object)key).Close();
		}
	}
}
