namespace DataAccess
{
	internal static class DataReaderProxies
	{
		internal static byte GetByte<T0>(T0 reader, int ordinal, char key1, int key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetByte(ordinal);
		}
	}
}
