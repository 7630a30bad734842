namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder; ColumnSpec itself exists nowhere in this part (015's App.Messaging.ColumnSpec is
	/// another class).
	/// </summary>
	internal partial class ColumnSpec
	{
		/// <summary>
		/// What SqlCommandStatement reads off a command: its kind, the modifier word and the schema named.
		/// </summary>
		internal sealed class SqlQueryState
		{
			internal int StatementType;
			internal string Modifier;
			internal string Schema;
		}
	}
}
