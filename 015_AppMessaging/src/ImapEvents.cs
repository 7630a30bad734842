namespace App.Messaging
{
	/// <summary>
	/// Receives the IMAP client's events: a mailbox listed (DP), a mailbox right (DY), a
	/// connection state change (Dh), a message listed (G), transfer start (IJ) and end (IX),
	/// transfer progress (RC), an idle notice (mK), a protocol line (mh), a header (mo) and a
	/// message part listed (n).
	/// </summary>
	internal interface ImapEvents
	{
		void DP(string name, string delimiter, string flags);

		void DY(string mailboxName, string identifier, string rights);

		void Dh(string description, int code, string text);

		void G(string id, string subject, string date, string from, string flags, long size);

		void IJ(int direction);

		void IX(int direction);

		void RC(int direction, int position, int percent, string text);

		void mK(string message, bool[] stopIdle);

		void mh(int direction, string text);

		void mo(string field, string value);

		void n(string partNumber, long size, string contentType, string fileName, string encoding, string parameters, string multipartType, string contentId, string disposition);
	}
}
