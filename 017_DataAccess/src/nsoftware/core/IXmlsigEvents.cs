/*
 * Signature callbacks for errors, status, per-id signature info, and progress with a writable
 * end-of-file flag array.
 */
namespace nsoftware.core {
  public interface IXmlsigEvents {
     void FireError(int errorCode, string description);
     void FireSignatureInfo(string signatureId, bool signerCertParsed);
     void FireStatus(string message);
     void FireProgress(long bytesProcessed, int percentProcessed, int operation, bool[] isEOF);
  }
}
