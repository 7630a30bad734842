namespace DataAccess
{
	/// <summary>
	/// A decoder type key and the outer type of a holder the obfuscator moved here (its record
	/// state is PageHandle.cs).
	/// </summary>
	internal partial class PageHandle
	{
		/// <summary>
		/// The name test text of an XPath step (QueryParser5).
		/// </summary>
		internal sealed class StateHolder
		{
			internal ByteBuffer6 Context;
		}
	}
}
