/*
 * Callbacks for errors and for a directional protocol trail of messages.
 */
namespace nsoftware.core {
	public interface IKerberosEvents {
		void FireError(int errorCode, string description);
		void FirePITrail(int direction, string message);
	}
}
