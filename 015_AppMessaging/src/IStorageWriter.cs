namespace App.Messaging
{
	/// <summary>
	/// Receives the events of MarkupParser: text, comments, elements opened and closed, namespace
	/// declarations, entities, declarations and errors.
	/// </summary>
	internal interface IStorageWriter
	{
		// text
		void WriteTitle(string text);

		// a namespace declaration and its end
		void WriteDivider(string prefix, string uri);

		void WriteFooter(string uri);

		// white space
		void WriteNote(string text);

		// an entity; the handler may replace values[0]
		void WriteList(string name, string[] values);

		// an element opened and closed
		void WriteRowMarked(string uri, string localName, string qualifiedName, bool selfClosing);

		void WriteRowFlagged(string uri, string localName, string qualifiedName, bool selfClosing);

		// the XML declaration, a comment, a bracketed section, a DOCTYPE
		void WriteSummary(string text);

		void WriteHeader(string text);

		void WriteKeyValue(string name, string text);

		void WriteCaption(string text);

		// an error
		void WriteNumbered(int code, string message);
	}
}
