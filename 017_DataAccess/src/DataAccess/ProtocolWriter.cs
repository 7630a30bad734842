namespace DataAccess
{
	internal static class ProtocolWriter
	{
		internal static int ReleaseSemaphore<T0>(T0 semaphore, char key1, char key2) where T0 : class
		{
			return ((System.Threading.Semaphore)(object)semaphore).Release();
		}
	}
}
