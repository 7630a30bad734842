/*
 * Declares the callbacks for a TFTP transfer: start, progress with data bytes, end, and errors.
 */
namespace nsoftware.IPWorks {
	public interface IETFTPEvents {

		void FireEndTransfer(int direction);

		void FireError(int errorCode, string description);

		void FireStartTransfer(int direction);

		void FireTransfer(int direction, long bytesTransferred, int percentDone, 
			byte[] text);

	}

}
