/*
 * Adds encryption error, status and progress callbacks to the IEncryptDataInfoEvents set.
 */
namespace nsoftware.core {
  public interface IXmlencryptEvents : IEncryptDataInfoEvents {
     void FireError(int errorCode, string description);
     void FireStatus(string message);
     void FireProgress(long bytesProcessed, int percentProcessed, int operation, bool[] isEOF);
  }
}
