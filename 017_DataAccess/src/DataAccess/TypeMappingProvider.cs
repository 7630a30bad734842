namespace DataAccess
{
	internal static class TypeMappingProvider
	{
		internal static void ReleaseMutex<T0>(T0 mutex, int key1, int key2) where T0 : class
		{
			((System.Threading.Mutex)(object)mutex).ReleaseMutex();
		}
	}
}
