namespace nsoftware.core {
	/// <summary>
	/// Extends ISmimeEvents with one callback that reports an inner data item's name and type and
	/// its filename checks.
	/// </summary>
	public interface ISmimeAllEvents : ISmimeEvents {
		void FireEDIDataInfoInner(string name, string dataType, bool isEmptyFilename, bool isIllegalFilename, bool isFileDuplicate);
	}
}
