/*
 * Declares the callbacks for a UDP port: each datagram with its sender address and port, errors,
 * and a ready-to-send signal.
 */
namespace nsoftware.IPWorks {
	public interface IEUDPPortEvents {

		void FireDataIn(byte[] datagram, string sourceAddress, int sourcePort);

		void FireError(int errorCode, string description);

		void FireReadyToSend();

	}

}
