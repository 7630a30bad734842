namespace App.Messaging
{
	/// <summary>
	/// The events of a message component; MessageHandlerBase takes them with empty defaults.
	/// </summary>
	internal interface MessageSinkBase
	{
		void SendTextMessage(string name, int sqlType, string typeName);

		void SetPriority(int row);

		void SetLabel(int index, string value);

		void RecordEntry(string name, string value);

		void ScheduleDelivery(int index, string value, int scale);

		void ReportFailure(int index, string asBase64);

		void SendPayload(byte[] asBinary, string encoding, string name, string contentType, bool[] isNull);

		void MarkRead(string name);

		void SetRetryCount(int index);

		void ReceiveChunk(int index, long value, int scale, byte[] uncompressedBinaryValue, bool isNull);
	}
}
