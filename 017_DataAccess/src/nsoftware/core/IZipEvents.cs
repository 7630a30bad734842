/*
 * Adds a password callback with a writable string array to IBaseEvents.
 */
namespace nsoftware.core {
  public interface IZipEvents : nsoftware.core.IBaseEvents {
     void FirePassword(int index, string[] password);
  }
}
