using EvdeFen.Sql;

namespace MelmeTro.core
{
	/// <summary>
	/// What the statement factory reads of the connection: the factory itself and the dialect the
	/// connection's text is parsed with (015's ConnectionBase.GetDialect).
	/// </summary>
	public abstract partial class EvdeFenConnection
	{
		public IStatementFactory CreateStatementFactory()
		{
			return new ADOStatementFactory();
		}

		internal Dialect GetDialect()
		{
			return dialect;
		}
	}
}
