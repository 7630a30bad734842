namespace DataAccess
{
	/// <summary>
	/// The reply to a MySQL command that gets none (closing a statement, sending long data):
	/// nothing is sent, so its ack id is -1 and no reply is logged.
	/// </summary>
	internal sealed partial class IdleTask : IAckReader
	{
		public void Acknowledge()
		{
		}

		public long GetAckId()
		{
			return -1;
		}
	}
}
