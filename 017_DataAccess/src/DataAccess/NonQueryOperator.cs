using System;


namespace DataAccess
{
	internal sealed class NonQueryOperator : DaemonCommand
	{
		private execmodel.BaseOperator.OperatorState state = new execmodel.BaseOperator.OperatorState();

		public NonQueryOperator(TdsPacketWriter writer, MelmeTro.core.IDaemonLogger logger, IDaemonHost host) : base(writer, logger)
		{
			this.state.host = host;
		}

		public override TdsPacketWriter Execute(EvdeFen.Sql.SqlParser parser, object[] parameters)
		{
			MelmeTro.core.DaemonDataSource dataSource = (MelmeTro.core.DaemonDataSource)this.DataSource;
			// A failed execute is logged and sent to the client as an error, and no success packet
			// follows it.
			System.Array affected = new int[1];
			try
			{
				((int[])affected)[0] = dataSource.ExecuteNonQuery(parser, DaemonCommand.ToParameterCollection(parameters));
			}
			catch (Exception ex)
			{
				this.LogException(ex, this.state.host);
				return (TdsPacketWriter)this.Connection;
			}
			// The affected-row count is passed as the last argument of the packet.
			this.Connection.BeginPacket(16, 0, ((int[])affected)[0]);
			return (TdsPacketWriter)this.Connection;
		}

		static NonQueryOperator()
		{
			QueryNormalizer2.RegisterResourceResolver();
		}
	}
}
