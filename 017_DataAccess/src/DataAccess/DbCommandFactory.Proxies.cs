namespace DataAccess
{
	partial class DbCommandFactory
	{
		internal static System.Data.Common.DbCommand CreateCommand<T0>(T0 connection, int key1, char key2) where T0 : System.Data.Common.DbConnection
		{
			return connection.CreateCommand();
		}
	}
}
