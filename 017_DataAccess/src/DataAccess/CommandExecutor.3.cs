namespace DataAccess
{
	internal sealed partial class CommandExecutor : SocketTransfer
	{
	}
}
