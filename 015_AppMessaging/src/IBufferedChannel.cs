namespace App.Messaging
{
	/// <summary>
	/// The socket channel as seen by the protocol layer bound into it (IStreamHandler).
	/// </summary>
	internal interface IBufferedChannel
	{
		int WriteBuffer(byte[] data, int offset, int length);

		void SendWithId(byte[] data, int offset, int length, int flags, int channel);

		void SendPending(byte[] data);

		void OnError(CodedException error);

		void OnClose();

		void ResetChannel(bool closing);

		void YieldToHost();
	}
}
