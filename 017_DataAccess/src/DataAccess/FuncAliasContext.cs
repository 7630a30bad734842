using EvdeFen.Sql;

namespace DataAccess
{
	/// <summary>
	/// The data-access layer that resolves function aliases and answers a table-less select from
	/// one row: 015's DelegatingDataAccess under 017's name, over a connection and the next layer.
	/// boundParameters keeps the parameters a statement bound (DataStatement).
	/// </summary>
	internal class FuncAliasContext : App.Messaging.DelegatingDataAccess
	{
		protected internal QueryParameterCollection boundParameters;

		public FuncAliasContext(IDataConnection dataConnection, IDataAccess next) : base(dataConnection, next)
		{
		}

		public IResultSet BuildNonTableResult(SqlParser parser)
		{
			return CreateNoTableResult(parser);
		}
	}
}
