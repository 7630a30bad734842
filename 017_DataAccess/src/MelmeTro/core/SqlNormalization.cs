namespace MelmeTro.core
{
	/// <summary>
	/// Switches for the SQL normalizer, and the select list's alias rule.
	/// </summary>
	public static partial class SqlNormalization
	{
		/// <summary>
		/// When set, the normalizer writes each statement before and after every step.
		/// </summary>
		public static bool ToTrace;

		/// <summary>
		/// Names the unnamed constant, operation and sub-query columns of a select list Column0,
		/// Column1, ... (015's ColumnRewriter.NameUnnamedColumns).
		/// </summary>
		public static void NormalizeFormulaAlias(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns)
		{
			App.Messaging.ColumnRewriter.NameUnnamedColumns(columns);
		}
	}
}
