namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors, for the completion of numbered requests, and for each DNS cache entry
	/// with its type, TTL, section and value.
	/// </summary>
	public interface IIpinfoEvents {
		void FireError(int errorCode, string description);
		void FireRequestComplete(int requestId, int statusCode, string description);

		void FireDNSCacheEntry(string recordName, int recordType, int timeToLive, int dataLength, string section, string recordValue, string recordInfo);

	}
}
