namespace nsoftware.core {
	/// <summary>
	/// Directory client callbacks: connect and disconnect, connection status, per-message results,
	/// search results, references, pages and completion, extended responses, protocol trail and
	/// errors. The SSL callbacks come from ISSLEvents.
	/// </summary>
	public interface ILdapEvents : ISSLEvents {
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireResult(int messageId, string DN, int resultCode, string resultDescription);
		void FireSearchComplete(int messageId, string DN, int resultCode, string resultDescription);
		/// <summary>
		/// Unlike the other trail callbacks here, this one takes a description in addition to the
		/// message.
		/// </summary>
		void FirePITrail(int direction, string description, string message);
		/// <summary>
		/// cancelSearch is an array, so whatever the handler writes into it is seen by the firing
		/// code after the call returns.
		/// </summary>
		void FireSearchPage(int messageId, string DN, int resultCode, string resultDescription, bool[] cancelSearch);
		void FireSearchResult(int messageId, string DN);
		void FireSearchResultReference(int messageId, string ldapUrl);
		void FireExtendedResponse(int messageId, string DN, int resultCode, string resultDescription, string responseName, byte[] responseValue);
	}
}
