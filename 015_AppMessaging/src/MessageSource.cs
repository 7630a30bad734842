namespace App.Messaging
{
	/// <summary>
	/// The messages a message source reports; MessageHandlerBase2 takes them with empty defaults.
	/// </summary>
	internal interface MessageSource
	{
		void OnNotice(string message, int code, string source);

		void OnCount(int count);

		void OnLabel(int index, string label);

		void OnTitle(string title);

		void OnStatus(int code, string text);

		void OnPayload(byte[] data, string name, string kind, string info, bool[] flags);

		void OnWarning(string message);

		void OnIndex(int index);

		void OnProgress(int current, long total, int step);
	}
}
