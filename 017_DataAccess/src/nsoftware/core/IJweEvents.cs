namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors, for each header parameter with its data type, and for recipient key
	/// info.
	/// </summary>
	public interface IJweEvents {
		void FireError(int errorCode, string description);
		void FireHeaderParam(string name, string value, int dataType);
		void FireRecipientInfo(string keyId, string algorithm);
	}
}
