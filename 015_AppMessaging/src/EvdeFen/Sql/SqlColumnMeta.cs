namespace EvdeFen.Sql
{
	/// <summary>
	/// Metadata bound to a column of the syntax tree: the name the source knows it by, and a
	/// formula or constant computed locally instead of read. The ColumnInfo and the formula are
	/// declared in SqlColumnMeta.Info.cs.
	/// </summary>
	public sealed partial class SqlColumnMeta
	{
		public string OriginalName;
		public bool EvaluateFormula;
		public SqlValue SqlConstant;
		public bool EvaluateConstant;
		public string ExtensionType;
	}
}
