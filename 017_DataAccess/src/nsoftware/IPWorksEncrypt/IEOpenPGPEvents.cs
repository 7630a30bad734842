/*
 * Declares the callbacks for OpenPGP work: errors, passphrase requests, progress, recipient and
 * signature info, status text and verification results.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEOpenPGPEvents {

		void FireError(int errorCode, string description);

		void FireKeyPassphrase(string userId, string keyId, string[] passphrase);

		/// <summary>
		/// isEOF is an array the receiver can write into, so the caller can read a flag back after
		/// progress is reported.
		/// </summary>
		void FireProgress(long bytesProcessed, int percentProcessed, int operation, 
			bool[] isEOF);

		void FireRecipientInfo(string keyId, string publicKeyAlgorithm);

		void FireSignatureInfo(string keyId, string signingAlgorithm, 
			string publicKeyAlgorithm);

		void FireStatus(string message);

		/// <summary>
		/// status is a bare int; its meaning is not defined here.
		/// </summary>
		void FireVerificationStatus(string keyId, int status);

	}

}
