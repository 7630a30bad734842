/*
 * Declares only an error callback, with a numeric code and a text description.
 */
namespace nsoftware.core {
	public interface IElgamalEvents {
		void FireError(int errorCode, string description);
	}
}
