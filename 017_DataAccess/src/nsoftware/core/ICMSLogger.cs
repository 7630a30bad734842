/*
 * Declares a CMS logger that appends byte slices under a log type and reports whether CMS logging
 * is on.
 */
namespace nsoftware.core {
	public interface ICMSLogger {
		void AppendCMSLog(string logType, byte[] x, int offset, int length);
		bool GetCMSLogEnabled();
		void AppendLog(string logType, byte[] x, int offset, int length);
	}
}
