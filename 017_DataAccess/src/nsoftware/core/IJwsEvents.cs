namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors, for each header parameter with its data type, and for signer key info.
	/// </summary>
	public interface IJwsEvents {
		void FireError(int errorCode, string description);
		void FireHeaderParam(string name, string value, int dataType);
		void FireSignerInfo(string keyId, string algorithm);
	}
}
