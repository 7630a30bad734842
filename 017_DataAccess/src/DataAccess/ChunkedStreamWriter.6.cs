namespace DataAccess
{
	internal partial class ChunkedStreamWriter : SocketTransfer
	{
	}
}
