/*
 * Declares one callback that reports an encrypted data item's id, scope and MIME type.
 */
namespace nsoftware.core {
	public interface IEncryptDataInfoEvents {
		void FireEncryptedDataInfo(string encryptedDataId, int scope, string MIMEType);
	}
}
