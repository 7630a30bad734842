using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// What a formula function is given besides its arguments: the connection it runs on.
	/// </summary>
	public class FormulaData
	{
		private readonly IDataConnection connection;

		public FormulaData(IDataConnection connection)
		{
			this.connection = connection;
		}

		public IDataConnection GetDataConnection()
		{
			return connection;
		}
	}
}
