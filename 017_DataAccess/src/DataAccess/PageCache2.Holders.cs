namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here (and a decoder type key); the archive engine
	/// of this name is left out (README).
	/// </summary>
	internal partial class PageCache2
	{
		/// <summary>
		/// BlockDecryptor64's cipher state.
		/// </summary>
		internal sealed class StateHolder
		{
			internal HashState2 hashState;
		}
	}
}
