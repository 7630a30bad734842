namespace DataAccess
{
	internal static class SqliteRowUpdatedEventArgs
	{
		internal static System.Collections.ICollection GetKeys<T0>(T0 builder, int key1, int key2) where T0 : System.Data.Common.DbConnectionStringBuilder
		{
			return builder.Keys;
		}
	}
}
