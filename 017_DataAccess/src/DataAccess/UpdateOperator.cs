using System;


namespace DataAccess
{
	internal sealed class UpdateOperator : DaemonCommand
	{
		private IDaemonHost host;

		public UpdateOperator(TdsPacketWriter writer, IDaemonHost host, MelmeTro.core.IDaemonLogger logger) : base(writer, logger)
		{
			this.host = host;
		}

		public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser parser, object[] parameters)
		{
			object result;
			MelmeTro.core.DaemonDataSource dataSource = (MelmeTro.core.DaemonDataSource)this.DataSource;
			EvdeFen.Sql.SqlStatement statement = parser.GetUpdate();
			// The statement is cloned so the OUTPUT clause can be stripped from the copy sent to
			// the data source, while the original keeps it for building the result columns.
			EvdeFen.Sql.SqlUpdateStatement update = (EvdeFen.Sql.SqlUpdateStatement)((EvdeFen.Sql.SqlUpdateStatement)statement).Clone();
			((EvdeFen.Sql.SqlUpdateStatement)update).SetOutputClause(null);
			int affected = 0;
			try
			{
				affected = dataSource.ExecuteNonQuery(new EvdeFen.Sql.SqlParser((EvdeFen.Sql.SqlStatement)(EvdeFen.Sql.SqlUpdateStatement)update), null);
			}
			catch (Exception ex)
			{
				// On failure the error is logged and the connection returned without any result
				// being written.
				this.LogException(ex, this.host);
				return (TdsPacketWriter)this.Connection;
			}
			// The OUTPUT clause is read from the original statement, because the clone had it set
			// to null.
			EvdeFen.Sql.SqlOutputClause output = (EvdeFen.Sql.SqlOutputClause)((EvdeFen.Sql.SqlUpdateStatement)statement).GetOutputClause();
			EvdeFen.Sql.IResultSet rows = new BufferedResultSet(StatementBinder.GetColumnInfos(output.GetDmlSelectList(), (MelmeTro.core.DaemonDataSource)this.DataSource, null, ((EvdeFen.Sql.SqlUpdateStatement)statement).GetTable().GetSchema(), ((EvdeFen.Sql.SqlUpdateStatement)statement).GetTable().GetName()));
			// Rows are filled from the update's values only when something changed; with zero
			// affected rows the client gets an empty set that still has the OUTPUT columns.
			if (affected > 0)
			{
				StatementBinder.UpdateValues((BufferedResultSet)rows, (EvdeFen.Sql.SqlUpdateStatement)update);
			}
			MelmeTro.core.TDSGeneralResult generalResult = new MelmeTro.core.TDSGeneralResult(((EvdeFen.Sql.SqlUpdateStatement)statement).GetTable(), (BufferedResultSet)rows, this.host.GetUptime());
			try
			{
				this.Connection.HandleResult((MelmeTro.core.TDSGeneralResult)generalResult);
			}
			catch (TDS.Core.TDSProtocolException e)
			{
				this.LogException(e, this.host);
			}
			result = this.Connection;
			return (TdsPacketWriter)result;
		}

		static UpdateOperator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
