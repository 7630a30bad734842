using System;
using System.IO;


namespace DataAccess
{
	internal sealed class DeleteOperator : DaemonCommand
	{
		private execmodel.BaseOperator.OperatorState state = new execmodel.BaseOperator.OperatorState();

		public DeleteOperator(TdsPacketWriter writer, IDaemonHost host, MelmeTro.core.IDaemonLogger logger) : base(writer, logger)
		{
			this.state.host = host as IDaemonHost;
		}

		public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser parser, object[] parameters)
		{
			object result;
			MelmeTro.core.DaemonDataSource dataSource = (MelmeTro.core.DaemonDataSource)this.DataSource;
			EvdeFen.Sql.SqlStatement statement = parser.GetDelete();
			// The clone without OUTPUT is what gets deleted, and its criteria drive the preceding
			// SELECT.
			EvdeFen.Sql.SqlDeleteStatement delete = (EvdeFen.Sql.SqlDeleteStatement)((EvdeFen.Sql.SqlDeleteStatement)statement).Clone();
			((EvdeFen.Sql.SqlDeleteStatement)delete).SetOutputClause(null);
			EvdeFen.Sql.SqlOutputClause output = (EvdeFen.Sql.SqlOutputClause)((EvdeFen.Sql.SqlDeleteStatement)statement).GetOutputClause();
			EvdeFen.Sql.SqlSelectStatement select = new EvdeFen.Sql.SqlSelectStatement((EvdeFen.Sql.Dialect)null);
			EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = new EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>();
			// Each OUTPUT column becomes a plain column of the same name in a SELECT; a wildcard
			// replaces the rest of the list, so the loop stops there.
			foreach (EvdeFen.Sql.SqlColumn column in ((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)output.GetDmlSelectList()))
			{
				if (!(column is EvdeFen.Sql.SqlWildcardColumn))
				{
					((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)columns).Add((EvdeFen.Sql.SqlColumn)new EvdeFen.Sql.SqlGeneralColumn(column.GetColumnName()));
				}
				else
				{
					((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)columns).Add((EvdeFen.Sql.SqlColumn)new EvdeFen.Sql.SqlWildcardColumn());
					break;
				}
			}
			((EvdeFen.Sql.SqlSelectStatement)select).SetColumns((EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn>)columns);
			((EvdeFen.Sql.SqlSelectStatement)select).SetCriteria(((EvdeFen.Sql.SqlDeleteStatement)delete).GetCriteria());
			((EvdeFen.Sql.SqlSelectStatement)select).SetTable(new EvdeFen.Sql.SqlTable(((EvdeFen.Sql.SqlDeleteStatement)delete).GetTableName()));
			EvdeFen.Sql.IResultSet rows = null;
			try
			{
				// The rows are read before the delete runs, since they cannot be read back once
				// removed.
				rows = dataSource.ExecuteQuery(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)(EvdeFen.Sql.SqlSelectStatement)select), null, 0);
			}
			catch (Exception ex)
			{
				this.LogException(ex, this.state.host);
				return (TdsPacketWriter)this.Connection;
			}
			// Exceptions from the delete itself are not caught here, unlike the SELECT above.
			int deleted = dataSource.ExecuteNonQuery(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)(EvdeFen.Sql.SqlDeleteStatement)delete), null);
			// When nothing was deleted, the selected rows are discarded and an empty set with the
			// OUTPUT column layout is sent instead.
			if (deleted <= 0)
			{
				rows.Close();
				rows = new BufferedResultSet(StatementBinder.GetColumnInfos(output.GetDmlSelectList(), (MelmeTro.core.DaemonDataSource)this.DataSource, null, ((EvdeFen.Sql.SqlDeleteStatement)statement).GetTable().GetSchema(), ((EvdeFen.Sql.SqlDeleteStatement)statement).GetTable().GetName()));
			}
			MelmeTro.core.TDSGeneralResult generalResult = new MelmeTro.core.TDSGeneralResult(((EvdeFen.Sql.SqlDeleteStatement)statement).GetTable(), (EvdeFen.Sql.IResultSet)rows, this.state.host.GetUptime());
			try
			{
				this.Connection.HandleResult((MelmeTro.core.TDSGeneralResult)generalResult);
			}
			catch (TDS.Core.TDSProtocolException e)
			{
				this.LogException(e, this.state.host);
			}
			result = this.Connection;
			return (TdsPacketWriter)result;
		}

		static DeleteOperator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}

		/// <summary>
		/// Returns a temp file path or the user name depending on the combined arguments, and null
		/// for any other combination.
		/// </summary>
		internal static string GetTempOrUserName(short seed, char key)
		{
			object name = null;
			switch ((key ^ seed) - 69)
			{
				case 0:
					name = Path.GetTempFileName();
					break;
				case 1:
					name = Environment.UserName;
					break;
				default:
					name = null;
					break;
			}
			return (string)name;
		}
	}
}
