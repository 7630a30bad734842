namespace DataAccess
{
	/// <summary>
	/// A reply of the MySQL server that is ready as bytes: Acknowledge hands them to the session's
	/// packet processor (which encrypts them under TLS); the ack id is their length.
	/// </summary>
	internal sealed class ByteSendTask : IAckReader
	{
		private readonly byte[] data;
		private readonly ChunkProcessor processor;

		public ByteSendTask(byte[] data, ChunkProcessor processor)
		{
			this.data = data;
			this.processor = processor;
		}

		public void Acknowledge()
		{
			processor.Process(data, 0, data.Length);
		}

		public long GetAckId()
		{
			return data.Length;
		}
	}
}
