namespace MelmeTro.core
{
	/// <summary>
	/// Makes the data source a gateway service serves for a database whose driver is an ADO.NET
	/// provider: a connection data source over an ADODataConnection to that provider.
	/// </summary>
	internal sealed class ADODaemonDSFactory : IDaemonDSFactory
	{
		public DaemonDataSource CreateDataSource(string name, string driver, string connectionString, string mode)
		{
			return new DataAccess.ConnectionDataSource(new ADODataConnection(driver, connectionString), name, driver);
		}

		/// <summary>
		/// The statement text and the record a result cursor holds while it reads.
		/// </summary>
		internal sealed class StatementState
		{
			internal DataAccess.ByteBuffer6 Statement;
			internal DataAccess.QueryExecutor3 Record;
		}
	}
}
