namespace DataAccess
{
	internal static class SecureStreamReader
	{
		internal static int GetMaxSize<T0>(T0 sizes, int key1, char key2) where T0 : class
		{
			return ((System.Security.Cryptography.KeySizes)(object)sizes).MaxSize;
		}
	}
}
