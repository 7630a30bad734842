using EvdeFen.Sql;
using MelmeTro.core;

namespace DataAccess
{
	/// <summary>
	/// The gateway's own connection (DaemonDataSource2 creates it over its DataAccessSession): an
	/// EvdeFenConnection whose data access chain is handed in, not built from a provider.
	/// </summary>
	internal sealed class DaemonDataConnection : EvdeFenConnection
	{
		private IDataAccess dataAccessChain;

		public DaemonDataConnection(string connectionString) : base(connectionString)
		{
		}

		public void SetDataAccessChain(IDataAccess chain)
		{
			this.dataAccessChain = chain;
		}

		protected override IDataAccess CreateDataContextChain()
		{
			return dataAccessChain;
		}
	}
}
