namespace DataAccess
{
	/// <summary>
	/// An encoding and the offset in it where streamed content continues.
	/// </summary>
	internal sealed partial class DatabaseHelper
	{
		internal byte[] Buffer;
		internal int Position;
	}
}
