namespace DataAccess
{
	partial class RollingFileLogger
	{
		/// <summary>
		/// The obfuscator's state table that flattened state machines in other classes read
		/// (unfilled, as its twins are); here so that they compile while RollingFileLogger waits.
		/// </summary>
		internal static int[] lookupTable;
	}
}
