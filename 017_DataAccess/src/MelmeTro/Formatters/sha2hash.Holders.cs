using EvdeFen.Sql;

namespace MelmeTro.Formatters
{
	public partial class sha2hash
	{
		/// <summary>
		/// The tables, and the archived ones, a join condition may name.
		/// </summary>
		internal sealed class TableSet
		{
			internal SqlCollection<SqlTable> Tables;
			internal SqlCollection<SqlTable> ArchivedTables;
		}
	}
}
