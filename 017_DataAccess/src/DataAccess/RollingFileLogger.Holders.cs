namespace DataAccess
{
	partial class RollingFileLogger
	{
		/// <summary>
		/// The obfuscator's state tables that flattened state machines in other classes read
		/// (unfilled, as its twins are); here so that they compile while RollingFileLogger waits.
		/// </summary>
		internal static int[] lookupTable;

		internal static int[] Values2;
	}
}
