namespace nsoftware.core {
	/// <summary>
	/// Callbacks for recipient and signer info, verification status, passphrase requests, status
	/// messages, errors, and progress that also names the operation.
	/// </summary>
	public interface IOpenpgpEvents {
		void FireError(int errorCode, string description);
		void FireKeyPassphrase(string userId, string keyId, string[] passphrase);
		void FireRecipientInfo(string keyId, string publicKeyAlgorithm);
		void FireSignatureInfo(string keyId, string signingAlgorithm, string publicKeyAlgorithm);
		void FireVerificationStatus(string keyId, int status);
		void FireStatus(string message);
		/// <summary>
		/// isEOF is an array the handler can write into; the firing code reads it after the call
		/// returns.
		/// </summary>
		void FireProgress(long bytesProcessed, int percentProcessed, int operation, bool[] isEOF);
	}
}
