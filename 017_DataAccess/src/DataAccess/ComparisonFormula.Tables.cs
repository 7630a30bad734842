namespace DataAccess
{
	internal partial class ComparisonFormula
	{
		/// <summary>
		/// The state table the flattened state machines read (CriteriaVisitor, MetadataBuilder, the
		/// cipher tables, mathsub); declared unfilled, as their other tables are.
		/// </summary>
		internal static char[] charTable;
	}
}
