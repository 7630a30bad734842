/*
 * Single error callback that takes a code and a description.
 */
namespace nsoftware.core {
  public interface IXmlwEvents {
     void FireError(int errorCode, string description);
  }
}
