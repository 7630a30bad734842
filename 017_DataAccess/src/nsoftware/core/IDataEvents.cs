/*
 * Declares one callback that passes data as a buffer, offset and length.
 */
namespace nsoftware.core {
	public interface IDataEvents {
		void FireData(byte[] data, int off, int len);
	}
}
