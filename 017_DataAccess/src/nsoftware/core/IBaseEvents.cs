/*
 * Declares per-file callbacks for a batch operation: begin and end of a file by index, progress
 * with data, overwrite prompts and errors.
 */
namespace nsoftware.core {
	public interface IBaseEvents {
		void FireProgress(byte[] data, string filename, long bytesProcessed, int percentProcessed);
		/// <summary>
		/// Both parameters are arrays, so the receiver can change the file name and choose whether
		/// to overwrite.
		/// </summary>
		void FireOverwrite(string[] filename, bool[] overwrite);
		/// <summary>
		/// ignore is an array the receiver can set to have the caller go on past this error.
		/// </summary>
		void FireError(string description, int errorCode, int index, string filename, bool[] ignore);
		void FireBeginFile(int index, bool[] skip);
		void FireEndFile(int index);
	}
}
