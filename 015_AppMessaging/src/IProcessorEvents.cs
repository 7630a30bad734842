namespace App.Messaging
{
	/// <summary>
	/// Receives the stream processor's events, one for each markup parser event (IHtmlEventSink):
	/// text, namespace declared and ended, attribute value, entity, element start and end,
	/// document type, comment, declaration, white space, error; and a document type the
	/// processor reports itself (OnProcessorDocType).
	/// </summary>
	internal interface IProcessorEvents
	{
		void OnText(string name);

		void OnPrefixDeclared(string name, string value);

		void OnPrefixEnd(string name);

		void OnAttributeValue(string text);

		void OnEntityReference(string name, string[] values);

		void OnStartElement(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		void OnEndElement(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		void OnDocType(string text);

		void OnComment(string text);

		void OnMarkupDeclaration(string keyword, string content);

		void OnWhitespace(string text);

		void OnRecoverableError(int code, string message);

		void OnProcessorDocType(string text);
	}
}
