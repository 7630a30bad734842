/*
 * Declares the callbacks for XML signatures: errors, progress with a writable isEOF array,
 * signature info and status text.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEXMLSigEvents {

		void FireError(int errorCode, string description);

		void FireProgress(long bytesProcessed, int percentProcessed, int operation, 
			bool[] isEOF);

		void FireSignatureInfo(string signatureId, bool signerCertParsed);

		void FireStatus(string message);

	}

}
