/*
 * Declares only an error callback, taking a numeric code and a description.
 */
namespace nsoftware.core {
	public interface IEzrandEvents {
		void FireError(int errorCode, string description);
	}
}
