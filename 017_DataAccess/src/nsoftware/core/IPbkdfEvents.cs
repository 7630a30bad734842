namespace nsoftware.core {
	/// <summary>
	/// Declares only an error callback, with a numeric code and a description.
	/// </summary>
	public interface IPbkdfEvents {
		void FireError(int errorCode, string description);
	}
}
