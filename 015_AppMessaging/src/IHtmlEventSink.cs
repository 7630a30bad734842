namespace App.Messaging
{
	/// <summary>
	/// Receives what XmlMarkupParser reads.
	/// </summary>
	internal interface IHtmlEventSink
	{
		/// <summary>Text between tags.</summary>
		void OnText(string text);

		/// <summary>A namespace prefix is declared.</summary>
		void OnPrefixDeclared(string prefix, string uri);

		/// <summary>A namespace declaration goes out of scope.</summary>
		void OnPrefixEnd(string prefix);

		/// <summary>An attribute value.</summary>
		void OnAttributeValue(string text);

		/// <summary>An entity reference; values[0] holds its text and may be replaced.</summary>
		void OnEntityReference(string name, string[] values);

		/// <summary>An element starts.</summary>
		void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		/// <summary>An element ends.</summary>
		void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		/// <summary>A document type declaration.</summary>
		void OnDocType(string text);

		/// <summary>A comment.</summary>
		void OnComment(string text);

		/// <summary>A markup declaration (keyword and content).</summary>
		void OnMarkupDeclaration(string keyword, string content);

		/// <summary>White space outside elements.</summary>
		void OnWhitespace(string text);

		/// <summary>An error that does not stop the parse.</summary>
		void CC(int code, string message);
	}
}
