/*
 * Callbacks for errors and for each response to a numbered request.
 */
namespace nsoftware.core {
	public interface IDnsEvents {
		void FireError(int errorCode, string description);
		void FireResponse(int requestId, string domain, int statusCode, string description, bool authoritative);
	}
}
