namespace nsoftware.core {
	/// <summary>
	/// Parser callbacks for element start and end, text, ignorable whitespace, raw JSON text and
	/// errors.
	/// </summary>
	public interface IJsonEvents {
		void FireError(int errorCode, string description);
		void FireCharacters(string text);
		void FireEndElement(string element);
		void FireIgnorableWhitespace(string text);
		void FireStartElement(string element);
		void FireJSON(string text);
	}
}
