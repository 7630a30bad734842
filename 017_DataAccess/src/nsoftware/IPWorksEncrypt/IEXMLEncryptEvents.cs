/*
 * Declares the callbacks for XML encryption: encrypted data info, errors, progress with a writable
 * isEOF array, and status text.
 */
namespace nsoftware.IPWorksEncrypt {
	public interface IEXMLEncryptEvents {

		/// <summary>
		/// scope is a bare int; its values are not defined in this interface.
		/// </summary>
		void FireEncryptedDataInfo(string encryptedDataId, int scope, string MIMEType);

		void FireError(int errorCode, string description);

		void FireProgress(long bytesProcessed, int percentProcessed, int operation, 
			bool[] isEOF);
		void FireStatus(string message);

	}

}
