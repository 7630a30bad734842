namespace nsoftware.core {
	/// <summary>
	/// Callbacks for listing keys, subkeys and signatures with their algorithms, dates and status,
	/// for asking for a passphrase, and for status messages and errors.
	/// </summary>
	public interface IKeymgrEvents {
		void FireError(int errorCode, string description);
		void FireSignatureList(string userId, string issuerKeyId, string issuerUserId, string publicKeyAlgorithm, string hashAlgorithm, string effectiveDate, int signatureClass, int validityStatus);
		void FireKeyList(string userId, string keyId, string fingerprint, bool hasSecretKey, string publicKeyAlgorithm, int publicKeyLength);
		/// <summary>
		/// The handler supplies a passphrase by writing into this array, which the firing code
		/// reads after the call returns.
		/// </summary>
		void FireKeyPassphrase(string userId, string keyId, string[] passphrase);
		void FireSubkeyList(string keyId, string fingerprint, string publicKeyAlgorithm, int publicKeyLength, int usageFlags, string usage, string effectiveDate, string expirationDate, bool revoked);
		void FireStatus(string message);
	}
}
