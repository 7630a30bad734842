namespace DataAccess
{
	partial class TelnetOption
	{
		internal static bool ReadBoolean<T0>(T0 reader, int ordinal, int key1, char key2) where T0 : System.Data.Common.DbDataReader
		{
			return reader.GetBoolean(ordinal);
		}
	}
}
