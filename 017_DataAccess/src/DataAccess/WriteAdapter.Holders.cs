namespace DataAccess
{
	/// <summary>
	/// The outer type of a holder; the OpenPGP chunk stream WriteAdapter itself is left out (ReadWriteAdapters.cs, README).
	/// </summary>
	internal sealed partial class WriteAdapter
	{
		/// <summary>
		/// The key part buffers RsaKeyContainer keeps.
		/// </summary>
		internal sealed class PacketBuffers
		{
			internal ByteBuffer6 input;
			internal ByteBuffer6 output;
			internal ByteBuffer6 window;
			internal ByteBuffer6 tail;
			internal PacketBuffers()
			{
			}
		}
	}
}
