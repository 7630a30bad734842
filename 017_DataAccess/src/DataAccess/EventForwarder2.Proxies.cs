namespace DataAccess
{
	partial class EventForwarder2
	{
		internal static string ReadStringColumn<T0>(T0 reader, int ordinal, char key1, char key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetString(ordinal);
		}
	}
}
