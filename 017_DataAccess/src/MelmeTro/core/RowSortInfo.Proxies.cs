namespace MelmeTro.core
{
	partial class RowSortInfo
	{
		internal static long GetInt64<T0>(T0 reader, int ordinal, int key1, int key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetInt64(ordinal);
		}
	}
}
