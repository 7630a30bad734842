namespace App.Messaging
{
	/// <summary>
	/// Receives the stream processor's events, one for each markup parser event (IHtmlEventSink):
	/// text (VU), namespace declared (XY) and ended (VD), attribute value (Vn), entity (XK),
	/// element start (DJ) and end (DX), document type (VI), comment (VR), declaration (Xh), white
	/// space (VC), error (Xo); and a document type the processor reports itself (Vm).
	/// </summary>
	internal interface IProcessorEvents
	{
		void VU(string name);

		void XY(string name, string value);

		void VD(string name);

		void Vn(string text);

		void XK(string name, string[] values);

		void DJ(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		void DX(string namespaceUri, string localName, string qualifiedName, bool selfClosing);

		void VI(string text);

		void VR(string text);

		void Xh(string keyword, string content);

		void VC(string text);

		void Xo(int code, string message);

		void Vm(string text);
	}
}
