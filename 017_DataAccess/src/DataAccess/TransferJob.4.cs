namespace DataAccess
{
	internal sealed partial class TransferJob : MessageBuilder3
	{
	}
}
