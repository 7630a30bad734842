namespace App.Messaging
{
	/// <summary>
	/// Receives the HTTP downloader's events, in the order a request raises them: connected,
	/// status line, headers and cookies, start of transfer, data, end of transfer, disconnected.
	/// </summary>
	internal interface IHttpEvents
	{
		void OnConnected(int code, string description);

		void OnConnectionStatus(string status, int code, string description);

		void OnDisconnected(int code, string description);

		void OnStartTransfer(int direction);

		void OnTransfer(int direction, long bytes, int percent, byte[] data);

		void OnEndTransfer(int direction);

		void OnError(int code, string description);

		void OnHeader(string name, string value);

		void OnStatus(string version, int statusCode, string description);

		void OnLog(int level, string message, string logType);

		void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);

		void OnRedirect(string location, bool[] accept);
	}
}
