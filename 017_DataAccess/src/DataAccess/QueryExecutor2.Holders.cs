namespace DataAccess
{
	partial class QueryExecutor2
	{
		/// <summary>
		/// The obfuscator's state tables that flattened state machines in other classes read
		/// (unfilled, as its twins are); here so that they compile while QueryExecutor2 waits.
		/// </summary>
		internal static char[] delimiters;

		internal static char[] CharTables;
	}
}
