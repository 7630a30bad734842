/*
 * Declares the callbacks for S/MIME: errors, recipient issuer and serial with algorithm, and
 * signer certificate issuer and serial.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IESMIMEEvents {

		void FireError(int errorCode, string description);

		void FireRecipientInfo(string issuer, string serialNumber, string encryptionAlgorithm);

		void FireSignerCertInfo(string issuer, string serialNumber);

	}

}
