/*
 * Error and progress callbacks; the error callback carries a writable ignore flag array.
 */
namespace nsoftware.core {
  public interface IZipsfxEvents {
     void FireError(string description, int errorCode, int index, string filename, bool[] ignore);
     void FireProgress(string filename, long TotalIn, int Percent);
  }
}
