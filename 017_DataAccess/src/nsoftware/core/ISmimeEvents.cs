namespace nsoftware.core {
	/// <summary>
	/// Callbacks for errors, for each recipient's issuer, serial number and encryption algorithm,
	/// and for the signer certificate's issuer and serial number.
	/// </summary>
	public interface ISmimeEvents {
		void FireError(int errorCode, string description);
		void FireRecipientInfo(string issuer, string serialNumber, string encryptionAlgorithm);
		void FireSignerCertInfo(string issuer, string serialNumber);
	}
}
