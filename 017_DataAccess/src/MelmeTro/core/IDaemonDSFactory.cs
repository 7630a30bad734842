namespace MelmeTro.core
{
	/// <summary>
	/// Makes the data source a gateway daemon serves for one database, from the database's name,
	/// driver and connection string.
	/// </summary>
	public interface IDaemonDSFactory
	{
		DaemonDataSource CreateDataSource(string name, string driver, string connectionString, string mode);
	}
}
