namespace App.Messaging
{
	/// <summary>
	/// The events of a TelnetClient, in the order of the protocol's events: a command, connected,
	/// the connection status, data in, disconnected, DO, DONT, an error, ready to send, a
	/// subnegotiation, WILL and WONT.
	/// </summary>
	internal interface ITelnetHandler
	{
		void OnQuitChannel(int command);

		void OnStringPropertyNeeded(int code, string description);

		void OnWebSite(string host, int port, string text);

		void OnInterServClose(byte[] data);

		void OnIntegerPropertyNeeded(int code, string description);

		void OnSize(int option);

		void OnFlag(int option);

		void OnNewChannel(int code, string description);

		void OnNotifyEOP();

		void OnShutdown(byte[] data);

		void OnObjectPropertyNeeded(int option);

		void OnMasterDBClosed(int option);
	}
}
