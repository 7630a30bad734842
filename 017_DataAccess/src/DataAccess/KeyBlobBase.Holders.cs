namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists.
	/// </summary>
	internal partial class KeyBlobBase
	{
		/// <summary>
		/// An offset and a count of read units, kept by the message and channel readers
		/// (MessageCodec, ChannelState, BufferedChannel3, CounterState) and by MIRORELMatches.
		/// </summary>
		internal sealed class SignatureState
		{
			internal int Offset;
			internal int ReadCount;
		}
	}
}
