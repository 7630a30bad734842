namespace DataAccess
{
	internal static class DataReaderFormula
	{
		internal static int ReadIntColumn<T0>(T0 reader, int ordinal, int key1, char key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetInt32(ordinal);
		}
	}
}
