namespace DataAccess
{
	internal static class NativeHandle
	{
		internal static System.Data.Common.DbDataReader ExecuteReader<T0>(T0 command, int key1, int key2) where T0 : System.Data.Common.DbCommand
		{
			return command.ExecuteReader();
		}
	}
}
