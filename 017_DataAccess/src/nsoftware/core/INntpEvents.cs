namespace nsoftware.core {
	/// <summary>
	/// News client callbacks: group listing, per-article overview, header search hits, headers,
	/// protocol trail, connection status, errors, and transfer start, progress and end. The SSL
	/// callbacks come from ISSLEvents.
	/// </summary>
	public interface INntpEvents : ISSLEvents {
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireGroupList(string group, long firstArticle, long lastArticle, bool canPost);
		void FireGroupOverview(long articleNumber, string subject, string from, string articleDate, string messageId, string references, long articleSize, long articleLines, string otherHeaders);
		void FireGroupSearch(long articleNumber, string header);
		void FireHeader(string field, string value);
		void FirePITrail(int direction, string message);
		void FireStartTransfer(int direction);
		/// <summary>
		/// Each transfer chunk carries an end-of-line flag next to its bytes.
		/// </summary>
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text, bool EOL);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
	}
}
