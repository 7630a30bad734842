namespace EvdeFen.Sql
{
	/// <summary>
	/// Metadata bound to a column of the syntax tree. The ColumnInfo it holds is declared in
	/// SqlColumnMeta.Info.cs.
	/// </summary>
	public sealed partial class SqlColumnMeta
	{
	}
}
