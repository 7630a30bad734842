#pragma warning disable 1573, 1591


namespace DataAccess
{
	internal sealed partial class BlockCipherWriter : global::DataAccess.SocketTransfer
	{
	}
}
