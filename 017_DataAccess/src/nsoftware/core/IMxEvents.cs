namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors and for each mail-server answer to a numbered request, with its
	/// precedence and TTL.
	/// </summary>
	public interface IMxEvents {
		void FireError(int errorCode, string description);
		void FireResponse(int requestId, string domain, string mailServer, int precedence, int timeToLive, int statusCode, string description, bool authoritative);
	}
}
