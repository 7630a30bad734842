namespace App.Messaging
{
	/// <summary>
	/// The events ConnectionAdapter sends to its sink; EventSink2 takes them with empty defaults.
	/// </summary>
	internal interface ISender
	{
		void SendTriple(string source, int code, string text);

		void SendTagged(int code, string text);

		void SendLabeled(int code, string text);

		void SendBlock(byte[] data, string first, string second, string third, bool[] flags);

		void SendName(string name);
	}
}
