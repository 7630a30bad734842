namespace nsoftware.core {
	/// <summary>
	/// Parser-only callbacks: element start and end, text, ignorable whitespace and errors.
	/// </summary>
	public interface IJsonpEvents {
		void FireCharacters(string text);
		void FireEndElement(string element);
		void FireError(int errorCode, string description);
		void FireIgnorableWhitespace(string text);
		void FireStartElement(string element);
	}
}
