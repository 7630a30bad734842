namespace DataAccess
{
	/// <summary>
	/// Outer type of a holder the obfuscator moved here; nothing else of it exists.
	/// </summary>
	internal partial class ByteBuffer5
	{
		/// <summary>
		/// MySqlSession's connection state: the connection id its greeting carries and the largest
		/// packet it reads.
		/// </summary>
		internal sealed class ByteRange
		{
			internal int Index;

			internal int Offset;
		}
	}
}
