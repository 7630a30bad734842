/*
 * Declares a single callback, for errors from an XML writer.
 */
namespace nsoftware.IPWorks {
	public interface IEXMLwEvents {
		void FireError(int errorCode, string description);
	}
	
}
