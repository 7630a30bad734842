namespace App.Messaging
{
	/// <summary>
	/// Receives what XmlMarkupParser reads.
	/// </summary>
	internal interface IHtmlEventSink
	{
		/// <summary>Text between tags.</summary>
		void VX(string text);

		/// <summary>A namespace prefix is declared.</summary>
		void JR(string prefix, string uri);

		/// <summary>A namespace declaration goes out of scope.</summary>
		void VG(string prefix);

		/// <summary>An attribute value.</summary>
		void Ve(string text);

		/// <summary>An entity reference; values[0] holds its text and may be replaced.</summary>
		void Xz(string name, string[] values);

		/// <summary>An element starts.</summary>
		void DK(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		/// <summary>An element ends.</summary>
		void Do(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		/// <summary>A document type declaration.</summary>
		void VK(string text);

		/// <summary>A comment.</summary>
		void VJ(string text);

		/// <summary>A markup declaration (keyword and content).</summary>
		void JU(string keyword, string content);

		/// <summary>White space outside elements.</summary>
		void Vo(string text);

		/// <summary>An error that does not stop the parse.</summary>
		void CC(int code, string message);
	}
}
