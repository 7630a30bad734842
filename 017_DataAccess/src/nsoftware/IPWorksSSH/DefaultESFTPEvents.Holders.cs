namespace nsoftware.IPWorksSSH
{
	public abstract partial class DefaultESFTPEvents
	{
		/// <summary>
		/// FileTransferState's frame: its bytes and the offset and length it writes before them.
		/// </summary>
		internal sealed class ParseState
		{
			internal DataAccess.ByteBuffer6 Frame;
			internal int Offset;
			internal int Length;
		}
	}
}
