using App.Messaging;
using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// An EvdeFenConnection over an ADO.NET provider: its data access chain is the data access
	/// 015's DataAccessManager picks for the provider name (SQL Server, Oracle, MySQL, SQLite,
	/// this project's own provider and the rest), opened with the connection string through the
	/// provider's factory.
	/// </summary>
	internal sealed class ADODataConnection : EvdeFenConnection
	{
		private readonly string providerName;
		private readonly string connectionString;

		public ADODataConnection(string connectionString) : this(null, connectionString)
		{
		}

		public ADODataConnection(string providerName, string connectionString) : base(connectionString)
		{
			this.providerName = providerName;
			this.connectionString = connectionString;
		}

		protected override IDataAccess CreateDataContextChain()
		{
			PropertyMap properties = new PropertyMap();
			properties.Put("providername", providerName);
			properties.Put("connectionstring", connectionString);
			return new DataAccessManager(this).CreateDataAccess(providerName, properties);
		}
	}
}
