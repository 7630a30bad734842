namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder; the cipher component itself is left out (README).
	/// </summary>
	internal partial class PlainStream
	{
		/// <summary>
		/// The write buffer and offset SQLGateway's reader keeps.
		/// </summary>
		internal sealed class Cursor2
		{
			internal int Offset = default;
			internal IWriteBuffer Source = default;
			internal Cursor2() { }
		}
	}
}
