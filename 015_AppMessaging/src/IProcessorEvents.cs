namespace App.Messaging
{
	/// <summary>
	/// Receives the stream processor's events as it walks a document: element start (VU), an
	/// attribute (XY), element end (VD), text (Vn) and a list of values (XK).
	/// </summary>
	internal interface IProcessorEvents
	{
		void VU(string name);

		void XY(string name, string value);

		void VD(string name);

		void Vn(string text);

		void XK(string name, string[] values);
	}
}
