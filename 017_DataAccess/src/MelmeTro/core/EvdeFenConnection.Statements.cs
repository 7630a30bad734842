using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// What the statement factory reads of the connection: the factory itself and the dialect the
	/// connection's text is parsed with (015's ConnectionBase.GetDialect).
	/// </summary>
	internal abstract partial class EvdeFenConnection
	{
		public IStatementFactory CreateStatementFactory()
		{
			return new ADOStatementFactory();
		}

		/// <summary>
		/// 015's side of the same factory, for what reaches this connection as a ConnectionBase.
		/// </summary>
		public override App.Messaging.IPlanBuilder CreateProviderInfo()
		{
			return new App.Messaging.CommandFactory();
		}

		internal Dialect GetDialect()
		{
			return dialect;
		}
	}
}
