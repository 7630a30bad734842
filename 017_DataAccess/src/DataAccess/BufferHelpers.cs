namespace DataAccess
{
	internal static class BufferHelpers
	{
		internal static System.Data.Common.DbConnection CreateConnection<T0>(T0 factory, int key1, int key2) where T0 : System.Data.Common.DbProviderFactory
		{
			return factory.CreateConnection();
		}
	}
}
