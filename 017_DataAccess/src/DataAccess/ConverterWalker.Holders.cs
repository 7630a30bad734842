namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder that the file services and the script's item readers keep their request in
	/// (the message ConverterWalker itself waits in ConverterWalker.cs on the MessageBase model).
	/// </summary>
	internal sealed partial class ConverterWalker
	{
		internal sealed class NodeHolder
		{
			internal FeedContext Node;
		}
	}
}
