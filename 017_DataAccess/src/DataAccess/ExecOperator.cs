using System;


namespace DataAccess
{
	internal sealed class ExecOperator : DaemonCommand
	{
		private IDaemonHost host;

		public ExecOperator(TdsPacketWriter writer, IDaemonHost host, MelmeTro.core.IDaemonLogger logger) : base(writer, logger)
		{
			this.host = host;
		}

		public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser parser, object[] parameters)
		{
			object result;
			EvdeFen.Sql.SqlStatement statement = parser.GetExec();
			object table = ((EvdeFen.Sql.SqlExecStatement)statement).GetTable();
			bool isMetadata = StatementHandlerBase.IsMetadataTable((EvdeFen.Sql.SqlTable)table);
			// Metadata tables that match the catalog filter are answered from built column
			// metadata without touching the data source.
			if (isMetadata && TDS.Core.TDSTableNameHelper.Match((EvdeFen.Sql.SqlTable)table, null, null, MetadataBuilder.CatalogFilter))
			{
				object columns = MetadataBuilder.BuildColumnResult(this.host.GetSettings().DataModel, (EvdeFen.Sql.SqlExecStatement)statement);
				this.Connection.HandleResult((MelmeTro.core.ITDSResult)columns);
				return (TdsPacketWriter)this.Connection;
			}
			// Any other metadata table except the CatalogKey3 match is rejected as unsupported
			// SQL.
			if (isMetadata && !TDS.Core.TDSTableNameHelper.Match((EvdeFen.Sql.SqlTable)table, null, null, MetadataBuilder.CatalogKey3))
			{
				this.LogAndExecute(TDS.Core.TDSErrors.GetErrNotSupportSQL(parser.GetOriginal()), this.host);
				return (TdsPacketWriter)this.Connection;
			}
			MelmeTro.core.TDSGeneralResult generalResult = null;
			try
			{
				// Everything else runs as a query; building the result sits in the same try so
				// either failure returns with nothing written.
				object rows = ((MelmeTro.core.DaemonDataSource)this.DataSource).ExecuteQuery(parser, DaemonCommand.ToParameterCollection(parameters), 0);
				generalResult = new MelmeTro.core.TDSGeneralResult(parser.GetStatement().GetTable(), (EvdeFen.Sql.IResultSet)rows, this.host.GetUptime());
			}
			catch (Exception ex)
			{
				this.LogException(ex, this.host);
				return (TdsPacketWriter)this.Connection;
			}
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

		static ExecOperator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
