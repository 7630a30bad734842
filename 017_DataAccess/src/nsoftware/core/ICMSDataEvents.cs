/*
 * Declares the callbacks for CMS data streams: decrypted, verified and decompressed bytes, and the
 * headers found.
 */
namespace nsoftware.core {
	public interface ICMSDataEvents {
		/// <summary>
		/// Each chunk is data[off] through data[off + len - 1]; finished is a flag passed with each
		/// chunk.
		/// </summary>
		void FireDecryptedData(byte[] data, int off, int len, bool finished);
		void FireDecompressedDataAfter(byte[] data, int off, int len, bool finished);
		void FireVerifiedData(byte[] data, int off, int len, bool finished);
		void FireDecompressedDataBefore(byte[] data, int off, int len, bool finished);
		void FireFoundHeaders(string headers);
	}
}
