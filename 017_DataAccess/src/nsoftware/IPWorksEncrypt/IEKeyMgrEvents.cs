/*
 * Declares the callbacks for an OpenPGP-style key manager: errors, status text, key listings,
 * subkey listings and signature listings, plus a passphrase request.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEKeyMgrEvents {

		void FireError(int errorCode, string description);

		void FireKeyList(string userId, string keyId, string fingerprint, 
			bool hasSecretKey, string publicKeyAlgorithm, int publicKeyLength);

		/// <summary>
		/// passphrase is an array so the receiver can supply the passphrase for keyId, which the
		/// caller then reads back.
		/// </summary>
		void FireKeyPassphrase(string userId, string keyId, string[] passphrase);

		void FireSignatureList(string userId, string issuerKeyId, string issuerUserId, 
			string publicKeyAlgorithm, string hashAlgorithm, string effectiveDate, 
			int signatureClass, int validityStatus);

		void FireStatus(string message);

		/// <summary>
		/// Subkey usage arrives both as usageFlags bits and as usage text, and dates come as
		/// strings.
		/// </summary>
		void FireSubkeyList(string keyId, string fingerprint, string publicKeyAlgorithm, 
			int publicKeyLength, int usageFlags, string usage, string effectiveDate, 
			string expirationDate, bool revoked);

	}

}
