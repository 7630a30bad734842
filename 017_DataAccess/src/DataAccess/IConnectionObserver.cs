namespace DataAccess
{
	/// <summary>
	/// The events a connection (BufferedDataStream) raises to the object that created it: connected,
	/// connection status, data in, error, ready to send and disconnected.
	/// </summary>
	internal interface IConnectionObserver
	{
		void OnConnected(int code, string text);

		void OnStatus(string message, int code, string text);

		void OnData(byte[] data, bool endOfLine);

		void OnError(int code, string text);

		void OnFinished();

		void OnDisconnected(int code, string text);
	}
}
