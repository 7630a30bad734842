namespace nsoftware.core {
	/// <summary>
	/// Callbacks for connection status, errors and a directional protocol trail, plus those of
	/// ISSLEvents.
	/// </summary>
	public interface ISnppEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireError(int errorCode, string description);
		void FirePITrail(int direction, string message);
	}
}
