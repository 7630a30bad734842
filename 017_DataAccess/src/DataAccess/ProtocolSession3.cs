namespace DataAccess
{
	/// <summary>
	/// The type of QueryExecutor4's lastResult, which nothing sets or reads; nothing else of it
	/// exists.
	/// </summary>
	internal sealed class ProtocolSession3
	{
	}
}
