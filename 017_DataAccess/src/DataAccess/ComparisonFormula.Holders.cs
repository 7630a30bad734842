namespace DataAccess
{
	partial class ComparisonFormula
	{
		/// <summary>
		/// The obfuscator's state table that flattened state machines in other classes read
		/// (unfilled, as its twins are); here so that they compile while ComparisonFormula waits.
		/// </summary>
		internal static char[] charTable;
	}
}
