namespace DataAccess
{
	/// <summary>
	/// A decoder type key and the outer type of a holder; the cipher component itself is left out
	/// (README).
	/// </summary>
	internal partial class ReportFormatter
	{
		/// <summary>
		/// The connection and result set ResultSetBuilder keeps.
		/// </summary>
		internal sealed class ConnectionContext
		{
			internal MelmeTro.core.ICoreConnection Connection;
			internal EvdeFen.Sql.IResultSet ResultSet;

			internal ConnectionContext()
			{
			}
		}
	}
}
